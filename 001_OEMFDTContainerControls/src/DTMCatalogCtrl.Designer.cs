namespace OEMFDTContainer.Controls
{
    partial class DTMCatalogCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Level");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Pressue");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Drive");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Flow");
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "Device",
            "",
            "",
            ""}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))));
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            "Protocol"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))));
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem(new string[] {
            "Version"}, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))));
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTMCatalogCtrl));
            this.panel1 = new System.Windows.Forms.Panel();
            this.querySplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_queryLabel = new System.Windows.Forms.Label();
            this.m_comboBoxQuery = new System.Windows.Forms.ComboBox();
            this.viewSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_treeSelection = new System.Windows.Forms.TreeView();
            this.m_listViewDeviceType = new System.Windows.Forms.ListView();
            this.m_stdImageList = new System.Windows.Forms.ImageList(this.components);
            this.queryPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.querySplitContainer)).BeginInit();
            this.querySplitContainer.Panel1.SuspendLayout();
            this.querySplitContainer.Panel2.SuspendLayout();
            this.querySplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewSplitContainer)).BeginInit();
            this.viewSplitContainer.Panel1.SuspendLayout();
            this.viewSplitContainer.Panel2.SuspendLayout();
            this.viewSplitContainer.SuspendLayout();
            this.queryPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(624, 10);
            this.panel1.TabIndex = 16;
            // 
            // querySplitContainer
            // 
            this.querySplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.querySplitContainer.Location = new System.Drawing.Point(0, 0);
            this.querySplitContainer.Name = "querySplitContainer";
            // 
            // querySplitContainer.Panel1
            // 
            this.querySplitContainer.Panel1.Controls.Add(this.m_queryLabel);
            // 
            // querySplitContainer.Panel2
            // 
            this.querySplitContainer.Panel2.Controls.Add(this.m_comboBoxQuery);
            this.querySplitContainer.Size = new System.Drawing.Size(624, 20);
            this.querySplitContainer.SplitterDistance = 72;
            this.querySplitContainer.TabIndex = 0;
            // 
            // m_queryLabel
            // 
            this.m_queryLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_queryLabel.Location = new System.Drawing.Point(0, 0);
            this.m_queryLabel.Name = "m_queryLabel";
            this.m_queryLabel.Size = new System.Drawing.Size(72, 20);
            this.m_queryLabel.TabIndex = 0;
            this.m_queryLabel.Text = "Query:";
            this.m_queryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_comboBoxQuery
            // 
            this.m_comboBoxQuery.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_comboBoxQuery.Location = new System.Drawing.Point(0, 0);
            this.m_comboBoxQuery.Name = "m_comboBoxQuery";
            this.m_comboBoxQuery.Size = new System.Drawing.Size(548, 20);
            this.m_comboBoxQuery.TabIndex = 0;
            this.m_comboBoxQuery.Text = "Device Type Query";
            this.m_comboBoxQuery.SelectedIndexChanged += new System.EventHandler(this.ComboBoxQuery_SelectedIndexChanged);
            // 
            // viewSplitContainer
            // 
            this.viewSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewSplitContainer.Location = new System.Drawing.Point(0, 30);
            this.viewSplitContainer.Name = "viewSplitContainer";
            // 
            // viewSplitContainer.Panel1
            // 
            this.viewSplitContainer.Panel1.Controls.Add(this.m_treeSelection);
            // 
            // viewSplitContainer.Panel2
            // 
            this.viewSplitContainer.Panel2.Controls.Add(this.m_listViewDeviceType);
            this.viewSplitContainer.Size = new System.Drawing.Size(624, 466);
            this.viewSplitContainer.SplitterDistance = 207;
            this.viewSplitContainer.TabIndex = 17;
            // 
            // m_treeSelection
            // 
            this.m_treeSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_treeSelection.FullRowSelect = true;
            this.m_treeSelection.HideSelection = false;
            this.m_treeSelection.Location = new System.Drawing.Point(0, 0);
            this.m_treeSelection.Name = "m_treeSelection";
            treeNode1.Name = "";
            treeNode1.Text = "Level";
            treeNode2.Name = "";
            treeNode2.Text = "Pressue";
            treeNode3.Name = "";
            treeNode3.Text = "Drive";
            treeNode4.Name = "";
            treeNode4.Text = "Flow";
            this.m_treeSelection.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4});
            this.m_treeSelection.Size = new System.Drawing.Size(207, 466);
            this.m_treeSelection.TabIndex = 0;
            this.m_treeSelection.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeSelection_AfterSelect);
            // 
            // m_listViewDeviceType
            // 
            this.m_listViewDeviceType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewDeviceType.FullRowSelect = true;
            this.m_listViewDeviceType.GridLines = true;
            this.m_listViewDeviceType.HideSelection = false;
            this.m_listViewDeviceType.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3});
            this.m_listViewDeviceType.Location = new System.Drawing.Point(0, 0);
            this.m_listViewDeviceType.MultiSelect = false;
            this.m_listViewDeviceType.Name = "m_listViewDeviceType";
            this.m_listViewDeviceType.Size = new System.Drawing.Size(413, 466);
            this.m_listViewDeviceType.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_listViewDeviceType.TabIndex = 0;
            this.m_listViewDeviceType.UseCompatibleStateImageBehavior = false;
            this.m_listViewDeviceType.View = System.Windows.Forms.View.Details;
            this.m_listViewDeviceType.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListView_ColumnClick);
            this.m_listViewDeviceType.SelectedIndexChanged += new System.EventHandler(this.ListView_SelectedIndexChanged);
            this.m_listViewDeviceType.DoubleClick += new System.EventHandler(this.ListView_DoubleClick);
            this.m_listViewDeviceType.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ListViewDeviceType_MouseDown);
            // 
            // m_stdImageList
            // 
            this.m_stdImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_stdImageList.ImageStream")));
            this.m_stdImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_stdImageList.Images.SetKeyName(0, "");
            this.m_stdImageList.Images.SetKeyName(1, "");
            this.m_stdImageList.Images.SetKeyName(2, "");
            this.m_stdImageList.Images.SetKeyName(3, "");
            this.m_stdImageList.Images.SetKeyName(4, "");
            // 
            // queryPanel
            // 
            this.queryPanel.Controls.Add(this.querySplitContainer);
            this.queryPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.queryPanel.Location = new System.Drawing.Point(0, 0);
            this.queryPanel.Name = "queryPanel";
            this.queryPanel.Size = new System.Drawing.Size(624, 20);
            this.queryPanel.TabIndex = 15;
            // 
            // DTMCatalogCtrl
            // 
            this.Controls.Add(this.viewSplitContainer);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.queryPanel);
            this.Name = "DTMCatalogCtrl";
            this.Size = new System.Drawing.Size(624, 496);
            this.querySplitContainer.Panel1.ResumeLayout(false);
            this.querySplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.querySplitContainer)).EndInit();
            this.querySplitContainer.ResumeLayout(false);
            this.viewSplitContainer.Panel1.ResumeLayout(false);
            this.viewSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.viewSplitContainer)).EndInit();
            this.viewSplitContainer.ResumeLayout(false);
            this.queryPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer querySplitContainer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer viewSplitContainer;
        private System.Windows.Forms.Panel queryPanel;

        #region " Disposed "

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}

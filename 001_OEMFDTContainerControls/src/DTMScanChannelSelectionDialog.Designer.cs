namespace OEMFDTContainer.Controls
{
    partial class DTMScanChannelSelectionDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTMScanChannelSelectionDialog));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_channelList = new System.Windows.Forms.ListView();
            this.channelHeader = new System.Windows.Forms.ColumnHeader();
            this.protocolHeader = new System.Windows.Forms.ColumnHeader();
            this.m_GuidanceLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_channelList
            // 
            resources.ApplyResources(this.m_channelList, "m_channelList");
            this.m_channelList.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
            this.m_channelList.CheckBoxes = true;
            this.m_channelList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.channelHeader,
            this.protocolHeader});
            this.m_channelList.FullRowSelect = true;
            this.m_channelList.HideSelection = false;
            this.m_channelList.Name = "m_channelList";
            this.m_channelList.UseCompatibleStateImageBehavior = false;
            this.m_channelList.View = System.Windows.Forms.View.Details;
            this.m_channelList.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_channelList_ItemChecked);
            this.m_channelList.Resize += new System.EventHandler(this.channelList_Resize);
            // 
            // channelHeader
            // 
            resources.ApplyResources(this.channelHeader, "channelHeader");
            // 
            // protocolHeader
            // 
            resources.ApplyResources(this.protocolHeader, "protocolHeader");
            // 
            // m_GuidanceLabel
            // 
            resources.ApplyResources(this.m_GuidanceLabel, "m_GuidanceLabel");
            this.m_GuidanceLabel.Name = "m_GuidanceLabel";
            // 
            // DTMScanChannelSelectionDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.m_GuidanceLabel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_channelList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "DTMScanChannelSelectionDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView m_channelList;
        private System.Windows.Forms.ColumnHeader channelHeader;
        private System.Windows.Forms.ColumnHeader protocolHeader;
        private System.Windows.Forms.Label m_GuidanceLabel;

    }
}

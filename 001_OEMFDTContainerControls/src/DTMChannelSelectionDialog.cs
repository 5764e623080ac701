using System;
using System.Runtime.InteropServices;

using System.Collections;

using System.Drawing;
using System.Windows.Forms;

using Misc = OEMFDTContainer.Controls.Misc;

using OEMFDTContainer.Runtime;

using Fdt;

namespace OEMFDTContainer.Controls
{
    #region Class Definition
    /// <summary> 
    /// Dialog for selecting a communication channel of a DTM.
    /// </summary>
    public class DTMChannelSelectionDialog : Form
    {
        #region Window Management

        #region Constructors
        public DTMChannelSelectionDialog()
        {
            InitializeInternal();
        }

        /// <summary>
        /// Lists every channel of the proxy without a protocol filter.
        /// </summary>
        internal DTMChannelSelectionDialog(
            IDTMCatalog dtmCatalogue,
            IDTMProxy dtmProxy
        )
        {
            InitializeInternal();

            // Build list
            InitialiseChannelList(dtmCatalogue, dtmProxy, null);
        }
        #endregion // Constructors

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion // Dispose

        #endregion // Window Management

        #region Event Handlers

        #region Reaction to the Mouse
        /// <summary> 
        ///    This handles the Click action on the Cancel button.
        ///
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void btnCancel_Click(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            try
            {
                // cancel - so just close
                Close();
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary> 
        ///    This handles the Click action on the Help button.
        ///
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void btnHelp_Click(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            //we don't catch exceptions here as ShowHelp does it
            ShowHelp();
        }

        /// <summary> 
        ///    This shows the help for this dialog.
        ///    
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                UtilityManager.ShowHelp(this.Name);
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }


        /// <summary> 
        ///    This handles the Click action on the OK button.
        ///    How this selected channel is used is the responsibility of parent window.
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void btnOK_Click(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            try
            {
                ListView.SelectedListViewItemCollection selectedItemColl = m_channelList.SelectedItems;
                // Throws when nothing is selected; the exception is caught and reported below.
                ListViewItem selectedItem = selectedItemColl[0];
                SetChannelIDAndClose(selectedItem);
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary>
        /// Handles the item in the list column being clicked
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void channelList_ColumnClick(
            System.Object sender,
            ColumnClickEventArgs eventArgs
        )
        {
            try
            {
                int column = eventArgs.Column;
                // The same toggle as the other dialog. The initial call from InitialiseChannelList
                // flips column 0, so the user's first click on it sorts descending.
                bool ascending = m_columnSortOrder[column];
                NetworkViewControl.NetworkViewSortOrder comparer = new NetworkViewControl.NetworkViewSortOrder(column, ascending);
                m_channelList.ListViewItemSorter = comparer;
                m_columnSortOrder[column] = !ascending;
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary>
        /// Handles the item in the list being double clicked
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void channelList_DoubleClick(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            try
            {
                //force the on OK button to be clicked
                btnOK.PerformClick();
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary>
        /// Handles the list being resized by resizing its columns.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void channelList_Resize(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            try
            {
                SetColumnWidths();
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary>
        /// Handles the selected item in the list changing.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void channelList_SelectedIndexChanged(
            System.Object sender,
            System.EventArgs eventArgs
        )
        {
            try
            {
                int count = m_channelList.SelectedItems.Count;

                btnOK.Enabled = (count != 0);
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }

        /// <summary>
        /// Handles The dialogs help request.
        /// </summary>
        private void OnHelpRequested(
            object sender,
            HelpEventArgs args
        )

        {
            ShowHelp();
            args.Handled = true;
        }
        #endregion // Reaction to the Mouse
        #endregion // Event Handlers

        #region Properties
        public string SelectedChannelId
        {
            get
            {
                return m_selectedChannelId;
            }
        }
        #endregion // Properties

        #region Public
        /// <summary> 
        ///    This shows the dialog and return wheter or not the user has hit cancel. 
        ///    (If the user has cancelled we don't want to trash the original settings.)
        /// </summary>
        public DialogResult ShowDialog(
            Control owner,
            IDTMCatalog dtmCatalogue,
            IDTMProxy dtmProxy,
            BusCategory[] required   // Required protocol support
        )
        {
            // The item count decides the outcome: none returns None without showing the dialog,
            // one returns OK without showing it, and several show it modally.
            int itemCnt = InitialiseChannelList(dtmCatalogue, dtmProxy, required);
            if (itemCnt == 0)
            {
                // no compatible channels - close without a selection
                DialogResult = DialogResult.None;
                Close();
            }
            else if (itemCnt == 1)
            {
                // auto select
                SetChannelIDAndClose(m_channelList.Items[0]);
            }
            else
            {
                // many choices
                return base.ShowDialog(owner);
            }

            return DialogResult;
        }

        private void SetChannelIDAndClose(ListViewItem item)
        {
            // The tag must not be null; ChannelID is stored as the tag, and ToString would throw
            // on null.
            m_selectedChannelId = item.Tag.ToString();
            // Setting OK here makes the auto-select path return OK, just as an OK button click
            // would.
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion // Public

        #region Private Methods

        #region Initialise

        /// <summary>
        /// InitializeComponent must run first, because the help button and columns read below are
        /// created there. MinimumSize is captured only after the columns are sized.
        /// </summary>
        private void InitializeInternal()
        {
            InitializeComponent();

            // initialise data member
            m_selectedChannelId = null;

            // Try to set the context sensitive help button
            this.btnHelp.Visible = UtilityManager.IsHelpAvailableForControl(this);

            int colCnt = m_channelList.Columns.Count;
            m_columnSortOrder = new bool[colCnt];
            for (int i = 0; i < colCnt; ++i)
            {
                m_columnSortOrder[i] = true;
            }


            SetColumnWidths();
            this.MinimumSize = this.Size;
        }

        /// <summary>
        /// Appends rows without clearing the list, so the rows from each call accumulate. A null or
        /// empty requiredProtocols keeps every protocol a channel supports. Otherwise only the
        /// protocols whose ProtocolId matches a required one are kept. For example, a channel
        /// supporting A and B with B and C required shows only B.
        /// </summary>
        private int InitialiseChannelList(
            IDTMCatalog dtmCatalogue,
            IDTMProxy dtmProxy,
            BusCategory[] requiredProtocols	// Required protocol support
        )
        {
            // Add in list of compatible channels, i.e. ones that match our
            // complete subnet requirements.

            // Fill ListView in GUI with filtered comm channels
            ICommChannelProxyList channels = dtmProxy.CommChannels;
            foreach (ICommChannelProxy commChannel in channels)
            {
                BusCategory[] categorySet = commChannel.SupportedProtocols;
                if (requiredProtocols != null && requiredProtocols.Length > 0)
                {
                    // Check required protocols are supported
                    IList supportedProtocols = new ArrayList();
                    foreach (BusCategory c in categorySet)
                    {
                        Guid supportedID = c.ProtocolId;
                        // Check if category is in required categories.
                        bool found =
                            Array.Exists<BusCategory>(requiredProtocols,
                                delegate(BusCategory requiredProtocol)
                                {
                                    Guid requiredID = requiredProtocol.ProtocolId;
                                    return requiredID.Equals(supportedID);
                                }
                            );
                        if (found)
                        {
                            supportedProtocols.Add(c);

                        }
                    }

                    categorySet = new BusCategory[supportedProtocols.Count];
                    supportedProtocols.CopyTo(categorySet, 0);
                }

                // A channel left with no protocols, whether filtered out or supporting none, is
                // not listed. SupportedProtocols must not be null, since its Length is read here.
                if (categorySet.Length > 0)
                {
                    // Need to display this comm channel
                    string protocolList = Misc.ProtocolHelper.FormatProtocolList(dtmCatalogue, categorySet);

                    string channelID = commChannel.ChannelID;
                    string channelLabel = commChannel.ChannelLabel;

                    // Add to the matching subnet list

                    string[] itemStrings = new string[] { channelLabel, protocolList };
                    ListViewItem item = new ListViewItem(itemStrings);
                    // The tag holds the channel id that SetChannelIDAndClose reads back.
                    item.Tag = channelID;

                    m_channelList.Items.Add(item);
                }
            }

            // Initial ascending sort on the channel label column.
            ColumnClickEventArgs args = new ColumnClickEventArgs(0);
            channelList_ColumnClick(null, args);


            // Preselecting the top row enables OK when the dialog opens.
            ListViewItem topItem = m_channelList.TopItem;
            if (topItem != null)
            {
                topItem.Selected = true;
            }

            return (m_channelList.Items.Count);
        }

        private void SetColumnWidths()
        {
            // The width is split in half, with the frame border taken from the protocol column.
            // For example, a 400 pixel list with a 4 pixel border gives 200 and 196.
            int totalWidth = m_channelList.Width;

            double channelWidth = totalWidth * 0.5;
            double protocolWidth = totalWidth * 0.5;

            int borderToRemove = SystemInformation.FrameBorderSize.Width;

            channelHeader.Width = (int)Math.Round(channelWidth);
            protocolHeader.Width = (int)Math.Round(protocolWidth) - borderToRemove;

            Refresh();
        }
        #endregion // Initialise

        #endregion // Private Methods

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTMChannelSelectionDialog));
            this.m_channelList = new System.Windows.Forms.ListView();
            this.channelHeader = new System.Windows.Forms.ColumnHeader();
            this.protocolHeader = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_channelList
            // 
            resources.ApplyResources(this.m_channelList, "m_channelList");
            this.m_channelList.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
            this.m_channelList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.channelHeader,
            this.protocolHeader});
            this.m_channelList.FullRowSelect = true;
            this.m_channelList.HideSelection = false;
            this.m_channelList.MultiSelect = false;
            this.m_channelList.Name = "m_channelList";
            this.m_channelList.UseCompatibleStateImageBehavior = false;
            this.m_channelList.View = System.Windows.Forms.View.Details;
            this.m_channelList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.channelList_ColumnClick);
            this.m_channelList.SelectedIndexChanged += new System.EventHandler(this.channelList_SelectedIndexChanged);
            this.m_channelList.DoubleClick += new System.EventHandler(this.channelList_DoubleClick);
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
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // DTMChannelSelectionDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_channelList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DTMChannelSelectionDialog";
            this.ShowInTaskbar = false;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OnHelpRequested);
            this.ResumeLayout(false);

        }
        #endregion // Component Designer generated code

        #region Private Members

        /// <summary>
        /// Stays null until a channel is chosen, either by the user or by auto-selection.
        /// </summary>
        private string m_selectedChannelId;
        /// <summary>
        /// True means the next sort of that column is ascending.
        /// </summary>
        private bool[] m_columnSortOrder;

        private ListView m_channelList;
        private System.Windows.Forms.ColumnHeader channelHeader;
        private System.Windows.Forms.ColumnHeader protocolHeader;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnHelp;
        private System.ComponentModel.IContainer components;

        #endregion // Private Members
    }

    #endregion // Class Definition
}

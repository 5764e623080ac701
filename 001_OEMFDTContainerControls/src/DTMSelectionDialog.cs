/*
 * Lets the user pick one DTM type from the DTM catalogue and returns it through SelectedDevice.
 * Each constructor fills the list its own way: every Communication-category entry, the entries
 * supporting the protocols of a given item's DTM type, or the entries supporting the protocols of
 * a topology's comm-channel root nodes. All three paths add rows through AddDeviceToListView,
 * which drops duplicate entries. Two of them then sort on the first column by calling the
 * column-click handler directly, which shares the per-column sort flags with user clicks. Callers
 * must show the dialog through ShowDialog(envGui, owner), because the parameterless ShowDialog
 * throws; after it closes, SelectedDevice holds the entry chosen with OK.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;

using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Controls
{
    /// <summary> 
    /// Dialog for selecting a DTM type from the DTM catalogue.
    /// </summary>
    public class DTMSelectionDialog : Form
    {
        /// <summary>
        /// Every row carries its DeviceTypeInfoEntry in Tag; the OK handler and the duplicate check
        /// both cast Tag back, so any row added by other means must carry the same type.
        /// </summary>
        private ListView m_dtmListView;
        private ColumnHeader DeviceType;
        private ColumnHeader Version;
        private ColumnHeader Vendor;
        private ColumnHeader FdtVersion;
        private GroupBox groupBox1;
        private Button btnOK;
        private Button btnCancel;
        private Button btnHelp;
        private System.ComponentModel.IContainer components;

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

        #region Window Management

        #region Constructors
        /// <summary>
        /// InitializeComponent must run before Initialise, which reads the list's column count and
        /// the help button. MinimumSize is taken from the size at construction time, so the user
        /// can enlarge the dialog but not shrink it below that size.
        /// </summary>
        public DTMSelectionDialog(IDTMCatalog dtmCatalogue)
        {
            InitializeComponent();
            Initialise();

            AddCommDtmsToList(dtmCatalogue);

            SetColumnWidths();
            this.MinimumSize = this.Size;
        }

        /// <summary>
        /// When the item's DTM type lists no protocols, or the list is null, no query is made and
        /// the dialog opens with an empty list and OK disabled.
        /// </summary>
        public DTMSelectionDialog(IDTMCatalog dtmCatalogue, IDTMListItem dtmItem)
        {
            InitializeComponent();
            Initialise();

            Fdt.BusCategory[] protocols = dtmItem.DTMTypeInfo.SupportedProtocols;
            if (protocols != null && protocols.Length > 0)
            {
                AddDtmsToList(dtmCatalogue, protocols);
            }

            this.MinimumSize = this.Size;
        }

        /// <summary>
        /// Only root nodes that are ICommChannelNode contribute protocols; other root nodes are
        /// skipped. Protocols are appended without merging, so a protocol offered by two channels
        /// is queried twice, and the repeated catalogue entries are then dropped by
        /// AddDeviceToListView.
        /// </summary>
        internal DTMSelectionDialog(IDTMCatalog dtmCatalogue, ITopology topology)
        {
            InitializeComponent();
            Initialise();

            ITopologyNodeCollection topologyNodes = topology.RootNodes;

            ArrayList protocols = new ArrayList();
            foreach (ITopologyNode node in topologyNodes)
            {
                ICommChannelNode commNode = node as ICommChannelNode;
                if (commNode != null)
                {
                    Fdt.BusCategory[] supportedProtocols = commNode.SupportedProtocols;
                    protocols.AddRange(supportedProtocols);
                }
            }

            // If no comm-channel root node was found, or none reported protocols, the catalogue is
            // not queried and the list stays empty.
            if (protocols.Count > 0)
            {
                Fdt.BusCategory[] supportedProtocols = new Fdt.BusCategory[protocols.Count];
                protocols.CopyTo(supportedProtocols, 0);

                AddDtmsToList(dtmCatalogue, supportedProtocols);
            }

            this.MinimumSize = this.Size;
        }
        #endregion // Constructors
        #endregion // Window Management

        #region Event Handlers
        /// <summary> 
        ///    This handles the Click action on the Cancel button.
        ///
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void HandleClickEventCancelClick(
                                                    System.Object sender,
                                                    System.EventArgs eventArgs
                                                )
        {
            // btnCancel.DialogResult is Cancel, so the dialog reports Cancel, and SelectedDevice
            // keeps whatever it held before, which is null unless a caller set it.
            try
            {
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
        private void HandleClickEventHelpClick(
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
                UtilityManager.ShowHelp(Name);
            }
            catch (Exception except)
            {
                UtilityManager.LogEntryPointError(except, this);
            }
        }


        /// <summary> 
        ///    This handles the Click action on the OK button.
        ///    Sets the selected DTM and closes the window
        ///
        ///    Note:
        ///    Since we can open other dialogs from this screen we need to make sure that any exceptions 
        ///    raised at this level do not impact the calling parent window. 
        /// </summary>
        private void HandleClickEventOkClick(
                                                    System.Object sender,
                                                    System.EventArgs eventArgs
                                                )
        {
            // MultiSelect is false, so index 0 is the one selected row. The selection handler
            // enables OK only while a row is selected. Any exception here is shown through
            // LogEntryPointError and is not passed up to the owner window.
            try
            {
                ListView.SelectedListViewItemCollection selectedItems = m_dtmListView.SelectedItems;
                ListViewItem selectedItem = selectedItems[0];

                // The cast holds because AddDeviceToListView stores a DeviceTypeInfoEntry in every
                // item's Tag.
                _selectedDevice = (DeviceTypeInfoEntry)selectedItem.Tag;

                Close();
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
        private void HandleColumnClickEventListViewColumnClick(
                                                                    System.Object sender,
                                                                    ColumnClickEventArgs eventArgs
                                                                )
        {
            // Each click on a column sorts by that column and then flips the flag, so clicks
            // alternate the direction. All flags start true, so clicking column 2 three times
            // sorts it ascending, then descending, then ascending. Assigning ListViewItemSorter
            // makes the ListView re-sort at once. The fill methods call this handler with column
            // 0, so the list opens sorted on the first column, and the user's first click on that
            // column reverses the order.
            try
            {
                int column = eventArgs.Column;
                bool ascending = _columnSortOrder[column];
                NetworkViewControl.NetworkViewSortOrder comparer = new NetworkViewControl.NetworkViewSortOrder(column, ascending);
                m_dtmListView.ListViewItemSorter = comparer;
                _columnSortOrder[column] = !ascending;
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
        private void HandleDoubleClickEventListViewDoubleClick(
                                                                    System.Object sender,
                                                                    System.EventArgs eventArgs
                                                                )
        {
            // Routing through the OK button lets a double-click use the same selection logic and
            // the same DialogResult as clicking OK.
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
        /// Handles the dialog being resized by resizing the list columns.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void HandleResizeEventDialogResize(
                                                        System.Object sender,
                                                        System.EventArgs eventArgs)
        {
            // This is wired to the form's Resize event, not the list's, and it recomputes the
            // widths from the list's current width.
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
        /// Handles the list's selected index changing
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The event data.</param>
        private void HandleSelectedIndexChangedEventListViewSelectedIndexChanged(
                                                                                    System.Object sender,
                                                                                    System.EventArgs eventArgs)
        {
            // With MultiSelect false the count is 0 or 1, so OK is enabled exactly while a row is
            // selected.
            try
            {
                int count = m_dtmListView.SelectedItems.Count;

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
        /// <param name="sender">The object firing the event.</param>
        /// <param name="args">The event data.</param>
        private void OnHelpRequested(
                                        object sender,
                                        HelpEventArgs args
                                    )

        {
            // Marking the request handled stops HelpRequested from bubbling to parent controls, so
            // help is shown only once.
            ShowHelp();
            args.Handled = true;
        }

        /// <summary>
        /// Runs when the form first loads, after ShowDialog has set OK's state. Selecting the top
        /// row raises SelectedIndexChanged, which enables OK. TopItem is null for an empty list, so
        /// nothing gets selected and OK stays disabled.
        /// </summary>
        private void HandleLoad(object sender, EventArgs e)
        {
            ListViewItem topItem = m_dtmListView.TopItem;
            if (topItem != null)
            {
                topItem.Selected = true;
            }
        }

        #endregion // Event Handlers

        #region Properties
        /// <summary>
        /// Stays null until OK is clicked with a row selected. The setter only stores the value;
        /// nothing in this class selects a row to match it.
        /// </summary>
        public DeviceTypeInfoEntry SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
            }
        }
        #endregion // Properties

        #region ShowDialog
        /// <summary>
        /// Hides Form.ShowDialog() for calls made through a DTMSelectionDialog reference. The
        /// message is a localised resource string.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            throw new InvalidOperationException(NetworkViewControl.LoadString("DTMSelectionDialog_InvalidOperation"));
        }

        /// <summary>
        /// OK is enabled from the item count before the form is shown, and HandleLoad then selects
        /// the top row. The widths are recomputed here because two constructors do not set them.
        /// </summary>
        public DialogResult ShowDialog(IEnvironmentGui envGui, IWin32Window owner)
        {
            int itemCount = m_dtmListView.Items.Count;
            //OK is only available if there are items to select
            btnOK.Enabled = (itemCount != 0);

            SetColumnWidths();

            return base.ShowDialog(owner);
        }
        #endregion // ShowDialog

        #region Private Methods
        /// <summary>
        /// Builds the catalogue filter "Type = 'Communication'" from the enum member's name. Every
        /// matching entry goes through the duplicate check, and the list is then sorted on column
        /// 0.
        /// </summary>
        private void AddCommDtmsToList(IDTMCatalog dtmCatalogue)
        {
            string type = Fdt.Dtm.DtmCategory.Communication.ToString();
            string query = string.Format("Type = '{0}'", type);
            DeviceTypeInfoEntry[] deviceInfoList = dtmCatalogue.DeviceTypeQuery(query, "Type");
            foreach (DeviceTypeInfoEntry deviceInfo in deviceInfoList)
            {
                AddDeviceToListView(deviceInfo);
            }

            HandleColumnClickEventListViewColumnClick(null, new ColumnClickEventArgs(0));
        }

        /// <summary>
        /// The cells follow the header order DeviceType, Version, Vendor, FdtVersion. A non-empty
        /// date is appended to the version, so version "1.2" with date text "d" is shown as "1.2 (
        /// d )".
        /// </summary>
        private void AddDeviceToListView(DeviceTypeInfoEntry deviceInfo)
        {
            string version = deviceInfo.Version;
            string date = deviceInfo.Date;
            if (!string.IsNullOrEmpty(date))
            {
                version += " ( " + date + " )";
            }
            string[] deviceRow = new string[]
                                     {
                                         deviceInfo.Name,
                                         version,
                                         deviceInfo.Vendor.Name,
                                         deviceInfo.FdtVersion.ToString(),
                                     };

            ListViewItem deviceItem = new ListViewItem(deviceRow);
            deviceItem.Tag = deviceInfo;

            // The key joins the entry's fields as text with no separators; Vendor is joined
            // through its ToString rather than Vendor.Name. Each new entry is compared against
            // every existing row, so adding n entries costs on the order of n squared comparisons.
            string deviceKey = deviceInfo.DTMType +
                               deviceInfo.Name +
                               deviceInfo.Version +
                               deviceInfo.Vendor +
                               deviceInfo.Date +
                               deviceInfo.Classifications +
                               deviceInfo.Id;

            foreach (ListViewItem item in m_dtmListView.Items)
            {
                DeviceTypeInfoEntry tag = (DeviceTypeInfoEntry)item.Tag;
                string tagKey = tag.DTMType +
                                tag.Name +
                                tag.Version +
                                tag.Vendor +
                                tag.Date +
                                tag.Classifications +
                                tag.Id;

                // The comparison is ordinal and case-sensitive. On a match the first entry stays
                // in the list and the new one is dropped, with only a trace message.
                if (string.Equals(deviceKey, tagKey))
                {
                    System.Diagnostics.Trace.WriteLine("'" + deviceInfo.Name + "' already exists in the list. Additional adding is skipped.");
                    return;
                }
            }

            m_dtmListView.Items.Add(deviceItem);
        }

        /// <summary>
        /// Adds relevent DTMs to the list based on the supported protocols
        /// </summary>
        /// <param name="dtmCatalogue">The DTM catalogue to query.</param>
        /// <param name="supportedProtocols">The protocol types the DTMs must support</param>
        private void AddDtmsToList(IDTMCatalog dtmCatalogue, IEnumerable<Fdt.BusCategory> supportedProtocols)
        {
            // Each input protocol is rebuilt with the same id and name but the Supported category
            // type, so the query finds DTMs supporting that protocol however the input category
            // was typed. Entries returned for several protocols appear once, because of the
            // duplicate check.
            foreach (Fdt.BusCategory protocol in supportedProtocols)
            {
                Fdt.BusCategory proto = new Fdt.BusCategory(
                    protocol.ProtocolId, protocol.ProtocolName, Fdt.BusCategory.CategoryType.Supported);
                proto.CommunicationType = Fdt.BusCategory.CategoryType.Supported;

                DeviceTypeInfoEntry[] deviceInfoList = dtmCatalogue.DeviceTypeByProtocolQuery(proto);
                foreach (DeviceTypeInfoEntry deviceInfo in deviceInfoList)
                {
                    AddDeviceToListView(deviceInfo);
                }
            }

            // Sorts the filled list on the first column, in the same way as the communication-only
            // fill.
            ColumnClickEventArgs args = new ColumnClickEventArgs(0);
            HandleColumnClickEventListViewColumnClick(null, args);
        }

        /// <summary>
        /// Gives every column an ascending first sort. The help button is shown only if a help
        /// mapper has been set, the help file exists, and the mapper returns a non-empty context id
        /// for this form's Name.
        /// </summary>
        private void Initialise()
        {
            // Try to set the context sensitive help button
            this.btnHelp.Visible = UtilityManager.IsHelpAvailableForControl(this);

            _selectedDevice = null;

            int colCnt = m_dtmListView.Columns.Count;
            _columnSortOrder = new bool[colCnt];
            for (int i = 0; i < colCnt; ++i)
            {
                _columnSortOrder[i] = true;
            }
        }

        /// <summary>
        /// The frame border width is taken off first, and the rest is split 31/23/27/19 percent,
        /// which adds up to 100. For example, a list 404 wide with a border of 4 leaves 400, giving
        /// widths of 124, 92, 108 and 76. Each width is rounded on its own, so the total can differ
        /// by a pixel.
        /// </summary>
        private void SetColumnWidths()
        {
            int totalWidth = m_dtmListView.Width - SystemInformation.FrameBorderSize.Width;

            const double percentPart = 100.0;
            double onePercentWidth = totalWidth / percentPart;

            double deviceColWidth = onePercentWidth * 31;
            double vendorColWidth = onePercentWidth * 23;
            double versionColWidth = onePercentWidth * 27;
            double fdtVersionColWidth = onePercentWidth * 19;

            DeviceType.Width = (int)Math.Round(deviceColWidth);
            Vendor.Width = (int)Math.Round(vendorColWidth);
            Version.Width = (int)Math.Round(versionColWidth);
            FdtVersion.Width = (int)Math.Round(fdtVersionColWidth);

            // Repaints the whole form so the new header widths appear at once.
            Refresh();
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTMSelectionDialog));
            this.m_dtmListView = new System.Windows.Forms.ListView();
            this.DeviceType = new System.Windows.Forms.ColumnHeader();
            this.Version = new System.Windows.Forms.ColumnHeader();
            this.Vendor = new System.Windows.Forms.ColumnHeader();
            this.FdtVersion = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_dtmListView
            // 
            resources.ApplyResources(this.m_dtmListView, "m_dtmListView");
            this.m_dtmListView.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
            this.m_dtmListView.AllowColumnReorder = true;
            this.m_dtmListView.AutoArrange = false;
            this.m_dtmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DeviceType,
            this.Version,
            this.Vendor,
            this.FdtVersion});
            this.m_dtmListView.FullRowSelect = true;
            this.m_dtmListView.HideSelection = false;
            this.m_dtmListView.MultiSelect = false;
            this.m_dtmListView.Name = "m_dtmListView";
            this.m_dtmListView.UseCompatibleStateImageBehavior = false;
            this.m_dtmListView.View = System.Windows.Forms.View.Details;
            this.m_dtmListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.HandleColumnClickEventListViewColumnClick);
            this.m_dtmListView.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChangedEventListViewSelectedIndexChanged);
            this.m_dtmListView.DoubleClick += new System.EventHandler(this.HandleDoubleClickEventListViewDoubleClick);
            // 
            // DeviceType
            // 
            resources.ApplyResources(this.DeviceType, "DeviceType");
            // 
            // Version
            // 
            resources.ApplyResources(this.Version, "Version");
            // 
            // Vendor
            // 
            resources.ApplyResources(this.Vendor, "Vendor");
            // 
            // FdtVersion
            // 
            resources.ApplyResources(this.FdtVersion, "FdtVersion");
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.HandleClickEventOkClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.HandleClickEventCancelClick);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.HandleClickEventHelpClick);
            // 
            // DTMSelectionDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_dtmListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DTMSelectionDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.HandleLoad);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OnHelpRequested);
            this.Resize += new System.EventHandler(this.HandleResizeEventDialogResize);
            this.ResumeLayout(false);

        }
        #endregion // Component Designer generated code

        #region Private Members

        /// <summary>
        /// Holds one flag per column, meaning the next sort on that column is ascending when true.
        /// It is sized from the column count, so the column index from a click is always in range.
        /// </summary>
        private bool[] _columnSortOrder;
        /// <summary>
        /// Written only by the OK handler and by the property setter; Initialise resets it to null.
        /// </summary>
        private DeviceTypeInfoEntry _selectedDevice;
        #endregion // Private Members
    }
}

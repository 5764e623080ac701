/*
 * A resizable tool-window dialog that lists the communication channels of a DTM proxy, one row per
 * channel showing its ID and a formatted list of its supported protocols, with the channel proxy
 * kept in the row's Tag. The constructor fills the list, sorts it by the first column, selects the
 * top row and then sizes the two columns. A right-click on a row, or Shift+F10 with a row
 * selected, builds a context menu for that channel from the menu template and records that channel
 * as the current one. Choosing a menu entry runs the function on the current channel and then
 * closes the dialog. Help comes through the utility manager, from the Help button or the help key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using DTMDialog = OEMFDTContainer.Runtime.Callbacks.DTMDialog;
using OEMFDTContainer.Controls.Misc;

namespace OEMFDTContainer.Controls
{
	/// <summary>
	///	A dialogue that displays a list of channels.
	/// </summary>
    public class DTMChannelDisplayDialog : Form
    {
        #region MemberVariables
        /// <summary>
        /// One flag per column giving the direction of the next sort on that column, where true
        /// means increasing; each click flips it, so repeated clicks alternate.
        /// </summary>
        private bool[] _columnSortOrder;
        /// <summary>
        /// Loaded into a fresh menu control every time a channel menu is built.
        /// </summary>
        private string _menuTemplate;
        /// <summary>
        /// Channel whose context menu was last shown; it is set only when a menu was actually
        /// built, and the menu click handler runs the chosen function on it.
        /// </summary>
        private ICommChannelProxy _currentChannel;
        private IEnvironmentGui _envGui;
        /// <summary>
        /// Replaced by a new instance on every menu build; the click handler is attached only to an
        /// instance that produced a menu.
        /// </summary>
        private DTMFunctionMenuCtrl _menuCtrl;

        private Button btnHelp;
        private Button btnClose;
        private GroupBox groupBox1;
        private ListView m_channelList;
        private System.Windows.Forms.ColumnHeader channelHeader;
        private System.Windows.Forms.ColumnHeader protocolHeader;
        private Label label1;

        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="menuTemplate">The XML template for loading menus.</param>
        /// <param name="dtmCatalogue">The DTM catalog.</param>
        /// <param name="dtmProxy">The DTM instance.</param>
        /// <param name="envGui">The environment gui.</param>
        public DTMChannelDisplayDialog(string menuTemplate, IDTMCatalog dtmCatalogue, IDTMProxy dtmProxy, IEnvironmentGui envGui)
        {
            InitializeComponent();

            // Only show the Help button if there is a help facility available
            btnHelp.Visible = UtilityManager.IsHelpAvailableForControl(this);

            // The array is sized after InitializeComponent has added the columns, giving one flag
            // per column (two here), all starting as increasing.
            int nColumnCount = m_channelList.Columns.Count;
            _columnSortOrder = new bool[nColumnCount];

            for (int i = 0; i < nColumnCount; ++i)
            {
                _columnSortOrder[i] = true;
            }

            // The initial sort inside InitialiseChannelList reads _columnSortOrder, so the array
            // must be filled before this call.
            InitialiseChannelList(dtmCatalogue, dtmProxy);
            // Widths are derived from the list's width as set by the localized resources in
            // InitializeComponent.
            SetColumnWidths();

            _menuTemplate = menuTemplate;
            _currentChannel = null;
            _envGui = envGui;
            _menuCtrl = null;

            // Determine the minimum size of the window based on the current size, after localisation.
            MinimumSize = Size;
        }

        #endregion

        #region EventDelegates

        private void btnHelp_Click(object sender,
                                   EventArgs eventArgs)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            try
            {
                UtilityManager.ShowHelp(Name);
            }
            catch (Exception e)
            {
                UtilityManager.LogEntryPointError(e, this);
            }
        }

        private void channelList_ColumnClick(object sender,
                                             ColumnClickEventArgs eventArgs)
        {
            int column = eventArgs.Column;
            // Example: the first click on column 0 reads true and sorts increasing, then stores
            // false, so the next click sorts decreasing.
            bool increasingOrder = _columnSortOrder[column];

            NetworkViewControl.NetworkViewSortOrder sort = new NetworkViewControl.NetworkViewSortOrder(column, increasingOrder);

            // Assigning a sorter to a ListView sorts its items straight away.
            m_channelList.ListViewItemSorter = sort;

            _columnSortOrder[column] = !increasingOrder;
        }

        private void channelList_KeyDown(object sender,
                                         KeyEventArgs eventArgs)
        {
            try
            {
                // By default, assume we are handling the event
                bool eventHandled = true;

                //	context menu support
                switch (eventArgs.KeyCode)
                {
                    // Shift+F10 opens the menu only when a row is selected; because MultiSelect is
                    // off, the first selected item is the only one.
                    case Keys.F10:
                        {
                            if (eventArgs.Shift && m_channelList.SelectedItems.Count > 0)
                            {
                                ListViewItem currentItem = m_channelList.SelectedItems[0];
                                // The menu is placed at the mouse pointer, converted into list
                                // coordinates, rather than at the selected row.
                                System.Drawing.Point mousePos = m_channelList.PointToClient(Control.MousePosition);

                                ShowChannelMenu(mousePos.X, mousePos.Y, currentItem);
                            }
                            break;
                        }

                    default:
                        {
                            // We are not actually handling the event
                            eventHandled = false;
                            break;
                        }
                }

                // F10 is marked handled whether or not a menu was shown; every other key is passed
                // on.
                eventArgs.Handled = eventHandled;
            }
            catch (Exception e)
            {
                UtilityManager.LogEntryPointError(e, this);
            }
        }

        private void channelList_MouseDown(object sender, MouseEventArgs eventArgs)
        {
            try
            {
                if (eventArgs.Button == MouseButtons.Right)
                {
                    // A right-click on empty space finds no item, so no menu appears.
                    ListViewItem item = m_channelList.GetItemAt(eventArgs.X, eventArgs.Y);

                    if (item != null)
                    {
                        ShowChannelMenu(eventArgs.X, eventArgs.Y, item);
                    }
                }
            }
            catch (Exception e)
            {
                UtilityManager.LogEntryPointError(e, this);
            }
        }

        /// <summary>
        /// The outer finally closes the dialog after any menu choice, even when the function
        /// throws. The inner catch logs that failure against the parent form. Only FDT 1.2x channel
        /// proxies are executed, and they are reached through IProxyBaseFunctions.
        /// </summary>
        void OnChannelContextFunctionMenuClicked(object sender, DTMFunctionMenuClickedEventArgs eventArgs)
        {
            try
            {
                try
                {
                    if ((_currentChannel != null)
                        && (_currentChannel is IFDT12xCommChannelProxy))
                    {
                        // Execute the function in no modal mode (coperation)
                        ((_currentChannel as IFDT12xCommChannelProxy) as IProxyBaseFunctions).ExecuteFunction(eventArgs.FunctionItem);
                    }
                }
                catch (Exception e)
                {
                    UtilityManager.LogEntryPointError(e, ParentForm);
                }
            }
            finally
            {
                Close();
            }
        }

        private void OnHelpRequested(object sender, HelpEventArgs args)
        {
            ShowHelp();

            // Marking the request handled keeps it from going on to parent controls.
            args.Handled = true;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// A template load failure is logged and the build still goes ahead. A menu is built only
        /// for an IFDT12xCommChannelProxy; any other channel, or a build that throws, gives null.
        /// </summary>
        private ContextMenu GetChannelMenu(ICommChannelProxy channelProxy)
        {
            ContextMenu menu = null;

            _menuCtrl = new DTMFunctionMenuCtrl();
            try
            {
                _menuCtrl.LoadMenuTemplate(_menuTemplate);
            }
            catch (Exception e)
            {
                UtilityManager.LogEntryPointError(e, ParentForm);
            }

            try
            {
                IFDT12xCommChannelProxy proxy12 = channelProxy as IFDT12xCommChannelProxy;
                if (null != proxy12)
                {
                    menu = _menuCtrl.BuildMenu(proxy12);
                }
            }
            catch
            {
                // On a build failure an error message is shown, looked up by this key, and focus
                // is then returned to the dialog.
                NetworkViewControl.DisplayMessage(_envGui, DTMDialog.MessageButtonsEnum.OK, DTMDialog.MessageTypeEnum.Error, "ChannelDisplayDialog_NoMenu");
                Focus();
            }

            if (menu != null)
            {
                // The handler is hooked up only when there is a menu, so a discarded control never
                // raises clicks.
                _menuCtrl.DTMContextFunctionMenuClicked += new DTMFunctionMenuCtrl.DTMFunctionMenuClickedEventHandler(OnChannelContextFunctionMenuClicked);
            }

            return menu;
        }

        /// <summary>
        /// Each row holds the channel ID and the protocol text. Its Tag keeps the channel proxy,
        /// which ShowChannelMenu reads back later.
        /// </summary>
        private void InitialiseChannelList(IDTMCatalog dtmCatalogue, IDTMProxy dtmProxy)
        {
            ICommChannelProxyList commChannels = dtmProxy.CommChannels;
            int commChannelCount = commChannels.Count();

            for (int i = 0; i < commChannelCount; ++i)
            {
                ICommChannelProxy commChannel = commChannels[i];
                Fdt.BusCategory[] protocols = commChannel.SupportedProtocols;
                string protocolList = ProtocolHelper.FormatProtocolList(dtmCatalogue, protocols);
                string channelId = commChannel.ChannelID;
                string[] lvSubitem = { channelId, protocolList };
                ListViewItem lvi = new ListViewItem(lvSubitem);

                m_channelList.Items.Add(lvi);
                lvi.Tag = commChannel;
            }

            // This acts like a click on column 0: it sorts by channel ID in increasing order and
            // flips that column's flag, so the user's first click on it sorts decreasing.
            ColumnClickEventArgs args = new ColumnClickEventArgs(0);

            channelList_ColumnClick(null, args);

            // After sorting, the top row gets selected; an empty list has no top item and nothing
            // is selected.
            ListViewItem item = m_channelList.TopItem;
            if (item != null)
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// The list width is split evenly, and the protocol column is narrowed by the frame border.
        /// Example: width 300 and border 4 give 150 and 146.
        /// </summary>
        private void SetColumnWidths()
        {
            int headerSize = m_channelList.Width;
            double channelSize = headerSize * .5;
            double protocolSize = headerSize * .5;

            // Leave room for the frame border
            int borderWidth = SystemInformation.FrameBorderSize.Width;

            channelHeader.Width = (int)Math.Round(channelSize);
            protocolHeader.Width = (int)Math.Round(protocolSize) - borderWidth;

            Refresh();
        }

        private void ShowChannelMenu(int xPos, int yPos, ListViewItem item)
        {
            // The previous cursor is restored in finally, so the wait cursor is undone even if
            // building the menu throws.
            Cursor currentCursor = Cursor.Current;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                ICommChannelProxy channel = item.Tag as ICommChannelProxy;

                if (channel != null)
                {
                    ContextMenu menu = GetChannelMenu(channel);
                    if (menu != null)
                    {
                        // The current channel changes only when a menu is shown, so a failed build
                        // leaves the earlier value in place.
                        _currentChannel = channel;
                        menu.Show(m_channelList, new Point(xPos, yPos));
                    }
                }
            }
            finally
            {
                Cursor.Current = currentCursor;
            }
        }
        #endregion

        #region Windows Dialog Designer

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DTMChannelDisplayDialog));
            btnHelp = new System.Windows.Forms.Button();
            btnClose = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            m_channelList = new System.Windows.Forms.ListView();
            channelHeader = new System.Windows.Forms.ColumnHeader();
            protocolHeader = new System.Windows.Forms.ColumnHeader();
            label1 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // btnHelp
            // 
            resources.ApplyResources(btnHelp, "btnHelp");
            btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            btnHelp.Name = "btnHelp";
            btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(btnClose, "btnClose");
            btnClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnClose.Name = "btnClose";
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // m_channelList
            // 
            resources.ApplyResources(m_channelList, "m_channelList");
            m_channelList.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
            m_channelList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            channelHeader,
            protocolHeader});
            m_channelList.FullRowSelect = true;
            m_channelList.HideSelection = false;
            m_channelList.MultiSelect = false;
            m_channelList.Name = "m_channelList";
            m_channelList.UseCompatibleStateImageBehavior = false;
            m_channelList.View = System.Windows.Forms.View.Details;
            m_channelList.ColumnClick += new ColumnClickEventHandler(this.channelList_ColumnClick);
            m_channelList.KeyDown += new KeyEventHandler(this.channelList_KeyDown);
            m_channelList.MouseDown += new MouseEventHandler(this.channelList_MouseDown);
            // 
            // channelHeader
            // 
            resources.ApplyResources(channelHeader, "channelHeader");
            // 
            // protocolHeader
            // 
            resources.ApplyResources(protocolHeader, "protocolHeader");
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // DTMChannelDisplayDialog
            // 
            AcceptButton = btnClose;
            resources.ApplyResources(this, "$this");
            AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            CancelButton = btnClose;
            Controls.Add(label1);
            Controls.Add(btnClose);
            Controls.Add(groupBox1);
            Controls.Add(m_channelList);
            Controls.Add(btnHelp);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "DTMChannelDisplayDialog";
            ShowInTaskbar = false;
            HelpRequested += new HelpEventHandler(this.OnHelpRequested);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit dispose, not when called from the
            // finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}

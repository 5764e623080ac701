using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using OEMFDTContainer.Controls.Misc;
using System.Collections.Generic;
using OEMFDTContainer.Runtime;
using Fdt;
using System.Linq;
using static OEMFDTContainer.Controls.NetworkViewControl;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Dialog for selecting the communication channels of a DTM to scan.
    /// </summary>
    public partial class DTMScanChannelSelectionDialog : Form
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DTMScanChannelSelectionDialog"/> class.
        /// </summary>
        public DTMScanChannelSelectionDialog()
        {
            InitializeInternal();
        }

        #endregion

        #region ControlEvents

        /// <summary>
        /// Handles the Click event of the btnCancel control. Close the dialog without selecting any channel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, EventArgs eventArgs)
        {
            // Event handlers are entry points, so exceptions are logged here instead of escaping
            // into the message loop.
            try
            {
                this.Close();
            }
            catch (Exception exception)
            {
                UtilityManager.LogEntryPointError(exception, this);
            }   
        }

        /// <summary>
        /// Handles the Click event of the btnOK control. Sets the selected channel ID and the dialog results and  Close the dialog.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, EventArgs eventArgs)
        {
            try
            {
                SetChannelIDAndClose(m_channelList.CheckedItems);
            }
            catch (Exception exception)
            {
                UtilityManager.LogEntryPointError(exception, this);
            }
        }

        /// <summary>
        /// Handles the Resize event of the channelList control.  Set columnWidth on resizing of the list view.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void channelList_Resize(object sender, EventArgs eventArgs)
        {
            try
            {
                SetColumnWidths();
            }
            catch (Exception exception)
            {
                UtilityManager.LogEntryPointError(exception, this);
            }
        }

        /// <summary>
        /// Handles the ItemChecked event of the m_channelList control. Enables the OK button while at least one channel is checked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.ItemCheckedEventArgs"/> instance containing the event data.</param>
        private void m_channelList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            try
            {
                // Recounted on every check change, including programmatic ones.
                var checkCounts = m_channelList.CheckedItems.Count;

                this.btnOK.Enabled = checkCounts != 0;
            }
            catch (Exception exception)
            {
                UtilityManager.LogEntryPointError(exception, this);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the selected channel id list.
        /// </summary>
        /// <value>The selected channel id list.</value>
        public List<ICommChannelProxy> SelectedChannelIdList
        {
            get
            {
                return m_selectedChannelIdList;
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Displays the dialog
        /// </summary>
        /// <param name="owner">The owner of the dialog</param>
        /// <param name="required">an array of required protocols or null</param>
        /// <returns>OK if a selection has been made, else Cancel</returns>
        public DialogResult ShowDialog(Control owner, IDTMCatalog dtmCatalogue, IDTMProxy dtmProxy, BusCategory[] required)
        {
            // The returned count decides whether the dialog appears at all: zero closes it at
            // once, one selects that channel without asking, and two or more show it modally.
            var channelCount = this.InitialiseChannelList(dtmCatalogue, dtmProxy, required);

            if (channelCount == 0)
            {
                // With no matching channel the caller gets None rather than OK or Cancel, and
                // SelectedChannelIdList stays empty.
                this.DialogResult = DialogResult.None;
                this.Close();

                // Tell the caller that we didn't complete any action
                return this.DialogResult;
            }
            else if (channelCount == 1)
            {
                // Checking the only item puts it into CheckedItems, which SetChannelIDAndClose
                // reads; this also raises ItemChecked.
                this.m_channelList.Items[0].Checked = true;

                this.SetChannelIDAndClose(this.m_channelList.CheckedItems);

                // Tell the caller that we completed successfully
                return DialogResult.OK;
            }

            return base.ShowDialog(owner);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Sets the channel ID and close.
        /// </summary>
        /// <param name="items">The items.</param>
        private void SetChannelIDAndClose(ListView.CheckedListViewItemCollection items)
        {
            foreach (ListViewItem selectedItem in items)
            {
                // Each Tag was set to its channel proxy when the item was listed, so the cast
                // holds for every item that InitialiseChannelList added.
                m_selectedChannelIdList.Add((ICommChannelProxy)selectedItem.Tag);
            }

            // Set here as well as by the OK button's DialogResult, because the single-channel path
            // in ShowDialog closes without any button click.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Initializes the internal.
        /// </summary>
        private void InitializeInternal()
        {
            this.InitializeComponent();

            // Created once per dialog; SetChannelIDAndClose only appends to it.
            m_selectedChannelIdList = new List<ICommChannelProxy>();
            // Sizes the columns for the initial list width; later width changes are handled by
            // channelList_Resize.
            this.SetColumnWidths();

            // Taken after the designer layout, so the user can enlarge the dialog but not shrink
            // it below its designed size.
            this.MinimumSize = this.Size;
        }

        /// <summary>
        /// Initialises the channel list.
        /// </summary>
        private int InitialiseChannelList(IDTMCatalog dtmCatalogue, IDTMProxy dtmProxy, BusCategory[] requiredProtocols)
        {
            var commChannelList = dtmProxy.CommChannels;

            foreach (ICommChannelProxy channel in commChannelList)
            {
                var supportedProtocols = channel.SupportedProtocols;

                // A null or empty required list means no filtering, so every supported protocol of
                // the channel is listed.
                if (requiredProtocols != null && requiredProtocols.Length > 0)
                {
                    var matchingProtocols = new ArrayList();

                    foreach (var supportedProtocol in supportedProtocols)
                    {
                        var supportedProtocolID = supportedProtocol.ProtocolId;

                        // If this protocol is required then add it to the list
                        if (requiredProtocols.Any(requiredProtocol => requiredProtocol.ProtocolId.Equals(supportedProtocolID)))
                        {
                            matchingProtocols.Add(supportedProtocol);
                        }
                    }

                    // Copy matching protocols back to the supported protocols array
                    supportedProtocols = new BusCategory[matchingProtocols.Count];
                    matchingProtocols.CopyTo(supportedProtocols, 0);
                }

                // A channel left with no protocol after filtering, or with none to begin with, is
                // not listed and does not count.
                if (supportedProtocols.Length > 0)
                {
                    var formattedProtocolList = ProtocolHelper.FormatProtocolList(dtmCatalogue, supportedProtocols);

                    var channelLabel = channel.ChannelLabel;

                    var item = new ListViewItem(new[] { channelLabel, formattedProtocolList });
                    item.Tag = channel;

                    this.m_channelList.Items.Add(item);
                }
            }

            try
            {
                var networkViewSortOrder = new NetworkViewSortOrder(0, true);
                // Assigning the sorter sorts the items already added; a failure here is logged and
                // the unsorted list is still used and counted.
                this.m_channelList.ListViewItemSorter = networkViewSortOrder;
            }
            catch (Exception exception)
            {
                UtilityManager.LogEntryPointError(exception, this);
            }

            return this.m_channelList.Items.Count;
        }

        /// <summary>
        /// Sets the column widths.
        /// </summary>
        private void SetColumnWidths()
        {
            var width = this.m_channelList.Width;
            // Each column gets half the list width, and the protocol column gives up the frame
            // border width; a width of 400 with a border of 4 gives 200 and 196.
            var channelWidth = width * 0.5;
            var protocolWidth = width * 0.5;

            var borderSize = SystemInformation.FrameBorderSize.Width;

            this.channelHeader.Width = (int)Math.Round(channelWidth);
            this.protocolHeader.Width = (int)Math.Round(protocolWidth) - borderSize;
            this.Refresh();
        }
        #endregion

        #region Fields
        private List<ICommChannelProxy> m_selectedChannelIdList;

        #endregion


    }
}

/*
 * A user control for browsing a DTM catalog through three linked views: a combo box of queries, a
 * tree of catalog entries that group device types, and a detail list of those device types.
 * Choosing a query fills the tree, the first tree node is then selected, and that selection fills
 * the list. Each step first raises a public event, and a client handler that returns true stops
 * the built-in step that would follow. The catalog, resource manager and culture come from
 * SetDataControl or the single setters and must be set before a query is chosen. The list supports
 * column sorting and dragging a device type out as a "TypeInfoProvider" data object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Reflection;
using OEMFDTContainer.Runtime;
using DTMCatalogData = OEMFDTContainer.Runtime.DTMCatalogData;
using System.Linq;


namespace OEMFDTContainer.Controls
{
    public partial class DTMCatalogCtrl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Indices into m_stdImageList, which the designer fills with five images (keys 0 to 4);
        /// the tree and the list both use these as fallback icons by DTM category.
        /// </summary>
        private const int m_StdImage_CommDevice = 0;    // device image with communication symbol
        private const int m_StdImage_FieldDevice = 1;    // just device
        private const int m_StdImage_GatewayDevice = 2;    // gateway devices
        private const int m_StdImage_ModuleDevice = 3;    // module devices 
        private const int m_StdImage_BlockDevice = 4;    // block devices 

        #region " Member "

        #region " Delegates "

        /// <summary>
        /// Query and tree handlers return true to mark the change as handled, which skips the
        /// control's own refill; the return values of the two list handlers are ignored.
        /// </summary>
        public delegate bool DTMCatalogCtrlQuerySelectionChangedEventHandler(object sender, int index);
        public delegate bool DTMCatalogCtrlTreeSelectionChangedEventHandler(object sender, object newTreeSelection);
        public delegate bool DTMCatalogCtrlListSelectionChangedEventHandler(object sender, ListView.SelectedListViewItemCollection selectedItems);
        public delegate bool DTMCatalogCtrlListDoubleClickEventHandler(object sender, ListView.SelectedListViewItemCollection selectedItems);
        /// <summary>
        /// Private delegates that wrap SetRowDataInTree and SetValidListData so those methods can
        /// be run through Control.Invoke.
        /// </summary>
        private delegate void DTMCatalogCtrlSetTreeDataEventHandler(object sender, int selectedQuery);
        private delegate void DTMCatalogCtrlSetListDataEventHandler(object sender, object[] rows);

        #endregion


        /// <summary>
        /// For events that return a value, C# gives back only the result of the last subscribed
        /// handler, so with several subscribers that last one decides whether the default handling
        /// runs.
        /// </summary>
        public event DTMCatalogCtrlQuerySelectionChangedEventHandler OnQuerySelectionChanged;
        public event DTMCatalogCtrlTreeSelectionChangedEventHandler OnTreeSelectionChanged;
        public event DTMCatalogCtrlListSelectionChangedEventHandler OnListSelectionChanged;
        public event DTMCatalogCtrlListDoubleClickEventHandler OnListDoubleClick;

        /// <summary>
        /// m_texts holds the strings shown in the combo box. m_queries holds resource keys and is
        /// filled only by the parameterless FillQueryType.
        /// </summary>
        protected ArrayList m_texts = null;
        protected ArrayList m_queries = null;
        protected IDTMCatalog m_dtmCatalog = null;
        private CultureInfo m_cultureInfo = null;
        private ResourceManager m_resourceManager = null;
        /// <summary>
        /// One shared comparer. It is attached to the list in the constructor, and
        /// ListView_ColumnClick updates its column and header.
        /// </summary>
        private MyListViewSorter m_sorter;

        #region " Used for match device icon and index in Imagelist "

        // used for match device icon and index in image list
        private IconDataSearch m_iconDataSearcher;

        #endregion

        #endregion

        private System.Windows.Forms.ImageList m_stdImageList;
        protected System.Windows.Forms.Splitter m_splitter;
        /// <summary>
        /// Public fields that expose the designer-built tree, combo box, label and list to callers.
        /// </summary>
        public System.Windows.Forms.TreeView m_treeSelection;
        protected System.Windows.Forms.PictureBox m_pictureBox;
        protected System.Windows.Forms.GroupBox m_groupBoxQuery;
        public System.Windows.Forms.ComboBox m_comboBoxQuery;
        public System.Windows.Forms.Label m_queryLabel;
        public System.Windows.Forms.ListView m_listViewDeviceType;


        public DTMCatalogCtrl()
        {
            InitializeComponent();
            // Clears the sample nodes and list rows that InitializeComponent adds, so the control
            // starts empty until a query is chosen.
            ClearData();

            m_sorter = new MyListViewSorter();
            m_listViewDeviceType.ListViewItemSorter = m_sorter;

            // select and reference images
            m_listViewDeviceType.LargeImageList = m_stdImageList;
            m_listViewDeviceType.SmallImageList = m_stdImageList;
            m_treeSelection.ImageList = m_stdImageList;
            // Looks up a device's own icon in the standard image list; SetImageType falls back to
            // the category constants when no match is found.
            m_iconDataSearcher = new IconDataSearch(m_stdImageList);
        }

        /// <summary>
        /// Fill combo box with default items from constant part
        /// </summary>
        public virtual void FillQueryType(ArrayList list, int selectedIndex)
        {
            m_texts = new ArrayList();
            m_comboBoxQuery.BeginUpdate();
            m_comboBoxQuery.Items.Clear();

            // Every element of list must be a string, because the foreach casts each one.
            foreach (string item in list)
            {
                m_comboBoxQuery.Items.Add(item);
                m_texts.Add(item);
            }

            // After Items.Clear the index is -1, so setting a valid index raises
            // SelectedIndexChanged and starts the tree and list fill. An index outside the item
            // range makes the ComboBox throw.
            m_comboBoxQuery.SelectedIndex = selectedIndex;
            m_comboBoxQuery.EndUpdate();
        }

        /// <summary>
        /// Builds the default five queries from resource keys. The position of each key must match
        /// the case numbers in SelectTreeData.
        /// </summary>
        public virtual void FillQueryType()
        {
            m_queries = new ArrayList();
            m_texts = new ArrayList();

            // Order matters: index 0 is the DTM type query, 1 device vendor, 2 grouped
            // classification, 3 protocol, 4 DTM info.
            m_queries.Add("frmCatalog001");
            m_queries.Add("frmCatalog002");
            m_queries.Add("frmCatalog003");
            m_queries.Add("frmCatalog004");
            m_queries.Add("frmCatalog005");

            foreach (string item in m_queries)
            {
                m_texts.Add(GetResString(item));
            }

            m_comboBoxQuery.BeginUpdate();
            m_comboBoxQuery.Items.Clear();

            foreach (string text in m_texts)
            {
                m_comboBoxQuery.Items.Add(text);
            }

            // Selecting index 0 raises SelectedIndexChanged, so the DTM type tree is filled right
            // away; the catalog must already be set.
            m_comboBoxQuery.SelectedIndex = 0;
            m_comboBoxQuery.EndUpdate();
        }

        /// <summary>
        /// Sets everything GetResString and SelectTreeData need, then translates the "Query:" label
        /// into the given culture.
        /// </summary>
        public void SetDataControl(IDTMCatalog dtmCat, ResourceManager resManager, CultureInfo cultInfo)
        {
            m_resourceManager = resManager;
            m_cultureInfo = cultInfo;
            m_dtmCatalog = dtmCat;
            m_queryLabel.Text = GetResString("DTMCatalogCtrlQuery");
        }

        /// <summary>
        /// Only the culture changes here; combo, tree and list texts already shown stay as they are
        /// until they are filled again.
        /// </summary>
        public void SetCultureInfo(CultureInfo cultureInfo)
        {
            m_cultureInfo = cultureInfo;
            m_queryLabel.Text = GetResString("DTMCatalogCtrlQuery");
        }

        public void SetDtmCatalog(IDTMCatalog dtmCatalog)
        {
            m_dtmCatalog = dtmCatalog;
        }

        /// <summary>
        /// Clear all data from controls
        /// </summary>
        public void ClearData()
        {
            m_comboBoxQuery.Items.Clear();
            m_comboBoxQuery.Text = string.Empty;
            m_treeSelection.Nodes.Clear();
            // ListView.Clear removes the columns as well as the items; SetDeviceTypeInList
            // rebuilds the columns on each fill.
            m_listViewDeviceType.Clear();
        }

        public DTMCatalogData.DeviceTypeInfoEntry GetSelectedDataInfo()
        {
            ListView.SelectedListViewItemCollection selected = m_listViewDeviceType.SelectedItems;

            // MultiSelect is false, so at most one item is selected; the loop returns the Tag of
            // the first one, or null when nothing is selected.
            foreach (ListViewItem item in selected)
            {
                return (DTMCatalogData.DeviceTypeInfoEntry)item.Tag;
            }

            return null;
        }

        protected virtual void ComboBoxQuery_SelectedIndexChanged(object sender,
                                                                  EventArgs e)
        {
            // SelectedIndex is -1 when the combo box has no selection. SelectTreeData then matches
            // no case and the tree stays empty.
            int selectionIndex = m_comboBoxQuery.SelectedIndex;

            // first ask client program
            if (OnQuerySelectionChanged != null
                && OnQuerySelectionChanged(this, selectionIndex))
            {
                return;
            }

            // Order of steps: clear the tree, fill it synchronously, then select the first node in
            // the finally. That selection raises AfterSelect, which fills the list.
            try
            {
                m_treeSelection.BeginUpdate();
                m_treeSelection.Nodes.Clear();
                DTMCatalogCtrlSetTreeDataEventHandler eventHandler = new DTMCatalogCtrlSetTreeDataEventHandler(SetRowDataInTree);

                if (eventHandler != null)
                {
                    try
                    {
                        // Invoke runs SetRowDataInTree on this (the UI) thread before it returns, so
                        // the outer finally only selects the first node after the tree is filled.
                        // (A BeginInvoke ended by EndInvoke on the UI thread never returns on Mono.)
                        m_treeSelection.Invoke(eventHandler, new object[] { this, selectionIndex });
                    }
                    catch (Exception ex)
                    {
                        DisplayError(ex);
                    }
                }
            }
            finally
            {
                // Runs even when filling failed. A partly filled tree still gets its first node
                // selected, and an empty tree leaves the list unchanged.
                if (m_treeSelection.Nodes.Count > 0)
                {
                    m_treeSelection.SelectedNode = m_treeSelection.Nodes[0];
                }

                m_treeSelection.EndUpdate();
            }
        }

        /// <summary>
        /// Only forwards the change to subscribers; the control does nothing else when the
        /// selection changes.
        /// </summary>
        protected virtual void ListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OnListSelectionChanged != null)
            {
                OnListSelectionChanged(this, m_listViewDeviceType.SelectedItems);
            }
        }

        protected virtual void ListView_DoubleClick(object sender, EventArgs e)
        {
            if (OnListDoubleClick != null)
            {
                OnListDoubleClick(this, m_listViewDeviceType.SelectedItems);
            }
        }

        protected virtual void ListView_ColumnClick(Object sender,
                                                    ColumnClickEventArgs e
                                                    )
        {
            // use header of Column to manage ascending or descending setting
            MyColumnHeader header = (MyColumnHeader)m_listViewDeviceType.Columns[e.Column];

            // Each click flips the clicked header's own sort state. A header starts at None, so
            // the first click sorts ascending, the next descending, then ascending again.
            if (header == null)
            {
                return;
            }

            switch (header.Sort)
            {
                case SortOrder.Ascending:
                    header.Sort = SortOrder.Descending;
                    break;
                    
                case SortOrder.None:
                case SortOrder.Descending:
                    header.Sort = SortOrder.Ascending;
                    break;
                    
            }

            // The sorter compares the text of this column's sub-items and reads the sort direction
            // from the header passed here.
            m_sorter.Column = e.Column;
            m_sorter.MyColumn = header;
            m_listViewDeviceType.Sort();
        }

        protected virtual void TreeSelection_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes with no Tag, such as the designer's sample nodes, are ignored, so the list is
            // not touched.
            if (e == null || e.Node == null || e.Node.Tag == null)
            {
                return;
            }

            object filterInfo = e.Node.Tag;

            // first ask client program
            if (OnTreeSelectionChanged != null
                && OnTreeSelectionChanged(this, filterInfo))
            {
                return;
            }

            // GetDeviceTypeList returns null for tag types it does not handle. The list is still
            // cleared below, and SetValidListData then leaves it empty but keeps the old columns.
            DTMCatalogData.DeviceTypeInfoEntry[] deviceTypeInfo = this.GetDeviceTypeList(filterInfo);
            DTMCatalogCtrlSetListDataEventHandler eventHandler = new DTMCatalogCtrlSetListDataEventHandler(SetValidListData);

            if (eventHandler != null)
            {
                try
                {
                    m_listViewDeviceType.BeginUpdate();
                    // Clearing the items before the synchronous Invoke means the list only ever
                    // shows the device types of the current tree node.
                    m_listViewDeviceType.Items.Clear();

                    m_listViewDeviceType.Invoke(eventHandler, new object[] { this, deviceTypeInfo });
                }
                finally
                {
                    m_listViewDeviceType.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Joins the protocol names of every device type of a DTM into one comma-separated string,
        /// supported protocols first, then required ones, device type by device type.
        /// </summary>
        protected virtual string GetProtocolList(DTMCatalogData.DtmInfoEntry info)
        {
            StringBuilder protStr = new StringBuilder();
            DTMCatalogData.DeviceTypeInfoEntry[] deviceTypes = info.DeviceTypes;

            foreach (DTMCatalogData.DeviceTypeInfoEntry infoLine in deviceTypes)
            {
                this.MakeProtocolList(infoLine, ref protStr);
            }

            return protStr.ToString();
        }

        /// <summary>
        /// Example: supported {A} and required {B, C} give "A, B, C". Duplicate names are kept.
        /// </summary>
        protected virtual string GetProtocolList(DTMCatalogData.DeviceTypeInfoEntry info)
        {
            StringBuilder protStr = new StringBuilder();
            this.MakeProtocolList(info, ref protStr);
            return protStr.ToString();
        }

        #region " Implementation of Methods "

        /// <summary>
        /// Rebuilds all five columns on each call, so any sort state in the old headers is lost.
        /// </summary>
        protected virtual void SetDeviceTypeInList(DTMCatalogData.DeviceTypeInfoEntry[] info)
        {
            m_listViewDeviceType.Columns.Clear();
            m_listViewDeviceType.View = View.Details;
            // Widths are fractions of the list width and add up to one and a half times it. With a
            // width of 413 they come out as 103, 51, 51, 206 and 206 using integer division, so
            // the last column runs past the visible area.
            m_listViewDeviceType.Columns.Add(
                new MyColumnHeader(GetResString("DTMCatalogCtrl005"),
                                   m_listViewDeviceType.Width / 4,
                                   HorizontalAlignment.Left));
            m_listViewDeviceType.Columns.Add(
                new MyColumnHeader(GetResString("DTMCatalogCtrl006"),
                                   m_listViewDeviceType.Width / 8,
                                   HorizontalAlignment.Left));
            m_listViewDeviceType.Columns.Add(
                new MyColumnHeader(GetResString("DTMCatalogCtrl007"),
                                   m_listViewDeviceType.Width / 8,
                                   HorizontalAlignment.Left));
            m_listViewDeviceType.Columns.Add(
                new MyColumnHeader(GetResString("DTMCatalogCtrl008"),
                                   m_listViewDeviceType.Width / 2,
                                   HorizontalAlignment.Left));
            m_listViewDeviceType.Columns.Add(
                new MyColumnHeader(GetResString("DTMCatalogCtrl009"),
                                   m_listViewDeviceType.Width / 2,
                                   HorizontalAlignment.Left));

            // The sub-item order (name, version, date, vendor name, FDT version) must match the
            // column order above, because the sorter indexes sub-items by column number.
            foreach (DTMCatalogData.DeviceTypeInfoEntry childInfo in info)
            {
                // make item
                ListViewItem item = new ListViewItem(new string[]                 
                                                                {                                                           
                                                                    childInfo.Name, 
                                                                    childInfo.Version, 
                                                                    childInfo.Date, 
                                                                    childInfo.Vendor.Name, 
                                                                    childInfo.FdtVersion.ToString()
                                                                });

                m_listViewDeviceType.Items.Add(item);
                // GetSelectedDataInfo and the drag code cast this Tag back to DeviceTypeInfoEntry.
                item.Tag = childInfo;
                this.SetImageType(item, childInfo);
            }

            ListView.SelectedListViewItemCollection selected = m_listViewDeviceType.SelectedItems;

            // When nothing is selected after the fill, the first item is selected, which raises
            // SelectedIndexChanged for subscribers.
            if (selected.Count <= 0 && m_listViewDeviceType.Items.Count > 0)
            {
                ListViewItem item = m_listViewDeviceType.Items[0];
                item.Selected = true;
            }

            m_listViewDeviceType.Refresh();
        }

        /// <summary>
        /// Matches on the exact runtime type, so a subclass of these entry types falls through and
        /// gets an empty name. The classification group is the one case tested with "is".
        /// </summary>
        protected virtual string GetNameForTree(object dataType)
        {
            string resultString = string.Empty;
            Type type = dataType.GetType();

            if (type == typeof(DTMCatalogData.DTMVendorEntry))
            {
                resultString = ((DTMCatalogData.DTMVendorEntry)dataType).Name;
            }
            else if (type == typeof(DTMCatalogData.DeviceVendorEntry))
            {
                resultString = ((DTMCatalogData.DeviceVendorEntry)dataType).Name;
            }
            else if (type == typeof(DTMCatalogData.DeviceClassificationEntry))
            {
                // Classification names come from resources. For example, classification X looks up
                // "DeviceClassification_X", and a missing entry shows as "##<base
                // name>:DeviceClassification_X".
                resultString = string.Format(CultureInfo.InvariantCulture, "DeviceClassification_{0}", ((DTMCatalogData.DeviceClassificationEntry)dataType).Classification);
                resultString = this.GetResString(resultString);
            }
            else if (dataType is IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry>)
            {
                IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry> group = dataType as IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry>;
                string resource = string.Format(CultureInfo.InvariantCulture, "DeviceClassification_{0}", group.Key);
                resultString = this.GetResString(resource);
            }
            else if (type == typeof(DTMCatalogData.ProtocolEntry))
            {
                resultString = ((DTMCatalogData.ProtocolEntry)dataType).Name;
            }
            else if (type == typeof(DTMCatalogData.DtmInfoEntry))
            {
                resultString = ((DTMCatalogData.DtmInfoEntry)dataType).Name;
            }
            else if (type == typeof(DTMCatalogData.DeviceTypeInfoEntry))
            {
                resultString = ((DTMCatalogData.DeviceTypeInfoEntry)dataType).Name;
            }
            else if (type == typeof(DTMCatalogData.DTMTypeEntry))
            {
                // A DTM type "Device" looks up "DTMType_Device" in the resources.
                string format = "DTMType_{0}";
                resultString = string.Format(format, ((DTMCatalogData.DTMTypeEntry)dataType).Type);
                resultString = this.GetResString(resultString);
            }

            // Empty for any tag type not listed above; the tree node then has no text.
            return resultString;
        }

        protected virtual int GetImageIndexForTree(object dataType, bool isSelected)
        {
            Type type = dataType.GetType();

            if (type == typeof(DTMCatalogData.DTMTypeEntry))
            {
                // Only DTM type entries get an icon. The type string is parsed case-insensitively,
                // so it must name a DtmCategory member, or Enum.Parse throws and the combo box
                // handler shows the error.
                Fdt.Dtm.DtmCategory category = (Fdt.Dtm.DtmCategory)Enum.Parse(typeof(Fdt.Dtm.DtmCategory),
                    ((DTMCatalogData.DTMTypeEntry)dataType).Type,
                    true);
                // Device maps to image 0 and Communication to image 1. Categories with no case
                // return -1.
                switch (category) 
                {
                    // field device
                    case Fdt.Dtm.DtmCategory.Device:
                        return m_StdImage_CommDevice;

                    // comm device
                    case Fdt.Dtm.DtmCategory.Communication:
                        return m_StdImage_FieldDevice;
                    
                    // gateway
                    case Fdt.Dtm.DtmCategory.Gateway:
                        return m_StdImage_GatewayDevice;
                    
                    // module device
                    case Fdt.Dtm.DtmCategory.Module:
                        return m_StdImage_ModuleDevice;

                    // block device
                    case Fdt.Dtm.DtmCategory.Block:
                        return m_StdImage_BlockDevice;
                }

                return -1;
            }
            else
            {
                return -1;
            }
        }

        protected virtual object[] SelectTreeData(int selectedQuery)
        {
            object[] result = null;
            // The image list is removed for every query and put back only for the DTM type query,
            // the only one for which GetImageIndexForTree returns real indices.
            m_treeSelection.ImageList = null;

            // Cases 0 to 4 follow the combo box order set up by FillQueryType. Any other index
            // returns null, and the tree stays empty.
            switch (selectedQuery)
            {
                case 0:
                    result = m_dtmCatalog.DTMTypeQuery(string.Empty, string.Empty);
                    m_treeSelection.ImageList = m_stdImageList;
                    break;

                case 1:
                    result = m_dtmCatalog.DeviceVendorQuery(string.Empty, string.Empty);
                    break;

                case 2:
                    // The grouped classification query returns a sequence of IGrouping entries;
                    // ToArray turns it into an array, which fits the object[] result through array
                    // covariance.
                    result = m_dtmCatalog.DeviceClassificationGroupedByClassificationQuery(string.Empty, string.Empty).ToArray();
                    break;

                case 3:
                    result = m_dtmCatalog.ProtocolQuery(string.Empty, string.Empty);
                    break;

                case 4:
                    result = m_dtmCatalog.DTMInfoQuery(string.Empty, string.Empty);
                    break;
            }

            return result;
        }


        /// <summary>
        /// Called through Invoke from ComboBoxQuery_SelectedIndexChanged, which has already cleared
        /// the tree and holds BeginUpdate.
        /// </summary>
        protected virtual void SetRowDataInTree(object sender, int selectedQuery)
        {
            object[] selectedTreeData = this.SelectTreeData(selectedQuery);

            // A null or empty query result leaves the tree empty, so the finally in the caller
            // selects nothing.
            if (selectedTreeData == null ||
                selectedTreeData.Length <= 0)
            {
                return;
            }

            foreach (object line in selectedTreeData)
            {
                string resultString = this.GetNameForTree(line);
                TreeNode node = new TreeNode(resultString);
                m_treeSelection.Nodes.Add(node);
                node.Tag = line;
                node.SelectedImageIndex = this.GetImageIndexForTree(line, true);
                node.ImageIndex = this.GetImageIndexForTree(line, false);
            }
        }

        #endregion

        #region " Helpers "

        protected void DisplayError(Exception caughtExcept)
        {
            // The message holds the exception source, the message and the stack trace, separated
            // by "Error location:".
            StringBuilder sb = new StringBuilder(caughtExcept.Source).Append(": ").Append(caughtExcept.Message).Append("\n").Append("Error location:\n").Append(caughtExcept.StackTrace);
            string msgStr = sb.ToString();

            // Shown with the parent control as owner and the "ProductName" string as caption,
            // using an information icon instead of an error icon.
            MessageBox.Show(Parent,
                            msgStr,
                            LoadString("ProductName"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }

        /// <summary>
        /// Delegates to UtilityManager, which the product name caption depends on.
        /// </summary>
        internal static string LoadString(string resId)
        {
            return UtilityManager.LoadString(resId);
        }

        #endregion

        #region " Data Helper "

        private void SetValidListData(object sender, object[] info)
        {
            if (info == null)
            {
                return;
            }

            // The array built in GetDeviceTypeList is a DeviceTypeInfoEntry[], and array
            // covariance lets it pass as object[] through Invoke, so this cast back succeeds.
            DTMCatalogData.DeviceTypeInfoEntry[] devInfo = (DTMCatalogData.DeviceTypeInfoEntry[])info;
            this.SetDeviceTypeInList(devInfo);
        }

        /// <summary>
        /// Turns a tree node's Tag into the device types shown in the list. Tag types that are not
        /// handled return null.
        /// </summary>
        private DTMCatalogData.DeviceTypeInfoEntry[] GetDeviceTypeList(object filterInfo)
        {
            Type type = filterInfo.GetType();
            DTMCatalogData.DeviceTypeInfoEntry[] deviceTypeInfo = null;

            if (type == typeof(DTMCatalogData.DeviceVendorEntry))
            {
                deviceTypeInfo = (filterInfo as DTMCatalogData.DeviceVendorEntry).DeviceTypes;
            }
            else if (type == typeof(DTMCatalogData.DeviceClassificationEntry))
            {
                deviceTypeInfo = (filterInfo as DTMCatalogData.DeviceClassificationEntry).DeviceTypes;
            }
            else if (filterInfo is IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry>)
            {
                // A classification group can hold several entries, and their device types are
                // joined in group order. Duplicates are not removed.
                List<DTMCatalogData.DeviceTypeInfoEntry> deviceTypeInfoList = new List<DTMCatalogData.DeviceTypeInfoEntry>();
                IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry> group = filterInfo as IGrouping<string, OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry>;

                foreach (OEMFDTContainer.Runtime.DTMCatalogData.DeviceClassificationEntry item in group)
                {
                    deviceTypeInfoList.AddRange(item.DeviceTypes.ToArray());
                }

                deviceTypeInfo = deviceTypeInfoList.ToArray();
            }
            else if (type == typeof(DTMCatalogData.ProtocolEntry))
            {
                // Devices that require the protocol come first, then devices that support it. For
                // example, 2 requiring and 3 supporting give a 5-element array with the requiring
                // ones at indices 0 and 1.
                DTMCatalogData.ProtocolEntry selection = (DTMCatalogData.ProtocolEntry)filterInfo;
                int length1 = selection.DevicesRequiringProtocol.Length;
                int length2 = selection.DevicesSupportingProtocol.Length;
                deviceTypeInfo = new DTMCatalogData.DeviceTypeInfoEntry[length1 + length2];
                Array.Copy(selection.DevicesRequiringProtocol, 0, deviceTypeInfo, 0, length1);
                Array.Copy(selection.DevicesSupportingProtocol, 0, deviceTypeInfo, length1, length2);
            }
            else if (type == typeof(DTMCatalogData.DtmInfoEntry))
            {
                deviceTypeInfo = (filterInfo as DTMCatalogData.DtmInfoEntry).DeviceTypes;
            }
            else if (type == typeof(DTMCatalogData.DTMTypeEntry))
            {
                deviceTypeInfo = (filterInfo as DTMCatalogData.DTMTypeEntry).DeviceTypes;
            }

            return deviceTypeInfo;
        }
        
        #endregion

        #region " Resource Helper "

        /// <summary>
        /// Creates the default resource manager on first use when SetDataControl supplied none. A
        /// null culture makes GetString use the current UI culture.
        /// </summary>
        private string GetResString(string id)
        {
            if (m_resourceManager == null)
            {
                m_resourceManager = new ResourceManager("OEMFDTContainer.Controls.Resources.frmCatalog",
                                                        Assembly.GetExecutingAssembly());
            }

            string resourceString = m_resourceManager.GetString(id, m_cultureInfo);

            // A missing key yields a visible marker rather than null, for example
            // "##OEMFDTContainer.Controls.Resources.frmCatalog:frmCatalog001" with the default
            // manager.
            if (resourceString == null)
            {
                return new StringBuilder("##")
                    .Append(m_resourceManager.BaseName)
                    .Append(":")
                    .Append(id)
                    .ToString()
                    ;
            }

            return resourceString;
        }


        #endregion

        private void MakeProtocolList(DTMCatalogData.DeviceTypeInfoEntry info, ref StringBuilder protStr)
        {
            DTMCatalogData.ProtocolEntry[] protocols = info.SupportedProtocols;

            // The separator depends on the builder's current length, so text already added by
            // earlier calls on the same builder also gets a ", " before the next name.
            foreach (DTMCatalogData.ProtocolEntry protEntry in protocols)
            {
                if (protStr.Length > 0)
                {
                    protStr.Append(", ");
                }

                protStr.Append(protEntry.Name);
            }

            protocols = info.RequiredProtocols;

            foreach (DTMCatalogData.ProtocolEntry protEntry in protocols)
            {
                if (protStr.Length > 0)
                {
                    protStr.Append(", ");
                }

                protStr.Append(protEntry.Name);
            }
        }

        private void SetImageType(ListViewItem item,
                                  DTMCatalogData.DeviceTypeInfoEntry line
                                  )
        {
            // The device's own icon is tried first; a negative index means it is not in the image
            // list.
            int imageIndex = m_iconDataSearcher.GetImageIndex(line.DeviceIcon);

            // did not match
            if (imageIndex < 0)
            {
                // Fallback by category: Device uses image 0, Communication 1, Gateway 2 and Module
                // 3.
                switch (line.DTMType)
                {
                    case Fdt.Dtm.DtmCategory.Device:
                        imageIndex = m_StdImage_CommDevice;
                        break;

                    case Fdt.Dtm.DtmCategory.Communication:
                        imageIndex = m_StdImage_FieldDevice;
                        break;

                    case Fdt.Dtm.DtmCategory.Gateway:
                        imageIndex = m_StdImage_GatewayDevice;
                        break;

                    case Fdt.Dtm.DtmCategory.Module:
                        imageIndex = m_StdImage_ModuleDevice;
                        break;

                    // Any other category returns before ImageIndex is assigned, so the item keeps
                    // its default image index.
                    default:
                        return;
                }
            }

            item.ImageIndex = imageIndex;
        }

        private void ListViewDeviceType_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Select the item Item at this point FIRST
                ListViewHitTestInfo hitTest = m_listViewDeviceType.HitTest(e.X, e.Y);

                // Clicking a row selects it before dragging, so the drag carries the row under the
                // cursor rather than the one selected before.
                if (hitTest.Item != null)
                {
                    m_listViewDeviceType.Items[hitTest.Item.Index].Selected = true;
                }

                // A click on empty space still drags the item that was already selected, if there
                // is one.
                DTMCatalogData.DeviceTypeInfoEntry typeInfo = this.GetSelectedDataInfo();

                if (typeInfo != null)
                {
                    DataObject data = new DataObject("TypeInfoProvider", TypeInfoProvider.Create(typeInfo));

                    // DoDragDrop does not return until the drag ends; only a copy effect is
                    // offered to drop targets.
                    m_listViewDeviceType.DoDragDrop(data, DragDropEffects.Copy);
                    m_listViewDeviceType.Focus();
                }
            }
        }

        #region " My Sorting "

        /// <summary>
        /// Compares list items by the text of one sub-item, case-insensitively, in the direction
        /// stored in the last clicked header.
        /// </summary>
        internal class MyListViewSorter : IComparer
        {
            #region " Members "

            private int m_column;
            private MyColumnHeader m_colHead;

            #endregion

            #region " Properties "

            internal int Column
            {
                get
                {
                    return m_column;
                }
                set
                {
                    m_column = value;
                }
            }

            internal MyColumnHeader MyColumn
            {
                get
                {
                    return m_colHead;
                }
                set
                {
                    m_colHead = value;
                }
            }

            #endregion


            public int Compare(object obj1,
                               object obj2
                               )
            {
                ListViewItem itemX = (ListViewItem)obj1;
                ListViewItem itemY = (ListViewItem)obj2;

                // m_column must be within the sub-items of every item; SetDeviceTypeInList always
                // creates five.
                string stringX = itemX.SubItems[m_column].Text;
                string stringY = itemY.SubItems[m_column].Text;

                // Until a column is clicked there is no header, and every pair compares equal.
                if (m_colHead == null)
                {
                    return 0;
                }

                switch (m_colHead.Sort)
                {
                    case SortOrder.Ascending:
                        {
                            return String.Compare(stringX, stringY, true);
                        }

                    case SortOrder.Descending:
                        {
                            // Swapping the arguments reverses the order to give a descending sort.
                            return String.Compare(stringY, stringX, true);
                        }

                    case SortOrder.None:
                        {
                            return 0;
                        }

                    default:
                        {
                            return 0;
                        }
                }
            }

            #region " Constructor "

            public MyListViewSorter() : base()
            {
            }

            #endregion
        }

        /// <summary>
        /// A column header that remembers its sort direction and its base text; the sorter reads
        /// the direction from it.
        /// </summary>
        internal class MyColumnHeader : ColumnHeader
        {
            private SortOrder m_sort;
            private string m_baseText;

            #region " Properties "

            /// <summary>
            /// The sort state starts as SortOrder.None, the enum default, which makes the first
            /// click ascending.
            /// </summary>
            internal MyColumnHeader(string baseText,
                                    int width,
                                    HorizontalAlignment align)
            {
                m_baseText = baseText;
                this.Text = baseText;
                this.Width = width;
                this.TextAlign = align;
            }

            #endregion

            /// <summary>
            /// Every sort state sets the header text back to the base text, so the title never
            /// shows the direction.
            /// </summary>
            internal SortOrder Sort
            {
                get
                {
                    return m_sort;
                }
                set
                {
                    m_sort = value;

                    switch (m_sort)
                    {
                        case SortOrder.Ascending:
                            this.Text = m_baseText;
                            break;

                        case SortOrder.Descending:
                            this.Text = m_baseText;
                            break;

                        case SortOrder.None:
                            this.Text = m_baseText;
                            break;
                    }
                }
            }

        }
        #endregion
    }

}

/*
 * Shows a DTM catalogue as a two-pane browser, with a tree of four fixed query roots on the left
 * and a details list of device types on the right. The host calls one of the Initialise overloads
 * to build the tree and column headers, then SetDtmCatalogue. That call fills the tree at once or,
 * if the window handle does not exist yet, leaves it to the Load handler. Each tree node keeps a
 * catalogue entry in its Tag, and selecting a node turns that entry into a de-duplicated list of
 * device types, shown with icons and tagged back onto the list items. List selection, double-click
 * and drag read the selected item's tag and hand it to the host through the shared events object
 * or a drag data object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Fdt.Dtm;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.DTMCatalogData;
using Resources = OEMFDTContainer.Controls.Resources;

namespace OEMFDTContainer.Controls
{
   /// <summary>
   /// Defines a user control that provides the catalog control UI for the FDT container using a 
   /// TreeView control as a primary navigation component and a ListView control to display the 
   /// detailed catalog information.
   /// </summary>
   public sealed class QueryTreeCatalogueCtrl : UserControl, IDTMCatalogueControl
   {
      /// <summary>
      /// These are indexes into m_defaultImageList and depend on the insertion order in
      /// InitializeDefaultImageList: Papers 0, SinglePaper 1, Communication 2, Gateway 3, Device 4,
      /// Module 5, Block 6. Reordering those Add calls changes which picture each constant selects.
      /// </summary>
      private const int ImageCommDevice = 2;
      private const int ImageModuleDevice = 5;
      private const int ImageGatewayDevice = 3;
      private const int ImageFieldDevice = 4;
      private const int ImageQueryNode = 1;
      private const int ImageBlock = 6;

      /// <summary>
      /// Holds one flag per list column, indexed by column number, and is flipped on each header
      /// click of that column.
      /// </summary>
      private readonly bool[] m_columnSortOrder;
      /// <summary>
      /// Built over m_defaultImageList, and the indexes it returns are used directly as list item
      /// image indexes.
      /// </summary>
      private readonly IconDataSearch m_iconDataSearcher;
      /// <summary>
      /// Shared with the host through IDTMCatalogueControl.Events, and raised by the list's
      /// selection and double-click handlers.
      /// </summary>
      private readonly DTMCatalogueControlEvents m_events;

      // Controls
      private IContainer components;
      private ImageList m_defaultImageList;
      private ColumnHeader m_columnDate;
      private ColumnHeader m_columnDevices;
      private ColumnHeader m_columnVendor;
      private ColumnHeader m_columnDtmVersion;
      private ColumnHeader m_columnFdtVersion;
      /// <summary>
      /// Its five columns are added in the order devices, DTM version, date, vendor, FDT version,
      /// and both the header texts and each item's sub-item strings follow that order.
      /// </summary>
      private Misc.EnhancedListView m_queryResultList;
      private TreeView m_queryTree;
      private Splitter m_splitter;

      // Catalog and resources
      private IDTMCatalog m_dtmCatalog;
      /// <summary>
      /// Stays null until an Initialise overload runs, and GetResString dereferences it, so no tree
      /// or header text can be built before then.
      /// </summary>
      private ResourceManager m_resourceManager;
      /// <summary>
      /// Null in the parameterless Initialise, which makes ResourceManager.GetString look up the
      /// current UI culture.
      /// </summary>
      private CultureInfo m_cultureInfo;

      /// <summary>
      /// Initializes a new instance of the <see cref="QueryTreeCatalogueCtrl"/> class.
      /// </summary>
      public QueryTreeCatalogueCtrl()
      {
         InitializeComponent();

         if (DesignMode)
         {
            return;
         }

         m_cultureInfo = null;
         m_dtmCatalog = null;
         m_resourceManager = null;

         // The columns already exist because InitializeComponent ran above, so this count is five
         // and every column starts with its sort flag true.
         int columnCount = m_queryResultList.Columns.Count;
         m_columnSortOrder = new bool[columnCount];
         for (int i = 0; i < columnCount; ++i)
         {
            m_columnSortOrder[i] = true;
         }

         m_events = new DTMCatalogueControlEvents();

         // Replaces whatever images the designer resources loaded with the named images that the
         // tree's image keys and the constant indexes rely on.
         InitializeDefaultImageList();

         m_iconDataSearcher = new IconDataSearch(m_defaultImageList);
         m_queryTree.ImageList = m_defaultImageList;
      }

      /// <summary>
      /// Gets all of the events for this catalog control.
      /// </summary>
      DTMCatalogueControlEvents IDTMCatalogueControl.Events
      {
         get
         {
            return m_events;
         }
      }

      /// <summary>
      /// Gets the <see cref="DeviceTypeInfoEntry"/> for the currently selected device.
      /// </summary>
      /// <returns>An object containing information about the selected device.</returns>
      DeviceTypeInfoEntry IDTMCatalogueControl.GetCurrentlySelectedDevice()
      {
         // Returns null when nothing is selected. With MultiSelect off, the more-than-one case in
         // GetSelectedDataInfo is not reached through the UI.
         return GetSelectedDataInfo();
      }

      /// <summary>
      /// Performs initialization of the catalog. During this method the catalog is constructed for 
      /// the first time.
      /// </summary>
      void IDTMCatalogueControl.Initialise()
      {
         // Uses the control's own string table, and the null culture set below makes lookups
         // follow the thread's current UI culture.
         m_resourceManager = new ResourceManager("OEMFDTContainer.Controls.Resources.frmCatalog", Assembly.GetExecutingAssembly());
         m_cultureInfo = null;

         // The tree must be rebuilt before the headers and widths, and it must exist before
         // UpdateCatalogueContents indexes rootNodes[0].
         InitializeQueryTree();
         InitializeQueryResultListHeader();
         SetColumnWidths();
      }

      /// <summary>
      /// Performs initialization of the catalog, customized to support localization of all text 
      /// within the control.
      /// </summary>
      /// <param name="resourceManager">Object that provides access to culture-specific resources 
      /// used by the host application.</param>
      /// <param name="cultureInfo">An object that supplies culture-specific information, such as the 
      /// language, writing system, and the calendar used by a specific culture.</param>
      void IDTMCatalogueControl.Initialise(ResourceManager resourceManager, CultureInfo cultureInfo)
      {
         // Both arguments are required here because GetResString passes them on every lookup. Only
         // the parameterless overload accepts a null culture.
         if (resourceManager == null)
         {
            throw new ArgumentNullException("resourceManager");
         }

         if (cultureInfo == null)
         {
            throw new ArgumentNullException("cultureInfo");
         }

         m_resourceManager = resourceManager;
         m_cultureInfo = cultureInfo;

         InitializeQueryTree();
         InitializeQueryResultListHeader();
         SetColumnWidths();
      }

      /// <summary>
      /// Performs any re-initialization if the catalog contents have been updated.
      /// </summary>
      void IDTMCatalogueControl.ReInitialize()
      {
      }

      /// <summary>
      /// Sets the catalogue contents.
      /// </summary>
      /// <param name="dtmCatalogue">The information database.</param>
      void IDTMCatalogueControl.SetDtmCatalogue(IDTMCatalog dtmCatalogue)
      {
         if (dtmCatalogue == null)
         {
            throw new ArgumentNullException("dtmCatalogue");
         }

         m_dtmCatalog = dtmCatalogue;
         // Without a handle the control has not loaded yet, and HandleLoadEvent calls
         // UpdateCatalogueContents later from the stored catalogue.
         if (!IsHandleCreated)
         {
            return;
         }

         UpdateCatalogueContents();
      }

      /// <summary>
      /// Sets the context menu used for the query tree control.
      /// </summary>
      /// <param name="contextMenu">The context menu instance used for the container's query tree.</param>
      void IDTMCatalogueControl.SetQueryTreeContextMenu(ContextMenu contextMenu)
      {
         m_queryTree.ContextMenu = contextMenu;
      }

      /// <summary>
      /// Sets the context menu used for the query results control.
      /// </summary>
      /// <param name="contextMenu">The context menu instance used for the container's Query 
      /// <see cref="ListView"/>.</param>
      void IDTMCatalogueControl.SetQueryResultsListContextMenu(ContextMenu contextMenu)
      {
         m_queryResultList.ContextMenu = contextMenu;
      }

      /// <summary>
      /// Updates the contents of the catalogue.
      /// </summary>
      public void UpdateCatalogueContents()
      {
         // Relies on InitializeQueryTree having created the four roots, and on m_dtmCatalog being
         // set, because QueryForTreeData calls it without a null check.
         m_queryTree.BeginUpdate();
         try
         {
            TreeNodeCollection rootNodes = m_queryTree.Nodes;
            // The device-type root keeps its six fixed child nodes and only has their Tags set.
            // The other roots have their children cleared and rebuilt from the query results.
            SetDeviceTypeDataInTree(rootNodes[0]);

            for (int i = 1; i < rootNodes.Count; ++i)
            {
               SetNodeDataInTree(rootNodes[i]);
            }

            // Node 0 is already selected by InitializeQueryTree, and TreeView raises no
            // AfterSelect when the same node is selected again, so the handler is called directly
            // to fill the list.
            m_queryTree.SelectedNode = m_queryTree.Nodes[0];
            var args = new TreeViewEventArgs(m_queryTree.SelectedNode, TreeViewAction.Unknown);
            HandleAfterSelectEventQueryTree(this, args);
         }
         finally
         {
            m_queryTree.EndUpdate();
         }
      }

      /// <summary>
      /// Releases the resources used by the control.
      /// </summary>
      /// <param name="disposing">true to release managed and unmanaged resources; false to release 
      /// only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }

         base.Dispose(disposing);
      }

      /// <summary>
      /// Types are matched with GetType() equality, so a subclass of one of these entry types falls
      /// through to null. Only the grouping case uses an "is" test.
      /// </summary>
      private static IEnumerable<DeviceTypeInfoEntry> GetDeviceTypeList(object filterInfo)
      {
         Type type = filterInfo.GetType();
         if (type == typeof(DeviceVendorEntry))
         {
            return ((DeviceVendorEntry)filterInfo).DeviceTypes;
         }

         if (type == typeof(DeviceClassificationEntry))
         {
            return ((DeviceClassificationEntry)filterInfo).DeviceTypes;
         }

         // Flattens a classification group into one list, so a device type listed under several
         // classifications of the same group appears more than once here.
         if (filterInfo is IGrouping<string, DeviceClassificationEntry>)
         {
            var results = new List<DeviceTypeInfoEntry>();

            var data = filterInfo as IGrouping<string, DeviceClassificationEntry>;
            foreach (DeviceClassificationEntry entry in data)
            {
               results.AddRange(entry.DeviceTypes.ToArray());
            }

            return results;
         }

         if (type == typeof(DtmInfoEntry))
         {
            return ((DtmInfoEntry)filterInfo).DeviceTypes;
         }

         if (type == typeof(DTMTypeEntry))
         {
            return ((DTMTypeEntry)filterInfo).DeviceTypes;
         }

         if (type == typeof(ProtocolEntry))
         {
            var info = (ProtocolEntry)filterInfo;
            // Devices that require the protocol come first, then those that support it. A device
            // in both arrays is listed twice, and SetDeviceTypeInList drops the second copy when
            // all five display fields match.
            int lengthRequires = info.DevicesRequiringProtocol.Length;
            int lengthSupports = info.DevicesSupportingProtocol.Length;

            var results = new DeviceTypeInfoEntry[lengthRequires + lengthSupports];
            Array.Copy(info.DevicesRequiringProtocol, 0, results, 0, lengthRequires);
            Array.Copy(info.DevicesSupportingProtocol, 0, results, lengthRequires, lengthSupports);

            return results;
         }

         // PerformQuery treats null as "nothing to show" for unrecognised tag types.
         return null;
      }

      /// <summary>
      /// Stores the first entry whose Type equals requiredType ignoring case, and leaves the node's
      /// Tag unchanged when none matches.
      /// </summary>
      private static void SetDeviceTypeDataInNode(object[] dataset, string requiredType, TreeNode node)
      {
         foreach (object data in dataset)
         {
            var info = (DTMTypeEntry)data;
            string name = info.Type;

            int result = string.Compare(requiredType, name, true);
            if (result != 0)
            {
               continue;
            }

            node.Tag = data;
            break;
         }
      }

      /// <summary>
      /// The enum name is compared case-insensitively with the entry's Type string, so
      /// DtmCategory.Gateway matches an entry whose Type is "gateway". Every element of the dataset
      /// is cast to DTMTypeEntry, which fits only the DTM type query.
      /// </summary>
      private static void SetDeviceTypeDataInNode(object[] dataset, DtmCategory requiredType, TreeNode node)
      {
         foreach (object data in dataset)
         {
            var info = (DTMTypeEntry)data;
            string name = info.Type;

            int result = string.Compare(requiredType.ToString(), name, true);
            if (result != 0)
            {
               continue;
            }

            node.Tag = data;
            break;
         }
      }

      /// <summary>
      /// Builds the child controls, applies the designer resources and wires every list, tree and
      /// Load handler that the rest of the class depends on.
      /// </summary>
      private void InitializeComponent()
      {
         components = new Container();
         var resources = new ComponentResourceManager(typeof(QueryTreeCatalogueCtrl));
         m_defaultImageList = new ImageList(components);
         m_queryTree = new TreeView();
         m_splitter = new Splitter();
         m_queryResultList = new Misc.EnhancedListView();
         m_columnDevices = new ColumnHeader();
         m_columnDtmVersion = new ColumnHeader();
         m_columnDate = new ColumnHeader();
         m_columnVendor = new ColumnHeader();
         m_columnFdtVersion = new ColumnHeader();
         SuspendLayout();

         // m_defaultImageList
         m_defaultImageList.ColorDepth = ColorDepth.Depth8Bit;
         resources.ApplyResources(m_defaultImageList, "m_defaultImageList");
         m_defaultImageList.TransparentColor = Color.Transparent;

         // m_queryTree
         resources.ApplyResources(m_queryTree, "m_queryTree");
         m_queryTree.AccessibleRole = AccessibleRole.Outline;
         m_queryTree.HideSelection = false;
         m_queryTree.ItemHeight = 16;
         m_queryTree.Name = "m_queryTree";
         m_queryTree.AfterSelect += HandleAfterSelectEventQueryTree;

         // m_splitter
         resources.ApplyResources(m_splitter, "m_splitter");
         m_splitter.Name = "m_splitter";
         m_splitter.TabStop = false;

         // m_queryResultList
         resources.ApplyResources(m_queryResultList, "m_queryResultList");
         m_queryResultList.AccessibleRole = AccessibleRole.Table;
         m_queryResultList.Columns.AddRange(new[] { m_columnDevices, m_columnDtmVersion, m_columnDate, m_columnVendor, m_columnFdtVersion });
         m_queryResultList.FullRowSelect = true;
         m_queryResultList.GridLines = true;
         m_queryResultList.HideSelection = false;
         m_queryResultList.LargeImageList = m_defaultImageList;
         m_queryResultList.MultiSelect = false;
         m_queryResultList.Name = "m_queryResultList";
         m_queryResultList.SmallImageList = m_defaultImageList;
         m_queryResultList.Sorting = SortOrder.Ascending;
         m_queryResultList.UseCompatibleStateImageBehavior = false;
         m_queryResultList.View = View.Details;
         m_queryResultList.ColumnClick += HandleColumnClickEventQueryResultList;
         m_queryResultList.ItemDrag += HandleItemDragEventQueryResultList;
         m_queryResultList.SelectedIndexChanged += HandleSelectIndexChangedEventQueryResultList;
         m_queryResultList.DoubleClick += HandleDoubleClickEventQueryResultList;

         // Columns
         resources.ApplyResources(m_columnDevices, "m_columnDevices");
         resources.ApplyResources(m_columnDtmVersion, "m_columnDtmVersion");
         resources.ApplyResources(m_columnDate, "m_columnDate");
         resources.ApplyResources(m_columnVendor, "m_columnVendor");
         resources.ApplyResources(m_columnFdtVersion, "m_columnFdtVersion");

         // QueryTreeCatalogueCtrl
         Controls.Add(m_queryResultList);
         Controls.Add(m_splitter);
         Controls.Add(m_queryTree);
         Name = "QueryTreeCatalogueCtrl";
         resources.ApplyResources(this, "$this");
         Load += HandleLoadEvent;
         ResumeLayout(false);
      }

      /// <summary>
      /// The order of the four roots is the index that QueryForTreeData switches on, and the order
      /// of the six device-type children is the index used by SetDeviceTypeDataInTree. Changing
      /// either order breaks those mappings.
      /// </summary>
      private void InitializeQueryTree()
      {
         if (m_queryTree.Nodes.Count > 0)
         {
            m_queryTree.Nodes.Clear();
         }

         // The arguments are node key, display text, image key and selected image key. The image
         // keys name entries added in InitializeDefaultImageList.
         m_queryTree.Nodes.Add("DeviceTypes", GetResString("frmCatalog001"), "Papers", "Papers");
         m_queryTree.Nodes.Add("Vendors", GetResString("frmCatalog002"), "Papers", "Papers");
         m_queryTree.Nodes.Add("Groups", GetResString("frmCatalog003"), "Papers", "Papers");
         m_queryTree.Nodes.Add("Protocols", GetResString("frmCatalog004"), "Papers", "Papers");

         // Add Sub Nodes
         m_queryTree.Nodes[0].Nodes.Add("CommunicationDevices", GetResString("DTMType_communication"), "Communication", "Communication");
         m_queryTree.Nodes[0].Nodes.Add("Gateway", GetResString("DTMType_gateway"), "Gateway", "Gateway");
         m_queryTree.Nodes[0].Nodes.Add("Device", GetResString("DTMType_device"), "Device", "Device");
         m_queryTree.Nodes[0].Nodes.Add("CompositeDevice", GetResString("DTMType_CompositeDeviceDTM"), "Gateway", "Gateway");
         m_queryTree.Nodes[0].Nodes.Add("Module", GetResString("DTMType_module"), "Module", "Module");
         m_queryTree.Nodes[0].Nodes.Add("Block", GetResString("DTMType_block"), "Block", "Block");

         // Selecting a root here raises AfterSelect. The child Tags are still null, so the list is
         // only cleared.
         m_queryTree.SelectedNode = m_queryTree.Nodes[0];
      }

      private void InitializeQueryResultListHeader()
      {
         ListView.ColumnHeaderCollection columns = m_queryResultList.Columns;
         columns[0].Text = GetResString("DTMCatalogCtrl001");
         columns[1].Text = GetResString("DTMCatalogCtrl002");
         columns[2].Text = GetResString("DTMCatalogCtrl003");
         columns[3].Text = GetResString("DTMCatalogCtrl008");
         columns[4].Text = GetResString("DTMCatalogCtrl009");
      }

      private void InitializeDefaultImageList()
      {
         if (m_defaultImageList.Images.Count > 0)
         {
            m_defaultImageList.Images.Clear();
         }

         m_defaultImageList.Images.Add("Papers", Resources.VisualControls.Papers);
         m_defaultImageList.Images.Add("SinglePaper", Resources.VisualControls.SinglePaper);

         m_defaultImageList.Images.Add("Communication", Resources.VisualControls.CommDevice);
         m_defaultImageList.Images.Add("Gateway", Resources.VisualControls.GatewayDevice);
         m_defaultImageList.Images.Add("Device", Resources.VisualControls.FieldDevice);
         m_defaultImageList.Images.Add("Module", Resources.VisualControls.ModuleDevice);
         m_defaultImageList.Images.Add("Block", Resources.VisualControls.BlockDevice);
      }

      /// <summary>
      /// Assigning ListViewItemSorter makes the ListView sort with the new comparer. The column's
      /// stored flag is passed in and then inverted, so repeated clicks on one column alternate the
      /// flag, and each column keeps its own flag.
      /// </summary>
      private void HandleColumnClickEventQueryResultList(object sender, ColumnClickEventArgs e)
      {
         int selectedColumn = e.Column;
         bool currentSortOrder = m_columnSortOrder[selectedColumn];
         var comparer = new NetworkViewControl.NetworkViewSortOrder(selectedColumn, currentSortOrder);

         m_queryResultList.ListViewItemSorter = comparer;
         m_columnSortOrder[selectedColumn] = !currentSortOrder;
      }

      private void HandleItemDragEventQueryResultList(object sender, ItemDragEventArgs e)
      {
         // Only a left-button drag starts a drag-and-drop, and it offers a Copy effect.
         if (e.Button != MouseButtons.Left)
         {
            return;
         }

         try
         {
            DeviceTypeInfoEntry info = GetSelectedDataInfo();
            if (info == null)
            {
               return;
            }

            // The payload is stored under the format name "TypeInfoProvider", which a drop target
            // has to request by that same name.
            var data = new DataObject("TypeInfoProvider", TypeInfoProvider.Create(info));
            m_queryResultList.DoDragDrop(data, DragDropEffects.Copy);
         }
         catch (Exception ex)
         {
            UtilityManager.LogEntryPointError(ex, ParentForm);
         }
      }

      private void HandleSelectIndexChangedEventQueryResultList(object sender, EventArgs e)
      {
         try
         {
            // Exceptions from host handlers are logged here instead of escaping into the WinForms
            // message loop.
            m_events.OnDeviceSelectionChange(this, e);
         }
         catch (Exception ex)
         {
            UtilityManager.LogEntryPointError(ex, ParentForm);
         }
      }

      private void HandleDoubleClickEventQueryResultList(object sender, EventArgs e)
      {
         try
         {
            DeviceTypeInfoEntry info = GetSelectedDataInfo();
            if (info == null)
            {
               return;
            }

            m_events.OnDeviceDoubleClick(this, new DeviceDoubleClickEventArgs(info));
         }
         catch (Exception ex)
         {
            UtilityManager.LogEntryPointError(ex, ParentForm);
         }
      }

      /// <summary>
      /// Rebuilds the list from scratch on each tree selection, inside BeginUpdate so the list is
      /// not redrawn while items are added.
      /// </summary>
      private void HandleAfterSelectEventQueryTree(object sender, TreeViewEventArgs e)
      {
         try
         {
            m_queryResultList.BeginUpdate();
            try
            {
               m_queryResultList.Items.Clear();
               TreeNode node = e.Node;

               // For a top-level root the root itself has no Tag, so each child is queried and
               // their results are appended. Duplicates are removed per child only, because each
               // PerformQuery call uses its own lookup in SetDeviceTypeInList. Any deeper node is
               // queried alone.
               if (m_queryTree.Nodes.Contains(node))
               {
                  foreach (TreeNode child in node.Nodes)
                  {
                     PerformQuery(child);
                  }
               }
               else
               {
                  PerformQuery(node);
               }

               if (m_queryResultList.Items.Count > 0)
               {
                  // Selecting the first item raises SelectedIndexChanged, which notifies the host
                  // of a device selection right after each tree selection.
                  m_queryResultList.Items[0].Selected = true;
               }
            }
            finally
            {
               m_queryResultList.EndUpdate();
            }
         }
         catch (Exception ex)
         {
            UtilityManager.LogEntryPointError(ex, ParentForm);
         }
      }

      private void HandleLoadEvent(object sender, EventArgs e)
      {
         // Shown before Initialise or before the host has set a catalogue, the tree is filled
         // later by SetDtmCatalogue.
         if (DesignMode || (m_dtmCatalog == null) || (m_queryTree.Nodes.Count == 0))
         {
            return;
         }

         UpdateCatalogueContents();
      }

      private string GetResString(string stringId)
      {
         // When the id is missing, a visible placeholder is returned. For example, "frmCatalog001"
         // missing from the default table yields
         // "##OEMFDTContainer.Controls.Resources.frmCatalog:frmCatalog001".
         return m_resourceManager.GetString(stringId, m_cultureInfo) ?? ("##" + m_resourceManager.BaseName + ":" + stringId);
      }

      private DeviceTypeInfoEntry GetSelectedDataInfo()
      {
         ListView.SelectedListViewItemCollection items = m_queryResultList.SelectedItems;
         switch (items.Count)
         {
            // Only reachable if the list allows several selected items. Zero or one selected item
            // is the normal range.
            default:

               // This shouldn't happen, so generate an excpetion stating something is hosed in this 
               // code.
               throw new InvalidOperationException();

            case 0:
               return null;

            case 1:
               ListViewItem item = items[0];
               // Every list item is tagged with its DeviceTypeInfoEntry in SetDeviceTypeInList, so
               // this cast holds for items created by this class.
               return (DeviceTypeInfoEntry)item.Tag;
         }
      }

      /// <summary>
      /// Chooses the tree text by exact runtime type. Classification and DTM type names are
      /// localised through keys built from their value, for example a grouping keyed "Flow" looks
      /// up "DeviceClassification_Flow".
      /// </summary>
      private string GetTreeNodeName(object dataType)
      {
         Type type = dataType.GetType();
         if (type == typeof(DTMVendorEntry))
         {
            return ((DTMVendorEntry)dataType).Name;
         }

         if (type == typeof(DeviceVendorEntry))
         {
            return ((DeviceVendorEntry)dataType).Name;
         }

         if (type == typeof(DeviceClassificationEntry))
         {
            string key = string.Format(CultureInfo.InvariantCulture, "DeviceClassification_{0}", ((DeviceClassificationEntry)dataType).Classification);
            return GetResString(key);
         }

         if (dataType is IGrouping<string, DeviceClassificationEntry>)
         {
            var data = dataType as IGrouping<string, DeviceClassificationEntry>;
            string key = string.Format(CultureInfo.InvariantCulture, "DeviceClassification_{0}", data.Key);
            return GetResString(key);
         }

         if (type == typeof(ProtocolEntry))
         {
            return ((ProtocolEntry)dataType).Name;
         }

         if (type == typeof(DtmInfoEntry))
         {
            return ((DtmInfoEntry)dataType).Name;
         }

         if (type == typeof(DeviceTypeInfoEntry))
         {
            return ((DeviceTypeInfoEntry)dataType).Name;
         }

         if (type == typeof(DTMTypeEntry))
         {
            string key = string.Format(CultureInfo.InvariantCulture, "DTMType_{0}", ((DTMTypeEntry)dataType).Type);
            return GetResString(key);
         }

         // An unrecognised entry gets an empty node text, and SetNodeDataInTree then sorts it
         // before the named nodes.
         return string.Empty;
      }

      /// <summary>
      /// Nodes without a Tag, such as a device-type child with no matching catalogue entry, add
      /// nothing to the list.
      /// </summary>
      private void PerformQuery(TreeNode node)
      {
         object data = node.Tag;
         if (data == null)
         {
            return;
         }

         IEnumerable<DeviceTypeInfoEntry> info = GetDeviceTypeList(data);
         if (info == null)
         {
            return;
         }

         SetDeviceTypeInList(info);
      }

      /// <summary>
      /// The root's position selects the query, and each query is called with empty string
      /// arguments. The grouping query is turned into an array so that all four cases return
      /// object[].
      /// </summary>
      private object[] QueryForTreeData(TreeNode rootNode)
      {
         switch (rootNode.Index)
         {
            case 0:
               return m_dtmCatalog.DTMTypeQuery(string.Empty, string.Empty);
            case 1:
               return m_dtmCatalog.DeviceVendorQuery(string.Empty, string.Empty);
            case 2:
               return m_dtmCatalog.DeviceClassificationGroupedByClassificationQuery(string.Empty, string.Empty).ToArray();
            case 3:
               return m_dtmCatalog.ProtocolQuery(string.Empty, string.Empty);
            default:
               return null;
         }
      }

      private void SetColumnWidths()
      {
         m_queryResultList.BeginUpdate();
         try
         {
            int width = m_queryResultList.Width;
            // The five percentages add up to 100. At a width of 500 the factor is 5, which gives
            // 155, 65, 70, 110 and 100. The width is read once, when Initialise runs.
            decimal factor = width / (decimal)100;

            decimal devicesWidth = factor * 31m;
            decimal versionWidth = factor * 13m;
            decimal dateWidth = factor * 14m;
            decimal vendorWidth = factor * 22m;
            decimal fdtVersionWidth = factor * 20m;

            // decimal Math.Round rounds halves to even, so at a width of 350 the devices column
            // gets 108.5, which rounds to 108.
            m_columnDevices.Width = (int)Math.Round(devicesWidth);
            m_columnDtmVersion.Width = (int)Math.Round(versionWidth);
            m_columnDate.Width = (int)Math.Round(dateWidth);
            m_columnVendor.Width = (int)Math.Round(vendorWidth);
            m_columnFdtVersion.Width = (int)Math.Round(fdtVersionWidth);
         }
         finally
         {
            m_queryResultList.EndUpdate();
         }
      }

      private void SetDeviceTypeDataInTree(TreeNode deviceTypeNode)
      {
         object[] data = QueryForTreeData(deviceTypeNode);
         // With no DTM type data the six child Tags keep whatever they held before.
         if (data == null || data.Length <= 0)
         {
            return;
         }

         TreeNodeCollection childNodes = deviceTypeNode.Nodes;
         // Communication
         SetDeviceTypeDataInNode(data, DtmCategory.Communication, childNodes[0]);

         // Gateway
         SetDeviceTypeDataInNode(data, DtmCategory.Gateway, childNodes[1]);

         // Device
         SetDeviceTypeDataInNode(data, DtmCategory.Device, childNodes[2]);

         // Composite Device
         SetDeviceTypeDataInNode(data, DtmCategory.CompositeDeviceDTM, childNodes[3]);

         // Module
         SetDeviceTypeDataInNode(data, DtmCategory.Module, childNodes[4]);

         // Block
         SetDeviceTypeDataInNode(data, DtmCategory.Block, childNodes[5]);
      }

      /// <summary>
      /// Appends to the list without clearing it, because the caller clears it before a run of
      /// queries. The dictionary only catches duplicates within this one call.
      /// </summary>
      private void SetDeviceTypeInList(IEnumerable<DeviceTypeInfoEntry> info)
      {
         Cursor current = Cursor.Current;
         var found = new Dictionary<string, DeviceTypeInfoEntry>();
         try
         {
            Cursor.Current = Cursors.WaitCursor;
            m_queryResultList.BeginUpdate();

            foreach (DeviceTypeInfoEntry entry in info)
            {
               string[] text = {
                                       entry.Name,
                                       entry.Version,
                                       entry.Date,
                                       entry.Vendor.Name,
                                       entry.FdtVersion.ToString()
                                    };

               // Two entries count as the same row when their concatenated name, version, date,
               // vendor name and FDT version strings are equal.
               string key = string.Concat(text);
               if (found.ContainsKey(key))
               {
                  continue;
               }

               var item = new ListViewItem(text);
               m_queryResultList.Items.Add(item);
               // The Tag set here is what selection, double-click and drag read back through
               // GetSelectedDataInfo.
               item.Tag = entry;

               SetListViewIcon(item, entry);
               found.Add(key, entry);
            }

            // Width -1 sizes a column to its longest item and -2 to its header. The larger of each
            // automatic width and the earlier width is kept, so columns only ever widen.
            foreach (ColumnHeader column in m_queryResultList.Columns)
            {
               int cachedWidth = column.Width;

               column.Width = -1;
               if (cachedWidth > column.Width)
               {
                  column.Width = cachedWidth;
               }

               column.Width = -2;
               if (cachedWidth > column.Width)
               {
                  column.Width = cachedWidth;
               }
            }
         }
         catch (Exception ex)
         {
            // Errors are logged and the items added so far stay in the list, while the finally
            // block still ends the update and restores the cursor.
            UtilityManager.LogEntryPointError(ex, ParentForm);
         }
         finally
         {
            found.Clear();

            m_queryResultList.EndUpdate();
            Cursor.Current = current;
         }
      }

      private void SetListViewIcon(ListViewItem item, DeviceTypeInfoEntry info)
      {
         // A non-negative index from the icon searcher wins. Otherwise a stock image is picked by
         // DTM category, and a composite device reuses the gateway image.
         int imageIndex = m_iconDataSearcher.GetImageIndex(info.DeviceIcon);
         if (imageIndex < 0)
         {
            switch (info.DTMType)
            {
               case DtmCategory.Communication:
                  imageIndex = ImageCommDevice;
                  break;

               case DtmCategory.Device:
                  imageIndex = ImageFieldDevice;
                  break;

               case DtmCategory.Block:
                  imageIndex = ImageBlock;
                  break;

               case DtmCategory.Gateway:
                  imageIndex = ImageGatewayDevice;
                  break;

               case DtmCategory.Module:
                  imageIndex = ImageModuleDevice;
                  break;

               case DtmCategory.CompositeDeviceDTM:
                  imageIndex = ImageGatewayDevice;
                  break;

               default:
                  // -1 leaves the item without an image.
                  imageIndex = -1;
                  break;
            }
         }

         item.ImageIndex = imageIndex;
      }

      /// <summary>
      /// Rebuilds one query root's children from scratch, so the nodes from the previous catalogue
      /// are removed even when the new query returns nothing.
      /// </summary>
      private void SetNodeDataInTree(TreeNode parentNode)
      {
         TreeNodeCollection childNodes = parentNode.Nodes;
         childNodes.Clear();

         object[] data = QueryForTreeData(parentNode);
         if (data == null || data.Length <= 0)
         {
            return;
         }

         TreeNode newNode;
         foreach (object datum in data)
         {
            string name = GetTreeNodeName(datum);
            newNode = new TreeNode(name, ImageQueryNode, ImageQueryNode);

            // Find the correct insert point since the resulting data is unsorted
            int index = 0;
            // Linear scan for the first child whose text is greater ignoring case. Equal names go
            // after existing ones. For example, with children "Alpha" and "Gamma", "beta" passes
            // "Alpha" and stops at "Gamma", so it is inserted at index 1.
            foreach (TreeNode childNode in childNodes)
            {
               if (string.Compare(childNode.Text, name, true) > 0)
               {
                  break;
               }

               ++index;
            }

            childNodes.Insert(index, newNode);
            // The Tag holds the raw catalogue entry that PerformQuery passes to GetDeviceTypeList
            // when this node is selected.
            newNode.Tag = datum;
         }
      }
   }
}

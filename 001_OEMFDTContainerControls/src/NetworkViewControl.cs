/*
 * Shows an FDT project as a tree: a fixed root node, an optional environment node, and one
 * NetworkViewTreeNode per DTM, with siblings kept in natural label order. OpenProject closes any
 * open project, builds the tree from the project's topology and DTM list, and subscribes to their
 * events; CloseProject unsubscribes and clears the tree. Context menus, keys, drag and drop, label
 * editing and the INetworkViewControl entry points change the project and topology. Tree nodes are
 * then added, removed and moved in the topology event handlers, and _blockTopologyEvents mutes add
 * and remove events during the control's own moves. DTM events update each label with a trailing
 * "*" for unsaved parameters, a progress percentage, and a font and colour for online or busy
 * state. Copy and paste put exported DTM nodes on the clipboard as DataContract XML.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Fdt;
using Fdt.Dtm;
using Fdt.Frame.ImportExport;
using OEMFDTContainer.Runtime;
using DTMCatalogData = OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Callbacks.DTMDialog;
using OEMFDTContainer.Runtime.Exceptions;

#endregion

namespace OEMFDTContainer.Controls {
  /// <summary>
  /// The INetworkViewControl members are implemented explicitly, so a host reaches AddDTM, EditTag,
  /// RemoveDTM and the selection properties only through an interface reference.
  /// </summary>
  public class NetworkViewControl : UserControl, INetworkViewControl {
    // Constants
    #region Constants

    private const string ChangedParameterString = "*";

    #endregion


    // Events
    #region Events

    public event TagNameUpdated TagNameUpdatedEvent {
      // Subscribes without a lock. Delegate.Combine builds a new invocation list, and
      // CompareExchange stores it only if the field still holds the list that was read. If another
      // thread changed the field in between, the loop retries with the newer list. The other two
      // custom events use the same pattern.
      add {
        TagNameUpdated expected;
        TagNameUpdated current = tagNameUpdatedEvent;
        do {
          expected = current;
          TagNameUpdated updated = (TagNameUpdated)Delegate.Combine(expected, value);
          current = Interlocked.CompareExchange<TagNameUpdated>(ref tagNameUpdatedEvent, updated, expected);
        } while (current != expected);
      }
      // Delegate.Remove drops the last occurrence of the handler from the list. Removing a handler
      // that was never added returns the same list, so the loop ends after one pass and nothing
      // changes.
      remove {
        TagNameUpdated expected;
        TagNameUpdated current = tagNameUpdatedEvent;
        do {
          expected = current;
          TagNameUpdated updated = (TagNameUpdated)Delegate.Remove(expected, value);
          current = Interlocked.CompareExchange<TagNameUpdated>(ref tagNameUpdatedEvent, updated, expected);
        } while (current != expected);
      }
    }

    /// <summary>
    /// Raised by DisplayDeviceGui just before a default function runs. The argument is the DTMID
    /// followed directly, with no separator, by the id of the function about to run.
    /// </summary>
    public event BeforeExecuteDefaultFunction beforeExecuteFunction {
      add {
        BeforeExecuteDefaultFunction expected;
        BeforeExecuteDefaultFunction current = beforeExecuteDefaultFunctionHandler;
        do {
          expected = current;
          BeforeExecuteDefaultFunction updated = (BeforeExecuteDefaultFunction)Delegate.Combine(expected, value);
          current = Interlocked.CompareExchange<BeforeExecuteDefaultFunction>(ref beforeExecuteDefaultFunctionHandler, updated, expected);
        } while (current != expected);
      }
      remove {
        BeforeExecuteDefaultFunction expected;
        BeforeExecuteDefaultFunction current = beforeExecuteDefaultFunctionHandler;
        do {
          expected = current;
          BeforeExecuteDefaultFunction updated = (BeforeExecuteDefaultFunction)Delegate.Remove(expected, value);
          current = Interlocked.CompareExchange<BeforeExecuteDefaultFunction>(ref beforeExecuteDefaultFunctionHandler, updated, expected);
        } while (current != expected);
      }
    }

    /// <summary>
    /// Called from networkView_AfterLabelEdit after the proxy's TAG has been set. Subscribers get
    /// the TAG as read back from the proxy, which may differ from what the user typed.
    /// </summary>
    private void OnTagNameUpdated(string dtmId, string newTagName) {
      if (tagNameUpdatedEvent != null) {
        tagNameUpdatedEvent(dtmId, newTagName);
      }
    }

    public event ForcedTerminationForDtm ForcedTerminationForDtmEvent {
      add {
        ForcedTerminationForDtm expected;
        ForcedTerminationForDtm current = forcedTerminationForDtmEvent;
        do {
          expected = current;
          ForcedTerminationForDtm updated = (ForcedTerminationForDtm)Delegate.Combine(expected, value);
          current = Interlocked.CompareExchange<ForcedTerminationForDtm>(ref forcedTerminationForDtmEvent, updated, expected);
        } while (current != expected);
      }
      remove {
        ForcedTerminationForDtm expected;
        ForcedTerminationForDtm current = forcedTerminationForDtmEvent;
        do {
          expected = current;
          ForcedTerminationForDtm updated = (ForcedTerminationForDtm)Delegate.Remove(expected, value);
          current = Interlocked.CompareExchange<ForcedTerminationForDtm>(ref forcedTerminationForDtmEvent, updated, expected);
        } while (current != expected);
      }
    }

    /// <summary>
    /// The flag is set before subscribers run. TryCloseProject reads it to skip the normal dispose
    /// request and force the close, and InitializeField clears it when the next project is opened.
    /// </summary>
    private void OnForcedTerminationForDtm() {
      forcedTerminationFlag = true;
      if (forcedTerminationForDtmEvent != null) {
        forcedTerminationForDtmEvent();
      }
    }

    #endregion


    // Delegates
    #region Delegates

    public delegate void BeforeExecuteDefaultFunction(string dtmUIId);

    /// <summary>
    /// Carries no arguments, so subscribers learn that a forced termination happened but not which
    /// DTM caused it.
    /// </summary>
    public delegate void ForcedTerminationForDtm();

    public delegate void TagNameUpdated(string dtmId, string newTagName);

    private delegate void GetDtmProxyCallback(NetworkViewTreeNode networkNode,
      out IDTMProxy dtmProxy);

    #endregion


    // Classes
    #region Classes

    public class NetworkViewSortOrder : IComparer {
      private readonly bool _sortAscending;
      private readonly int _column;

      /// <summary>
      /// column is a SubItems index. Index 0 is the item's own text, so column 0 sorts by the first
      /// column.
      /// </summary>
      public NetworkViewSortOrder(int column, bool sortAscending) {
        _sortAscending = sortAscending;
        _column = column;
      }

      #region IComparer Members

      /// <summary>
      /// StrCmpLogicalW compares runs of digits as numbers, so "Dev2" sorts before "Dev10".
      /// Descending order swaps the two arguments rather than negating the result, so equal items
      /// still compare as 0.
      /// </summary>
      int IComparer.Compare(object obj1, object obj2) {
        var lvicX = (ListViewItem)obj1;
        var lvicY = (ListViewItem)obj2;

        var strX = lvicX.SubItems[_column].Text;
        var strY = lvicY.SubItems[_column].Text;
        if (!_sortAscending) {
          return StrCmpLogicalW(strY, strX);
        }
        else {
          return StrCmpLogicalW(strX, strY);
        }
      }

      #endregion
    }


    /// <summary>
    /// Binds one tree node to one DTM list item and its topology node. Both are readonly, so moving
    /// a DTM in the tree builds a new node (FindNodeInDtmListAndAdd) instead of rebinding this one.
    /// </summary>
    protected class NetworkViewTreeNode : TreeNode {
      // Constructors
      #region Constructors

      public NetworkViewTreeNode(IDTMListItem dtmItem, ITopologyNode topologyNode) {
        _dtmItem = dtmItem;
        _topologyNode = topologyNode;
        ParameterChanged = false;
      }

      #endregion


      // Properties
      #region Properties

      public static Type Typeof {
        // Used as the drag-and-drop data format. networkView_ItemDrag drags the node object
        // itself, and the drop and drag-over handlers test for this type.
        get { return typeof(NetworkViewTreeNode); }
      }

      /// <summary>
      /// The identity used to match tree nodes to topology and DTM events. Searches such as
      /// FindTreeNode stop at the first node with this id.
      /// </summary>
      public string DtmId {
        get { return _dtmItem.DTMID; }
      }

      public IDTMListItem DtmItem {
        get { return _dtmItem; }
      }

      /// <summary>
      /// Opens a new proxy on every read. The caller owns the result and is expected to dispose it,
      /// which is why the callers wrap it in using or dispose it in finally.
      /// </summary>
      public IDTMProxy DtmProxy {
        get { return _dtmItem.OpenDTM(); }
      }


      /// <summary>
      /// When true, the label ends with ChangedParameterString. CompareNodes and
      /// UpdateNodeForChangedParameter remove the last character whenever this flag is set, so the
      /// flag and the label suffix must always change together.
      /// </summary>
      public bool ParameterChanged { get; set; }

      /// <summary>
      /// Null when the parent is the root or the environment node, because those are plain
      /// TreeNodes. Topology calls such as RemoveDTM and ValidateRemoveDTM receive that null as the
      /// parent id of a top-level DTM.
      /// </summary>
      public string ParentNodeId {
        get {
          string result = null;
          var parent = Parent;
          var networkNode = parent as NetworkViewTreeNode;
          if (networkNode != null) {
            result = networkNode.DtmId;
          }
          return result;
        }
      }

      public ITopologyNode TopologyNode {
        get { return _topologyNode; }
      }

      #endregion


      // ICloneable Members
      #region ICloneable Members

      /// <summary>
      /// Clones this node.
      /// </summary>
      /// <returns>The new cloned object</returns>
      public override object Clone() {
        // Copies only the bound items, text and icon indices. Child nodes are not cloned, and
        // ParameterChanged starts false in the copy because the constructor resets it.
        return new NetworkViewTreeNode(_dtmItem, _topologyNode) { Text = Text, ImageIndex = ImageIndex, SelectedImageIndex = SelectedImageIndex };
      }

      #endregion
      

      // Fields
      #region Fields

      private readonly IDTMListItem _dtmItem;
      private readonly ITopologyNode _topologyNode;

      #endregion
    }

    /// <summary>
    /// Wraps a DtmNode for the clipboard. [Serializable] lets the wrapper pass through the
    /// clipboard, and the DtmNode itself travels only as a DataContract XML string in _nodeData.
    /// </summary>
    [Serializable]
    private class DtmNodeData {
      private string _nodeData;

      /// <summary>
      /// The DTM node.
      /// </summary>
      public DtmNode DtmNode {
        // Each read deserializes a fresh DtmNode from the stored XML, so two reads return two
        // separate objects. A null or empty string gives null.
        get {
          if (string.IsNullOrEmpty(this._nodeData)) {
            return null;
          }

          return Deserialize(this._nodeData);
        }

        // Serializes the node immediately, so later changes to the object passed in are not
        // reflected in the stored data. Assigning null clears the data.
        set {
          if (value == null) {
            this._nodeData = null;
          }
          else {
            this._nodeData = Serialize(value);
          }
        }
      }

      /// <summary>
      /// The Deserializer.
      /// </summary>
      /// <param name="nodeData"> Node Data </param>
      /// <returns> The DtmNode Value </returns>
      private static DtmNode Deserialize(string nodeData) {
        // DTD processing is set to Ignore, so a DOCTYPE in the clipboard text is skipped rather
        // than processed. The known-types list lets the serializer rebuild the concrete DtmNode
        // and type-info subclasses.
        var stringReader = new StringReader(nodeData);
        using (var reader = new XmlTextReader(stringReader)) {
          reader.DtdProcessing = DtdProcessing.Ignore;
          var deserializer = new DataContractSerializer(typeof(DtmNode), DtmNodeKnownTypes);
          return (DtmNode)deserializer.ReadObject(reader);
        }
      }

      /// <summary>
      /// The Serializer.
      /// </summary>
      /// <param name="dtmNode">The DtmNode Value</param>
      /// <returns>Node Data</returns>
      private static string Serialize(DtmNode dtmNode) {
        // Uses the same known-types list as Deserialize, so a node written here can be read back
        // there.
        var serializer = new DataContractSerializer(typeof(DtmNode), DtmNodeKnownTypes);

        var sb = new StringBuilder();

        using (var xmlWriter = XmlWriter.Create(sb)) {
          serializer.WriteObject(xmlWriter, dtmNode);
          // Flush pushes buffered output into the StringBuilder before ToString reads it. Without
          // it, the returned XML could be incomplete because the writer is not disposed until
          // after the return value is built.
          xmlWriter.Flush();
          return sb.ToString();
        }
      }

      #region Known Types

      /// <summary>
      /// The known type.
      /// </summary>
      [NonSerialized]
      private static readonly Type[] DtmNodeKnownTypes
        = new[] {
            typeof(Fdt1DtmNode),
            typeof(Fdt2DtmNode),
            typeof(BlockTypeInfo),
            typeof(DeviceTypeInfo),
            typeof(ModuleTypeInfo)
        };

      #endregion
    }

    #endregion


    // Static Functions
    #region Static Functions

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    public static extern int StrCmpLogicalW(string x, string y);

    #endregion


    // Constructors
    #region Constructors

    public NetworkViewControl() {
      // Sets every field inline instead of calling InitializeField. As a result, this constructor
      // leaves AllowLeftClickEdit and UseDeviceIcons true, while the CultureInfo overload ends
      // with both false.
      _allowLeftClickEdit = true;

      InitializeComponent();

      // Replaces the tree font with a regular-style copy. _onlineFont is then derived from that
      // copy, so online and busy nodes differ from others only in style (bold italic).
      var selectedFont = new Font(m_networkView.Font, FontStyle.Regular);
      m_networkView.Font = selectedFont;

      _onlineFont = new Font(selectedFont,
                             FontStyle.Bold | FontStyle.Italic);

      _editInProgress = false;
      _displayReducedMenuError = true;
      _preventExpand = false;
      _pauseEvents = false;
      _useDeviceIcons = true;
      _blockTopologyEvents = false;
      _environment = null;
      _envGui = null;
      _frameProject = null;
      _container = null;
      _topology = null;
      _environmentNode = null;
      // Must run after InitializeComponent, because the root node is the one loaded from the
      // designer resources into the tree's Nodes.
      _rootNode = m_networkView.Nodes[0];
      _events = new NetworkViewControlEvents();
      _functionMenuXml = string.Empty;
      _lastNodeEdited = null;
      _menuCtrl = null;
      _draggable = true;
    }

    /// <summary>
    /// Changes the culture of the whole calling thread, not just this control. It is set before
    /// InitializeComponent so that ComponentResourceManager loads the texts and menus for that
    /// culture.
    /// </summary>
    public NetworkViewControl(CultureInfo cultureInfo) {
      Thread.CurrentThread.CurrentCulture = cultureInfo;
      Thread.CurrentThread.CurrentUICulture = cultureInfo;
      _allowLeftClickEdit = true;

      InitializeComponent();

      // Assigned before InitializeField, which clears the other fields but never touches the root
      // node.
      _rootNode = m_networkView.Nodes[0];

      var selectedFont = new Font(m_networkView.Font, FontStyle.Regular);
      m_networkView.Font = selectedFont;

      _onlineFont = new Font(selectedFont,
                             FontStyle.Bold | FontStyle.Italic);

      InitializeField();
    }

    #endregion


    // Designer
    #region Designer

    private void InitializeComponent() {
      components = new Container();
      var resources = new ComponentResourceManager(typeof(NetworkViewControl));
      m_networkView = new TreeView();
      m_rootNodeContextMenu = new ContextMenu();
      rootMenuAddDtm = new MenuItem();
      menuItem2 = new MenuItem();
      rootMenuProperties = new MenuItem();
      m_networkViewImages = new ImageList(components);
      m_dtmNodeContextMenu = new ContextMenu();
      m_nodeMenuAddDtm = new MenuItem();
      m_nodeMenuRemoveDtm = new MenuItem();
      m_nodeMenuChangeDtm = new MenuItem();
      menuItem1 = new MenuItem();
      m_nodeMenuEditTag = new MenuItem();
      menuItem15 = new MenuItem();
      m_nodeMenuScan = new MenuItem();
      m_nodeMenuScanAllChannel = new MenuItem();
      m_nodeMenuScanSelectChannel = new MenuItem();
      m_nodeMenuScanSeparetor = new MenuItem();
      m_nodeMenuOnline = new MenuItem();
      m_nodeMenuOffline = new MenuItem();
      m_parSeparator = new MenuItem();
      m_nodemenuItem_Upload = new MenuItem();
      m_nodemenuItem_Download = new MenuItem();
      m_nodemenuItem_UpDownCancel = new MenuItem();
      m_nodeMenuChannelsSeparator = new MenuItem();
      m_nodeMenuChannels = new MenuItem();
      m_nodeMenuDocuSeparator = new MenuItem();
      m_nodeMenuDocumentation = new MenuItem();
      menuitem5 = new MenuItem();
      m_nodeMenuProperties = new MenuItem();
      m_environmentNodeContextMenu = new ContextMenu();
      envMenuAddDtm = new MenuItem();
      m_eventLog = new EventLog();
      m_labelEditTimer = new System.Windows.Forms.Timer(components);
      m_labelEditCompleteTimer = new System.Windows.Forms.Timer(components);
      m_reducedNodeMenu = new ContextMenu();
      m_reducedMenuProperties = new MenuItem();
      ((ISupportInitialize)m_eventLog).BeginInit();
      SuspendLayout();
      // 
      // m_networkView
      // 
      resources.ApplyResources(m_networkView, "m_networkView");
      m_networkView.AllowDrop = true;
      m_networkView.ContextMenu = m_rootNodeContextMenu;
      m_networkView.Cursor = Cursors.Default;
      m_networkView.ForeColor = SystemColors.WindowText;
      m_networkView.HideSelection = false;
      m_networkView.ImageList = m_networkViewImages;
      m_networkView.ItemHeight = 16;
      m_networkView.Name = "m_networkView";
      m_networkView.Nodes.AddRange(new TreeNode[] { (TreeNode)resources.GetObject("m_networkView.Nodes") });
      m_networkView.BeforeLabelEdit += m_networkView_BeforeLabelEdit;
      m_networkView.AfterLabelEdit += networkView_AfterLabelEdit;
      m_networkView.BeforeCollapse += networkView_BeforeCollapse;
      m_networkView.BeforeExpand += networkView_BeforeExpand;
      m_networkView.ItemDrag += networkView_ItemDrag;
      m_networkView.AfterSelect += networkView_AfterSelect;
      m_networkView.DragDrop += networkView_DragDrop;
      m_networkView.DragEnter += networkView_DragEnter;
      m_networkView.DragOver += networkView_DragOver;
      m_networkView.DoubleClick += networkView_DoubleClick;
      m_networkView.KeyDown += networkView_KeyDown;
      m_networkView.MouseDown += networkView_MouseDown;
      // 
      // m_rootNodeContextMenu
      // 
      m_rootNodeContextMenu.MenuItems.AddRange(new MenuItem[] { rootMenuAddDtm, menuItem2, rootMenuProperties });
      resources.ApplyResources(m_rootNodeContextMenu, "m_rootNodeContextMenu");
      // 
      // rootMenuAddDtm
      // 
      resources.ApplyResources(rootMenuAddDtm, "rootMenuAddDtm");
      rootMenuAddDtm.Index = 0;
      rootMenuAddDtm.Click += rootMenuAddDtm_Click;
      // 
      // menuItem2
      // 
      resources.ApplyResources(menuItem2, "menuItem2");
      menuItem2.Index = 1;
      // 
      // rootMenuProperties
      // 
      resources.ApplyResources(rootMenuProperties, "rootMenuProperties");
      rootMenuProperties.Index = 2;
      rootMenuProperties.Click += rootMenuProperties_Click;
      // 
      // m_networkViewImages
      // 
      m_networkViewImages.ImageStream = (ImageListStreamer)resources.GetObject("m_networkViewImages.ImageStream");
      m_networkViewImages.TransparentColor = Color.Transparent;
      m_networkViewImages.Images.SetKeyName(0, "");
      m_networkViewImages.Images.SetKeyName(1, "");
      m_networkViewImages.Images.SetKeyName(2, "");
      m_networkViewImages.Images.SetKeyName(3, "");
      m_networkViewImages.Images.SetKeyName(4, "");
      m_networkViewImages.Images.SetKeyName(5, "");
      // 
      // m_dtmNodeContextMenu
      // 
      m_dtmNodeContextMenu.MenuItems.AddRange(new MenuItem[] {
        m_nodeMenuAddDtm,
        m_nodeMenuRemoveDtm,
        m_nodeMenuChangeDtm,
        menuItem1,
        m_nodeMenuEditTag,
        menuItem15,
        m_nodeMenuScan,
        m_nodeMenuScanSeparetor,
        m_nodeMenuOnline,
        m_nodeMenuOffline,
        m_parSeparator,
        m_nodemenuItem_Upload,
        m_nodemenuItem_Download,
        m_nodemenuItem_UpDownCancel,
        m_nodeMenuChannelsSeparator,
        m_nodeMenuChannels,
        m_nodeMenuDocuSeparator,
        m_nodeMenuDocumentation,
        menuitem5,
        m_nodeMenuProperties });
      resources.ApplyResources(m_dtmNodeContextMenu, "m_dtmNodeContextMenu");
      // 
      // m_nodeMenuAddDtm
      // 
      resources.ApplyResources(m_nodeMenuAddDtm, "m_nodeMenuAddDtm");
      m_nodeMenuAddDtm.Index = 0;
      m_nodeMenuAddDtm.Click += nodeMenuAddDtm_Click;
      // 
      // m_nodeMenuRemoveDtm
      // 
      resources.ApplyResources(m_nodeMenuRemoveDtm, "m_nodeMenuRemoveDtm");
      m_nodeMenuRemoveDtm.Index = 1;
      m_nodeMenuRemoveDtm.Click += nodeMenuRemoveDtm_Click;
      // 
      // m_nodeMenuChangeDtm
      // 
      resources.ApplyResources(m_nodeMenuChangeDtm, "m_nodeMenuChangeDtm");
      m_nodeMenuChangeDtm.Index = 2;
      m_nodeMenuChangeDtm.Click += m_nodeMenuChangeDtm_Click;
      // 
      // menuItem1
      // 
      resources.ApplyResources(menuItem1, "menuItem1");
      menuItem1.Index = 3;
      // 
      // m_nodeMenuEditTag
      // 
      resources.ApplyResources(m_nodeMenuEditTag, "m_nodeMenuEditTag");
      m_nodeMenuEditTag.Index = 4;
      m_nodeMenuEditTag.Click += nodeMenuEditTag_Click;
      // 
      // menuItem15
      // 
      resources.ApplyResources(menuItem15, "menuItem15");
      menuItem15.Index = 5;
      // 
      // m_nodeMenuScan
      // 
      resources.ApplyResources(m_nodeMenuScan, "m_nodeMenuScan");
      m_nodeMenuScan.Index = 6;
      m_nodeMenuScan.MenuItems.AddRange(new MenuItem[] { m_nodeMenuScanAllChannel, m_nodeMenuScanSelectChannel });
      // 
      // m_nodeMenuScanAllChannel
      // 
      resources.ApplyResources(m_nodeMenuScanAllChannel, "m_nodeMenuScanAllChannel");
      m_nodeMenuScanAllChannel.Index = 0;
      m_nodeMenuScanAllChannel.Click += m_nodeMenuScanAllChannel_Click;
      // 
      // m_nodeMenuScanSelectChannel
      // 
      resources.ApplyResources(m_nodeMenuScanSelectChannel, "m_nodeMenuScanSelectChannel");
      m_nodeMenuScanSelectChannel.Index = 1;
      m_nodeMenuScanSelectChannel.Click += m_nodeMenuScanSelectChannel_Click;
      // 
      // m_nodeMenuScanSeparetor
      // 
      resources.ApplyResources(m_nodeMenuScanSeparetor, "m_nodeMenuScanSeparetor");
      m_nodeMenuScanSeparetor.Index = 7;
      // 
      // m_nodeMenuOnline
      // 
      resources.ApplyResources(m_nodeMenuOnline, "m_nodeMenuOnline");
      m_nodeMenuOnline.Index = 8;
      m_nodeMenuOnline.Click += nodeMenuOnline_Click;
      // 
      // m_nodeMenuOffline
      // 
      resources.ApplyResources(m_nodeMenuOffline, "m_nodeMenuOffline");
      m_nodeMenuOffline.Index = 9;
      m_nodeMenuOffline.Click += nodeMenuOffline_Click;
      // 
      // m_parSeparator
      // 
      resources.ApplyResources(m_parSeparator, "m_parSeparator");
      m_parSeparator.Index = 10;
      // 
      // m_nodemenuItem_Upload
      // 
      resources.ApplyResources(m_nodemenuItem_Upload, "m_nodemenuItem_Upload");
      m_nodemenuItem_Upload.Index = 11;
      m_nodemenuItem_Upload.Click += m_nodemenuItem_Upload_Click;
      // 
      // m_nodemenuItem_Download
      // 
      resources.ApplyResources(m_nodemenuItem_Download, "m_nodemenuItem_Download");
      m_nodemenuItem_Download.Index = 12;
      m_nodemenuItem_Download.Click += m_nodemenuItem_Download_Click;
      // 
      // m_nodemenuItem_UpDownCancel
      // 
      resources.ApplyResources(m_nodemenuItem_UpDownCancel, "m_nodemenuItem_UpDownCancel");
      m_nodemenuItem_UpDownCancel.Index = 13;
      m_nodemenuItem_UpDownCancel.Click += m_nodemenuItem_UpDownloadCancel_Click;
      // 
      // m_nodeMenuChannelsSeparator
      // 
      resources.ApplyResources(m_nodeMenuChannelsSeparator, "m_nodeMenuChannelsSeparator");
      m_nodeMenuChannelsSeparator.Index = 14;
      // 
      // m_nodeMenuChannels
      // 
      resources.ApplyResources(m_nodeMenuChannels, "m_nodeMenuChannels");
      m_nodeMenuChannels.Index = 15;
      m_nodeMenuChannels.Click += dtmNodeMenuChannels_Click;
      // 
      // m_nodeMenuDocuSeparator
      // 
      resources.ApplyResources(m_nodeMenuDocuSeparator, "m_nodeMenuDocuSeparator");
      m_nodeMenuDocuSeparator.Index = 16;
      // 
      // m_nodeMenuDocumentation
      // 
      resources.ApplyResources(m_nodeMenuDocumentation, "m_nodeMenuDocumentation");
      m_nodeMenuDocumentation.Index = 17;
      // 
      // menuitem5
      // 
      resources.ApplyResources(menuitem5, "menuitem5");
      menuitem5.Index = 18;
      // 
      // m_nodeMenuProperties
      // 
      resources.ApplyResources(m_nodeMenuProperties, "m_nodeMenuProperties");
      m_nodeMenuProperties.Index = 19;
      m_nodeMenuProperties.Click += m_nodeMenuProperties_Click;
      // 
      // m_environmentNodeContextMenu
      // 
      m_environmentNodeContextMenu.MenuItems.AddRange(new MenuItem[] { envMenuAddDtm });
      resources.ApplyResources(m_environmentNodeContextMenu, "m_environmentNodeContextMenu");
      // 
      // envMenuAddDtm
      // 
      resources.ApplyResources(envMenuAddDtm, "envMenuAddDtm");
      envMenuAddDtm.Index = 0;
      envMenuAddDtm.Click += envMenuAddDtm_Click;
      // 
      // m_eventLog
      // 
      m_eventLog.Log = "Application";
      m_eventLog.Source = "NetworkViewControl";
      m_eventLog.SynchronizingObject = this;
      // 
      // m_labelEditTimer
      // 
      m_labelEditTimer.Interval = 1;
      m_labelEditTimer.Tick += m_labelEditTimer_Tick;
      // 
      // m_labelEditCompleteTimer
      // 
      m_labelEditCompleteTimer.Interval = 1;
      m_labelEditCompleteTimer.Tick += labelEditCompleteTimer_Tick;
      // 
      // m_reducedNodeMenu
      // 
      m_reducedNodeMenu.MenuItems.AddRange(new MenuItem[] { m_reducedMenuProperties });
      resources.ApplyResources(m_reducedNodeMenu, "m_reducedNodeMenu");
      // 
      // m_reducedMenuProperties
      // 
      resources.ApplyResources(m_reducedMenuProperties, "m_reducedMenuProperties");
      m_reducedMenuProperties.Index = 0;
      m_reducedMenuProperties.Click += m_reducedMenuProperties_Click;
      // 
      // NetworkViewControl
      // 
      resources.ApplyResources(this, "$this");
      Controls.Add(m_networkView);
      Name = "NetworkViewControl";
      Load += NetworkViewControl_Load;
      ((ISupportInitialize)m_eventLog).EndInit();
      ResumeLayout(false);
    }

    /// <summary>
    /// components owns the timers and any image list created with it, including those made by
    /// RecreateImageList, so disposing it releases them too.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion


    // Methods
    #region Methods

    private void InitializeField() {
      // Resets view state for a new project, once OpenProject has closed the previous one.
      m_networkView.SelectedNode = null;
      // Clearing TopNode and SelectedNode here keeps the view from pointing at nodes of the
      // project that was just closed.
      m_networkView.TopNode = null;
      _lastNodeEdited = null;
      _environment = null;
      _envGui = null;
      _container = null;
      _functionMenuXml = string.Empty;
      _menuCtrl = null;
      _cursorBeforeStartWaitOperation = null;

      _allowLeftClickEdit = true;
      _editInProgress = false;
      _preventExpand = false;
      _draggable = true;
      _blockTopologyEvents = false;
      _displayReducedMenuError = true;
      _pauseEvents = false;
      _useDeviceIcons = true;
      forcedTerminationFlag = false;
      _topology = null;
      _environmentNode = null;

      // A new events object replaces the old one. A host holding the Events object from before
      // sees no further notifications and must read Events again after OpenProject.
      _events = new NetworkViewControlEvents();

      // These final assignments override the true values set above, so after InitializeField
      // left-click label editing and device icons are both off until a caller turns them on.
      AllowLeftClickEdit = false;
      UseDeviceIcons = false;
    }

    #region INetworkViewControl Members

    /// <summary>
    /// Selects the node at the path, then clicks the Add DTM item that matches the node's kind: the
    /// root, the root's first child (the environment node when one exists), or a DTM node. The
    /// click handler opens the selection dialog and does the add.
    /// </summary>
    void INetworkViewControl.AddDTM(string parentNodePath) {
      try {
        var parentNode = GetNodeFromPath(parentNodePath);

        string errText;
        if (parentNode == null) {
          errText = LoadString("NetworkViewControl_NoSuchNode");
          throw new ArgumentException(errText);
        }

        m_networkView.SelectedNode = parentNode;

        var root = m_networkView.Nodes[0];
        var environment = root.FirstNode;

        if (parentNode == root) {
          rootMenuAddDtm.PerformClick();
        }
        else if (parentNode == environment) {
          envMenuAddDtm.PerformClick();
        }
        else {
          m_nodeMenuAddDtm.PerformClick();
        }
      }
      catch (Exception e) {
        // Logs the error and rethrows it unchanged, so interface callers still receive the
        // original exception.
        UtilityManager.LogEntryPointError(e, this.ParentForm);
        throw;
      }
    }

    /// <summary>
    /// Adds the given type without showing the selection dialog. The add runs only when
    /// GetChannelIdForTreeNode returns 1: either the parent is the root or environment node (null
    /// channel), or the user confirmed a channel. A parent DTM with no channels gives 0, and a
    /// cancelled dialog gives -1; in both cases nothing is added.
    /// </summary>
    void INetworkViewControl.AddDTM(TypeInfoProvider dtmInfo,
                                    string parentNodePath) {
      try {
        if (dtmInfo == null) {
          throw new ArgumentNullException("dtmInfo");
        }

        var parentNode = GetNodeFromPath(parentNodePath);

        if (parentNode == null) {
          var errText = LoadString("NetworkViewControl_NoSuchNode");
          throw new ArgumentException(errText);
        }

        m_networkView.SelectedNode = parentNode;
        using (var dtmCatalog = this._container
                                    .GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          string commChannelId;
          var result = GetChannelIdForTreeNode(dtmCatalog,
                                               parentNode,
                                               dtmInfo.RequiredProtocols,
                                               out commChannelId);

          if (result == 1) {
            AddDTMToProjectAndTopology(true,
                                       dtmInfo,
                                       commChannelId,
                                       parentNode);
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
        throw;
      }
    }

    /// <summary>
    /// Rejects the root and environment nodes, because only DTM nodes have a TAG to edit. The menu
    /// click then starts the label edit on the selected node.
    /// </summary>
    void INetworkViewControl.EditTag(string nodePath) {
      try {
        var node = GetNodeFromPath(nodePath);

        if (node == null) {
          var errText = LoadString("NetworkViewControl_NoSuchNode");
          throw new ArgumentException(errText);
        }

        if (!(node is NetworkViewTreeNode)) {
          var errText = LoadString("NetworkViewControl_OperationDisallowed");
          throw new ArgumentException(errText);
        }

        m_networkView.SelectedNode = node;
        m_nodeMenuEditTag.PerformClick();
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
        throw;
      }
    }

    /// <summary>
    /// Goes through the same menu handler as the user, so the confirmation question and the busy
    /// and open-GUI checks in RemoveDTMNode still apply.
    /// </summary>
    void INetworkViewControl.RemoveDTM(string nodePath) {
      try {
        var node = GetNodeFromPath(nodePath);

        if (node == null) {
          var errText = LoadString("NetworkViewControl_NoSuchNode");
          throw new ArgumentException(errText);
        }

        if (!(node is NetworkViewTreeNode)) {
          var errText = LoadString("NetworkViewControl_OperationDisallowed");
          throw new ArgumentException(errText);
        }

        m_networkView.SelectedNode = node;
        m_nodeMenuRemoveDtm.PerformClick();
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
        throw;
      }
    }

    NetworkViewControlEvents INetworkViewControl.Events {
      get { return _events; }
    }

    string INetworkViewControl.PathSeparator {
      get { return m_networkView.PathSeparator; }
    }

    /// <summary>
    /// Null when the root or environment node is selected, since those nodes have no topology node.
    /// </summary>
    ITopologyNode INetworkViewControl.SelectedNode {
      get {
        ITopologyNode result = null;
        var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;
        if (networkNode != null) {
          result = networkNode.TopologyNode;
        }

        return result;
      }
    }

    /// <summary>
    /// Rebuilds the context menu for the current selection, then returns a merged copy. The copy is
    /// independent of the control's own menu, which the next AssignNodeContextMenu may dispose.
    /// </summary>
    ContextMenu INetworkViewControl.SelectedNodeContextMenu {
      get {
        var selectedNode = m_networkView.SelectedNode;
        AssignNodeContextMenu(selectedNode);

        var result = new ContextMenu();
        result.MergeMenu(m_networkView.ContextMenu);
        return result;
      }
    }

    /// <summary>
    /// The path is made of child indices, not labels. For example, the second child of the root's
    /// first child gives "0\0\1" with the default "\" separator. GetNodeFromPath turns such a path
    /// back into a node.
    /// </summary>
    string INetworkViewControl.SelectedNodePath {
      get {
        return FormatNodePath(m_networkView.SelectedNode);
      }
    }

    #endregion

    /// <summary>
    /// Closes the project.
    /// </summary>
    /// <returns>true, if project closed without problems.</returns>
    public bool CloseProject() {
      // DTM events are unhooked before the close, so none arrive while the project is being
      // disposed. If the close is refused, they are hooked up again and the tree stays as it is.
      var result = true;

      if (_frameProject != null) {
        var dtmList = _frameProject.DTMs;

        this.UnregisterFromDeviceStatusEvents(dtmList);

        result = TryCloseProject();

        if (!result) {
          RegisterForDeviceStatusEvents(dtmList);
        }
      }

      if (result) {
        // Removes only the root's children. The root node itself stays, because _rootNode is
        // readonly and is reused by the next project.
        _rootNode.Nodes.Clear();
        _environment = null;
        _envGui = null;
        _environmentNode = null;
        _frameProject = null;

        if (_topology != null) {
          UnregisterFromTopologyEvents();
          _topology = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Root and environment nodes are ignored. A DTM that is online, downloading or running an
    /// action is only reported to the user and is not copied.
    /// </summary>
    public void CopyDeviceToClipboard() {
      var networkNode = (m_networkView.SelectedNode as NetworkViewTreeNode);
      if (networkNode != null) {
        var isBusy = CheckForBusyAndDisplayMessage(networkNode);
        if (!isBusy) {
          ExportDtmNodeToClipboard(networkNode.DtmId);
        }
      }
    }

    /// <summary>
    /// Exports the DTM first, then asks to remove it. If the user answers No, the node stays in the
    /// tree and the clipboard still holds the copy.
    /// </summary>
    public void CutDeviceToClipboard() {
      var networkNode = (m_networkView.SelectedNode as NetworkViewTreeNode);
      if (networkNode != null) {
        var isBusy = CheckForBusyAndDisplayMessage(networkNode);
        if (!isBusy) {
          ExportDtmNodeToClipboard(networkNode.DtmId);
          this.RemoveDTMNode(networkNode);
        }
      }
    }

    /// <summary>
    /// Opens a project.
    /// </summary>
    public void OpenProject(IEnvironment environment, IFrameProject frameProject, IRuntimeFrame container, string xmlFunctionTemplate) {
      // Begin update....
      m_networkView.BeginUpdate();
      try {
        _pauseEvents = true;

        // Closing first also unhooks the previous project's DTM and topology events. If the user
        // declines the close, the new project is not loaded and the view keeps the open one.
        var closed = CloseProject();
        // When the close is refused, nothing below runs. Only the finally block executes: it
        // clears _pauseEvents and reselects the root of the tree that is still open.
        if (closed) {
          InitializeField();
          _functionMenuXml = xmlFunctionTemplate;
          // InitializeField has just reset _pauseEvents to false, so it is set again here. This
          // keeps AfterSelect from raising selection changes while AddNodeToTree selects each node
          // as it is added.
          _pauseEvents = true;

          // Rebuilding the image list drops the device icons appended for the previous project, so
          // new icon indices start again after the designer images.
          RecreateImageList();

          _environment = environment;
          _envGui = environment.EnvironmentGui;
          _frameProject = frameProject;
          _container = container;
          _topology = _frameProject.Topology;

          var dtmList = _frameProject.DTMs;

          // The environment node is added before the topology roots. AddNodeWithSorting only
          // inserts in front of DTM nodes, so the environment node stays the root's first child,
          // which the path-based AddDTM relies on.
          AddEnvironmentNode(dtmList);

          var nodes = _topology.RootNodes;
          // AddAllChildren skips non-DTM topology roots such as comm-channel nodes. Their children
          // were already placed under the environment node by AddEnvironmentNode.
          AddAllChildren(dtmList, nodes, _rootNode);

          RegisterForDeviceStatusEvents(dtmList);
          RegisterForTopologyEvents();
        }
      }
      finally {
        _pauseEvents = false;

        // End Update....
        m_networkView.EndUpdate();
        // Runs after _pauseEvents is cleared, so selecting the root raises the selection-change
        // notification and assigns the root menu.
        m_networkView.SelectedNode = _rootNode;
      }
    }

    public void PasteDeviceFromClipboard() {
      try {
        var data = this.GetDtmNodeFromClipboard();
        if (data == null) return;

        var parentNode = m_networkView.SelectedNode;
        using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          string commChannelId;

          // The type info tells the channel dialog which protocols the pasted DTM requires.
          var info = _frameProject.DTMs.GetTypeInfoProvider(data);

          var result = GetChannelIdForTreeNode(dtmCatalog, parentNode, info.RequiredProtocols, out commChannelId);

          if (result == 1) {
            string newdtmUIIdForEditTag;
            var isSuccess
              = AddDTMToProjectAndTopology(true, data, commChannelId, parentNode,
                                           out newdtmUIIdForEditTag);
            if (isSuccess) {
              var selectedNode = m_networkView.SelectedNode as NetworkViewTreeNode;
              // The tag editor opens only if the pasted DTM is now the selected node.
              // AddNodeToTree selects every node it adds, so this holds only when the topology
              // event has already put the node into the tree.
              if ((selectedNode != null) && (selectedNode.DtmId == newdtmUIIdForEditTag)) {
                m_nodeMenuEditTag.PerformClick();
              }
            }
          }
        }
      }
      catch (Exception e) {
        // Every failure, including a failed catalog access, reaches the caller as an
        // ApplicationException, with the original exception as its inner exception.
        throw new ApplicationException(LoadString("NetworkViewControl_ErrorPasting"), e);
      }
    }

    /// <summary>
    /// Saves the project.
    /// </summary>
    /// <param name="saveAll"> If true -> full save of all DTMs, false -> only changed DTMs will be saved. </param>
    public void SaveProject(bool saveAll) {
      // After the project is saved, the "*" suffix is cleared from every node, and nodes whose
      // labels change are re-sorted.
      _frameProject.SaveProject(saveAll);
      ClearAllChangedNodes(m_networkView.Nodes);
    }

    public string GetMenuCaption(string applicationId) {
      // _menuCtrl belongs to the most recently built DTM context menu (GetMenuFromDevice).
      // InitializeField sets it to null.
      return _menuCtrl.GetMenuCaption(applicationId);
    }

    /// <summary>
    /// Returns false while label editing is enabled, so Ctrl+V does not paste a DTM at that time.
    /// When the root or environment node is selected, destNodeId stays null and the topology checks
    /// the DTM as a top-level node.
    /// </summary>
    public virtual bool ValidateClipboardDataForPaste() {
      var result = false;
      if (!m_networkView.LabelEdit) {
        var data = GetDtmNodeFromClipboard();
        if (data != null) {
          var info = _frameProject.DTMs.GetTypeInfoProvider(data);
          string destNodeId = null;
          var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;
          if (networkNode != null) {
            destNodeId = networkNode.DtmId;
          }
          result = _frameProject.Topology.ValidateFitDTM(info, destNodeId);
        }
      }

      return result;
    }

    public virtual bool ValidateNetworkNodeForCopy() {
      var result = false;
      var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;
      if (networkNode != null) {
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Only leaf DTM nodes can be cut; any node that has children is refused.
    /// </summary>
    public virtual bool ValidateNetworkNodeForCut() {
      var result = false;
      var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;
      if (networkNode != null) {
        var childCount = m_networkView.SelectedNode.Nodes.Count;
        if (childCount == 0) {
          result = true;
        }
      }

      return result;
    }

    #endregion


    // Properties
    #region Properties

    public bool AllowLeftClickEdit {
      get { return _allowLeftClickEdit; }
      set { _allowLeftClickEdit = value; }
    }

    public bool UseDeviceIcons {
      get { return _useDeviceIcons; }
      set { _useDeviceIcons = value; }
    }

    /// <summary>
    /// Virtual so a subclass can supply its own root menu. AssignNodeContextMenu reads this
    /// property, not the field.
    /// </summary>
    protected virtual ContextMenu RootContextMenu {
      get { return m_rootNodeContextMenu; }
    }

    #endregion


    // Miscellaneous Functions
    #region Miscellaneous Functions

    public static ResultMessageEnum DisplayMessage(IEnvironmentGui envGui, MessageButtonsEnum buttons,
                                                   MessageTypeEnum icon, string strId) {
      // Looks up the resource text first, so strId is a resource key, not the message itself.
      var message = LoadString(strId);

      return DisplayRawMessage(envGui, buttons, icon, message);
    }

    /// <summary>
    /// Displays a raw message dialog.
    /// </summary>
    /// <param name="envGui"> The environment GUI. </param>
    /// <param name="buttons"> Defines which buttons the message dialog contains. </param>
    /// <param name="icon"> The message icon type. </param>
    /// <param name="message"> The message. </param>
    /// <returns> The result of the message dialog. </returns>
    public static ResultMessageEnum DisplayRawMessage(IEnvironmentGui envGui, MessageButtonsEnum buttons,
                                                      MessageTypeEnum icon,
                                                      string message) {
      // The caption comes from the icon type; an icon not listed below uses the enum name as the
      // caption. The dialog is called with DefaultMessageButtonsEnum.Button4 as the default button
      // whatever buttons are shown.
      ResultMessageEnum result;

      string caption;
      switch (icon) {
        case MessageTypeEnum.Exclamation:
          caption = LoadString("NetworkViewControl_ExclamationIcon");
          break;

          case MessageTypeEnum.Question:
          caption = LoadString("NetworkViewControl_QuestionIcon");
          break;

          case MessageTypeEnum.Information:
          caption = LoadString("NetworkViewControl_InformationIcon");
          break;

          case MessageTypeEnum.Error:
          caption = LoadString("NetworkViewControl_ErrorIcon");
          break;

        default:
          caption = icon.ToString();
          break;
      }

      result = envGui.ShowDialog(string.Empty, message, caption,
                                 buttons, icon, DefaultMessageButtonsEnum.Button4, null, null);

      return result;
    }

    public static string LoadString(string resId) {
      return UtilityManager.LoadString(resId);
    }

    #endregion


    // Protected Methods
    #region Protected Methods

    protected void EnableAllMenuItems(bool enable, Menu menu) {
      // Affects only top-level items. Items inside submenus such as Scan keep their own state,
      // though they cannot be reached while their parent item is disabled.
      foreach (MenuItem item in menu.MenuItems) {
        item.Enabled = enable;
      }
    }

    /// <summary>
    /// Null when the parent is the root or environment node. Otherwise the topology node is asked
    /// for the channel through which it hangs below that parent.
    /// </summary>
    protected string GetCommChannelIdFromParent(NetworkViewTreeNode node, TreeNode parentNode) {
      string result = null;
      var parentNetworkNode = parentNode as NetworkViewTreeNode;
      if (parentNetworkNode != null) {
        var parentId = parentNetworkNode.DtmId;
        if (parentId != null) {
          var topologyNode = (IDTMTopologyNode)node.TopologyNode;
          result = topologyNode.GetCommChannelID(parentId);
        }
      }

      return result;
    }

    /// <summary>
    /// A failed lookup becomes an empty string rather than null, so FormatNodeLabel still writes
    /// the prefix, for example "[] - Valve - T1".
    /// </summary>
    protected string GetCommChannelLabelFromParent(NetworkViewTreeNode node, TreeNode parentNode) {
      string result = null;
      var parentNetworkNode = parentNode as NetworkViewTreeNode;
      if (parentNetworkNode != null) {
        var parentId = parentNetworkNode.DtmId;
        if (parentId != null) {
          var topologyNode = (IDTMTopologyNode)node.TopologyNode;
          try {
            result = topologyNode.GetCommChannelLabel(parentId);
          }
          catch (Exception) {
            result = string.Empty;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Takes the node out and inserts it again at its sorted position. Removing a node can change
    /// the selection, which is why UpdateNodeForChangedParameter and labelEditCompleteTimer_Tick
    /// reselect it afterwards.
    /// </summary>
    protected void ReorderNode(NetworkViewTreeNode nodeToReorder) {
      m_networkView.BeginUpdate();
      try {
        var parent = nodeToReorder.Parent;
        parent.Nodes.Remove(nodeToReorder);
        AddNodeWithSorting(parent, nodeToReorder);
      }
      finally {
        m_networkView.EndUpdate();
      }
    }

    /// <summary>
    /// Pauses events so that selection changes caused by re-inserting nodes are not reported as
    /// user selections.
    /// </summary>
    protected void ResortTree() {
      m_networkView.BeginUpdate();
      try {
        _pauseEvents = true;
        ReorderNodeChildren(_rootNode);
      }
      finally {
        m_networkView.EndUpdate();
        _pauseEvents = false;
      }
    }

    /// <summary>
    /// The operation text goes to StartWaitOperation. The base implementation only shows a wait
    /// cursor, so the text matters only to overrides. The cursor is restored even if going online
    /// or offline throws.
    /// </summary>
    protected void SetDeviceOnOffline(bool online) {
      var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;
      if (networkNode != null) {
        string operation;
        if (online) {
          operation = UtilityManager.LoadString("NetworkViewControl_SetOnline");
        }
        else {
          operation = UtilityManager.LoadString("NetworkViewControl_SetOffline");
        }

        StartWaitOperation(operation);
        try {
          using (var dtmProxy = networkNode.DtmProxy) {
            if (online) {
              dtmProxy.GoOnline(ConnectMode.Normal);
            }
            else {
              dtmProxy.GoOffline(false);
            }
          }
        }
        finally {
          StopWaitOperation();
        }
      }
    }

    /// <summary>
    /// Device and module DTMs cannot take children, so Add DTM is disabled for them. Every other
    /// category enables it.
    /// </summary>
    protected void SetMenuItemStatus(IDTMProxy dtmProxy) {
      var type = dtmProxy.DTMDeviceTypeInfo.DTMType;
      if (type == DtmCategory.Device || type == DtmCategory.Module) {
        m_nodeMenuAddDtm.Enabled = false;
        return;
      }

      m_nodeMenuAddDtm.Enabled = true;
    }

    /// <summary>
    /// Walks the topology depth first and mirrors it under treeNode. Non-DTM topology nodes, and
    /// DTM ids missing from the DTM list, are skipped together with all of their descendants.
    /// </summary>
    private void AddAllChildren(IDTMList dtmList, ITopologyNodeCollection children,
                                TreeNode treeNode) {
      foreach (ITopologyNode node in children) {
        if (node is IDTMTopologyNode) {
          var nodeId = node.NodeID;
          var dtmItem = dtmList[nodeId];
          if (dtmItem != null) {
            var newParent = AddNodeToTree(dtmItem, node, treeNode);
            var newChildren = node.ChildNodes;

            AddAllChildren(dtmList, newChildren, newParent);
          }
        }
      }
    }


    /// <summary>
    /// Every root comm-channel node places its children directly under the environment node; the
    /// channel nodes themselves get no tree node.
    /// </summary>
    private void AddAllEnvironmentNodes(IDTMList dtmList) {
      var nodes = this._topology.RootNodes;

      foreach (ITopologyNode node in nodes) {
        if (node is ICommChannelNode) {
          var newChildren = node.ChildNodes;
          this.AddAllChildren(dtmList, newChildren, this._environmentNode);
        }
      }
    }


    private bool AddDTMToProjectAndTopology(bool validateAdd, DTMCatalogData.DeviceTypeInfoEntry info, string channelId,
                                            TreeNode parentNode) {
      var dtmDeviceTypeInfo = TypeInfoProvider.Create(info);

      return AddDTMToProjectAndTopology(validateAdd, dtmDeviceTypeInfo, channelId, parentNode);
    }

    /// <summary>
    /// Adds the DTM to the project, then to the topology under the parent and channel. Returns true
    /// only when the topology accepted the node. If the DTM stays NotCreated, nothing is added to
    /// the topology and false is returned.
    /// </summary>
    private bool AddDTMToProjectAndTopology(bool validateAdd, TypeInfoProvider info, string channelId,
                                            TreeNode parentNode) {
      var result = false;

      IDTMProxy parentDtaProxy = null;

      StartWaitOperation(LoadString("NetworkViewControl_AddingNode"));
      try {
        var networkNode = parentNode as NetworkViewTreeNode;
        if (networkNode != null) {
          parentDtaProxy = networkNode.DtmProxy;
        }

        var dtmItem = _frameProject.DTMs.AddDtm(info);
        var fdt2Item = dtmItem as IFdt2DTMListItem;
        if (fdt2Item != null) {
          // An FDT2 item is waited on until it is running, so the DTMState check below sees its
          // real state.
          fdt2Item.WaitForRunningState();
        }

        if (dtmItem != null && dtmItem.DTMState != DTMStateEnum.NotCreated) {
          var topologyNodes = _topology.AllNodes;
          // An id already in the topology returns false without adding a node; this path does not
          // remove the DTM item from the list.
          var exists = topologyNodes.Contains(dtmItem.DTMID);
          if (!exists) {
            try {
              var parentId = networkNode == null ? null : networkNode.DtmId;
              var dtmNode = _topology.AddDTM(dtmItem.DTMID, parentId, channelId, validateAdd);
              if (dtmNode != null) {
                // Only an FDT2 or later parent gets SetChildBusAddresses, called with the new
                // DTM's id.
                if (parentDtaProxy != null && parentDtaProxy.FdtVersion >= FDTVersion.FdtVersion2) {
                  // This function is for the FDT2 downloads with groups.
                  parentDtaProxy.SetChildBusAddresses(new[] { dtmItem.DTMID });
                }

                // Marks the new node as changed, so its label gets the "*" suffix until the
                // project is saved.
                DTMParameterHasChanged(null, dtmItem.DTMID);
                result = true;
              }
            }
            finally {
              // If the topology refused the node or threw, the DTM is removed from the project
              // again. This keeps the DTM list and the topology in step; an exception still
              // propagates after the removal.
              if (!result) {
                _frameProject.DTMs.RemoveDTM(dtmItem.DTMID, true);
              }
            }
          }
        }
      }
      finally {
        if (parentDtaProxy != null) {
          parentDtaProxy.Dispose();
        }
        StopWaitOperation();
      }

      return result;
    }

    /// <summary>
    /// Cuts the tag to 256 characters, then compares it case-insensitively with the tags of every
    /// other DTM in the project. On a clash, numbered names are tried starting with 2: with
    /// originTag "Valve" and "Valve" taken, it tries "Valve2", then "Valve3", and so on.
    /// </summary>
    private string CreateUniqueTag(IDTMListItem dtmItem, string originTag) {
      var tag = string.IsNullOrEmpty(originTag) ? dtmItem.TAG : originTag;
      var tagMaxLength = 256;

      if (tag.Length > tagMaxLength) {
        tag = tag.Substring(0, tagMaxLength);
      }

      var checkingCount = 0;

      var list = (from item in _frameProject.DTMs where item != dtmItem select item.TAG.ToUpper()).ToList();

      while (list.Contains(tag.ToUpper())) {
        checkingCount++;
        tag = GenerateNameWithNumber(originTag, checkingCount + 1, tagMaxLength);
      }

      return tag;
    }


    /// <summary>
    /// First counts the digits of number: 12 needs 2, since 12 &gt;= 10 but 12 &lt; 100. The base
    /// is then cut so the result fits maxLength. Example: base "ABCDE", number 12, maxLength 6
    /// gives length min(7, 6) = 6 and "ABCD" + "12" = "ABCD12".
    /// </summary>
    private string GenerateNameWithNumber(string baseName, int number, int maxLength) {
      var checkTagLength = 1;

      while (number >= (int)Math.Pow(10, checkTagLength)) {
        checkTagLength++;
      }

      var newTagLength = Math.Min(baseName.Length + checkTagLength, maxLength);

      var tag = baseName.Substring(0, newTagLength - checkTagLength) + number.ToString("D");

      return tag;
    }

    /// <summary>
    /// Imports an exported DtmNode, which is used for paste and for Ctrl-drag copies. newNodeId is
    /// the new DTM's id on success and null otherwise, and the same rollback removes the DTM if the
    /// topology does not accept it.
    /// </summary>
    private bool AddDTMToProjectAndTopology(bool validateAdd, DtmNode info,
      string channelId, TreeNode parentNode, out string newNodeId) {

      var result = false;
      newNodeId = null;

      IDTMProxy parentDtaProxy = null;

      StartWaitOperation(LoadString("NetworkViewControl_AddingNode"));
      try {
        if (parentNode != null) {
          var networkNode = parentNode as NetworkViewTreeNode;
          if (networkNode != null) {
            parentDtaProxy = networkNode.DtmProxy;
          }
        }

        var dtmItem = _frameProject.DTMs.ImportDTM(info);

        if (dtmItem != null) {
          var topologyNodes = _topology.AllNodes;
          var exists = topologyNodes.Contains(dtmItem.DTMID);

          if (!exists) {
            try {
              string parentId = null;
              var networkNode = parentNode as NetworkViewTreeNode;
              if (networkNode != null) {
                parentId = networkNode.DtmId;
              }

              var dtmNode = _topology.AddDTM(dtmItem.DTMID, parentId, channelId, validateAdd);
              if (dtmNode != null) {
                DTMParameterHasChanged(null, dtmItem.DTMID);
                result = true;
                newNodeId = dtmItem.DTMID;
              }
            }
            finally {
              if (!result) {
                _frameProject.DTMs.RemoveDTM(dtmItem.DTMID, true);
              }
            }
          }
        }
      }
      finally {
        if (parentDtaProxy != null) {
          parentDtaProxy.Dispose();
        }

        StopWaitOperation();
      }

      return result;
    }


    /// <summary>
    /// The environment node is created only when the environment reports comm channels (non-null).
    /// It uses image index 1 for both normal and selected state and is scrolled into view once its
    /// children are added.
    /// </summary>
    private void AddEnvironmentNode(IDTMList dtmList) {
      var environmentCommChannels = this._environment.EnvironmentCommChannels;
      if (environmentCommChannels != null) {
        var environmentNodeName = LoadString("NetworkViewControl_EnvironmentNodeLabel");

        _environmentNode = new TreeNode(environmentNodeName, 1, 1);
        _rootNode.Nodes.Add(_environmentNode);

        AddAllEnvironmentNodes(dtmList);

        _environmentNode.EnsureVisible();
      }
    }


    /// <summary>
    /// A top-level node is added under the root only if its DTM is in the project list. Otherwise
    /// the whole tree is searched, and the node is added under every tree node whose DtmId equals
    /// parentNodeId.
    /// </summary>
    private void AddNodeAfterTopologyEvent(string nodeId, string parentNodeId, bool isMove = false) {
      // Special case root nodes
      if (parentNodeId == null) {
        var dtmList = _frameProject.DTMs;
        var dtmItem = dtmList[nodeId];

        if (dtmItem != null) {
          FindNodeInDtmListAndAdd(nodeId, _rootNode, isMove);
        }
        //Remaining nodes are found by a recursive search
      }
      else {
        RecurseTreeAndAddNodes(nodeId, parentNodeId, m_networkView.Nodes, isMove);
      }
    }


    /// <summary>
    /// Sets the icon, the default font and the label, inserts the node in sorted position, and
    /// selects it. The selection raises AfterSelect, which only reports it when events are not
    /// paused.
    /// </summary>
    private NetworkViewTreeNode AddNodeToTree(IDTMListItem dtmItem, ITopologyNode topologyNode, TreeNode parentNode) {
      var networkNode = new NetworkViewTreeNode(dtmItem, topologyNode);
      SetNodeIcon(networkNode);
      networkNode.NodeFont = null;
      FormatNodeLabel(networkNode, parentNode);

      AddNodeWithSorting(parentNode, networkNode);
      networkNode.EnsureVisible();
      m_networkView.SelectedNode = networkNode;

      return networkNode;
    }


    /// <summary>
    /// Inserts before the first DTM sibling that sorts after the new node; non-DTM siblings such as
    /// the environment node are skipped. Example: siblings "A", "C" and new "B": A &lt;= B
    /// continues, C &lt;= B is false, so B takes C's index. Equal labels keep going, so the new
    /// node lands after them.
    /// </summary>
    private void AddNodeWithSorting(TreeNode parentNode, NetworkViewTreeNode nodeToAdd) {
      var childNodes = parentNode.Nodes;
      var found = false;
      foreach (TreeNode node in childNodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var result = CompareNodes(networkNode, nodeToAdd);
          if (!result) {
            childNodes.Insert(node.Index, nodeToAdd);
            nodeToAdd.Expand();
            found = true;
            break;
          }
        }
      }

      if (!found) {
        childNodes.Add(nodeToAdd);
        nodeToAdd.Expand();
      }
    }

    /// <summary>
    ///   Assigns the node context menu.
    /// </summary>
    /// <param name="clickedNode"> The clicked node. </param>
    private void AssignNodeContextMenu(TreeNode clickedNode) {
      // The previous dynamic menu is disposed before the new one is assigned.
      DisposeDynamicCreatedContextMenu();

      if (clickedNode == _rootNode) {
        m_networkView.ContextMenu = RootContextMenu;
      }
      else if (clickedNode == _environmentNode) {
        m_networkView.ContextMenu = m_environmentNodeContextMenu;
      }
      else {
        SetNormalMenu(clickedNode);
      }
    }

    /// <summary>
    /// Only menus built by SetNormalMenu are disposed. The four designer menus are reused for every
    /// node and must stay alive.
    /// </summary>
    private void DisposeDynamicCreatedContextMenu() {
      var contextMenu = m_networkView.ContextMenu;
      if (contextMenu == m_rootNodeContextMenu || contextMenu == m_dtmNodeContextMenu ||
          contextMenu == m_reducedNodeMenu || contextMenu == m_environmentNodeContextMenu) {
        return;
      }

      m_networkView.ContextMenu = null;
      contextMenu.Dispose();
    }

    /// <summary>
    /// A DTM that is online, downloading or running an action is reported as busy and the message
    /// is shown. Any other state lets the caller go ahead.
    /// </summary>
    private bool CheckForBusyAndDisplayMessage(NetworkViewTreeNode networkNode) {
      switch (networkNode.DtmItem.DTMState) {
        case DTMStateEnum.Online:
        case DTMStateEnum.Downloading:
        case DTMStateEnum.ActionEventActive:
          DisplayMessage(this._envGui, MessageButtonsEnum.OK,
            MessageTypeEnum.Information, "NetworkViewControl_NoOpAsOnline");
          return true;
      }

      return false;
    }


    /// <summary>
    /// If the destination path contains the source path, the drop is refused. This catches a drop
    /// onto the node itself or onto one of its descendants. Otherwise the topology decides whether
    /// the DTM fits under the destination, using a null id for the root.
    /// </summary>
    private bool CheckForValidDrop(NetworkViewTreeNode source, TreeNode destination) {
      var sourceNodePath = source.FullPath;
      var destNodePath = destination.FullPath;

      // check for cyclic connection. i.e cab not paste in it child
      var cyclicCon = destNodePath.IndexOf(sourceNodePath);
      if (cyclicCon == -1) {
        var sourceNodeId = source.DtmId;
        string destNodeId = null;
        var destNetworkNode = destination as NetworkViewTreeNode;
        if (destNetworkNode != null) {
          destNodeId = destNetworkNode.DtmId;
        }
        IDTMListItem item = _frameProject.DTMs[sourceNodeId];
        return _topology.ValidateFitDTM(item.DTMTypeInfo, destNodeId);
      }

      return false;
    }

    /// <summary>
    /// Checks for valid drop from catalogue.
    /// </summary>
    /// <param name="dtmDeviceTypeInfo"> The device type info. </param>
    /// <param name="destNode"> The dest node. </param>
    /// <returns> true, if valid drop from catalogue. </returns>
    private bool CheckForValidDropFromCatalogue(TypeInfoProvider dtmDeviceTypeInfo, TreeNode destNode) {
      string destNodeId = null;
      var destNetworkNode = destNode as NetworkViewTreeNode;
      if (destNetworkNode != null) {
        destNodeId = destNetworkNode.DtmId;
      }

      return _topology.ValidateFitDTM(dtmDeviceTypeInfo, destNodeId);
    }


    /// <summary>
    /// Returns true only for a node with no topology parents or children that is also not a root
    /// node. Root membership is tested by the indexer throwing for an unknown id, so a lookup that
    /// succeeds means "keep".
    /// </summary>
    private bool CheckRemoveFromDTMList(NetworkViewTreeNode node) {
      var topologyNode = node.TopologyNode;
      var parent = topologyNode.ParentNodes;
      var children = topologyNode.ChildNodes;

      if ((parent.Count() == 0) && (children.Count() == 0)) {
        var envChildren = _topology.RootNodes;
        var nodeId = topologyNode.NodeID;

        try {
          var item = envChildren[nodeId];
        }
        catch (Exception) {
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// Clears the changed flag on every DTM node at any depth, reformatting and re-sorting labels
    /// whose text changes.
    /// </summary>
    private void ClearAllChangedNodes(TreeNodeCollection nodes) {
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          UpdateNodeForChangedParameter(false, networkNode);
        }
        var newNodes = node.Nodes;
        ClearAllChangedNodes(newNodes);
      }
    }


    /// <summary>
    /// Shows the menu inside the node, offset by two thirds of the node height on both axes. With a
    /// height of 16 the integer division gives 16 / 3 * 2 = 10 pixels.
    /// </summary>
    private void DisplayContextMenu(TreeNode node) {
      var result = DisplayErrorOnReducedMenu(node);

      // If the return value is false, it means there was no error message when the mouse was right-clicked.
      if (!result) {
        int offset;
        var bounds = node.Bounds;

        offset = bounds.Height / 3 * 2;
        m_networkView.ContextMenu.
          Show(this, new Point(node.Bounds.Left + offset, node.Bounds.Top + offset));
      }
    }

    /// <summary>
    /// Acts only while the reduced menu is assigned and the error display is on. It names the DTM
    /// by its ProgId for FDT 1.2x types, or its name for FDT2 types, and by an empty string for any
    /// other type info. It then shows the reduced menu at the mouse position. Returns true when it
    /// has shown the menu, so DisplayContextMenu does not show a second one.
    /// </summary>
    private bool DisplayErrorOnReducedMenu(TreeNode node) {
      var result = false;
      if (this.m_networkView.ContextMenu == this.m_reducedNodeMenu && this._displayReducedMenuError) {
        var networkNode = (NetworkViewTreeNode)node;

        var mouse = MousePosition;
        mouse = this.PointToClient(mouse);

        string dtmId = string.Empty;

        var typeInfo = networkNode.DtmItem.DTMTypeInfo;
        if (typeInfo is Fdt12xTypeInfoProvider) {
          dtmId = ((Fdt12xTypeInfoProvider)typeInfo).DtmProgId;
        }
        else if (typeInfo is Fdt2TypeInfoProvider) {
          dtmId = ((Fdt2TypeInfoProvider)typeInfo).Name;
        }
        var dtmNotAvailable = UtilityManager.LoadString("NetworkViewControl_DTMNotAvailable");
        var message = string.Format(dtmNotAvailable, dtmId);
        DisplayRawMessage(_envGui, MessageButtonsEnum.OK, MessageTypeEnum.Exclamation, message);

        m_networkView.SelectedNode = node;

        m_reducedNodeMenu.Show(this, mouse);

        result = true;
      }

      return result;
    }

    /// <summary>
    /// Moves or copies a dragged DTM onto destNode after a channel has been chosen. Nothing happens
    /// unless channel selection returns 1.
    /// </summary>
    private void DropNetworkViewTreeNode(IDTMCatalog dtmCatalogue, int keyState,
                                         NetworkViewTreeNode sourceNode,
                                         TreeNode destNode) {
      var sourceNodeId = sourceNode.DtmId;
      string destNodeId = null;
      var destNetworkNode = destNode as NetworkViewTreeNode;
      if (destNetworkNode != null) {
        destNodeId = destNetworkNode.DtmId;
      }

      string commChannelId;
      var result = GetChannelIdForTreeNode(dtmCatalogue, destNode, sourceNode.DtmItem.DTMTypeInfo.RequiredProtocols,
                                           out commChannelId);

      if (result == 1) {
        StartWaitOperation(LoadString("NetworkViewControl_MovingNode"));
        try {
          const uint keyStateControl = 8; // MK_CONTROL, it's not defined in Windows.Forms
          // Without Ctrl the DTM is moved in the topology. TopologyMoveDTMWrapper mutes NodeAdded
          // and NodeRemoved, and OnTopologyNodeMoved then updates the tree.
          if ((keyState & keyStateControl) == 0) {
            // It is a cut and paste operation
            string sourceNodeParentId = null;
            var sourceNodeParent = sourceNode.Parent as NetworkViewTreeNode;
            if (sourceNodeParent != null) {
              sourceNodeParentId = sourceNodeParent.DtmId;
            }
            this.TopologyMoveDTMWrapper(sourceNodeId, sourceNodeParentId, destNodeId, commChannelId, true);
          }
          else {
            // It is a copy and paste operation
            var info = this._frameProject.DTMs.ExportDTM(sourceNodeId);

            string newdtmUIIdForEditTag;
            // A Ctrl-drag exports the source and imports it as a new DTM with validation off
            // (false), giving a copy with a new id.
            AddDTMToProjectAndTopology(false, info, commChannelId, destNode, out newdtmUIIdForEditTag);
          }
        }
        finally {
          StopWaitOperation();
        }
      }
    }


    /// <summary>
    /// Finds a network node based on path components, which describe its position in the tree.
    /// </summary>
    /// <param name="pathComponents">Path components specifying a position in the tree.</param>
    /// <returns>The node in the specified position, or null when the path does not match the tree.</returns>
    private TreeNode FindNodeByIndex(IEnumerable<string> pathComponents) {
      // Follows one child index per path component from the tree's top-level nodes. An index out
      // of range gives null, and a component that is not an integer makes int.Parse throw.
      // Example: "0\2" gives the root's third child.
      TreeNode parent = null;
      var children = m_networkView.Nodes;

      foreach (var component in pathComponents) {
        var index = int.Parse(component);
        parent = (0 <= index && index < children.Count) ? children[index] : null;
        if (parent == null) break;

        children = parent.Nodes;
      }

      return parent;
    }

    /// <summary>
    /// Builds a tree node for an existing DTM under parentNode. For a move, the DTM's topology
    /// subtree is rebuilt under the new node, because the old tree nodes were removed beforehand.
    /// </summary>
    private void FindNodeInDtmListAndAdd(string nodeId, TreeNode parentNode, bool isMove) {
      var dtmList = _frameProject.DTMs;
      var dtmItem = dtmList[nodeId];

      var topologyNodes = _topology.AllNodes;
      var topologyNode = topologyNodes[nodeId];

      m_networkView.BeginUpdate();
      try {
        var newParent = AddNodeToTree(dtmItem, topologyNode, parentNode);

        if (isMove) {
          var newChildren = topologyNode.ChildNodes;
          AddAllChildren(dtmList, newChildren, newParent);
        }
      }
      finally {
        m_networkView.EndUpdate();
      }
    }

    /// <summary>
    /// Formats the path of a node, which describes its position in the tree.
    /// </summary>
    /// <param name="node">The node for which the path should be formated.</param>
    /// <returns>The formatted path.</returns>
    private string FormatNodePath(TreeNode node) {
      // Builds the index path from the node up to the top; PrependPathComponent adds each
      // ancestor's index in front.
      var index = node.Index;
      var result = index.ToString();

      var parent = node.Parent;
      if (parent != null) {
        PrependPathComponent(parent, ref result);
      }

      return result;
    }

    /// <summary>
    /// Returns 1 with a null channel when destNode is the root or environment node. For a DTM
    /// destination, GetCommChannelId decides: 1 when a channel was chosen, -1 when cancelled, 0
    /// when the DTM has no channels or the dialog closed another way.
    /// </summary>
    private int GetChannelIdForTreeNode(IDTMCatalog dtmCatalogue,
                                        TreeNode destNode,
                                        BusCategory[] requiredProtocols,
                                        out string channelId) {
      var result = 1;
      channelId = null;
      var destTreeNode = destNode as NetworkViewTreeNode;
      if (destTreeNode != null) {
        using (var destDtmProxy = destTreeNode.DtmProxy) {
          result = GetCommChannelId(dtmCatalogue, destDtmProxy, requiredProtocols, out channelId);
        }
      }

      return result;
    }


    /// <summary>
    /// channelId stays an empty string unless the user confirms a channel. A DTM with no channels
    /// returns 0 without showing the dialog.
    /// </summary>
    private int GetCommChannelId(IDTMCatalog dtmCatalogue, IDTMProxy dtmProxy,
                                 BusCategory[] requiredProtocols,
                                 out string channelId) {
      var result = 0;
      channelId = string.Empty;

      var channelCount = dtmProxy.CommChannels.Count();
      if (channelCount > 0) {
        var channelDialog = new DTMChannelSelectionDialog();
        var dialogResult = channelDialog.ShowDialog(this.Parent, dtmCatalogue, dtmProxy, requiredProtocols);
        if (dialogResult == DialogResult.OK) {
          channelId = channelDialog.SelectedChannelId;
          result = 1;
        }
        else if (dialogResult == DialogResult.Cancel) {
          result = -1;
        }
      }

      return result;
    }

    private TreeNode GetNodeFromPath(string nodePath) {
      var tempNodePath = nodePath;

      // Hier wird der Pfad auf "\n" umgestellt, weil die Konvertierung nur 
      // die Einstellung "\n" in der PathSeparator zulässt.
      var pathSeparator = m_networkView.PathSeparator;
      tempNodePath = tempNodePath.Replace(pathSeparator, "\n");

      var pathComponents = tempNodePath.Split('\n');

      return FindNodeByIndex(pathComponents);
    }

    /// <summary>
    /// Finds the Channels item in the merged copy by case-insensitive text comparison. The device
    /// items are inserted at that position, so they appear just before it; the result is -1 if no
    /// item matches.
    /// </summary>
    private int GetInsertionIndex(ContextMenu contextMenu) {
      var result = -1;
      var strToFind = m_nodeMenuChannels.Text;

      var items = contextMenu.MenuItems;
      foreach (MenuItem item in items) {
        if (string.Compare(item.Text, strToFind, true) == 0) {
          result = item.Index;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Builds a new controller each time, so GetMenuCaption and the click handler always use the
    /// most recent one. A template that fails to load is logged, and the menu is still built.
    /// </summary>
    private ContextMenu GetMenuFromDevice(IDTMProxy dtmProxy) {
      _menuCtrl = new DTMFunctionMenuCtrl();

      try {
        _menuCtrl.LoadMenuTemplate(_functionMenuXml);
      }
      catch (Exception e) {

        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }

      var result = _menuCtrl.BuildMenu(dtmProxy);

      //Register me for the event click
      _menuCtrl.DTMContextFunctionMenuClicked += OnDTMContextFunctionMenuClicked;

      return result;
    }

    private ContextMenu InsertDeviceMenuToStandardMenu(ContextMenu deviceMenu) {
      // A merged copy is used so the standard items of m_dtmNodeContextMenu are never moved out of
      // the designer menu.
      var result = new ContextMenu();
      result.MergeMenu(m_dtmNodeContextMenu);

      // Insert all Device context function menus...
      var menus = result.MenuItems;

      var index = GetInsertionIndex(result);
      // Count is read up front and item 0 is taken every time, because each MenuItem leaves
      // deviceMenu before it is added to the other menu (.NET would remove it on Add, Mono does
      // not). The caller disposes the emptied deviceMenu.
      var count = deviceMenu.MenuItems.Count;

      for (var i = 0; i < count; i++) {
        var item = deviceMenu.MenuItems[0];
        deviceMenu.MenuItems.RemoveAt(0);
        menus.Add(index, item);

        // Next Insertion point...
        index++;
      }

      return result;
    }

    /// <summary>
    /// Shows a message instead of copying when no DTM node is selected.
    /// </summary>
    private void OnKeyPressCtrlC() {
      var nodeIsValidForCopy = ValidateNetworkNodeForCopy();
      if (nodeIsValidForCopy) {
        CopyDeviceToClipboard();
      }
      else {
        DisplayMessage(_envGui, MessageButtonsEnum.OK, MessageTypeEnum.Information, "NetworkViewControl_CantCopy");
      }
    }

    /// <summary>
    /// Pastes only when the clipboard holds DtmNodeData and the topology accepts that type under
    /// the selected node.
    /// </summary>
    private void OnKeyPressCtrlV() {
      var isValid = ValidateClipboardDataForPaste();
      if (isValid) {
        PasteDeviceFromClipboard();
      }
      else {
        DisplayMessage(_envGui, MessageButtonsEnum.OK, MessageTypeEnum.Information, "NetworkViewControl_CantPaste");
      }
    }

    /// <summary>
    /// Ctrl+X is refused for nodes with children; see ValidateNetworkNodeForCut.
    /// </summary>
    private void OnKeyPressCtrlX() {
      var nodeIsValid = ValidateNetworkNodeForCut();
      if (nodeIsValid) {
        CutDeviceToClipboard();
      }
      else {
        DisplayMessage(_envGui, MessageButtonsEnum.OK, MessageTypeEnum.Information, "NetworkViewControl_CantCut");
      }
    }

    /// <summary>
    /// Delete goes through RemoveDTMNode, so the user is still asked to confirm.
    /// </summary>
    private void OnKeyPressDelete() {
      var networkNode = (m_networkView.SelectedNode as NetworkViewTreeNode);
      if (networkNode != null) {
        RemoveDTMNode(networkNode);
      }
    }

    /// <summary>
    /// Adds the node's index and a separator in front, then repeats for each ancestor. Example:
    /// path "1" whose parent is index 0 under the root becomes "0\0\1".
    /// </summary>
    private void PrependPathComponent(TreeNode node, ref string nodePath) {
      var index = node.Index;

      nodePath = new StringBuilder(index.ToString()).Append(m_networkView.PathSeparator).Append(nodePath).ToString();

      var parent = node.Parent;
      if (parent != null) {
        PrependPathComponent(parent, ref nodePath);
      }
    }


    /// <summary>
    /// The search keeps going after a match, so a DTM that appears under several parents with the
    /// same id gets a child under each of them.
    /// </summary>
    private void RecurseTreeAndAddNodes(string nodeId, string parentNodeId, TreeNodeCollection nodes, bool isMove) {
      // Search for a node with a matching ID
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var treeNodeId = networkNode.DtmId;
          if (parentNodeId == treeNodeId) {
            // We have a match, find the child node
            FindNodeInDtmListAndAdd(nodeId, networkNode, isMove);
          }
        }

        // Check the child nodes
        var childNodes = node.Nodes;
        this.RecurseTreeAndAddNodes(nodeId, parentNodeId, childNodes, isMove);
      }
    }


    /// <summary>
    /// The new list is created with components, so it is disposed with the control. The default
    /// ResourceManager reads the image stream for the current UI culture.
    /// </summary>
    private void RecreateImageList() {
      m_networkViewImages.Dispose();
      m_networkViewImages = null;

      var resources = new ResourceManager(typeof(NetworkViewControl));

      m_networkViewImages = new ImageList(components) {
        ColorDepth = ColorDepth.Depth8Bit,
        ImageSize = new Size(16, 16),
        ImageStream
          = ((ImageListStreamer)(resources.GetObject("m_networkViewImages.ImageStream"))),
        TransparentColor = Color.Transparent
      };

      m_networkView.ImageList = m_networkViewImages;
    }


    /// <summary>
    /// Removes the child from every tree node whose id matches parentNodeId; the search does not
    /// stop after the first match.
    /// </summary>
    private void RecurseTreeAndRemoveNodes(string nodeId, string parentNodeId, TreeNodeCollection nodes) {
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var treeNodeId = networkNode.DtmId;
          if (parentNodeId == treeNodeId) {
            this.RemoveAllChildrenWithSameId(nodeId, networkNode);
          }
        }

        // Process child nodes
        var childNodes = node.Nodes;
        RecurseTreeAndRemoveNodes(nodeId, parentNodeId, childNodes);
      }
    }


    /// <summary>
    /// Re-sorts children depth first: each child's subtree is ordered before the child itself is
    /// re-inserted among its siblings.
    /// </summary>
    private void ReorderNodeChildren(TreeNode node) {
      var childNodes = node.Nodes;
      foreach (TreeNode childNode in childNodes) {
        ReorderNodeChildren(childNode);
        var networkNode = childNode as NetworkViewTreeNode;
        if (networkNode != null) {
          node.Nodes.Remove(networkNode);
          AddNodeWithSorting(node, networkNode);
        }
      }
    }


    /// <summary>
    /// DTMChanged and DTMParameterChanged share one handler, so either event marks the node with
    /// "*". UnregisterFromDeviceStatusEvents must remove the same six handlers.
    /// </summary>
    private void RegisterForDeviceStatusEvents(IDTMList dtmList) {
      var events = dtmList.Events;

      events.DTMChanged += DTMParameterHasChanged;
      events.DTMDownloadFinished += DTMDownloadHasFinished;
      events.DTMParameterChanged += DTMParameterHasChanged;
      events.DTMProgress += DTMProgressHasChanged;
      events.DTMStateChanged += DTMStateHasChanged;
      events.DTMUploadFinished += DTMUploadHasFinished;
    }


    /// <summary>
    /// UnregisterFromTopologyEvents must remove exactly these four handlers.
    /// </summary>
    private void RegisterForTopologyEvents() {
      var events = _topology.Events;

      events.NodeAdded += OnTopologyNodeAdded;
      events.NodeMoved += OnTopologyNodeMoved;
      events.NodeRemoved += OnTopologyNodeRemoved;
      events.Progress += OnTopologyProgress;
    }


    /// <summary>
    /// Loops over the original count. i advances only when a node is kept, because removing a node
    /// shifts the next one into index i. Example: [A, B, A] removing A: remove at 0 giving [B, A],
    /// skip B so i = 1, then remove at 1.
    /// </summary>
    private void RemoveAllChildrenWithSameId(string nodeId, TreeNode parent) {
      var nodes = parent.Nodes;
      var count = nodes.Count;
      var i = 0;
      for (var x = 0; x < count; x++) {
        var networkNode = nodes[i] as NetworkViewTreeNode;
        if (networkNode != null && networkNode.DtmId == nodeId) {
          var removeFromDtmList = CheckRemoveFromDTMList(networkNode);
          if (removeFromDtmList) {
            var dtmList = this._frameProject.DTMs;
            try {
              // A normal removal is tried first. If the DTM cannot start, the error is logged and
              // the removal is forced with true.
              dtmList.RemoveDTM(nodeId, false);
            }
            catch (DTMStartException ex) {
              UtilityManager.LogEntryPointError(ex, this.ParentForm);
              dtmList.RemoveDTM(nodeId, true);
            }
          }

          networkNode.Remove();
        }
        else {
          i++;
        }
      }
    }


    /// <summary>
    /// Validation runs under a wait cursor. A result above 0 asks the user to confirm, -2 reports
    /// an open DTM GUI, and any other result reports that the node cannot be removed.
    /// </summary>
    private void RemoveDTMNode(NetworkViewTreeNode networkNode) {
      StartWaitOperation(UtilityManager.LoadString("NetworkViewControl_RemovingNode"));
      int deleteResult;
      try {
        deleteResult = ValidateRemovalOfNodeAndAllChildren(networkNode);
      }
      finally {
        StopWaitOperation();
      }

      if (deleteResult > 0) {
        var result = DisplayMessage(_envGui, MessageButtonsEnum.YesNo,
                                    MessageTypeEnum.Question, "NetworkViewControl_ConfirmRemoval");

        if (result == ResultMessageEnum.Yes) {
          StartWaitOperation(UtilityManager.LoadString("NetworkViewControl_RemovingNode"));

          try {
            var parent = networkNode.Parent;
            RemoveDTMNodeAndAllChildren(networkNode);
            // The parent is read before the removal, because the removed node no longer has a
            // parent afterwards.
            m_networkView.SelectedNode = parent;
          }
          finally {
            StopWaitOperation();
          }
        }
      }
      else if (deleteResult == -2) {
        DisplayMessage(_envGui, MessageButtonsEnum.OK,
                       MessageTypeEnum.Error, "NetworkViewControl_CantRemoveGui");
      }
      else {
        DisplayMessage(_envGui, MessageButtonsEnum.OK,
                       MessageTypeEnum.Error, "NetworkViewControl_CantRemove");
      }
    }


    /// <summary>
    /// Removes the deepest DTMs first, then this one, each through the topology. It reads
    /// collection[0] on every pass, so each child is reached only if the previous removal has
    /// already taken the earlier child out of the collection.
    /// </summary>
    private void RemoveDTMNodeAndAllChildren(NetworkViewTreeNode networkNode) {
      var collection = networkNode.Nodes;
      var count = collection.Count;

      for (var i = 0; i < count; i++) {
        var subNode = (NetworkViewTreeNode)(collection[0]);
        this.RemoveDTMNodeAndAllChildren(subNode);
      }

      _topology.RemoveDTM(networkNode.DtmId, networkNode.ParentNodeId, true);
    }


    /// <summary>
    /// Top-level DTMs are removed directly from under the root, and only when the DTM is still in
    /// the project list. Other DTMs are searched for under every tree node carrying parentNodeId.
    /// </summary>
    private void RemoveNodeAfterTopologyEvent(string nodeId, string parentNodeId) {
      // Special case root nodes
      if (parentNodeId == null) {
        var dtmList = this._frameProject.DTMs;
        var dtmItem = dtmList[nodeId];

        if (dtmItem != null) {
          RemoveAllChildrenWithSameId(nodeId, _rootNode);
        }
        //Remaining nodes found through a recursive search
      }
      else {
        this.RecurseTreeAndRemoveNodes(nodeId, parentNodeId, m_networkView.Nodes);
      }
    }


    /// <summary>
    /// A busy node gets the gray colour and the online font. Assigning Text again makes the tree
    /// re-measure the label for the changed font.
    /// </summary>
    private void SetDeviceBusy(NetworkViewTreeNode node) {
      UpdateNodeForeColor(node, Color.Gray);
      node.NodeFont = _onlineFont;
      node.Text = node.Text;
    }

    private void SetDeviceOffline(NetworkViewTreeNode node) {
      node.NodeFont = null;
      UpdateNodeForeColor(node, Color.Black);
      node.Text = node.Text;
    }

    /// <summary>
    /// PerformLayout repaints the tree at once so the bold italic label is not clipped.
    /// </summary>
    private void SetDeviceOnline(NetworkViewTreeNode node) {
      node.NodeFont = _onlineFont;
      UpdateNodeForeColor(node, Color.Black);
      node.Text = node.Text;
      node.TreeView.PerformLayout();
    }

    private void UpdateNodeForeColor(NetworkViewTreeNode node, Color color) {
      if (node.ForeColor != color) {
        node.ForeColor = color;
      }
    }

    /// <summary>
    /// Each device icon is appended to the image list, so its index is the count before Add and the
    /// list grows by one per node. Without a device icon, the node gets a fixed designer image for
    /// its DTM category. Other categories keep the default image index.
    /// </summary>
    private void SetNodeIcon(NetworkViewTreeNode networkNode) {
      var dtmItem = networkNode.DtmItem;
      var imageIndex = -1;

      if (_useDeviceIcons) {
        var deviceIcon = dtmItem.DeviceIcon;
        if (deviceIcon != null) {
          imageIndex = m_networkViewImages.Images.Count;
          m_networkViewImages.Images.Add(new Icon(deviceIcon, m_networkViewImages.ImageSize));
        }
      }

      if (imageIndex > -1) {
        networkNode.ImageIndex = imageIndex;
        networkNode.SelectedImageIndex = imageIndex;
        return;
      }

      switch (dtmItem.DTMTypeInfo.DTMType) {
        case DtmCategory.Communication:
          networkNode.ImageIndex = 4;
          networkNode.SelectedImageIndex = 4;
          break;

        case DtmCategory.Gateway:
          networkNode.ImageIndex = 2;
          networkNode.SelectedImageIndex = 2;
          break;

        case DtmCategory.Module:
          networkNode.ImageIndex = 5;
          networkNode.SelectedImageIndex = 5;
          break;

        case DtmCategory.Device:
          networkNode.ImageIndex = 3;
          networkNode.SelectedImageIndex = 3;
          break;
      }
    }

    /// <summary>
    /// The normal menu is assigned first, so if the proxy or menu building throws, the inner catch
    /// switches to the reduced menu. The outer catch only logs, and the cursor is always restored.
    /// </summary>
    private void SetNormalMenu(TreeNode treeNode) {
      var networkNode = (NetworkViewTreeNode)treeNode;
      m_networkView.ContextMenu = m_dtmNodeContextMenu;

      var previousCursor = Cursor.Current;
      try {
        Cursor.Current = Cursors.WaitCursor;
        try {
          using (var dtmProxy = networkNode.DtmProxy) {
            // The standard items are set up before they are copied into the node menu: .NET's
            // MergeMenu links each copy to its item, Mono's copies are independent of it.
            CustomizeAdditionalDocumentationMenu(networkNode.DtmItem, m_dtmNodeContextMenu);
            CustomizeNodeMenu(dtmProxy, m_dtmNodeContextMenu);
            ContextMenu nodeMenu;
            using (var deviceMenu = GetMenuFromDevice(dtmProxy)) {
              // While an action runs, the DTM's items are disabled as well, like the standard ones.
              if (dtmProxy.DTMState == DTMStateEnum.ActionEventActive) {
                this.EnableAllMenuItems(false, deviceMenu);
              }
              nodeMenu = InsertDeviceMenuToStandardMenu(deviceMenu);
            }

            // The merged menu is a new object per selection, which
            // DisposeDynamicCreatedContextMenu disposes when the next menu is assigned.
            m_networkView.ContextMenu = nodeMenu;
          }
        }
        catch {
          CustomizeReducedMenu(networkNode.DtmItem, m_reducedNodeMenu);
          m_networkView.ContextMenu = m_reducedNodeMenu;
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
      finally {
        Cursor.Current = previousCursor;
      }
    }


    /// <summary>
    /// Compares two nodes (displayed in the tree)
    /// Usage:  System.Windows.Forms.TreeNodeCollection.Add(tn)
    ///                       System.Windows.Forms.TreeNodeCollection.Insert(tn)
    /// </summary>
    /// <seealso cref="NetworkViewControl.NetworkViewSortOrder"/>
    /// <seealso cref="System.Windows.Forms.TreeNodeCollection"/>
    /// <seealso cref="System.Windows.Forms.ListViewItem"/>
    /// <returns>true, if node1 sorts before or equal to node2.</returns>
    protected virtual bool CompareNodes(NetworkViewTreeNode node1,
                          NetworkViewTreeNode node2) {
      // The "*" suffix is removed before comparing, so unsaved changes do not affect sort order.
      // The comparison is natural: "Dev2" comes before "Dev10".
      var text1 = node1.Text;
      var text2 = node2.Text;

      if (node1.ParameterChanged) {
        text1 = text1.Remove(text1.Length - 1, 1);
      }

      if (node2.ParameterChanged) {
        text2 = text2.Remove(text2.Length - 1, 1);
      }

      var result = StrCmpLogicalW(text1, text2) <= 0;

      return result;
    }

    /// <summary>
    /// Rebuilds the Documentation submenu from the DTM type's help entries on every menu build, so
    /// items from a previous node are cleared first.
    /// </summary>
    protected virtual void CustomizeAdditionalDocumentationMenu(IDTMListItem listItem, ContextMenu nodeMenu) {
      var helpInfos = listItem.DTMTypeInfo.HelpInfos;

      var hasHelpInfo = helpInfos.Length != 0;

      this.m_nodeMenuDocuSeparator.Visible = hasHelpInfo;
      this.m_nodeMenuDocumentation.Visible = hasHelpInfo;
      // Enabled again after an action disabled all items (CustomizeNodeMenu, which runs after this).
      this.m_nodeMenuDocumentation.Enabled = hasHelpInfo;

      this.m_nodeMenuDocumentation.MenuItems.Clear();
      if (hasHelpInfo) {
        for (var i = 0; i < helpInfos.Length; i++) {
          var info = helpInfos[i];
          this.m_nodeMenuDocumentation.MenuItems.Add(info.Label, info.HandleEvent);
        }
      }
    }


    /// <summary>
    /// Sets up online/offline, channel, upload/download and scan items first. While an action runs,
    /// every top-level item is disabled except Cancel, and the returns skip the enabling below.
    /// </summary>
    protected virtual void CustomizeNodeMenu(IDTMProxy dtmProxy,
                                            ContextMenu nodeMenu) {
      // Set up database menu item status
      UpdateOnlineOfflineMenuItemsStatus(dtmProxy);

      // Set up comm channel menu items
      UpdateCommChannelMenuItemsStatus(dtmProxy);

      // Set up database upload/download menu items
      UpdateOnlineOperationMenuItemsStatus(dtmProxy);

      // Set up topology scan menu items
      UpdateScanMenuItemsStatus(dtmProxy);


      // Disable all item if action is exent.
      var actionIsRunning = dtmProxy.DTMState == DTMStateEnum.ActionEventActive;
      if (actionIsRunning) {
        this.EnableAllMenuItems(false, nodeMenu);
        this.m_nodemenuItem_UpDownCancel.Enabled = true;

        return;
      }

      // Set up add menu items
      m_nodeMenuAddDtm.Enabled = true;

      // remove DTM item is always enabled
      m_nodeMenuRemoveDtm.Enabled = true;

      // change DTM item is always enable
      m_nodeMenuChangeDtm.Enabled = true;

      // Set up Properties item
      m_nodeMenuEditTag.Enabled = true;

      // Set up Properties item
      m_nodeMenuProperties.Enabled = true;

      // Set up menu items enabled status depending on DTM type...
      SetMenuItemStatus(dtmProxy);
    }

    /// <summary>
    /// Subclasses can override this to fill the reduced menu. The base version only turns the error
    /// message back on.
    /// </summary>
    protected virtual void CustomizeReducedMenu(IDTMListItem dtmItem, ContextMenu reducedMenu) {
      if (!this._displayReducedMenuError) {
        this._displayReducedMenuError = true;
      }
    }



    /// <summary>
    /// Before running the DTM's default function, subscribers are told which function will run.
    /// That is the default function id, or else the first executable function, joined directly to
    /// the DTMID. Failures are logged and the cursor is restored.
    /// </summary>
    protected virtual void DisplayDeviceGui(TreeNode treeNode) {
      var networkNode = treeNode as NetworkViewTreeNode;
      if (networkNode != null) {
        var preCursor = this.ParentForm.Cursor;

        this.ParentForm.Cursor = Cursors.WaitCursor;
        try {
          using (var dtmProxy = networkNode.DtmProxy) {
            if (this.beforeExecuteDefaultFunctionHandler != null) {
              if (dtmProxy.DTMFunctions.DefaultFunctionId != null) {
                this.beforeExecuteDefaultFunctionHandler(dtmProxy.DTMID + dtmProxy.DTMFunctions.DefaultFunctionId.ToString());
              }
              else {
                var fd = dtmProxy.DTMFunctions.FunctionItems.FirstOrDefault() as Fdt.Dtm.Functions.ExecutableFunction;

                if (fd != null) {
                  this.beforeExecuteDefaultFunctionHandler(dtmProxy.DTMID + fd.FunctionId.ToString());
                }
              }
            }

            dtmProxy.ExecuteDefaultFunction();
          }
        }
        catch (Exception e) {
          UtilityManager.LogEntryPointError(e, this.ParentForm);
        }
        finally {
          this.ParentForm.Cursor = preCursor;
        }
      }
    }


    /// <summary>
    /// Builds "[channel] - type - tag", leaving out the channel part for top-level nodes and
    /// writing "TAG" when the tag is empty. Example: channel "Ch1", type "Valve", no tag gives
    /// "[Ch1] - Valve - TAG". It never adds "*"; callers call SetParameterChangedAfterFormat
    /// afterwards.
    /// </summary>
    protected virtual void FormatNodeLabel(NetworkViewTreeNode node, TreeNode parentNode) {
      var dtmItem = node.DtmItem;
      var typeName = dtmItem.DTMTypeInfo.Name;
      var tag = dtmItem.TAG;

      var strBuilder = new StringBuilder();

      var commChannelLabel = GetCommChannelLabelFromParent(node, parentNode);
      if (commChannelLabel != null) {
        strBuilder.Append("[").Append(commChannelLabel).Append("] - ");
      }
      strBuilder.Append(typeName);

      if (tag != null && tag != "") {
        strBuilder.Append(" - ").Append(tag);
      }
      else {
        strBuilder.Append(" - TAG");
      }

      node.Text = strBuilder.ToString();
    }


    /// <summary>
    /// Only one previous cursor is stored, so a nested call overwrites it with the wait cursor.
    /// </summary>
    protected virtual void StartWaitOperation(string operation) {
      this._cursorBeforeStartWaitOperation = this.ParentForm.Cursor;
      this.ParentForm.Cursor = Cursors.WaitCursor;
    }


    /// <summary>
    /// Application.DoEvents processes queued messages before the cursor is restored, so other
    /// handlers of this control can run here.
    /// </summary>
    protected virtual void StopWaitOperation() {
      Application.DoEvents();
      this.ParentForm.Cursor = this._cursorBeforeStartWaitOperation;
    }


    /// <summary>
    /// ActionEventActive shows the node busy (gray); Online and Downloading show it online; every
    /// other state shows it offline.
    /// </summary>
    protected virtual void UpdateNodeState(DTMStateEnum dtmState, NetworkViewTreeNode node) {
      switch (dtmState) {
        case DTMStateEnum.ActionEventActive:
          SetDeviceBusy(node);
          break;

        case DTMStateEnum.Online:
        case DTMStateEnum.Downloading:
          SetDeviceOnline(node);
          break;

        default:
          SetDeviceOffline(node);
          break;
      }
    }

    /// <summary>
    /// Returns false for the root and environment nodes; DragOver uses this to refuse drops onto
    /// devices and modules.
    /// </summary>
    private static bool CheckForDeviceOrModuleNode(TreeNode node) {
      var networkNode = node as NetworkViewTreeNode;
      if (networkNode != null) {
        var dtmItem = networkNode.DtmItem;
        var type = dtmItem.DTMTypeInfo.DTMType;

        return ((type == DtmCategory.Device) ||
                (type == DtmCategory.Module));
      }

      return false;
    }


    /// <summary>
    /// Searches depth first and returns the first node with the id, or null when none matches.
    /// </summary>
    private static NetworkViewTreeNode FindTreeNode(string dtmId, TreeNodeCollection nodes) {
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var id = networkNode.DtmId;
          if (id == dtmId) {
            return networkNode;
          }
        }
        var children = node.Nodes;

        var resultInChild = FindTreeNode(dtmId, children);
        if (resultInChild != null) {
          return resultInChild;
        }
      }

      return null;
    }

    private static void SetParameterChangedAfterFormat(NetworkViewTreeNode node) {
      if (node.ParameterChanged) {
        var text = new StringBuilder(node.Text).Append(ChangedParameterString).ToString();
        node.Text = text;
      }
    }

    #endregion


    // Private Methods
    #region Private Methods

    #region DriveNode

    // Methods
    #region Methods

    private void ExportDtmNodeToClipboard(string dtmId) {
      // The DTM's current state is exported and serialized at once, so later changes to the DTM do
      // not change what is pasted.
      var dtmNode = this._frameProject.DTMs.ExportDTM(dtmId);

      var exportData = new DtmNodeData {
        DtmNode = dtmNode,
      };

      // The object goes on the clipboard without the copy flag, so it is not kept after the
      // application exits. It is wrapped in a DataObject, as .NET does itself and Mono does not.
      System.Windows.Forms.Clipboard.SetDataObject(new DataObject(exportData));
    }

    /// <summary>
    /// Returns null when the clipboard is empty, holds another format, or holds data that is not
    /// DtmNodeData.
    /// </summary>
    private DtmNode GetDtmNodeFromClipboard() {
      var dataObject = System.Windows.Forms.Clipboard.GetDataObject();
      if (dataObject == null) {
        // There is no data on the clipboard
        return null;
      }

      var hasData = dataObject.GetDataPresent(typeof(DtmNodeData));
      if (!hasData) {
        // Cannot deal with the data on the clipboard
        return null;
      }

      var dtmNodeData = dataObject.GetData(typeof(DtmNodeData)) as DtmNodeData;
      if (dtmNodeData == null) {
        // Although the data says it is DtmNodeData, the cast failed
        return null;
      }

      return dtmNodeData.DtmNode;
    }

    #endregion

    #endregion
    /// <summary>
    /// Gets the DTM proxy of the specified node.
    /// </summary>
    /// <param name="networkNode">The network node.</param>
    /// <param name="dtmProxy">The opened DTM proxy.</param>
    private void GetDtmProxy(NetworkViewTreeNode networkNode, out IDTMProxy dtmProxy) {
      dtmProxy = networkNode.DtmProxy;
    }

    /// <summary>
    /// NodeAdded and NodeRemoved are muted for the duration of the move; the finally block always
    /// unmutes them. NodeMoved does not check the flag, so the tree follows the move through
    /// OnTopologyNodeMoved.
    /// </summary>
    private void TopologyMoveDTMWrapper(string dtmId, string fromParentId, string toParentId, string toChannelId, bool validate) {
      _blockTopologyEvents = true;
      try {
        _topology.MoveDTM(dtmId, fromParentId, toParentId, toChannelId, validate);
        DTMParameterHasChanged(null, dtmId);
      }
      finally {
        _blockTopologyEvents = false;
      }
    }

    /// <summary>
    /// First requests a normal dispose. If that throws, the user chooses between keeping the
    /// project open (the default button) and forcing the dispose. After a DTM forced termination,
    /// the dispose is forced straight away and any failure is ignored. forcedTerminationFlag is
    /// cleared when the next project is opened.
    /// </summary>
    private bool TryCloseProject() {
      var result = true;
      // Notify the frame project that we want to close it
      if (!forcedTerminationFlag) {
        try {
          _frameProject.DisposeRequest(false);
        }
        catch (Exception exp) {
          var msg =
              new StringBuilder(LoadString("NetworkViewControl_CantCloseProject")).Append(" ").
                                                                                   Append(exp.Message).
                                                                                   Append("\n\n").
                                                                                   Append(LoadString(
                                                                                     "NetworkViewControl_ForceProjectClose")).
                                                                                   ToString();
          // Button2, which is No, is the default, so pressing Enter keeps the project open.
          var answer = MessageBox.Show(msg, LoadString("ProductName"),
                                       MessageBoxButtons.YesNo,
                                       MessageBoxIcon.Warning,
                                       MessageBoxDefaultButton.Button2);
          if (answer == DialogResult.No) {
            result = false;
          }
          else {
            _frameProject.DisposeRequest(true);
          }
        }
      }
      else {
        try {
          _frameProject.DisposeRequest(true);
        }
        catch { } // Give up if it still fails
      }

      return result;
    }


    /// <summary>
    /// The null check allows this to run on a list whose events are already gone. Removing a
    /// handler that was never added has no effect.
    /// </summary>
    private void UnregisterFromDeviceStatusEvents(IDTMList dtmList) {
      var events = dtmList.Events;

      if (events != null) {
        events.DTMChanged -= DTMParameterHasChanged;
        events.DTMDownloadFinished -= DTMDownloadHasFinished;
        events.DTMParameterChanged -= DTMParameterHasChanged;
        events.DTMProgress -= DTMProgressHasChanged;
        events.DTMStateChanged -= DTMStateHasChanged;
        events.DTMUploadFinished -= DTMUploadHasFinished;
      }
    }


    private void UnregisterFromTopologyEvents() {
      var events = _topology.Events;

      if (events != null) {
        events.NodeAdded -= OnTopologyNodeAdded;
        events.NodeMoved -= OnTopologyNodeMoved;
        events.NodeRemoved -= OnTopologyNodeRemoved;
        events.Progress -= OnTopologyProgress;
      }
    }


    /// <summary>
    /// Compares the label text before and after, without the "*", and re-sorts only when that text
    /// changed. The node is reselected if it was selected, because re-inserting it can change the
    /// selection.
    /// </summary>
    private void UpdateNodeForChangedParameter(bool parameterChanged, NetworkViewTreeNode node) {
      // Remember if the node changes position, that it may need to be reselected
      var reselect = node.IsSelected;

      // Update the display with the parameter changed information
      var originalName = node.Text;
      if (node.ParameterChanged) {
        originalName = originalName.Remove(originalName.Length - 1, 1);
      }
      node.ParameterChanged = parameterChanged;
      FormatNodeLabel(node, node.Parent);
      var labelName = node.Text;
      SetParameterChangedAfterFormat(node);
      var compareResult = string.Compare(originalName, labelName, false);
      if (compareResult != 0) {
        ReorderNode(node);
      }

      if (reselect) {
        m_networkView.SelectedNode = node;
      }
    }

    private void UpdateNodesForChangedParameter(bool parameterChanged,
                                                string nodeId,
                                                TreeNodeCollection nodes) {
      //Only process this node if a label edit is not in progress
      if (_editInProgress == false) {
        foreach (TreeNode node in nodes) {
          var networkNode = node as NetworkViewTreeNode;
          if (networkNode != null) {
            var treeNodeId = networkNode.DtmId;

            if (nodeId == treeNodeId) {
              UpdateNodeForChangedParameter(parameterChanged, networkNode);
            }
          }
          var newNodes = node.Nodes;
          UpdateNodesForChangedParameter(parameterChanged, nodeId, newNodes);
        }
      }
    }

    /// <summary>
    /// Rebuilds the label, then adds the percentage only when a message is given, and finally the
    /// "*". Example: "Valve - T1" at 45% with unsaved changes gives "Valve - T1 (45%)*". A null
    /// message restores the plain label.
    /// </summary>
    private void UpdateNodeProgress(int progress, NetworkViewTreeNode node, string message) {
      // While the node is progress indicating, 
      // the name must not be ended as '*'
      FormatNodeLabel(node, node.Parent);

      // Progress indication display
      if (message != null) {
        var text = new StringBuilder(node.Text).Append(" (").Append(progress).Append("%)").ToString();
        node.Text = text;
      }

      SetParameterChangedAfterFormat(node);
    }

    /// <summary>
    /// Updates every DTM node with the id at any depth.
    /// </summary>
    private void UpdateProgressOfNodes(int progress, string message, string nodeId, TreeNodeCollection nodes) {
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var treeNodeId = networkNode.DtmId;

          if (nodeId == treeNodeId) {
            UpdateNodeProgress(progress, networkNode, message);
          }
        }
        var newNodes = node.Nodes;
        UpdateProgressOfNodes(progress, message, nodeId, newNodes);
      }
    }

    /// <summary>
    /// Like the progress update, every node with a matching id is updated, not only the first.
    /// </summary>
    private void UpdateStatusOfNodes(DTMStateEnum dtmState, string nodeId, TreeNodeCollection nodes) {
      foreach (TreeNode node in nodes) {
        var networkNode = node as NetworkViewTreeNode;
        if (networkNode != null) {
          var treeNodeId = networkNode.DtmId;

          if (nodeId == treeNodeId) {
            UpdateNodeState(dtmState, networkNode);
          }
        }
        var newNodes = node.Nodes;
        UpdateStatusOfNodes(dtmState, nodeId, newNodes);
      }
    }

    /// <summary>
    /// Runs before MouseDown selects the node. Editing is enabled only when the clicked DTM node
    /// was already selected, so the first click selects it and a second click edits. Root and
    /// environment nodes are never editable.
    /// </summary>
    private void UpdateTreeNodeSettings(TreeNode clickedNode) {
      _draggable = true;
      // If the selected node is the root node or the node clicked is not selected
      // disallow renaming
      if (_allowLeftClickEdit == false) {
        m_networkView.LabelEdit = false;
      }
      else if (clickedNode == _rootNode) {
        m_networkView.LabelEdit = false;
      }
      else if (clickedNode == _environmentNode) {
        m_networkView.LabelEdit = false;
      }
      else {
        m_networkView.LabelEdit = false;
        if (m_networkView.SelectedNode == clickedNode) {
          m_networkView.LabelEdit = true;
        }
      }
    }


    /// <summary>
    /// Checks children first and stops at the first negative result. 1 means the subtree can be
    /// removed, -1 means the topology refuses, and -2 means a DTM's GUI is open. The open-GUI check
    /// only opens a proxy for DTMs that have been created.
    /// </summary>
    private int ValidateRemovalOfNodeAndAllChildren(NetworkViewTreeNode networkNode) {
      var result = 1;

      var subNodes = networkNode.Nodes;
      foreach (TreeNode node in subNodes) {
        result = ValidateRemovalOfNodeAndAllChildren((NetworkViewTreeNode)node);
        if (result < 0) {
          break;
        }
      }

      if (result > 0) {
        result = -1;

        var valid = _topology.ValidateRemoveDTM(networkNode.DtmId, networkNode.ParentNodeId);
        if (valid) {
          result = 1;

          var item = networkNode.DtmItem;
          // Gui open case shall never be called but let's make sure
          if (item.DTMState != DTMStateEnum.NotCreated) {
            using (var proxy = networkNode.DtmProxy) {
              if (proxy.IsGUIOpened) {
                result = -2;
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Shows only the transfer items the DTM supports. While an action runs, Upload and Download
    /// are hidden and only Cancel shows. Example: Both with no action shows Upload and Download;
    /// with an action running it shows only Cancel.
    /// </summary>
    private void UpdateOnlineOperationMenuItemsStatus(IDTMProxy dtmProxy) {
      var menuSeparator = false;
      var upload = false;
      var download = false;
      var cancel = false;
      var actionIsActive = dtmProxy.DTMState == DTMStateEnum.ActionEventActive;

      switch (dtmProxy.SupportedOnlineTransfer) {
        case SupportedTransfer.Upload:
          menuSeparator = true;
          upload = !actionIsActive;
          cancel = actionIsActive;
          break;
        case SupportedTransfer.Download:
          menuSeparator = true;
          download = !actionIsActive;
          cancel = actionIsActive;
          break;
        case SupportedTransfer.Both:
          menuSeparator = true;
          upload = !actionIsActive;
          download = !actionIsActive;
          cancel = actionIsActive;
          break;
      }

      m_parSeparator.Visible = menuSeparator;
      m_nodemenuItem_Download.Visible = download;
      m_nodemenuItem_Download.Enabled = download;
      m_nodemenuItem_Upload.Visible = upload;
      m_nodemenuItem_Upload.Enabled = upload;
      m_nodemenuItem_UpDownCancel.Visible = cancel;
      m_nodemenuItem_UpDownCancel.Enabled = cancel;
    }

    /// <summary>
    /// The channel items are shown only for DTMs that have comm channels.
    /// </summary>
    private void UpdateCommChannelMenuItemsStatus(IDTMProxy dtmProxy) {
      if (dtmProxy.HasCommChannels) {
        m_nodeMenuChannelsSeparator.Visible = true;
        m_nodeMenuChannels.Visible = true;
        m_nodeMenuChannels.Enabled = true;
      }
      else {
        m_nodeMenuChannelsSeparator.Visible = false;
        m_nodeMenuChannels.Visible = false;
      }
    }

    private void UpdateOnlineOfflineMenuItemsStatus(IDTMProxy dtmProxy) {
      // If offline then show the Online option
      var offline = dtmProxy.DTMState < DTMStateEnum.Online;
      m_nodeMenuOnline.Enabled = offline;
      m_nodeMenuOffline.Enabled = !m_nodeMenuOnline.Enabled;
    }

    #endregion

    #region Import Export

    /// <summary>
    /// Every listed key must be present in resorceList, or the indexer throws before the form
    /// opens. The handlers read the form at index 0 and the file path at index 1 of the list they
    /// receive.
    /// </summary>
    public void Import(string FilePath, Dictionary<string, string> resorceList) {
      var progressForm = new ImportExportProgressForm(resorceList["ImportFuncName"],
                                                      resorceList["ImportExportProgressTitle"],
                                                      resorceList["ImportProgressValue"],
                                                      resorceList["CancelButton"],
                                                      Thread.CurrentThread.CurrentUICulture);
      var messages = new Dictionary<ImportExportProgressForm.MessageCode, string> {
        { ImportExportProgressForm.MessageCode.Complete, resorceList["ImportCompleteMessage"] },
        { ImportExportProgressForm.MessageCode.NothingDTM, resorceList["ImportErrNothingDTM"] },
        { ImportExportProgressForm.MessageCode.Exception, resorceList["dtmExceptionMessageFormat"] },
        { ImportExportProgressForm.MessageCode.ExceedMax, resorceList["ImportErrExceedMax"] }
      };
      progressForm.SettingMessage(resorceList["ProductName"], messages);
      progressForm.ExecuteProcessingEvent += ProgressForm_ImportEventHandler;
      progressForm.StopProcess += StopImportProcessEventHandler;
      progressForm.EndProcess += EndProcessEventHandler;

      var parameters = new List<object>();
      parameters.Add(FilePath);
      progressForm.DelegateParameter = parameters;
      progressForm.ShowDialog(this);
    }

    /// <summary>
    /// Reads the file as UTF-8 XML with DTD processing set to Ignore, with DeviceTypeInfo as the
    /// only extra known type, and passes it to the topology. Any failure is shown in the progress
    /// form, which is then closed.
    /// </summary>
    private void ProgressForm_ImportEventHandler(List<object> obj) {
      ImportExportProgressForm progressForm = null;
      try {
        progressForm = obj[0] as ImportExportProgressForm;
        var filePath = obj[1] as string;
        var importExport = new ImportExport(_topology, progressForm);

        TopologyImportExport topologyData;
        using (var streamReader = new StreamReader(filePath, Encoding.UTF8)) {
          using (var reader = new XmlTextReader(streamReader)) {
            reader.DtdProcessing = DtdProcessing.Ignore;
            var knownTypes = new[] { typeof(DeviceTypeInfo) };
            var deserializer = new DataContractSerializer(typeof(TopologyImportExport), knownTypes);
            topologyData = (TopologyImportExport)deserializer.ReadObject(reader, true);
          }
        }

        _topology.Import(importExport, topologyData, null, "", false);
      }
      catch (Exception ex) {
        ShowImportExportExceptionMessage(progressForm, ex.Message);
      }
    }

    private void StopImportProcessEventHandler(List<object> obj) {
    }

    /// <summary>
    /// Shows the completion message only on Success. Any error here is swallowed.
    /// </summary>
    private void EndProcessEventHandler(List<object> obj) {
      try {
        var progressForm = obj[0] as ImportExportProgressForm;
        if (ImportExportRequestResult.Success == progressForm.requestResult) {
          progressForm.ShowMessage(ImportExportProgressForm.MessageCode.Complete, "");
        }
      }
      catch (Exception) {
      }
    }

    public void Export(string FilePath, Dictionary<string, string> resorceList) {
      var progressForm = new ImportExportProgressForm(resorceList["ExportFuncName"],
                                                      resorceList["ImportExportProgressTitle"],
                                                      resorceList["ExportProgressValue"],
                                                      resorceList["CancelButton"],
                                                      Thread.CurrentThread.CurrentUICulture);
      var messages = new Dictionary<ImportExportProgressForm.MessageCode, string> {
        { ImportExportProgressForm.MessageCode.Complete, resorceList["ExportCompleteMessage"] },
        { ImportExportProgressForm.MessageCode.Exception, resorceList["dtmExceptionMessageFormat"] }
      };
      progressForm.SettingMessage(resorceList["ProductName"], messages);
      progressForm.ExecuteProcessingEvent += ProgressForm_ExportEventHandler;
      progressForm.StopProcess += StopExportProcessEventHandler;
      progressForm.EndProcess += EndProcessEventHandler;

      var parameters = new List<object>();
      parameters.Add(FilePath);
      progressForm.DelegateParameter = parameters;
      progressForm.ShowDialog(this);
    }

    /// <summary>
    /// The output path goes to the topology through the ImportExport object, not as an argument to
    /// Export.
    /// </summary>
    private void ProgressForm_ExportEventHandler(List<object> obj) {
      ImportExportProgressForm progressForm = null;
      try {
        progressForm = obj[0] as ImportExportProgressForm;
        var filePath = obj[1] as string;
        var importExport = new ImportExport(_topology, progressForm);
        importExport.strFilePath = filePath;
        _topology.Export(importExport, string.Empty, false);
      }
      catch (Exception ex) {
        ShowImportExportExceptionMessage(progressForm, ex.Message);
      }
    }

    private void StopExportProcessEventHandler(List<object> obj) {
    }

    /// <summary>
    /// When no progress form was obtained, a plain message box is used instead.
    /// </summary>
    private void ShowImportExportExceptionMessage(ImportExportProgressForm progress, string strMessage) {
      if (progress != null) {
        progress.ShowMessage(ImportExportProgressForm.MessageCode.Exception, strMessage);
        progress.CloseForm();
        return;
      }

      MessageBox.Show(strMessage, "FieldDeviceConfigurator", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    #endregion

    #region Control Events

    /// <summary>
    /// The TreeNode itself is the drag data, so the drop handlers test for
    /// NetworkViewTreeNode.Typeof. Only left-button drags start.
    /// </summary>
    protected void networkView_ItemDrag(object sender, ItemDragEventArgs eventArgs) {
      try {
        if (eventArgs.Button == MouseButtons.Left) {
          // Perform Drag-Drop operation
          DoDragDrop(eventArgs.Item, DragDropEffects.All);
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Starts the real edit one timer tick after BeforeLabelEdit cancelled the first one. Dragging
    /// is off until the edit completes.
    /// </summary>
    private void m_labelEditTimer_Tick(object sender, EventArgs eventArgs) {
      try {
        m_labelEditTimer.Enabled = false;
        if (_labelEditNode != null) {
          _draggable = false;
          _labelEditNode.BeginEdit();
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// The label is null when the edit was cancelled, and an empty or unchanged label sets nothing.
    /// The finally block disables editing and starts the complete timer, which reformats the label;
    /// _editInProgress stays true until that tick.
    /// </summary>
    private void networkView_AfterLabelEdit(object sender, NodeLabelEditEventArgs eventArgs) {
      var networkNode = (NetworkViewTreeNode)eventArgs.Node;
      try {
        _editInProgress = true;
        var label = eventArgs.Label;
        if (label != null && label != "") {
          var dtmItem = networkNode.DtmItem;
          if (string.Compare(label, dtmItem.TAG) != 0) {
            using (var dtmProxy = networkNode.DtmProxy) {
              dtmProxy.TAG = label;
              networkNode.ParameterChanged = true;
              OnTagNameUpdated(dtmProxy.DTMID, dtmProxy.TAG);
            }
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
      finally {
        m_networkView.LabelEdit = false;
        _lastNodeEdited = networkNode;
        m_labelEditCompleteTimer.Enabled = true;
      }
    }

    private void networkView_AfterSelect(object sender, TreeViewEventArgs eventArgs) {
      try {
        // Ignored while events are paused, during project loading and tree re-sorting.
        if (!_pauseEvents && eventArgs.Node != null) {
          var fullPath = eventArgs.Node.FullPath;
          _events.OnSelectionChange(sender, fullPath);
          AssignNodeContextMenu(eventArgs.Node);
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
        throw;
      }
    }

    /// <summary>
    /// Sets the cooperation parameter on the DTM before its GUI opens. A double click on the root
    /// or environment node does nothing, because DisplayDeviceGui ignores nodes that are not DTM
    /// nodes.
    /// </summary>
    private void networkView_DoubleClick(object sender, EventArgs eventArgs) {
      try {
        _preventExpand = false;
        var selectedNode = m_networkView.SelectedNode;
        if (selectedNode is NetworkViewTreeNode) {
          using (var dtmProxy = ((NetworkViewTreeNode)selectedNode).DtmProxy) {
            var executeCooperation = new DTMSetExecuteCooperateParam();
            executeCooperation.SetExecuteCooprateParam(dtmProxy);
          }
        }

        DisplayDeviceGui(selectedNode);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Handles two kinds of drop: a tree node (a move, or a copy with Ctrl) and a catalog
    /// TypeInfoProvider (a new DTM). Dropping onto empty space does nothing.
    /// </summary>
    protected void networkView_DragDrop(object sender, DragEventArgs eventArgs) {
      try {
        using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          var data = eventArgs.Data;
          var screenPoint = new Point(eventArgs.X, eventArgs.Y);
          var clientPoint = m_networkView.PointToClient(screenPoint);
          var destNode = m_networkView.GetNodeAt(clientPoint);
          if (destNode != null) {
            if (data.GetDataPresent(NetworkViewTreeNode.Typeof)) {
              var sourceNode = (NetworkViewTreeNode)data.GetData(typeof(NetworkViewTreeNode));
              var isBusy = CheckForBusyAndDisplayMessage(sourceNode);
              if (!isBusy) {
                // Mono's drop leaves Ctrl out of KeyState: the keyboard's Ctrl is added as MK_CONTROL (8).
                DropNetworkViewTreeNode(dtmCatalog, eventArgs.KeyState | ((ModifierKeys & Keys.Control) != 0 ? 8 : 0), sourceNode, destNode);
              }
            }
            else if (data.GetDataPresent("TypeInfoProvider")) {
              var info = (TypeInfoProvider)data.GetData("TypeInfoProvider");
              string commChannelId;
              var result = GetChannelIdForTreeNode(dtmCatalog, destNode, info.RequiredProtocols, out commChannelId);
              if (result == 1) {
                AddDTMToProjectAndTopology(true, info, commChannelId, destNode);
              }
            }
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Only shows whether the data could be dropped at all; DragOver then narrows the effect for
    /// each target node.
    /// </summary>
    protected void networkView_DragEnter(object sender, DragEventArgs eventArgs) {
      try {
        var data = eventArgs.Data;
        var hasTreeNode = data.GetDataPresent(NetworkViewTreeNode.Typeof);
        var hasTypeInfo = data.GetDataPresent("TypeInfoProvider");
        if (hasTreeNode || hasTypeInfo) {
          eventArgs.Effect = DragDropEffects.All;
        }
        else {
          eventArgs.Effect = DragDropEffects.None;
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// A drop is allowed only on the root or on DTM nodes that are not devices or modules, and only
    /// while dragging is enabled. The environment node is not a valid target. Tree nodes get Move
    /// and catalog types get Copy when the topology accepts them.
    /// </summary>
    protected void networkView_DragOver(object sender, DragEventArgs eventArgs) {
      try {
        eventArgs.Effect = DragDropEffects.None;
        if (_draggable) {
          var data = eventArgs.Data;
          var screenPoint = new Point(eventArgs.X, eventArgs.Y);
          var clientPoint = m_networkView.PointToClient(screenPoint);
          var destNode = m_networkView.GetNodeAt(clientPoint);
          if (destNode is NetworkViewTreeNode || destNode == _rootNode) {
            var isDeviceOrModule = CheckForDeviceOrModuleNode(destNode);
            if (!isDeviceOrModule) {
              if (data.GetDataPresent(NetworkViewTreeNode.Typeof)) {
                var sourceNode = (NetworkViewTreeNode)data.GetData(typeof(NetworkViewTreeNode));
                if (CheckForValidDrop(sourceNode, destNode)) {
                  eventArgs.Effect = DragDropEffects.Move;
                }
              }
              else if (data.GetDataPresent("TypeInfoProvider")) {
                var info = (TypeInfoProvider)data.GetData("TypeInfoProvider");
                if (CheckForValidDropFromCatalogue(info, destNode)) {
                  eventArgs.Effect = DragDropEffects.Copy;
                }
              }
            }
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Delete, Ctrl+C, Ctrl+V, Ctrl+X, the Apps key and Shift+F10 are handled here; any other key
    /// is left to the tree.
    /// </summary>
    protected void networkView_KeyDown(object sender, KeyEventArgs eventArgs) {
      try {
        var handled = true;
        var selectedNode = m_networkView.SelectedNode;

        switch (eventArgs.KeyCode) {
          case Keys.Delete:
            OnKeyPressDelete();
            break;

          case Keys.C:
            if (eventArgs.Control) {
              OnKeyPressCtrlC();
            }
            break;

          case Keys.V:
            if (eventArgs.Control) {
              OnKeyPressCtrlV();
            }
            break;

          case Keys.X:
            if (eventArgs.Control) {
              OnKeyPressCtrlX();
            }
            break;

          case Keys.Apps:
            AssignNodeContextMenu(selectedNode);
            DisplayContextMenu(selectedNode);
            break;

          case Keys.F10:
            if (eventArgs.Shift) {
              AssignNodeContextMenu(selectedNode);
              DisplayContextMenu(selectedNode);
            }
            break;

          default:
            handled = false;
            break;
        }

        eventArgs.Handled = handled;
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// A double click sets _preventExpand so that the Before* handlers cancel the expand or
    /// collapse it would cause. A right click selects the node, assigns its menu, and for the
    /// reduced menu shows the error message and the menu.
    /// </summary>
    private void networkView_MouseDown(object sender, MouseEventArgs eventArgs) {
      try {
        _preventExpand = false;
        var clickedNode = m_networkView.GetNodeAt(eventArgs.X, eventArgs.Y);
        if (clickedNode != null) {
          if (eventArgs.Button == MouseButtons.Left) {
            UpdateTreeNodeSettings(clickedNode);
            if (eventArgs.Clicks == 2) {
              _preventExpand = true;
            }
            m_networkView.SelectedNode = clickedNode;
          }
          else if (eventArgs.Button == MouseButtons.Right) {
            m_networkView.SelectedNode = clickedNode;
            AssignNodeContextMenu(m_networkView.SelectedNode);
            DisplayErrorOnReducedMenu(clickedNode);
          }
          else {
            m_networkView.SelectedNode = clickedNode;
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    private void NetworkViewControl_Load(object sender, EventArgs e) {
      try {
        if (m_networkView.Nodes.Count > 0) {
          // Resets the root's font so it follows the tree's regular font.
          m_networkView.Nodes[0].NodeFont = null;
        }
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
    }

    #region Control Event Methods

    /// <summary>
    /// Add DTM under the selected DTM node. The catalog dialog offers types that fit the parent,
    /// then the parent's channel dialog runs. An empty channel id (cancel, or a parent with no
    /// channels) ends the handler without adding.
    /// </summary>
    protected void nodeMenuAddDtm_Click(object sender, EventArgs eventArgs) {
      try {
        using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          string channelID;
          var networkNode = m_networkView.SelectedNode as NetworkViewTreeNode;

          if (networkNode != null) {
            var senderItem = networkNode.DtmItem;
            var dtmSelDlg = new DTMSelectionDialog(dtmCatalog, senderItem);

            var result = dtmSelDlg.ShowDialog(this._envGui, this.Parent);
            if (result == DialogResult.OK) {

              // The parent's proxy is disposed as soon as the channel is known.
              using (var parentDtmProxy = networkNode.DtmProxy) {
                BusCategory[] requiredProtocols = TypeInfoProvider.Create(dtmSelDlg.SelectedDevice).RequiredProtocols;

                GetCommChannelId(dtmCatalog, parentDtmProxy, requiredProtocols, out channelID);
              }

              if (string.Empty == channelID) {
                return;
              }

              var addResult = AddDTMToProjectAndTopology(true, dtmSelDlg.SelectedDevice, channelID, networkNode);
              if (!addResult) {
                DisplayMessage(_envGui, MessageButtonsEnum.OK, MessageTypeEnum.Error, "NetworkViewControl_DropError2");
              }
            }
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }


    /// <summary>
    /// Enables label editing and starts the edit; BeforeLabelEdit then replaces the text with the
    /// bare tag.
    /// </summary>
    protected void nodeMenuEditTag_Click(object sender, EventArgs eventArgs) {
      try {
        var networkNode = (NetworkViewTreeNode)m_networkView.SelectedNode;
        m_networkView.LabelEdit = true;
        networkNode.BeginEdit();
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }


    protected void nodeMenuRemoveDtm_Click(object sender, EventArgs eventArgs) {
      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        this.RemoveDTMNode(networkNode);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    public void OnTopologyNodeAdded(object sender, string nodeID, string parentNodeID) {
      try {
        // Runs on the UI thread, waiting synchronously when raised from another thread. Nodes
        // already in the tree are ignored.
        if (this.InvokeRequired) {
          this.Invoke(new Action<object, string, string>(OnTopologyNodeAdded),
                      new object[] { sender, nodeID, parentNodeID });
          return;
        }

        var networkNode = FindTreeNode(nodeID, m_networkView.Nodes);

        // Topology may send events of nodes already in the network view control
        if (networkNode != null) {
          return;
        }

        // These events will be generated when we cut and paste
        if (!_blockTopologyEvents) {
          this.AddNodeAfterTopologyEvent(nodeID, parentNodeID);
          m_networkView.Update();
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Removes the node and its subtree from under the old parent, then rebuilds it with its
    /// children under the new parent.
    /// </summary>
    public void OnTopologyNodeMoved(object sender, string nodeID, string fromTopologyNodeID, string fromChannelID, string toTopologyNodeID, string toChannelID) {
      try {
        //Remove node and its children
        this.RemoveNodeAfterTopologyEvent(nodeID, fromTopologyNodeID);

        // Find node and its children....
        this.AddNodeAfterTopologyEvent(nodeID, toTopologyNodeID, true);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    public void OnTopologyNodeRemoved(object sender, string nodeID, string parentNodeID) {
      try {
        // Like the add handler, this waits on the UI thread. It is muted while the control's own
        // move runs.
        if (this.InvokeRequired) {
          this.Invoke(new Action<object, string, string>(OnTopologyNodeRemoved), new object[] { sender, nodeID, parentNodeID });
          return;
        }
        // These events will be generated when we cut and paste
        if (!_blockTopologyEvents) {
          this.RemoveNodeAfterTopologyEvent(nodeID, parentNodeID);
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    public void OnTopologyProgress(object sender, ProgressEventArgs args) {
    }

    /// <summary>
    /// A null channel and a null parent add the chosen DTM as a top-level topology node.
    /// </summary>
    protected void rootMenuAddDtm_Click(object sender, EventArgs eventArgs) {
      try {
        using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          var dtmSelDlg = new DTMSelectionDialog(dtmCatalog);

          var result = dtmSelDlg.ShowDialog(this._envGui, this.Parent);
          if (result == DialogResult.OK) {
            this.AddDTMToProjectAndTopology(true, dtmSelDlg.SelectedDevice, null, null);
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    private void rootMenuProperties_Click(object sender, EventArgs eventArgs) {
      try {
        IPropertiesManager dlgManager = new DialogPropertiesManager();
        dlgManager.DisplayProjectProperties(false, _frameProject, ParentForm);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    private void m_reducedMenuProperties_Click(object sender, EventArgs eventArgs) {
      try {
        var networkNode = (NetworkViewTreeNode)m_networkView.SelectedNode;
        IPropertiesManager dlgManager = new DialogPropertiesManager();
        dlgManager.DisplayDeviceProperties(false, networkNode.DtmItem, this.ParentForm);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    private void m_nodeMenuProperties_Click(object sender, EventArgs eventArgs) {
      try {
        var networkNode = (NetworkViewTreeNode)m_networkView.SelectedNode;
        IPropertiesManager dlgManager = new DialogPropertiesManager();
        dlgManager.DisplayDeviceProperties(false, networkNode.DtmItem, this.ParentForm);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    #endregion
    /// <summary>
    /// Opens a proxy, sets the cooperation parameter for configuration items, and runs the chosen
    /// function. The proxy is disposed and the cursor restored whatever happens.
    /// </summary>
    private void OnDTMContextFunctionMenuClicked(object sender, DTMFunctionMenuClickedEventArgs e) {
      IDTMProxy dtmProxy = null;
      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        var dtmItem = networkNode.DtmItem;

        StartWaitOperation(string.Empty);
        dtmProxy = dtmItem.OpenDTM();

        var isConfiguration = _menuCtrl.IsConfigurationMenuSelected(e);
        if (isConfiguration) {
          var executeCooperation = new DTMSetExecuteCooperateParam();
          executeCooperation.SetExecuteCooprateParam(dtmProxy);
        }

        dtmProxy.ExecuteFunction(e.FunctionItem);
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (dtmProxy != null) {
          dtmProxy.Dispose();
        }

        StopWaitOperation();
      }
    }
    #region Context menu Event Methods

    /// <summary>
    /// The menu is rebuilt afterwards, so the Upload, Download and Cancel items match the new state
    /// of the DTM.
    /// </summary>
    protected void m_nodemenuItem_Upload_Click(object sender, EventArgs e) {
      IDTMProxy dtmProxy = null;
      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        var dtmItem = networkNode.DtmItem;

        dtmProxy = dtmItem.OpenDTM();

        dtmProxy.UploadParameters();
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (dtmProxy != null) {
          dtmProxy.Dispose();
        }
      }
      AssignNodeContextMenu(m_networkView.SelectedNode);
    }

    protected void m_nodemenuItem_Download_Click(object sender, EventArgs e) {
      IDTMProxy dtmProxy = null;
      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        var dtmItem = networkNode.DtmItem;

        dtmProxy = dtmItem.OpenDTM();

        dtmProxy.DownloadParameters();
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (dtmProxy != null) {
          dtmProxy.Dispose();
        }
      }

      AssignNodeContextMenu(m_networkView.SelectedNode);
    }

    private void m_nodemenuItem_UpDownloadCancel_Click(object sender, EventArgs e) {
      IDTMProxy dtmProxy = null;
      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        var dtmItem = networkNode.DtmItem;

        dtmProxy = dtmItem.OpenDTM();

        dtmProxy.CancelOperation();
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (dtmProxy != null) {
          dtmProxy.Dispose();
        }
      }
      AssignNodeContextMenu(m_networkView.SelectedNode);
    }

    private void nodeMenuOffline_Click(object sender, EventArgs eventArgs) {
      try {
        SetDeviceOnOffline(false);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }

      AssignNodeContextMenu(m_networkView.SelectedNode);
    }

    private void nodeMenuOnline_Click(object sender, EventArgs eventArgs) {
      try {
        SetDeviceOnOffline(true);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }

      AssignNodeContextMenu(m_networkView.SelectedNode);
    }

    #endregion


    #region Delegate Methods

    /// <summary>
    /// Delegate method for UI change that is raised by DTA progress related event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="dtmID"></param>
    public void DTMDownloadHasFinished(object sender, string dtmID, bool success) {
      // Clears the progress text (a null message writes no percentage) and rebuilds the menu,
      // because a download can change the DTM's data.
      try {
        UpdateProgressOfNodes(0,
                              null,
                              dtmID,
                              m_networkView.Nodes);

        //Here we need to reassign the node context to the menu, because of changes
        //Which may happen in the download, for example.. The device name in FF...
        var networkNode = FindTreeNode(dtmID, m_networkView.Nodes);
        AssignNodeContextMenu(networkNode);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }


    /// <summary>
    /// Delegate method that is raised for every DTA% changes .
    /// Invokes the update action in the main UI thread.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="dtmId"></param>
    public void DTMParameterHasChanged(object sender, string dtmId) {
      // From other threads this uses BeginInvoke, which does not wait, unlike the state and
      // topology handlers.
      try {
        if (this.InvokeRequired) {
          this.BeginInvoke(new Action<object, string>(DTMParameterHasChanged),
                           new[] { sender, dtmId });
          return;
        }

        // We can only have one DTA with a particular ID, update
        UpdateNodesForChangedParameter(true, dtmId, this.m_networkView.Nodes);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Delegate method for UI change that is raised by DTA progress related event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="dtmId"></param>
    /// <param name="progress"></param>
    /// <param name="progressInfo"></param>
    public void DTMProgressHasChanged(object sender, string dtmID, int progress, string message, bool show) {
      // show false restores the plain label; show true writes the percentage and repaints at once.
      try {
        if (show) {
          UpdateProgressOfNodes(progress, message, dtmID, this.m_networkView.Nodes);
          this.Update();
        }
        else {
          UpdateProgressOfNodes(0, null, dtmID, this.m_networkView.Nodes);
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }



    /// <summary>
    /// Delegate Event for DTM state changes
    /// Invokes the update action in the main UI thread.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="dtmId"></param>
    /// <param name="dtmState"></param>
    /// <param name="error"></param>
    public void DTMStateHasChanged(object sender,
                                   string dtmID,
                                   DTMStateEnum dtmState,
                                   CommunicationError error) {
      // From other threads this waits for the UI update with Invoke; the parameters are passed
      // along unchanged.
      try {
        if (this.InvokeRequired == true) {
          // Now with correct paramerters in the event DTA is available.
          this.Invoke(new Action<object, string, DTMStateEnum, CommunicationError>(DTMStateHasChanged),
            new object[] { sender, dtmID, dtmState, error });
          return;
        }

        UpdateStatusOfNodes(dtmState,
                            dtmID,
                            this.m_networkView.Nodes);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Delegate method for UI change that is raised by DTA progress related event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="dtmID"></param>
    /// <param name="success"></param>
    public void DTMUploadHasFinished(object sender, string dtmID, bool success) {
      try {
        UpdateProgressOfNodes(0,
                              null,
                              dtmID,
                              m_networkView.Nodes);
        //Here we need to reassign the node context to the menu, because of changes
        //Which may happen in the download, for example.. The device name in FF...
        var networkNode = FindTreeNode(dtmID, m_networkView.Nodes);
        AssignNodeContextMenu(networkNode);
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }
    
    /// <summary>
    /// Opens the channel display dialog with the function-menu template, a fresh proxy and a
    /// catalog, disposing all three afterwards.
    /// </summary>
    protected void dtmNodeMenuChannels_Click(object sender, EventArgs eventArgs) {
      try {
        var networkNode = (NetworkViewTreeNode)m_networkView.SelectedNode;

        using (var proxy = networkNode.DtmProxy) {
          using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
            using (var channelDialog = new DTMChannelDisplayDialog(_functionMenuXml, dtmCatalog, proxy, _envGui)) {
              channelDialog.ShowDialog(this.ParentForm);
            }
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }
    #endregion

    #region DriveNode

    // Event Methods
    #region Event Methods

    public void DTMScanFinished(object sender, string dtmID, string xmlScanResult) {
      // Shows the raw XML scan result in the dialog, then rebuilds the menu for the scanned DTM.
      var sb = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "Topology scan for DTM {0} done!\n", dtmID));
      sb.Append(xmlScanResult);

      this._envGui.ShowDialog(string.Empty, sb.ToString(), "Topology scan finished",
                              MessageButtonsEnum.OK, MessageTypeEnum.Information,
                              DefaultMessageButtonsEnum.Button3, null, null);

      var networkNode = FindTreeNode(dtmID, this.m_networkView.Nodes);

      AssignNodeContextMenu(networkNode);
    }

    /// <summary>
    /// Passing the topology to the selection dialog offers DTMs for the environment's protocols. A
    /// null channel and null parent make the new DTM a top-level node.
    /// </summary>
    private void envMenuAddDtm_Click(object sender, EventArgs eventArgs) {
      try {
        using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
          var dtmSelDlg = new DTMSelectionDialog(dtmCatalog, this._topology);

          var result = dtmSelDlg.ShowDialog(this._envGui, this.Parent);
          if (result == DialogResult.OK) {
            this.AddDTMToProjectAndTopology(true, dtmSelDlg.SelectedDevice, null, null);
          }
        }
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Runs one tick after the edit ends. It rebuilds the label with the new tag and the "*",
    /// re-sorts the node, reselects it and reactivates the form. _editInProgress is cleared even if
    /// this fails.
    /// </summary>
    private void labelEditCompleteTimer_Tick(object sender, EventArgs eventArgs) {
      try {
        m_labelEditCompleteTimer.Enabled = false;

        _draggable = true;
        FormatNodeLabel(_lastNodeEdited, _lastNodeEdited.Parent);
        SetParameterChangedAfterFormat(_lastNodeEdited);
        ReorderNode(_lastNodeEdited);
        m_networkView.SelectedNode = _lastNodeEdited;
        _lastNodeEdited = null;

        this.ParentForm.Activate();
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
      finally {
        _editInProgress = false;
      }
    }


    /// <summary>
    /// Works in two passes. The first call shows the bare tag, cancels that edit and starts the
    /// timer. The timer's BeginEdit causes a second call, which only clears _labelEditNode so the
    /// edit can proceed.
    /// </summary>
    private void m_networkView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs eventArgs) {
      if (_labelEditNode == null) {
        // Store the node before showing edit UI in the name field
        var networkNode = (NetworkViewTreeNode)eventArgs.Node;
        var dtmItem = networkNode.DtmItem;
        if (dtmItem != null) {
          networkNode.Text = dtmItem.TAG;
        }

        // We are going to clear the node, show the UI and put back the DTA number
        eventArgs.CancelEdit = true;
        _labelEditNode = networkNode;

        m_labelEditTimer.Enabled = true;
      }
      else {
        // This happens when we have stored the been text and are in the previous
        // method, we need to remove the stored node information...
        _labelEditNode = null;
      }
    }


    private void networkView_BeforeCollapse(object sender, TreeViewCancelEventArgs eventArgs) {
      try {
        // Here it is necessary to suppress normal behaviour when a double click occurres
        eventArgs.Cancel = _preventExpand;
        _preventExpand = false;
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    private void networkView_BeforeExpand(object sender, TreeViewCancelEventArgs eventArgs) {
      try {
        // Here it is necessary to suppress normal behaviour when a double click occurres
        eventArgs.Cancel = _preventExpand;
        _preventExpand = false;
      }
      catch (Exception e) {
        UtilityManager.LogEntryPointError(e, this.ParentForm);
      }
    }

    /// <summary>
    /// Changes a DTM's type in place. It checks that the subtree can be removed, offers types that
    /// fit the parent, keeps the old channel, removes the subtree, and adds the chosen DTM under
    /// the same parent and channel.
    /// </summary>
    private void m_nodeMenuChangeDtm_Click(object sender, EventArgs e) {
      try {
        var selectedNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);

        // Verifies that the selected node is not topologically the root Node
        var deleteResult = this.ValidateRemovalOfNodeAndAllChildren(selectedNode);
        if (deleteResult > 0) {
          using (var dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null)) {
            DTMSelectionDialog dtmSelDlg = null;

            // Under the environment node, the dialog offers the DTMs of the environment's
            // protocols, as Add DTM there does.
            if (selectedNode.Parent == this._environmentNode) {
              dtmSelDlg = new DTMSelectionDialog(dtmCatalog, this._topology);
            }
            else if (selectedNode.Parent != this._rootNode) {
              var parentNetworkNode = (NetworkViewTreeNode)(selectedNode.Parent);
              dtmSelDlg = new DTMSelectionDialog(dtmCatalog, parentNetworkNode.DtmItem);
            }
            else {
              dtmSelDlg = new DTMSelectionDialog(dtmCatalog);
            }

            // Format the dialog text
            dtmSelDlg.Text = LoadString("DTMChangeDialog_Caption");

            // Open the dialog
            var result = dtmSelDlg.ShowDialog(this._envGui, this.Parent);

            if (result == DialogResult.Cancel) return;

            var parentNode = selectedNode.Parent;
            var oldParentCommunicationChannelId = string.Empty;
            if (parentNode != this._rootNode) {
              // The old channel id is read before the removal, because the topology node loses its
              // parent once removed.
              oldParentCommunicationChannelId = selectedNode.TopologyNode.GetCommChannelID(selectedNode.ParentNodeId);
            }

            // Removes the currently selected DTM and adds the newly chosen one in its place
            this.RemoveDTMNodeAndAllChildren(selectedNode);
            this.AddDTMToProjectAndTopology(true, dtmSelDlg.SelectedDevice, oldParentCommunicationChannelId, parentNode);
          }
        }
        else if (deleteResult == -2) {
          DisplayMessage(this._envGui, MessageButtonsEnum.OK, MessageTypeEnum.Error,
            "NetworkViewControl_ChangeDtmOpenGuiError");
        }
        else {
          DisplayMessage(this._envGui, MessageButtonsEnum.OK, MessageTypeEnum.Error,
            "NetworkViewControl_ChangeDtmUnexpectedError");
        }
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
    }
    #endregion

    /// <summary>
    /// Scans every comm channel of the selected DTM. The proxy and catalog are disposed in finally
    /// even if the scan throws.
    /// </summary>
    private void m_nodeMenuScanAllChannel_Click(object sender, EventArgs e) {
      IDTMProxy dtmProxy = null;
      IDTMCatalog dtmCatalog = null;

      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);
        dtmCatalog = this._container.GetDTMCatalog(DataAccessModeEnum.ReadWrite, null);
        dtmProxy = networkNode.DtmProxy;
        var channelList = new List<ICommChannelProxy>();

        foreach (ICommChannelProxy c in dtmProxy.CommChannels) {
          channelList.Add(c);
        }

        this.ExecuteScan(dtmProxy, networkNode, channelList, dtmCatalog);
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (null != dtmProxy) {
          dtmProxy.Dispose();
        }

        if (null != dtmCatalog) {
          dtmCatalog.Dispose();
        }
      }
    }

    private void m_nodeMenuScanSelectChannel_Click(object sender, EventArgs e) {
      IDTMProxy dtmProxy = null;
      IDTMCatalog dtmCatalog = null;

      try {
        var networkNode = (NetworkViewTreeNode)(m_networkView.SelectedNode);

        dtmCatalog = this._container.GetDTMCatalog(
          DataAccessModeEnum.ReadWrite, null);
        dtmProxy = networkNode.DtmProxy;

        var channelDialog = new DTMScanChannelSelectionDialog();
        var dialogResult = channelDialog.ShowDialog(this.ParentForm, dtmCatalog,
                                                    dtmProxy, null);
        // Any result other than OK ends the handler without scanning.
        if (DialogResult.OK != dialogResult) {
          return;
        }

        this.ExecuteScan(dtmProxy, networkNode, channelDialog.SelectedChannelIdList, dtmCatalog);
      }
      catch (Exception ex) {
        UtilityManager.LogEntryPointError(ex, this.ParentForm);
      }
      finally {
        if (null != dtmProxy) {
          dtmProxy.Dispose();
        }

        if (null != dtmCatalog) {
          dtmCatalog.Dispose();
        }
      }
    }

    /// <summary>
    /// Scan and both of its items follow whether the DTM has comm channels.
    /// </summary>
    private void UpdateScanMenuItemsStatus(IDTMProxy dtmProxy) {
      m_nodeMenuScan.Enabled = dtmProxy.HasCommChannels;
      m_nodeMenuScanAllChannel.Enabled = dtmProxy.HasCommChannels;
      m_nodeMenuScanSelectChannel.Enabled = dtmProxy.HasCommChannels;
    }


    /// <summary>
    /// Attaches the scanner to DTMStateChanged only for the length of the scan. Scanned devices are
    /// added only when the result is above 0, and the final message reports both the scan and the
    /// add result.
    /// </summary>
    private void ExecuteScan(IDTMProxy dtm, NetworkViewTreeNode networkNode, List<ICommChannelProxy> channelList, IDTMCatalog dtmCatalog) {
      var scanExecuter = new DTMScanExecute(dtmCatalog, channelList, this.ParentForm);

      dtm.Events.DTMStateChanged += scanExecuter.DTMStateHasChanged;
      var result = scanExecuter.ExecuteScan();
      dtm.Events.DTMStateChanged -= scanExecuter.DTMStateHasChanged;

      var addDtmStatus = true;
      if (0 < result) {
        addDtmStatus = AddScannedDevicesToProjectView(scanExecuter.ScannedChannelList, networkNode);
      }

      ShowScanCompleteMessage(scanExecuter, addDtmStatus);
    }


    private bool AddScannedDevicesToProjectView(List<DTMScannedChannel> scannedChannelList, TreeNode parentNode) {
      if (this.InvokeRequired) {
        // Runs on the UI thread, waiting for the adds when called from another thread. Each
        // scanned device is added under the scanned DTM on its channel; one failure makes the
        // result false, but the remaining devices are still added.
        var ret = this.Invoke(new Func<List<DTMScannedChannel>, TreeNode, bool>(AddScannedDevicesToProjectView),
                              scannedChannelList, parentNode);
        return (bool)ret;
      }

      var result = true;

      foreach (var scannedDtmChannel in scannedChannelList) {
        foreach (var dtm in scannedDtmChannel.ScannedDeviseList) {
          var addResult = this.AddDTMToProjectAndTopology(true, dtm, scannedDtmChannel.ScanChannel.ChannelID, parentNode);
          if (!addResult) {
            result = false;
          }
        }
      }

      return result;
    }


    private ResultMessageEnum ShowScanCompleteMessage(DTMScanExecute scanResult, bool addDtmStatus) {
      var msgId = string.Empty;

      // Errors take priority over unregistered devices, which take priority over success. An empty
      // channel list reports that no device was found.
      if (scanResult.ScanErrorChannelExist == true || !addDtmStatus) {
        msgId = "NetworkViewControl_ScanErrorChannelExist";

      }
      else if (scanResult.UnregisterdInCatalogDeviceScanned) {
        msgId = "NetworkViewControl_ScanDeviceUnregiterdInCatalog";
      }
      else if (0 < scanResult.ScannedChannelList.Count) {
        msgId = "NetworkViewControl_ScanComplete";
      }
      else {
        msgId = "NetworkViewControl_ScanDeviceNotFound";
      }

      var title = LoadString("NetworkViewControl_ScanMessageTitle");
      var msg = LoadString(msgId);
      return this._envGui.ShowDialog(string.Empty, msg, title,
                            MessageButtonsEnum.OK,
                            MessageTypeEnum.Information,
                            DefaultMessageButtonsEnum.Button3, null, null);
    }
    #endregion

    #endregion


    // Fields
    #region Fields

    private ImageList m_networkViewImages;
    private ContextMenu m_rootNodeContextMenu;
    private MenuItem rootMenuAddDtm;
    private MenuItem m_nodeMenuAddDtm;
    private MenuItem menuItem2;
    private MenuItem rootMenuProperties;
    private MenuItem m_nodeMenuRemoveDtm;
    private MenuItem menuItem1;
    private MenuItem m_nodeMenuEditTag;
    private MenuItem menuItem15;
    private MenuItem m_nodeMenuScan;
    private MenuItem m_nodeMenuScanAllChannel;
    private MenuItem m_nodeMenuScanSelectChannel;
    private MenuItem m_nodeMenuScanSeparetor;
    private MenuItem m_nodeMenuChangeDtm;
    private MenuItem m_nodeMenuOnline;
    private MenuItem m_nodeMenuOffline;
    private MenuItem m_parSeparator;
    private MenuItem m_nodemenuItem_Upload;
    private MenuItem m_nodemenuItem_Download;
    private MenuItem m_nodemenuItem_UpDownCancel;
    private MenuItem m_nodeMenuChannelsSeparator;
    private MenuItem m_nodeMenuChannels;
    private MenuItem m_nodeMenuDocuSeparator;
    private MenuItem m_nodeMenuDocumentation;
    private MenuItem menuitem5;
    private MenuItem m_nodeMenuProperties;
    private ContextMenu m_environmentNodeContextMenu;
    private MenuItem envMenuAddDtm;
    private EventLog m_eventLog;
    private System.Windows.Forms.Timer m_labelEditTimer;
    private System.Windows.Forms.Timer m_labelEditCompleteTimer;
    private ContextMenu m_reducedNodeMenu;
    private MenuItem m_reducedMenuProperties;
    private IContainer components;

    /// <summary>
    /// Bold italic copy of the tree font, used for online and busy nodes; offline nodes set
    /// NodeFont to null and use the tree font.
    /// </summary>
    private readonly Font _onlineFont;
    /// <summary>
    /// The root node loaded from the designer resources. It stays for the control's lifetime;
    /// projects only replace its children.
    /// </summary>
    private readonly TreeNode _rootNode;
    private Cursor _cursorBeforeStartWaitOperation;
    private bool _allowLeftClickEdit;
    /// <summary>
    /// True from the end of a label edit until the complete timer ticks. Parameter-change updates
    /// skip the tree while it is set.
    /// </summary>
    private bool _editInProgress;
    /// <summary>
    /// Set by a double click and consumed by the next BeforeExpand or BeforeCollapse, so a double
    /// click does not toggle the node.
    /// </summary>
    private bool _preventExpand;
    /// <summary>
    /// Turned off while a label is edited, so DragOver refuses drops during the edit.
    /// </summary>
    private bool _draggable;
    /// <summary>
    /// True only inside TopologyMoveDTMWrapper, so NodeAdded and NodeRemoved skip the control's own
    /// moves.
    /// </summary>
    private bool _blockTopologyEvents;
    private DTMFunctionMenuCtrl _menuCtrl;
    private IEnvironment _environment;
    private IEnvironmentGui _envGui;
    private IRuntimeFrame _container;
    private NetworkViewTreeNode _lastNodeEdited;
    private TreeNode _environmentNode;
    /// <summary>
    /// Non-null between the first, cancelled BeforeLabelEdit and the second one started by the
    /// timer.
    /// </summary>
    private TreeNode _labelEditNode;
    private string _functionMenuXml;
    /// <summary>
    /// Set by OnForcedTerminationForDtm, and read by TryCloseProject to force the close.
    /// </summary>
    private bool forcedTerminationFlag;
    private object SyncObject = new object();

    /// <summary>
    /// When true, right-clicking a DTM that has only the reduced menu shows the "not available"
    /// message first.
    /// </summary>
    protected bool _displayReducedMenuError;
    /// <summary>
    /// Suppresses AfterSelect notifications and menu assignment while the tree is being built or
    /// re-sorted.
    /// </summary>
    protected bool _pauseEvents;
    protected bool _useDeviceIcons;
    protected IFrameProject _frameProject;
    protected ITopology _topology;
    protected NetworkViewControlEvents _events;
    protected TreeView m_networkView;
    protected ContextMenu m_dtmNodeContextMenu;

    private TagNameUpdated tagNameUpdatedEvent;
    private BeforeExecuteDefaultFunction beforeExecuteDefaultFunctionHandler;
    private ForcedTerminationForDtm forcedTerminationForDtmEvent;

    #endregion
  }
}

// Stand-in for the FDT container runtime: the project topology, written from the parts' calls.
using System.Collections.Generic;
using Fdt;
using Fdt.Frame.ImportExport;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>How the DTMs of a project hang under each other's communication channels.</summary>
    public interface ITopology
    {
        ITopologyNodeCollection RootNodes { get; }
        ITopologyNodeCollection AllNodes { get; }
        TopologyEvents Events { get; }
        ITopologyNode AddDTM(string dtmId, string parentNodeId, string channelId, bool validate);
        void RemoveDTM(string dtmId, string parentNodeId, bool force);
        void MoveDTM(string dtmId, string fromParentNodeId, string toParentNodeId, string toChannelId, bool validate);
        bool ValidateFitDTM(TypeInfoProvider typeInfo, string destinationNodeId);
        bool ValidateRemoveDTM(string dtmId, string parentNodeId);
        /// <param name="filter">Not revealed by the caller; it passes null.</param>
        void Import(ITopologyImportProgress progress, TopologyImportExport data, object filter, string parentNodeId, bool validate);
        void Export(ITopologyExportProgress progress, string rootNodeId, bool validate);
    }

    public delegate void TopologyNodeEventHandler(object sender, string nodeID, string parentNodeID);

    public delegate void TopologyNodeMovedEventHandler(object sender, string nodeID, string fromTopologyNodeID, string fromChannelID, string toTopologyNodeID, string toChannelID);

    /// <summary>Events of a topology.</summary>
    public class TopologyEvents
    {
        public event TopologyNodeEventHandler NodeAdded;
        public event TopologyNodeEventHandler NodeRemoved;
        public event TopologyNodeMovedEventHandler NodeMoved;
        public event ProgressEventHandler Progress;

        public void OnNodeAdded(object sender, string nodeID, string parentNodeID)
        {
            var handler = NodeAdded;
            if (handler != null) handler(sender, nodeID, parentNodeID);
        }

        public void OnNodeRemoved(object sender, string nodeID, string parentNodeID)
        {
            var handler = NodeRemoved;
            if (handler != null) handler(sender, nodeID, parentNodeID);
        }

        public void OnNodeMoved(object sender, string nodeID, string fromTopologyNodeID, string fromChannelID, string toTopologyNodeID, string toChannelID)
        {
            var handler = NodeMoved;
            if (handler != null) handler(sender, nodeID, fromTopologyNodeID, fromChannelID, toTopologyNodeID, toChannelID);
        }

        public void OnProgress(object sender, ProgressEventArgs eventArgs)
        {
            var handler = Progress;
            if (handler != null) handler(sender, eventArgs);
        }
    }

    public interface ITopologyNode
    {
        string NodeID { get; }
        ITopologyNodeCollection ChildNodes { get; }
        ITopologyNodeCollection ParentNodes { get; }
        string GetCommChannelID(string parentNodeId);
    }

    /// <summary>A topology node that is a DTM.</summary>
    public interface IDTMTopologyNode : ITopologyNode
    {
        string GetCommChannelLabel(string parentNodeId);
    }

    /// <summary>A topology node that is a communication channel of the environment.</summary>
    public interface ICommChannelNode : ITopologyNode
    {
        BusCategory[] SupportedProtocols { get; }
    }

    public interface ITopologyNodeCollection : IEnumerable<ITopologyNode>
    {
        ITopologyNode this[string nodeId] { get; }
        bool Contains(string nodeId);
    }

    /// <summary>Follows a topology export; returning false stops it.</summary>
    public interface ITopologyExportProgress
    {
        bool ExportStart(int numberOfNodesToExport);
        bool ExportedNode(ITopologyNode topologyNode, IDTMListItem dtmListItem, DtmNode dtmExportData);
        void ExportEnd(TopologyImportExport exportData);
        bool ExportNodeError(ITopologyNode topologyNode, IDTMListItem dtmListItem, RuntimeFrameException occurredException);
    }

    /// <summary>Follows a topology import; returning false stops it.</summary>
    public interface ITopologyImportProgress
    {
        bool ImportStart(int numberOfNodesToImport);
        bool ImportedNode(DtmNode importData, ITopologyNode importedNode, IDTMListItem dtmListItem);
        void ImportEnd();
        bool ImportNodeError(DtmNode importData, string dtmTag, TypeInfoProvider dtmInfo, RuntimeFrameException occurredException);
    }
}

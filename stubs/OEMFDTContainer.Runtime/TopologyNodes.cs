// Part of the stand-in for the FDT container runtime: the nodes of a project topology and node collections.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Fdt;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// A DTM in the topology; its node id is the DTM id. It hangs under one or more parents, each
    /// link naming the parent node (null for the root) and the parent's channel.
    /// </summary>
    internal sealed class DtmTopologyNode : IDTMTopologyNode
    {
        private readonly ProjectTopology _topology;

        public DtmTopologyNode(ProjectTopology topology, string nodeId)
        {
            _topology = topology;
            NodeID = nodeId;
            Links = new List<Link>();
        }

        public string NodeID { get; private set; }
        public List<Link> Links { get; private set; }

        public ITopologyNodeCollection ChildNodes
        {
            get { return new NodeCollection(_topology.ChildrenOf(NodeID)); }
        }

        public ITopologyNodeCollection ParentNodes
        {
            get { return new NodeCollection(Links.Where(l => l.ParentId != null).Select(l => _topology.Find(l.ParentId)).Where(n => n != null)); }
        }

        public Link LinkTo(string parentNodeId)
        {
            return Links.FirstOrDefault(l => string.Equals(l.ParentId, ProjectTopology.Normalize(parentNodeId), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The channel of the parent this node hangs on; null at the root or without such a parent.</summary>
        public string GetCommChannelID(string parentNodeId)
        {
            var link = LinkTo(parentNodeId);
            return link != null ? link.ChannelId : null;
        }

        public string GetCommChannelLabel(string parentNodeId)
        {
            var link = LinkTo(parentNodeId);
            if (link == null) throw new ArgumentException("The node '" + NodeID + "' does not hang under '" + parentNodeId + "'.");
            return _topology.ChannelLabel(link.ParentId, link.ChannelId);
        }

        /// <summary>The links as stored in the node's topology record.</summary>
        public byte[] RecordData()
        {
            return Encoding.UTF8.GetBytes(new XElement("TopologyNode", Links.Select(l => new XElement("Link",
                new XAttribute("parent", l.ParentId ?? string.Empty), new XAttribute("channel", l.ChannelId ?? string.Empty))))
                .ToString(SaveOptions.DisableFormatting));
        }

        public static IEnumerable<Link> ParseRecordData(byte[] data)
        {
            if (data == null || data.Length == 0) return new Link[0];
            return XElement.Parse(Encoding.UTF8.GetString(data)).Elements("Link").Select(l => new Link(
                ProjectTopology.Normalize((string)l.Attribute("parent")), ProjectTopology.Normalize((string)l.Attribute("channel")))).ToArray();
        }

        internal sealed class Link
        {
            public Link(string parentId, string channelId)
            {
                ParentId = parentId;
                ChannelId = channelId;
            }

            public string ParentId { get; set; }
            public string ChannelId { get; set; }
        }
    }

    /// <summary>
    /// A communication channel of the environment (the PC the frame runs on), a root node of every
    /// topology when the frame is given environment protocols. Its id is the protocol id.
    /// </summary>
    internal sealed class EnvironmentChannelNode : ICommChannelNode
    {
        private readonly ProjectTopology _topology;

        public EnvironmentChannelNode(ProjectTopology topology, string protocol)
        {
            _topology = topology;
            Protocol = StandInProtocols.Create(protocol, BusCategory.CategoryType.MASTER);
            NodeID = Protocol.ProtocolId.ToString("D");
        }

        public string NodeID { get; private set; }
        public BusCategory Protocol { get; private set; }
        public string Label { get { return "Environment " + Protocol.ProtocolName; } }
        public BusCategory[] SupportedProtocols { get { return new[] { Protocol }; } }
        public ITopologyNodeCollection ChildNodes { get { return new NodeCollection(_topology.ChildrenOf(NodeID)); } }
        public ITopologyNodeCollection ParentNodes { get { return new NodeCollection(new ITopologyNode[0]); } }

        public string GetCommChannelID(string parentNodeId)
        {
            return null;
        }
    }

    /// <summary>A snapshot of nodes. The indexer throws KeyNotFoundException for an id it does not hold.</summary>
    internal sealed class NodeCollection : ITopologyNodeCollection
    {
        private readonly ITopologyNode[] _nodes;

        public NodeCollection(IEnumerable<ITopologyNode> nodes)
        {
            _nodes = nodes.ToArray();
        }

        public ITopologyNode this[string nodeId]
        {
            get
            {
                var node = _nodes.FirstOrDefault(n => string.Equals(n.NodeID, nodeId, StringComparison.OrdinalIgnoreCase));
                if (node == null) throw new KeyNotFoundException("No topology node '" + nodeId + "' in this collection.");
                return node;
            }
        }

        public bool Contains(string nodeId)
        {
            return _nodes.Any(n => string.Equals(n.NodeID, nodeId, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<ITopologyNode> GetEnumerator()
        {
            return ((IEnumerable<ITopologyNode>)_nodes).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

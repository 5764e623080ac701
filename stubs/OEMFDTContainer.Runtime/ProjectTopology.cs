// Part of the stand-in for the FDT container runtime: the topology of a project (ITopology), with validation, events and import/export.
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using Fdt.Frame.ImportExport;
using OEMFDTContainer.Runtime.Exceptions;
using Link = OEMFDTContainer.Runtime.DtmTopologyNode.Link;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// How the DTMs of a project hang under each other. The root takes communication DTMs (and DTMs
    /// speaking a protocol of an environment channel); a DTM fits under a channel of another DTM
    /// when the channel's protocol is one the DTM hangs on (its required protocols, or the supported
    /// ones it supports as a slave). Node events are raised after the change, outside any lock.
    /// </summary>
    internal sealed class ProjectTopology : ITopology
    {
        private readonly FrameProject _project;
        private readonly List<DtmTopologyNode> _nodes = new List<DtmTopologyNode>();
        private readonly List<EnvironmentChannelNode> _environment;
        private readonly object _sync = new object();

        public ProjectTopology(FrameProject project, IEnumerable<string> environmentProtocols)
        {
            _project = project;
            _environment = environmentProtocols.Select(p => new EnvironmentChannelNode(this, p)).ToList();
            Events = new TopologyEvents();
        }

        public TopologyEvents Events { get; private set; }

        /// <summary>Set whenever a link changes; cleared by the project after saving.</summary>
        public bool Changed { get; set; }

        public ITopologyNodeCollection RootNodes
        {
            get
            {
                _project.EnsureLoaded();
                lock (_sync) return new NodeCollection(_environment.Cast<ITopologyNode>().Concat(_nodes.Where(n => n.LinkTo(null) != null)));
            }
        }

        public ITopologyNodeCollection AllNodes
        {
            get
            {
                _project.EnsureLoaded();
                lock (_sync) return new NodeCollection(_environment.Cast<ITopologyNode>().Concat(_nodes));
            }
        }

        internal DtmTopologyNode[] DtmNodes
        {
            get
            {
                _project.EnsureLoaded();
                lock (_sync) return _nodes.ToArray();
            }
        }

        public static string Normalize(string id)
        {
            return string.IsNullOrEmpty(id) ? null : id;
        }

        public ITopologyNode AddDTM(string dtmId, string parentNodeId, string channelId, bool validate)
        {
            _project.CheckWritable();
            var dtm = _project.DtmList.Find(dtmId);
            if (dtm == null) throw new TopologyValidateAddException("The project has no DTM '" + dtmId + "'.");
            var parent = Normalize(parentNodeId);
            var channel = ResolveChannel(dtm, parent, channelId, validate);
            DtmTopologyNode node;
            lock (_sync)
            {
                node = (DtmTopologyNode)Find(dtm.Id);
                if (node != null && node.LinkTo(parent) != null)
                    throw new TopologyValidateAddException("The DTM '" + dtm.Tag + "' already hangs there.");
                if (node == null) _nodes.Add(node = new DtmTopologyNode(this, dtm.Id));
                node.Links.Add(new Link(parent, channel));
                Changed = true;
            }
            Events.OnNodeAdded(this, node.NodeID, parent);
            return node;
        }

        /// <summary>
        /// Unlinks the DTM from the parent (null: the root); a node left without parents leaves the
        /// topology. Its children are unlinked first when force is set, else the removal is refused.
        /// </summary>
        public void RemoveDTM(string dtmId, string parentNodeId, bool force)
        {
            _project.CheckWritable();
            var node = Find(dtmId) as DtmTopologyNode;
            var parent = Normalize(parentNodeId);
            var link = node != null ? node.LinkTo(parent) : null;
            if (link == null) throw new TopologyValidateRemoveException("The DTM '" + dtmId + "' does not hang under '" + parentNodeId + "'.");
            if (node.Links.Count == 1)
            {
                var children = ChildrenOf(node.NodeID);
                if (children.Length > 0 && !force) throw new TopologyValidateRemoveException("The DTM '" + dtmId + "' has children.");
                foreach (var child in children) RemoveDTM(child.NodeID, node.NodeID, true);
            }
            lock (_sync)
            {
                node.Links.Remove(link);
                if (node.Links.Count == 0) _nodes.Remove(node);
                Changed = true;
            }
            Events.OnNodeRemoved(this, node.NodeID, parent);
        }

        public void MoveDTM(string dtmId, string fromParentNodeId, string toParentNodeId, string toChannelId, bool validate)
        {
            _project.CheckWritable();
            var node = Find(dtmId) as DtmTopologyNode;
            var from = Normalize(fromParentNodeId);
            var to = Normalize(toParentNodeId);
            var link = node != null ? node.LinkTo(from) : null;
            if (link == null) throw new TopologyValidateException("The DTM '" + dtmId + "' does not hang under '" + fromParentNodeId + "'.");
            var channel = ResolveChannel(_project.DtmList.Find(node.NodeID), to, toChannelId, validate);
            string fromChannel;
            lock (_sync)
            {
                var other = node.LinkTo(to);
                if (other != null && other != link) throw new TopologyValidateAddException("The DTM '" + dtmId + "' already hangs there.");
                fromChannel = link.ChannelId;
                link.ParentId = to;
                link.ChannelId = channel;
                Changed = true;
            }
            Events.OnNodeMoved(this, node.NodeID, from, fromChannel, to, channel);
        }

        public bool ValidateFitDTM(TypeInfoProvider typeInfo, string destinationNodeId)
        {
            if (typeInfo == null || _project.DataAccessMode == DataAccessModeEnum.ReadOnly) return false;
            var destination = Normalize(destinationNodeId);
            if (destination == null) return FitsRoot(typeInfo);
            var environment = _environment.FirstOrDefault(e => e.NodeID == destination);
            if (environment != null) return Fits(typeInfo, environment.Protocol.ProtocolId);
            var parent = _project.DtmList.Find(destination);
            return parent != null && parent.Channels.Any(c => Fits(typeInfo, StandInProtocols.IdOf(c.Protocol)));
        }

        public bool ValidateRemoveDTM(string dtmId, string parentNodeId)
        {
            var node = Find(dtmId) as DtmTopologyNode;
            var dtm = _project.DtmList.Find(dtmId);
            return _project.DataAccessMode != DataAccessModeEnum.ReadOnly && node != null && node.LinkTo(parentNodeId) != null
                && (dtm == null || dtm.State < DTMStateEnum.Online);
        }

        /// <summary>
        /// Imports DTMs (as new DTMs) and their links; nodes without a parent in the data hang under
        /// parentNodeId ("" or null: the root). Parents are imported before their children.
        /// </summary>
        public void Import(ITopologyImportProgress progress, TopologyImportExport data, object filter, string parentNodeId, bool validate)
        {
            _project.CheckWritable();
            var nodes = data != null && data.DtmNodes != null ? data.DtmNodes : new List<DtmNode>();
            var links = data != null && data.Links != null ? data.Links : new List<TopologyLink>();
            if (!progress.ImportStart(nodes.Count)) return;
            var tags = new HashSet<string>(nodes.Select(n => n.DtmSystemTag));
            var imported = new Dictionary<string, string>();
            var pending = nodes.ToList();
            while (pending.Count > 0)
            {
                // Parents first; nodes whose parents never come (cycles) are taken as they are.
                var next = pending.FirstOrDefault(n => links.Where(l => l.ChildDtmSystemTag == n.DtmSystemTag)
                    .All(l => !tags.Contains(l.ParentDtmSystemTag) || imported.ContainsKey(l.ParentDtmSystemTag))) ?? pending[0];
                pending.Remove(next);
                IDTMListItem item = null;
                try
                {
                    item = _project.DtmList.ImportDTM(next);
                    imported[next.DtmSystemTag ?? string.Empty] = item.DTMID;
                    var parents = links.Where(l => l.ChildDtmSystemTag == next.DtmSystemTag && l.ParentDtmSystemTag != null && imported.ContainsKey(l.ParentDtmSystemTag)).ToList();
                    ITopologyNode node = null;
                    if (parents.Count == 0) node = AddDTM(item.DTMID, parentNodeId, null, validate);
                    foreach (var parent in parents) node = AddDTM(item.DTMID, imported[parent.ParentDtmSystemTag], parent.ChannelId, validate);
                    if (!progress.ImportedNode(next, node, item)) break;
                }
                catch (Exception e)
                {
                    if (item != null && Find(item.DTMID) == null) _project.DtmList.RemoveDTM(item.DTMID, true);
                    if (!progress.ImportNodeError(next, next.DtmSystemGuiLabel, TypeInfoOrPlaceholder(next), Wrap(e))) break;
                }
            }
            progress.ImportEnd();
        }

        /// <summary>Exports the DTMs under rootNodeId ("" or null: the whole topology) with their links.</summary>
        public void Export(ITopologyExportProgress progress, string rootNodeId, bool validate)
        {
            var root = Normalize(rootNodeId);
            var order = new List<DtmTopologyNode>();
            var queue = new Queue<DtmTopologyNode>(root == null ? DtmNodes.Where(n => n.LinkTo(null) != null || n.Links.All(l => Find(l.ParentId) is EnvironmentChannelNode))
                : DtmNodes.Where(n => string.Equals(n.NodeID, root, StringComparison.OrdinalIgnoreCase)));
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                if (order.Contains(node)) continue;
                order.Add(node);
                foreach (DtmTopologyNode child in ChildrenOf(node.NodeID)) queue.Enqueue(child);
            }
            if (!progress.ExportStart(order.Count)) return;
            var data = new TopologyImportExport();
            foreach (var node in order)
            {
                var item = _project.DtmList[node.NodeID];
                try
                {
                    var dtmNode = _project.DtmList.ExportDTM(node.NodeID);
                    data.DtmNodes.Add(dtmNode);
                    if (!progress.ExportedNode(node, item, dtmNode)) break;
                }
                catch (Exception e)
                {
                    if (!progress.ExportNodeError(node, item, Wrap(e))) break;
                }
            }
            var exported = new HashSet<string>(data.DtmNodes.Select(n => n.DtmSystemTag), StringComparer.OrdinalIgnoreCase);
            foreach (var node in order.Where(n => exported.Contains(n.NodeID)))
                foreach (var link in node.Links.Where(l => l.ParentId != null && exported.Contains(l.ParentId)))
                    data.Links.Add(new TopologyLink { ParentDtmSystemTag = link.ParentId, ChannelId = link.ChannelId, ChildDtmSystemTag = node.NodeID });
            progress.ExportEnd(data);
        }

        internal ITopologyNode Find(string nodeId)
        {
            if (nodeId == null) return null;
            lock (_sync)
            {
                return (ITopologyNode)_nodes.FirstOrDefault(n => string.Equals(n.NodeID, nodeId, StringComparison.OrdinalIgnoreCase))
                    ?? _environment.FirstOrDefault(n => string.Equals(n.NodeID, nodeId, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The environment channel a DTM hangs on: its parent, or for a DTM at the root the one whose protocol it speaks.</summary>
        internal EnvironmentChannelNode EnvironmentChannel(string parentId, TypeInfoProvider typeInfo)
        {
            if (parentId != null) return Find(parentId) as EnvironmentChannelNode;
            return _environment.FirstOrDefault(e => Fits(typeInfo, e.Protocol.ProtocolId));
        }

        internal ITopologyNode[] ChildrenOf(string nodeId)
        {
            lock (_sync) return _nodes.Where(n => n.LinkTo(nodeId) != null).Cast<ITopologyNode>().ToArray();
        }

        internal string ChannelLabel(string parentId, string channelId)
        {
            var environment = Find(parentId) as EnvironmentChannelNode;
            if (environment != null) return environment.Label;
            var parent = _project.DtmList.Find(parentId);
            var channel = parent != null ? parent.Channels.FirstOrDefault(c => c.Id == channelId) : null;
            return channel != null ? channel.Label : channelId;
        }

        /// <summary>Adds a stored link while the project loads (no validation, no events).</summary>
        internal void Load(string nodeId, IEnumerable<Link> links)
        {
            var node = new DtmTopologyNode(this, nodeId);
            foreach (var link in links)
            {
                // A parent that is gone (or an environment channel the frame no longer has) leaves the DTM at the root.
                var parent = link.ParentId != null && (Find(link.ParentId) != null || _project.DtmList.Find(link.ParentId) != null) ? link.ParentId : null;
                if (node.LinkTo(parent) == null) node.Links.Add(new Link(parent, parent != null ? link.ChannelId : null));
            }
            if (node.Links.Count > 0) lock (_sync) _nodes.Add(node);
        }

        /// <summary>Takes a DTM out of the topology completely (its children first).</summary>
        internal void RemoveNode(string dtmId)
        {
            var node = Find(dtmId) as DtmTopologyNode;
            while (node != null && node.Links.Count > 0) RemoveDTM(dtmId, node.Links[node.Links.Count - 1].ParentId, true);
        }

        private string ResolveChannel(StandInDtm dtm, string parent, string channelId, bool validate)
        {
            if (parent == null)
            {
                if (validate && !FitsRoot(dtm.TypeInfo))
                    throw new TopologyValidateFitException("The DTM '" + dtm.Tag + "' does not fit at the root: it is no communication DTM.");
                return null;
            }
            if (string.Equals(parent, dtm.Id, StringComparison.OrdinalIgnoreCase) || IsBelow(parent, dtm.Id))
                throw new TopologyValidateFitException("The DTM '" + dtm.Tag + "' cannot hang under itself.");
            var environment = Find(parent) as EnvironmentChannelNode;
            if (environment != null)
            {
                if (validate && !Fits(dtm.TypeInfo, environment.Protocol.ProtocolId))
                    throw new TopologyValidateFitException("The DTM '" + dtm.Tag + "' does not speak " + environment.Protocol.ProtocolName + ".");
                return environment.NodeID;
            }
            var parentDtm = _project.DtmList.Find(parent);
            if (parentDtm == null) throw new TopologyValidateAddException("The project has no DTM '" + parent + "'.");
            var channels = parentDtm.Channels;
            var channel = string.IsNullOrEmpty(channelId)
                ? channels.FirstOrDefault(c => Fits(dtm.TypeInfo, StandInProtocols.IdOf(c.Protocol))) ?? (validate ? null : channels.FirstOrDefault())
                : channels.FirstOrDefault(c => c.Id == channelId);
            if (channel == null)
                throw new TopologyValidateFitException("The DTM '" + parentDtm.Tag + "' has no channel " + (string.IsNullOrEmpty(channelId) ? "for '" + dtm.Tag + "'." : "'" + channelId + "'."));
            if (validate && !Fits(dtm.TypeInfo, StandInProtocols.IdOf(channel.Protocol)))
                throw new TopologyValidateFitException("The DTM '" + dtm.Tag + "' does not speak " + channel.Protocol + " of channel '" + channel.Label + "'.");
            return channel.Id;
        }

        /// <summary>True when node lies in the subtree of ancestor.</summary>
        private bool IsBelow(string node, string ancestor)
        {
            var current = Find(node) as DtmTopologyNode;
            return current != null && current.Links.Any(l => l.ParentId != null
                && (string.Equals(l.ParentId, ancestor, StringComparison.OrdinalIgnoreCase) || IsBelow(l.ParentId, ancestor)));
        }

        private bool FitsRoot(TypeInfoProvider typeInfo)
        {
            return typeInfo.DTMType == DtmCategory.Communication || _environment.Any(e => Fits(typeInfo, e.Protocol.ProtocolId));
        }

        private static bool Fits(TypeInfoProvider typeInfo, Guid protocolId)
        {
            return (typeInfo.RequiredProtocols ?? new BusCategory[0]).Any(p => p.ProtocolId == protocolId)
                || (typeInfo.SupportedProtocols ?? new BusCategory[0]).Any(p => p.ProtocolId == protocolId && p.CommunicationType == BusCategory.CategoryType.Supported);
        }

        private TypeInfoProvider TypeInfoOrPlaceholder(DtmNode node)
        {
            try
            {
                return _project.DtmList.GetTypeInfoProvider(node);
            }
            catch (RuntimeFrameException)
            {
                return new Fdt2TypeInfoProvider { Name = node.DeviceTypeId ?? "unknown device type", DeviceTypeId = node.DeviceTypeId };
            }
        }

        private static RuntimeFrameException Wrap(Exception e)
        {
            return e as RuntimeFrameException ?? new RuntimeFrameException(e.Message, e);
        }
    }
}

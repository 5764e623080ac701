// Part of the stand-in for the FDT container runtime: the DTM list of a project (IDTMList) and its items.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Fdt.Dtm;
using Fdt.Frame.ImportExport;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// The DTM instances of a project. New DTMs get a lower-case GUID as id and a TAG made of the
    /// type's tag prefix and a number (e.g. "PT-101"); imported DTMs keep their TAG unless it is taken.
    /// </summary>
    internal sealed class DtmList : IDTMList
    {
        private readonly FrameProject _project;
        private readonly List<StandInDtm> _dtms = new List<StandInDtm>();
        private readonly object _sync = new object();

        public DtmList(FrameProject project)
        {
            _project = project;
            Events = new DTMProxyEvents();
        }

        public DTMProxyEvents Events { get; private set; }

        public IDTMListItem this[string dtmId]
        {
            get
            {
                var dtm = Find(dtmId);
                return dtm != null ? dtm.Item : null;
            }
        }

        /// <summary>Creates a DTM of the type; FDT 1.2 DTMs are Offline at once, FDT2 DTMs once running (WaitForRunningState).</summary>
        public IDTMListItem AddDtm(TypeInfoProvider typeInfo)
        {
            if (typeInfo == null) throw new ArgumentNullException("typeInfo");
            _project.CheckWritable();
            var type = StandInDtmTypes.Find(typeInfo.DeviceTypeId)
                ?? StandInDtmTypes.All.FirstOrDefault(t => t.Name == typeInfo.Name && t.Vendor == typeInfo.Vendor);
            if (type == null) throw new DTMNotInstalledException("No DTM is installed for the device type '" + typeInfo.Name + "'.");
            var dtm = new StandInDtm(_project, Guid.NewGuid().ToString("D"), type.Id, UniqueTag(type.TagPrefix + "-", 101), type.DefaultParameters());
            dtm.Dirty = true;
            Add(dtm);
            if (!(dtm.Item is IFdt2DTMListItem)) dtm.SetState(DTMStateEnum.Offline);
            return dtm.Item;
        }

        /// <summary>A new DTM (new id) from exported data: its type, TAG and parameters.</summary>
        public IDTMListItem ImportDTM(DtmNode dtmNode)
        {
            if (dtmNode == null) throw new ArgumentNullException("dtmNode");
            _project.CheckWritable();
            var type = TypeOf(dtmNode);
            var label = dtmNode.DtmSystemGuiLabel;
            var tag = string.IsNullOrEmpty(label) ? UniqueTag(type.TagPrefix + "-", 101) : IsTagFree(label) ? label : UniqueTag(label + "_", 2);
            var parameters = dtmNode.DtmData != null ? StandInDtm.ParseParameterXml(dtmNode.DtmData) : type.DefaultParameters();
            var dtm = new StandInDtm(_project, Guid.NewGuid().ToString("D"), type.Id, tag, parameters);
            dtm.Dirty = true;
            Add(dtm);
            dtm.SetState(DTMStateEnum.Offline);
            return dtm.Item;
        }

        /// <summary>The DTM's data for the clipboard and the export file: system tag = DTM id, GUI label = TAG.</summary>
        public DtmNode ExportDTM(string dtmId)
        {
            var dtm = Find(dtmId);
            if (dtm == null) throw new DTMException("The project has no DTM '" + dtmId + "'.");
            DtmNode node;
            if (dtm.TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2)
            {
                var info = dtm.TypeInfo as Fdt2TypeInfoProvider;
                node = new Fdt2DtmNode { TypeInfo = new DeviceTypeInfo { Descriptor = info != null && info.Fdt2TypeInfo != null ? info.Fdt2TypeInfo.Descriptor : null } };
            }
            else
            {
                node = new Fdt1DtmNode { DtmProgId = dtm.Type != null ? dtm.Type.ProgId : null };
            }
            node.DtmSystemTag = dtm.Id;
            node.DtmSystemGuiLabel = dtm.Tag;
            node.DeviceTypeId = dtm.TypeId;
            node.DtmData = dtm.ParameterXml();
            return node;
        }

        /// <summary>
        /// Removes the DTM. Without force it is refused while the DTM is online, has a user interface
        /// open or is still in the topology; with force the DTM goes offline, its user interfaces
        /// close and it leaves the topology first.
        /// </summary>
        public void RemoveDTM(string dtmId, bool force)
        {
            var dtm = Find(dtmId);
            if (dtm == null) return;
            _project.CheckWritable();
            if (dtm.State >= DTMStateEnum.Online)
            {
                if (!force) throw new InvalidDTMStateException("The DTM '" + dtm.Tag + "' is online.");
                dtm.GoOffline(true);
            }
            if (dtm.IsGuiOpened)
            {
                if (!force) throw new DTMDeleteException("A user interface of the DTM '" + dtm.Tag + "' is open.");
                dtm.CloseUis(true);
            }
            if (_project.TopologyModel.AllNodes.Contains(dtm.Id))
            {
                if (!force) throw new DTMDeleteException("The DTM '" + dtm.Tag + "' is still in the topology.");
                _project.TopologyModel.RemoveNode(dtm.Id);
            }
            lock (_sync) _dtms.Remove(dtm);
            _project.DtmsRemoved = true;
        }

        public TypeInfoProvider GetTypeInfoProvider(DtmNode dtmNode)
        {
            if (dtmNode == null) throw new ArgumentNullException("dtmNode");
            Icon icon;
            return _project.Frame.TypeInfoOf(TypeOf(dtmNode).Id, out icon);
        }

        public IEnumerator<IDTMListItem> GetEnumerator()
        {
            return All.Select(d => (IDTMListItem)d.Item).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal StandInDtm[] All
        {
            get
            {
                _project.EnsureLoaded();
                lock (_sync) return _dtms.ToArray();
            }
        }

        internal StandInDtm Find(string dtmId)
        {
            _project.EnsureLoaded();
            lock (_sync) return _dtms.FirstOrDefault(d => string.Equals(d.Id, dtmId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a DTM without the loading check (used while the project loads).</summary>
        internal void Add(StandInDtm dtm)
        {
            lock (_sync) _dtms.Add(dtm);
        }

        private StandInDtmType TypeOf(DtmNode dtmNode)
        {
            var fdt1 = dtmNode as Fdt1DtmNode;
            var type = StandInDtmTypes.Find(dtmNode.DeviceTypeId)
                ?? (fdt1 != null && fdt1.DtmProgId != null ? StandInDtmTypes.All.FirstOrDefault(t => t.ProgId == fdt1.DtmProgId) : null);
            if (type == null) throw new DTMNotInstalledException("No DTM is installed for the device type '" + dtmNode.DeviceTypeId + "'.");
            return type;
        }

        private bool IsTagFree(string tag)
        {
            lock (_sync) return !_dtms.Any(d => string.Equals(d.Tag, tag, StringComparison.OrdinalIgnoreCase));
        }

        private string UniqueTag(string prefix, int first)
        {
            var number = first;
            while (!IsTagFree(prefix + number)) number++;
            return prefix + number;
        }
    }

    /// <summary>A DTM of the project's DTM list.</summary>
    internal class DtmListItem : IDTMListItem
    {
        public DtmListItem(StandInDtm dtm)
        {
            Dtm = dtm;
        }

        public StandInDtm Dtm { get; private set; }
        public string DTMID { get { return Dtm.Id; } }
        public string TAG { get { return Dtm.Tag; } }
        public DTMStateEnum DTMState { get { return Dtm.State; } }
        public TypeInfoProvider DTMTypeInfo { get { return Dtm.TypeInfo; } }
        public Icon DeviceIcon { get { return Dtm.Icon; } }

        public IDTMProxy OpenDTM()
        {
            return Dtm.Open();
        }

        /// <summary>An FDT2 DTM is created on first use; it then runs (Offline) at once.</summary>
        public void WaitForRunningState()
        {
            if (Dtm.State == DTMStateEnum.NotCreated && Dtm.Type != null) Dtm.SetState(DTMStateEnum.Offline);
        }
    }

    internal sealed class Fdt2DtmListItem : DtmListItem, IFdt2DTMListItem
    {
        public Fdt2DtmListItem(StandInDtm dtm) : base(dtm)
        {
        }
    }
}

// Part of the stand-in for the FDT container runtime: an open project of the frame, kept in the database adapter's project record.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// A project opened (or created) through <see cref="RuntimeFrame"/>. Its DTMs and topology are
    /// read from the project record on first use (raising Progress), and written back into the
    /// record's DTM and topology tables by SaveProject, which then saves the file when one is open
    /// for writing.
    /// Records: DTM record = custom attributes &lt;StandInDtm typeId tag/&gt; + engineering data (the
    /// parameter XML); topology record (id = DTM id) = engineering data &lt;TopologyNode&gt;&lt;Link
    /// parent channel/&gt;...; project record = custom attributes &lt;CustomAttributes&gt;.
    /// </summary>
    internal sealed class FrameProject : IFrameProject
    {
        private readonly IProjectRecord2 _record;
        private readonly bool _created;
        private readonly CustomAttributes _attributes;
        private readonly object _loadSync = new object();
        private bool _loaded;
        private bool _saved;
        private bool _disposed;

        public FrameProject(RuntimeFrame frame, IProjectRecord2 record, DataAccessModeEnum accessMode, bool created)
        {
            Frame = frame;
            _record = record;
            _created = created;
            DataAccessMode = accessMode;
            Events = new FrameProjectEvents();
            DtmList = new DtmList(this);
            TopologyModel = new ProjectTopology(this, frame.EnvironmentProtocols.ToArray());
            _attributes = new CustomAttributes(this, record.LoadCustomAttributes());
            _loaded = created;
        }

        public RuntimeFrame Frame { get; private set; }
        /// <summary>The environment the project's DTMs open their user interfaces in (null: none).</summary>
        public IEnvironment Environment { get; set; }
        public DtmList DtmList { get; private set; }
        public ProjectTopology TopologyModel { get; private set; }
        /// <summary>Set when DTMs left the list since the last save.</summary>
        public bool DtmsRemoved { get; set; }

        public string ProjectName { get { return _record.ProjectName; } }
        public DataAccessModeEnum DataAccessMode { get; private set; }
        public IDTMList DTMs { get { return DtmList; } }
        public ITopology Topology { get { return TopologyModel; } }
        public ICustomAttributes CustomAttributes { get { return _attributes; } }
        public FrameProjectEvents Events { get; private set; }

        public void CheckWritable()
        {
            if (DataAccessMode == DataAccessModeEnum.ReadOnly)
                throw new InvalidDataAccessModeException("The project '" + ProjectName + "' is open read-only.");
            if (_disposed) throw new InvalidOperationException("The project '" + ProjectName + "' is closed.");
        }

        /// <summary>Reads DTMs and topology from the project record the first time they are needed.</summary>
        public void EnsureLoaded()
        {
            if (_loaded) return;
            lock (_loadSync)
            {
                if (_loaded) return;
                _loaded = true;
                Progress(true, 0, "Opening project " + ProjectName);
                var table = _record.DTMTable;
                int count = table.Count();
                for (int i = 0; i < count; i++)
                {
                    var record = table[i];
                    var text = record.LoadCustomAttributes();
                    if (string.IsNullOrEmpty(text)) continue;
                    var attributes = XElement.Parse(text);
                    var data = record.LoadEngineeringData();
                    var dtm = new StandInDtm(this, record.DTMID, (string)attributes.Attribute("typeId"), (string)attributes.Attribute("tag"),
                        StandInDtm.ParseParameterXml(data != null ? Encoding.UTF8.GetString(data) : null));
                    DtmList.Add(dtm);
                    if (dtm.Type != null) dtm.SetState(DTMStateEnum.Offline);
                    Progress(true, (i + 1) * 80 / count, dtm.Id);
                }
                var topology = _record.TopologyTable;
                for (int i = 0; i < topology.Count(); i++)
                {
                    var record = topology[i];
                    if (DtmList.Find(record.NodeID) != null)
                        TopologyModel.Load(record.NodeID, DtmTopologyNode.ParseRecordData(record.LoadEngineeringData()));
                }
                TopologyModel.Changed = false;
                Progress(false, 100, string.Empty);
            }
        }

        /// <summary>
        /// Writes the DTMs (changed ones, or all with saveAll), the topology and the custom attributes
        /// into the project record, then saves the file if one is open for writing (otherwise the
        /// application saves it with RuntimeFrame.SaveFileAs).
        /// </summary>
        public void SaveProject(bool saveAll)
        {
            CheckWritable();
            EnsureLoaded();
            Progress(true, 0, "Saving project " + ProjectName);
            var dtms = DtmList.All;
            if (saveAll || _created && !_saved || _attributes.Dirty)
                Write(_record, () => _record.SaveCustomAttributes(_attributes.ToXml()));

            var table = _record.DTMTable;
            var stored = new HashSet<string>(Enumerable.Range(0, table.Count()).Select(i => table[i].DTMID), StringComparer.OrdinalIgnoreCase);
            foreach (var id in stored.Where(id => !dtms.Any(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase))).ToList())
                table.RemoveDTM(id);
            for (int i = 0; i < dtms.Length; i++)
            {
                var dtm = dtms[i];
                var isNew = !stored.Contains(dtm.Id);
                var record = isNew ? table.Add(dtm.Id) : table[dtm.Id];
                if (isNew || saveAll || dtm.Dirty)
                {
                    Write(record, () =>
                    {
                        record.SaveCustomAttributes(dtm.RecordAttributes());
                        record.SaveEngineeringData(dtm.RecordData());
                    });
                }
                Progress(true, (i + 1) * 80 / dtms.Length, dtm.Id);
            }

            var topology = _record.TopologyTable;
            var nodes = TopologyModel.DtmNodes;
            var storedNodes = Enumerable.Range(0, topology.Count()).Select(i => topology[i].NodeID).ToList();
            foreach (var id in storedNodes.Where(id => !nodes.Any(n => string.Equals(n.NodeID, id, StringComparison.OrdinalIgnoreCase))))
                topology.Remove(id);
            foreach (var node in nodes)
            {
                var isNew = !storedNodes.Contains(node.NodeID, StringComparer.OrdinalIgnoreCase);
                var record = isNew ? topology.Add(node.NodeID) : topology[node.NodeID];
                var data = node.RecordData();
                if (isNew || saveAll || !data.SequenceEqual(record.LoadEngineeringData() ?? new byte[0]))
                    Write(record, () => record.SaveEngineeringData(data));
            }

            Progress(true, 90, "Saving file");
            Frame.SaveFileAfterProjectSave();
            foreach (var dtm in dtms) dtm.Dirty = false;
            _attributes.Dirty = false;
            TopologyModel.Changed = false;
            DtmsRemoved = false;
            _saved = true;
            Progress(false, 100, string.Empty);
        }

        /// <summary>
        /// Closes the project: the DTMs' user interfaces close and the record is released (a created
        /// project that was never saved is deleted from the adapter again). Refused while a DTM is
        /// online or one of its user interfaces stays open (see StandInDtm.CloseUis), unless forced
        /// (the DTMs then go offline and their user interfaces close).
        /// </summary>
        public void DisposeRequest(bool force)
        {
            if (_disposed) return;
            var dtms = _loaded ? DtmList.All : new StandInDtm[0];
            var busy = dtms.Where(d => d.State >= DTMStateEnum.Online).ToArray();
            if (busy.Length > 0 && !force)
                throw new InvalidDTMStateException("The DTM '" + busy[0].Tag + "' is online; the project cannot be closed.");
            var open = dtms.FirstOrDefault(d => !d.CloseUis(force));
            if (open != null)
                throw new InvalidDTMStateException("A user interface of the DTM '" + open.Tag + "' did not close; the project cannot be closed.");
            foreach (var dtm in busy) dtm.GoOffline(true);
            _disposed = true;
            try
            {
                _record.Dispose();
                if (_created && !_saved) Frame.Database.DeleteProjectRecord(ProjectName);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Stand-in runtime: closing project '" + ProjectName + "': " + e.Message);
            }
            finally
            {
                Frame.Closed(this);
            }
        }

        private void Write(IDBRecord2 record, Action write)
        {
            UserInformation lockedBy;
            var locked = record.Lock(Frame.User, out lockedBy);
            if (!locked && !ReferenceEquals(lockedBy, Frame.User))
                throw new DBAdapterRecordLockException("A record of project '" + ProjectName + "' is locked by another user.");
            try
            {
                write();
            }
            finally
            {
                if (locked) record.Unlock();
            }
        }

        private void Progress(bool show, int percent, string message)
        {
            Events.OnProgress(this, new ProgressEventArgs { Show = show, Progress = Math.Max(0, Math.Min(100, percent)), Message = message });
        }
    }

    /// <summary>
    /// Named string attributes of a project, stored as &lt;CustomAttributes&gt;&lt;Attribute name&gt;value
    /// in the project record's custom attributes. Add with persistent = false keeps an attribute in
    /// memory only.
    /// </summary>
    internal sealed class CustomAttributes : ICustomAttributes
    {
        private readonly FrameProject _project;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly HashSet<string> _transient = new HashSet<string>(StringComparer.Ordinal);

        public CustomAttributes(FrameProject project, string xml)
        {
            _project = project;
            if (string.IsNullOrEmpty(xml)) return;
            foreach (var attribute in XElement.Parse(xml).Elements("Attribute"))
                _values[(string)attribute.Attribute("name")] = attribute.Value;
        }

        public bool Dirty { get; set; }

        public bool Exists(string name)
        {
            return _values.ContainsKey(name);
        }

        /// <summary>The value, or null for an attribute the project does not have.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                Add(name, value, !_transient.Contains(name));
            }
        }

        public void Add(string name, string value, bool persistent)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An attribute needs a name.", "name");
            _project.CheckWritable();
            _values[name] = value;
            if (persistent) _transient.Remove(name);
            else _transient.Add(name);
            Dirty = true;
        }

        public string ToXml()
        {
            return new XElement("CustomAttributes", _values.Where(v => !_transient.Contains(v.Key)).Select(v =>
                new XElement("Attribute", new XAttribute("name", v.Key), v.Value ?? string.Empty))).ToString(SaveOptions.DisableFormatting);
        }
    }
}

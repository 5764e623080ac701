// Part of the stand-in for the FDT container runtime: the runtime frame, through which the application opens files and projects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// The runtime frame of the stand-in: projects kept in a project file through the database
    /// adapter the application hands in, and the DTM catalogue of the stand-in DTMs.
    /// Typical use: OpenFile (or nothing, for a new file) → CreateProject / OpenProject → views work
    /// on the IFrameProject → IFrameProject.SaveProject → SaveFile / SaveFileAs → the view closes the
    /// project (IFrameProject.DisposeRequest) → CloseFile.
    /// </summary>
    public class RuntimeFrame : IRuntimeFrame
    {
        private readonly List<FrameProject> _projects = new List<FrameProject>();
        private readonly Dictionary<string, StandInBus> _buses = new Dictionary<string, StandInBus>(StringComparer.OrdinalIgnoreCase);
        private DtmCatalogData _catalog;
        private DtmCatalogData _installedTypes;
        private bool _fileOpen;

        public RuntimeFrame(IDBAdapter2 database, UserInformation user)
        {
            if (database == null) throw new ArgumentNullException("database");
            if (user == null) throw new ArgumentNullException("user");
            Database = database;
            User = user;
            EnvironmentProtocols = new List<string>();
            FileAccessMode = DataAccessModeEnum.ReadOnly;
        }

        public IDBAdapter2 Database { get; private set; }

        /// <summary>The user the frame opens projects and locks records for.</summary>
        public UserInformation User { get; private set; }

        /// <summary>
        /// Protocol names (see <see cref="StandInProtocols"/>) of the environment's communication
        /// channels: each becomes an ICommChannelNode root of the projects opened afterwards, and
        /// DTMs speaking it may then be added at the root.
        /// </summary>
        public IList<string> EnvironmentProtocols { get; private set; }

        /// <summary>The open project file, or null.</summary>
        public string FileName
        {
            get { return _fileOpen ? Database.FileName : null; }
        }

        /// <summary>How the file is open: ReadOnly/SharedRead (projects open read-only) or Exclusive.</summary>
        public DataAccessModeEnum FileAccessMode { get; private set; }

        /// <summary>The projects saved in the open file.</summary>
        public ReadOnlyCollection<string> ProjectNames
        {
            get { return Database.ProjectNames; }
        }

        public IEnumerable<IFrameProject> OpenProjects
        {
            get { return _projects.ToArray(); }
        }

        /// <summary>
        /// Opens a project file: Exclusive to write, ReadOnly (or SharedRead) to read only — e.g. when
        /// DBAdapter2.CheckProjectFile says ReadOnly. False when the file is no project file.
        /// </summary>
        public bool OpenFile(string fileName, DataAccessModeEnum accessMode)
        {
            if (_projects.Count > 0) throw new InvalidOperationException("Close the open projects before opening another file.");
            if (accessMode == DataAccessModeEnum.ReadWrite) accessMode = DataAccessModeEnum.Exclusive;
            _fileOpen = Database.Open(fileName, accessMode);
            FileAccessMode = _fileOpen ? accessMode : DataAccessModeEnum.ReadOnly;
            return _fileOpen;
        }

        /// <summary>Writes the saved state of all projects into the open file.</summary>
        public void SaveFile()
        {
            if (!IsFileWritable) throw new InvalidDataAccessModeException("No project file is open for writing.");
            Database.Save();
        }

        /// <summary>Writes all projects into a new file, which becomes the open file (writable).</summary>
        public void SaveFileAs(string fileName)
        {
            Database.SaveAs(fileName);
            _fileOpen = true;
            FileAccessMode = DataAccessModeEnum.Exclusive;
        }

        /// <summary>Closes the file; the adapter refuses while a project is open.</summary>
        public void CloseFile()
        {
            Database.Close();
            _fileOpen = false;
            FileAccessMode = DataAccessModeEnum.ReadOnly;
        }

        /// <summary>
        /// A new, empty project; it reaches the file with SaveProject and SaveFile (or SaveFileAs).
        /// The environment (the view the project is shown in: ProjectView, ProjectViewDialog) is what
        /// the project's DTMs ask for windows, dialogs and message boxes; without one they open none.
        /// </summary>
        public IFrameProject CreateProject(string projectName, IEnvironment environment = null)
        {
            if (_fileOpen && !IsFileWritable)
                throw new InvalidDataAccessModeException("The project file is open read-only; no project can be created in it.");
            var record = Database.CreateNewProjectRecord(projectName, User);
            return Add(new FrameProject(this, record, DataAccessModeEnum.ReadWrite, true) { Environment = environment });
        }

        /// <summary>Opens a project of the file, for writing when the file and the adapter allow it, else read-only.</summary>
        public IFrameProject OpenProject(string projectName, IEnvironment environment = null)
        {
            return OpenProject(projectName, IsFileWritable ? DataAccessModeEnum.ReadWrite : DataAccessModeEnum.ReadOnly, environment);
        }

        /// <summary>
        /// Opens a project of the file. When writing is asked for but refused (read-only file, or the
        /// project's write record is taken) it is opened read-only; while another user writes the
        /// project the adapter refuses even that (DBAdapterRecordAccessException). A project the
        /// frame already has open is returned as it is (with the environment, when one is given).
        /// </summary>
        public IFrameProject OpenProject(string projectName, DataAccessModeEnum accessMode, IEnvironment environment = null)
        {
            var open = _projects.FirstOrDefault(p => p.ProjectName == projectName);
            if (open != null)
            {
                if (environment != null) open.Environment = environment;
                return open;
            }
            UserInformation[] competitors = null;
            IProjectRecord2 record = null;
            var mode = DataAccessModeEnum.ReadOnly;
            if (accessMode > DataAccessModeEnum.SharedRead)
            {
                record = Database.GetProjectRecord(projectName, User, DataAccessModeEnum.ReadWrite, out competitors);
                if (record != null) mode = DataAccessModeEnum.ReadWrite;
            }
            if (record == null) record = Database.GetProjectRecord(projectName, User, DataAccessModeEnum.ReadOnly, out competitors);
            if (record == null)
            {
                var holders = competitors != null && competitors.Any(u => u != null && !ReferenceEquals(u, User));
                throw new DBAdapterRecordAccessException("The project '" + projectName + "' could not be opened"
                    + (holders ? ": another user has it open for writing." : "."));
            }
            return Add(new FrameProject(this, record, mode, false) { Environment = environment });
        }

        /// <summary>Deletes a project that is not open; saved projects leave the file with the next SaveFile.</summary>
        public void DeleteProject(string projectName)
        {
            if (_projects.Any(p => p.ProjectName == projectName))
                throw new InvalidOperationException("The project '" + projectName + "' is open.");
            Database.DeleteProjectRecord(projectName);
        }

        /// <summary>The catalogue of the stand-in DTMs, kept in the adapter's catalogue record.</summary>
        public IDTMCatalog GetDTMCatalog(DataAccessModeEnum accessMode, object filter)
        {
            return new DtmCatalog(Catalog);
        }

        internal bool IsFileWritable
        {
            get { return _fileOpen && FileAccessMode >= DataAccessModeEnum.ReadWrite; }
        }

        internal DtmCatalogData Catalog
        {
            get { return _catalog ?? (_catalog = DtmCatalogData.Load(Database, User)); }
        }

        /// <summary>
        /// The type information of a device type: from the catalogue, else from the installed
        /// stand-in types, else a placeholder for a DTM that is not installed.
        /// </summary>
        internal TypeInfoProvider TypeInfoOf(string deviceTypeId, out Icon icon)
        {
            if (_installedTypes == null)
                _installedTypes = DtmCatalogData.Parse(StandInDtmTypes.CatalogText(), StandInDtmTypes.All.ToDictionary(t => new Guid(t.Id), t => t.CreateIcon()));
            var entry = Catalog.Find(deviceTypeId) ?? _installedTypes.Find(deviceTypeId);
            icon = entry != null ? entry.DeviceIcon : null;
            if (entry != null) return TypeInfoProvider.Create(entry);
            return new Fdt2TypeInfoProvider
            {
                Name = "Not installed (" + deviceTypeId + ")", DeviceTypeId = deviceTypeId, SupportedFDTVersion = FDTVersion.FdtVersion2,
                Classifications = new Fdt.Dtm.DeviceClassification[0], HelpInfos = new HelpInfo[0],
                RequiredProtocols = new Fdt.BusCategory[0], SupportedProtocols = new Fdt.BusCategory[0],
            };
        }

        /// <summary>
        /// The bus behind a channel (key: parent DTM or environment node id and channel id), made
        /// when first asked for and kept while the frame runs: the devices on it keep their values.
        /// </summary>
        internal StandInBus Bus(string key, Func<StandInBus> create)
        {
            lock (_buses)
            {
                StandInBus bus;
                if (!_buses.TryGetValue(key, out bus)) _buses[key] = bus = create();
                return bus;
            }
        }

        internal void SaveFileAfterProjectSave()
        {
            if (IsFileWritable) Database.Save();
        }

        internal void Closed(FrameProject project)
        {
            _projects.Remove(project);
        }

        private IFrameProject Add(FrameProject project)
        {
            _projects.Add(project);
            return project;
        }
    }
}

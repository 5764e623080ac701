/*
 * Holds one ProjectItem per project name: the items are loaded from the project identities of the
 * current IDataManager on Open, and CreateProject adds more. Reads, saves, save-as and deletes all
 * walk this dictionary under _projectsLock. The per-item work (create, open, save, delete) is done
 * by ProjectItem against whichever data manager is current at the time of the call.
 */
using System.Collections.Generic;
using System.Linq;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    /// Keeps the project list by name in memory. Deletes of stored projects are held back until the
    /// next save or flush; closing the file or opening another drops them with the list.
    /// </summary>
    internal class ProjectManager
    {
        public List<string> ProjectNames
        {
            get
            {
                lock (_projectsLock)
                {
                    // Lists only items already stored in the database, so a project created but
                    // not yet saved is missing here although ProjectExists reports it; the result
                    // is a new list.
                    return _projects.Values.Where(item => item.InDatabase).Select(item => item.Name).ToList();
                }
            }
        }

        public bool HasOpenedProject
        {
            get
            {
                lock (_projectsLock)
                {
                    return _projects.Values.Any(item => item.Opened);
                }
            }
        }

        public string BulkDataPath { get; set; }

        public List<string> SupportProjectNames
        {
            get
            {
                lock (_projectsLock)
                {
                    // Only the major version is compared. Example: with support set to 2.0, a
                    // stored 2.9 project is listed and a 3.0 project is not.
                    return _projects.Values.Where(item => item.MajorVersion <= majorVersion && item.InDatabase).Select(item => item.Name).ToList();
                }

            }
        }
        public ProjectManager()
        {
            _projectsLock = new object();
            _projects = new Dictionary<string, ProjectItem>();
            _delayDeleteProjects = new List<ProjectItem>();
        }
        /// <summary>
        /// LoadProjectList passes BulkDataPath to each item, so BulkDataPath must be set before
        /// Open.
        /// </summary>
        public void Open(IDataManager dataManager)
        {
            _dataManager = dataManager;

            LoadProjectList();
        }
        public void Close()
        {
            _dataManager = null;

            lock (_projectsLock)
            {
                _projects.Clear();
                _delayDeleteProjects.Clear();
            }
        }
        /// <summary>
        /// Must run before SaveProjectsAs, while _dataManager still refers to the source, because
        /// SaveProjectsAs replaces it with the target.
        /// </summary>
        public void LoadProjectsForSaveAs()
        {

            lock (_projectsLock)
            {
                foreach (var projectItem in _projects.Values)
                {
                    projectItem.LoadForSaveAs(_dataManager);
                }
            }
        }
        public void SaveProjects()
        {

            lock (_projectsLock)
            {
                // Pending deletes run before the saves. A name that was deleted and then created
                // again is in both lists, and this order removes the old stored project before the
                // new one is written.
                foreach (var projectItem in _delayDeleteProjects)
                {
                    projectItem.Delete(_dataManager);
                }
                _delayDeleteProjects.Clear();

                foreach (ProjectItem projectItem in _projects.Values)
                {
                    projectItem.Save(_dataManager);
                }
            }
        }
        public void FlushSingleProject(string name)
        {

            lock (_projectsLock)
            {
                // A pending delete for the name takes priority: it runs, and the call ends without
                // saving an item recreated under that name.
                var project = _delayDeleteProjects.Where(it => it.Name == name).FirstOrDefault();
                if (project != null)
                {
                    project.Delete(_dataManager);
                    _delayDeleteProjects.Remove(project);
                }
                else if (_projects.ContainsKey(name))
                {
                    var projectItem = _projects[name];
                    projectItem.Save(_dataManager);
                }
            }

        }
        public void SaveProjectsAs(IDataManager dataManager)
        {
            _dataManager = dataManager;

            lock (_projectsLock)
            {
                // Pending deletes are dropped because the target receives only the items still in
                // the dictionary; _dataManager now points at the target for all later calls.
                _delayDeleteProjects.Clear();

                foreach (ProjectItem projectItem in _projects.Values)
                {
                    projectItem.SaveAs(_dataManager);
                }
            }
        }
        public bool ProjectExists(string name)
        {

            lock (_projectsLock)
            {
                return _projects.ContainsKey(name);
            }
        }
        public bool ProjectOpened(string name)
        {

            lock (_projectsLock)
            {
                return _projects.ContainsKey(name) && _projects[name].Opened;
            }
        }
        public ProjectRecord2 CreateProject(string name, UserInformation userInformation)
        {
            ProjectItem projectItem;
            lock (_projectsLock)
            {
                projectItem = new ProjectItem(name, BulkDataPath,majorVersion,minorVersion);
                // Dictionary.Add throws ArgumentException if the name is already in use. The item
                // takes the version numbers set through SetSupportProjectVersion, and Create runs
                // outside the lock.
                _projects.Add(name, projectItem);
            }
            return projectItem.Create(userInformation);
        }
        public ProjectRecord2 OpenProject(string name, UserInformation userInformation, DataAccessModeEnum dataAccessMode, out UserInformation[] competitiveUser)
        {
            ProjectItem item;
            lock (_projectsLock)
            {
                // An unknown name throws System.Collections.Generic.KeyNotFoundException from the
                // indexer, not the KeyNotFoundException of this library's Exceptions namespace.
                item = _projects[name];
            }
            return item.Open(_dataManager, userInformation, dataAccessMode, out competitiveUser);
        }
        public void DeleteProject(string name)
        {
            ProjectItem projectItem;

            lock (_projectsLock)
            {
                projectItem = _projects[name];
                if (projectItem.InDatabase)
                {
                    _delayDeleteProjects.Add(projectItem);
                }
                else
                {
                    projectItem.Delete(_dataManager);
                }
                // The item leaves the dictionary at once in both cases, so ProjectExists turns
                // false and the name can be created again before the next save.
                _projects.Remove(name);
            }
        }
        public void OnDbConnectionClosed()
        {
            lock (_projectsLock)
            {
                foreach (var item in _projects)
                {
                    item.Value.OnDbConnectionClosed();
                }
            }
        }
        public void SetSupportProjectVersion(int majorVersion, int minorVersion)
        {
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
        }
        private void LoadProjectList()
        {

            lock (_projectsLock)
            {
                _projects.Clear();
                _delayDeleteProjects.Clear();
                IEnumerable<ProjectIdentity> idList = _dataManager.Projects;
                // A null project list from the data manager leaves the dictionary empty; two
                // identities with the same name would make Add throw.
                if (idList == null)
                {
                    return;
                }
                foreach (ProjectIdentity id in idList)
                {
                    _projects.Add(id.Name, new ProjectItem(id, BulkDataPath));
                }
            }
        }

        public void DeleteNotInDatabaseProject(string projectName)
        {

            lock (_projectsLock)
            {
                var projectItem = _projects[projectName];
                // A stored project is left untouched and stays in the list; an unknown name throws
                // from the indexer.
                if (!projectItem.InDatabase)
                {
                    projectItem.Delete(_dataManager);
                    _projects.Remove(projectName);
                }
            }
        }

        private IDataManager _dataManager;
        private readonly Dictionary<string, ProjectItem> _projects;
        private readonly object _projectsLock;
        private readonly List<ProjectItem> _delayDeleteProjects;
		/// <summary>
		/// The supported version is 1.1 until SetSupportProjectVersion is called.
		/// </summary>
		private int majorVersion = 1;
		private int minorVersion = 1;

    }
}

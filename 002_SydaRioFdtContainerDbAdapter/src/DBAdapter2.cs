using System;
using System.Collections.Generic;
using System.Linq;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Collections.ObjectModel;
using SydaRio.FdtContainer.DbAdapter.FileOperation;


namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    /// Provides access to the project database file.
    /// </summary>
    /// <remarks>
    /// <para>
    /// SaveAs will store all of the project's data. 
    /// </para>
    /// </remarks>
    /// <seealso cref="T:FDTContainer.OEMFDTContainer.Runtime.IDBAdapter2"/>
    public sealed class DBAdapter2 : IDBAdapter2, IDisposable
    {
        /// <summary>
        /// Location handed to the catalog record, which is created lazily on the first
        /// GetDtmCatalogRecord call and then reused.
        /// </summary>
        private readonly string _dtmCatalogLocation;
        /// <summary>
        /// One manager outlives every database file this adapter opens, so project state survives
        /// CloseDbConnection until Close is called.
        /// </summary>
        private readonly ProjectManager _projects;
        private IDTMCatalogRecord2 _dtmCatalogRecord;
        /// <summary>
        /// Null whenever no database file is open; Save, FlushProject and GetProjectRecord test
        /// this field to decide whether a file is open.
        /// </summary>
        private IDbFile _databaseFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FDTContainer.OEMFDTContainer.Runtime.DBAdapter2"/> class. Create a new DBAdapter for the project file <paramref name="dtmCatalogLocation"/>.
        /// </summary>
        /// <param name="dtmCatalogLocation">The location of the DBAdapter2 project file specified by the Container.</param>
        public DBAdapter2(string dtmCatalogLocation)
        {
            _dtmCatalogLocation = dtmCatalogLocation;
            _projects = new ProjectManager();
        }

        /// <summary>
        /// Gets the database name.
        /// </summary>
        /// <value>The database name.</value>
        public string FileName { get; private set; }

        #region Project related methods

        /// <summary>
        /// Gets the project names in the open database.
        /// </summary>
        /// <value>The project names in the open database.</value>
        public ReadOnlyCollection<string> ProjectNames
        {
            get
            {
                return _projects.ProjectNames.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets absolute path on hard drive where the bulk data files (derived from <see cref="T:System.IO.Stream"/>) are stored.
        /// </summary>
        /// <value>The bulk data path.</value>
        /// <exception cref="T:System.ArgumentException">
        /// the location of bulk data file is not a absolute path.
        /// </exception>
        public string BulkDataPath
        {
            get { return _projects.BulkDataPath; }
            set
            {
                // A null or empty value clears the bulk data path instead of being rejected, so
                // empty is stored as null.
                if (string.IsNullOrEmpty(value))
                {
                    _projects.BulkDataPath = null;
                    return;
                }
                // Only rooted paths are accepted; a relative path would resolve against whatever
                // the current directory happens to be.
                if (!Path.IsPathRooted(value))
                {
                    throw new ArgumentException("The bulk data path should be a absolute path.");
                }
                _projects.BulkDataPath = value;
            }
        }

        /// <summary>
        /// Gets the supported project names.
        /// </summary>
        /// <value>The supported project names.</value>
        public ReadOnlyCollection<string> SupportProjectNames
        {
            get { return _projects.SupportProjectNames.AsReadOnly(); }
        }
        #endregion

        /// <summary>
        /// Check if the specified database is valid.
        /// </summary>
        /// <param name="databaseFile">The database file name.</param>
        /// <returns></returns>
        public static ProjectFileState CheckProjectFile(string databaseFile)
        {
            // The file operation is disposed as soon as the state is read, so checking a file
            // leaves no connection open.
            using (IDbFile dbFile = DbFileFactory.CreateDbFileOperation(databaseFile))
            {
                return dbFile.GetProjectFileState();
            }
        }

        #region DBAdapter lifetime related methods.

        /// <summary>
        /// Opens the specified project file.
        /// </summary>
        /// <param name="databaseFile">The database file.</param>
        /// <param name="dataAccessMode">The access mode.</param>
        /// <returns><see langword="true"/> if the database file is successfully opened, otherwise <see langword="false"/>.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="databaseFile"/> parameter is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// The <paramref name="databaseFile"/> parameter has zero-length.
        /// </exception>
        /// <exception cref="T:SydaRio.FdtContainer.DbAdapter.Exceptions.ProjectFileNotFoundException">
        /// Cannot find the specified project file '{ 0 }'.
        /// </exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// Access denied
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// Read/Write mode is not supported by this DBAdapter implementation.
        /// </exception>
        public bool Open(string databaseFile, DataAccessModeEnum dataAccessMode)
        {
            if (string.IsNullOrEmpty(databaseFile))
            {
                // Null and empty are told apart so the caller gets ArgumentNullException for null
                // and ArgumentException for "".
                if (databaseFile == null)
                    throw new ArgumentNullException("databaseFile");
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionProjectFileNameShouldNotBeEmpty, "databaseFile");
            }
            // Read/write access is refused outright; only the other access modes reach OpenDbFile.
            if (dataAccessMode == DataAccessModeEnum.ReadWrite)
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionReadWriteModeNotSupported, "dataAccessMode");
            // Existence is checked before the file is opened, so a missing file surfaces as
            // ProjectFileNotFoundException.
            if (!File.Exists(databaseFile))
                throw new ProjectFileNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Cannot find the specified project file '{0}'.", databaseFile));

            return OpenDbFile(databaseFile, dataAccessMode);
        }

        /// <summary>
        /// Load all the data and disconnect from database.
        /// </summary>
        public void LoadAllDataAndDisconnectDb()
        {
            if (_databaseFile != null)
            {
                // Project data is loaded into memory before the connection is dropped; once
                // disconnected, nothing more can be read from the file.
                _projects.LoadProjectsForSaveAs();
            }
            CloseDbConnection();
        }

        /// <summary>
        /// Saves the database.
        /// </summary>
        /// <exception cref="T:ProjectFileNotOpenedException">
        /// Database is not opened.
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs, such as the specified file cannot be found.
        /// </exception>
        public void Save()
        {
            if (_databaseFile == null)
            {
                throw new ProjectFileNotOpenedException(DbAdapterResource.ProjectFileNotOpenedExceptionProjectFileNotOpened);
            }
            // Projects are written through the connection first, and only then is the file itself
            // saved; the reverse order would save the file without the latest project data.
            _projects.SaveProjects();
            _databaseFile.SaveFile();
        }

        /// <summary>
        /// Save the project and its data.<para>If the project has been removed from db, the project
        /// will be added as a new one.</para> 
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <exception cref="T:IOException">
        /// There was an I/O failure while writing the project to the database file.
        /// </exception>
        /// <exception cref="T:ProjectFileNotOpenedException">
        /// Database is not opened.
        /// </exception>
        public void FlushProject(string projectName)
        {
            if (_databaseFile == null)
            {
                throw new ProjectFileNotOpenedException(DbAdapterResource.ProjectFileNotOpenedExceptionProjectFileNotOpened);
            }
            // If the project was removed from the database, flushing adds it back as a new
            // project, as the summary states.
            _projects.FlushSingleProject(projectName);
            _databaseFile.SaveFile();
        }

        /// <summary>
        /// Duplicates the database to another file and makes that file the open database. The original file remains 
        /// as you last saved it.
        /// </summary>
        /// <param name="databaseFile">The name of the new database file.</param>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs.
        /// </exception>
        /// <exception cref="T:ArgumentException">
        /// The parameter <paramref name="databaseFile"/> is zero-length string.
        /// </exception>
        /// <exception cref="T:ArgumentNullException">
        /// The parameter <paramref name="databaseFile"/> is null string.
        /// </exception>
        public void SaveAs(string databaseFile)
        {
            if (string.IsNullOrEmpty(databaseFile))
            {
                if (databaseFile == null)
                    throw new ArgumentNullException("databaseFile");
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionProjectFileNameShouldNotBeEmpty, "databaseFile");
            }
            if (_databaseFile != null)
            {
                // Everything must be loaded into memory while the old file is still connected,
                // because the old connection is closed next and the new file starts empty.
                _projects.LoadProjectsForSaveAs();
                // The old file is closed without being saved, so it keeps the contents from its
                // last save.
                CloseDbConnection();
            }
            // With no file open, SaveAs still creates a new file and writes the projects held in
            // memory.
            CreateNewDbFile(databaseFile);
            // The in-memory projects are written to the new file's connection, which becomes the
            // open database.
            _projects.SaveProjectsAs(_databaseFile.DbConnection);
            _databaseFile.SaveFile();
        }

        /// <summary>
        /// Closes this DBAdapter.
        /// </summary>
        /// <exception cref="ProjectNotClosedException">
        /// Not all projects are closed.
        /// </exception>
        public void Close()
        {
            // Closing while any project is open is refused, so an open project is never left
            // without a database.
            if (_projects.HasOpenedProject)
                throw new ProjectNotClosedException(DbAdapterResource.ProjectNotClosedExceptionCannotCloseAdapterWhenProjectOpened);
            // Project state is reset before the connection is released.
            _projects.Close();
            CloseDbConnection();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the connection is released here; unlike Close, the project manager is not reset
            // and open projects are not checked.
            CloseDbConnection();
        }

        #endregion

        #region Record and Table related methods.

        /// <summary>
        /// Gets the DTM catalog record.
        /// </summary>
        /// <returns></returns>
        IDTMCatalogRecord2 IDBAdapter2.GetDtmCatalogRecord()
        {
            // Created on the first call and cached; later calls return the same instance.
            return _dtmCatalogRecord ?? (_dtmCatalogRecord = new DTMCatalogRecord(_dtmCatalogLocation));
        }

        /// <summary>
        /// Create an entry in the project record table.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="userInformation">The user information.</param>
        /// <returns></returns>
        /// <exception cref="T:System.ArgumentException">
        /// The parameter <paramref name="projectName"/> is zero-length string.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// The parameter is null.
        /// </exception>
        IProjectRecord2 IDBAdapter2.CreateNewProjectRecord(string projectName, UserInformation userInformation)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                if (projectName == null)
                    throw new ArgumentNullException("projectName");
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionProjectNameShouldNotBeEmpty, "projectName");
            }
            if (userInformation == null)
            {
                throw new ArgumentNullException("userInformation");
            }
            // Project names must be unique; a duplicate name is rejected before anything is
            // created.
            if (_projects.ProjectExists(projectName))
            {
                throw new ProjectAlreadyExistException(DbAdapterResource.ProjectAlreadyExistExceptionProjectWithGivenNameAlreadyExist);
            }
            return _projects.CreateProject(projectName, userInformation);
        }

        /// <summary>
        /// Gets the project record specified by project name <paramref name="projectName"/>.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="userInformation">The user information.</param>
        /// <param name="dataAccessMode">The data access mode.</param>
        /// <param name="competitiveUser">[out]The conflict user.</param>
        /// <returns></returns>
        /// <exception cref="T:ArgumentException">
        /// The parameter <paramref name="projectName"/> is zero-length string.
        /// </exception>
        /// <exception cref="T:ArgumentNullException">
        /// The parameter is <see langword="null"/>.
        /// </exception>
        IProjectRecord2 IDBAdapter2.GetProjectRecord(string projectName, UserInformation userInformation, DataAccessModeEnum dataAccessMode, out UserInformation[] competitiveUser)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                if (projectName == null)
                    throw new ArgumentNullException("projectName");
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionProjectNameShouldNotBeEmpty, "projectName");
            }
            if (userInformation == null)
            {
                throw new ArgumentNullException("userInformation");
            }
            // With no file open the caller sees ProjectNotExistException; the not-opened cause is
            // kept as the inner exception.
            if (_databaseFile == null)
            {
                ProjectFileNotOpenedException inner =
                    new ProjectFileNotOpenedException(DbAdapterResource.ProjectFileNotOpenedExceptionProjectFileNotOpened);
                throw new ProjectNotExistException(DbAdapterResource.ProjectFileNotOpenedExceptionProjectFileNotOpened, inner);
            }
            if (!_projects.ProjectExists(projectName))
            {
                throw new ProjectNotExistException(DbAdapterResource.ProjectNotExistExceptionProjectWithGivenNameNotExist);
            }
            // Asking for more access than the file was opened with yields null rather than an
            // exception, and competitiveUser is set to null.
            if (dataAccessMode > _databaseFile.DbConnection.AccessMode)
            {
                competitiveUser = null;
                return null;
            }
            // On success the manager fills competitiveUser with the conflicting users.
            return _projects.OpenProject(projectName, userInformation, dataAccessMode, out competitiveUser);
        }

        /// <summary>
        /// Deletes the project record.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The parameter is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// The parameter <paramref name="projectName"/> is zero-length string.
        /// </exception>
        void IDBAdapter2.DeleteProjectRecord(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                if (projectName == null)
                    throw new ArgumentNullException("projectName");
                throw new ArgumentException(DbAdapterResource.ArgumentExceptionProjectNameShouldNotBeEmpty, "projectName");
            }
            if (!_projects.ProjectExists(projectName))
            {
                throw new ProjectNotExistException(DbAdapterResource.ProjectNotExistExceptionProjectWithGivenNameNotExist);
            }
            // Open projects cannot be deleted; they must be closed first.
            if (_projects.ProjectOpened(projectName))
            {
                throw new ProjectNotClosedException(DbAdapterResource.ProjectNotClosedExceptionCannotDeleteOpenedProject);
            }
            _projects.DeleteProject(projectName);
        }

        /// <summary>
        /// Sets the support project version.
        /// </summary>
        /// <param name="majorVersion">The major version.</param>
        /// <param name="minorVersion">The minor version.</param>
        public void SetSupportProjectVersion(int majorVersion, int minorVersion)
        {
            _projects.SetSupportProjectVersion(majorVersion, minorVersion);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates a new DB file.
        /// </summary>
        /// <param name="databaseFile">The database file.</param>
        private void CreateNewDbFile(string databaseFile)
        {
            FileName = databaseFile;
            // The current file is not closed here; callers close it first, as SaveAs does.
            _databaseFile = DbFileFactory.CreateDbFileOperation(databaseFile);
            _databaseFile.CreateNew();
        }

        /// <summary>
        /// Opens the DB file.
        /// </summary>
        /// <param name="databaseFile">The database file.</param>
        /// <param name="dataAccessMode">The data access mode.</param>
        private bool OpenDbFile(string databaseFile, DataAccessModeEnum dataAccessMode)
        {
            // Any previously open file is released before the new one replaces it, so the old
            // connection is not left open.
            CloseDbConnection();
            FileName = databaseFile;
            _databaseFile = DbFileFactory.CreateDbFileOperation(databaseFile);
            bool retVal = _databaseFile.OpenFile(dataAccessMode);
            // Projects are bound to the connection only when the open succeeds; on failure
            // FileName and _databaseFile still point at the new file.
            if (retVal)
            {
                _projects.Open(_databaseFile.DbConnection);
            }
            return retVal;
        }

        /// <summary>
        /// Closes the DB connection.
        /// </summary>
        private void CloseDbConnection()
        {
            if (_databaseFile != null)
            {
                _databaseFile.Dispose();
                _databaseFile = null;
                // The manager is notified only after the file is disposed and the field is
                // cleared, and only when a file was actually open.
                _projects.OnDbConnectionClosed();
            }
        }

        #endregion

        /// <summary>
        /// Unlike DeleteProjectRecord, this runs without checking the name for null or empty and
        /// removes the project through DeleteNotInDatabaseProject.
        /// </summary>
        public void DeleteNotInDatabaseProjectRecord(string projectName)
        {
            if (!_projects.ProjectExists(projectName))
            {
                throw new ProjectNotExistException(DbAdapterResource.ProjectNotExistExceptionProjectWithGivenNameNotExist);
            }
            if (_projects.ProjectOpened(projectName))
            {
                throw new ProjectNotClosedException(DbAdapterResource.ProjectNotClosedExceptionCannotDeleteOpenedProject);
            }
            _projects.DeleteNotInDatabaseProject(projectName);
        }
    }
}

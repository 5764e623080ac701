/*
 * Tracks one workspace through its lifecycle and hands out ProjectRecord2 instances that hold its
 * data for each user. A private state machine drives every operation: WaitToCreate becomes
 * MemoryOnly on the first record, MemoryOnly becomes DbOnly or DbAndMemory on save, DbOnly becomes
 * DbAndMemory when a record is created and returns when the last one is removed, a closed
 * connection turns DbAndMemory into MemoryOnly, and Delete ends in Deleted. _records, guarded by
 * _recordsLock, holds user records plus user-less temporary records used for Save As. The
 * IDataManager passed to each call performs the actual loads and database writes.
 */
using System.Collections.Generic;
using System.Linq;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    ///     维持一个workspace的状态。
    /// </summary>
    class ProjectItem
    {
        private readonly ProjectIdentity _projectIdentity;
        private readonly List<ProjectRecord2> _records;
        private readonly object _recordsLock;
        private readonly string _bulkDataPath;
        /// <summary>
        /// Selects which operations are allowed; the States enum below documents each value.
        /// </summary>
        private States _state;

        /// <summary>
        ///     要求workspace存在于数据库中。
        /// </summary>
        public ProjectItem(ProjectIdentity projectIdentity, string bulkDataPath)
        {
            _projectIdentity = projectIdentity;
            _bulkDataPath = bulkDataPath;
            // The identity already exists in the database, so the item starts as DbOnly and needs
            // Open before it has any record.
            _state = States.DbOnly;
            _records = new List<ProjectRecord2>();
            _recordsLock = new object();
        }

        /// <summary>
        ///     新建workspace。
        /// </summary>
        public ProjectItem(string name, string bulkDataPath, int majorVersion, int minorVersion)
        {
            _projectIdentity = new ProjectIdentity(name, majorVersion, minorVersion);
            _bulkDataPath = bulkDataPath;
            // Nothing exists in the database yet; Create gives the first record, and a later Save
            // creates the project there.
            _state = States.WaitToCreate;
            _records = new List<ProjectRecord2>();
            _recordsLock = new object();
        }

        /// <summary>
        ///     Workspace的名称。
        /// </summary>
        public string Name
        {
            get { return _projectIdentity.Name; }
        }

        /// <summary>
        ///     判断是否该project的任何一个record已经被打开。
        /// </summary>
        public bool Opened
        {
            get
            {
                bool result;
                lock (_recordsLock)
                {
                    // Temporary Save As records carry a null user, so they do not make the project
                    // count as opened.
                    result = _records.Any(r => r.User != null);
                }
                return result;
            }
        }

        /// <summary>
        ///     该workspace是否存在于数据库中。
        /// </summary>
        public bool InDatabase
        {
            get { return _state == States.DbOnly || _state == States.DbAndMemory; }
        }

        /// <summary>
        ///     主版本。
        /// </summary>
        public int MajorVersion
        {
            get { return _projectIdentity.MajorVersion; }
        }

        /// <summary>
        ///     副版本。
        /// </summary>
        public int MinorVersion
        {
            get { return _projectIdentity.MinorVersion; }
        }

        /// <summary>
        ///     新建workspace。
        /// </summary>
        public ProjectRecord2 Create(UserInformation userInformation)
        {
            if (_state != States.WaitToCreate)
            {
                throw new System.InvalidOperationException("Cannot perform Create on an exist project.");
            }

            // Create always asks for ReadWrite, and CreateNewRecord moves the state to MemoryOnly,
            // so a second Create throws.
            return CreateNewRecord(userInformation, DataAccessModeEnum.ReadWrite);
        }

        /// <summary>
        ///     载入或打开workspace。
        /// </summary>
        public ProjectRecord2 Open(IDataManager dataManager, UserInformation userInformation, DataAccessModeEnum dataAccessMode,
            out UserInformation[] competitiveUser)
        {
            // A refusal returns null and fills competitiveUser with the current holders, or leaves
            // it null when nobody has the project open. The check and the new record share one
            // lock, so two opens at the same time cannot both pass it.
            ProjectRecord2 record;
            lock (_recordsLock)
            {
                if (!OpenAccessValid(userInformation, dataAccessMode, out competitiveUser))
                {
                    return null;
                }

                // For a MemoryOnly project CreateNewRecord throws because the project has not been
                // saved; from DbOnly it moves the state to DbAndMemory.
                record = CreateNewRecord(userInformation, dataAccessMode);
            }
            try
            {
                // Loading runs outside the lock, so the record is already listed for other callers
                // while its data is read.
                dataManager.LoadProject(record, false);
            }
            catch (OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception)
            {
                lock (_recordsLock)
                {
                    // The failed record is taken out of the list before it is disposed, so Opened
                    // and later access checks stop counting it; exceptions of other types
                    // propagate unchanged.
                    _records.Remove(record);
                }
                record.Dispose();
                return null;
            }
            return record;
        }

        /// <summary>
        ///     另存为前确保各种数据载入，来确保另存为执行正确。
        /// </summary>
        public void LoadForSaveAs(IDataManager dataManager)
        {
            // Makes sure some record holds all project data before SaveAs: a user-less ReadOnly
            // record is loaded when there is no writable record, an existing writable record has
            // all its data loaded, and MemoryOnly needs no loading.
            switch (_state)
            {
                case States.WaitToCreate:
                case States.DbOnly:
                    // From WaitToCreate the temporary record moves the state to MemoryOnly through
                    // CreateNewRecord; from DbOnly it moves it to DbAndMemory.
                    CreateTemporaryRecordForSaveAs(dataManager);
                    break;
                case States.DbAndMemory:
                    var record = GetTheSaveRecord();
                    if (record == null)
                    {
                        CreateTemporaryRecordForSaveAs(dataManager);
                    }
                    else
                    {
                        dataManager.LoadAllProjectData(record);
                    }
                    break;
                case States.Deleted:
                    throw new System.InvalidOperationException("Cannot operate deleted project.");
                case States.MemoryOnly:
                    break;
            }
        }

        /// <summary>
        ///     保存数据到数据库。
        /// </summary>
        public void Save(IDataManager dataManager)
        {
            // DbOnly has no case here, so Save does nothing when no record is open.
            switch (_state)
            {
                case States.WaitToCreate:
                    throw new System.InvalidOperationException("Please invoke Create first.");
                case States.MemoryOnly:
                    dataManager.CreateProject(_projectIdentity);
                    SaveProject(dataManager, true);
                    CleanUpTemporaryRecords();
                    // The new state follows the records left after cleanup: a user still holding
                    // the ReadWrite record leaves one record and gives DbAndMemory, while no
                    // remaining records give DbOnly.
                    _state = _records.Count == 0 ? States.DbOnly : States.DbAndMemory;
                    break;
                case States.DbAndMemory:
                    // Only a writable record is saved; with just ReadOnly records open,
                    // SaveProject finds none and writes nothing.
                    SaveProject(dataManager, false);
                    break;
                case States.Deleted:
                    throw new System.InvalidOperationException("Cannot operate deleted project.");
            }
        }

        /// <summary>
        ///     另存为。
        /// </summary>
        public void SaveAs(IDataManager dataManager)
        {
            switch(_state)
            {
                case States.WaitToCreate:
                    throw new System.InvalidOperationException("Please invoke Create first.");
                case States.MemoryOnly:
                    dataManager.CreateProject(_projectIdentity);
                    SaveProject(dataManager, true);
                    CleanUpTemporaryRecords();
                    _state = _records.Count == 0 ? States.DbOnly : States.DbAndMemory;
                    break;
                case States.DbOnly:
                    // SaveAs from DbOnly first needs LoadForSaveAs, which creates and loads the
                    // record to save and moves the state to DbAndMemory.
                    throw new System.InvalidOperationException("Please invoke Load For Save As first.");
                case States.DbAndMemory:
                    // The project is created under the same identity, and then the writable
                    // record, or otherwise the temporary one from LoadForSaveAs, is saved with
                    // saveAs set.
                    dataManager.CreateProject(_projectIdentity);
                    SaveProject(dataManager, true);
                    CleanUpTemporaryRecords();
                    _state = _records.Count == 0 ? States.DbOnly : States.DbAndMemory;
                    break;
                case States.Deleted:
                    throw new System.InvalidOperationException("Cannot operate deleted project.");
            }
        }

        /// <summary>
        ///     从数据库中删除workspace。
        /// </summary>
        public void Delete(IDataManager dataManager)
        {
            switch (_state)
            {
                case States.WaitToCreate:
                    throw new System.InvalidOperationException("Cannot delete a not created project.");
                case States.DbOnly:
                    dataManager.DeleteProject(_projectIdentity);
                    _state = States.Deleted;
                    break;
                case States.MemoryOnly:
                    // Delete refuses while the first listed record still has a user; otherwise
                    // only the in-memory records are dropped and no database call is made.
                    if (_records[0].User != null)
                    {
                        throw new System.InvalidOperationException("Cannot delete a not closed project.");
                    }
                    _records.Clear();
                    _state = States.Deleted;
                    break;
                case States.DbAndMemory:
                    throw new System.InvalidOperationException("Cannot delete a not closed project.");
                case States.Deleted:
                    throw new System.InvalidOperationException("Cannot operate deleted project.");
            }
        }

        public void OnDbConnectionClosed()
        {
            // After the connection closes, the open data counts as memory-only, so a later Save
            // goes through the MemoryOnly path and creates the project again.
            if (_state == States.DbAndMemory)
            {
                _state = States.MemoryOnly;
            }
        }

        private void HandleProjectRecord2Disposing(ProjectRecord2 record)
        {
            // Unsubscribing first keeps the handler from running twice for the same record.
            record.Disposing -= HandleProjectRecord2Disposing;
            DisposeRecord(record);
        }

        /// <summary>
        ///     只有ReadOnly的record可以同时打开多个，而这种record最多只允许打开一个ReadWrite的record。
        /// </summary>
        private bool OpenAccessValid(UserInformation userInformation, DataAccessModeEnum accessMode, out UserInformation[] competitiveUsers)
        {
            // When no listed record has a user, any mode is allowed, even with user-less temporary
            // records present.
            if (!Opened)
            {
                competitiveUsers = null;
                return true;
            }

            lock (_recordsLock)
            {
                // Every listed record's user is reported, including null entries for temporary
                // records.
                competitiveUsers = _records.Select(r => r.User).ToArray();
                var writeRecords = _records.Where(r => r.AccessMode == DataAccessModeEnum.ReadWrite).ToList();
                // The writer is matched by reference, so only the same UserInformation object
                // counts as the same user. Example: if A holds ReadWrite, B asking for ReadOnly is
                // refused with [A], and A asking again for ReadOnly passes.
                if (writeRecords.Count != 0 && !ReferenceEquals(writeRecords[0].User, userInformation))
                {
                    return false;
                }
                // Example: with two ReadOnly holders and no writer, C asking for ReadWrite passes
                // the first check and is refused here.
                if (accessMode == DataAccessModeEnum.ReadWrite && _records.Count != 0)
                {
                    return false;
                }
    
                return true;
            }
        }

        /// <summary>
        ///     只有ReadOnly的record可以同时打开多个，而这种record最多只允许打开一个ReadWrite的record。
        /// </summary>
        private ProjectRecord2 CreateNewRecord(UserInformation userInformation, DataAccessModeEnum accessMode)
        {
            switch (_state)
            {
                // The first record of a new project moves it to MemoryOnly and opening a DbOnly
                // project moves it to DbAndMemory; DbAndMemory has no case and keeps its state.
                case States.WaitToCreate:
                    _state = States.MemoryOnly;
                    break;
                case States.MemoryOnly:
                    throw new System.InvalidOperationException("The project has not saved yet.");
                case States.DbOnly:
                    _state = States.DbAndMemory;
                    break;
                case States.Deleted:
                    throw new System.InvalidOperationException("Cannot operate deleted project.");
            }

            var record = new ProjectRecord2(_projectIdentity, userInformation, accessMode, _bulkDataPath);
            try
            {
                record.Disposing += HandleProjectRecord2Disposing;
                lock (_recordsLock)
                {
                    _records.Add(record);
                }

                // Ownership passes to the list only once subscription and insertion have both
                // succeeded; clearing the local means the finally block disposes the record only
                // if one of those steps throws.
                var theRecord = record;
                record = null;
                return theRecord;
            }
            finally
            {
                if (record != null)
                {
                    record.Dispose();
                }
            }
        }

        /// <summary>
        ///     即使多个ReadOnly的record同时打开，关闭时也没有影响，因为他们是完全等同且独立的。
        /// </summary>
        private void DisposeRecord(ProjectRecord2 record)
        {
            switch (_state)
            {
                case States.WaitToCreate:
                        throw new System.InvalidOperationException("Dispose a not created record");
                case States.MemoryOnly:
                    // In MemoryOnly the record stays listed and only its user is detached, so its
                    // data remains available for the first Save.
                    record.DetachUser();
                    break;
                case States.DbOnly:
                    throw new System.InvalidOperationException("Dispose a not loaded record");
                case States.DbAndMemory:
                    lock (_recordsLock)
                    {
                        // Removing the last record returns the project to DbOnly, after which
                        // Delete works and Open accepts any mode again.
                        _records.Remove(record);
                        if (_records.Count == 0)
                        {
                            _state = States.DbOnly;
                        }
                    }
                    break;
                case States.Deleted:
                    // After deletion nothing is tracked, so disposal needs no bookkeeping.
                    break;
            }
        }

        /// <summary>
        ///     保存缓存中的数据到数据库。
        /// </summary>
        private void SaveProject(IDataManager dataManager, bool saveAs)
        {
            // Save As of a project nobody writes takes the temporary record LoadForSaveAs loaded.
            var record = GetTheSaveRecord() ?? (saveAs ? _records.FirstOrDefault(r => r.User == null) : null);
            // A plain Save with no writable record does nothing, while Save As needs some record
            // to write from.
            if (saveAs && record == null)
            {
                throw new System.InvalidOperationException("Save as a not loaded project.");
            }
            if (record != null)
            {
                dataManager.SaveProject(record, saveAs);
            }
        }

        /// <summary>
        ///     查找可写的如果有的话。
        /// </summary>
        private ProjectRecord2 GetTheSaveRecord()
        {
            lock (_recordsLock)
            {
                // AccessMode > ReadOnly is used to select writable records; several such records
                // count as an impossible state.
                var records = _records.Where(r => r.AccessMode > DataAccessModeEnum.ReadOnly).ToList();
                switch (records.Count)
                {
                    case 0:
                        return null;
                    case 1:
                        return records[0];
                    default:
                        throw new OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception(
                            "We do NOT support multi-read-record at current version, here should never reach.");
                }
            }
        }

        /// <summary>
        ///     另存为需要的临时记录。
        /// </summary>
        private void CreateTemporaryRecordForSaveAs(IDataManager dataManager)
        {
            // A null user marks the record as temporary: Opened ignores it and
            // CleanUpTemporaryRecords removes it after the save.
            var record = CreateNewRecord(null, DataAccessModeEnum.ReadOnly);
            dataManager.LoadProject(record, true);
        }

        private void CleanUpTemporaryRecords()
        {
            lock (_recordsLock)
            {
                // Only records whose User is null at this point are dropped; records that still
                // have a user stay listed.
                _records.RemoveAll(r => r.User == null);
            }
        }

        /// <summary>
        ///     维持Workspace的状态。
        /// </summary>
        enum States
        {
            /// <summary>
            ///     仅存在于客户端，等待创建。此状态会在保存前存在。
            /// </summary>
            WaitToCreate,

            /// <summary>
            ///     已被创建但还没保存到服务端。此状态会在第一次保存前存在。
            /// </summary>
            MemoryOnly,

            /// <summary>
            ///     此状态下，服务端数据和客户端匹配，且没有客户端正在使用。
            /// </summary>
            DbOnly,

            /// <summary>
            ///     此状态下，服务端数据和客户端匹配，且有客户端正在使用。
            /// </summary>
            DbAndMemory,

            /// <summary>
            ///     删除后的状态。
            /// </summary>
            Deleted,
        }
    }
}

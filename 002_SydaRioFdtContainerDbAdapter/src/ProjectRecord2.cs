/*
 * Keeps a project's engineering data and custom attributes in memory, with its identity, access
 * mode, user, bulk data path and new empty DTM and topology tables. The public save methods
 * require the record to be locked through the base Lock, mark the value dirty and raise a
 * data-changed notification. The internal setters need no lock, mark the value clean and raise
 * nothing. Both dirty flags start true, so a new record stays dirty until both internal setters
 * have run. Dispose only notifies Disposing subscribers.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class ProjectRecord2 : DBRecord2, IProjectRecord2
    {
        /// <summary>
        /// Each value has its own lock object, guarding the value and its dirty flag together, so
        /// saving one value does not wait on the other.
        /// </summary>
        private readonly object _projectDataLock;
        private readonly object _customAttributesLock;
        private byte[] _projectData;
        private string _customAttributes;
        private bool _isEngineeringDataDirty;
        private bool _isCustomAttributesDirty;

        public ProjectRecord2(ProjectIdentity projectIdentity, UserInformation userInformation, 
            DataAccessModeEnum dataAccessMode, string bulkDataPath) : base()
        {
            ProjectName = projectIdentity.Name;
            // ProjectID must be set before BuildBulkDataRootPath runs, because that method appends
            // it to the path.
            ProjectID = projectIdentity.Id.ToString();
            AccessMode = dataAccessMode;
            User = userInformation;
            BulkDataRootPath = BuildBulkDataRootPath(bulkDataPath);

            DTMTable = new DTMTable2();
            TopologyTable = new TopologyTable2();

            _projectDataLock = new object();
            _customAttributesLock = new object();

            // A new record counts as changed until stored data is loaded into it through the
            // internal setters.
            _isEngineeringDataDirty = true;
            _isCustomAttributesDirty = true;
        }

        public event ProjectRecord2Disposing Disposing;

        public UserInformation User
        {
            get;
            private set;
        }

        public DataAccessModeEnum AccessMode
        {
            get;
            private set;
        }

        public string ProjectName
        {
            get;
            private set;
        }

        public string ProjectID
        {
            get;
            private set;
        }

        public string BulkDataRootPath
        {
            get;
            private set;
        }

        public IDTMTable2 DTMTable
        {
            get;
            private set;
        }

        public ITopologyTable2 TopologyTable
        {
            get;
            private set;
        }

        public void SaveEngineeringData(byte[] projectData)
        {
            // IsLocked only checks that some holder exists, not that it is the user of this
            // record.
            if (!IsLocked)
            {
                throw new Exceptions.DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveProjectEngineeringData);
            }

            lock (_projectDataLock)
            {
                _projectData = projectData;
                _isEngineeringDataDirty = true;
            }

			// Raised outside the data lock, with empty change details and the current lock holder.
			RaiseDataChangedEvent();
        }

        public byte[] LoadEngineeringData()
        {
            // Reads without the lock and returns the stored array itself, which is null until data
            // is set.
            return _projectData;
        }

        public void SaveCustomAttributes(string xmlCustomAttributes)
        {
            if (!IsLocked)
            {
                throw new Exceptions.DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveProjectCustomAttributes);
            }

            lock (_customAttributesLock)
            {
                _customAttributes = xmlCustomAttributes;
                _isCustomAttributesDirty = true;
            }

            RaiseDataChangedEvent();
        }

        public string LoadCustomAttributes()
        {
            // Null until either save path has set a value.
            return _customAttributes;
        }

        public void Dispose()
        {
            // Only raises Disposing. Nothing is released here.
            InvokeDisposing();
        }

        /// <summary>
        /// Check whether the project record has changed
        /// </summary>
        /// <returns>true, if it was changed</returns>
        public bool IsDirty()
        {
            // Both flags must be cleared for the record to count as unchanged.
            return _isEngineeringDataDirty || _isCustomAttributesDirty;
        }

        /// <summary>
        /// Detach project record from user
        /// </summary>
        public void DetachUser()
        {
            // A second call fails because the user is already null.
            if (User == null)
            {
                throw new InvalidOperationException("The record has no user at the moment.");
            }

            User = null;
        }

        /// <summary>
        /// Store binary data in project record
        /// </summary>
        /// <param name="data">Data to set</param>
        /// <remarks>This operation resets the dirty status</remarks>
        public void InternalSetEngineeringData(byte[] data)
        {
            lock (_projectDataLock)
            {
                _projectData = data;
                _isEngineeringDataDirty = false;
            }
        }

        /// <summary>
        /// Store custom attributes in project record
        /// </summary>
        /// <param name="customAttributesData">Data to set</param>
        /// <remarks>This operation resets the dirty status</remarks>
        public void InternalSetCustomAttributes(string customAttributesData)
        {
            lock (_customAttributesLock)
            {
                _customAttributes = customAttributesData;
                _isCustomAttributesDirty = false;
            }
        }

        private void InvokeDisposing()
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            ProjectRecord2Disposing handler = Disposing;

            if (handler != null)
            {
                handler(this);
            }
        }

        private string BuildBulkDataRootPath(string bulkDataPath)
        {
            // Empty or relative paths give null. A rooted "C:\Bulk" gives "C:\Bulk\" followed by
            // ProjectID.
            if (string.IsNullOrEmpty(bulkDataPath))
            {
                return null;
            }

            if (!System.IO.Path.IsPathRooted(bulkDataPath))
            {
                return null;
            }

            return System.IO.Path.Combine(bulkDataPath, ProjectID);
        }
    }
}

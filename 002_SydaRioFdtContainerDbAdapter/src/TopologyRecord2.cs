/*
 * Holds a topology node's engineering data bytes and custom attributes string, and tracks for each
 * part whether it is dirty. The public Save methods require the record to be locked. They store
 * the value under that part's own lock, mark it dirty and raise the data-changed event. The
 * Internal setters store a value and clear that part's dirty flag.
 */
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter {
    internal class TopologyRecord2 : DBRecord2, ITopologyRecord2 {
        private readonly object _engineeringDataLock;
        private readonly object _customAttributesDataLock;
        private byte[] _engineeringData;
        private string _customAttributesData;
        private bool _isEngineeringDataDirty;
        private bool _isCustomAttributesDirty;

        public TopologyRecord2(string nodeId) {
            NodeID = nodeId;
            _engineeringDataLock = new object();
            _customAttributesDataLock = new object();
            // A new record starts dirty in both parts, so IsDirty stays true until both Internal
            // setters have run; for example, after only InternalSetEngineeringData the custom
            // attributes still count as dirty.
            _isEngineeringDataDirty = true;
            _isCustomAttributesDirty = true;
        }

        #region ITopologyRecord2 Members

        public string NodeID { get; private set; }

        public void SaveEngineeringData(byte[] engineeringData) {
            if (!IsLocked) {
                throw new Exceptions.DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveTopologyEngineeringData);
            }
            lock (_engineeringDataLock) {
                _engineeringData = engineeringData;
                _isEngineeringDataDirty = true;
            }
            // The event is raised after the lock is released, so handlers do not run while it is
            // held.
            RaiseDataChangedEvent();
        }

        /// <summary>
        /// Reads without taking the lock and returns the stored array itself.
        /// </summary>
        public byte[] LoadEngineeringData() {
            return _engineeringData;
        }

        public void SaveCustomAttributes(string customAttributesData) {
            if (!IsLocked) {
                throw new Exceptions.DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveTopologyCustomAttributes);
            }
            lock (_customAttributesDataLock) {
                _customAttributesData = customAttributesData;
                _isCustomAttributesDirty = true;
            }
            RaiseDataChangedEvent();
        }

        public string LoadCustomAttributes() {
            return _customAttributesData;
        }

        #endregion

        internal bool IsDirty() {
            return _isEngineeringDataDirty || _isCustomAttributesDirty;
        }

        internal void InternalSetEngineeringData(byte[] data) {
            lock (_engineeringDataLock) {
                _engineeringData = data;
                _isEngineeringDataDirty = false;
            }
        }

        internal void InternalSetCustomAttributes(string customAttributesData) {
            lock (_customAttributesDataLock) {
                _customAttributesData = customAttributesData;
                _isCustomAttributesDirty = false;
            }
        }
    }
}

using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    /// Represents the DTM record described in the FDT spec in Table_7-8_DttRecord and Table_7-9_DTMRecord.
    /// </summary>
    /// <seealso cref="T:FDTContainer.OEMFDTContainer.Runtime.Callbacks.IDTMRecord2"/>
    /// <seealso cref="T:FDTContainer.OEMFDTContainer.Runtime.Callbacks.IDTMCatalogRecord2"/>
    /// <seealso cref="T:FDTContainer.OEMFDTContainer.Runtime.Callbacks.IDBRecord2"/>
    internal class DTMRecord2 : DBRecord2, IDTMRecord2, IDBRecord2
    {
        #region Instance Fields

        private readonly IDTMInstanceData _dtmInstanceData;
        /// <summary>
        /// Separate locks let engineering data and custom attributes be written at the same time;
        /// each has its own dirty flag, so loading one never clears a change of the other.
        /// </summary>
        private readonly object _engineeringDataLock;
        private readonly object _customAttributesLock;
        private string _customAttributes;
        private byte[] _engineeringData;
        private bool _isEngineeringDataDirty;
        private bool _isCustomAttributesDirty;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DTMRecord2"/> class. 
        /// </summary>
        /// <param name="dtmId">The DTM identifier.</param>
        public DTMRecord2(string dtmId)
        {
            DTMID = dtmId;
            _dtmInstanceData = new DTMInstanceData();
            _engineeringDataLock = new object();
            _customAttributesLock = new object();
            // Starts empty rather than null, so LoadCustomAttributes returns "" until attributes
            // are set.
            _customAttributes = string.Empty;
            // A new record starts dirty so that its first save writes it even if it was never
            // changed.
            _isEngineeringDataDirty = true;
            _isCustomAttributesDirty = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the DTM unique ID.
        /// </summary>
        public string DTMID { get; private set; }

        /// <summary>
        /// Gets additional instance-specific information, that means additional information about a DTM 
        /// hosted by a Container instance.
        /// </summary>
        public IDTMInstanceData InstanceData
        {
            get
            {
                return _dtmInstanceData;
            }
        }
        #endregion

        /// <summary>
        /// Saves the engineering data. id est(i.e.), the represented DTM instance.
        /// </summary>
        /// <param name="engineeringData">The engineering data.</param>
        public void SaveEngineeringData(byte[] engineeringData)
        {
            // Writing requires the record to be locked first; an unlocked record throws before any
            // data changes.
            if (!IsLocked)
            {
                throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotWriteEngineeringData);
            }
            lock (_engineeringDataLock)
            {
                _engineeringData = engineeringData;
                _isEngineeringDataDirty = true;
            }
            // The change event is raised outside the lock, so handlers run without holding it.
            RaiseDataChangedEvent();
        }

        /// <summary>
        /// Loads the engineering data.
        /// </summary>
        /// <returns>The engineering data back to <see cref="T:FDTContainer.OEMFDTContainer.Runtime.Callbacks.IDTMRecord2"/>.</returns>
        public byte[] LoadEngineeringData()
        {
            // Returns the stored array itself rather than a copy, and null until data has been
            // saved or loaded.
            return _engineeringData;
        }

        /// <summary>
        /// Saves the custom attributes. Typical idea is to identify that a DTM is a duplicated instance of a DTM type 
        /// by a unique number assigned by the Container.
        /// </summary>
        /// <param name="customAttributesData">The custom attributes data.</param>
        public void SaveCustomAttributes(string customAttributesData)
        {
            if (!IsLocked)
            {
                throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotWriteCustomAttributes);
            }
            lock (_customAttributesLock)
            {
                _customAttributes = customAttributesData;
                _isCustomAttributesDirty = true;
            }
            RaiseDataChangedEvent();
        }

        /// <summary>
        /// Loads the custom attributes.
        /// </summary>
        /// <returns></returns>
        public string LoadCustomAttributes()
        {
            return _customAttributes;
        }

        #region Interal methods

        internal bool IsDirty()
        {
            return _isEngineeringDataDirty || _isCustomAttributesDirty;
        }

        /// <summary>
        /// Loading from the database clears the dirty flag, because the value matches what is
        /// stored.
        /// </summary>
        internal void SetEngineeringDataOnLoad(byte[] data)
        {
            lock (_engineeringDataLock)
            {
                _engineeringData = data;
                _isEngineeringDataDirty = false;
            }
        }

        internal byte[] GetEngineeringDataForSave()
        {
            return _engineeringData;
        }

        internal void SetCustomAttributesOnLoad(string customAttributesData)
        {
            lock (_customAttributesLock)
            {
                _customAttributes = customAttributesData;
                _isCustomAttributesDirty = false;
            }
        }

        internal string GetCustomAttributesForSave()
        {
            return _customAttributes;
        }
        #endregion Interal methods
    }
}

/*
 * Holds one DTM instance's data as a sorted, keyed set of records plus a format id. The public
 * mutators are the FormatId setter, AddRecord and RemoveRecord; each requires IsLocked and raises
 * the data-changed event. The Internal* methods skip both the lock check and the event, so the
 * object can be filled without notifications. Collection access is serialized on the sorted list's
 * SyncRoot, and the format id has its own lock object. Failed lookups are rethrown as the
 * adapter's own KeyNotFoundException and IndexOutOfRangeException, with the original exception
 * kept as the inner one.
 */
using System;
using System.Collections.Generic;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class DTMInstanceData : DBRecord2, OEMFDTContainer.Runtime.Callbacks.IDTMInstanceData, IDBRecord2
    {
        /// <summary>
        /// The SortedList keeps records ordered by key with the default string comparer, so the
        /// integer indexer follows that order. Adding "b" then "a" puts "a" at index 0. Its
        /// SyncRoot guards every access except Count.
        /// </summary>
        private readonly SortedList<string, IDTMInstanceDataRecord> _dtmInstanceDataRecords;
        private readonly object _formatIdLock;
        private Guid _formatId;

        public DTMInstanceData()
        {
            _dtmInstanceDataRecords = new SortedList<string, IDTMInstanceDataRecord>();
            _formatIdLock = new object();
        }

        #region IDTMInstanceData Members

        public Guid FormatId
        {
            get
            {
                return _formatId;
            }
            set
            {
                // The lock check comes first, so an unlocked record throws before the value
                // changes and no event is raised.
                if (!IsLocked)
                {
                    throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSetDtmInstanceData);
                }
                lock (_formatIdLock)
                {
                    _formatId = value;
                }
                RaiseDataChangedEvent();
            }
        }

        public IDTMInstanceDataRecord this[string key]
        {
            get
            {
                try
                {
                    lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
                    {
                        return _dtmInstanceDataRecords[key];
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is reported as a missing key, including a null key, and the
                    // message is the parameter name.
                    throw new SydaRio.FdtContainer.DbAdapter.Exceptions.KeyNotFoundException(nameof(key), ex);
                }
            }
        }

        public IDTMInstanceDataRecord this[int index]
        {
            get
            {
                try
                {
                    lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
                    {
                        // Values is indexed in sorted key order; an index below 0 or at least
                        // Count ends up in the adapter's IndexOutOfRangeException.
                        return _dtmInstanceDataRecords.Values[index];
                    }
                }
                catch (Exception ex)
                {
                    throw new SydaRio.FdtContainer.DbAdapter.Exceptions.IndexOutOfRangeException(DbAdapterResource.IndexOutOfRangeExceptionIndexOfDtmInstanceDataRecord, ex);
                }
            }
        }

        public IDTMInstanceDataRecord AddRecord(string key)
        {
            DTMInstanceDataRecord record;
            lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
            {
                // The duplicate check runs before the lock check, so a duplicate key reports the
                // duplicate error even when the record is unlocked.
                if (_dtmInstanceDataRecords.ContainsKey(key))
                {
                    throw new SydaRio.FdtContainer.DbAdapter.Exceptions.AddDTMInstanceDataRecordException(DbAdapterResource.AddDtmInstanceDataRecordExceptionDtmInstanceRecordExistsAlready);
                }
                if (!IsLocked)
                {
                    throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotAddDtmInstanceData);
                }

                record = new DTMInstanceDataRecord(key);
                _dtmInstanceDataRecords.Add(key, record);
                // Unlike the FormatId setter, the event is raised while SyncRoot is held, so
                // handlers run inside the collection lock.
                RaiseDataChangedEvent();
            }
            return record;
        }

        public void RemoveRecord(string key)
        {
            lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
            {
                if (!_dtmInstanceDataRecords.ContainsKey(key))
                {
                    throw new SydaRio.FdtContainer.DbAdapter.Exceptions.RemoveDTMInstanceDataRecordException(DbAdapterResource.RemoveDtmInstanceDataRecordExceptionDtmInstanceRecordDoesNotExist);
                }
                if (!IsLocked)
                {
                    throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotRemoveDtmInstanceData);
                }

                // The as cast yields null for records that do not implement IDBRecord2; those are
                // removed without the child lock test.
                IDBRecord2 record = _dtmInstanceDataRecords[key] as IDBRecord2;
                // A child record that is itself locked cannot be removed either.
                if (record != null && record.IsLocked)
                {
                    throw new SydaRio.FdtContainer.DbAdapter.Exceptions.RemoveLockedRecordException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotRemoveDtmInstanceData);
                }

                _dtmInstanceDataRecords.Remove(key);
                RaiseDataChangedEvent();
            }
        }

        public int Count()
        {
            return _dtmInstanceDataRecords.Count;
        }

        public bool DoesInstanceDataExist(string key)
        {
            lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
            {
                return _dtmInstanceDataRecords.ContainsKey(key);
            }
        }

        #endregion IDTMInstanceData Members

        #region internal functions

        /// <summary>
        /// Adds without a lock check or event; a duplicate key makes SortedList.Add throw
        /// ArgumentException rather than the adapter exception.
        /// </summary>
        internal IDTMInstanceDataRecord InternalAddRecord(string key)
        {
            DTMInstanceDataRecord record = new DTMInstanceDataRecord(key);

            lock (((System.Collections.ICollection)_dtmInstanceDataRecords).SyncRoot)
            {
                _dtmInstanceDataRecords.Add(key, record);
            }
            return record;
        }

        /// <summary>
        /// Sets the format id without requiring IsLocked and without raising the data-changed
        /// event.
        /// </summary>
        internal void InternalSetFormatId(Guid formatId)
        {
            lock (_formatIdLock)
            {
                _formatId = formatId;
            }
        }

        #endregion internal functions
    }
}

/*
 * Stores DTM records keyed by id, kept sorted by key, and takes the list's SyncRoot lock around
 * every access. Lookups by id or by position turn any failure into the adapter's own key or index
 * exception. Add refuses an id that already exists and creates the record itself. RemoveDTM
 * refuses unknown ids and records that are locked. Positions follow key order, so the index of a
 * record can shift whenever another record is added or removed.
 */
using System;
using System.Collections.Generic;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class DTMTable2 : IDTMTable2
    {
        /// <summary>
        /// Sorted with the default string comparer, which also fixes the order seen by the integer
        /// indexer.
        /// </summary>
        private readonly SortedList<string, IDTMRecord2> _dtmRecords;

        public DTMTable2()
        {
            _dtmRecords = new SortedList<string, IDTMRecord2>();
        }

        public IDTMRecord2 this[string dtmId]
        {
            get
            {
                try
                {
                    lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
                    {
                        return _dtmRecords[dtmId];
                    }
                }
                catch (Exception ex)
                {
                    // Any failure becomes the adapter's KeyNotFoundException, including a missing
                    // id and a null id, which the list rejects.
                    throw new Exceptions.KeyNotFoundException("DTM ID", ex);
                }
            }
        }

        public IDTMRecord2 this[int index]
        {
            get
            {
                try
                {
                    lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
                    {
                        // Values is in key order, so index 0 is the record with the smallest id.
                        return _dtmRecords.Values[index];
                    }
                }
                catch (Exception ex)
                {
                    // Negative or too-large indexes surface as the adapter's
                    // IndexOutOfRangeException, not the framework one.
                    throw new Exceptions.IndexOutOfRangeException(DbAdapterResource.IndexOutOfRangeExceptionIndexOfDtmRecordInDtmTable, ex);
                }
            }
        }

        public IDTMRecord2 Add(string dtmId)
        {
            DTMRecord2 dtmRecord;

            lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
            {
                // The check and the insert share one lock, so two concurrent Adds with the same id
                // cannot both pass the check.
                if (_dtmRecords.ContainsKey(dtmId))
                {
                    throw new AddDTMRecordException(DbAdapterResource.AddDtmRecordExceptionDtmRecordWithGivenIdAlreadyExists);
                }

                dtmRecord = new DTMRecord2(dtmId);
                _dtmRecords.Add(dtmId, dtmRecord);
            }

            return dtmRecord;
        }

        public void RemoveDTM(string dtmId)
        {
            lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
            {
                if (!_dtmRecords.ContainsKey(dtmId))
                {
                    throw new RemoveDTMRecordException(DbAdapterResource.RemoveDtmRecordExceptionCouldNotRemoveANotExistingRecord);
                }

                IDTMRecord2 dtmRecord = _dtmRecords[dtmId];
                // A locked record is kept. A null entry skips the lock check and is removed.
                if (dtmRecord != null && dtmRecord.IsLocked)
                {
                    throw new RemoveLockedRecordException(DbAdapterResource.RemoveLockedRecordExceptionLockedEntryCouldNotBeRemoved);
                }

                _dtmRecords.Remove(dtmId);
            }
        }

        public int Count()
        {
            lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
            {
                return _dtmRecords.Count;
            }
        }

        public bool DoesDtmIdExist(string dtmId)
        {
            lock (((System.Collections.ICollection)_dtmRecords).SyncRoot)
            {
                return _dtmRecords.ContainsKey(dtmId);
            }
        }
    }
}

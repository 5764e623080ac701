using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    /// Represents the topology table descyped from IFDT_TopologyTable in the FDT spec.
    /// </summary>
    class TopologyTable2 : ITopologyTable2
    {
        /// <summary>
        /// Kept sorted by node ID, so the integer indexer returns records in node ID order rather
        /// than in the order they were added.
        /// </summary>
        private readonly SortedList<string, ITopologyRecord2> _topologyRecords;


        public TopologyTable2()
        {
            _topologyRecords = new SortedList<string, ITopologyRecord2>();
        }

        public ITopologyRecord2 this[string nodeId]
        {
            get
            {
                try
                {
                    // All accesses lock on the collection's SyncRoot, so this indexer, Add and
                    // Remove never run at the same time.
                    lock ((_topologyRecords as ICollection).SyncRoot)
                        return _topologyRecords[nodeId];
                }
                catch (Exception e)
                {
                    // Any lookup failure, including a null key, is rethrown as this project's
                    // KeyNotFoundException with the original as the inner exception.
                    throw new Exceptions.KeyNotFoundException("Node ID", e);
                }
            }
        }

        /// <summary>
        /// Gets the record by index. The index is between 0 and <see cref="M:Count()"/>.
        /// </summary>
        /// <param name="index">The index of the associated record.</param>
        /// <value></value>
        /// <exception cref="T:System.IndexOutOfRangeException">
        /// The parameter <paramref name="index"/> is out of range, the possible reason is that the container
        /// has already been switched to online mode.
        /// </exception>
        public ITopologyRecord2 this[int index]
        {
            get
            {
                try
                {
                    lock ((_topologyRecords as ICollection).SyncRoot)
                        return _topologyRecords.Values[index];
                }
                catch (Exception)
                {
                    throw new Exceptions.IndexOutOfRangeException(DbAdapterResource.IndexOutOfRangeExceptionTopologyRecordInTopologyTable);
                }
            }
        }

        /// <summary>
        /// Adds a new entry in the topology table, using the given topology node ID.
        /// </summary>
        /// <param name="nodeId">Unique node ID of the topology node in the current project.</param>
        /// <returns>Reference to the topology record.</returns>
        /// <exception cref="T:AddTopologyRecordException">
        /// A topology record with the given nodeId already exists.
        /// </exception>
        public ITopologyRecord2 Add(string nodeId)
        {
            //topology records may also be added in not opened projects...
            ITopologyRecord2 newTopologyRecord;
            lock ((_topologyRecords as ICollection).SyncRoot)
            {
                // Node IDs are unique; adding a duplicate throws instead of replacing the existing
                // record.
                if (_topologyRecords.ContainsKey(nodeId))
                {
                    throw new AddTopologyRecordException(DbAdapterResource.AddTopologyRecordExceptionTopologyRecordWithGivenIdAlreadyExists);
                }
                newTopologyRecord = new TopologyRecord2(nodeId);
                _topologyRecords.Add(nodeId, newTopologyRecord);
            }
            return newTopologyRecord;
        }

        /// <summary>
        /// Removes a topology node with the given unique node ID.
        /// </summary>
        /// <param name="nodeId">Unique ID of the topology node.</param>
        public void Remove(string nodeId)
        {
            lock ((_topologyRecords as ICollection).SyncRoot)
            {
                if (!_topologyRecords.ContainsKey(nodeId))
                {
                    throw new RemoveTopologyRecordException(DbAdapterResource.RemoveTopologyRecordExceptionCouldNotRemoveANotExistingRecord);
                }
                IDBRecord2 record = _topologyRecords[nodeId];
                // Locked records cannot be removed; a null record stored under the key is removed
                // without the lock test.
                if (null != record && record.IsLocked)
                {
                    throw new RemoveLockedRecordException(DbAdapterResource.RemoveLockedRecordExceptionLockedEntryCouldNotBeRemoved);
                }
                _topologyRecords.Remove(nodeId);
            }
        }


        /// <summary>
        /// Gets the number of topology records in the topology table of DBAdaper.
        /// </summary>
        /// <returns>Number of topology records in the table</returns>
        public int Count()
        {
            // Read without the lock, so the count can change while Add or Remove runs on another
            // thread.
            return _topologyRecords.Count;
        }

        public bool DoesNodeIdExist(string nodeId)
        {
            lock ((_topologyRecords as ICollection).SyncRoot)
                return _topologyRecords.ContainsKey(nodeId);
        }
    }
}

/*
 * Tests the two tables of a project record. DTM records are keyed by a Guid string and carry
 * engineering data, custom attributes and named instance data records. Topology records are keyed
 * by node id. Records are added to a project created in memory and written with SaveAs. They are
 * then changed or removed after reopening with Exclusive access, and checked again through a
 * read-only adapter. Writes need the lock of the record being changed, and both tables refuse
 * duplicate ids, unknown ids and locked removals with their own exception types.
 */
using System;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using Xunit;

/// <summary>Jobs 41 and 42: DTM records with their instance data, and topology records.</summary>
public class TableTests
{
    [Fact]
    public void DtmRecordsAndInstanceDataSurviveAReopen()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            var project = ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User);
            var id = Guid.NewGuid().ToString();
            var format = Guid.NewGuid();
            var dtm = Workspace.Locked(project.DTMTable.Add(id), ws.User);
            // 20000 bytes of data and 9000 characters of attributes show that large values survive
            // the save, not only short ones.
            dtm.SaveEngineeringData(new byte[20000]);
            dtm.SaveCustomAttributes(new string('x', 9000));
            // The instance data has a lock separate from the DTM record's, and it must be taken
            // before FormatId or AddRecord.
            var instance = Workspace.Locked(dtm.InstanceData, ws.User);
            instance.FormatId = format;
            var parameters = instance.AddRecord("Parameters");
            parameters.Descriptor = "parameter set";
            parameters.WriteData(new byte[] { 4, 5, 6 });
            var file = ws.File("a.sdf");
            adapter.SaveAs(file);
            project.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            // The table is indexed here by DTM id string; other tests index it by position.
            var loaded = Workspace.Open(reopened, "P", ws.User, DataAccessModeEnum.ReadOnly).DTMTable[id];
            Assert.Equal(id, loaded.DTMID);
            Assert.Equal(20000, loaded.LoadEngineeringData().Length);
            Assert.Equal(9000, loaded.LoadCustomAttributes().Length);
            Assert.Equal(format, loaded.InstanceData.FormatId);
            Assert.Equal("parameter set", loaded.InstanceData["Parameters"].Descriptor);
            Assert.Equal(new byte[] { 4, 5, 6 }, loaded.InstanceData["Parameters"].ReadData());
        }
    }

    [Fact]
    public void ChangedAndRemovedDtmsAreSavedInPlace()
    {
        using (var ws = new Workspace())
        {
            var keep = Guid.NewGuid().ToString();
            var drop = Guid.NewGuid().ToString();
            var adapter = ws.NewAdapter();
            var project = ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User);
            // For each id, the DTM and then its instance data are locked in turn before a record k
            // holding one byte is added.
            foreach (var id in new[] { keep, drop })
                Workspace.Locked(Workspace.Locked(project.DTMTable.Add(id), ws.User).InstanceData, ws.User).AddRecord("k").WriteData(new byte[] { 1 });
            var file = ws.File("a.sdf");
            adapter.SaveAs(file);
            project.Dispose();
            adapter.Close();

            adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            project = Workspace.Open(adapter, "P", ws.User);
            var kept = Workspace.Locked(project.DTMTable[keep].InstanceData, ws.User);
            Assert.Equal(new byte[] { 1 }, kept["k"].ReadData());
            // k is written and then removed, and k2 is added, so the saved DTM keeps a single
            // instance record holding 3.
            kept["k"].WriteData(new byte[] { 2, 2 });
            kept.RemoveRecord("k");
            kept.AddRecord("k2").WriteData(new byte[] { 3 });
            // drop was never locked in this session, so it can be removed.
            project.DTMTable.RemoveDTM(drop);
            adapter.Save();
            project.Dispose();
            adapter.Close();

            adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.ReadOnly);
            project = Workspace.Open(adapter, "P", ws.User, DataAccessModeEnum.ReadOnly);
            // Save applied the removal and the instance changes to the reopened file, leaving one
            // DTM with one record.
            Assert.Equal(1, project.DTMTable.Count());
            Assert.Equal(1, project.DTMTable[keep].InstanceData.Count());
            Assert.Equal(new byte[] { 3 }, project.DTMTable[keep].InstanceData["k2"].ReadData());
        }
    }

    [Fact]
    public void DtmTableChecksIdsLocksAndIndexes()
    {
        using (var ws = new Workspace())
        {
            var project = ((IDBAdapter2)ws.NewAdapter()).CreateNewProjectRecord("P", ws.User);
            var id = Guid.NewGuid().ToString();
            var dtm = project.DTMTable.Add(id);
            // A duplicate add, an unknown remove or lookup, and index 1 on a one-record table each
            // throw the adapter's own exception types, not the System types of the same names.
            Assert.Throws<AddDTMRecordException>(() => project.DTMTable.Add(id));
            Assert.Throws<RemoveDTMRecordException>(() => project.DTMTable.RemoveDTM("unknown"));
            Assert.Throws<SydaRio.FdtContainer.DbAdapter.Exceptions.KeyNotFoundException>(() => project.DTMTable["unknown"]);
            Assert.Throws<SydaRio.FdtContainer.DbAdapter.Exceptions.IndexOutOfRangeException>(() => project.DTMTable[1]);
            // The DTM record and its instance data each refuse writes until locked, and setting
            // FormatId counts as a write.
            Assert.Throws<DataRecordNotLockedException>(() => dtm.SaveEngineeringData(new byte[1]));
            Assert.Throws<DataRecordNotLockedException>(() => dtm.SaveCustomAttributes("<a/>"));
            Assert.Throws<DataRecordNotLockedException>(() => dtm.InstanceData.AddRecord("k"));
            Assert.Throws<DataRecordNotLockedException>(() => dtm.InstanceData.FormatId = Guid.NewGuid());

            Workspace.Locked(dtm.InstanceData, ws.User).AddRecord("k");
            // Duplicate and unknown instance record names are refused while locked. After Unlock,
            // even removing the existing k fails on the lock.
            Assert.Throws<AddDTMInstanceDataRecordException>(() => dtm.InstanceData.AddRecord("k"));
            Assert.Throws<RemoveDTMInstanceDataRecordException>(() => dtm.InstanceData.RemoveRecord("other"));
            dtm.InstanceData.Unlock();
            Assert.Throws<DataRecordNotLockedException>(() => dtm.InstanceData.RemoveRecord("k"));

            Workspace.Locked(dtm, ws.User);
            // A locked DTM cannot be removed; after Unlock the removal succeeds and the table is
            // empty.
            Assert.Throws<RemoveLockedRecordException>(() => project.DTMTable.RemoveDTM(id));
            dtm.Unlock();
            project.DTMTable.RemoveDTM(id);
            Assert.Equal(0, project.DTMTable.Count());
        }
    }

    [Fact]
    public void DtmIdsMustBeGuidsToBeSaved()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User).DTMTable.Add("not a guid");
            // Add accepted an id that is not a Guid, and the FormatException surfaces only when
            // SaveAs writes the table.
            Assert.Throws<FormatException>(() => adapter.SaveAs(ws.File("a.sdf")));
        }
    }

    [Fact]
    public void TopologyRecordsSurviveAReopenAndRemovalsAreSaved()
    {
        using (var ws = new Workspace())
        {
            var root = Guid.NewGuid().ToString();
            var child = Guid.NewGuid().ToString();
            var adapter = ws.NewAdapter();
            var project = ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User);
            foreach (var id in new[] { root, child })
            {
                // Each node is locked before it is written, and its attributes embed the id so the
                // two nodes can be told apart after reload.
                var node = Workspace.Locked(project.TopologyTable.Add(id), ws.User);
                node.SaveEngineeringData(new byte[] { 9 });
                node.SaveCustomAttributes("<node id='" + id + "'/>");
            }
            var file = ws.File("a.sdf");
            adapter.SaveAs(file);
            project.Dispose();
            adapter.Close();

            adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            project = Workspace.Open(adapter, "P", ws.User);
            Assert.Equal(2, project.TopologyTable.Count());
            Assert.Equal("<node id='" + root + "'/>", project.TopologyTable[root].LoadCustomAttributes());
            Assert.Equal(new byte[] { 9 }, project.TopologyTable[child].LoadEngineeringData());
            // Save writes the removal of child into the file, leaving only root at index 0.
            project.TopologyTable.Remove(child);
            adapter.Save();
            project.Dispose();
            adapter.Close();

            adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.ReadOnly);
            project = Workspace.Open(adapter, "P", ws.User, DataAccessModeEnum.ReadOnly);
            Assert.Equal(root, Assert.Single(new[] { project.TopologyTable[0].NodeID }));
            Assert.Equal(1, project.TopologyTable.Count());
        }
    }

    [Fact]
    public void TopologyTableChecksIdsAndLocks()
    {
        using (var ws = new Workspace())
        {
            var project = ((IDBAdapter2)ws.NewAdapter()).CreateNewProjectRecord("P", ws.User);
            var id = Guid.NewGuid().ToString();
            var node = project.TopologyTable.Add(id);
            // As in the DTM table, duplicate and unknown ids are refused, unlocked writes throw,
            // and a locked node cannot be removed.
            Assert.Throws<AddTopologyRecordException>(() => project.TopologyTable.Add(id));
            Assert.Throws<RemoveTopologyRecordException>(() => project.TopologyTable.Remove("unknown"));
            Assert.Throws<DataRecordNotLockedException>(() => node.SaveEngineeringData(new byte[1]));
            Assert.Throws<DataRecordNotLockedException>(() => node.SaveCustomAttributes("<a/>"));
            Workspace.Locked(node, ws.User);
            Assert.Throws<RemoveLockedRecordException>(() => project.TopologyTable.Remove(id));
        }
    }
}

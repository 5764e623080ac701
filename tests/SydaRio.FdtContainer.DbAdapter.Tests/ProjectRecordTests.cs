/*
 * Tests how project records are created, opened, locked, written and deleted through IDBAdapter2.
 * A record made by CreateNewProjectRecord lives only in the adapter until Save or SaveAs writes
 * it. Deletion works the same way: a deleted project leaves the file at the next save, or is lost
 * if the adapter closes first. ReadWrite access goes to one user at a time, and a refused caller
 * learns the holder through the competitors out value. Writes need a lock, and locking, changing
 * and unlocking raise their events in that order.
 */
using System;
using System.Collections.Generic;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using Xunit;

/// <summary>Jobs 38, 39, 40 and 44: project records as the runtime creates, opens, writes and deletes them.</summary>
public class ProjectRecordTests
{
    [Fact]
    public void NewProjectIsWrittenIntoANewFile()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            // The project exists only in the adapter so far, so ProjectNames stays empty until
            // SaveAs writes it into the new file.
            var record = Workspace.Locked(((IDBAdapter2)adapter).CreateNewProjectRecord("Plant", ws.User), ws.User);
            record.SaveEngineeringData(new byte[] { 1, 2, 3 });
            Assert.Empty(adapter.ProjectNames);
            var file = ws.File("plant.sdf");
            adapter.SaveAs(file);
            // After SaveAs the adapter works on the new file and lists the project.
            Assert.Equal(new[] { "Plant" }, adapter.ProjectNames);
            record.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            Assert.True(reopened.Open(file, DataAccessModeEnum.ReadOnly));
            Assert.Equal(new byte[] { 1, 2, 3 }, Workspace.Open(reopened, "Plant", ws.User, DataAccessModeEnum.ReadOnly).LoadEngineeringData());
        }
    }

    [Fact]
    public void NewProjectIsSavedIntoTheOpenFileBesideTheOthers()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "Old");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            ((IDBAdapter2)adapter).CreateNewProjectRecord("New", ws.User).Dispose();
            // The new record was disposed at once, but Save still writes its project into the open
            // file beside Old.
            adapter.Save();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "New", "Old" }, reopened.ProjectNames.OrderBy());
        }
    }

    [Fact]
    public void CreateRefusesBadNamesMissingUsersAndDuplicates()
    {
        using (var ws = new Workspace())
        {
            IDBAdapter2 adapter = ws.NewAdapter();
            // Name and user are checked first. A second create of P throws
            // ProjectAlreadyExistException even though P was never saved.
            Assert.Throws<ArgumentNullException>(() => adapter.CreateNewProjectRecord(null, ws.User));
            Assert.Throws<ArgumentException>(() => adapter.CreateNewProjectRecord("", ws.User));
            Assert.Throws<ArgumentNullException>(() => adapter.CreateNewProjectRecord("P", null));
            adapter.CreateNewProjectRecord("P", ws.User);
            Assert.Throws<ProjectAlreadyExistException>(() => adapter.CreateNewProjectRecord("P", ws.User));
        }
    }

    [Fact]
    public void ASecondWriterIsRefusedAndToldWhoHoldsTheProject()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            // For ws.User this record comes back with ReadWrite access, which blocks other
            // writers.
            var first = Workspace.Open(adapter, "P", ws.User);
            Assert.NotNull(first);
            Assert.Equal(DataAccessModeEnum.ReadWrite, first.AccessMode);

            var other = new UserInformation();
            UserInformation[] competitors;
            // Another user asking for ReadWrite gets null. Competitors then holds exactly the
            // holder, as the very same object.
            Assert.Null(((IDBAdapter2)adapter).GetProjectRecord("P", other, DataAccessModeEnum.ReadWrite, out competitors));
            Assert.Same(ws.User, Assert.Single(competitors));

            first.Dispose();
            // Once the holder disposes its record, the request succeeds and competitors is null.
            Assert.NotNull(((IDBAdapter2)adapter).GetProjectRecord("P", other, DataAccessModeEnum.ReadWrite, out competitors));
            Assert.Null(competitors);
        }
    }

    [Fact]
    public void GetProjectRecordRefusesMoreAccessThanTheFileWasOpenedWith()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.ReadOnly);
            UserInformation[] competitors;
            // The file was opened ReadOnly, so a ReadWrite request returns null with no
            // competitors, which tells a mode refusal apart from a user conflict. The ReadOnly
            // request is granted.
            Assert.Null(((IDBAdapter2)adapter).GetProjectRecord("P", ws.User, DataAccessModeEnum.ReadWrite, out competitors));
            Assert.Null(competitors);
            Assert.NotNull(((IDBAdapter2)adapter).GetProjectRecord("P", ws.User, DataAccessModeEnum.ReadOnly, out competitors));
        }
    }

    [Fact]
    public void GetProjectRecordRefusesUnknownProjectsAndMissingFiles()
    {
        using (var ws = new Workspace())
        {
            IDBAdapter2 adapter = ws.NewAdapter();
            UserInformation[] competitors;
            // Without an open file the lookup throws ProjectNotExistException, with
            // ProjectFileNotOpenedException as its inner exception.
            var noFile = Assert.Throws<ProjectNotExistException>(() => adapter.GetProjectRecord("P", ws.User, DataAccessModeEnum.ReadWrite, out competitors));
            Assert.IsType<ProjectFileNotOpenedException>(noFile.InnerException);
            Assert.Throws<ArgumentNullException>(() => adapter.GetProjectRecord(null, ws.User, DataAccessModeEnum.ReadWrite, out competitors));
            Assert.Throws<ArgumentNullException>(() => adapter.GetProjectRecord("P", null, DataAccessModeEnum.ReadWrite, out competitors));

            ((DBAdapter2)adapter).Open(ws.SavedProjectFile("a.sdf", "P"), DataAccessModeEnum.Exclusive);
            // With a file open, an unknown project name throws ProjectNotExistException as well.
            Assert.Throws<ProjectNotExistException>(() => adapter.GetProjectRecord("Q", ws.User, DataAccessModeEnum.ReadWrite, out competitors));
        }
    }

    [Fact]
    public void ProjectDataIsWrittenOnlyUnderALockAndRaisesItsEvents()
    {
        using (var ws = new Workspace())
        {
            var record = ((IDBAdapter2)ws.NewAdapter()).CreateNewProjectRecord("P", ws.User);
            // Before any Lock, both writes throw DataRecordNotLockedException and Unlock throws
            // UnlockRecordException.
            Assert.Throws<DataRecordNotLockedException>(() => record.SaveEngineeringData(new byte[1]));
            Assert.Throws<DataRecordNotLockedException>(() => record.SaveCustomAttributes("<a/>"));
            Assert.Throws<UnlockRecordException>(() => record.Unlock());

            var seen = new List<string>();
            record.Events.Locked += (s, u) => seen.Add("locked");
            record.Events.DataChanged += (s, u, d, i) => seen.Add("changed");
            record.Events.Unlocked += (s, u) => seen.Add("unlocked");
            UserInformation lockedBy;
            // The first user gets true with lockedBy null. A second user then gets false with
            // lockedBy set to the holder.
            Assert.True(record.Lock(ws.User, out lockedBy));
            Assert.Null(lockedBy);
            Assert.False(record.Lock(new UserInformation(), out lockedBy));
            Assert.Same(ws.User, lockedBy);
            record.SaveCustomAttributes("<a/>");
            record.Unlock();
            // Each event fires once, in the order lock, change, unlock; the refused second Lock
            // adds nothing to the list.
            Assert.Equal(new[] { "locked", "changed", "unlocked" }, seen);
            Assert.Equal("<a/>", record.LoadCustomAttributes());
        }
    }

    [Fact]
    public void DeletedProjectLeavesTheFileAtTheNextSave()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "Keep", "Drop");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var drop = Workspace.Locked(Workspace.Open(adapter, "Drop", ws.User), ws.User);
            // Drop is saved with a DTM record and a topology node, so the delete must remove a
            // project that has table content in the file.
            var dtm = Workspace.Locked(drop.DTMTable.Add(Guid.NewGuid().ToString()), ws.User);
            dtm.SaveEngineeringData(new byte[] { 1 });
            drop.TopologyTable.Add(Guid.NewGuid().ToString());
            adapter.Save();
            // Delete is refused while a record of the project is still open.
            Assert.Throws<ProjectNotClosedException>(() => ((IDBAdapter2)adapter).DeleteProjectRecord("Drop"));
            drop.Dispose();

            ((IDBAdapter2)adapter).DeleteProjectRecord("Drop");
            // ProjectNames drops the name at once, while the file changes only at the next Save.
            Assert.Equal(new[] { "Keep" }, adapter.ProjectNames);
            adapter.Save();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "Keep" }, reopened.ProjectNames);
        }
    }

    [Fact]
    public void ADeleteLeftUnsavedAtCloseIsDropped()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            ((IDBAdapter2)adapter).DeleteProjectRecord("P");
            // The delete was never saved, so Close discards it. The Save after reopening has
            // nothing pending, and P is still listed.
            adapter.Close();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            adapter.Save();
            adapter.Close();
            adapter.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "P" }, adapter.ProjectNames);
        }
    }

    [Fact]
    public void DeleteRefusesBadAndUnknownNames()
    {
        using (var ws = new Workspace())
        {
            IDBAdapter2 adapter = ws.NewAdapter();
            Assert.Throws<ArgumentNullException>(() => adapter.DeleteProjectRecord(null));
            Assert.Throws<ArgumentException>(() => adapter.DeleteProjectRecord(""));
            // An unknown name gives ProjectNotExistException even when no file is open.
            Assert.Throws<ProjectNotExistException>(() => adapter.DeleteProjectRecord("P"));
        }
    }

    [Fact]
    public void UnsavedProjectIsDroppedAtOnce()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User).Dispose();
            ((IDBAdapter2)adapter).DeleteProjectRecord("P");
            ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User).Dispose();
            // The delete removes the never-saved project from memory at once, freeing its name.
            // The second create therefore succeeds, and SaveAs writes a single P.
            adapter.SaveAs(ws.File("a.sdf"));
            Assert.Equal(new[] { "P" }, adapter.ProjectNames);
        }
    }
}

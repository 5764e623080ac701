/*
 * Covers an adapter's work with one project file. That means checking a file before use, opening
 * it with an access mode, saving all changes, flushing a single project, saving under another
 * path, detaching while keeping data in memory, and closing. The tests keep the order the adapter
 * requires: Open before Save or FlushProject, and every record disposed before Close. To see what
 * reached disk, each test reopens the file with a new adapter in read-only mode. Records are
 * written only after Workspace.Locked, and NameOrder sorts project names ordinally so the
 * assertions do not depend on listing order.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using Xunit;

/// <summary>Jobs 36, 37, 43 and 45: project files, their states, and the adapter's lifetime.</summary>
public class ProjectFileTests
{
    [Fact]
    public void CheckProjectFileTellsValidReadOnlyAndInvalidFiles()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            // CheckProjectFile is static and needs no adapter or open file.
            Assert.Equal(ProjectFileState.Valid, DBAdapter2.CheckProjectFile(file));

            // Another handle holds the file for writing and shares reads only, which turns a valid
            // file into ReadOnly. The check thus tells a file in use apart from a broken one.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                Assert.Equal(ProjectFileState.ReadOnly, DBAdapter2.CheckProjectFile(file));

            var text = ws.File("text.sdf");
            File.WriteAllText(text, "not a database");
            // A non-database file and an absent file both come back as Invalid instead of
            // throwing; only a null or empty path throws.
            Assert.Equal(ProjectFileState.Invalid, DBAdapter2.CheckProjectFile(text));
            Assert.Equal(ProjectFileState.Invalid, DBAdapter2.CheckProjectFile(ws.File("missing.sdf")));
            Assert.Throws<ArgumentNullException>(() => DBAdapter2.CheckProjectFile(null));
            Assert.Throws<ArgumentException>(() => DBAdapter2.CheckProjectFile(""));
        }
    }

    [Fact]
    public void OpenListsTheProjectsOfTheFile()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "First", "Second");
            var adapter = ws.NewAdapter();
            Assert.True(adapter.Open(file, DataAccessModeEnum.ReadOnly));
            // FileName reports the path exactly as it was passed to Open.
            Assert.Equal(file, adapter.FileName);
            Assert.Equal(new[] { "First", "Second" }, adapter.ProjectNames.OrderBy());
            // No SetSupportProjectVersion call was made, and both projects still appear as
            // supported.
            Assert.Equal(new[] { "First", "Second" }, adapter.SupportProjectNames.OrderBy());
            adapter.Close();
        }
    }

    [Fact]
    public void OpenRefusesBadArgumentsMissingFilesAndNonDatabases()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            Assert.Throws<ArgumentNullException>(() => adapter.Open(null, DataAccessModeEnum.Exclusive));
            Assert.Throws<ArgumentException>(() => adapter.Open("", DataAccessModeEnum.Exclusive));
            var file = ws.SavedProjectFile("a.sdf", "P");
            // Open rejects ReadWrite as an argument, and the tests open files for writing with
            // Exclusive instead.
            Assert.Throws<ArgumentException>(() => adapter.Open(file, DataAccessModeEnum.ReadWrite));
            // A missing file throws, whereas an existing file that is not a database makes Open
            // return false.
            Assert.Throws<ProjectFileNotFoundException>(() => adapter.Open(ws.File("missing.sdf"), DataAccessModeEnum.Exclusive));
            var text = ws.File("text.sdf");
            File.WriteAllText(text, "not a database");
            Assert.False(adapter.Open(text, DataAccessModeEnum.Exclusive));
        }
    }

    [Fact]
    public void SaveWritesChangesIntoTheOpenFile()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var record = Workspace.Locked(Workspace.Open(adapter, "P", ws.User), ws.User);
            record.SaveCustomAttributes("<changed/>");
            // Save writes the locked record's change into the open file. The record is disposed
            // before Close because Close refuses while a record is open.
            adapter.Save();
            record.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            // The reopening adapter is read-only, so the record is requested with ReadOnly access
            // too.
            Assert.Equal("<changed/>", Workspace.Open(reopened, "P", ws.User, DataAccessModeEnum.ReadOnly).LoadCustomAttributes());
        }
    }

    [Fact]
    public void SaveAndFlushNeedAnOpenFile()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            // Without an open file, Save and FlushProject throw. SaveAs only has its path argument
            // checked here, since new projects reach a file through SaveAs alone.
            Assert.Throws<ProjectFileNotOpenedException>(() => adapter.Save());
            Assert.Throws<ProjectFileNotOpenedException>(() => adapter.FlushProject("P"));
            Assert.Throws<ArgumentNullException>(() => adapter.SaveAs(null));
            Assert.Throws<ArgumentException>(() => adapter.SaveAs(""));
        }
    }

    [Fact]
    public void FlushProjectWritesOneProject()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P", "Q");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var p = Workspace.Locked(Workspace.Open(adapter, "P", ws.User), ws.User);
            var q = Workspace.Locked(Workspace.Open(adapter, "Q", ws.User), ws.User);
            p.SaveEngineeringData(new byte[] { 1 });
            q.SaveEngineeringData(new byte[] { 2 });
            // Only P is flushed, and Q's change is left unsaved when the adapter closes. After
            // reopening, P holds the byte 1 and Q has no engineering data.
            adapter.FlushProject("P");
            p.Dispose();
            q.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new byte[] { 1 }, Workspace.Open(reopened, "P", ws.User, DataAccessModeEnum.ReadOnly).LoadEngineeringData());
            Assert.Null(Workspace.Open(reopened, "Q", ws.User, DataAccessModeEnum.ReadOnly).LoadEngineeringData());
        }
    }

    [Fact]
    public void SaveAsCopiesEveryProjectAndKeepsTheOldFile()
    {
        using (var ws = new Workspace())
        {
            // Open is edited and Closed is never opened, so the copy must carry an unloaded
            // project as well as the changed one.
            var file = ws.SavedProjectFile("a.sdf", "Open", "Closed");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var record = Workspace.Locked(Workspace.Open(adapter, "Open", ws.User), ws.User);
            record.SaveCustomAttributes("<new/>");
            var copy = ws.File("b.sdf");
            // SaveAs moves the adapter onto the new path, while the old file keeps its earlier
            // content, as the read through old below shows.
            adapter.SaveAs(copy);
            Assert.Equal(copy, adapter.FileName);
            record.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(copy, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "Closed", "Open" }, reopened.ProjectNames.OrderBy());
            Assert.Equal("<new/>", Workspace.Open(reopened, "Open", ws.User, DataAccessModeEnum.ReadOnly).LoadCustomAttributes());
            var old = ws.NewAdapter();
            old.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Null(Workspace.Open(old, "Open", ws.User, DataAccessModeEnum.ReadOnly).LoadCustomAttributes());
        }
    }

    [Fact]
    public void LoadAllDataAndDisconnectKeepsTheProjectsInMemory()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var record = Workspace.Locked(Workspace.Open(adapter, "P", ws.User), ws.User);
            record.SaveEngineeringData(new byte[] { 7 });
            // After this call the adapter holds the data in memory and no longer holds the file.
            // Save fails as if nothing were open, and the file can be deleted. SaveAs then
            // rebuilds the file from memory, including the change made before the disconnect.
            adapter.LoadAllDataAndDisconnectDb();
            Assert.Throws<ProjectFileNotOpenedException>(() => adapter.Save());
            File.Delete(file);
            adapter.SaveAs(file);
            record.Dispose();
            adapter.Close();

            var reopened = ws.NewAdapter();
            reopened.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new byte[] { 7 }, Workspace.Open(reopened, "P", ws.User, DataAccessModeEnum.ReadOnly).LoadEngineeringData());
        }
    }

    [Fact]
    public void RecordsClosedAfterADisconnectDetachTheirOwnUsers()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            adapter.Open(ws.SavedProjectFile("a.sdf", "P"), DataAccessModeEnum.ReadOnly);
            // Two users hold records of the same project when the adapter detaches. Disposing them
            // in reverse order and then closing must complete without throwing.
            var first = Workspace.Open(adapter, "P", ws.User, DataAccessModeEnum.ReadOnly);
            var second = Workspace.Open(adapter, "P", new UserInformation(), DataAccessModeEnum.ReadOnly);
            adapter.LoadAllDataAndDisconnectDb();
            second.Dispose();
            first.Dispose();
            adapter.Close();
        }
    }

    [Fact]
    public void CloseIsRefusedWhileAProjectRecordIsOpen()
    {
        using (var ws = new Workspace())
        {
            var file = ws.SavedProjectFile("a.sdf", "P");
            var adapter = ws.NewAdapter();
            adapter.Open(file, DataAccessModeEnum.Exclusive);
            var record = Workspace.Open(adapter, "P", ws.User);
            // Close throws ProjectNotClosedException while a record is open. Once the record is
            // disposed, Close succeeds and the project list is empty.
            Assert.Throws<ProjectNotClosedException>(() => adapter.Close());
            record.Dispose();
            adapter.Close();
            Assert.Empty(adapter.ProjectNames);
        }
    }
}

static class NameOrder
{
    /// <summary>
    /// Copies the names and sorts them by ordinal comparison, so First precedes Second and New
    /// precedes Old; the input sequence is left as it was.
    /// </summary>
    public static string[] OrderBy(this System.Collections.Generic.IEnumerable<string> names)
    {
        var list = new System.Collections.Generic.List<string>(names);
        list.Sort(StringComparer.Ordinal);
        return list.ToArray();
    }
}

/*
 * Checks two adapter settings. The bulk data path gives each newly created record a folder named
 * after its ProjectID. The supported project version decides whether an opened project appears in
 * SupportProjectNames as well as in ProjectNames.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using Xunit;

/// <summary>Job 49: the bulk data path and the supported project version.</summary>
public class SettingsTests
{
    [Fact]
    public void BulkDataPathGivesEachNewRecordAFolderNamedAfterItsProject()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            adapter.BulkDataPath = ws.Folder;
            var record = ((IDBAdapter2)adapter).CreateNewProjectRecord("P", ws.User);
            Assert.Equal(Path.Combine(ws.Folder, record.ProjectID), record.BulkDataRootPath);

            // A relative path throws ArgumentException. An empty string clears the setting to
            // null, after which new records get no bulk data folder.
            Assert.Throws<ArgumentException>(() => adapter.BulkDataPath = "relative/path");
            adapter.BulkDataPath = "";
            Assert.Null(adapter.BulkDataPath);
            Assert.Null(((IDBAdapter2)adapter).CreateNewProjectRecord("Q", ws.User).BulkDataRootPath);
        }
    }

    [Fact]
    public void ProjectsOfANewerMajorVersionAreNotSupported()
    {
        using (var ws = new Workspace())
        {
            var adapter = ws.NewAdapter();
            // The project is created and saved under supported version 3.0. An adapter set to 2.5
            // lists it in ProjectNames but not in SupportProjectNames, while one set to 3.0 lists
            // it in both.
            adapter.SetSupportProjectVersion(3, 0);
            ((IDBAdapter2)adapter).CreateNewProjectRecord("Newer", ws.User).Dispose();
            var file = ws.File("a.sdf");
            adapter.SaveAs(file);
            adapter.Close();

            var older = ws.NewAdapter();
            older.SetSupportProjectVersion(2, 5);
            older.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "Newer" }, older.ProjectNames);
            Assert.Empty(older.SupportProjectNames);
            older.Close();

            var current = ws.NewAdapter();
            current.SetSupportProjectVersion(3, 0);
            current.Open(file, DataAccessModeEnum.ReadOnly);
            Assert.Equal(new[] { "Newer" }, current.SupportProjectNames);
        }
    }
}

/*
 * Gives each test its own temporary folder, adapters built on a catalogue path inside that folder,
 * and helpers that open and lock project records. SavedProjectFile writes project records through
 * one adapter, saves them to a file and closes that adapter. Dispose deletes the folder.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;

/// <summary>A temporary folder with a catalogue path and project files, and adapters as the runtime makes them.</summary>
sealed class Workspace : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each Workspace gets a separate
    /// folder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "dbadapter-tests", Guid.NewGuid().ToString("N"));
    public readonly UserInformation User = new UserInformation();

    public Workspace()
    {
        Directory.CreateDirectory(Folder);
    }

    /// <summary>
    /// Only the path is computed here; this class never creates the Catalog subfolder.
    /// </summary>
    public string CatalogPath { get { return Path.Combine(Folder, "Catalog", "DtmCatalog.xml"); } }

    public string File(string name)
    {
        return Path.Combine(Folder, name);
    }

    public DBAdapter2 NewAdapter()
    {
        return new DBAdapter2(CatalogPath);
    }

    /// <summary>A new file holding one saved project, written through CreateNewProjectRecord and SaveAs.</summary>
    public string SavedProjectFile(string name, params string[] projects)
    {
        var path = File(name);
        var adapter = NewAdapter();
        foreach (var project in projects)
            ((IDBAdapter2)adapter).CreateNewProjectRecord(project, User).Dispose();
        adapter.SaveAs(path);
        adapter.Close();
        return path;
    }

    public static IProjectRecord2 Open(DBAdapter2 adapter, string project, UserInformation user, DataAccessModeEnum mode = DataAccessModeEnum.ReadWrite)
    {
        UserInformation[] competitors;
        // The competitors output is discarded.
        return ((IDBAdapter2)adapter).GetProjectRecord(project, user, mode, out competitors);
    }

    public static T Locked<T>(T record, UserInformation user) where T : IDBRecord2
    {
        UserInformation lockedBy;
        // The lockedBy output is dropped, and the same record is returned so a call can be wrapped
        // inline.
        record.Lock(user, out lockedBy);
        return record;
    }

    public void Dispose()
    {
        // This is a recursive delete, and only an IOException is swallowed, so other exceptions
        // still propagate.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

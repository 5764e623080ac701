/*
 * Contract for a disposable manager of one project file. It covers the connection lifecycle,
 * creating the file, and listing projects by identity. It also creates, loads, saves and deletes
 * projects, with flags that mark a load or save as part of a save-as.
 */
using System;
using System.Collections.Generic;
using SydaRio.FdtContainer.DbAdapter.Database;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal interface IDataManager : IDisposable
    {
        DataAccessModeEnum AccessMode { get; }

        string ProjectFileName { get; }

        IEnumerable<ProjectIdentity> Projects { get; }

        void CreateNewProjectFile();

        bool OpenConnection();

        void CloseConnection();

        void CreateProject(ProjectIdentity projectIdentity);

        void LoadProject(IProjectRecord2 projectRecord2, bool loadForSaveAs);

        void LoadAllProjectData(OEMFDTContainer.Runtime.Callbacks.IProjectRecord2 projectRecord2);

        void SaveProject(IProjectRecord2 projectRecord2, bool saveAs);

        void DeleteProject(ProjectIdentity projectIdentity);
    }
}

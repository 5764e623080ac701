/*
 * Contract for a disposable project database file that can be created, opened in an access mode,
 * saved and checked for state, and that exposes its data manager.
 */
using System;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter.FileOperation
{
    internal interface IDbFile : IDisposable
    {
        IDataManager DbConnection { get; }

        void CreateNew();

        bool OpenFile(DataAccessModeEnum dataAccessMode);

        void SaveFile();

        ProjectFileState GetProjectFileState();
    }
}

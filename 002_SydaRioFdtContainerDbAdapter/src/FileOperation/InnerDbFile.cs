/*
 * Owns one project database file path and the DataManager connection opened on it. CreateNew or
 * OpenFile sets up the connection that DbConnection exposes. GetProjectFileState instead probes
 * the file without keeping a connection, and it works only on an instance that has none yet. The
 * probe may switch this instance to a temporary copy of the file, which Dispose deletes after
 * closing any connection.
 */
using System;
using System.IO;
using SydaRio.FdtContainer.DbAdapter.Database;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter.FileOperation
{
    internal class InnerDbFile : IDbFile
    {
        private string _tempPath;
        private string _filePath;
        private IDataManager _dbConnection;

        internal InnerDbFile(string filePath)
        {
            _filePath = filePath;
        }

        public IDataManager DbConnection
        {
            get { return _dbConnection; }
        }

        public void CreateNew()
        {
            // The manager is made in exclusive mode, the file is created, and only then is the
            // connection opened.
            _dbConnection = new DataManager(_filePath, DataAccessModeEnum.Exclusive);
            _dbConnection.CreateNewProjectFile();
            _dbConnection.OpenConnection();
        }

        public bool OpenFile(DataAccessModeEnum dataAccessMode)
        {
            _dbConnection = new DataManager(_filePath, dataAccessMode);
            return _dbConnection.OpenConnection();
        }

        public void SaveFile()
        {
            // Disposes the connection, then opens the same DataManager again.
            _dbConnection.Dispose();
            _dbConnection.OpenConnection();
        }

        public ProjectFileState GetProjectFileState()
        {
            if (_dbConnection != null)
            {
                throw new InvalidOperationException("Please use a new instance of this class to check the project sate.");
            }
            // Order of checks: Invalid if the file cannot be opened at all; Valid if an exclusive
            // connection succeeds; ReadOnly if a read-only connection succeeds; otherwise the file
            // is copied to a temp path and read-only is tried once more on the copy.
            var remoteState = GetRemoteFileState(_filePath);
            if (remoteState == ProjectFileState.Invalid)
            {
                return ProjectFileState.Invalid;
            }

            if (CanConnectProjectUseExclusiveMode())
            {
                return ProjectFileState.Valid;
            }

            var readonlyState = ConnectProjectUseReadonlyMode(_filePath);
            if (readonlyState != ProjectFileState.Invalid)
            {
                return readonlyState;
            }

            // From here _filePath points at the copy, so the last probe and any later OpenFile on
            // this instance use the copy, not the original.
            CopyAsTempFile();
            return ConnectProjectUseReadonlyMode(_filePath);
        }

        private bool CanConnectProjectUseExclusiveMode()
        {
            using (var dm = new DataManager(_filePath, DataAccessModeEnum.Exclusive))
            {
                var result = dm.OpenConnection();
                if (result)
                {
                    dm.CloseConnection();
                    return true;
                }

                return false;
            }
        }

        private ProjectFileState ConnectProjectUseReadonlyMode(string filePath)
        {
            using (var dm = new DataManager(filePath, DataAccessModeEnum.ReadOnly))
            {
                var result = dm.OpenConnection();
                if (result)
                {
                    dm.CloseConnection();
                    return ProjectFileState.ReadOnly;
                }
            }

            return ProjectFileState.Invalid;
        }

        private void CopyAsTempFile()
        {
            _tempPath = Path.GetTempFileName();
            File.Copy(_filePath, _tempPath, true);
            _filePath = _tempPath;
        }

        private ProjectFileState GetRemoteFileState(string filePath)
        {
            try
            {
                // Opening for ReadWrite with FileShare.Read succeeds only when no other handle
                // blocks it. On IOException or UnauthorizedAccessException, a plain read that
                // shares ReadWrite is tried, and success there means ReadOnly. A missing file
                // raises FileNotFoundException, which is an IOException, so both opens fail and
                // the result is Invalid. Any other SystemException is rethrown.
                var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite,
                                                    FileShare.Read);
                stream.Close();
                return ProjectFileState.Valid;
            }
            catch (SystemException ex)
            {
                //对于ReadOnly模式下，外部应用已经打开所抛出的异常
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    try
                    {
                        var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                                                FileShare.ReadWrite);

                        stream.Close();
                        return ProjectFileState.ReadOnly;
                    }
                    catch (Exception)
                    {
                        return ProjectFileState.Invalid;
                    }
                }

                throw;
            }
        }

        public void Dispose()
        {
            if (_dbConnection != null)
            {
                _dbConnection.CloseConnection();
                _dbConnection = null;
            }

            // With no temp copy, _tempPath is null and File.Exists returns false, so nothing is
            // deleted.
            if (File.Exists(_tempPath))
            {
                var fileInfo = new FileInfo(_tempPath);

                if (fileInfo.IsReadOnly)
                {

                    // The read-only attribute is cleared first because FileInfo.Delete fails on a
                    // read-only file.
                    File.SetAttributes(_tempPath, FileAttributes.Normal);
                }

                fileInfo.Delete();
            }
        }
    }
}

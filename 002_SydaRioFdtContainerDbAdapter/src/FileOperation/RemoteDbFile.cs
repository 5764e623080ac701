/*
 * Works on a database file at another path by copying it to a local temporary file, letting an
 * inner db file use that copy, and writing the copy back on save. The remote file stays open
 * through one stream for the whole session. Call CreateNew or OpenFile once, then use DbConnection
 * and SaveFile, then Dispose. Dispose closes both handles and deletes the temporary copy.
 * GetProjectFileState skips the copy and checks the remote path with a short-lived inner file.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter.FileOperation
{
    internal class RemoteDbFile : IDbFile
    {
        private readonly string _remoteFile;
        private readonly string _tempPath;
        private FileStream _remoteStream;
        private InnerDbFile _innerDbFile;

        public RemoteDbFile(string remoteFile)
        {
            _remoteFile = remoteFile;
            // GetTempFileName creates an empty file at once, so the temporary file exists from
            // construction and Dispose deletes it even if nothing was opened.
            _tempPath = Path.GetTempFileName();
        }

        public IDataManager DbConnection
        {
            get
            {
                if (_innerDbFile == null)
                {
                    throw new InvalidOperationException("No existing connection, please create or open a project first.");
                }

                return _innerDbFile.DbConnection;
            }
        }

        public void CreateNew()
        {
            if (_innerDbFile != null)
            {
                throw new InvalidOperationException("The DbFile was already openned.");
            }

            // FileMode.Create truncates an existing remote file. FileShare.Read lets others read
            // it but not write while this handle is held.
            _remoteStream = new FileStream(_remoteFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

            _innerDbFile = new InnerDbFile(_tempPath);
            _innerDbFile.CreateNew();
        }

        public bool OpenFile(DataAccessModeEnum dataAccessMode)
        {
            if (_innerDbFile != null)
            {
                throw new InvalidOperationException("The DbFile was already openned.");
            }

            // Read-only sessions allow other writers. Writable sessions allow other readers only.
            _remoteStream = dataAccessMode == DataAccessModeEnum.ReadOnly
                ? new FileStream(_remoteFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(_remoteFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            
            // The copy must be complete before the inner file opens the temporary path.
            LoadRemoteFileToLocal();

            _innerDbFile = new InnerDbFile(_tempPath);
            return _innerDbFile.OpenFile(dataAccessMode);
        }

        public void SaveFile()
        {
            if (_innerDbFile == null)
            {
                throw new InvalidOperationException("Not DbFile openned.");
            }

            // The inner save runs first so the temporary file holds the latest data before it is
            // copied back.
            _innerDbFile.SaveFile();

            StoreLocalFileToRemote();
        }

        public ProjectFileState GetProjectFileState()
        {
            using (var innerDbFile = new InnerDbFile(_remoteFile))
            {
                return innerDbFile.GetProjectFileState();
            }
        }

        public void Dispose()
        {
            if (_innerDbFile != null)
            {
                _innerDbFile.Dispose();
                _innerDbFile = null;
            }

            if (_remoteStream != null)
            {
                _remoteStream.Dispose();
                _remoteStream = null;
            }

            if (File.Exists(_tempPath))
            {
                FileAttributes fileAttribute = File.GetAttributes(_tempPath);
                // The ReadOnly attribute is cleared first because File.Delete refuses read-only
                // files.
                fileAttribute &= ~FileAttributes.ReadOnly;
                File.SetAttributes(_tempPath, fileAttribute);
                File.Delete(_tempPath);
            }
        }

        private void LoadRemoteFileToLocal()
        {
            // Reads through the held stream, as a second open of the file clashes with a held
            // write handle.
            using (var localStream = new FileStream(_tempPath, FileMode.Create, FileAccess.Write))
            {
                // Right after opening, the stream is at position 0, so the whole remote file is
                // copied.
                _remoteStream.CopyTo(localStream);
            }
        }

        private void StoreLocalFileToRemote()
        {
            using (var localStream = new FileStream(_tempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Convert.ToInt32 throws OverflowException for a file larger than Int32.MaxValue
                // bytes.
                int length = Convert.ToInt32(localStream.Length);
                byte[] sqlCeData = new byte[length];
                localStream.Read(sqlCeData, 0, length);

                // Setting the length first drops old trailing bytes when the new content is
                // shorter. Seeking back is needed because earlier copies left the position at the
                // end.
                _remoteStream.SetLength(length);
                _remoteStream.Seek(0, SeekOrigin.Begin);
                _remoteStream.Write(sqlCeData, 0, length);
                _remoteStream.Flush();
            }
        }
    }
}

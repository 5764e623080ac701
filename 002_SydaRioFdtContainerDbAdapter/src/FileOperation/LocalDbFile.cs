/*
 * Wraps InnerDbFile so that a project database can be created or opened once per instance, after
 * which DbConnection becomes available. Read-only opens work on a private copy in a temp file,
 * while other modes and CreateNew use the original path. Dispose releases the open file and
 * deletes the temp file.
 */
using System;
using System.IO;
using OEMFDTContainer.Runtime;

namespace SydaRio.FdtContainer.DbAdapter.FileOperation {
    internal class LocalDbFile : IDbFile, IDisposable {
        private readonly string _filePath;
        private readonly string _tempPath;
        private InnerDbFile _innerDbFile;

        public LocalDbFile(string filePath) {
            _filePath = filePath;
            // GetTempFileName creates an empty file at once, so every instance owns a temp file
            // until Dispose removes it, even when nothing is opened read-only.
            _tempPath = Path.GetTempFileName();
        }

        public IDataManager DbConnection {
            get {
                if (_innerDbFile == null) {
                    throw new InvalidOperationException("No existing connection, please create or open a project first.");
                }

                return _innerDbFile.DbConnection;
            }
        }

        public void CreateNew() {
            if (_innerDbFile != null) {
                throw new InvalidOperationException("The DbFile was already openned.");
            }

            _innerDbFile = new InnerDbFile(_filePath);
            _innerDbFile.CreateNew();
        }

        public bool OpenFile(DataAccessModeEnum dataAccessMode) {
            if (_innerDbFile != null) {
                throw new InvalidOperationException("The DbFile was already openned.");
            }

            if (dataAccessMode == DataAccessModeEnum.ReadOnly) {
                // Read-only access works on a copy that overwrites the empty temp file, so the
                // original file is neither locked nor changed.
                File.Copy(_filePath, _tempPath, true);
                _innerDbFile = new InnerDbFile(_tempPath);
            } else {
                _innerDbFile = new InnerDbFile(_filePath);
            }

            return _innerDbFile.OpenFile(dataAccessMode);
        }

        public void SaveFile() {
            _innerDbFile.SaveFile();
        }

        public ProjectFileState GetProjectFileState() {
            // Uses its own short-lived InnerDbFile on the original path, independent of whether
            // this instance has opened anything.
            using (var innerDbFile = new InnerDbFile(_filePath)) {
                return innerDbFile.GetProjectFileState();
            }
        }

        public void Dispose() {
            if (_innerDbFile != null) {
                _innerDbFile.Dispose();
                _innerDbFile = null;
            }
            if (File.Exists(_tempPath)) {
                var info = new FileInfo(_tempPath);
                // File.Copy keeps the source attributes, so a read-only project gives a read-only
                // copy, which FileInfo.Delete would refuse; the attribute is cleared first.
                if (info.IsReadOnly) {
                    File.SetAttributes(_tempPath, FileAttributes.Normal);
                }
                info.Delete();
            }
        }
    }
}

/*
 * Stores one DTM catalogue as a text file at the path given to the constructor, with its icons and
 * bitmaps kept next to it. Content goes in and out through Load/Save or through streams. Every
 * content write first checks IsLocked from the base record, then clears a read-only attribute on
 * the file while holding the shared content lock. Icon calls build a new DTMCatalogIcons on the
 * same path each time, while bitmap calls go to the one DTMCatalogBitmaps made in the constructor.
 * Save is the one write here that raises the data-changed event.
 */
namespace SydaRio.FdtContainer.DbAdapter
{
    using System.Collections.ObjectModel;
    using OEMFDTContainer.Runtime.Callbacks;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// DTM目录数据对象
    /// </summary>
    internal class DTMCatalogRecord : DBRecord2, IDtmCatalogRecord3
    {
        #region 实例构造
        /// <summary>
        /// 实例构造
        /// </summary>
        public DTMCatalogRecord(string dtmCatalogueLocation)
        {
            _dtmCatalogueLocation = dtmCatalogueLocation;
            _bitmaps = new DTMCatalogBitmaps(dtmCatalogueLocation);
            // The parent folder is created up front so that later writes of the catalogue file
            // find it; GetDirectoryName returns null for a root path, and the null test skips that
            // case.
            string directoryName = Path.GetDirectoryName(dtmCatalogueLocation);
            if (directoryName != null && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            _dtmCatalogueContentLock = new object();
        }
        #endregion

        #region ID基类实现
        /// <summary>
        /// Declared with new, so it hides the base Dispose: a call made through this type runs this
        /// empty body, while a call through the base type runs the base one.
        /// </summary>
        public new void Dispose()
        {
        }
        #endregion

        #region Implementation of IDTMCatalogRecord2
        /// <summary>
        /// 读取目录内容
        /// </summary>
        /// <returns>目录内容</returns>
        public string Load()
        {
            // A catalogue that has never been saved reads as an empty string, not an error.
            if (!File.Exists(_dtmCatalogueLocation))
            {
                return string.Empty;
            }

            // Read under the content lock, so a Save running meanwhile is never read half written.
            lock (_dtmCatalogueContentLock)
            {
                return File.ReadAllText(_dtmCatalogueLocation);
            }
        }

        /// <summary>
        /// 写入目录内容
        /// </summary>
        /// <param name="content">目录内容</param>
        public void Save(string content)
        {
            // The record lock must be taken beforehand; without it the call throws and the file is
            // left as it was.
            if (!IsLocked)
            {
                throw new Exceptions.DataRecordNotLockedException(
                    DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveDtmCatalog);
            }
            lock (_dtmCatalogueContentLock)
            {
                // File.WriteAllText fails on a read-only file, so the flag is cleared first.
                RemoveReadonlyAttributeOfCatalogFile();

                File.WriteAllText(_dtmCatalogueLocation, content);
            }
            // Raised only after the new text is on disk and the content lock is released.
            RaiseDataChangedEvent();
        }

        public void SaveIcons(ReadOnlyCollection<DTMCatalogIcon> icons)
        {
            if (icons == null)
            {
                throw new System.ArgumentNullException("icons");
            }

            if (!IsLocked)
            {
                throw new Exceptions.DataRecordNotLockedException(
                    DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveDtmCatalog);
            }

            var dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);

            dtmCatalogIcons.SaveIcons(icons);
        }

        /// <summary>
        /// 读取图标
        /// </summary>
        public ReadOnlyCollection<DTMCatalogIcon> LoadIcons()
        {
            var dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);

            return dtmCatalogIcons.LoadIcons();
        }

        /// <summary>
        /// 清空所有图标
        /// </summary>
        public void ClearAllIcons()
        {
            var dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);

            dtmCatalogIcons.ClearAllIcons();
        }

        public void SaveBitmaps(ReadOnlyCollection<DtmCatalogBitmap> bitmaps)
        {
            _bitmaps.SaveBitmaps(bitmaps);
        }

        public void ClearAllBitmaps()
        {
            _bitmaps.ClearAllBitmaps();
        }

        public ReadOnlyCollection<FdtImageId> LoadBitmapInfo()
        {
            return _bitmaps.LoadBitmapInfo();
        }

        public Bitmap LoadBitmap(FdtImageId bitmapId)
        {
            return _bitmaps.LoadBitmap(bitmapId);
        }
        #endregion

        #region Implementation of IDtmCatalogRecordStream
        /// <summary>
                /// 打开流读取DTM目录文件件
                /// </summary>
                /// <returns>DTM目录内容的只读流</returns>
        public Stream OpenReadStream()
        {
            if (!File.Exists(_dtmCatalogueLocation))
            {
                // Unlike Load, a missing file yields null here, so callers must test the result
                // before reading.
                return null;
            }

            // FileShare.Read lets other readers open the file at the same time but refuses writers
            // while this stream is open; the caller owns the stream and must dispose it.
            return new FileStream(_dtmCatalogueLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// 打开流写入DTM目录
        /// </summary>
        /// <returns>DTM目录内容的写入流</returns>
        public Stream OpenWriteStream()
        {
            if (!IsLocked)
            {
                throw new Exceptions.DataRecordNotLockedException(
                    DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveDtmCatalog);
            }
            Stream result;

            lock (_dtmCatalogueContentLock)
            {
                RemoveReadonlyAttributeOfCatalogFile();

                // FileMode.Create truncates an existing catalogue at once, and FileShare.None
                // keeps every other open out until the caller disposes the stream. The content
                // lock covers only the opening, not the writes made later.
                result = new FileStream(_dtmCatalogueLocation, FileMode.Create, FileAccess.Write, FileShare.None);
            }

            return result;
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Returns at once when the file is missing or not read-only.
        /// </summary>
        private void RemoveReadonlyAttributeOfCatalogFile()
        {
            if (!File.Exists(_dtmCatalogueLocation))
            {
                return;
            }

            var fileInfo = new FileInfo(_dtmCatalogueLocation);

            if (!fileInfo.IsReadOnly)
            {
                return;
            }

            // Setting IsReadOnly to false already clears the attribute; the attributes are then
            // read again, and SetAttributes clears the flag only if it is still set.
            fileInfo.IsReadOnly = false;

            var attributes = File.GetAttributes(_dtmCatalogueLocation);

            if ((attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
            {
                return;
            }

            File.SetAttributes(_dtmCatalogueLocation, attributes & ~FileAttributes.ReadOnly);
        }
        #endregion

        #region 私有字段
        /// <summary>
        /// Shared by Load, Save and OpenWriteStream so that content reads and writes on this object
        /// do not overlap.
        /// </summary>
        private readonly object _dtmCatalogueContentLock;
        private readonly string _dtmCatalogueLocation;
        private readonly DTMCatalogBitmaps _bitmaps;
        #endregion
    }
}

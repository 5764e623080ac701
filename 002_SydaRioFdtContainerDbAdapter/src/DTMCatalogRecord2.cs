/*
 * Keeps a catalogue as one text file at the path given to the constructor, and creates that file's
 * directory up front. Reading works without any lock and treats a missing file as an empty
 * catalogue. Writing the text or the icons requires the record to be locked through the base
 * class. A text write clears a read-only attribute, overwrites the file and then raises the
 * data-changed event. Each icon operation builds a fresh DTMCatalogIcons on the same location, so
 * no icon state is kept between calls.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class DTMCatalogRecord2 : DBRecord2, IDTMCatalogRecord2, IDBRecord2, IDisposable
    {
        #region variables

        /// <summary>
        /// Serializes the attribute change and the write in Save for this instance; Load does not
        /// take it.
        /// </summary>
        private readonly object _dtmCatalogueContentLock;
        private readonly string _dtmCatalogueLocation;

        #endregion variables

        #region constructor

        public DTMCatalogRecord2(string dtmCatalogueLocation) : base()
        {
            _dtmCatalogueLocation = dtmCatalogueLocation;

            // GetDirectoryName returns null for a root path, which the null test skips; otherwise
            // a missing folder is created now so later writes do not fail on it.
            string dtmDirectory = Path.GetDirectoryName(dtmCatalogueLocation);
            if (dtmDirectory != null && !Directory.Exists(dtmDirectory))
            {
                Directory.CreateDirectory(dtmDirectory);
            }
            _dtmCatalogueContentLock = new object();
        }

        public void Dispose()
        {
            // currently we do not need to call any dispose method
            // but for the future it might be useful
        }

        #endregion constructor

        #region IDTMCatalogRecord2 Members

        public string Load()
        {
            // No file yields an empty string, so a catalogue never saved and an empty one look the
            // same to callers.
            if (!File.Exists(_dtmCatalogueLocation))
            {
                return string.Empty;
            }
            return File.ReadAllText(_dtmCatalogueLocation);
        }

        public void Save(string content)
        {
            // The lock state is checked before the content lock is taken, so an unlocked record
            // fails without touching the file.
            if (!IsLocked)
            {
                throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveDtmCatalog);
            }

            lock (_dtmCatalogueContentLock)
            {
                FileAttributes attributes;
                if (File.Exists(_dtmCatalogueLocation))
                {
                    attributes = File.GetAttributes(_dtmCatalogueLocation);
                    // Only the ReadOnly bit is removed and any other bits are kept:
                    // ReadOnly|Archive becomes Archive, so WriteAllText can overwrite the file.
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        attributes = (attributes & ~FileAttributes.ReadOnly);
                        File.SetAttributes(_dtmCatalogueLocation, attributes);
                    }
                }
                File.WriteAllText(_dtmCatalogueLocation, content);
            }
            // Raised after the content lock is released, so handlers never run while holding it.
            RaiseDataChangedEvent();
        }

        public void SaveIcons(ReadOnlyCollection<DTMCatalogIcon> icons)
        {
            if (icons == null)
            {
                throw new ArgumentNullException(nameof(icons));
            }

            if (!IsLocked)
            {
                throw new DataRecordNotLockedException(DbAdapterResource.DataRecordNotLockedExceptionCouldNotSaveDtmCatalog);
            }

            // Icons are stored relative to the catalogue location; a new helper per call means
            // nothing is cached here.
            DTMCatalogIcons dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);
            dtmCatalogIcons.SaveIcons(icons);
        }

        public ReadOnlyCollection<DTMCatalogIcon> LoadIcons()
        {
            // Loading icons does not check IsLocked.
            DTMCatalogIcons dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);
            return dtmCatalogIcons.LoadIcons();
        }

        public void ClearAllIcons()
        {
            DTMCatalogIcons dtmCatalogIcons = new DTMCatalogIcons(_dtmCatalogueLocation);
            dtmCatalogIcons.ClearAllIcons();
        }

        #endregion IDTMCatalogRecord2 Members
    }
}

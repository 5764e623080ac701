/*
 * Stores the bitmaps of a DTM catalogue as separate .bmp files in a Bitmaps folder beside the
 * catalogue file, together with an index file that maps each image ID to its generated file name.
 * SaveBitmaps rebuilds the index from a collection and writes each image and then the index.
 * LoadBitmapInfo rereads the index and returns its IDs. LoadBitmap looks an ID up in the in-memory
 * index, reading the index from disk first when the list is empty, and opens the matching file.
 * The _bitmaps list is the state these paths share.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    ///     暂存从目录取出的图像。
    /// </summary>
    class DTMCatalogBitmaps
    {
        /// <summary>
        /// Index file name; it lives in the same folder as the image files.
        /// </summary>
        private const string BitmapInfo = "BitmapInfo.dat";

        /// <summary>
        /// In-memory index; each entry pairs an image ID with the GUID file name, without
        /// extension, that the image was saved under.
        /// </summary>
        private readonly List<DtmBitmapItem> _bitmaps;

        /// <summary>
        /// Set once in the constructor; every path built by GetFilePath is combined onto it.
        /// </summary>
        private readonly string _bitmapFolder;

        public DTMCatalogBitmaps(string dtmCatalogueLocation)
        {
            _bitmapFolder = GetBitmapFolder(dtmCatalogueLocation);
            _bitmaps = new List<DtmBitmapItem>();
        }

        public void SaveBitmaps(ReadOnlyCollection<DtmCatalogBitmap> bitmaps)
        {
            // The index is rebuilt from scratch, so entries from an earlier save are dropped from
            // it, while the old .bmp files are not deleted here.
            _bitmaps.Clear();
            if (!Directory.Exists(_bitmapFolder))
            {
                Directory.CreateDirectory(_bitmapFolder);
            }

            foreach(var b in bitmaps)
            {
                // A new GUID in D format (hyphenated, 36 characters) gives each image a unique
                // file name, so the IDs never have to be usable as file names.
                var fileName = System.Guid.NewGuid().ToString("D");
                var item = new DtmBitmapItem() { BitmapId = b.BitmapId, FileName = fileName };
                _bitmaps.Add(item);
                SaveBitmap(fileName, b.Bitmap);
            }
            // The index is written only after every image file, so an exception while saving a
            // bitmap leaves the previous index file as it was.
            SaveBitmapsInfo();
        }

        public void ClearAllBitmaps()
        {
            if (!Directory.Exists(_bitmapFolder))
            {
                return;
            }
            try
            {
                // The recursive delete removes the images and the index together; IO and access
                // exceptions are swallowed, so the call returns normally even when files in use
                // stop the delete.
                Directory.Delete(_bitmapFolder, true);
            }
            catch (IOException) { }
            catch (System.UnauthorizedAccessException) { }
        }

        public ReadOnlyCollection<FdtImageId> LoadBitmapInfo()
        {
            // Rereads the file on every call, so the IDs reflect what is on disk rather than the
            // last SaveBitmaps call.
            LoadBitmapsInfo();
            return _bitmaps.Select(b => b.BitmapId).ToList().AsReadOnly();
        }

        public Bitmap LoadBitmap(FdtImageId bitmapId)
        {
            // The index is read lazily, only when the list is empty; a list filled by SaveBitmaps
            // or LoadBitmapInfo is reused as is.
            if (_bitmaps.Count == 0)
            {
                LoadBitmapsInfo();
            }

            var bitmap = _bitmaps.FirstOrDefault(b => b.BitmapId.Equals(bitmapId));
            if (bitmap == null)
            {
                throw new System.InvalidOperationException("The specified bitmap ID does not exist.");
            }
            return LoadBitmap(bitmap.FileName);
        }

        private static string GetBitmapFolder(string dtmCatalogueLocation)
        {
            // For example, data/cat.xml gives data/Bitmaps; GetDirectoryName yields null for a
            // root path, and the folder is then null.
            var folder = Path.GetDirectoryName(dtmCatalogueLocation);
            if (folder != null)
            {
                folder = Path.Combine(folder, "Bitmaps");
                return folder;
            }
            return null;
        }

        private void SaveBitmapsInfo()
        {
            var filePath = GetFilePath(BitmapInfo);
            using(var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, _bitmaps);
            }
        }

        private void LoadBitmapsInfo()
        {
            // Clearing first means a missing index file leaves an empty list rather than stale
            // entries.
            _bitmaps.Clear();
            var filePath = GetFilePath(BitmapInfo);
            if (!File.Exists(filePath))
            {
                return;
            }
            using(var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var formatter = new BinaryFormatter()
                {
                    Binder = new DbAdapterVersionIndepenentDeserializationBinder()
                };
                // Any deserialization failure, including a failed cast when the file holds another
                // type, becomes DBAdapterRecordReadException; errors from opening the stream lie
                // outside the try and propagate unchanged.
                try
                {
                    var b = (List<DtmBitmapItem>)formatter.Deserialize(stream);
                    _bitmaps.AddRange(b);
                }
                catch (System.Exception e)
                {
                    throw new DBAdapterRecordReadException("Invalid bitmap information file format.", e);
                }
            }
        }

        private void SaveBitmap(string fileName, Bitmap bitmap)
        {
            var filePath = GetFilePath(fileName + ".bmp");
            bitmap.Save(filePath);
        }

        private Bitmap LoadBitmap(string fileName)
        {
            var filePath = GetFilePath(fileName + ".bmp");
            // Image.FromFile keeps the file open until the returned image is disposed, so the
            // caller owns the result and its disposal.
            return (Bitmap)Image.FromFile(filePath);
        }

        private string GetFilePath(string fileName)
        {
            return Path.Combine(_bitmapFolder, fileName);
        }
    }
}

/*
 * Saves catalog icons to disk and loads them back from an Icons folder next to the catalogue file,
 * with one subfolder per device type named by its type GUID. SaveIcons groups the given icons by
 * TypeInfoId into DeviceIcons objects. Each of these writes a binary-serialized map from icon Id
 * to a newly generated GUID file name, then one .ico file per icon under that name. LoadIcons
 * walks every subfolder and parses its name back to a GUID. It restores the icons through the map
 * file, or, when no map exists, uses each .ico file name as the icon Id. ClearAllIcons removes the
 * device subfolders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter {
    internal class DTMCatalogIcons {
        /// <summary>
        /// Null when the catalogue location has no directory part; LoadIcons then returns an empty
        /// collection and ClearAllIcons does nothing, because Directory.Exists gives false for
        /// null.
        /// </summary>
        private readonly string _iconPath;

        public DTMCatalogIcons(string dtmCatalogueLocation) {
            _iconPath = GetIconPath(dtmCatalogueLocation);
        }

        public void SaveIcons(ReadOnlyCollection<DTMCatalogIcon> icons) {
            if (icons == null)
                throw new ArgumentNullException("icons");

            // Icons that share a TypeInfoId go to one DeviceIcons, so each device folder gets a
            // single map covering all its icons; a repeated Id within one device is dropped by
            // Add.
            var devicesWithIcons = CollectIconByDevice(icons);
            foreach (var device in devicesWithIcons) {
                device.Save();
            }
        }

        public ReadOnlyCollection<DTMCatalogIcon> LoadIcons() {
            var icons = new List<DTMCatalogIcon>();

            if (Directory.Exists(_iconPath)) {
                var subDirs = Directory.GetDirectories(_iconPath);
                // A subfolder whose name is not a GUID, or whose icons cannot be read, makes Load
                // throw DBAdapterRecordReadException, which ends the whole load instead of
                // skipping that folder.
                foreach (var subDir in subDirs) {
                    LoadDeviceIcons(subDir, icons);
                }
            }

            return icons.AsReadOnly();
        }

        /// <summary>
        ///     Removes the (possible) Icons directory from the file system.
        /// </summary>
        public void ClearAllIcons() {
            if (!Directory.Exists(_iconPath))
                return;

            // Only subfolders are removed; the Icons folder and any files directly inside it
            // remain. A subfolder that cannot be deleted may be left partly deleted while the loop
            // moves on to the next one.
            var subDirs = Directory.GetDirectories(_iconPath);
            foreach (var subDir in subDirs) {
                try {
                    Directory.Delete(subDir, true);
                } catch (IOException) {
                    //unhandled, directory not empty
                } catch (UnauthorizedAccessException) {
                    //unhandled, no permissions
                }
            }
        }

        /// <summary>
        /// Example: a catalogue at C:\Data\Catalog.xml gives C:\Data\Icons. Path.GetDirectoryName
        /// returns null for a root path such as C:\ or for null input, and null is then returned.
        /// </summary>
        private static string GetIconPath(string dtmCatalogueLocation) {
            var path = Path.GetDirectoryName(dtmCatalogueLocation);
            if (path != null) {
                path = Path.Combine(path, "Icons");
                return path;
            }

            return null;
        }

        private static void LoadDeviceIcons(string directory, List<DTMCatalogIcon> catalogIcons) {
            if (!Directory.Exists(directory))
                return;

            var icons = DeviceIcons.Load(directory);
            catalogIcons.AddRange(icons.Icons);
        }

        private IEnumerable<DeviceIcons> CollectIconByDevice(IEnumerable<DTMCatalogIcon> icons) {
            var devices = new Dictionary<Guid, DeviceIcons>();

            foreach (var icon in icons) {
                var typeInfoId = icon.TypeInfoId;

                DeviceIcons device;
                if (!devices.TryGetValue(typeInfoId, out device)) {
                    device = new DeviceIcons(_iconPath, icon.TypeInfoId);
                    devices.Add(typeInfoId, device);
                }

                device.Add(icon);
            }

            return devices.Values.ToList();
        }

        /// <summary>
        /// _iconMap maps each icon Id to the GUID string used as its .ico file name inside
        /// _baseFolder; Add and both load paths fill _iconMap and _icons together, and SaveIcons
        /// relies on that for its lookups.
        /// </summary>
        private class DeviceIcons {
            private const string MapFileName = "IconId.map";
            private readonly Guid _typeInfoId;
            private readonly string _baseFolder;
            private readonly Dictionary<string, string> _iconMap;
            private readonly List<DTMCatalogIcon> _icons;

            public DeviceIcons(string iconPath, Guid typeInfoId) {
                _typeInfoId = typeInfoId;
                // The D format, hyphen-separated hex groups without braces, is the folder name
                // that Load later parses back with new Guid.
                _baseFolder = Path.Combine(iconPath, _typeInfoId.ToString("D"));
                _iconMap = new Dictionary<string, string>();
                _icons = new List<DTMCatalogIcon>();
            }

            public ReadOnlyCollection<DTMCatalogIcon> Icons {
                get { return _icons.AsReadOnly(); }
            }

            public static DeviceIcons Load(string deviceIconPath) {
                if (deviceIconPath == null)
                    throw new ArgumentNullException("deviceIconPath");

                try {
                    var dirInfo = new DirectoryInfo(deviceIconPath);
                    // A folder name that is not a GUID throws FormatException here, and the catch
                    // wraps it like every other load failure.
                    var typeInfoId = new Guid(dirInfo.Name);
                    var basePath = dirInfo.Parent != null ? dirInfo.Parent.FullName : string.Empty;
                    var deviceIcons = new DeviceIcons(basePath, typeInfoId);
                    deviceIcons.LoadIcons();
                    return deviceIcons;
                } catch (Exception ex) {
                    throw new DBAdapterRecordReadException(DbAdapterResource.DbAdapterRecordReadExceptionErrorWhileLoadingIconFromCatalog, ex);
                }
            }

            public void Add(DTMCatalogIcon catalogIcon) {
                if (catalogIcon == null)
                    throw new ArgumentNullException("catalogIcon");
                if (catalogIcon.TypeInfoId != _typeInfoId)
                    throw new ArgumentException("Added icon of different device type.", "catalogIcon");
                // Only the first icon with a given Id is kept; later ones are traced and ignored,
                // which also stops _iconMap.Add from throwing on a repeated key.
                if (_icons.Exists(i => i.Id == catalogIcon.Id)) {
                    Trace.TraceError("The catalog icon ID [{0}] was used more than once in the device type [{1}].", catalogIcon.Id, _typeInfoId);
                    return;
                }

                // Each added icon gets a new random file name, so a save writes its files under
                // fresh names.
                _iconMap.Add(catalogIcon.Id, Guid.NewGuid().ToString("D"));
                _icons.Add(catalogIcon);
            }

            public void Save() {
                try {
                    if (!Directory.Exists(_baseFolder)) {
                        Directory.CreateDirectory(_baseFolder);
                    }

                    // The map is written before the icons; a failure in either step becomes
                    // DBAdapterRecordWriteException, and any files already written stay on disk.
                    SaveIconMap();
                    SaveIcons();
                } catch (Exception ex) {
                    throw new DBAdapterRecordWriteException("Failed to save an icon.", ex);
                }
            }

            /// <summary>
            /// Returns null instead of throwing when the file is missing or cannot be opened
            /// because of IO or permission errors, so the caller can end up with a catalog icon
            /// whose Icon is null. A file that exists but is not a valid icon still throws from the
            /// Icon constructor.
            /// </summary>
            private static Icon LoadIconFromFile(string filename) {
                if (!Path.IsPathRooted(filename)) {
                    throw new ArgumentException("Filename must be an absolute path.", "filename");
                }

                try {
                    if (!File.Exists(filename))
                        return null;

                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                        return new Icon(fs);
                    }
                } catch (IOException) {
                    return null; //File does not exist
                } catch (UnauthorizedAccessException) {
                    return null; //No permissions to read file
                }
            }

            private string GetMapFilePath() {
                return Path.Combine(_baseFolder, MapFileName);
            }

            private void SaveIconMap() {
                var filename = GetMapFilePath();

                using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
                    var serializer = new BinaryFormatter();
                    serializer.Serialize(fs, _iconMap);
                }
            }

            private void LoadIconMap() {
                var filename = GetMapFilePath();

                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                    // Deserialization goes through IconDeserializationBinder; a stream that does
                    // not yield a Dictionary<string, string> fails the cast, and any such failure
                    // is reported as an invalid map format.
                    var deserializer = new BinaryFormatter {
                        Binder = new IconDeserializationBinder(),
                    };

                    Dictionary<string, string> map;

                    try {
                        map = (Dictionary<string, string>)deserializer.Deserialize(fs);
                        foreach (var entry in map) {
                            _iconMap.Add(entry.Key, entry.Value);
                        }
                    } catch (Exception ex) {
                        throw new DBAdapterRecordReadException("Invalid icon id map file format.", ex);
                    }
                }
            }

            private void SaveIcons() {
                foreach (var icon in _icons) {
                    var id = icon.Id;
                    var fileName = _iconMap[id];
                    var iconFilePath = Path.Combine(_baseFolder, fileName + ".ico");

                    using (var fs = new FileStream(iconFilePath, FileMode.Create, FileAccess.Write)) {
                        icon.Icon.Save(fs);
                    }
                }
            }

            private void LoadIcons() {
                // With a map file, icons are loaded from the Id-to-file-name pairs it lists.
                // Without one, every top-level .ico file is loaded using its own name as the Id,
                // e.g. Folder.ico gives Id Folder, and a new random file name is recorded for it,
                // which a later Save would use.
                if (File.Exists(GetMapFilePath())) {
                    LoadWithMapFile();
                } else {
                    LoadWithoutMapFile();
                }
            }

            private void LoadWithMapFile() {
                LoadIconMap();
                foreach (var entry in _iconMap) {
                    LoadIcon(entry.Value, entry.Key);
                }
            }

            private void LoadWithoutMapFile() {
                var iconFiles = Directory.GetFiles(_baseFolder, "*.ico", SearchOption.TopDirectoryOnly);
                foreach (var iconFile in iconFiles) {
                    var fileName = Path.GetFileNameWithoutExtension(iconFile);
                    LoadIcon(fileName, fileName);
                    if (fileName != null)
                        _iconMap.Add(fileName, Guid.NewGuid().ToString("D"));
                }
            }

            /// <summary>
            /// A file named by the map but missing on disk throws InvalidOperationException outside
            /// the try; Load still turns it, like every failure here, into
            /// DBAdapterRecordReadException.
            /// </summary>
            private void LoadIcon(string fileName, string iconId) {
                var iconFile = Path.Combine(_baseFolder, fileName + ".ico");
                if (!File.Exists(iconFile)) {
                    throw new InvalidOperationException(DbAdapterResource.InvalidOperationExceptionInvalidIconFileNamesStoredInCatalogDirectory);
                }

                try {
                    var icon = LoadIconFromFile(iconFile);
                    var catalogIcon = new DTMCatalogIcon(_typeInfoId, iconId, icon);
                    _icons.Add(catalogIcon);
                } catch (Exception ex) {
                    throw new DBAdapterRecordReadException(
                        DbAdapterResource.DbAdapterRecordReadExceptionErrorWhileLoadingIconFromCatalog, ex);
                }
            }
        }
    }
}

// Stand-in for the FDT container runtime: the database adapter interfaces that a DB adapter plug-in implements.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;

namespace OEMFDTContainer.Runtime.Callbacks
{
    /// <summary>
    /// The database adapter of the frame. Besides the record access, the runtime opens, saves and
    /// closes the project file through it (members the adapter plug-in offers publicly).
    /// </summary>
    public interface IDBAdapter2
    {
        string FileName { get; }
        ReadOnlyCollection<string> ProjectNames { get; }
        bool Open(string databaseFile, DataAccessModeEnum dataAccessMode);
        void Save();
        void SaveAs(string databaseFile);
        void Close();
        IDTMCatalogRecord2 GetDtmCatalogRecord();
        IProjectRecord2 CreateNewProjectRecord(string projectName, UserInformation userInformation);
        IProjectRecord2 GetProjectRecord(string projectName, UserInformation userInformation, DataAccessModeEnum dataAccessMode, out UserInformation[] competitiveUser);
        void DeleteProjectRecord(string projectName);
    }

    public interface IDBRecord2
    {
        DBRecordEvents2 Events { get; }
        bool IsLocked { get; }
        bool Lock(UserInformation userInformation, out UserInformation lockedByUser);
        void Unlock();
    }

    public delegate void DBRecordLockEventHandler(object sender, UserInformation user);

    public delegate void DBRecordDataChangedEventHandler(object sender, UserInformation user, string changedData, string changeInfo);

    /// <summary>Events of a record: raised by the record, listened to by the runtime.</summary>
    public class DBRecordEvents2
    {
        public event DBRecordLockEventHandler Locked;
        public event DBRecordLockEventHandler Unlocked;
        public event DBRecordDataChangedEventHandler DataChanged;

        public void OnLocked(object sender, UserInformation user)
        {
            var handler = Locked;
            if (handler != null) handler(sender, user);
        }

        public void OnUnlocked(object sender, UserInformation user)
        {
            var handler = Unlocked;
            if (handler != null) handler(sender, user);
        }

        public void OnDataChanged(object sender, UserInformation user, string changedData, string changeInfo)
        {
            var handler = DataChanged;
            if (handler != null) handler(sender, user, changedData, changeInfo);
        }
    }

    public interface IProjectRecord2 : IDBRecord2, IDisposable
    {
        UserInformation User { get; }
        DataAccessModeEnum AccessMode { get; }
        string ProjectName { get; }
        string ProjectID { get; }
        string BulkDataRootPath { get; }
        IDTMTable2 DTMTable { get; }
        ITopologyTable2 TopologyTable { get; }
        void SaveEngineeringData(byte[] projectData);
        byte[] LoadEngineeringData();
        void SaveCustomAttributes(string xmlCustomAttributes);
        string LoadCustomAttributes();
    }

    public interface IDTMTable2
    {
        IDTMRecord2 this[string dtmId] { get; }
        IDTMRecord2 this[int index] { get; }
        IDTMRecord2 Add(string dtmId);
        void RemoveDTM(string dtmId);
        int Count();
    }

    public interface IDTMRecord2 : IDBRecord2
    {
        string DTMID { get; }
        IDTMInstanceData InstanceData { get; }
        void SaveEngineeringData(byte[] engineeringData);
        byte[] LoadEngineeringData();
        void SaveCustomAttributes(string customAttributesData);
        string LoadCustomAttributes();
    }

    public interface IDTMInstanceData : IDBRecord2
    {
        Guid FormatId { get; set; }
        IDTMInstanceDataRecord this[string key] { get; }
        IDTMInstanceDataRecord this[int index] { get; }
        IDTMInstanceDataRecord AddRecord(string key);
        void RemoveRecord(string key);
        int Count();
    }

    public interface IDTMInstanceDataRecord
    {
        string Key { get; }
        string Descriptor { get; set; }
        byte[] ReadData();
        void WriteData(byte[] data);
    }

    public interface ITopologyTable2
    {
        ITopologyRecord2 this[string nodeId] { get; }
        ITopologyRecord2 this[int index] { get; }
        ITopologyRecord2 Add(string nodeId);
        void Remove(string nodeId);
        int Count();
    }

    public interface ITopologyRecord2 : IDBRecord2
    {
        string NodeID { get; }
        void SaveEngineeringData(byte[] engineeringData);
        byte[] LoadEngineeringData();
        void SaveCustomAttributes(string customAttributesData);
        string LoadCustomAttributes();
    }

    public interface IDTMCatalogRecord2 : IDBRecord2, IDisposable
    {
        string Load();
        void Save(string content);
        void SaveIcons(ReadOnlyCollection<DTMCatalogIcon> icons);
        ReadOnlyCollection<DTMCatalogIcon> LoadIcons();
        void ClearAllIcons();
    }

    public interface IDtmCatalogRecordStream
    {
        Stream OpenReadStream();
        Stream OpenWriteStream();
    }

    public interface IDtmCatalogRecord3 : IDTMCatalogRecord2, IDtmCatalogRecordStream
    {
        void SaveBitmaps(ReadOnlyCollection<DtmCatalogBitmap> bitmaps);
        void ClearAllBitmaps();
        ReadOnlyCollection<FdtImageId> LoadBitmapInfo();
        Bitmap LoadBitmap(FdtImageId bitmapId);
    }

    /// <summary>An icon of a DTM type in the catalogue.</summary>
    public class DTMCatalogIcon
    {
        public DTMCatalogIcon(Guid typeInfoId, string id, Icon icon)
        {
            TypeInfoId = typeInfoId;
            Id = id;
            Icon = icon;
        }

        public Guid TypeInfoId { get; private set; }
        public string Id { get; private set; }
        public Icon Icon { get; private set; }
    }

    /// <summary>A bitmap of the catalogue with its image id.</summary>
    public class DtmCatalogBitmap
    {
        public DtmCatalogBitmap(FdtImageId bitmapId, Bitmap bitmap)
        {
            BitmapId = bitmapId;
            Bitmap = bitmap;
        }

        public FdtImageId BitmapId { get; private set; }
        public Bitmap Bitmap { get; private set; }
    }

    /// <summary>Identifies an image; equal when the ids are equal. Stored by the adapter with BinaryFormatter.</summary>
    [Serializable]
    public sealed class FdtImageId
    {
        private readonly string _id;

        public FdtImageId(string id)
        {
            _id = id;
        }

        public string Id { get { return _id; } }

        public override bool Equals(object obj)
        {
            var other = obj as FdtImageId;
            return other != null && string.Equals(_id, other._id, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return _id == null ? 0 : _id.GetHashCode();
        }

        public override string ToString()
        {
            return _id;
        }
    }
}

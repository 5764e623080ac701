using System;
using System.Data.Linq;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SydaRio.FdtContainer.DbAdapter.Database.DataCache;
using SydaRio.FdtContainer.DbAdapter.Exceptions;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Callbacks.Database;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;
using DataAccessModeEnum = OEMFDTContainer.Runtime.DataAccessModeEnum;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    internal class DataManager : IDataManager, IDisposable
    {
        private System.Data.SqlServerCe.SqlCeConnection _connection;
        private ProjectDatabase _projectDatabase;
        private readonly object _dbLock;
        private BinaryDataCache _binaryDataCache;
        private XmlDataCache _xmlDataCache;

        public DataManager(string projectFileName, DataAccessModeEnum accessMode)
        {
            ProjectFileName = projectFileName;
            AccessMode = accessMode;
            _dbLock = new object();
        }

        ~DataManager()
        {
            DisposeResource();
        }

        /// <summary>Gets the type of the access.</summary>
        /// <value>The type of the access.</value>
        public DataAccessModeEnum AccessMode { get; private set; }

        /// <summary>Gets the name of the project file.</summary>
        /// <value>The name of the project file.</value>
        public string ProjectFileName { get; private set; }

        /// <summary>Gets the projects name identity in this database.</summary>
        /// <value>
        /// Name / ID pairs of projects in this database. Method shall by empty if it cannot be opened.
        /// </value>
        public System.Collections.Generic.IEnumerable<ProjectIdentity> Projects
        {
            get
            {
                if (_projectDatabase == null) return null;
                lock (_dbLock)
                {
                    return _projectDatabase.Projects
                        .Select(p => new ProjectIdentity(p.ProjectName, p.ProjectId, p.MajorVersion, p.MinorVersion)).ToList();
                }
            }
        }

        /// <summary>Creates the new project file.</summary>
        /// <exception cref="CreateProjectRecordException">
        /// Not existed database file.
        /// Loaded data length in not same with the data length in assembly.
        /// Create new file failed.
        /// </exception>
        public void CreateNewProjectFile()
        {
            var fileInfo = new FileInfo(ProjectFileName);
            fileInfo.Directory.Create();

            Stream stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(
                        GetType().Namespace + ".Database.sdf"
                    );

            if (stream == null)
            {
                throw new CreateProjectRecordException(DbAdapterResource.CreateProjectRecordExceptionCannotLoadDatabaseFileFromAssembly);
            }

            var data = new byte[stream.Length];
            int loadedLength = stream.Read(data, 0, (int)stream.Length);
            stream.Dispose();
            if (loadedLength != data.Length)
            {
                throw new CreateProjectRecordException(DbAdapterResource.CreateProjectRecordExceptionLoadedDataLengthDoesNotMatchActualValue);
            }
            try
            {
                using (FileStream file = File.Create(ProjectFileName))
                {
                    file.Write(data, 0, loadedLength);
                }
            }
            catch (Exception)
            {
                throw new CreateProjectRecordException(string.Format(CultureInfo.CurrentCulture, DbAdapterResource.CreateProjectRecordExceptionCreateNewProjectFileFailed, ProjectFileName));
            }
        }

        /// <summary>Attempts to open the database.</summary>
        /// <returns>False if database is not valid.This method for "Create new project database".</returns>
        /// <exception cref="SqlCeNotInstalledException">Sql Ce is not installed</exception>
        public bool OpenConnection()
        {
            string fileMode;

            switch (AccessMode)
            {
                case DataAccessModeEnum.SharedRead:
                    fileMode = "Shared Read";
                    break;
                case DataAccessModeEnum.ReadOnly:
                    fileMode = "Read Only";
                    break;
                default:
                    fileMode = "Read Write";
                    break;
            }

            string baseConnStr = string.Format(
                    CultureInfo.InvariantCulture,
                    "Data Source='{0}';File Mode='{1}';Encrypt=FALSE;LCID=1033",
                    ProjectFileName, fileMode);

            var connStrBuilder = new StringBuilder(baseConnStr);

            // 由于Database File Assembly不能存取，因此用户必须指定目录来放置temp file，否则读取时必出错
            if (AccessMode == DataAccessModeEnum.ReadOnly)
            {
                connStrBuilder.Append(string.Format(
                CultureInfo.InvariantCulture,
                ";Temp File Directory='{0}'",
                GetAbsolutePath("Fdt2TestFrame", "Temp")));
            }

            try
            {
                _connection = new System.Data.SqlServerCe.SqlCeConnection(connStrBuilder.ToString());

            }
            catch (System.Data.SqlServerCe.SqlCeException exception)
            {
                throw new SqlCeNotInstalledException(DbAdapterResource.EnsureSqlCeInstalled, exception);
            }

            try
            {
                _connection.Open();
            }
            catch (System.Data.SqlServerCe.SqlCeException)
            {
                _connection.Dispose();
                _connection = null;
                return false;
            }

            lock (_dbLock)
            {
                _projectDatabase = new ProjectDatabase(_connection);
            }
            return true;
        }

        /// <summary>Creates the project.</summary>
        /// <param name="projectIdentity">The project identity.</param>
        /// <exception cref="ArgumentException">Project unique id has created.</exception>
        public void CreateProject(ProjectIdentity projectIdentity)
        {
            lock (_dbLock)
            {
                if (!_projectDatabase.Projects.Any<Project>(p => p.ProjectName == projectIdentity.Name
                    || p.ProjectId == projectIdentity.Id))
                {
                    var project = new Project
                        {
                            ProjectId = projectIdentity.Id,
                            ProjectName = projectIdentity.Name,
                            MajorVersion = projectIdentity.MajorVersion,
                            MinorVersion = projectIdentity.MinorVersion,
                        };
                    _projectDatabase.Projects.InsertOnSubmit(project);
                    _projectDatabase.SubmitChanges();
                }
                else
                {
                    throw new ArgumentException(DbAdapterResource.ProjectIdNotExist, "projectIdentity");
                }
            }
        }

        /// <summary>Loads all rows where the 'ProjectId' is same with id.</summary>
        /// <param name="projectRecord2">ProjectRecord 's Id is unique id.</param>
        /// <param name="loadForSaveAs"></param>
        public void LoadProject(IProjectRecord2 projectRecord2, bool loadForSaveAs)
        {
            // The caches are dropped under the same lock, so another load never loses its own.
            lock (_dbLock)
            {
                try
                {
                    // Load all data into memory cache
                    _binaryDataCache = new BinaryDataCache(_projectDatabase.BinaryData.ToArray());
                    _xmlDataCache = new XmlDataCache(_projectDatabase.XmlData.ToArray());

                    var project = GetProjectByProjectId(projectRecord2.ProjectID);

                    // Load ProjectData
                    LoadProjectData(projectRecord2 as ProjectRecord2);

                    // Load DTM
                    LoadDtms(project.Id, projectRecord2.DTMTable, loadForSaveAs);

                    // Load Topology
                    LoadTopologyNodes(project.Id, projectRecord2.TopologyTable);
                }
                finally
                {
                    _binaryDataCache = null;
                    _xmlDataCache = null;
                }
            }
        }

        public void LoadAllProjectData(IProjectRecord2 projectRecord2)
        {
            lock (_dbLock)
            {
                try
                {
                    // Load all data into memory cache
                    _binaryDataCache = new BinaryDataCache(_projectDatabase.BinaryData.ToArray());
                    _xmlDataCache = new XmlDataCache(_projectDatabase.XmlData.ToArray());

                    var project = GetProjectByProjectId(projectRecord2.ProjectID);

                    // Load DTM
                    LoadAllDtmData(project.Id, projectRecord2.DTMTable);
                }
                finally
                {
                    _binaryDataCache = null;
                    _xmlDataCache = null;
                }
            }
        }

        /// <summary>Saves all data having been loaded.</summary>
        /// <param name="projectRecord2">The project record.</param>
        /// <param name="saveAs"></param>
        public void SaveProject(IProjectRecord2 projectRecord2, bool saveAs)
        {
            lock (_dbLock)
            {
                var project = GetProjectByProjectId(projectRecord2.ProjectID);

                // Save ProjectData
                SaveProjectData(project.Id, projectRecord2, saveAs);

                // Save DTM
                SaveDtms(project.Id, projectRecord2.DTMTable, saveAs);

                // Save Topology
                SaveTopologyNodes(project.Id, projectRecord2.TopologyTable, saveAs);

                _projectDatabase.SubmitChanges();
            }
        }

        /// <summary>Deletes the project.</summary>
        /// <param name="projectIdentity">The project identity.</param>
        public void DeleteProject(ProjectIdentity projectIdentity)
        {
            lock (_dbLock)
            {
                var project = GetProjectByProjectId(projectIdentity.Id.ToString());

                // Remove DTM
                RemoveDtms(project);

                // Remove Topology
                RemoveTopologyNodes(project);

                // Remove ProjectData
                RemoveProjectData(project);

                _projectDatabase.Projects.DeleteOnSubmit(project);
                _projectDatabase.SubmitChanges();
            }
        }

        /// <summary>Closes the database.</summary>
        public void CloseConnection()
        {
            lock (_dbLock)
            {
                if (_projectDatabase != null)
                {
                    _projectDatabase.Connection.Close();
                    _projectDatabase.Dispose();
                    _projectDatabase = null;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            DisposeResource();
            GC.SuppressFinalize(this);
        }

        protected void DisposeResource()
        {
            if (_projectDatabase != null)
            {
                _projectDatabase.Dispose();
                _projectDatabase = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        #endregion

        private static int GetBinaryDataSegment(byte[] data, int indexInSourceArray, out byte[] newData)
        {
            // Every column is 8000 bytes in maximum
            int length = data.Length - indexInSourceArray;
            if (length <= 0)
            {
                newData = null;
                return indexInSourceArray;
            }
            length = length > DatabaseConstants.BinaryDataColumnMaxLength ? DatabaseConstants.BinaryDataColumnMaxLength : length;
            newData = new byte[length];
            Array.Copy(data, indexInSourceArray, newData, 0, length);
            indexInSourceArray += length;
            return indexInSourceArray;
        }

        private static int GetStringDataSegment(string data, int indexInSource, out string newData)
        {
            // Every column is 8000 bytes in maximum
            int length = data.Length - indexInSource;
            if (length <= 0)
            {
                newData = null;
                return indexInSource;
            }
            length = length > DatabaseConstants.XmlDataColumnMaxLength ? DatabaseConstants.XmlDataColumnMaxLength : length;     // 为了能切分为可能含有头尾BOM数据的XML片
            newData = data.Substring(indexInSource, length);
            indexInSource += length;
            return indexInSource;
        }

        /// <summary>
        /// 获取相对于应用程序的数据存储的绝对路径，此接口用于替代Path类的GetAbsolutePath方法（千万不可使用）。
        /// </summary>
        /// <param name="applicationName">所需存取数据的应用程序目录名字串.</param>
        /// <param name="path">基于此应用程序数据存储区域的相对路径.</param>
        /// <returns>给定的相对路径相对于存储应用程序数据的绝对路径.</returns>
        /// <remarks>
        /// 在Windows NT 6(Windows Vista,Windows 7,...)之后的操作系统中,
        /// 通过常规方法获取的"Application Data"目录对于非管理员权限程序是只读的,
        /// 无法存取(如当前版本下的"Configurator","Test Frame");
        /// 因此,本接口获取公共区域(Public)的"Application Data"目录,
        /// 供"Configurator","Test Frame"使用.
        /// </remarks>
        private static string GetAbsolutePath(string applicationName, string path)
        {
            if (path.StartsWith(@".\", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(@"./", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(2);
            }
            else if (path.StartsWith(@"\", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(@"/", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(1);
            }

            string appDataPath = Path.Combine("SydaRio", applicationName);
            if (!Path.IsPathRooted(appDataPath))
            {
                string baseApplicationDataPath = null;
                bool isWindowsNT6OrHigher = (Environment.OSVersion.Version.Major >= 6);
                if (isWindowsNT6OrHigher)
                {
                    string specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string driverLetterPart = Path.GetPathRoot(specialFolderPath);
                    if (driverLetterPart != null)
                    {
                        baseApplicationDataPath = Path.Combine(driverLetterPart, Path.Combine("Users", "Public"));
                    }
                }
                if (baseApplicationDataPath == null)
                {
                    baseApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
#if DEBUG
                    if (isWindowsNT6OrHigher)
                    {
                        Debug.Fail("The system is Windows NT 6 (Vista or Later), please check the reason.");
                    }
#endif
                }
                appDataPath = Path.Combine(baseApplicationDataPath, appDataPath);
            }

            var filePath = Path.Combine(appDataPath, path);
            if (!Directory.Exists(filePath))
            {
                // Just create the directories in order, don't use this method: VisualHFDD.Helpers.FileIOHelper.EnsureDirectoryExist
                // Because it involved System.Diagnostics.Assert method, it has not been compiled in the TestFrame
                Directory.CreateDirectory(filePath);
            }
            return filePath;
        }

        private Project GetProjectByProjectId(string projectId)
        {
            lock (_dbLock)
            {
                var id = new Guid(projectId);
                return _projectDatabase.Projects.First(p => p.ProjectId == id);
            }
        }

        private void SaveDtms(int projectId, IDTMTable2 dtmTable2, bool saveAs)
        {
            var dtmList = CloneDtmListInProject(projectId);
            foreach (var dtm in dtmList)
            {
                bool exist = ((DTMTable2)dtmTable2).DoesDtmIdExist(dtm.DTMId.ToString());
                if (!exist)
                {
                    RemoveSingleDtm(dtm);
                }
            }

            for (int i = 0; i < dtmTable2.Count(); ++i)
            {
                IDTMRecord2 dtm = dtmTable2[i];
                SaveSingleDtm(projectId, dtm, saveAs);
            }
        }

        private void SaveSingleDtm(int projectId, IDTMRecord2 dtm, bool saveAs)
        {
            lock (_dbLock)
            {
                var dtmId = new Guid(dtm.DTMID);

                var dtmTable = _projectDatabase.DTMs;
                var dtmList = saveAs ? new System.Collections.Generic.List<DTM>(0)
                    : dtmTable.Where(d => d.DTMId == dtmId)
                        .Where(d => d.ProjectId == projectId).ToList();
                if (dtmList.Count == 0)
                {
                    // Add
                    var newDtm = new DTM
                        {
                            DTMId = dtmId,
                            FormatId = dtm.InstanceData.FormatId,
                            ProjectId = projectId,
                        };
                    dtmTable.InsertOnSubmit(newDtm);
                }
                else
                {
                    // Update
                    dtmList[0].FormatId = dtm.InstanceData.FormatId;
                }

                // Data
                var dtmRecord2 = (DTMRecord2)dtm;
                if (saveAs || dtmRecord2.IsDirty())
                {
                    byte[] engineeringData = dtmRecord2.GetEngineeringDataForSave();
                    SaveBinaryData(dtmId, engineeringData, saveAs);

                    string customizedAttributions = dtmRecord2.GetCustomAttributesForSave();
                    SaveXmlData(dtmId, customizedAttributions, saveAs);
                }

                var dataTable = _projectDatabase.DTMInstanceData;
                var dataRecords = dataTable.Where(data => data.Id == dtmId);
                foreach (var data in dataRecords)
                {
                    bool exist = ((SydaRio.FdtContainer.DbAdapter.DTMInstanceData)dtm.InstanceData).DoesInstanceDataExist(data.Key);
                    if (!exist)
                    {
                        RemoveBinaryDataAndXmlData(data.DataIndex);
                        _projectDatabase.DTMInstanceData.DeleteOnSubmit(data);
                    }
                }

                SaveDtmInstanceData(dtm, saveAs);
            }
        }

        private void SaveDtmInstanceData(IDTMRecord2 dtm, bool saveAs)
        {
            lock (_dbLock)
            {
                var instanceDatas = dtm.InstanceData;
                var dataTable = _projectDatabase.DTMInstanceData;
                var dtmId = new Guid(dtm.DTMID);
                for (int i = 0; i < instanceDatas.Count(); ++i)
                {
                    var dataRecord = instanceDatas[i];

                    var dataRecords = saveAs ? new System.Collections.Generic.List<DTMInstanceData>(0)
                        : dataTable.Where(r => r.Id == dtmId)
                            .Where(r => r.Key == dataRecord.Key).ToList();
                    Guid dataIndex;
                    if (dataRecords.Count == 0)
                    {
                        // Add
                        dataIndex = Guid.NewGuid();
                        var data = new DTMInstanceData
                            {
                                Id = dtmId,
                                Key = dataRecord.Key,
                                Descriptor = dataRecord.Descriptor,
                                DataIndex = dataIndex,
                            };
                        dataTable.InsertOnSubmit(data);
                    }
                    else
                    {
                        // Update
                        dataRecords[0].Descriptor = dataRecord.Descriptor;
                        dataIndex = dataRecords[0].DataIndex;
                    }

                    var record2 = (DTMInstanceDataRecord)dataRecord;
                    if (saveAs || record2.IsDirty())
                    {
                        var data = record2.InternalReadDataToSave();
                        SaveBinaryData(dataIndex, data, saveAs);
                    }

                    // Swap data reader
                    record2.InternalSetDataReader(new DtmInstanceDataReader(() => LoadDtmInstanceData(dtmId, dataRecord.Key)));
                }
            }
        }

        private void SaveProjectData(int projectId, IProjectRecord2 projectRecord2, bool saveAs)
        {
            lock (_dbLock)
            {
                var table = _projectDatabase.Projects;
                var projects = table.Where(p => p.Id == projectId).ToList();
                if (projects.Count == 0)
                {
                    throw new InvalidOperationException("Must create the project first.");
                }

                var project = projects[0];
                if (project.ProjectId.ToString() != projectRecord2.ProjectID)
                {
                    throw new ArgumentException("The project unique id changed.");
                }
                // Update project name
                project.ProjectName = projectRecord2.ProjectName;

                var record2 = (ProjectRecord2)projectRecord2;
                if (saveAs || record2.IsDirty())
                {
                    var projectGuid = new Guid(projectRecord2.ProjectID);
                    SaveBinaryData(projectGuid, projectRecord2.LoadEngineeringData(), saveAs);
                    SaveXmlData(projectGuid, projectRecord2.LoadCustomAttributes(), saveAs);
                }
            }
        }

        private void SaveTopologyNodes(int projectId, ITopologyTable2 topologyTable2, bool saveAs)
        {
            lock (_dbLock)
            {
                var table = _projectDatabase.TopologyNodes;
                var topologyNodes = saveAs ? new System.Collections.Generic.List<Topology>(0)
                    : table.Where(t => t.ProjectId == projectId).ToList();

                // First remove
                foreach (Topology node in topologyNodes)
                {
                    bool exist = ((TopologyTable2)topologyTable2).DoesNodeIdExist(node.NodeId.ToString());
                    if (!exist)
                    {
                        RemoveBinaryDataAndXmlData(node.DataIndex);
                        table.DeleteOnSubmit(node);
                    }
                }

                for (int i = 0; i < topologyTable2.Count(); ++i)
                {
                    var record = topologyTable2[i];
                    var nodeId = new Guid(record.NodeID);

                    var topologyNode = saveAs ? null
                        : table.Where(t => t.NodeId == nodeId)
                        .FirstOrDefault(t => t.ProjectId == projectId);

                    Topology node;
                    if (topologyNode == null)
                    {
                        // Add
                        node = new Topology
                        {
                            NodeId = new Guid(record.NodeID),
                            DataIndex = Guid.NewGuid(),
                            ProjectId = projectId,
                        };
                        table.InsertOnSubmit(node);
                    }
                    else
                    {
                        node = topologyNode;
                    }

                    var record2 = (TopologyRecord2)record;
                    if (saveAs || record2.IsDirty())
                    {
                        var engData = record.LoadEngineeringData();
                        SaveBinaryData(node.DataIndex, engData, saveAs);

                        var custAttrs = record.LoadCustomAttributes();
                        SaveXmlData(node.DataIndex, custAttrs, saveAs);
                    }
                }
            }
        }

        /// <summary>把二进制数据分段存储在数据库中（svn_id 10208 增量更新技术的重要组成部分）</summary>
        /// <param name="id">Data index</param>
        /// <param name="data">二进制数据序列</param>
        /// <param name="saveAs"></param>
        private void SaveBinaryData(Guid id, byte[] data, bool saveAs)
        {
            Table<BinaryData> table = _projectDatabase.BinaryData;
            var segments = saveAs ? new System.Collections.Generic.List<BinaryData>(0)
                : table.Where(binData => binData.Id == id)
                                .OrderBy(binData => binData.Index).ToList();
            if (data == null)
            {
                table.DeleteAllOnSubmit(segments);
                return;
            }

            int index = 0;
            int indexInSource = 0;
            foreach (var segment in segments)
            {
                if ((data.Length - indexInSource) > 0)
                {
                    byte[] newData;
                    indexInSource = GetBinaryDataSegment(data, indexInSource, out newData);
                    segment.Data = newData;
                    index = segment.Index + 1;
                }
                else
                {
                    table.DeleteOnSubmit(segment);
                }
            }

            // Add the remaining segments operations to the dataBase.
            while ((data.Length - indexInSource) > 0)
            {
                byte[] newData;
                indexInSource = GetBinaryDataSegment(data, indexInSource, out newData);
                var datSegment = new BinaryData
                {
                    Id = id,
                    Index = index,
                    Data = newData,
                    PrimaryKey = Guid.NewGuid(),
                };
                table.InsertOnSubmit(datSegment);
                ++index;
            }
        }


        /// <summary>把XML数据分段存储在数据库中（svn_id 10208 增量更新技术的重要组成部分）</summary>
        /// <param name="id">DTM Id</param>
        /// <param name="data">Xml data</param>
        /// <param name="saveAs"></param>
        private void SaveXmlData(Guid id, string data, bool saveAs)
        {
            Table<XmlData> table = _projectDatabase.XmlData;
            var records = saveAs ? new System.Collections.Generic.List<XmlData>(0)
                : table.Where(d => d.Id == id)
                                .OrderBy(d => d.Index).ToList();
            if (data == null)
            {
                table.DeleteAllOnSubmit(records);
                return;
            }

            int index = 0;
            int indexInSource = 0;
            string newDataStr;
            foreach (var record in records)
            {
                if ((data.Length - indexInSource) > 0)
                {
                    indexInSource = GetStringDataSegment(data, indexInSource, out newDataStr);
                    record.Data = newDataStr;
                    index = record.Index + 1;
                }
                else
                {
                    table.DeleteOnSubmit(record);
                }
            }

            // Add the remaining segments operations to the dataBase.
            while ((data.Length - indexInSource) > 0)
            {
                indexInSource = GetStringDataSegment(data, indexInSource, out newDataStr);
                var datSegment = new XmlData
                {
                    Id = id,
                    Index = index,
                    Data = newDataStr,
                    PrimaryKey = Guid.NewGuid(),
                };
                table.InsertOnSubmit(datSegment);
                ++index;
            }
        }

        private void LoadProjectData(ProjectRecord2 projectRecord2)
        {
            lock (_dbLock)
            {
                var id = new Guid(projectRecord2.ProjectID);
                byte[] data = LoadBinaryData(id);
                projectRecord2.InternalSetEngineeringData(data);

                var xmlStr = LoadXmlData(id);
                projectRecord2.InternalSetCustomAttributes(xmlStr);
            }
        }

        private void LoadDtms(int projectId, IDTMTable2 dtmTable2, bool loadForSaveAs)
        {
            lock (_dbLock)
            {
                // Read DTM
                IQueryable<DTM> dtmRecords = _projectDatabase.DTMs
                    .Where(dtm => dtm.ProjectId == projectId);
                foreach (var dtm in dtmRecords)
                {
                    var dtmId = dtm.DTMId;
                    var dtm2 = dtmTable2.Add(dtmId.ToString());

                    // Engineering Data
                    var data = LoadBinaryData(dtmId);

                    var record2 = (DTMRecord2)dtm2;
                    record2.SetEngineeringDataOnLoad(data);

                    // Customized Attributes
                    string customXmlStr = LoadXmlData(dtmId);
                    record2.SetCustomAttributesOnLoad(customXmlStr);

                    var instanceData = (SydaRio.FdtContainer.DbAdapter.DTMInstanceData)dtm2.InstanceData;

                    // Format ID
                    instanceData.InternalSetFormatId(dtm.FormatId);

                    var dataRecords = _projectDatabase.DTMInstanceData
                        .Where(data2 => data2.Id == dtmId);
                    foreach (var data2 in dataRecords)
                    {
                        var record = (DTMInstanceDataRecord)instanceData.InternalAddRecord(data2.Key);
                        record.InternalSetDescriptor(data2.Descriptor);

                        // Swap data reader
                        record.InternalSetDataReader(new DtmInstanceDataReader(() => LoadDtmInstanceData(dtmId, record.Key)));

                        // Read data statically
                        if (loadForSaveAs)
                        {
                            var dataBytes = LoadDtmInstanceData(dtmId, record.Key);
                            record.WriteData(dataBytes);
                        }

                    }
                }
            }
        }

        private void LoadAllDtmData(int projectId, IDTMTable2 dtmTable2)
        {
            lock (_dbLock)
            {
                // Read DTM
                System.Collections.Generic.List<Guid> dtmIds = _projectDatabase.DTMs
                    .Where(dtm => dtm.ProjectId == projectId)
                    .Select(dtm => dtm.DTMId)
                    .ToList();

                for (int i = 0; i < dtmTable2.Count(); i++)
                {
                    var dtm = dtmTable2[i];
                    var dtmId = new Guid(dtm.DTMID);

                    if (dtmIds.Contains(dtmId))
                    {
                        for (int j = 0; j < dtm.InstanceData.Count(); j++)
                        {
                            var instanceData = dtm.InstanceData[j];
                            ((DTMInstanceDataRecord)instanceData).InternalLoadDataForSaveAs();
                        }
                    }
                }
            }
        }

        private void LoadTopologyNodes(int projectId, ITopologyTable2 topologyTable2)
        {
            lock (_dbLock)
            {
                // Read topology nodes
                IQueryable<Topology> records = _projectDatabase.TopologyNodes
                    .Where(t => t.ProjectId == projectId);

                foreach (var record in records)
                {
                    var node = (TopologyRecord2)topologyTable2.Add(record.NodeId.ToString());

                    // Engineering Data
                    var data = LoadBinaryData(record.DataIndex);
                    node.InternalSetEngineeringData(data);

                    // Customized Attributes
                    var customXmlStr = LoadXmlData(record.DataIndex);
                    node.InternalSetCustomAttributes(customXmlStr);
                }
            }
        }

        /// <summary>从数据库中读取二进制数据并将它们串接起来</summary>
        /// <param name="id">Id</param>
        /// <returns>读取到的连续的二进制数据</returns>
        private byte[] LoadBinaryData(Guid id)
        {
            if (_binaryDataCache == null)
            {
                return LoadBinaryDataFromDb(id);
            }
            return _binaryDataCache[id];
        }

        private byte[] LoadBinaryDataFromDb(Guid id)
        {
            System.Collections.Generic.List<BinaryData> segments = _projectDatabase.BinaryData
                .Where(d => d.Id == id)
                 .OrderBy(d => d.Index).ToList();

            int totalLength = 0;
            foreach (var data in segments)
            {
                totalLength += data.Data.Length;
            }
            if (totalLength == 0) return null;

            byte[] returnData = new byte[totalLength];
            int indexInReturnData = 0;
            foreach (var data in segments)
            {
                data.Data.ToArray().CopyTo(returnData, indexInReturnData);
                indexInReturnData += data.Data.Length;
            }
            return returnData;
        }

        /// <summary>
        /// 从数据库中读取XML数据并将它们串接起来
        /// </summary>
        /// <param name="id">Data index</param>
        /// <returns>读取到的XML数据串</returns>
        private string LoadXmlData(Guid id)
        {
            return _xmlDataCache[id];
        }

        private byte[] LoadDtmInstanceData(Guid dtmId, string key)
        {
            lock (_dbLock)
            {
                var data = _projectDatabase.DTMInstanceData
                    .Where(r => r.Id == dtmId)
                    .Where(r => r.Key == key).ToList();
                if (data.Count == 0)
                {
                    throw new DbAdapter2Exception("DTM instance data not found.");
                }

                var dataIndex = data[0].DataIndex;
                return LoadBinaryData(dataIndex);
            }
        }

        private void RemoveProjectData(Project project)
        {
            lock (_dbLock)
            {
                RemoveBinaryDataAndXmlData(project.ProjectId);
            }
        }

        private void RemoveDtms(Project project)
        {
            var dtmRecords = CloneDtmListInProject(project.Id);
            foreach (var dtm in dtmRecords)
            {
                RemoveSingleDtm(dtm);
            }
        }

        private System.Collections.Generic.List<DTM> CloneDtmListInProject(int projectId)
        {
            lock (_dbLock)
            {
                var dtmRecords = _projectDatabase.DTMs
                    .Where(dtm => dtm.ProjectId == projectId);
                return dtmRecords.ToList();
            }
        }

        private void RemoveSingleDtm(DTM dtm)
        {
            lock (_dbLock)
            {
                var dtmId = dtm.DTMId;
                var dataRecords = _projectDatabase.DTMInstanceData
                    .Where(r => r.Id == dtmId);
                foreach (var data in dataRecords)
                {
                    RemoveBinaryDataAndXmlData(data.DataIndex);
                    _projectDatabase.DTMInstanceData.DeleteOnSubmit(data);
                }
                RemoveBinaryDataAndXmlData(dtmId);
                _projectDatabase.DTMs.DeleteOnSubmit(dtm);
            }
        }

        private void RemoveTopologyNodes(Project project)
        {
            lock (_dbLock)
            {
                var topologyNodes = _projectDatabase.TopologyNodes
                    .Where(t => t.ProjectId == project.Id);
                foreach (var node in topologyNodes)
                {
                    RemoveBinaryDataAndXmlData(node.DataIndex);
                    _projectDatabase.TopologyNodes.DeleteOnSubmit(node);
                }
            }
        }

        private void RemoveBinaryDataAndXmlData(Guid id)
        {
            var binRecords = _projectDatabase.BinaryData
                .Where(r => r.Id == id).ToList();
            _projectDatabase.BinaryData.DeleteAllOnSubmit(binRecords);

            var xmlRecords = _projectDatabase.XmlData
                .Where(r => r.Id == id).ToList();
            _projectDatabase.XmlData.DeleteAllOnSubmit(xmlRecords);
        }
    }
}

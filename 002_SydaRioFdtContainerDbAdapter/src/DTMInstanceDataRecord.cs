/*
 * Holds the data bytes of one DTM instance, together with a descriptor string. While the record is
 * dirty the bytes sit in memory; while it is clean they sit behind a reader delegate. WriteData
 * and InternalLoadDataForSaveAs put bytes in memory and mark the record dirty.
 * InternalReadDataToSave hands those bytes over and leaves the record clean, after which ReadData
 * calls the reader given by InternalSetDataReader. Data and descriptor use separate locks, so
 * neither waits on the other.
 */
namespace SydaRio.FdtContainer.DbAdapter
{
    #region 引用命名空间
    using OEMFDTContainer.Runtime.Callbacks;
    #endregion

    /// <summary>
    /// DTM实例数据层
    /// </summary>
    internal class DTMInstanceDataRecord : IDTMInstanceDataRecord
    {
        #region 同步对象
        private readonly object _dataLock;
        private readonly object _descriptorLock;
        #endregion

        #region 实例构造
        /// <summary>
        /// 实例构造
        /// </summary>
        public DTMInstanceDataRecord(string key)
        {
            Key = key;
            _dataLock = new object();
            _descriptorLock = new object();
            // A new record starts dirty with no data, so ReadData returns null until something is
            // written or a reader is set.
            _isDirty = true;
        }
        #endregion

        #region 公有属性
        /// <summary>
        /// 获取或设置工程描述符
        /// </summary>
        public string Descriptor
        {
            get
            {
                return _descriptor;
            }

            set
            {
                lock (_descriptorLock)
                {
                    _descriptor = value;
                }
            }
        }

        /// <summary>
        /// 获取键值
        /// </summary>
        public string Key { get; private set; }
        #endregion

        #region 公有方法
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns>数据</returns>
        public byte[] ReadData()
        {
            lock (_dataLock)
            {

                // In the clean state the reader is called on every read; nothing is cached.
                return _isDirty ? _data : _dataReader();
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="data">数据</param>
        public void WriteData(byte[] data)
        {

            lock (_dataLock)
            {
                _data = data;
                _isDirty = true;
            }
        }
        #endregion

        #region 内部方法
        internal bool IsDirty()
        {
            return _isDirty;
        }
        internal void InternalSetDataReader(DtmInstanceDataReader reader)
        {

            lock (_dataLock)
            {
                _dataReader = reader;
                _isDirty = false;
            }
        }
        /// <summary>
        /// Pulls the stored bytes into memory so they can be written to a new target; does nothing
        /// when the record is already dirty.
        /// </summary>
        internal void InternalLoadDataForSaveAs()
        {

            lock (_dataLock)
            {
                if (!_isDirty)
                {
                    _data = _dataReader();
                    _isDirty = true;
                }
            }
        }
        /// <summary>
        /// Example: after WriteData(x), this returns x, sets the data to null and marks the record
        /// clean, so the next ReadData goes to the reader.
        /// </summary>
        internal byte[] InternalReadDataToSave()
        {
            lock (_dataLock)
            {
                var result = _data;
                _isDirty = false;
                _data = null;
                return result;
            }
        }
        internal void InternalSetDescriptor(string descriptor)
        {

            lock (_descriptorLock)
            {
                _descriptor = descriptor;
            }
        }
        #endregion

        #region 私有字段
        private byte[] _data;
        private string _descriptor;
        private bool _isDirty;
        private DtmInstanceDataReader _dataReader;
        #endregion
    }
}

/*
 * Groups a sequence of XmlData items by their Id into one XmlDataBuilder per Id, once, in the
 * constructor, and then answers lookups by Id with that builder's Value.
 */
using System;
using System.Collections.Generic;

namespace SydaRio.FdtContainer.DbAdapter.Database.DataCache
{
    /// <summary>
    /// XML数据缓存
    /// </summary>
    internal class XmlDataCache
    {
        private readonly Dictionary<Guid, XmlDataBuilder> _datas;

        /// <summary>
        /// 实例构造
        /// </summary>
        public XmlDataCache(IEnumerable<XmlData> data)
        {
            _datas = new Dictionary<Guid, XmlDataBuilder>();
            LoadDatas(data);
        }

        public string this[Guid id]
        {
            get
            {
                XmlDataBuilder builder;
                // An Id with no items gives null rather than an exception.
                return _datas.TryGetValue(id, out builder) ? builder.Value : null;
            }
        }

        private void LoadDatas(IEnumerable<XmlData> data)
        {
            foreach (var item in data)
            {
                var id = item.Id;

                XmlDataBuilder builder;
                if (!_datas.TryGetValue(id, out builder))
                {
                    builder = new XmlDataBuilder();
                    _datas.Add(id, builder);
                }
                // Items that share an Id are all registered on the same builder, in the order the
                // sequence yields them.
                builder.Register(item);
            }
        }
    }
}

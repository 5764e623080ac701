/*
 * Gathers binary data rows at construction into one BinaryDataBuilder per Id, so all rows that
 * share an Id feed the same builder. The indexer returns that builder's Value, or null for an Id
 * that no row carried. Nothing is added after construction.
 */
using System;
using System.Collections.Generic;

namespace SydaRio.FdtContainer.DbAdapter.Database.DataCache
{
    internal class BinaryDataCache
    {
        private readonly Dictionary<Guid, BinaryDataBuilder> _datas;

        public BinaryDataCache(IEnumerable<BinaryData> data)
        {
            _datas = new Dictionary<Guid, BinaryDataBuilder>();
            LoadDatas(data);
        }

        public byte[] this[Guid id]
        {
            get
            {
                BinaryDataBuilder builder;
                if (_datas.TryGetValue(id, out builder))
                {
                    return builder.Value;
                }
                return null;
            }
        }

        private void LoadDatas(IEnumerable<BinaryData> data)
        {
            foreach (BinaryData item in data)
            {
                Guid id = item.Id;
                BinaryDataBuilder builder;
                if (!_datas.TryGetValue(id, out builder))
                {
                    builder = new BinaryDataBuilder();
                    _datas.Add(id, builder);
                }
                // Rows are registered in the order the sequence yields them, and several rows with
                // the same Id go to a single builder.
                builder.Register(item);
            }
        }
    }
}

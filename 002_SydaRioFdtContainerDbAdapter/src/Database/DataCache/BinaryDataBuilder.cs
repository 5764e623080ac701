/*
 * Collects the binary pieces of one value by their Index and joins them in index order on the
 * first read of Value. That first read caches the result and discards the piece list. All pieces
 * must therefore be registered before Value is read.
 */
using System.Collections.Generic;

namespace SydaRio.FdtContainer.DbAdapter.Database.DataCache
{
    internal class BinaryDataBuilder
    {
        private bool _updated;
        private SortedList<int,byte[]> _clips;
        private byte[] _value;

        public BinaryDataBuilder()
        {
            _clips = new SortedList<int,byte[]>();
            _updated = false;
        }

        public byte[] Value
        {
            get
            { 
                if (!_updated)
                {
                    UpdateValue();
                    _updated = true;
                }
                return _value;
            }
        }

        public void Register(BinaryData clip)
        {
            // A repeated Index throws from SortedList.Add. Registering after Value has been read
            // fails, because the list is then null.
            _clips.Add(clip.Index,clip.Data.ToArray());
        }

        private static byte[] Merge(IList<byte[]> clips)
        {
            int count = clips.Count;
            int length = 0;

            for (int index = 0; index < count; index++)
            {
                byte[] clip = clips[index];
                length += clip.Length;
            }

            // With no pieces, or only empty ones, the value is null rather than an empty array.
            if (length == 0)
            {
                return null;
            }

            byte[] result = new byte[length];
            int offset = 0;

            for (int index = 0; index < count; index++)
            {
                byte[] clip = clips[index];
                clip.CopyTo(result, offset);
                offset += clip.Length;
            }

            return result;
        }

        private void UpdateValue()
        {
            // A single piece is used as it is. For example, pieces of 3 and 5 bytes at indexes 0
            // and 1 merge into 8 bytes, and the second piece starts at offset 3.
            _value = _clips.Count == 1 ? _clips.Values[0] : Merge(_clips.Values);
            _clips = null;
        }
    }
}

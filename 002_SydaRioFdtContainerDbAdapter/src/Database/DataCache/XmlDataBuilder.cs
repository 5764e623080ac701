/*
 * Collects the string pieces of one XML value by their Index and concatenates them in index order
 * on the first read of Value. The result is cached and the piece list is discarded, so every piece
 * must be registered before that first read.
 */
using System.Collections.Generic;
using System.Text;

namespace SydaRio.FdtContainer.DbAdapter.Database.DataCache
{
    internal class XmlDataBuilder
    {
        private bool _updated;
        private SortedList<int, string> _clips;
        private string _value;

        public XmlDataBuilder()
        {
            _clips = new SortedList<int,string>();
            _updated = false;
        }

        public string Value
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

        public void Register(XmlData clip)
        {
            // A repeated Index throws. Registering after Value has been read fails because the
            // list is null.
            _clips.Add(clip.Index,clip.Data);
        }

        private void UpdateValue()
        {
            // With no pieces the value is an empty string, whereas the binary builder returns
            // null.
            if (_clips.Count == 0)
            {
                _value = string.Empty;
                return;
            }
            if (_clips.Count == 1)
            {
                _value = _clips.Values[0];
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string clip in _clips.Values)
                {
                    stringBuilder.Append(clip);
                }
                _value = stringBuilder.ToString();
            }
            // The list is released once the joined string is cached.
            _clips = null;
        }
    }
}

/*
 * Serializable pair of an FdtImageId and a file name that writes its own two fields through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks;

namespace SydaRio.FdtContainer.DbAdapter
{
    [Serializable]
    public class DtmBitmapItem : ISerializable
    {
        /// <summary>
        /// Short keys used by both GetObjectData and the serialization constructor; changing either
        /// one makes data written earlier unreadable.
        /// </summary>
        private const string BitmapIdId = "a";
        private const string FileNameId = "b";

        public DtmBitmapItem()
        {
        }

        /// <summary>
        /// Called by the formatter when deserializing; each value is read back under the same key
        /// it was written with.
        /// </summary>
        protected DtmBitmapItem(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            BitmapId = (FdtImageId)info.GetValue(BitmapIdId, typeof(FdtImageId));
            FileName = (string)info.GetValue(FileNameId, typeof(string));
        }
        public FdtImageId BitmapId { get; set; }

        public string FileName { get; set; }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            info.AddValue(BitmapIdId, BitmapId);
            info.AddValue(FileNameId, FileName);
        }
    }
}

/*
 * DTMCatalogRecord throws this when Save, SaveIcons or OpenWriteStream is called while its
 * IsLocked is false; the type itself only forwards to DbAdapter2Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class DataRecordNotLockedException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {

        public DataRecordNotLockedException()
        {
        }

        public DataRecordNotLockedException(string message)
            : base(message)
        {
        }

        public DataRecordNotLockedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt after serialization; the base restores its message and
        /// inner exception.
        /// </summary>
        protected DataRecordNotLockedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

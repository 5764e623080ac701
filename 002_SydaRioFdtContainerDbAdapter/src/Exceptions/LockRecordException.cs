/*
 * Distinct exception type on top of DbAdapter2Exception with the usual message, inner-exception
 * and serialization constructors, all forwarded to the base.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class LockRecordException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {
        public LockRecordException()
        {
        }

        public LockRecordException(string message)
            : base(message)
        {
        }

        public LockRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when the exception is deserialized; state is restored by the base.
        /// </summary>
        protected LockRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

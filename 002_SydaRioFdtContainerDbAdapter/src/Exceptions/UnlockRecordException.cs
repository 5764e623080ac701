/*
 * Exception type under DbAdapter2Exception with the four standard constructors, each one
 * forwarding unchanged to its base counterpart.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class UnlockRecordException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {
        public UnlockRecordException()
        {
        }

        public UnlockRecordException(string message)
            : base(message)
        {
        }

        public UnlockRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized state through the base constructor.
        /// </summary>
        protected UnlockRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

/*
 * Exception type derived from DbAdapter2Exception; it holds no fields, and every constructor hands
 * its arguments straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{

    [Serializable]
    public class RemoveTopologyRecordException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {
        public RemoveTopologyRecordException()
        {
        }

        public RemoveTopologyRecordException(string message)
            : base(message)
        {
        }

        public RemoveTopologyRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Together with [Serializable], this constructor lets a serializer recreate the exception
        /// from stored data.
        /// </summary>
        protected RemoveTopologyRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

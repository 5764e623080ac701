/*
 * Carries no data of its own: its constructors only pass a message, an inner exception or
 * serialization data to DbAdapter2Exception, which gives callers a distinct type to catch.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class AddDTMInstanceDataRecordException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {
        public AddDTMInstanceDataRecordException()
        {
        }

        public AddDTMInstanceDataRecordException(string message)
            : base(message)
        {
        }

        public AddDTMInstanceDataRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor; together with [Serializable] it lets the exception be rebuilt
        /// after being serialized.
        /// </summary>
        protected AddDTMInstanceDataRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

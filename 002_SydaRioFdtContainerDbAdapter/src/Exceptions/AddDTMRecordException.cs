/*
 * Adds nothing to DbAdapter2Exception beyond its own type; each constructor forwards its arguments
 * unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class AddDTMRecordException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {
        public AddDTMRecordException()
        {
        }

        public AddDTMRecordException(string message)
            : base(message)
        {
        }

        public AddDTMRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed with [Serializable] so that a serializer can rebuild the exception from its
        /// stored state.
        /// </summary>
        protected AddDTMRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

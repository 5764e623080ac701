/*
 * Gives catch blocks a separate type under DbAdapter2Exception; it adds no members, and its
 * constructors simply forward to the base ones.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class SaveEngineeringDataException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {

        public SaveEngineeringDataException()
        {
        }

        public SaveEngineeringDataException(string message)
            : base(message)
        {
        }

        public SaveEngineeringDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Required for deserialization: the base constructor reads the message and inner exception
        /// back.
        /// </summary>
        protected SaveEngineeringDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

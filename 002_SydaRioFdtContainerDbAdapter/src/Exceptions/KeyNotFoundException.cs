/*
 * Shares its simple name with System.Collections.Generic.KeyNotFoundException but is a separate
 * type derived from DbAdapter2Exception, so code that imports both namespaces must qualify the
 * name.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    [Serializable]
    public class KeyNotFoundException : OEMFDTContainer.Runtime.Callbacks.Exceptions.DbAdapter2Exception
    {  
        public KeyNotFoundException()
        {
        }

        public KeyNotFoundException(string message):base(message)
        {
        }

        public KeyNotFoundException(string message, Exception innerException):base(message, innerException)
        {

        }

        /// <summary>
        /// Serialization constructor, passing the stored state to the base.
        /// </summary>
        protected KeyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}

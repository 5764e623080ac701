/*
 * Serializable exception deriving from DbAdapter2Exception with parameterless, message,
 * message-plus-inner and serialization constructors, the last rebuilding the exception when it is
 * deserialized; it adds no members of its own.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	[Serializable]
	public class LoadCustomAttributesException : DbAdapter2Exception {
		public LoadCustomAttributesException(){
		}
		
		public LoadCustomAttributesException(string message) : base(message){
		}
		
		public LoadCustomAttributesException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected LoadCustomAttributesException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

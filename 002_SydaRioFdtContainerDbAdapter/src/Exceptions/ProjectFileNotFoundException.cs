/*
 * Serializable exception over DbAdapter2Exception with the standard constructors: none, message,
 * message with inner exception, and the protected one used to rebuild it during deserialization;
 * it carries no extra data.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	[Serializable]
	public class ProjectFileNotFoundException : DbAdapter2Exception {
		public ProjectFileNotFoundException(){
		}
		
		public ProjectFileNotFoundException(string message) : base(message){
		}
		
		public ProjectFileNotFoundException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected ProjectFileNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

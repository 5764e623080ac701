using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	/// <summary>
	/// Thrown when a project that is still opened would have to be closed first.
	/// </summary>
	[Serializable]
	public class ProjectNotClosedException : DbAdapter2Exception {
		public ProjectNotClosedException(){
		}
		
		public ProjectNotClosedException(string message) : base(message){
		}
		
		public ProjectNotClosedException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected ProjectNotClosedException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	/// <summary>
	/// Thrown when no project with the given name exists in the open database.
	/// </summary>
	[Serializable]
	public class ProjectNotExistException : DbAdapter2Exception {
		public ProjectNotExistException(){
		}
		
		public ProjectNotExistException(string message) : base(message){
		}
		
		public ProjectNotExistException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected ProjectNotExistException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

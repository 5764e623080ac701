/*
 * Defines the exception for a duplicate project name as a DbAdapter2Exception with the four usual
 * exception constructors. The last three pass their arguments unchanged to the base class.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	/// <summary>
	/// Thrown when a project with the given name exists already.
	/// </summary>
	[Serializable]
	public class ProjectAlreadyExistException : DbAdapter2Exception {
		public ProjectAlreadyExistException(){
		}
		
		public ProjectAlreadyExistException(string message) : base(message){
		}
		
		public ProjectAlreadyExistException(string message, Exception innerException) : base(message, innerException){
		}
		
		/// <summary>
		/// Needed with [Serializable] so the exception can be rebuilt from serialized data.
		/// </summary>
		protected ProjectAlreadyExistException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

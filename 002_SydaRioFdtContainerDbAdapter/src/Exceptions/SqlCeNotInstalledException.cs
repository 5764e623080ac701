/*
 * Serializable exception built on DbAdapter2Exception that only forwards the standard
 * constructors, including the protected serialization constructor, to its base class; it defines
 * no fields, properties or behaviour of its own.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	[Serializable]
	public class SqlCeNotInstalledException : DbAdapter2Exception {
		public SqlCeNotInstalledException(){
		}
		
		public SqlCeNotInstalledException(string message) : base(message){
		}
		
		public SqlCeNotInstalledException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected SqlCeNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

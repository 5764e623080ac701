/*
 * Serializable adapter exception deriving from DbAdapter2Exception with the usual four
 * constructors; inside this namespace its name hides System.IndexOutOfRangeException, so
 * unqualified uses here refer to this type.
 */
using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions {
	[Serializable]
	public class IndexOutOfRangeException : DbAdapter2Exception {
		public IndexOutOfRangeException(){
		}
		
		public IndexOutOfRangeException(string message) : base(message){
		}
		
		public IndexOutOfRangeException(string message, Exception innerException) : base(message, innerException){
		}
		
		protected IndexOutOfRangeException(SerializationInfo info, StreamingContext context) : base(info, context){
		}
	}
}

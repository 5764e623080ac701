using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
	/// <summary>
	/// Explains the reason why the DBAdapter failed to remove a DTM instance data record.
	/// </summary>
	[Serializable]
	public class RemoveDTMInstanceDataRecordException : DbAdapter2Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveDTMInstanceDataRecordException"/> class.
		/// </summary>
		public RemoveDTMInstanceDataRecordException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveDTMInstanceDataRecordException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public RemoveDTMInstanceDataRecordException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveDTMInstanceDataRecordException"/> class with a specified error message 
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, 
		/// the current exception is raised in a catch block that handles the inner exception.</param>
		public RemoveDTMInstanceDataRecordException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveDTMInstanceDataRecordException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected RemoveDTMInstanceDataRecordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

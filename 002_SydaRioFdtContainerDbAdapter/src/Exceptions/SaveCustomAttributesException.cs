using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
	/// <summary>
	/// Represents errors that occur during the save of custom attributes.
	/// </summary>
	[Serializable]
	public class SaveCustomAttributesException : DbAdapter2Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCustomAttributesException"/> class.
		/// </summary>
		public SaveCustomAttributesException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCustomAttributesException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public SaveCustomAttributesException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCustomAttributesException"/> class with a specified error message and a reference 
		/// to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, 
		/// the current exception is raised in a catch block that handles the inner exception.</param>
		public SaveCustomAttributesException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCustomAttributesException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected SaveCustomAttributesException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
	/// <summary>
	/// Explains the reason why the DBAdapter failed to open a project file.
	/// </summary>
	[Serializable]
	public class ProjectFileNotOpenedException : DbAdapter2Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectFileNotOpenedException"/> class.
		/// </summary>
		public ProjectFileNotOpenedException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectFileNotOpenedException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ProjectFileNotOpenedException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectFileNotOpenedException"/> class with a specified error message 
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, 
		/// the current exception is raised in a catch block that handles the inner exception.</param>
		public ProjectFileNotOpenedException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectFileNotOpenedException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected ProjectFileNotOpenedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

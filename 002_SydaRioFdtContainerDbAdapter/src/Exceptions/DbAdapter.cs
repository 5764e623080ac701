using System;
using System.Runtime.Serialization;
using OEMFDTContainer.Runtime.Callbacks.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter.Exceptions
{
    /// <summary>
    /// Represents errors that occur during DBAdapter execution.
    /// </summary>
    [Serializable]
    public class CreateProjectRecordException : DbAdapter2Exception
    {

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="T:FDTContainer.DbAdapter.Exceptions.CreateProjectRecordException"/> class.
        /// </summary>
        public CreateProjectRecordException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the  
        /// <see cref="T:FDTContainer.DbAdapter.Exceptions.CreateProjectRecordException"/> class 
        /// with the specified exception message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CreateProjectRecordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="T:FDTContainer.DbAdapter.Exceptions.CreateProjectRecordException"/> class 
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, 
        /// or a <see langword="null"/> reference(Nothing in Visual Basic) if no inner exception is specified.</param>
        public CreateProjectRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="T:FDTContainer.DbAdapter.Exceptions.CreateProjectRecordException"/> class 
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data 
        /// about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information 
        /// about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or 
        /// <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
        protected CreateProjectRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    /// <summary>
    /// The exception that is thrown when a topology record could not be added to the <see cref="T:OEMFDTContainer.Runtime.Callbacks.ITopologyTable2"/>.
    /// </summary>
    [Serializable]
    public class AddTopologyRecordException : DbAdapter2Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:FDTContainer.DbAdapter.Exceptions.AddTopologyRecordException"/> class.
        /// </summary>
        public AddTopologyRecordException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FDTContainer.DbAdapter.Exceptions.AddTopologyRecordException"/> class 
        /// with the specified exception message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public AddTopologyRecordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FDTContainer.DbAdapter.Exceptions.AddTopologyRecordException"/> class 
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, 
        /// or a <see langword="null"/> reference(Nothing in Visual Basic) if no inner exception is specified.</param>
        public AddTopologyRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FDTContainer.DbAdapter.Exceptions.AddTopologyRecordException"/> class 
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data 
        /// about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information 
        /// about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or 
        /// <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
        protected AddTopologyRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

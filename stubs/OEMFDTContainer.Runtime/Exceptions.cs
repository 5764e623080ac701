// Stand-in for the FDT container runtime: the exceptions it declares for adapters and callers.
using System;
using System.Runtime.Serialization;

namespace OEMFDTContainer.Runtime.Callbacks.Exceptions
{
    /// <summary>Base of the errors a database adapter reports to the runtime.</summary>
    [Serializable]
    public class DbAdapter2Exception : Exception
    {
        public DbAdapter2Exception() { }
        public DbAdapter2Exception(string message) : base(message) { }
        public DbAdapter2Exception(string message, Exception innerException) : base(message, innerException) { }
        protected DbAdapter2Exception(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

namespace OEMFDTContainer.Runtime.Exceptions
{
    /// <summary>Base of the runtime's own errors.</summary>
    [Serializable]
    public class RuntimeFrameException : Exception
    {
        public RuntimeFrameException() { }
        public RuntimeFrameException(string message) : base(message) { }
        public RuntimeFrameException(string message, Exception innerException) : base(message, innerException) { }
        protected RuntimeFrameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DBAdapterRecordAccessException : RuntimeFrameException
    {
        public DBAdapterRecordAccessException() { }
        public DBAdapterRecordAccessException(string message) : base(message) { }
        public DBAdapterRecordAccessException(string message, Exception innerException) : base(message, innerException) { }
        protected DBAdapterRecordAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DBAdapterRecordReadException : DBAdapterRecordAccessException
    {
        public DBAdapterRecordReadException() { }
        public DBAdapterRecordReadException(string message) : base(message) { }
        public DBAdapterRecordReadException(string message, Exception innerException) : base(message, innerException) { }
        protected DBAdapterRecordReadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DBAdapterRecordWriteException : DBAdapterRecordAccessException
    {
        public DBAdapterRecordWriteException() { }
        public DBAdapterRecordWriteException(string message) : base(message) { }
        public DBAdapterRecordWriteException(string message, Exception innerException) : base(message, innerException) { }
        protected DBAdapterRecordWriteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

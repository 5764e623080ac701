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

    [Serializable]
    public class DBAdapterRecordLockException : DBAdapterRecordAccessException
    {
        public DBAdapterRecordLockException() { }
        public DBAdapterRecordLockException(string message) : base(message) { }
        public DBAdapterRecordLockException(string message, Exception innerException) : base(message, innerException) { }
        protected DBAdapterRecordLockException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A topology change is not allowed.</summary>
    [Serializable]
    public class TopologyValidateException : RuntimeFrameException
    {
        public TopologyValidateException() { }
        public TopologyValidateException(string message) : base(message) { }
        public TopologyValidateException(string message, Exception innerException) : base(message, innerException) { }
        protected TopologyValidateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TopologyValidateAddException : TopologyValidateException
    {
        public TopologyValidateAddException() { }
        public TopologyValidateAddException(string message) : base(message) { }
        public TopologyValidateAddException(string message, Exception innerException) : base(message, innerException) { }
        protected TopologyValidateAddException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TopologyValidateFitException : TopologyValidateException
    {
        public TopologyValidateFitException() { }
        public TopologyValidateFitException(string message) : base(message) { }
        public TopologyValidateFitException(string message, Exception innerException) : base(message, innerException) { }
        protected TopologyValidateFitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TopologyValidateRemoveException : TopologyValidateException
    {
        public TopologyValidateRemoveException() { }
        public TopologyValidateRemoveException(string message) : base(message) { }
        public TopologyValidateRemoveException(string message, Exception innerException) : base(message, innerException) { }
        protected TopologyValidateRemoveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidDTMStateException : RuntimeFrameException
    {
        public InvalidDTMStateException() { }
        public InvalidDTMStateException(string message) : base(message) { }
        public InvalidDTMStateException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidDTMStateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidDataAccessModeException : RuntimeFrameException
    {
        public InvalidDataAccessModeException() { }
        public InvalidDataAccessModeException(string message) : base(message) { }
        public InvalidDataAccessModeException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidDataAccessModeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidXMLException : RuntimeFrameException
    {
        public InvalidXMLException() { }
        public InvalidXMLException(string message) : base(message) { }
        public InvalidXMLException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidXMLException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Base of the errors of a DTM.</summary>
    [Serializable]
    public class DTMException : RuntimeFrameException
    {
        public DTMException() { }
        public DTMException(string message) : base(message) { }
        public DTMException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMScanRequestException : DTMException
    {
        public DTMScanRequestException() { }
        public DTMScanRequestException(string message) : base(message) { }
        public DTMScanRequestException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMScanRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMFunctionNotSupportedException : DTMException
    {
        public DTMFunctionNotSupportedException() { }
        public DTMFunctionNotSupportedException(string message) : base(message) { }
        public DTMFunctionNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMFunctionNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMDeleteException : DTMException
    {
        public DTMDeleteException() { }
        public DTMDeleteException(string message) : base(message) { }
        public DTMDeleteException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMDisposeException : DTMException
    {
        public DTMDisposeException() { }
        public DTMDisposeException(string message) : base(message) { }
        public DTMDisposeException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMDisposeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMDownloadParameterException : DTMException
    {
        public DTMDownloadParameterException() { }
        public DTMDownloadParameterException(string message) : base(message) { }
        public DTMDownloadParameterException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMDownloadParameterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMUploadParameterException : DTMException
    {
        public DTMUploadParameterException() { }
        public DTMUploadParameterException(string message) : base(message) { }
        public DTMUploadParameterException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMUploadParameterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMOfflineRequestException : DTMException
    {
        public DTMOfflineRequestException() { }
        public DTMOfflineRequestException(string message) : base(message) { }
        public DTMOfflineRequestException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMOfflineRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMOnlineRequestException : DTMException
    {
        public DTMOnlineRequestException() { }
        public DTMOnlineRequestException(string message) : base(message) { }
        public DTMOnlineRequestException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMOnlineRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMStartException : DTMException
    {
        public DTMStartException() { }
        public DTMStartException(string message) : base(message) { }
        public DTMStartException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMStartException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMNotInstalledException : DTMException
    {
        public DTMNotInstalledException() { }
        public DTMNotInstalledException(string message) : base(message) { }
        public DTMNotInstalledException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DTMActiveXDisposeException : DTMDisposeException
    {
        public DTMActiveXDisposeException() { }
        public DTMActiveXDisposeException(string message) : base(message) { }
        public DTMActiveXDisposeException(string message, Exception innerException) : base(message, innerException) { }
        protected DTMActiveXDisposeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

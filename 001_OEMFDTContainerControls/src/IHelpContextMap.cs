namespace OEMFDTContainer.Controls
{ 
    /// <summary>
    /// Provides access to the context identifiers associated with each FDT object.
    /// </summary>   
    public interface IHelpContextMap
    {
        /// <summary>
        /// Returns the context identifer associated with the object
        /// represented by the given object type - for example FrameHost, FrameProject etc.
        /// </summary>
        /// <param name="objectType">The type of the object.</param>
        string GetContextId(string objectType);

        /// <summary>
        /// Associates the given context identifier with the the given object type.
        /// </summary>
        void SetContextId(string objectType, string contextID);

    }
}

using System;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Return code of Export and Import process ends.
    /// </summary>
    public enum ImportExportRequestResult
    {
        /// <summary>
        /// None means no result yet; ImportExport.End turns it into Success.
        /// </summary>
        None = 0,
        Success,
        Cancel,
        Error,
        Exception
    }
}

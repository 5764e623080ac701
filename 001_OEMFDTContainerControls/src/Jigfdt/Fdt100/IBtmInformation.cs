namespace Jigfdt.Fdt100
{
    /* We do not want to edit the generated code.
     */
    #pragma warning disable 1591

    /// <summary>
    /// Retrieves informations to the installed devices.
    /// FDT Specification 1.1  7.3.73 IBtmInformation Interface
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute]
    [System.Runtime.InteropServices.GuidAttribute("87dcc81c-9f97-46c2-a483-5a89b155204c")]
    [System.Runtime.InteropServices.ComImport]
    public interface IBtmInformation
    {
        
        /// <summary>
        /// Returns the informations in an XML Structure. (XML-Fragment)
        /// 1.	<List> is Root element
        /// 2.	<Description> have subelements Title, ProductName, Revision, Vendor, Copyright, HasUserManual
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetInformation();
    }

    #pragma warning restore 1591
}

namespace Jigfdt.Fdt100
{
    /* We do not want to edit the generated code.
     */
    #pragma warning disable 1591

    /// <summary>
    /// Retrieves informations to the installed devices.
    /// FDT Specification 1.0  7.3.38 IDtmInformation Interface
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute]
    [System.Runtime.InteropServices.GuidAttribute("036d147f-387b-11d4-86e1-00e0987270b9")]
    [System.Runtime.InteropServices.ComImport]
    public interface IDtmInformation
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

// Stand-in for the FDT container runtime: the parameter XML of an FDT 1.2 DTM, written from the parts' calls.
namespace OEMFDTContainer.Runtime.Xml
{
    public class DTMParameterXml
    {
        public DTMParameterXml(string fdtXml)
        {
            FdtXml = fdtXml;
        }

        public string FdtXml { get; set; }
    }
}

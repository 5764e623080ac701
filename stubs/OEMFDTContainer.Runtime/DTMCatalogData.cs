// Stand-in for the FDT container runtime: the rows the DTM catalogue returns, written from the parts' calls.
using System.Drawing;
using Fdt.Communication;
using Fdt.Dtm;

namespace OEMFDTContainer.Runtime.DTMCatalogData
{
    /// <summary>A device type a DTM handles.</summary>
    public class DeviceTypeInfoEntry
    {
        public object Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
        public DeviceVendorEntry Vendor { get; set; }
        public FDTVersion FdtVersion { get; set; }
        public DtmCategory DTMType { get; set; }
        public Icon DeviceIcon { get; set; }
        public DtmInfoEntry DTM { get; set; }
        public DeviceClassificationEntry[] Classifications { get; set; }
        /// <summary>The FDT XML describing the device type.</summary>
        public string FDTXml { get; set; }
        public HelpInfo[] HelpInfos { get; set; }
        public ProtocolEntry[] SupportedProtocols { get; set; }
        public ProtocolEntry[] RequiredProtocols { get; set; }
        public DeviceIdentificationEntry[] DeviceIdentifications { get; set; }
    }

    /// <summary>An installed DTM.</summary>
    public class DtmInfoEntry
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
        public DTMVendorEntry Vendor { get; set; }
        public FDTVersion FdtVersion { get; set; }
        public DeviceTypeInfoEntry[] DeviceTypes { get; set; }
    }

    /// <summary>A DTM type (DtmCategory name) and its device types.</summary>
    public class DTMTypeEntry
    {
        public string Type { get; set; }
        public DeviceTypeInfoEntry[] DeviceTypes { get; set; }
    }

    public class DTMVendorEntry
    {
        public string Name { get; set; }
    }

    public class DeviceVendorEntry
    {
        public string Name { get; set; }
        public DeviceTypeInfoEntry[] DeviceTypes { get; set; }
    }

    public class DeviceClassificationEntry
    {
        public string Classification { get; set; }
        public DeviceTypeInfoEntry[] DeviceTypes { get; set; }
    }

    public class ProtocolEntry
    {
        public string Name { get; set; }
        public DeviceTypeInfoEntry[] DevicesRequiringProtocol { get; set; }
        public DeviceTypeInfoEntry[] DevicesSupportingProtocol { get; set; }
    }

    /// <summary>How a device type identifies itself in a scan; DeviceTypes is the one device type it identifies.</summary>
    public class DeviceIdentificationEntry
    {
        public IdentAttribute HardwareRevision { get; set; }
        public IdentAttribute SoftwareRevision { get; set; }
        public IdentAttribute BusProtocolVersion { get; set; }
        public IdentAttribute DeviceTypeId { get; set; }
        public IdentAttribute ManufacturerId { get; set; }
        public DeviceTypeInfoEntry DeviceTypes { get; set; }
    }
}

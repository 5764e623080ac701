// Stand-in for the FDT common types (namespace Fdt.Communication), written from the parts' calls.
using System;

namespace Fdt.Communication
{
    public enum ScanMode
    {
        Master,
    }

    /// <summary>Asks a communication channel to scan one protocol.</summary>
    public class ScanRequest
    {
        public ScanRequest(Guid protocolId, ScanMode scanMode)
        {
            ProtocolId = protocolId;
            ScanMode = scanMode;
        }

        public Guid ProtocolId { get; set; }
        public ScanMode ScanMode { get; set; }
    }

    /// <summary>One identification value of a device.</summary>
    public class IdentAttribute
    {
        public string Value { get; set; }
    }

    /// <summary>Identification of a device found by an FDT 1.2 scan.</summary>
    public class GeneralDeviceIdentificationInfo
    {
        public IdentAttribute IdHardwareRevision { get; set; }
        public IdentAttribute IdSoftwareRevision { get; set; }
        public IdentAttribute IdBusProtocolVersion { get; set; }
        public IdentAttribute IdType { get; set; }
        public IdentAttribute IdManufacturer { get; set; }
    }

    /// <summary>Identification of a device found by an FDT2 scan.</summary>
    public class ScanInfo
    {
        public IdentAttribute HardwareRevision { get; set; }
        public IdentAttribute SoftwareRevision { get; set; }
        public FdtList<IdentAttribute> DeviceSpecificProperties { get; set; }
        public IdentAttribute DeviceTypeId { get; set; }
        public IdentAttribute ManufacturerId { get; set; }
    }
}

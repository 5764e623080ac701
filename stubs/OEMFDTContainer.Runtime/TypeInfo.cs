// Stand-in for the FDT container runtime: DTM type information, written from the parts' calls.
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Runtime
{
    /// <summary>The type information of a DTM/device type: Fdt12xTypeInfoProvider or Fdt2TypeInfoProvider.</summary>
    public abstract class TypeInfoProvider
    {
        public string Name { get; set; }
        public string Vendor { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
        public DtmCategory DTMType { get; set; }
        public IEnumerable<DeviceClassification> Classifications { get; set; }
        public HelpInfo[] HelpInfos { get; set; }
        public BusCategory[] RequiredProtocols { get; set; }
        public BusCategory[] SupportedProtocols { get; set; }
        public FDTVersion SupportedFDTVersion { get; set; }

        /// <summary>
        /// The provider of a catalogue entry, holding the entry's data. The entry names its
        /// protocols only, so RequiredProtocols/SupportedProtocols are left empty.
        /// </summary>
        public static TypeInfoProvider Create(DeviceTypeInfoEntry deviceTypeInfo)
        {
            if (deviceTypeInfo == null) throw new ArgumentNullException("deviceTypeInfo");
            TypeInfoProvider provider;
            if (deviceTypeInfo.FdtVersion >= FDTVersion.FdtVersion2)
                provider = new Fdt2TypeInfoProvider { Fdt2TypeInfo = new DeviceTypeInfo() };
            else
                provider = new Fdt12xTypeInfoProvider { XmlDeviceTypeInfo = deviceTypeInfo.FDTXml };
            provider.Name = deviceTypeInfo.Name;
            provider.Vendor = deviceTypeInfo.Vendor != null ? deviceTypeInfo.Vendor.Name : null;
            provider.Version = deviceTypeInfo.Version;
            provider.Date = deviceTypeInfo.Date;
            provider.DTMType = deviceTypeInfo.DTMType;
            provider.Classifications = new DeviceClassification[0];
            provider.HelpInfos = deviceTypeInfo.HelpInfos;
            provider.RequiredProtocols = new BusCategory[0];
            provider.SupportedProtocols = new BusCategory[0];
            provider.SupportedFDTVersion = deviceTypeInfo.FdtVersion;
            return provider;
        }
    }

    public class Fdt12xTypeInfoProvider : TypeInfoProvider
    {
        public string DtmProgId { get; set; }
        /// <summary>The FDT 1.2 device classification (its name, e.g. "analogInput", is shown).</summary>
        public Enum Classification { get; set; }
        public string XmlDeviceTypeInfo { get; set; }
    }

    public class Fdt2TypeInfoProvider : TypeInfoProvider
    {
        public DeviceTypeInfo Fdt2TypeInfo { get; set; }
    }

    /// <summary>A help entry of a device type: a menu label and what clicking it does.</summary>
    public class HelpInfo
    {
        public string Label { get; set; }
        public EventHandler HandleEvent { get; set; }
    }
}

// Stand-in for the FDT container runtime: DTM type information, written from the parts' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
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

        /// <summary>The catalogue id of the device type (DeviceTypeInfoEntry.Id): what the runtime creates a DTM from.</summary>
        public string DeviceTypeId { get; set; }

        /// <summary>
        /// The provider of a catalogue entry, holding the entry's data. Protocol ids come from the
        /// stand-in's protocol registry; a supported protocol the type also requires is one it
        /// supports as a slave (CategoryType.Supported), any other is offered on its channels (MASTER).
        /// </summary>
        public static TypeInfoProvider Create(DeviceTypeInfoEntry deviceTypeInfo)
        {
            if (deviceTypeInfo == null) throw new ArgumentNullException("deviceTypeInfo");
            var classifications = (deviceTypeInfo.Classifications ?? new DeviceClassificationEntry[0]).Select(c => c.Classification).ToArray();
            TypeInfoProvider provider;
            if (deviceTypeInfo.FdtVersion >= FDTVersion.FdtVersion2)
            {
                var descriptor = string.IsNullOrEmpty(deviceTypeInfo.FDTXml) ? null
                    : XElement.Parse(deviceTypeInfo.FDTXml).DescendantsAndSelf().Where(e => e.Name.LocalName == "Descriptor").Select(e => e.Value).FirstOrDefault();
                provider = new Fdt2TypeInfoProvider { Fdt2TypeInfo = new DeviceTypeInfo { Descriptor = descriptor } };
            }
            else
            {
                var type = StandInDtmTypes.Find(deviceTypeInfo.Id as string);
                Fdt12xDeviceClassification classification;
                provider = new Fdt12xTypeInfoProvider
                {
                    XmlDeviceTypeInfo = deviceTypeInfo.FDTXml,
                    DtmProgId = type != null ? type.ProgId : null,
                    Classification = Enum.TryParse(classifications.FirstOrDefault(), out classification) ? classification : Fdt12xDeviceClassification.notSpecified,
                };
            }
            provider.DeviceTypeId = deviceTypeInfo.Id != null ? deviceTypeInfo.Id.ToString() : null;
            provider.Name = deviceTypeInfo.Name;
            provider.Vendor = deviceTypeInfo.Vendor != null ? deviceTypeInfo.Vendor.Name : null;
            provider.Version = deviceTypeInfo.Version;
            provider.Date = deviceTypeInfo.Date;
            provider.DTMType = deviceTypeInfo.DTMType;
            provider.Classifications = classifications.Select(c => new DeviceClassification { Id = c }).ToArray();
            provider.HelpInfos = deviceTypeInfo.HelpInfos ?? new HelpInfo[0];
            var required = (deviceTypeInfo.RequiredProtocols ?? new ProtocolEntry[0]).Select(p => p.Name).ToArray();
            provider.RequiredProtocols = required.Select(p => StandInProtocols.Create(p, BusCategory.CategoryType.Supported)).ToArray();
            provider.SupportedProtocols = (deviceTypeInfo.SupportedProtocols ?? new ProtocolEntry[0]).Select(p => StandInProtocols.Create(p.Name,
                required.Contains(p.Name) ? BusCategory.CategoryType.Supported : BusCategory.CategoryType.MASTER)).ToArray();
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

// Stand-in for the FDT container runtime: the DTM catalogue, written from the parts' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// The installed DTMs and device types. Queries take a filter text (e.g. "Type = 'Communication'")
    /// and the name of the column to sort by.
    /// </summary>
    public interface IDTMCatalog : IDisposable
    {
        DTMTypeEntry[] DTMTypeQuery(string filter, string sort);
        DeviceVendorEntry[] DeviceVendorQuery(string filter, string sort);
        IEnumerable<IGrouping<string, DeviceClassificationEntry>> DeviceClassificationGroupedByClassificationQuery(string filter, string sort);
        ProtocolEntry[] ProtocolQuery(string filter, string sort);
        DtmInfoEntry[] DTMInfoQuery(string filter, string sort);
        DeviceTypeInfoEntry[] DeviceTypeQuery(string filter, string sort);
        DeviceTypeInfoEntry[] DeviceTypeByProtocolQuery(BusCategory protocol);
    }
}

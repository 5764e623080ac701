// Part of the stand-in for the FDT container runtime: the DTM catalogue, kept through the database adapter's catalogue record.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// The catalogue entries read from the catalogue text, and one DataTable per query so that the
    /// queries take System.Data filter and sort expressions (e.g. "Type = 'Communication'", "Name").
    /// Each table row carries the index of its entry in the "Key" column.
    /// </summary>
    internal sealed class DtmCatalogData
    {
        public const string Format = "StandInCatalog/1";
        private const string DefaultIconId = "default";

        private readonly DataSet _tables = new DataSet("DtmCatalog");
        private readonly List<DeviceTypeInfoEntry> _deviceTypes = new List<DeviceTypeInfoEntry>();
        private readonly List<DTMTypeEntry> _dtmTypes = new List<DTMTypeEntry>();
        private readonly List<DeviceVendorEntry> _vendors = new List<DeviceVendorEntry>();
        private readonly List<DeviceClassificationEntry> _classifications = new List<DeviceClassificationEntry>();
        private readonly List<ProtocolEntry> _protocols = new List<ProtocolEntry>();
        private readonly List<DtmInfoEntry> _dtms = new List<DtmInfoEntry>();

        /// <summary>The catalogue type text of a DTM category: the suffix of the DTMType_ resource keys.</summary>
        public static string TypeText(DtmCategory category)
        {
            switch (category)
            {
                case DtmCategory.CompositeDeviceDTM:
                case DtmCategory.BtmDTM:
                    return category.ToString();
                default:
                    return category.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// The catalogue of the adapter's catalogue record: read from it when it holds a catalogue,
        /// otherwise built from the stand-in DTM types and saved into it (text, icons, bitmaps).
        /// </summary>
        public static DtmCatalogData Load(IDBAdapter2 database, UserInformation user)
        {
            var record = database.GetDtmCatalogRecord();
            var text = record.Load();
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    var icons = new Dictionary<Guid, Icon>();
                    try
                    {
                        foreach (var icon in record.LoadIcons().Where(i => i.Id == DefaultIconId))
                            icons[icon.TypeInfoId] = icon.Icon;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Stand-in runtime: catalogue icons not readable, drawn again: " + e.Message);
                    }
                    var loaded = Parse(text, icons);
                    if (loaded != null) return loaded;
                }
                catch (System.Xml.XmlException e)
                {
                    Trace.WriteLine("Stand-in runtime: catalogue text not readable, built again: " + e.Message);
                }
            }

            text = StandInDtmTypes.CatalogText();
            var newIcons = StandInDtmTypes.All.ToDictionary(t => new Guid(t.Id), t => t.CreateIcon());
            UserInformation lockedBy;
            if (record.Lock(user, out lockedBy))
            {
                try
                {
                    record.Save(text);
                    record.SaveIcons(new ReadOnlyCollection<DTMCatalogIcon>(
                        newIcons.Select(i => new DTMCatalogIcon(i.Key, DefaultIconId, i.Value)).ToList()));
                    var record3 = record as IDtmCatalogRecord3;
                    if (record3 != null)
                        record3.SaveBitmaps(new ReadOnlyCollection<DtmCatalogBitmap>(StandInDtmTypes.All
                            .Select(t => new DtmCatalogBitmap(new FdtImageId(t.Id), t.CreateBitmap(32))).ToList()));
                }
                finally
                {
                    record.Unlock();
                }
            }
            return Parse(text, newIcons);
        }

        /// <summary>Reads a catalogue text; null when it is not a catalogue of this format.</summary>
        public static DtmCatalogData Parse(string text, IDictionary<Guid, Icon> icons)
        {
            var root = XElement.Parse(text);
            if (root.Name != "DtmCatalog" || (string)root.Attribute("format") != Format) return null;
            var data = new DtmCatalogData();
            foreach (var element in root.Elements("DeviceType"))
                data.AddDeviceType(element, icons);
            data.BuildGroups();
            return data;
        }

        public IEnumerable<DeviceTypeInfoEntry> DeviceTypes
        {
            get { return _deviceTypes; }
        }

        public DeviceTypeInfoEntry Find(string deviceTypeId)
        {
            return _deviceTypes.FirstOrDefault(e => string.Equals((string)e.Id, deviceTypeId, StringComparison.OrdinalIgnoreCase));
        }

        public T[] Query<T>(string table, string filter, string sort)
        {
            System.Collections.IList list;
            switch (table)
            {
                case "DeviceTypes": list = _deviceTypes; break;
                case "DTMTypes": list = _dtmTypes; break;
                case "Vendors": list = _vendors; break;
                case "Classifications": list = _classifications; break;
                case "Protocols": list = _protocols; break;
                default: list = _dtms; break;
            }
            return _tables.Tables[table].Select(filter ?? string.Empty, sort ?? string.Empty)
                .Select(row => (T)list[(int)row["Key"]]).ToArray();
        }

        private void AddDeviceType(XElement element, IDictionary<Guid, Icon> icons)
        {
            var id = (string)element.Attribute("id");
            var fdtVersion = (FDTVersion)Enum.Parse(typeof(FDTVersion), (string)element.Attribute("fdtVersion"));
            var type = (string)element.Attribute("type");
            Icon icon;
            Guid guid;
            icons.TryGetValue(Guid.TryParse(id, out guid) ? guid : Guid.Empty, out icon);
            var entry = new DeviceTypeInfoEntry
            {
                Id = id,
                Name = (string)element.Attribute("name"),
                Version = (string)element.Attribute("version"),
                Date = (string)element.Attribute("date"),
                Vendor = Vendor((string)element.Attribute("vendor")),
                FdtVersion = fdtVersion,
                DTMType = (DtmCategory)Enum.Parse(typeof(DtmCategory), type, true),
                DeviceIcon = icon,
                FDTXml = (string)element.Element("FdtXml"),
                HelpInfos = element.Elements("Help").Select(h => Help((string)h.Attribute("label"), (string)h.Attribute("document"), id)).ToArray(),
            };
            entry.DTM = Dtm(element, fdtVersion, entry);
            entry.Classifications = element.Elements("Classification").Select(c => Classification((string)c, entry)).ToArray();
            entry.RequiredProtocols = element.Elements("Required").Select(p => Protocol((string)p, entry, true)).ToArray();
            entry.SupportedProtocols = element.Elements("Supported").Select(p => Protocol((string)p, entry, false)).ToArray();
            entry.DeviceIdentifications = element.Elements("Identification").Select(i => new DeviceIdentificationEntry
            {
                ManufacturerId = new IdentAttribute { Value = (string)i.Attribute("manufacturerId") },
                DeviceTypeId = new IdentAttribute { Value = (string)i.Attribute("deviceTypeId") },
                HardwareRevision = new IdentAttribute { Value = (string)i.Attribute("hardwareRevision") },
                SoftwareRevision = new IdentAttribute { Value = (string)i.Attribute("softwareRevision") },
                BusProtocolVersion = new IdentAttribute { Value = (string)i.Attribute("busProtocolVersion") },
                DeviceTypes = entry,
            }).ToArray();
            _deviceTypes.Add(entry);
            Append(entry.Vendor.DeviceTypes, entry, v => entry.Vendor.DeviceTypes = v);

            var dtmType = _dtmTypes.FirstOrDefault(t => string.Equals(t.Type, type, StringComparison.OrdinalIgnoreCase));
            if (dtmType == null) _dtmTypes.Add(dtmType = new DTMTypeEntry { Type = type, DeviceTypes = new DeviceTypeInfoEntry[0] });
            dtmType.DeviceTypes = dtmType.DeviceTypes.Concat(new[] { entry }).ToArray();
        }

        /// <summary>A help entry of a type: clicking it opens the document (a window with the type's data sheet).</summary>
        private static HelpInfo Help(string label, string document, string typeId)
        {
            return new HelpInfo
            {
                Label = label,
                HandleEvent = (sender, e) => StandInDocument.Open(label, document, StandInDtmTypes.Find(typeId)),
            };
        }

        private DeviceVendorEntry Vendor(string name)
        {
            var vendor = _vendors.FirstOrDefault(v => v.Name == name);
            if (vendor == null) _vendors.Add(vendor = new DeviceVendorEntry { Name = name, DeviceTypes = new DeviceTypeInfoEntry[0] });
            return vendor;
        }

        private DtmInfoEntry Dtm(XElement element, FDTVersion fdtVersion, DeviceTypeInfoEntry entry)
        {
            var name = (string)element.Attribute("dtmName");
            var vendor = (string)element.Attribute("dtmVendor");
            var version = (string)element.Attribute("dtmVersion");
            var dtm = _dtms.FirstOrDefault(d => d.Name == name && d.Vendor.Name == vendor && d.Version == version && d.FdtVersion == fdtVersion);
            if (dtm == null)
            {
                _dtms.Add(dtm = new DtmInfoEntry
                {
                    Name = name, Version = version, Date = entry.Date, FdtVersion = fdtVersion,
                    Vendor = new DTMVendorEntry { Name = vendor }, DeviceTypes = new DeviceTypeInfoEntry[0],
                });
            }
            dtm.DeviceTypes = dtm.DeviceTypes.Concat(new[] { entry }).ToArray();
            return dtm;
        }

        private DeviceClassificationEntry Classification(string name, DeviceTypeInfoEntry entry)
        {
            var classification = new DeviceClassificationEntry { Classification = name, DeviceTypes = new[] { entry } };
            _classifications.Add(classification);
            return classification;
        }

        private ProtocolEntry Protocol(string name, DeviceTypeInfoEntry entry, bool required)
        {
            var protocol = _protocols.FirstOrDefault(p => p.Name == name);
            if (protocol == null)
            {
                _protocols.Add(protocol = new ProtocolEntry
                {
                    Name = name, DevicesRequiringProtocol = new DeviceTypeInfoEntry[0], DevicesSupportingProtocol = new DeviceTypeInfoEntry[0],
                });
            }
            if (required) Append(protocol.DevicesRequiringProtocol, entry, v => protocol.DevicesRequiringProtocol = v);
            else Append(protocol.DevicesSupportingProtocol, entry, v => protocol.DevicesSupportingProtocol = v);
            return protocol;
        }

        private static void Append(DeviceTypeInfoEntry[] list, DeviceTypeInfoEntry entry, Action<DeviceTypeInfoEntry[]> set)
        {
            set(list.Concat(new[] { entry }).ToArray());
        }

        private void BuildGroups()
        {
            Table("DeviceTypes", _deviceTypes, new[] { "Id", "Name", "Version", "Date", "Vendor", "FdtVersion", "Type", "DTM", "Classification", "RequiredProtocols", "SupportedProtocols" },
                e => new object[]
                {
                    e.Id, e.Name, e.Version, e.Date, e.Vendor.Name, e.FdtVersion.ToString(), TypeText(e.DTMType), e.DTM.Name,
                    string.Join(",", e.Classifications.Select(c => c.Classification)),
                    string.Join(",", e.RequiredProtocols.Select(p => p.Name)), string.Join(",", e.SupportedProtocols.Select(p => p.Name)),
                });
            Table("DTMTypes", _dtmTypes, new[] { "Type" }, e => new object[] { e.Type });
            Table("Vendors", _vendors, new[] { "Name" }, e => new object[] { e.Name });
            Table("Classifications", _classifications, new[] { "Classification", "DeviceType", "Vendor" },
                e => new object[] { e.Classification, e.DeviceTypes[0].Name, e.DeviceTypes[0].Vendor.Name });
            Table("Protocols", _protocols, new[] { "ProtocolID", "Name" },
                e => new object[] { StandInProtocols.IdOf(e.Name).ToString(), e.Name });
            Table("DTMs", _dtms, new[] { "Name", "Vendor", "Version", "Date", "FdtVersion" },
                e => new object[] { e.Name, e.Vendor.Name, e.Version, e.Date, e.FdtVersion.ToString() });
        }

        private void Table<T>(string name, List<T> entries, string[] columns, Func<T, object[]> values)
        {
            var table = _tables.Tables.Add(name);
            table.Columns.Add("Key", typeof(int));
            foreach (var column in columns) table.Columns.Add(column, typeof(string));
            for (int i = 0; i < entries.Count; i++)
                table.Rows.Add(new object[] { i }.Concat(values(entries[i])).ToArray());
        }
    }

    /// <summary>What <see cref="IRuntimeFrame.GetDTMCatalog"/> hands out: queries over the frame's catalogue.</summary>
    internal sealed class DtmCatalog : IDTMCatalog
    {
        private readonly DtmCatalogData _data;

        public DtmCatalog(DtmCatalogData data)
        {
            _data = data;
        }

        public DTMTypeEntry[] DTMTypeQuery(string filter, string sort)
        {
            return _data.Query<DTMTypeEntry>("DTMTypes", filter, sort);
        }

        public DeviceVendorEntry[] DeviceVendorQuery(string filter, string sort)
        {
            return _data.Query<DeviceVendorEntry>("Vendors", filter, sort);
        }

        public IEnumerable<IGrouping<string, DeviceClassificationEntry>> DeviceClassificationGroupedByClassificationQuery(string filter, string sort)
        {
            return _data.Query<DeviceClassificationEntry>("Classifications", filter, sort).GroupBy(c => c.Classification).ToArray();
        }

        public ProtocolEntry[] ProtocolQuery(string filter, string sort)
        {
            return _data.Query<ProtocolEntry>("Protocols", filter, sort);
        }

        public DtmInfoEntry[] DTMInfoQuery(string filter, string sort)
        {
            return _data.Query<DtmInfoEntry>("DTMs", filter, sort);
        }

        public DeviceTypeInfoEntry[] DeviceTypeQuery(string filter, string sort)
        {
            return _data.Query<DeviceTypeInfoEntry>("DeviceTypes", filter, sort);
        }

        /// <summary>The device types that can hang on a channel of the protocol (they require it).</summary>
        public DeviceTypeInfoEntry[] DeviceTypeByProtocolQuery(BusCategory protocol)
        {
            return _data.DeviceTypes.Where(e => e.RequiredProtocols.Any(p => StandInProtocols.IdOf(p.Name) == protocol.ProtocolId)).ToArray();
        }

        public void Dispose()
        {
        }
    }
}

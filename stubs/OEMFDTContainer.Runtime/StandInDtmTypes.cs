// Part of the stand-in for the FDT container runtime: the DTM types of the stand-in DTMs (the "installed DTMs") and their catalogue data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Fdt.Dtm;

namespace OEMFDTContainer.Runtime
{
    /// <summary>FDT 1.2 device classifications; the names are the catalogue's classification texts.</summary>
    public enum Fdt12xDeviceClassification
    {
        notSpecified, dtmSpecific, nc_rc, speedDrive, hmi, analogInput, analogOutput, digitalInput, digitalOutput,
        electrochemicalAnalyser, remoteIO, analogIO, digitalIO, limitSwitch, circuitBreaker, powerMonitoring,
        distributionPanel, protectionStarter, softStarter, axisControl, motorControlCenter, controlValve,
        speedOrRotaryFrequency, weightMass, distanceOrPositionPresence, pushButton, pilotLight, stackLight,
        combinedButtonsAndLights, operatorStation, generalInput, generalOutput, combinedInputOutput,
        programmableController, analogCombinedIO, digitalCombinedIO, communicationAdapter, temperature, pressure,
        level, flow, analyser, positioner, actuator, drive, encoder, converter, gateway,
    }

    /// <summary>
    /// A communication channel of a stand-in DTM type: id, label, the one protocol it offers and
    /// the devices on the bus behind it ("tag prefix@address" of a type, "?@address" for a device
    /// of no installed type); see <see cref="StandInBus"/>.
    /// </summary>
    internal sealed class StandInChannel
    {
        public StandInChannel(string id, string label, string protocol, params string[] devices)
        {
            Id = id;
            Label = label;
            Protocol = protocol;
            Devices = devices;
        }

        public string Id { get; private set; }
        public string Label { get; private set; }
        public string Protocol { get; private set; }
        public string[] Devices { get; private set; }
    }

    /// <summary>
    /// A DTM type of the stand-in. Required protocols are the buses it hangs on; its channels offer
    /// protocols to children. Parameters are the defaults a new instance starts with.
    /// </summary>
    internal sealed class StandInDtmType
    {
        public string Id;
        public string Name;
        public string Vendor;
        public string Version = "1.0";
        public string Date = "2024-03-01";
        public FDTVersion FdtVersion;
        public DtmCategory Category;
        public string[] Classifications;
        public string[] Required = new string[0];
        public StandInChannel[] Channels = new StandInChannel[0];
        public string Description;
        public string DtmName;
        public string DtmVendor;
        public string DtmVersion = "1.2.0";
        public string TagPrefix;
        public string ManufacturerId;
        public string DeviceTypeCode;
        public string[] Parameters = new string[0];

        /// <summary>
        /// The parameter holding the address of the device on its bus: the first parameter of a
        /// type that hangs on a bus (blocks live inside a device and have none).
        /// </summary>
        public string AddressParameter
        {
            get { return Required.Length > 0 && Category != DtmCategory.Block ? Parameters[0] : null; }
        }

        public string ProgId
        {
            get { return FdtVersion == FDTVersion.FdtVersion12 ? "StandIn." + TagPrefix.Replace("-", "") + ".1" : null; }
        }

        /// <summary>Channel protocols for types with channels, else the protocols the type hangs on.</summary>
        public string[] Supported
        {
            get { return Channels.Length > 0 ? Channels.Select(c => c.Protocol).Distinct().ToArray() : Required; }
        }

        public IDictionary<string, string> DefaultParameters()
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            for (int i = 0; i + 1 < Parameters.Length; i += 2) result[Parameters[i]] = Parameters[i + 1];
            return result;
        }

        /// <summary>The device type information in the FDT XML of the type's FDT version.</summary>
        public string FdtXml()
        {
            if (FdtVersion == FDTVersion.FdtVersion12)
            {
                XNamespace fdt = "x-schema:FDTDataTypesSchema.xml";
                return new XElement(fdt + "DtmDeviceType", new XAttribute(XNamespace.Xmlns + "fdt", fdt),
                    new XAttribute("deviceTypeInformation", Description)).ToString(SaveOptions.DisableFormatting);
            }

            var serializer = new DataContractSerializer(typeof(DeviceTypeInfo));
            using (var writer = new StringWriter())
            {
                using (var xml = System.Xml.XmlWriter.Create(writer, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
                    serializer.WriteObject(xml, new DeviceTypeInfo { Descriptor = Description });
                return writer.ToString();
            }
        }

        /// <summary>A small icon drawn in the colour of the DTM category.</summary>
        public Icon CreateIcon()
        {
            using (var bitmap = CreateBitmap(16))
                return Icon.FromHandle(bitmap.GetHicon());
        }

        public Bitmap CreateBitmap(int size)
        {
            var colors = new Dictionary<DtmCategory, Color>
            {
                { DtmCategory.Communication, Color.SteelBlue }, { DtmCategory.Gateway, Color.DarkOrange },
                { DtmCategory.Device, Color.SeaGreen }, { DtmCategory.CompositeDeviceDTM, Color.Teal },
                { DtmCategory.Module, Color.SlateGray }, { DtmCategory.Block, Color.MediumPurple },
            };
            Color color;
            if (!colors.TryGetValue(Category, out color)) color = Color.Gray;
            var bitmap = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                g.Clear(Color.Transparent);
                g.FillRectangle(brush, 1, 1, size - 2, size - 2);
                g.DrawRectangle(Pens.Black, 1, 1, size - 3, size - 3);
                int inner = size / 4;
                for (int i = 0; i < Channels.Length; i++)
                    g.FillRectangle(Brushes.White, inner + i * inner, size - inner - 2, inner - 1, inner - 1);
                g.FillRectangle(Brushes.White, inner, inner, size - 2 * inner, inner);
            }
            return bitmap;
        }

        /// <summary>The catalogue text of the type (read back by <see cref="DtmCatalogData"/>).</summary>
        public XElement ToCatalogXml()
        {
            return new XElement("DeviceType",
                new XAttribute("id", Id), new XAttribute("name", Name), new XAttribute("version", Version),
                new XAttribute("date", Date), new XAttribute("vendor", Vendor), new XAttribute("fdtVersion", FdtVersion),
                new XAttribute("type", DtmCatalogData.TypeText(Category)), new XAttribute("dtmName", DtmName),
                new XAttribute("dtmVendor", DtmVendor), new XAttribute("dtmVersion", DtmVersion),
                Classifications.Select(c => new XElement("Classification", c)),
                Required.Select(p => new XElement("Required", p)),
                Supported.Select(p => new XElement("Supported", p)),
                new XElement("Help", new XAttribute("label", Name + " manual"),
                    new XAttribute("document", "https://docs.invalid/standin/" + TagPrefix + ".pdf")),
                new XElement("Identification", new XAttribute("manufacturerId", ManufacturerId),
                    new XAttribute("deviceTypeId", DeviceTypeCode), new XAttribute("hardwareRevision", "1"),
                    new XAttribute("softwareRevision", Version), new XAttribute("busProtocolVersion", "1")),
                new XElement("FdtXml", FdtXml()));
        }
    }

    /// <summary>The DTM types the stand-in offers.</summary>
    internal static class StandInDtmTypes
    {
        private const string Alder = "Alder Instruments";
        private const string Nordkamm = "Nordkamm Automation";
        private const string Tellmark = "Tellmark Systems";
        private const string Voltaris = "Voltaris Energy";

        public static readonly StandInDtmType[] All =
        {
            new StandInDtmType
            {
                Id = "0196314b-d1cf-4936-80a5-86ec0363ad18", Name = "DP/HART Interface", Vendor = Nordkamm, TagPrefix = "CommDPH",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Communication, Classifications = new[] { "communicationAdapter" },
                Channels = new[] { new StandInChannel("DP", "DP master", StandInProtocols.ProfibusDp, "GW@3", "RIO@4", "FT@12"), new StandInChannel("HART", "HART master", StandInProtocols.Hart, "PT@0") },
                Description = "PC interface with a PROFIBUS DP master channel and a HART master channel", DtmName = "Nordkamm Interface DTM", DtmVendor = Nordkamm,
                ManufacturerId = "0x0140", DeviceTypeCode = "0x0001", Parameters = new[] { "StationAddress", "1", "BaudRate", "1.5 Mbit/s" },
            },
            new StandInDtmType
            {
                Id = "8c1e08e5-0e4d-4b9a-93df-e4b86ffd6517", Name = "HART Modem", Vendor = Tellmark, TagPrefix = "Modem",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Communication, Classifications = new[] { "communicationAdapter" },
                Channels = new[] { new StandInChannel("HART", "HART", StandInProtocols.Hart, "TT@1") },
                Description = "USB HART modem", DtmName = "Tellmark Communication DTM", DtmVendor = Tellmark, DtmVersion = "2.0.1",
                ManufacturerId = "0x00A1", DeviceTypeCode = "0x0010", Parameters = new[] { "ComPort", "COM1", "Retries", "3" },
            },
            new StandInDtmType
            {
                Id = "0eba77e3-9157-42a4-97bd-6d63c647a32c", Name = "FF H1 Linking Device", Vendor = Tellmark, TagPrefix = "LD",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Communication, Classifications = new[] { "communicationAdapter" },
                Channels = new[] { new StandInChannel("H1-1", "H1 segment 1", StandInProtocols.FoundationFieldbus) },
                Description = "Ethernet to FOUNDATION Fieldbus H1 linking device", DtmName = "Tellmark Communication DTM", DtmVendor = Tellmark, DtmVersion = "2.0.1",
                ManufacturerId = "0x00A1", DeviceTypeCode = "0x0020", Parameters = new[] { "IpAddress", "192.168.0.10" },
            },
            new StandInDtmType
            {
                Id = "02f6657d-d053-463b-81b6-d236707fbef0", Name = "Modbus RTU Master", Vendor = Voltaris, TagPrefix = "MB",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Communication, Classifications = new[] { "communicationAdapter" },
                Channels = new[] { new StandInChannel("RS485", "RS-485 line", StandInProtocols.Modbus, "PM@5") },
                Description = "Serial Modbus RTU master", DtmName = "Voltaris Modbus DTM", DtmVendor = Voltaris,
                ManufacturerId = "0x0305", DeviceTypeCode = "0x0001", Parameters = new[] { "ComPort", "COM2", "BaudRate", "19200", "Parity", "Even" },
            },
            new StandInDtmType
            {
                Id = "858d075a-6532-45b8-9b4d-3ab91b5369e0", Name = "DP/HART Gateway", Vendor = Nordkamm, TagPrefix = "GW",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Gateway, Classifications = new[] { "gateway" },
                Required = new[] { StandInProtocols.ProfibusDp },
                Channels = new[] { new StandInChannel("HART1", "HART loop 1", StandInProtocols.Hart, "PT@0", "TT@1"), new StandInChannel("HART2", "HART loop 2", StandInProtocols.Hart, "PT@0", "?@2") },
                Description = "PROFIBUS DP slave with two HART loops", DtmName = "Nordkamm Gateway DTM", DtmVendor = Nordkamm,
                ManufacturerId = "0x0140", DeviceTypeCode = "0x0002", Parameters = new[] { "BusAddress", "3", "HartRetries", "2" },
            },
            new StandInDtmType
            {
                Id = "d2f34112-f534-413b-9f7e-407697eaa709", Name = "PT-200 Pressure Transmitter", Vendor = Alder, TagPrefix = "PT",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Device, Classifications = new[] { "pressure" },
                Required = new[] { StandInProtocols.Hart },
                Description = "HART pressure transmitter, 4-20 mA", DtmName = "Alder Device DTM", DtmVendor = Alder,
                ManufacturerId = "0x0026", DeviceTypeCode = "0x2001", Parameters = new[] { "PollAddress", "0", "Range", "0..10 bar", "Unit", "bar", "Damping", "0.5 s" },
            },
            new StandInDtmType
            {
                Id = "f0f1e984-cf4d-4f5b-a780-f368081699a7", Name = "TT-30 Temperature Transmitter", Vendor = Alder, TagPrefix = "TT",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Device, Classifications = new[] { "temperature" },
                Required = new[] { StandInProtocols.Hart },
                Description = "HART temperature transmitter for RTD and thermocouple", DtmName = "Alder Device DTM", DtmVendor = Alder, DtmVersion = "2.1.0",
                ManufacturerId = "0x0026", DeviceTypeCode = "0x2002", Parameters = new[] { "PollAddress", "1", "Sensor", "Pt100", "Unit", "degC" },
            },
            new StandInDtmType
            {
                Id = "b24ab4c3-4107-49b4-a320-38c2f7e6995a", Name = "VP-3 Valve Positioner", Vendor = Alder, TagPrefix = "FV",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Device, Classifications = new[] { "positioner", "controlValve" },
                Required = new[] { StandInProtocols.FoundationFieldbus },
                Description = "FOUNDATION Fieldbus valve positioner", DtmName = "Alder Device DTM", DtmVendor = Alder,
                ManufacturerId = "0x0026", DeviceTypeCode = "0x2003", Parameters = new[] { "NodeAddress", "20", "TravelTime", "15 s" },
            },
            new StandInDtmType
            {
                Id = "f243fde0-fed5-4825-8d8d-7b21faf9b7ce", Name = "FM-10 Flow Meter", Vendor = Tellmark, TagPrefix = "FT",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Device, Classifications = new[] { "flow" },
                Required = new[] { StandInProtocols.ProfibusDp },
                Description = "PROFIBUS DP electromagnetic flow meter", DtmName = "Tellmark Device DTM", DtmVendor = Tellmark, DtmVersion = "2.0.1",
                ManufacturerId = "0x00A1", DeviceTypeCode = "0x3001", Parameters = new[] { "BusAddress", "12", "Unit", "m3/h", "LowFlowCutoff", "0.5" },
            },
            new StandInDtmType
            {
                Id = "99e64458-1946-4998-9661-fe02de02f206", Name = "PM-5 Power Meter", Vendor = Voltaris, TagPrefix = "PM",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Device, Classifications = new[] { "powerMonitoring" },
                Required = new[] { StandInProtocols.Modbus },
                Description = "Three-phase power meter with Modbus RTU", DtmName = "Voltaris Modbus DTM", DtmVendor = Voltaris, DtmVersion = "2.0.0",
                ManufacturerId = "0x0305", DeviceTypeCode = "0x0005", Parameters = new[] { "SlaveId", "5", "CtRatio", "100/5" },
            },
            new StandInDtmType
            {
                Id = "472a7957-48ae-495b-915c-e76962edbbf4", Name = "RIO-8 Remote I/O Station", Vendor = Nordkamm, TagPrefix = "RIO",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.CompositeDeviceDTM, Classifications = new[] { "remoteIO" },
                Required = new[] { StandInProtocols.ProfibusDp },
                Channels = new[] { new StandInChannel("Slots", "I/O slots", StandInProtocols.IoBackplane, "AI@1", "DI@2") },
                Description = "Modular PROFIBUS DP remote I/O station with eight slots", DtmName = "Nordkamm Remote I/O DTM", DtmVendor = Nordkamm, DtmVersion = "2.3.0",
                ManufacturerId = "0x0140", DeviceTypeCode = "0x0008", Parameters = new[] { "BusAddress", "4", "Slots", "8" },
            },
            new StandInDtmType
            {
                Id = "b6b48f91-6b6e-45bc-b93e-2825ead5ec49", Name = "AI-8 Analog Input Module", Vendor = Nordkamm, TagPrefix = "AI",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Module, Classifications = new[] { "analogInput" },
                Required = new[] { StandInProtocols.IoBackplane },
                Description = "Eight analog inputs, 4-20 mA", DtmName = "Nordkamm Remote I/O DTM", DtmVendor = Nordkamm, DtmVersion = "2.3.0",
                ManufacturerId = "0x0140", DeviceTypeCode = "0x0081", Parameters = new[] { "Slot", "1", "InputRange", "4..20 mA" },
            },
            new StandInDtmType
            {
                Id = "76d9077e-cace-43fe-b074-297dbae7fcbb", Name = "DI-16 Digital Input Module", Vendor = Nordkamm, TagPrefix = "DI",
                FdtVersion = FDTVersion.FdtVersion12, Category = DtmCategory.Module, Classifications = new[] { "digitalInput" },
                Required = new[] { StandInProtocols.IoBackplane },
                Description = "Sixteen digital inputs, 24 V DC", DtmName = "Nordkamm Module DTM", DtmVendor = Nordkamm,
                ManufacturerId = "0x0140", DeviceTypeCode = "0x0082", Parameters = new[] { "Slot", "2", "FilterTime", "3 ms" },
            },
            new StandInDtmType
            {
                Id = "828d3f92-beed-4299-a417-5167f2b68a63", Name = "PID Function Block", Vendor = Tellmark, TagPrefix = "PID",
                FdtVersion = FDTVersion.FdtVersion2, Category = DtmCategory.Block, Classifications = new[] { "dtmSpecific" },
                Required = new[] { StandInProtocols.FoundationFieldbus },
                Description = "FOUNDATION Fieldbus PID function block", DtmName = "Tellmark Block DTM", DtmVendor = Tellmark, DtmVersion = "2.0.1",
                ManufacturerId = "0x00A1", DeviceTypeCode = "0x0108", Parameters = new[] { "Gain", "1.0", "ResetTime", "10 s", "Mode", "Auto" },
            },
        };

        public static StandInDtmType Find(string id)
        {
            return All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The catalogue text of all types.</summary>
        public static string CatalogText()
        {
            return new XElement("DtmCatalog", new XAttribute("format", DtmCatalogData.Format),
                All.Select(t => t.ToCatalogXml())).ToString();
        }
    }
}

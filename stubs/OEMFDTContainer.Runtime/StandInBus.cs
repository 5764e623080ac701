// Part of the stand-in for the FDT container runtime: the buses behind the stand-in DTMs' channels and the devices on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// A device on a bus: its address, identification and the parameter values it holds. A device
    /// of an installed type identifies itself as the catalogue describes the type and starts with
    /// the type's defaults (its address set); an unknown device identifies itself as no type does.
    /// </summary>
    internal sealed class StandInDevice
    {
        private readonly SortedDictionary<string, string> _parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);

        public StandInDevice(StandInDtmType type, string address)
        {
            Type = type;
            Address = address;
            if (type == null)
            {
                ManufacturerId = "0x7F00";
                DeviceTypeId = "0x0999";
                HardwareRevision = "3";
                SoftwareRevision = "4.2";
                BusProtocolVersion = "7";
                return;
            }
            ManufacturerId = type.ManufacturerId;
            DeviceTypeId = type.DeviceTypeCode;
            HardwareRevision = "1";
            SoftwareRevision = type.Version;
            BusProtocolVersion = "1";
            foreach (var parameter in type.DefaultParameters()) _parameters[parameter.Key] = parameter.Value;
            if (type.AddressParameter != null && !string.IsNullOrEmpty(address)) _parameters[type.AddressParameter] = address;
        }

        public string Address { get; private set; }
        /// <summary>The installed type of the device; null for an unknown device.</summary>
        public StandInDtmType Type { get; private set; }
        public string ManufacturerId { get; private set; }
        public string DeviceTypeId { get; private set; }
        public string HardwareRevision { get; private set; }
        public string SoftwareRevision { get; private set; }
        public string BusProtocolVersion { get; private set; }

        public string Name
        {
            get { return Type != null ? Type.Name : "Unknown device"; }
        }

        /// <summary>A copy of the values the device holds.</summary>
        public IDictionary<string, string> Read()
        {
            lock (_parameters) return new SortedDictionary<string, string>(_parameters, StringComparer.Ordinal);
        }

        /// <summary>Writes a value; the device takes only parameters it has.</summary>
        public bool Write(string name, string value)
        {
            lock (_parameters)
            {
                if (!_parameters.ContainsKey(name)) return false;
                _parameters[name] = value;
                return true;
            }
        }
    }

    /// <summary>The devices on the bus behind one channel.</summary>
    internal sealed class StandInBus
    {
        public StandInBus(IEnumerable<string> devices)
        {
            Devices = (devices ?? new string[0]).Select(spec =>
            {
                var parts = spec.Split('@');
                var type = StandInDtmTypes.All.FirstOrDefault(t => t.TagPrefix == parts[0]);
                return new StandInDevice(type, parts[1]);
            }).ToArray();
        }

        public StandInDevice[] Devices { get; private set; }

        public StandInDevice At(string address)
        {
            return Devices.FirstOrDefault(d => d.Address == (address ?? string.Empty).Trim());
        }

        /// <summary>The devices on an environment channel of the protocol (the PC's own interface).</summary>
        public static string[] EnvironmentDevices(string protocol)
        {
            return protocol == StandInProtocols.Hart ? new[] { "PT@0", "TT@1" } : new string[0];
        }
    }
}

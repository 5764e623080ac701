// Part of the stand-in for the FDT container runtime: the protocols (bus categories) the stand-in DTMs speak, with fixed ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Fdt;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// The protocol registry of the stand-in: each protocol name has a fixed GUID, so protocol ids
    /// stay the same in the catalogue, the topology and saved projects.
    /// </summary>
    public static class StandInProtocols
    {
        public const string ProfibusDp = "PROFIBUS DP";
        public const string Hart = "HART";
        public const string FoundationFieldbus = "FOUNDATION Fieldbus H1";
        public const string Modbus = "Modbus RTU";
        /// <summary>The slot bus of a modular (composite) device; modules hang on it.</summary>
        public const string IoBackplane = "I/O Backplane";

        private static readonly Dictionary<string, Guid> Ids = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase)
        {
            { ProfibusDp, new Guid("54630632-943c-4b70-900f-b7a52052040c") },
            { Hart, new Guid("e6883c4a-b6b2-4232-9828-6b6d50d1f77a") },
            { FoundationFieldbus, new Guid("7ace4ab6-0623-4473-add2-ba07ae5d48c0") },
            { Modbus, new Guid("eed689fd-0485-430e-8af9-2e2fbca90a1a") },
            { IoBackplane, new Guid("ccfed7f0-f529-4705-9ea9-c3d6573ff004") },
        };

        public static IEnumerable<string> Names
        {
            get { return Ids.Keys.ToArray(); }
        }

        /// <summary>The id of a protocol; a name outside the registry gets an id derived from the name.</summary>
        public static Guid IdOf(string name)
        {
            Guid id;
            if (name != null && Ids.TryGetValue(name, out id)) return id;
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty)));
        }

        /// <summary>The registered name of a protocol id, or null.</summary>
        public static string NameOf(Guid id)
        {
            return Ids.Where(p => p.Value == id).Select(p => p.Key).FirstOrDefault();
        }

        public static BusCategory Create(string name, BusCategory.CategoryType type)
        {
            var registered = NameOf(IdOf(name));
            return new BusCategory(IdOf(name), registered ?? name, type);
        }
    }
}

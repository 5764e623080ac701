// Stand-in for the FDT common types (namespace Fdt), written from the parts' calls.
using System;
using System.Collections.Generic;

namespace Fdt
{
    /// <summary>A protocol (bus category) and the role a DTM or channel plays on it.</summary>
    public class BusCategory
    {
        public enum CategoryType
        {
            Supported,
            MASTER,
        }

        public BusCategory(Guid protocolId, string protocolName, CategoryType communicationType)
        {
            ProtocolId = protocolId;
            ProtocolName = protocolName;
            CommunicationType = communicationType;
        }

        public Guid ProtocolId { get; set; }
        public string ProtocolName { get; set; }
        public CategoryType CommunicationType { get; set; }
    }

    /// <summary>The list type of the FDT common types.</summary>
    public class FdtList<T> : List<T>
    {
        public FdtList() { }
        public FdtList(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>
    /// Standard application ids of DTM functions; with the prefix "fdt" a name is the id used in the
    /// DTM menu template (Configuration = "fdtConfiguration").
    /// </summary>
    public enum ApplicationId
    {
        AdjustSetValue = 0,
        AssetManagement = 1,
        AuditTrail = 2,
        Configuration = 3,
        Diagnosis = 4,
        Force = 5,
        NetworkManagement = 6,
        Observe = 7,
        OfflineCompare = 8,
        OfflineParameterize = 9,
        OnlineCompare = 10,
        OnlineParameterize = 11,
    }

    /// <summary>A progress report of a DTM to the frame.</summary>
    public class ProgressInfo
    {
    }
}

namespace Fdt.Datatypes
{
    /// <summary>Placeholder: the namespace is imported by part 001 and holds nothing it uses.</summary>
    public static class NamespaceDoc
    {
    }
}

namespace Jigfdt.Fdt100
{
    /// <summary>The FDT 1.x DTM (COM); cast to IDtmInformation / IBtmInformation by its users.</summary>
    public interface IDtm
    {
    }
}

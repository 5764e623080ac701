// Stand-in for the FDT common types (namespace Fdt.Dtm), written from the parts' calls.
using System.Runtime.Serialization;

namespace Fdt.Dtm
{
    /// <summary>The kind of a DTM; the names are also the catalogue's type text.</summary>
    public enum DtmCategory
    {
        Communication,
        Gateway,
        Device,
        CompositeDeviceDTM,
        Module,
        Block,
        BtmDTM,
    }

    /// <summary>Type information of an FDT2 device DTM (written to import/export files and the clipboard).</summary>
    [DataContract]
    public class DeviceTypeInfo
    {
        [DataMember]
        public string Descriptor { get; set; }
    }

    /// <summary>Type information of an FDT2 block type (clipboard known type).</summary>
    [DataContract]
    public class BlockTypeInfo
    {
    }

    /// <summary>Type information of an FDT2 module type (clipboard known type).</summary>
    [DataContract]
    public class ModuleTypeInfo
    {
    }

    public class DeviceClassification
    {
        public string Id { get; set; }
    }

    /// <summary>Information an FDT2 DTM gives about itself.</summary>
    public class DtmInfo
    {
        public string Name { get; set; }
        public string Vendor { get; set; }
        public string Version { get; set; }
    }

    public interface IDtmInformation
    {
        DtmInfo GetDtmInfo();
    }

    /// <summary>An FDT2 DTM as the frame sees it.</summary>
    public interface IDtm
    {
        IDtmInformation DtmInformation { get; }
    }
}

namespace Fdt.Dtm.Functions
{
    using System;

    /// <summary>An entry of a DTM's function list.</summary>
    public class FunctionItem
    {
        public string Label { get; set; }
        public string Descriptor { get; set; }
        public bool Enabled { get; set; }
        public bool Hidden { get; set; }
    }

    /// <summary>A function the frame can ask the DTM to execute; standard ones carry an application id.</summary>
    public class ExecutableFunction : FunctionItem
    {
        public int FunctionId { get; set; }
        public global::Fdt.ApplicationId? ApplicationId { get; set; }
    }

    /// <summary>An executable function that opens a user interface.</summary>
    public class UiFunction : ExecutableFunction
    {
    }

    public class DocumentFunction : FunctionItem
    {
        public Document Document { get; set; }
    }

    /// <summary>A document a DTM offers (manual, data sheet).</summary>
    public class Document
    {
        public Uri PathOrUrl { get; set; }
    }

    public class FunctionGroup : FunctionItem
    {
        public global::Fdt.ApplicationId? ApplicationId { get; set; }
        public FdtList<FunctionItem> FunctionItems { get; set; }
    }

    /// <summary>The function list of a DTM or channel.</summary>
    public class FunctionInfo
    {
        public int? DefaultFunctionId { get; set; }
        public FdtList<FunctionItem> FunctionItems { get; set; }
    }
}

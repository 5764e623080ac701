// Stand-in for the FDT common types (namespaces Fdt.Frame.Ui, Fdt.Frame.ImportExport), written from the parts' calls.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fdt.Frame.Ui
{
    /// <summary>A progress display the frame opens for a DTM.</summary>
    public interface IProgressUi : IDisposable
    {
        void UpdateProgress(ProgressInfo progressInfo);
    }

    /// <summary>Called by the frame when the user cancels a progress display.</summary>
    public delegate void CancelEventHandler(object sender, EventArgs e);
}

namespace Fdt.Frame.ImportExport
{
    /// <summary>The exported data of one DTM instance (import/export file, clipboard).</summary>
    [DataContract]
    [KnownType(typeof(Fdt1DtmNode))]
    [KnownType(typeof(Fdt2DtmNode))]
    public class DtmNode
    {
        [DataMember]
        public string DtmSystemTag { get; set; }

        [DataMember]
        public string DtmSystemGuiLabel { get; set; }

        /// <summary>The catalogue id of the DTM's device type.</summary>
        [DataMember]
        public string DeviceTypeId { get; set; }

        /// <summary>The DTM's own data (its parameters), as the DTM writes it.</summary>
        [DataMember]
        public string DtmData { get; set; }
    }

    /// <summary>Exported data of an FDT 1.2 DTM.</summary>
    [DataContract]
    public class Fdt1DtmNode : DtmNode
    {
        [DataMember]
        public string DtmProgId { get; set; }
    }

    /// <summary>Exported data of an FDT2 DTM; TypeInfo is a Fdt.Dtm DeviceTypeInfo, BlockTypeInfo or ModuleTypeInfo.</summary>
    [DataContract]
    public class Fdt2DtmNode : DtmNode
    {
        [DataMember]
        public object TypeInfo { get; set; }
    }

    /// <summary>Root of an exported topology: the DTM nodes and how they hang together.</summary>
    [DataContract]
    public class TopologyImportExport
    {
        public TopologyImportExport()
        {
            DtmNodes = new List<DtmNode>();
            Links = new List<TopologyLink>();
        }

        [DataMember]
        public List<DtmNode> DtmNodes { get; set; }

        [DataMember]
        public List<TopologyLink> Links { get; set; }
    }

    /// <summary>A child DTM under a channel of its parent DTM, by the nodes' system tags.</summary>
    [DataContract]
    public class TopologyLink
    {
        [DataMember]
        public string ParentDtmSystemTag { get; set; }

        [DataMember]
        public string ChannelId { get; set; }

        [DataMember]
        public string ChildDtmSystemTag { get; set; }
    }
}

// Part of the stand-in for the FDT container runtime: a stand-in DTM instance (a device with a few parameters), its proxies and channel proxies.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.Functions;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// One DTM instance of a project: id, TAG, type, state and parameters (name to value). It has no
    /// device behind it: going online, transfers and scans only change its state and raise events.
    /// </summary>
    internal sealed class StandInDtm
    {
        private static readonly XNamespace Fdt = "x-schema:FDTDataTypesSchema.xml";

        public StandInDtm(FrameProject project, string id, string typeId, string tag, IDictionary<string, string> parameters)
        {
            Project = project;
            Id = id;
            TypeId = typeId;
            Type = StandInDtmTypes.Find(typeId);
            Icon icon;
            TypeInfo = project.Frame.TypeInfoOf(typeId, out icon);
            Icon = icon;
            Tag = tag;
            Parameters = new SortedDictionary<string, string>(parameters ?? new Dictionary<string, string>(), StringComparer.Ordinal);
            Events = new DTMProxyEvents();
            Item = TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2 ? new Fdt2DtmListItem(this) : new DtmListItem(this);
        }

        public FrameProject Project { get; private set; }
        public string Id { get; private set; }
        public string TypeId { get; private set; }
        /// <summary>The stand-in type; null when the project names a type the stand-in does not have.</summary>
        public StandInDtmType Type { get; private set; }
        public TypeInfoProvider TypeInfo { get; private set; }
        public Icon Icon { get; private set; }
        public string Tag { get; private set; }
        public SortedDictionary<string, string> Parameters { get; private set; }
        public DTMStateEnum State { get; private set; }
        /// <summary>TAG or parameters changed since the last save.</summary>
        public bool Dirty { get; set; }
        public DTMProxyEvents Events { get; private set; }
        public DtmListItem Item { get; private set; }

        public StandInChannel[] Channels
        {
            get { return Type != null ? Type.Channels : new StandInChannel[0]; }
        }

        /// <summary>Raises an event on the project's DTM list events and on the DTM's own (proxy) events.</summary>
        public void Raise(Action<DTMProxyEvents> raise)
        {
            raise(Project.DtmList.Events);
            raise(Events);
        }

        public void SetState(DTMStateEnum state)
        {
            State = state;
            Raise(e => e.OnDTMStateChanged(this, Id, state, null));
        }

        public void SetTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) throw new ArgumentException("A TAG must not be empty.", "tag");
            Project.CheckWritable();
            Tag = tag;
            Dirty = true;
            Raise(e => e.OnDTMChanged(this, Id));
        }

        public void SetParameters(IDictionary<string, string> values)
        {
            Project.CheckWritable();
            foreach (var value in values) Parameters[value.Key] = value.Value;
            Dirty = true;
            Raise(e => e.OnDTMParameterChanged(this, Id));
        }

        public IDTMProxy Open()
        {
            if (Type == null) throw new DTMNotInstalledException("The DTM of device type '" + TypeId + "' is not installed.");
            Item.WaitForRunningState();
            return TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2 ? (IDTMProxy)new Fdt2DtmProxy(this) : new Fdt12xDtmProxy(this);
        }

        /// <summary>The parameters in the FDT 1.2 parameter XML (fdt:DtmVariable name, fdt:Display string).</summary>
        public string ParameterXml()
        {
            return new XElement("FDT", new XAttribute(XNamespace.Xmlns + "fdt", Fdt),
                new XElement("DtmVariables", Parameters.Select(p => new XElement(Fdt + "DtmVariable", new XAttribute("name", p.Key),
                    new XElement(Fdt + "Display", new XAttribute("string", p.Value)))))).ToString(SaveOptions.DisableFormatting);
        }

        public static IDictionary<string, string> ParseParameterXml(string xml)
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(xml)) return result;
            foreach (var variable in XElement.Parse(xml).Descendants(Fdt + "DtmVariable"))
            {
                var display = variable.Element(Fdt + "Display");
                result[(string)variable.Attribute("name")] = display != null ? (string)display.Attribute("string") : string.Empty;
            }
            return result;
        }

        /// <summary>The DTM record's custom attributes: type id and TAG.</summary>
        public string RecordAttributes()
        {
            return new XElement("StandInDtm", new XAttribute("typeId", TypeId), new XAttribute("tag", Tag)).ToString(SaveOptions.DisableFormatting);
        }

        public byte[] RecordData()
        {
            return Encoding.UTF8.GetBytes(ParameterXml());
        }
    }

    /// <summary>
    /// An opened stand-in DTM. Besides the FDT proxy members it gives plain access to the DTM's
    /// parameters (what a DTM user interface would edit). Functions and user interfaces are not
    /// there yet: the function list is empty and executing a function does nothing.
    /// </summary>
    public abstract class StandInDtmProxy : IDTMProxy
    {
        internal StandInDtmProxy(StandInDtm dtm)
        {
            Dtm = dtm;
            CommChannels = new CommChannelProxyList(dtm.Channels.Select(c => dtm.TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2
                ? new CommChannelProxy(dtm, c) : new Fdt12xCommChannelProxy(dtm, c)));
        }

        internal StandInDtm Dtm { get; private set; }

        public string DTMID { get { return Dtm.Id; } }
        public string TAG { get { return Dtm.Tag; } set { Dtm.SetTag(value); } }
        public DTMStateEnum DTMState { get { return Dtm.State; } }
        public TypeInfoProvider DTMDeviceTypeInfo { get { return Dtm.TypeInfo; } }
        public FDTVersion FdtVersion { get { return Dtm.TypeInfo.SupportedFDTVersion; } }
        public bool HasCommChannels { get { return CommChannels.Count() > 0; } }
        public ICommChannelProxyList CommChannels { get; private set; }
        public bool IsGUIOpened { get { return false; } }
        public SupportedTransfer SupportedOnlineTransfer { get { return SupportedTransfer.Both; } }
        public DTMProxyEvents Events { get { return Dtm.Events; } }

        public FunctionInfo DTMFunctions
        {
            get { return new FunctionInfo { FunctionItems = new FdtList<FunctionItem>() }; }
        }

        /// <summary>A copy of the DTM's parameters.</summary>
        public IDictionary<string, string> Parameters
        {
            get { return new SortedDictionary<string, string>(Dtm.Parameters, StringComparer.Ordinal); }
        }

        /// <summary>A parameter value, or null when the DTM has no such parameter.</summary>
        public string GetParameter(string name)
        {
            string value;
            return Dtm.Parameters.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Sets (or adds) a parameter; raises DTMParameterChanged. Refused in a read-only project.</summary>
        public void SetParameter(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A parameter needs a name.", "name");
            Dtm.SetParameters(new Dictionary<string, string> { { name, value ?? string.Empty } });
        }

        public void ExecuteFunction(FunctionItem functionItem)
        {
        }

        public void ExecuteDefaultFunction()
        {
        }

        public void GoOnline(ConnectMode mode)
        {
            if (Dtm.State < DTMStateEnum.Online) Dtm.SetState(DTMStateEnum.Online);
        }

        public void GoOffline(bool force)
        {
            if (Dtm.State != DTMStateEnum.Offline) Dtm.SetState(DTMStateEnum.Offline);
        }

        /// <summary>Reads the device's parameters: with no device behind it, the values stay as they are.</summary>
        public void UploadParameters()
        {
            RequireOnline("upload");
            Dtm.Raise(e => e.OnDTMProgress(this, DTMID, 100, "Upload", true));
            Dtm.Raise(e => e.OnDTMUploadFinished(this, DTMID, true));
        }

        /// <summary>Writes the parameters to the device: the state passes through Downloading.</summary>
        public void DownloadParameters()
        {
            RequireOnline("download");
            Dtm.SetState(DTMStateEnum.Downloading);
            Dtm.Raise(e => e.OnDTMProgress(this, DTMID, 100, "Download", true));
            Dtm.SetState(DTMStateEnum.Online);
            Dtm.Raise(e => e.OnDTMDownloadFinished(this, DTMID, true));
        }

        public void CancelOperation()
        {
        }

        public void SetChildBusAddresses(string[] childDtmIds)
        {
        }

        public void Dispose()
        {
        }

        private void RequireOnline(string operation)
        {
            if (Dtm.State < DTMStateEnum.Online)
                throw new InvalidDTMStateException("The DTM '" + Dtm.Tag + "' must be online to " + operation + " its parameters.");
        }
    }

    internal sealed class Fdt12xDtmProxy : StandInDtmProxy, IFDT12xDTMProxy
    {
        public Fdt12xDtmProxy(StandInDtm dtm) : base(dtm)
        {
        }

        /// <summary>A stand-in COM DTM: it answers none of the FDT 1.2 information interfaces.</summary>
        public Jigfdt.Fdt100.IDtm FDTDTM
        {
            get { return new Fdt12xDtm(); }
        }

        public Xml.DTMParameterXml DTMParameters
        {
            get { return new Xml.DTMParameterXml(Dtm.ParameterXml()); }
            set { Dtm.SetParameters(StandInDtm.ParseParameterXml(value != null ? value.FdtXml : null)); }
        }

        private sealed class Fdt12xDtm : Jigfdt.Fdt100.IDtm
        {
        }
    }

    internal sealed class Fdt2DtmProxy : StandInDtmProxy, IFDT2DTMProxy, IDtm, IDtmInformation
    {
        public Fdt2DtmProxy(StandInDtm dtm) : base(dtm)
        {
        }

        public IDtm FDTDTM { get { return this; } }
        public IDtmInformation DtmInformation { get { return this; } }

        public DtmInfo GetDtmInfo()
        {
            var type = Dtm.Type;
            return new DtmInfo { Name = type.DtmName, Vendor = type.DtmVendor, Version = type.DtmVersion };
        }
    }

    internal sealed class CommChannelProxyList : ICommChannelProxyList
    {
        private readonly ICommChannelProxy[] _channels;

        public CommChannelProxyList(IEnumerable<ICommChannelProxy> channels)
        {
            _channels = channels.ToArray();
        }

        public ICommChannelProxy this[int index] { get { return _channels[index]; } }

        public int Count()
        {
            return _channels.Length;
        }

        public IEnumerator<ICommChannelProxy> GetEnumerator()
        {
            return ((IEnumerable<ICommChannelProxy>)_channels).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A channel of a stand-in DTM; it offers one protocol (as master).</summary>
    internal class CommChannelProxy : ICommChannelProxy
    {
        private readonly StandInDtm _dtm;
        private readonly StandInChannel _channel;

        public CommChannelProxy(StandInDtm dtm, StandInChannel channel)
        {
            _dtm = dtm;
            _channel = channel;
        }

        public string ChannelID { get { return _channel.Id; } }
        public string ChannelLabel { get { return _channel.Label; } }

        public BusCategory[] SupportedProtocols
        {
            get { return new[] { StandInProtocols.Create(_channel.Protocol, BusCategory.CategoryType.MASTER) }; }
        }

        /// <summary>
        /// No bus behind the channel: the scan finishes at once with an empty result, then the DTM
        /// reports its (unchanged) state, which is what a scanning caller waits for.
        /// </summary>
        public void Scan(ScanRequest request, DTMScanResultHandler onProgress, DTMScanResultHandler onFinished)
        {
            ScanResult result = _dtm.TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2
                ? (ScanResult)new Fdt2ScanResult { ScanInfos = new List<ScanInfo>() }
                : new Fdt12xScanResult { ScanIdentificationInfos = new object[0] };
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (onFinished != null) onFinished(this, _dtm.Id, result);
                _dtm.SetState(_dtm.State);
            });
        }

        public void CancelScan()
        {
        }
    }

    internal sealed class Fdt12xCommChannelProxy : CommChannelProxy, IFDT12xCommChannelProxy
    {
        public Fdt12xCommChannelProxy(StandInDtm dtm, StandInChannel channel) : base(dtm, channel)
        {
        }

        public FunctionInfo DTMFunctions
        {
            get { return new FunctionInfo { FunctionItems = new FdtList<FunctionItem>() }; }
        }

        public void ExecuteFunction(FunctionItem functionItem)
        {
        }
    }
}

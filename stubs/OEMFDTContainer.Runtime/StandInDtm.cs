// Part of the stand-in for the FDT container runtime: a stand-in DTM instance (a device with a few parameters), its proxies and channel proxies.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Xml.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.Functions;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// One DTM instance of a project: id, TAG, type, state and parameters (name to value). Its
    /// behaviour (going online to its device, transfers, functions and user interfaces, scans) is
    /// in StandInDtmBehaviour.cs.
    /// </summary>
    internal sealed partial class StandInDtm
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

        /// <summary>
        /// Takes the values (refused in a read-only project); when one differs, the DTM is changed
        /// (DTMParameterChanged) and its other open parameter windows are synchronised.
        /// </summary>
        public void SetParameters(IDictionary<string, string> values, object source = null)
        {
            Project.CheckWritable();
            var changed = values.Where(v => { string old; return !Parameters.TryGetValue(v.Key, out old) || old != v.Value; }).ToList();
            if (changed.Count == 0) return;
            foreach (var value in changed) Parameters[value.Key] = value.Value;
            Dirty = true;
            Raise(e => e.OnDTMParameterChanged(this, Id));
            SynchroniseUis(source);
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

        /// <summary>The DTM's information for IDtmInformation.GetInformation (FDT 1.2 DTM information XML).</summary>
        public string InformationXml()
        {
            XNamespace info = "x-schema:DTMInformationSchema.xml";
            return new XElement("FDT", new XAttribute(XNamespace.Xmlns + "fdt", Fdt), new XAttribute(XNamespace.Xmlns + "info", info),
                new XElement(info + "DtmInfo", new XElement(Fdt + "VersionInformation", new XAttribute("name", Type.DtmName),
                    new XAttribute("vendor", Type.DtmVendor), new XAttribute("version", Type.DtmVersion), new XAttribute("date", Type.Date))))
                .ToString(SaveOptions.DisableFormatting);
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
    /// An opened stand-in DTM: what the FDT proxy members ask of the DTM instance, which outlives
    /// the proxy (callers dispose a proxy right after a call). Besides the FDT members it gives
    /// plain access to the DTM's parameters (what its user interface edits).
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
        public bool IsGUIOpened { get { return Dtm.IsGuiOpened; } }
        public SupportedTransfer SupportedOnlineTransfer { get { return SupportedTransfer.Both; } }
        public DTMProxyEvents Events { get { return Dtm.Events; } }
        public FunctionInfo DTMFunctions { get { return Dtm.Functions(); } }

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
            Dtm.Execute(functionItem);
        }

        public void ExecuteDefaultFunction()
        {
            Dtm.Execute(Dtm.Functions().FunctionItems.OfType<ExecutableFunction>().First(f => f.FunctionId == StandInDtm.ConfigurationFunction));
        }

        public void GoOnline(ConnectMode mode)
        {
            Dtm.GoOnline();
        }

        public void GoOffline(bool force)
        {
            Dtm.GoOffline(force);
        }

        /// <summary>Reads the device's values into the DTM, in the background (see StandInDtm.StartTransfer).</summary>
        public void UploadParameters()
        {
            Dtm.StartTransfer(true);
        }

        /// <summary>Writes the DTM's values into the device, in the background.</summary>
        public void DownloadParameters()
        {
            Dtm.StartTransfer(false);
        }

        public void CancelOperation()
        {
            Dtm.CancelTransfer();
        }

        public void SetChildBusAddresses(string[] childDtmIds)
        {
        }

        public void Dispose()
        {
        }
    }

    internal sealed class Fdt12xDtmProxy : StandInDtmProxy, IFDT12xDTMProxy
    {
        public Fdt12xDtmProxy(StandInDtm dtm) : base(dtm)
        {
        }

        /// <summary>The DTM's COM object; it answers IDtmInformation (see <see cref="Fdt12xComDtm"/>).</summary>
        public Jigfdt.Fdt100.IDtm FDTDTM
        {
            get { return (Jigfdt.Fdt100.IDtm)new Fdt12xComDtm(Dtm).GetTransparentProxy(); }
        }

        public Xml.DTMParameterXml DTMParameters
        {
            get { return new Xml.DTMParameterXml(Dtm.ParameterXml()); }
            set { Dtm.SetParameters(StandInDtm.ParseParameterXml(value != null ? value.FdtXml : null)); }
        }
    }

    /// <summary>
    /// The COM object of an FDT 1.2 stand-in DTM. Its interfaces are found as COM finds them, by
    /// interface id (the frame casts it to its own interop declarations): IDtm and IDtmInformation,
    /// whose GetInformation gives the DTM information XML. A BTM would answer IBtmInformation; the
    /// stand-in has none.
    /// </summary>
    internal sealed class Fdt12xComDtm : RealProxy, IRemotingTypeInfo
    {
        private static readonly Guid DtmInformationId = new Guid("036d147f-387b-11d4-86e1-00e0987270b9");
        private readonly StandInDtm _dtm;

        public Fdt12xComDtm(StandInDtm dtm) : base(typeof(Jigfdt.Fdt100.IDtm))
        {
            _dtm = dtm;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType == typeof(Jigfdt.Fdt100.IDtm) || fromType.GUID == DtmInformationId || fromType == typeof(object);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            if (call.MethodName == "GetInformation")
                return new ReturnMessage(_dtm.InformationXml(), null, 0, call.LogicalCallContext, call);
            if (call.MethodName == "GetHashCode")
                return new ReturnMessage(_dtm.Id.GetHashCode(), null, 0, call.LogicalCallContext, call);
            return new ReturnMessage(new NotSupportedException("The stand-in DTM does not answer " + call.MethodName + "."), call);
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
        public CommChannelProxy(StandInDtm dtm, StandInChannel channel)
        {
            Dtm = dtm;
            Channel = channel;
        }

        protected StandInDtm Dtm { get; private set; }
        protected StandInChannel Channel { get; private set; }

        public string ChannelID { get { return Channel.Id; } }
        public string ChannelLabel { get { return Channel.Label; } }

        public BusCategory[] SupportedProtocols
        {
            get { return new[] { StandInProtocols.Create(Channel.Protocol, BusCategory.CategoryType.MASTER) }; }
        }

        /// <summary>Scans the bus behind the channel in the background (see StandInDtm.Scan).</summary>
        public void Scan(ScanRequest request, DTMScanResultHandler onProgress, DTMScanResultHandler onFinished)
        {
            Dtm.Scan(this, Channel, request, onProgress, onFinished);
        }

        public void CancelScan()
        {
            Dtm.CancelScan();
        }
    }

    /// <summary>An FDT 1.2 channel: its function list holds the live list of its bus (Diagnosis).</summary>
    internal sealed class Fdt12xCommChannelProxy : CommChannelProxy, IFDT12xCommChannelProxy
    {
        public Fdt12xCommChannelProxy(StandInDtm dtm, StandInChannel channel) : base(dtm, channel)
        {
        }

        public FunctionInfo DTMFunctions
        {
            get { return Dtm.ChannelFunctions(Channel); }
        }

        public void ExecuteFunction(FunctionItem functionItem)
        {
            Dtm.ExecuteChannelFunction(Channel, functionItem);
        }
    }
}

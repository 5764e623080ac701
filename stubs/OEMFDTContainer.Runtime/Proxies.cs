// Stand-in for the FDT container runtime: the project's DTM list, DTM proxies and channel proxies, written from the parts' calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.Functions;
using Fdt.Frame.ImportExport;

namespace OEMFDTContainer.Runtime
{
    /// <summary>The DTM instances of a project, by DTM id.</summary>
    public interface IDTMList : IEnumerable<IDTMListItem>
    {
        IDTMListItem this[string dtmId] { get; }
        DTMProxyEvents Events { get; }
        IDTMListItem AddDtm(TypeInfoProvider typeInfo);
        IDTMListItem ImportDTM(DtmNode dtmNode);
        DtmNode ExportDTM(string dtmId);
        void RemoveDTM(string dtmId, bool force);
        TypeInfoProvider GetTypeInfoProvider(DtmNode dtmNode);
    }

    /// <summary>A DTM instance of a project (without running it).</summary>
    public interface IDTMListItem
    {
        string DTMID { get; }
        string TAG { get; }
        DTMStateEnum DTMState { get; }
        TypeInfoProvider DTMTypeInfo { get; }
        Icon DeviceIcon { get; }
        IDTMProxy OpenDTM();
    }

    public interface IFdt2DTMListItem : IDTMListItem
    {
        void WaitForRunningState();
    }

    /// <summary>State of a DTM instance; every state below Online is offline.</summary>
    public enum DTMStateEnum
    {
        NotCreated,
        /// <summary>Created (added to the project) but not online.</summary>
        Offline,
        Online,
        Downloading,
        ActionEventActive,
    }

    /// <summary>A communication error that came with a DTM state change.</summary>
    public class CommunicationError
    {
    }

    public delegate void DTMErrorEventHandler(object sender, string dtmID, string message);
    public delegate void DTMChangedEventHandler(object sender, string dtmId);
    public delegate void DTMTransferFinishedEventHandler(object sender, string dtmID, bool success);
    public delegate void DTMProgressEventHandler(object sender, string dtmID, int progress, string message, bool show);
    public delegate void DTMStateChangedEventHandler(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error);

    /// <summary>Events of the DTMs of a project (IDTMList.Events) or of one DTM (IDTMProxy.Events).</summary>
    public class DTMProxyEvents
    {
        public event DTMErrorEventHandler DTMError;
        public event DTMChangedEventHandler DTMChanged;
        public event DTMChangedEventHandler DTMParameterChanged;
        public event DTMTransferFinishedEventHandler DTMDownloadFinished;
        public event DTMTransferFinishedEventHandler DTMUploadFinished;
        public event DTMProgressEventHandler DTMProgress;
        public event DTMStateChangedEventHandler DTMStateChanged;

        public void OnDTMError(object sender, string dtmID, string message)
        {
            var handler = DTMError;
            if (handler != null) handler(sender, dtmID, message);
        }

        public void OnDTMChanged(object sender, string dtmId)
        {
            var handler = DTMChanged;
            if (handler != null) handler(sender, dtmId);
        }

        public void OnDTMParameterChanged(object sender, string dtmId)
        {
            var handler = DTMParameterChanged;
            if (handler != null) handler(sender, dtmId);
        }

        public void OnDTMDownloadFinished(object sender, string dtmID, bool success)
        {
            var handler = DTMDownloadFinished;
            if (handler != null) handler(sender, dtmID, success);
        }

        public void OnDTMUploadFinished(object sender, string dtmID, bool success)
        {
            var handler = DTMUploadFinished;
            if (handler != null) handler(sender, dtmID, success);
        }

        public void OnDTMProgress(object sender, string dtmID, int progress, string message, bool show)
        {
            var handler = DTMProgress;
            if (handler != null) handler(sender, dtmID, progress, message, show);
        }

        public void OnDTMStateChanged(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error)
        {
            var handler = DTMStateChanged;
            if (handler != null) handler(sender, dtmID, dtmState, error);
        }
    }

    /// <summary>What a DTM and a communication channel proxy have in common: the function menu.</summary>
    public interface IProxyBaseFunctions
    {
        FunctionInfo DTMFunctions { get; }
        void ExecuteFunction(FunctionItem functionItem);
    }

    /// <summary>A running DTM instance.</summary>
    public interface IDTMProxy : IProxyBaseFunctions, IDisposable
    {
        string DTMID { get; }
        string TAG { get; set; }
        DTMStateEnum DTMState { get; }
        TypeInfoProvider DTMDeviceTypeInfo { get; }
        FDTVersion FdtVersion { get; }
        bool HasCommChannels { get; }
        ICommChannelProxyList CommChannels { get; }
        bool IsGUIOpened { get; }
        SupportedTransfer SupportedOnlineTransfer { get; }
        DTMProxyEvents Events { get; }
        void GoOnline(ConnectMode mode);
        void GoOffline(bool force);
        void UploadParameters();
        void DownloadParameters();
        void CancelOperation();
        void ExecuteDefaultFunction();
        void SetChildBusAddresses(string[] childDtmIds);
    }

    public interface IFDT12xDTMProxy : IDTMProxy
    {
        Jigfdt.Fdt100.IDtm FDTDTM { get; }
        Xml.DTMParameterXml DTMParameters { get; set; }
    }

    public interface IFDT2DTMProxy : IDTMProxy
    {
        Fdt.Dtm.IDtm FDTDTM { get; }
    }

    public enum FDTVersion
    {
        FdtVersion12,
        FdtVersion2,
    }

    public enum ConnectMode
    {
        Normal,
    }

    /// <summary>Which parameter transfers a DTM supports while online.</summary>
    public enum SupportedTransfer
    {
        Upload,
        Download,
        Both,
    }

    /// <summary>The communication channels of a DTM.</summary>
    public interface ICommChannelProxyList : IEnumerable<ICommChannelProxy>
    {
        int Count();
        ICommChannelProxy this[int index] { get; }
    }

    public interface ICommChannelProxy
    {
        string ChannelID { get; }
        string ChannelLabel { get; }
        BusCategory[] SupportedProtocols { get; }
        void Scan(ScanRequest request, DTMScanResultHandler onProgress, DTMScanResultHandler onFinished);
        void CancelScan();
    }

    public interface IFDT12xCommChannelProxy : ICommChannelProxy, IProxyBaseFunctions
    {
    }

    public delegate void DTMScanResultHandler(object sender, string dtmId, ScanResult result);

    /// <summary>Result of a channel scan; Fdt12xScanResult or Fdt2ScanResult.</summary>
    public class ScanResult
    {
        /// <summary>OK is first so that a new result is not an error.</summary>
        public enum resultStateEnum
        {
            OK,
            ERROR,
        }

        public resultStateEnum ResultState { get; set; }
    }

    public class Fdt12xScanResult : ScanResult
    {
        /// <summary>Fdt.Communication.GeneralDeviceIdentificationInfo elements.</summary>
        public object[] ScanIdentificationInfos { get; set; }
    }

    public class Fdt2ScanResult : ScanResult
    {
        public List<ScanInfo> ScanInfos { get; set; }
    }
}

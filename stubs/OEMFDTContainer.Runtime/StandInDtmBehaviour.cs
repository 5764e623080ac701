// Part of the stand-in for the FDT container runtime: what a stand-in DTM does: its device connection, transfers, functions, user interfaces and scans.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.Functions;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.Callbacks.DTMDialog;
using OEMFDTContainer.Runtime.Exceptions;
using ApplicationId = Fdt.ApplicationId;

namespace OEMFDTContainer.Runtime
{
    /// <summary>
    /// A stand-in DTM talks to a stand-in device: going online connects it to the device at its
    /// address on the bus of its parent's channel (or of the environment channel it hangs on); a
    /// DTM without an address (communication DTMs, blocks) has a device of its own. Transfers and scans run in the
    /// background and report back on the thread that started them. User interfaces are plain
    /// controls put into the windows and dialogs the project's environment opens.
    /// </summary>
    internal sealed partial class StandInDtm
    {
        public const int ConfigurationFunction = 1;
        public const int OnlineParameterizeFunction = 2;
        public const int IdentificationFunction = 3;
        public const int LiveListFunction = 1;
        /// <summary>Time a transfer takes per parameter and a scan per device.</summary>
        private const int StepTime = 400;

        private readonly List<StandInDtmUi> _uis = new List<StandInDtmUi>();
        private StandInDevice _device;
        private Operation _transfer;
        private Operation _scan;

        private sealed class Operation
        {
            public volatile bool Cancelled;
        }

        /// <summary>The GUI of the project's environment, or null.</summary>
        public IEnvironmentGui Gui
        {
            get { return Project.Environment != null ? Project.Environment.EnvironmentGui : null; }
        }

        public bool IsGuiOpened
        {
            get { lock (_uis) return _uis.Count > 0; }
        }

        #region Device connection

        /// <summary>Connects the DTM to its device (the parents' state does not matter to the stand-in).</summary>
        public void GoOnline()
        {
            if (State >= DTMStateEnum.Online) return;
            if (Type == null) throw new DTMOnlineRequestException("The DTM of device type '" + TypeId + "' is not installed.");
            var link = Link();
            _device = FindDevice(link, link != null && link.ParentId != null ? Project.DtmList.Find(link.ParentId) : null);
            SetState(DTMStateEnum.Online);
        }

        /// <summary>A running transfer is refused unless forced (it is cancelled).</summary>
        public void GoOffline(bool force)
        {
            if (State < DTMStateEnum.Online) return;
            if (_transfer != null && !force) throw new DTMOfflineRequestException("The DTM '" + Tag + "' is transferring parameters.");
            CancelTransfer();
            CancelScan();
            _transfer = null;
            _device = null;
            SetState(DTMStateEnum.Offline);
        }

        private DtmTopologyNode.Link Link()
        {
            var node = Project.TopologyModel.Find(Id) as DtmTopologyNode;
            return node != null ? node.Links.FirstOrDefault() : null;
        }

        private IEnumerable<StandInDtm> Children()
        {
            return Project.TopologyModel.ChildrenOf(Id).Select(n => Project.DtmList.Find(n.NodeID)).Where(d => d != null);
        }

        public StandInBus BusOf(StandInChannel channel)
        {
            return Project.Frame.Bus(Id + "/" + channel.Id, () => new StandInBus(channel.Devices));
        }

        private StandInDevice FindDevice(DtmTopologyNode.Link link, StandInDtm parent)
        {
            var addressParameter = Type.AddressParameter;
            var environment = link != null ? Project.TopologyModel.EnvironmentChannel(link.ParentId, TypeInfo) : null;
            if (addressParameter == null || link == null || link.ParentId == null && environment == null)
                return Project.Frame.Bus("device/" + Id, () => new StandInBus(new[] { Type.TagPrefix + "@" })).Devices[0];
            StandInBus bus;
            string where;
            if (environment != null)
            {
                bus = Project.Frame.Bus(environment.NodeID, () => new StandInBus(StandInBus.EnvironmentDevices(environment.Protocol.ProtocolName)));
                where = environment.Label;
            }
            else
            {
                var channel = parent.Channels.First(c => c.Id == link.ChannelId);
                bus = parent.BusOf(channel);
                where = channel.Label + " of " + parent.Tag;
            }
            string address;
            Parameters.TryGetValue(addressParameter, out address);
            var device = bus.At(address);
            if (device == null)
                throw new DTMOnlineRequestException("No device answers at " + addressParameter + " " + address + " on " + where + ".");
            if (device.Type != Type)
                throw new DTMOnlineRequestException("The device at " + addressParameter + " " + address + " on " + where + " is a " + device.Name + ", not a " + Type.Name + ".");
            return device;
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Upload reads the device's values into the DTM (a changed value changes the DTM), download
        /// writes the DTM's values into the device; one parameter per step, with progress, while the
        /// DTM is busy (ActionEventActive). The environment's progress display may cancel it.
        /// </summary>
        public void StartTransfer(bool upload)
        {
            var name = upload ? "Upload" : "Download";
            if (State < DTMStateEnum.Online)
            {
                var message = "The DTM '" + Tag + "' must be online to " + name.ToLowerInvariant() + " its parameters.";
                throw upload ? (Exception)new DTMUploadParameterException(message) : new DTMDownloadParameterException(message);
            }
            if (_transfer != null || _scan != null) throw new InvalidDTMStateException("The DTM '" + Tag + "' is busy.");
            if (upload) Project.CheckWritable();
            var device = _device;
            var values = upload ? device.Read() : new SortedDictionary<string, string>(Parameters, StringComparer.Ordinal);
            var transfer = _transfer = new Operation();
            var post = Poster();
            var gui = Gui;
            var progressUi = gui != null ? gui.ShowProgress(Id, name + " " + Tag, (sender, e) => CancelTransfer()) : null;
            SetState(DTMStateEnum.ActionEventActive);
            var worker = new Thread(() =>
            {
                var done = 0;
                foreach (var value in values)
                {
                    Thread.Sleep(StepTime);
                    if (transfer.Cancelled) break;
                    if (!upload) device.Write(value.Key, value.Value);
                    var percent = ++done * 100 / values.Count;
                    post(() =>
                    {
                        if (progressUi != null) progressUi.UpdateProgress(new ProgressInfo());
                        Raise(e => e.OnDTMProgress(this, Id, percent, name, true));
                    });
                }
                post(() => FinishTransfer(transfer, upload, values, progressUi));
            }) { IsBackground = true, Name = name + " " + Tag };
            worker.Start();
        }

        private void FinishTransfer(Operation transfer, bool upload, IDictionary<string, string> values, IDisposable progressUi)
        {
            if (progressUi != null) progressUi.Dispose();
            if (_transfer != transfer) return;
            _transfer = null;
            var success = !transfer.Cancelled;
            if (upload && success) SetParameters(values);
            SetState(DTMStateEnum.Online);
            Raise(e =>
            {
                if (upload) e.OnDTMUploadFinished(this, Id, success);
                else e.OnDTMDownloadFinished(this, Id, success);
            });
        }

        public void CancelTransfer()
        {
            var transfer = _transfer;
            if (transfer != null) transfer.Cancelled = true;
        }

        /// <summary>Runs an action on the caller's thread (its synchronisation context) later; without one, at once.</summary>
        private static Action<Action> Poster()
        {
            var context = SynchronizationContext.Current;
            return action =>
            {
                if (context != null) context.Post(state => action(), null);
                else action();
            };
        }

        #endregion

        #region Functions and user interfaces

        /// <summary>
        /// Configuration (the default function: the DTM's parameters), Online Parameterize (the
        /// device's values, while online) and Device Identification (a dialog); none while busy.
        /// </summary>
        public FunctionInfo Functions()
        {
            var idle = State != DTMStateEnum.ActionEventActive;
            return new FunctionInfo
            {
                DefaultFunctionId = ConfigurationFunction,
                FunctionItems = new FdtList<FunctionItem>
                {
                    new UiFunction { FunctionId = ConfigurationFunction, ApplicationId = ApplicationId.Configuration, Label = "Configuration", Descriptor = "Edit the parameters of the DTM.", Enabled = idle },
                    new UiFunction { FunctionId = OnlineParameterizeFunction, ApplicationId = ApplicationId.OnlineParameterize, Label = "Online Parameterize", Descriptor = "Edit the values in the device.", Enabled = State == DTMStateEnum.Online },
                    new UiFunction { FunctionId = IdentificationFunction, Label = "Device Identification", Descriptor = "Read the identification of the device.", Enabled = idle },
                },
            };
        }

        public void Execute(FunctionItem item)
        {
            var function = item as ExecutableFunction;
            var id = function != null ? function.FunctionId : 0;
            if (id == ConfigurationFunction || id == OnlineParameterizeFunction) OpenEditor(id);
            else if (id == IdentificationFunction) ShowIdentification();
            else throw new DTMFunctionNotSupportedException("The DTM '" + Tag + "' has no function '" + (item != null ? item.Label : null) + "'.");
        }

        private IEnvironmentGui RequireGui()
        {
            var gui = Gui;
            if (gui == null) throw new DTMException("The project of DTM '" + Tag + "' has no environment to open user interfaces in.");
            return gui;
        }

        /// <summary>A window with the parameter editor of the DTM (or, online, of its device); an open one is brought forward.</summary>
        private void OpenEditor(int functionId)
        {
            var gui = RequireGui();
            var open = Ui(functionId.ToString());
            if (open != null)
            {
                var form = open.FindForm();
                if (form != null) form.Activate();
                return;
            }
            var online = functionId == OnlineParameterizeFunction;
            if (online && State != DTMStateEnum.Online) throw new InvalidDTMStateException("The DTM '" + Tag + "' must be online to parameterize its device.");
            var window = gui.OpenWindow(Id, online ? "fdtOnlineParameterize" : "fdtConfiguration", functionId.ToString(), !online, online, true, true, null);
            if (window == null) throw new DTMException("The environment opened no window for the user interface of '" + Tag + "'.");
            StandInDtmUi editor;
            if (online)
            {
                var device = _device;
                editor = new StandInParameterEditor(functionId.ToString(), false, device.Read, values =>
                {
                    if (_device != device) throw new InvalidDTMStateException("The DTM '" + Tag + "' is no longer online.");
                    foreach (var value in values) device.Write(value.Key, value.Value);
                });
            }
            else
            {
                StandInParameterEditor parameters = null;
                parameters = new StandInParameterEditor(functionId.ToString(), true,
                    () => new SortedDictionary<string, string>(Parameters, StringComparer.Ordinal), values => SetParameters(values, parameters));
                editor = parameters;
            }
            Show(editor, window.SetUserInterface);
            window.Show();
        }

        /// <summary>The device's identification, read over the bus, in a dialog; offline the DTM says so in a message box.</summary>
        private void ShowIdentification()
        {
            var gui = RequireGui();
            var device = _device;
            if (device == null)
            {
                gui.ShowDialog(Id, "The DTM '" + Tag + "' is offline: go online to read the identification of its device.", "Device Identification",
                    MessageButtonsEnum.OK, MessageTypeEnum.Information, DefaultMessageButtonsEnum.Button1, null, null);
                return;
            }
            var dialog = gui.OpenDialog(Id, gui.GetWindowCaption(Id, "Device Identification", false), false, false, null);
            if (dialog == null) throw new DTMException("The environment opened no dialog for the user interface of '" + Tag + "'.");
            Show(new StandInDeviceView(IdentificationFunction.ToString(), new[] { device }), dialog.SetUserInterface);
            dialog.ShowDialog();
            var disposable = dialog as IDisposable;
            if (disposable != null) disposable.Dispose();
        }

        public FunctionInfo ChannelFunctions(StandInChannel channel)
        {
            return new FunctionInfo
            {
                FunctionItems = new FdtList<FunctionItem>
                {
                    new UiFunction { FunctionId = LiveListFunction, ApplicationId = ApplicationId.Diagnosis, Label = "Live List", Descriptor = "List the devices on " + channel.Label + ".", Enabled = true },
                },
            };
        }

        /// <summary>The live list of a channel's bus: the devices answering on it, in a window of the DTM.</summary>
        public void ExecuteChannelFunction(StandInChannel channel, FunctionItem item)
        {
            var function = item as ExecutableFunction;
            if (function == null || function.FunctionId != LiveListFunction)
                throw new DTMFunctionNotSupportedException("The channel '" + channel.Label + "' has no function '" + (item != null ? item.Label : null) + "'.");
            var gui = RequireGui();
            if (State < DTMStateEnum.Online)
            {
                gui.ShowDialog(Id, "The DTM '" + Tag + "' is offline: go online to list the devices on " + channel.Label + ".", "Live List",
                    MessageButtonsEnum.OK, MessageTypeEnum.Information, DefaultMessageButtonsEnum.Button1, null, null);
                return;
            }
            var window = gui.OpenWindow(Id, "fdtDiagnosis", "channel " + channel.Id, false, true, true, true, null);
            if (window == null) throw new DTMException("The environment opened no window for the user interface of '" + Tag + "'.");
            Show(new StandInDeviceView("channel " + channel.Id, BusOf(channel).Devices), window.SetUserInterface);
            window.Show();
        }

        private StandInDtmUi Ui(string functionId)
        {
            lock (_uis) return _uis.FirstOrDefault(u => u.FunctionId == functionId);
        }

        private void Show(StandInDtmUi ui, Action<Control> put)
        {
            lock (_uis) _uis.Add(ui);
            ui.Disposed += (sender, e) => { lock (_uis) _uis.Remove(ui); };
            ui.Report = message => Raise(e => e.OnDTMError(this, Id, message));
            put(ui);
        }

        /// <summary>
        /// The DTM's data changed outside the parameter window (source): each other open window
        /// showing it cannot follow by itself, so the environment is asked whether it may be
        /// restarted (reloaded).
        /// </summary>
        private void SynchroniseUis(object source)
        {
            StandInDtmUi[] stale;
            lock (_uis) stale = _uis.Where(u => u != source && u.ShowsDtmData).ToArray();
            foreach (var ui in stale)
            {
                var gui = Gui;
                if (gui == null || gui.DTMDataSynchronizationFailed(Id)) ui.Reload();
            }
        }

        /// <summary>
        /// Closes the DTM's user interfaces (the project closes). A window with values not yet
        /// applied does not close by itself: unless forced, the environment is told and decides
        /// whether it is closed anyway. False when one stayed open.
        /// </summary>
        public bool CloseUis(bool force)
        {
            StandInDtmUi[] uis;
            lock (_uis) uis = _uis.ToArray();
            var closed = true;
            foreach (var ui in uis)
            {
                var gui = Gui;
                if (!force && ui.HasChanges && gui != null && !gui.NotifyUiFunctionFailedToClose(Id,
                    new UiFunction { FunctionId = ConfigurationFunction, ApplicationId = ApplicationId.Configuration, Label = "Configuration" }, Tag, false))
                {
                    closed = false;
                    continue;
                }
                var form = ui.FindForm();
                if (form != null) form.Close();
                if (!ui.IsDisposed) ui.Dispose();
            }
            return closed;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Scans the bus behind the channel: the devices on it, one per step, then the result and a
        /// report of the DTM's (unchanged) state. A channel over which a DTM below is online is in
        /// use: its scan ends with an error result. A cancelled scan reports nothing more.
        /// </summary>
        public void Scan(ICommChannelProxy sender, StandInChannel channel, ScanRequest request, DTMScanResultHandler onProgress, DTMScanResultHandler onFinished)
        {
            if (State < DTMStateEnum.Online) throw new DTMScanRequestException("The DTM '" + Tag + "' must be online to scan its channels.");
            if (_transfer != null || _scan != null) throw new DTMScanRequestException("The DTM '" + Tag + "' is busy.");
            if (request == null || request.ProtocolId != StandInProtocols.IdOf(channel.Protocol))
                throw new DTMScanRequestException("The channel '" + channel.Label + "' does not speak the protocol to scan.");
            var inUse = Children().Any(child => child.State >= DTMStateEnum.Online && child.Link() != null
                && ((DtmTopologyNode)Project.TopologyModel.Find(child.Id)).Links.Any(l => l.ParentId == Id && l.ChannelId == channel.Id));
            var devices = inUse ? new StandInDevice[0] : BusOf(channel).Devices;
            var fdt2 = TypeInfo.SupportedFDTVersion >= FDTVersion.FdtVersion2;
            var scan = _scan = new Operation();
            ThreadPool.QueueUserWorkItem(state =>
            {
                var found = new List<StandInDevice>();
                foreach (var device in devices)
                {
                    Thread.Sleep(StepTime);
                    if (scan.Cancelled) break;
                    found.Add(device);
                    if (onProgress != null) onProgress(sender, Id, ScanResultOf(fdt2, new[] { device }, false));
                }
                _scan = null;
                if (scan.Cancelled) return;
                if (onFinished != null) onFinished(sender, Id, ScanResultOf(fdt2, found, inUse));
                SetState(State);
            });
        }

        public void CancelScan()
        {
            var scan = _scan;
            if (scan != null) scan.Cancelled = true;
        }

        private static ScanResult ScanResultOf(bool fdt2, IEnumerable<StandInDevice> devices, bool error)
        {
            var state = error ? ScanResult.resultStateEnum.ERROR : ScanResult.resultStateEnum.OK;
            Func<string, IdentAttribute> ident = value => new IdentAttribute { Value = value };
            if (fdt2)
            {
                return new Fdt2ScanResult
                {
                    ResultState = state,
                    ScanInfos = devices.Select(d => new ScanInfo
                    {
                        HardwareRevision = ident(d.HardwareRevision), SoftwareRevision = ident(d.SoftwareRevision),
                        DeviceSpecificProperties = new FdtList<IdentAttribute> { ident(d.BusProtocolVersion) },
                        DeviceTypeId = ident(d.DeviceTypeId), ManufacturerId = ident(d.ManufacturerId),
                    }).ToList(),
                };
            }
            return new Fdt12xScanResult
            {
                ResultState = state,
                ScanIdentificationInfos = devices.Select(d => (object)new GeneralDeviceIdentificationInfo
                {
                    IdHardwareRevision = ident(d.HardwareRevision), IdSoftwareRevision = ident(d.SoftwareRevision),
                    IdBusProtocolVersion = ident(d.BusProtocolVersion), IdType = ident(d.DeviceTypeId), IdManufacturer = ident(d.ManufacturerId),
                }).ToArray(),
            };
        }

        #endregion
    }
}

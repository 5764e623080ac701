/*
 * Scans the devices behind a list of communication channels, one supported protocol at a time,
 * while a modal progress dialog is shown. ExecuteScan opens the dialog, and the dialog's
 * processing event starts the first scan through UpdateIndex and StartScan. Each finished scan is
 * matched against the DTM catalog and stored per channel. DTMStateHasChanged then moves on to the
 * next protocol or channel once no scan is running, and the stop event cancels the run. The shared
 * channel and protocol indexes, the _scanning flag and the dialog's ScanExecuteResult carry the
 * state between these callbacks, and the run ends when the dialog closes with OK, Cancel or Abort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;
using DTMCatalogData = OEMFDTContainer.Runtime.DTMCatalogData;
using Fdt.Communication;
using Fdt;

namespace OEMFDTContainer.Controls
{
    public class DTMScanExecute
    {
        /// <summary>
        /// Queried by protocol each time a scanned device is matched, to find the catalog device
        /// types that the device may belong to.
        /// </summary>
        private IDTMCatalog _dtmCatalog;
        private DTMScanProgressForm _progressForm;
        /// <summary>
        /// Read by index throughout the scan; its order is the order in which channels are scanned.
        /// </summary>
        private List<ICommChannelProxy> _scanChannelList;
        /// <summary>
        /// Owner window of the modal progress dialog.
        /// </summary>
        private IWin32Window _ownerForm;

        /// <summary>
        /// Shared lock for the stop handler and the scan-finished callback, so a cancel and the
        /// saving of a result never run at the same time.
        /// </summary>
        private object _syncObject = new object();
        /// <summary>
        /// True from just before a channel scan is requested until it finishes or is stopped; while
        /// true, DTMStateHasChanged does not advance to the next scan.
        /// </summary>
        private bool _scanning;
        /// <summary>
        /// -1 means no channel has been chosen yet. UpdateIndex moves these two indexes, and
        /// StartScan, GetScannedDevice and the progress update read them.
        /// </summary>
        private int _scanChannelIndex = -1;
        private int _scanProtocolIndex = -1;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dtmCatalog"></param>
        /// <param name="channelList"></param>
        /// <param name="owner"></param>
        public DTMScanExecute(IDTMCatalog dtmCatalog, List<ICommChannelProxy> channelList, IWin32Window owner)
        {
            // Nothing is scanned here; scanning starts only in ExecuteScan.
            _dtmCatalog = dtmCatalog;
            _scanChannelList = channelList;
            _ownerForm = owner;

            this.ScanErrorChannelExist = false;
            this.UnregisterdInCatalogDeviceScanned = false;
            // The result properties are set up so they can be read safely even before any scan has
            // run.
            this.ScannedChannelList = new List<DTMScannedChannel>();
        }


        /// <summary>
        /// Get ScannedChannelList
        /// </summary>
        public List<DTMScannedChannel> ScannedChannelList { get; private set; }

        /// <summary>
        /// Get using unregistered in the catalog device flag
        /// </summary>
        public bool UnregisterdInCatalogDeviceScanned { get; private set; }

        /// <summary>
        /// Get whether there is unavaliable-through comm channel
        /// </summary>
        public bool ScanErrorChannelExist { get; private set; }




        /// <summary>
        /// Execute scan of devices of DTM comm channel
        /// </summary>
        /// <returns>Number of scanned devices if successful, otherwise 0</returns>
        public int ExecuteScan()
        {
            int scannedDeviceCount = 0;
            try
            {
                // Results and indexes from an earlier call are reset, so a second call on the same
                // instance scans every channel again.
                _scanChannelIndex = -1;
                _scanProtocolIndex = -1;
                this.ScannedChannelList.Clear();
                this.UnregisterdInCatalogDeviceScanned = false;
                this.ScanErrorChannelExist = false;

                //Prepare and start progress form
                _progressForm = new DTMScanProgressForm();
                _progressForm.ExecuteProcessingEvent += StartDtmScanProcessEventHandler;
                _progressForm.StopProcess += StopDtmScanEventHandler;
                // ShowDialog blocks until the dialog closes. The whole scan runs inside the event
                // handlers while the dialog is open, and they end the run by setting
                // ScanExecuteResult and closing the form.
                _progressForm.ShowDialog(_ownerForm);

                // Cancel and Abort paths clear ScannedChannelList, so only an OK result is
                // counted. For any other result the method returns 0, although the flags may still
                // be set.
                if (DialogResult.OK == _progressForm.ScanExecuteResult)
                {
                    foreach (DTMScannedChannel scannedChannel in this.ScannedChannelList)
                    {
                        // The total is the number of matched catalog entries over all channels.
                        // For example, a channel with 3 entries and one with 1 entry return 4.
                        scannedDeviceCount += scannedChannel.ScannedDeviseList.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the run is logged and makes the method return 0, or the
                // count reached before the failure.
                UtilityManager.LogEntryPointError(ex, null);
            }
            finally
            {
                // Unsubscribing, disposing and nulling the form make any late callbacks return
                // early, because the handlers check for a null form.
                if (null != _progressForm)
                {
                    _progressForm.ExecuteProcessingEvent -= StartDtmScanProcessEventHandler;
                    _progressForm.StopProcess -= StopDtmScanEventHandler;
                    _progressForm.Dispose();
                    _progressForm = null;
                }
            }

            return scannedDeviceCount;
        }
        /// <summary>
        /// Start scan process of one protocol of channel
        /// </summary>
        /// <returns>true if the scan was started</returns>
        private bool StartScan()
        {
            bool process = false;

            try
            {
                // Precondition: UpdateIndex has just returned true, so both indexes point at an
                // existing channel and one of its protocols.
                ICommChannelProxy channel = _scanChannelList[_scanChannelIndex];
                BusCategory protocol = null;
                protocol = channel.SupportedProtocols[_scanProtocolIndex];

                // Every scan is requested in master mode for the protocol selected by the current
                // indexes.
                ScanRequest scanRequest = new ScanRequest(protocol.ProtocolId, ScanMode.Master);
                DTMScanResultHandler onScanProgress = new DTMScanResultHandler(DTMScanProgressEventHandler);
                DTMScanResultHandler onScanFinished = new DTMScanResultHandler(DTMScanFinishedEventHandler);

                // The flag is raised before Scan is called, so that a finished callback raised
                // during Scan itself can clear it and is not overwritten afterwards.
                _scanning = true;
                channel.Scan(scanRequest, onScanProgress, onScanFinished);

                process = true;
            }
            catch (Exception ex)
            {
                _scanning = false;
                UtilityManager.LogEntryPointError(ex, null);

                // If the request fails, the whole run is aborted. Results are discarded and the
                // dialog closes with Abort, so ExecuteScan returns 0.
                this.ScannedChannelList.Clear();
                _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.Abort;
                _progressForm.CloseForm();
            }

            return process;
        }
        /// <summary>
        /// Save all scanned devices which are registered in catalog
        /// </summary>
        /// <param name="scanResult"></param>
        private void SaveScannedDevices(ScanResult scanResult)
        {
            // A missing result adds nothing and sets no flag.
            if (null == scanResult)
            {
                return;
            }
            // A failed channel scan only sets ScanErrorChannelExist. The run still goes on with
            // the next protocol or channel.
            if (ScanResult.resultStateEnum.ERROR == scanResult.ResultState)
            {
                this.ScanErrorChannelExist = true;
                return;
            }

            List<DTMCatalogData.DeviceTypeInfoEntry> scannedDevices = null;
            // Only the two known result kinds are matched; any other ScanResult type is ignored.
            if (scanResult is Fdt12xScanResult)
            {
                scannedDevices = GetScannedDevice((Fdt12xScanResult)scanResult);
            }
            else if (scanResult is Fdt2ScanResult)
            {
                scannedDevices = GetScannedDevice((Fdt2ScanResult)scanResult);
            }
            else
            {
                return;
            }

            // A null or empty match list leaves ScannedChannelList unchanged, so a channel with no
            // matched devices gets no entry.
            if ((scannedDevices == null) || (0 >= scannedDevices.Count))
            {
                return;
            }
            DTMScannedChannel scannedChannel = null;

            // Entries are keyed by ChannelID, so results from several protocols of one channel are
            // merged into a single DTMScannedChannel.
            foreach (DTMScannedChannel scannedChan in this.ScannedChannelList)
            {
                if (scannedChan.ScanChannel.ChannelID == _scanChannelList[_scanChannelIndex].ChannelID)
                {
                    scannedChannel = scannedChan;
                    break;
                }
            }

            if (null == scannedChannel)
            {
                scannedChannel = new DTMScannedChannel(_scanChannelList[_scanChannelIndex]);
                this.ScannedChannelList.Add(scannedChannel);
            }
            // Entries are appended without removing duplicates. Two scanned devices of the same
            // device type add two entries, and both count in ExecuteScan.
            scannedChannel.ScannedDeviseList.AddRange(scannedDevices);

        }
        /// <summary>
        /// Get scanned devices from knowledge base
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        private List<DTMCatalogData.DeviceTypeInfoEntry> GetScannedDevice(Fdt12xScanResult scanResult)
        {
            // Returning null for a missing or empty identification array makes SaveScannedDevices
            // store nothing.
            if (scanResult.ScanIdentificationInfos == null)
            {
                return null;
            }
            if (0 >= scanResult.ScanIdentificationInfos.Length)
            {
                return null;
            }

            List<DTMCatalogData.DeviceTypeInfoEntry> scannedDevices = new List<DTMCatalogData.DeviceTypeInfoEntry>();

            for (int i = 0; i < scanResult.ScanIdentificationInfos.Length; i++)
            {
                List<string> scannedIdValues = null;
                try
                {
                    // The five values are, in order: hardware revision, software revision, bus
                    // protocol version, type and manufacturer. If a cast or value read throws,
                    // that device is skipped completely: it is not stored and does not set
                    // UnregisterdInCatalogDeviceScanned.
                    scannedIdValues = new List<string>() { ((IdentAttribute)((GeneralDeviceIdentificationInfo)scanResult.ScanIdentificationInfos[i]).IdHardwareRevision).Value,
                                                    ((IdentAttribute)((GeneralDeviceIdentificationInfo)scanResult.ScanIdentificationInfos[i]).IdSoftwareRevision).Value,
                                                    ((IdentAttribute)((GeneralDeviceIdentificationInfo)scanResult.ScanIdentificationInfos[i]).IdBusProtocolVersion).Value,
                                                    ((IdentAttribute)((GeneralDeviceIdentificationInfo)scanResult.ScanIdentificationInfos[i]).IdType).Value,
                                                    ((IdentAttribute)((GeneralDeviceIdentificationInfo)scanResult.ScanIdentificationInfos[i]).IdManufacturer).Value };
                }
                catch (Exception)
                {
                    continue;
                }

                // The best match so far: its count, its position bitmask and the device type that
                // holds them.
                int bestMatchCount = 0;
                int bestMatchMask = 0;
                DTMCatalogData.DeviceTypeInfoEntry bestDeviceType = null;

                // The catalog is queried again for each scanned device, using the protocol the
                // current indexes point at. This is why matching must run while the indexes still
                // point at the protocol that produced the result.
                BusCategory protocol = _scanChannelList[_scanChannelIndex].SupportedProtocols[_scanProtocolIndex];
                // The query is made with a MASTER bus category built from the scanned protocol's
                // id and name.
                BusCategory busCategory = new BusCategory(protocol.ProtocolId, protocol.ProtocolName, BusCategory.CategoryType.MASTER);
                busCategory.CommunicationType = BusCategory.CategoryType.MASTER;
                DTMCatalogData.DeviceTypeInfoEntry[] entries = _dtmCatalog.DeviceTypeByProtocolQuery(busCategory);
                foreach (DTMCatalogData.DeviceTypeInfoEntry entry in entries)
                {
                    foreach (DTMCatalogData.DeviceIdentificationEntry iden in entry.DeviceIdentifications)
                    {
                        List<string> catalogIdValues = null;
                        try
                        {
                            catalogIdValues = new List<string>() { iden.HardwareRevision.Value, 
                                                             iden.SoftwareRevision.Value,
                                                             iden.BusProtocolVersion.Value,
                                                             iden.DeviceTypeId.Value,
                                                             iden.ManufacturerId.Value };
                        }
                        catch (Exception)
                        {
                            // A catalog identification whose values cannot be read is skipped, and
                            // the remaining identifications are still compared.
                            continue;
                        }

                        int matchCount = 0;
                        int matchMask = 0;
                        // Bit i1 of the mask marks a match at position i1: hardware 1, software 2,
                        // protocol version 4, type 8, manufacturer 16. Suppose two identifications
                        // each match two values. Hardware plus software gives mask 3, while type
                        // plus manufacturer gives 24. The second one wins the tie, so later
                        // positions weigh more.
                        for (int i1 = 0; i1 < scannedIdValues.Count; i1++)
                        {
                            // An empty scanned value is never compared, so it can add neither to
                            // the count nor to the mask.
                            if (string.Empty == scannedIdValues[i1])
                            {
                                continue;
                            }
                            if (scannedIdValues[i1] == catalogIdValues[i1])
                            {
                                matchCount++;
                                matchMask += (int)(Math.Pow(2, i1));
                            }
                        }

                        // A higher match count always wins; the bitmask only breaks ties. Because
                        // bestMatchCount starts at 0, a catalog identification is taken only when at
                        // least one value matches, so bestDeviceType stays null for a device no
                        // catalog identification matches at all.
                        if (bestMatchCount < matchCount)
                        {
                            bestMatchCount = matchCount;
                            bestMatchMask = matchMask;
                            bestDeviceType = iden.DeviceTypes;
                        }
                        else if (bestMatchCount == matchCount)
                        {
                            if (matchMask > bestMatchMask)
                            {
                                bestMatchMask = matchMask;
                                bestDeviceType = iden.DeviceTypes;
                            }
                        }
                    }
                }

                // Each readable scanned device adds at most one catalog entry: the best match
                // among all identifications of the protocol. With equal count and equal mask, the
                // first one found is kept.
                if (null != bestDeviceType)
                {
                    scannedDevices.Add(bestDeviceType);
                }
                else
                {
                    // Set when no catalog identification of this protocol matches the device in
                    // any value. A weak match still counts as registered.
                    this.UnregisterdInCatalogDeviceScanned = true;
                }
            }

            return scannedDevices;
        }
        /// <summary>
        /// Get scanned devices from knowledge base
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        private List<DTMCatalogData.DeviceTypeInfoEntry> GetScannedDevice(Fdt2ScanResult scanResult)
        {
            // A missing or empty list returns null, which SaveScannedDevices treats as nothing
            // found.
            if (scanResult.ScanInfos == null)
            {
                return null;
            }
            if (0 >= scanResult.ScanInfos.Count)
            {
                return null;
            }

            List<DTMCatalogData.DeviceTypeInfoEntry> scannedDevices = new List<DTMCatalogData.DeviceTypeInfoEntry>();

            for (int i = 0; i < scanResult.ScanInfos.Count; i++)
            {
                List<string> scannedIdValues = null;
                try
                {
                    // The third value comes from the first device-specific property and is
                    // compared with the catalog's bus protocol version. If that list is empty, the
                    // index throws and the device is skipped without setting
                    // UnregisterdInCatalogDeviceScanned.
                    scannedIdValues = new List<string>() { scanResult.ScanInfos[i].HardwareRevision.Value,
                                                    scanResult.ScanInfos[i].SoftwareRevision.Value,
                                                    scanResult.ScanInfos[i].DeviceSpecificProperties[0].Value,
                                                    scanResult.ScanInfos[i].DeviceTypeId.Value,
                                                    scanResult.ScanInfos[i].ManufacturerId.Value  };
                }
                catch (Exception)
                {
                    continue;
                }

                // From here on, matching and selection work as in the other overload: highest
                // count first, then highest mask, first found on equal mask.
                int bestMatchCount = 0;
                int bestMatchMask = 0;
                DTMCatalogData.DeviceTypeInfoEntry bestDeviceType = null;

                BusCategory protocol = _scanChannelList[_scanChannelIndex].SupportedProtocols[_scanProtocolIndex];
                BusCategory busCategory = new BusCategory(protocol.ProtocolId, protocol.ProtocolName, BusCategory.CategoryType.MASTER);
                busCategory.CommunicationType = BusCategory.CategoryType.MASTER;
                DTMCatalogData.DeviceTypeInfoEntry[] entries = _dtmCatalog.DeviceTypeByProtocolQuery(busCategory);
                foreach (DTMCatalogData.DeviceTypeInfoEntry entry in entries)
                {
                    foreach (DTMCatalogData.DeviceIdentificationEntry iden in entry.DeviceIdentifications)
                    {
                        List<string> catalogIdValues = null;
                        try
                        {
                            catalogIdValues = new List<string> { iden.HardwareRevision.Value,
                                                           iden.SoftwareRevision.Value,
                                                           iden.BusProtocolVersion.Value,
                                                           iden.DeviceTypeId.Value,
                                                           iden.ManufacturerId.Value };
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        int matchCount = 0;
                        int matchMask = 0;
                        for (int i1 = 0; i1 < scannedIdValues.Count; i1++)
                        {
                            if (string.Empty == scannedIdValues[i1])
                            {
                                continue;
                            }
                            if (scannedIdValues[i1] == catalogIdValues[i1])
                            {
                                matchCount++;
                                matchMask += (int)(Math.Pow(2, i1));
                            }
                        }

                        if (bestMatchCount < matchCount)
                        {
                            bestMatchCount = matchCount;
                            bestMatchMask = matchMask;
                            bestDeviceType = iden.DeviceTypes;
                        }
                        else if (bestMatchCount == matchCount)
                        {
                            if (matchMask > bestMatchMask)
                            {
                                bestMatchMask = matchMask;
                                bestDeviceType = iden.DeviceTypes;
                            }
                        }
                    }
                }

                if (null != bestDeviceType)
                {
                    scannedDevices.Add(bestDeviceType);
                }
                else
                {
                    // Set only for a readable device that matches no catalog identification of
                    // this protocol in any value.
                    this.UnregisterdInCatalogDeviceScanned = true;
                }

            }

            return scannedDevices;
        }

        #region Scan Event

        /// <summary>
        /// Start progress of DTM scan 
        /// </summary>        
        private void StartDtmScanProcessEventHandler()
        {
            try
            {
                // This handler begins the run. If no channel has any supported protocol,
                // UpdateIndex returns false at once and the dialog closes with OK, so ExecuteScan
                // returns 0.
                if (UpdateIndex())
                {
                    StartScan();
                }
                else
                {
                    // Progress is shown as complete before closing with OK, so ExecuteScan counts
                    // the stored results.
                    _progressForm.UpdateProgress(_scanChannelList.Count, _scanChannelList.Count);
                    _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.OK;
                    _progressForm.CloseForm();
                }
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, null);

                // An unexpected failure discards all results and closes with Abort.
                this.ScannedChannelList.Clear();
                _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.Abort;
                _progressForm.CloseForm();
            }
        }
        /// <summary>
        /// Cancel DTM scan operation, close progress form
        /// </summary>        
        private void StopDtmScanEventHandler(object sender, EventArgs e)
        {
            // Clearing _scanning first means a later state change cannot start another scan. The
            // lock keeps a finished callback from storing results in the middle of the cancel.
            lock (_syncObject)
            {
                _scanning = false;

                try
                {
                    if (_progressForm == null)
                    {
                        return;
                    }

                    // A negative index means no channel was chosen yet, so there is no scan to
                    // cancel.
                    if (_scanChannelIndex >= 0)
                    {
                        _scanChannelList[_scanChannelIndex].CancelScan();
                    }
                }
                catch (Exception ex)
                {
                    UtilityManager.LogEntryPointError(ex, null);
                }
                finally
                {
                    if (_progressForm != null)
                    {
                        // Cancel clears the results even when CancelScan threw. It also makes
                        // later finished callbacks and state changes return early, because both
                        // check for Cancel.
                        this.ScannedChannelList.Clear();
                        _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.Cancel;
                        _progressForm.CloseForm();
                    }
                }
            }
        }

        #region Event handler for Dtm scan

        /// <summary>
        /// Event handler for dtm scanning progress
        /// </summary>
        /// <param name="sender"></param>        
        /// <param name="dtmid"></param>
        /// <param name="result"></param>
        private void DTMScanProgressEventHandler(object sender, string dtmid, ScanResult result)
        {
        }
        /// <summary>
        /// Event handler for dtm scan finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dtmId"></param>
        /// <param name="result"></param>        
        private void DTMScanFinishedEventHandler(object sender, string dtmId, ScanResult result)
        {
            // _scanning is cleared before any check, so a following state change can advance even
            // when the result is ignored.
            lock (_syncObject)
            {
                _scanning = false;

                try
                {
                    if (_progressForm == null)
                    {
                        return;
                    }
                    // A result that arrives after the user cancelled is dropped, so the cleared
                    // list stays empty.
                    if (DialogResult.Cancel == _progressForm.ScanExecuteResult)
                    {
                        return;
                    }

                    SaveScannedDevices(result);

                    // Progress counts channels, not protocols. With index 1 of 3 channels it shows
                    // 2 of 3, and every protocol of one channel reports the same step.
                    _progressForm.UpdateProgress(_scanChannelIndex + 1, _scanChannelList.Count);
                }
                catch (Exception ex)
                {
                    UtilityManager.LogEntryPointError(ex, null);

                    this.ScannedChannelList.Clear();
                    _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.Abort;
                    _progressForm.CloseForm();
                }
            }
        }

        /// <summary>
        /// Event handler for dtm state change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dtmID"></param>
        /// <param name="dtmState"></param>
        /// <param name="error"></param>
        public void DTMStateHasChanged(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error)
        {
            // A state change that arrives while a scan is running, after a cancel or once the
            // dialog is gone is ignored. Only a notification after a scan has finished moves on to
            // the next channel or protocol.
            if (_scanning || (_progressForm == null) || (DialogResult.Cancel == _progressForm.ScanExecuteResult))
            {
                return;
            }

            try
            {
                // Same advance-or-finish step as the start handler: scan the next protocol or
                // channel, or close with OK when none is left.
                if (UpdateIndex())
                {
                    StartScan();
                }
                else
                {
                    _progressForm.UpdateProgress(_scanChannelList.Count, _scanChannelList.Count);
                    _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.OK;
                    _progressForm.CloseForm();
                }
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, null);

                this.ScannedChannelList.Clear();
                _progressForm.ScanExecuteResult = System.Windows.Forms.DialogResult.Abort;
                _progressForm.CloseForm();
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Update member of channel and protocol index
        /// </summary>
        /// <returns>true:successfully updated index, false:end of scan</returns>
        private bool UpdateIndex()
        {
            // Worked example with protocol counts [2, 0, 1]. From (-1,-1) the call gives (0,0),
            // then (0,1), then (2,0), skipping channel 1 because it has no protocols. After that
            // it returns false with the channel index equal to the count, and later calls return
            // false at the check below.
            if (0 <= _scanChannelIndex)
            {
                if (_scanChannelList.Count <= _scanChannelIndex)
                {
                    return false;
                }
                //update _scanProtocolIndex
                _scanProtocolIndex++;

                // The next protocol of the current channel is used first; only when the channel's
                // protocols are used up does the channel index move on.
                if (_scanChannelList[_scanChannelIndex].SupportedProtocols.Length > _scanProtocolIndex)
                {
                    return true;
                }
            }

            //update _scanChannelIndex
            _scanChannelIndex++;
            // Channels without supported protocols are skipped. For an empty list the index goes
            // from -1 to 0 and the method returns false without scanning.
            while (_scanChannelIndex < _scanChannelList.Count)
            {
                if (_scanChannelList[_scanChannelIndex].SupportedProtocols.Length > 0)
                {
                    _scanProtocolIndex = 0;
                    return true;
                }

                _scanChannelIndex++;
            }

            // Reaching the end leaves _scanChannelIndex equal to the channel count, so every later
            // call returns false.
            return false;
        }

        #endregion

        #endregion
    }
}

/*
 * Event data for a device double-click that carries the catalogue entry of the target device;
 * handlers may replace that entry.
 */
using System;

namespace OEMFDTContainer.Controls
{
    using OEMFDTContainer.Runtime.DTMCatalogData;

    public class DeviceDoubleClickEventArgs : EventArgs
    {
        public DeviceDoubleClickEventArgs(DeviceTypeInfoEntry targetDevice)
        {
            TargetDevice = targetDevice;
        }

        public DeviceTypeInfoEntry TargetDevice { get; set; }
    }
}

/*
 * Holds descriptive data about a device and its DTM, such as names, vendors, versions, dates, icon
 * and available help, all set at once by the constructor and freely readable and writable
 * afterwards.
 */
using OEMFDTContainer.Runtime;
using System.Drawing;

namespace OEMFDTContainer.Controls
{
    public class DeviceProperties
    {
        /// <summary>
        /// The arguments are stored as given; the help array and the icon are kept by reference, so
        /// the caller's objects are shared.
        /// </summary>
        public DeviceProperties(string deviceDate, string deviceName, string deviceVendor, string deviceVersion, string deviceClassification, HelpInfo[] availableHelpInfos, Icon deviceIcon, string dtmDate, string dtmName, string dtmVendor, string dtmVersion, string fdtVersion, bool isBtm, string deviceInformation)
        {
            DeviceDate = deviceDate;
            DeviceName = deviceName;
            DeviceVendor = deviceVendor;
            DeviceVersion = deviceVersion;
            DeviceClassification = deviceClassification;
            DeviceInformation = deviceInformation;
            AvailableHelp = availableHelpInfos;
            DeviceIcon = deviceIcon;

            DtmDate = dtmDate;
            DtmName = dtmName;
            DtmVendor = dtmVendor;
            DtmVersion = dtmVersion;
            FdtVersion = fdtVersion;
            IsBtm = isBtm;
        }
        public string DeviceDate { get; set; }
        public string DeviceName { get; set; }
        public string DeviceVendor { get; set; }
        public string DeviceVersion { get; set; }
        public string DeviceClassification { get; set; }
        public string DeviceInformation { get; set; }
        public string DtmDate { get; set; }
        public string DtmName { get; set; }
        public string DtmVendor { get; set; }
        public string DtmVersion { get; set; }
        public string FdtVersion { get; set; }
        public Icon DeviceIcon { get; set; }
        /// <summary>
        /// May hold whatever array the caller passed in, including null.
        /// </summary>
        public HelpInfo[] AvailableHelp { get; set; }
        public bool IsBtm { get; set; } 
    }
}

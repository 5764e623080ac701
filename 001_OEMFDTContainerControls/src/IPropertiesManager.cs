/*
 * Contract for showing or reading device and project properties. Display methods take a read-only
 * flag and an owner window, while Get methods return the properties object instead. A device can
 * be given either as a catalogue entry or as a DTM list item.
 */
using System.Windows.Forms;

namespace OEMFDTContainer.Controls
{
    using OEMFDTContainer.Runtime;
    using OEMFDTContainer.Runtime.DTMCatalogData;

    public interface IPropertiesManager
    {
        void DisplayDeviceProperties(bool readOnly, DeviceTypeInfoEntry deviceTypeInfo, IWin32Window owner);

        void DisplayDeviceProperties(bool readOnly, IDTMListItem dtmItem, IWin32Window owner);

        void DisplayProjectProperties(bool readOnly, IFrameProject frameProject, IWin32Window owner);

        DeviceProperties GetDeviceProperties(DeviceTypeInfoEntry deviceTypeInfo);

        DeviceProperties GetDeviceProperties(IDTMListItem dtmItem);

        ProjectProperties GetProjectProperties(IFrameProject frameProject);
    }
}

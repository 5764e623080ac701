/*
 * Contract for a DTM catalogue control. It is given a catalogue and, optionally, resources and a
 * culture for initialisation, can be reinitialised and refreshed, takes context menus for its
 * query views, and exposes the selected device and its events.
 */
using System.Windows.Forms;

namespace OEMFDTContainer.Controls
{
    using OEMFDTContainer.Runtime;
    using OEMFDTContainer.Runtime.DTMCatalogData;

    public interface IDTMCatalogueControl
    {
        DTMCatalogueControlEvents Events { get; }

        DeviceTypeInfoEntry GetCurrentlySelectedDevice();

        void Initialise();

        void Initialise(System.Resources.ResourceManager resourceManager, System.Globalization.CultureInfo cultureInfo);

        void ReInitialize();

        void SetDtmCatalogue(IDTMCatalog dtmCatalogue);

        void SetQueryTreeContextMenu(ContextMenu contextMenu);

        void SetQueryResultsListContextMenu(ContextMenu contextMenu);

        void UpdateCatalogueContents();
    }
}

/*
 * Holds the two events a DTM catalogue control raises: a device selection change and a device
 * double-click. Outside code can only attach or detach handlers through the explicit add and
 * remove accessors, which work on private delegate fields. The internal On methods let code in
 * this assembly raise them, passing the sender and event data straight through to every attached
 * handler.
 */
using System;

namespace OEMFDTContainer.Controls
{
    public class DTMCatalogueControlEvents
    {
        #region Constant and Field definitions

        public delegate void DeviceDoubleClickEventHandler(object sender, DeviceDoubleClickEventArgs eventArgs);

        public delegate void SelectionChangeEventHandler(object sender, EventArgs eventArgs);

        event SelectionChangeEventHandler deviceSelectionChangeEvent;

        event DeviceDoubleClickEventHandler deviceDoubleClickEvent;

        #endregion

        #region Public Events
        
        public event SelectionChangeEventHandler DeviceSelectionChange
        {
            add { deviceSelectionChangeEvent += value; }
            remove { deviceSelectionChangeEvent -= value; }
        }

        public event DeviceDoubleClickEventHandler DeviceDoubleClick
        {
            add { deviceDoubleClickEvent += value; }
            remove { deviceDoubleClickEvent -= value; }
        }
        #endregion

        #region Internal Methods
        
        /// <summary>
        /// Invokes handlers only when at least one is attached; invoking the unassigned delegate
        /// field would throw NullReferenceException.
        /// </summary>
        internal void OnDeviceSelectionChange(object sender, EventArgs eventArgs)
        {
            if (deviceSelectionChangeEvent != null)
            {
                deviceSelectionChangeEvent(sender, eventArgs);
            }
        }

        /// <summary>
        /// Same guard as the selection event, so raising a double-click with no subscribers does
        /// nothing.
        /// </summary>
        internal void OnDeviceDoubleClick(object sender, DeviceDoubleClickEventArgs eventArgs)
        {
            if (deviceDoubleClickEvent != null)
            {
                deviceDoubleClickEvent(sender, eventArgs);
            }
        }
        #endregion
    }
}

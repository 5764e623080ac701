using System;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Holds the network view's events and raises them for the control through the internal On
    /// methods. The control replaces this object when a project is opened, so handlers attached
    /// before OpenProject have to be attached again.
    /// </summary>
    public class NetworkViewControlEvents
    {
        #region Constant and Field definitions

        /// <summary>
        /// Handler for a changed selection in the network view.
        /// </summary>
        /// <param name="sender">The tree view whose selection changed.</param>
        /// <param name="fullPath">
        /// TreeNode.FullPath of the newly selected node: the node texts from the root down, joined
        /// by the view's PathSeparator.
        /// </param>
        public delegate void SelectionChangeEventHandler(object sender, string fullPath);

        /// <summary>
        /// Private backing delegate behind the public add/remove accessors, so only this assembly
        /// can raise the event.
        /// </summary>
        event SelectionChangeEventHandler selectionChangeEvent;

        #endregion

        #region Public Events

        public event SelectionChangeEventHandler SelectionChange
        {
            add { selectionChangeEvent += value; }
            remove { selectionChangeEvent -= value; }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Raises SelectionChange; does nothing when no handler is attached.
        /// </summary>
        internal void OnSelectionChange(object sender, string fullPath)
        {
            if (selectionChangeEvent != null)
            {
                selectionChangeEvent(sender, fullPath);
            }
        }
        #endregion
    }
}

using System;
using System.Windows.Forms;
using OEMFDTContainer.Runtime.Callbacks;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Window (or, with isDialog, dialog) the frame opens for the user interface of a DTM that is
    /// hosted as an ActiveX control (FDT 1.2), see ProjectViewDialog.OpenWindow/OpenDialog. The DTM
    /// puts its user interface into the client area with SetUserInterface.
    /// </summary>
    public class ActiveXHostWindow : UserControlHostWindow, IEnvironmentDialog
    {
        #region Fields

        private readonly bool m_isDialog;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dtmId">Id of the DTM whose user interface is hosted.</param>
        /// <param name="caption">Window caption.</param>
        /// <param name="sizable">Whether the user may resize the window.</param>
        /// <param name="callback">The DTM's callback for events of the window.</param>
        /// <param name="isDialog">True for a modal dialog (OpenDialog), false for a window (OpenWindow).</param>
        public ActiveXHostWindow(string dtmId, string caption, bool sizable, IEnvironmentWindowCallback callback, bool isDialog)
            : base(dtmId, caption, sizable, callback)
        {
            m_isDialog = isDialog;

            this.Name = "ActiveXHostWindow";
            if (!sizable && isDialog)
            {
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
            }
            this.MaximizeBox = sizable && !isDialog;
            this.MinimizeBox = !isDialog;
            this.ShowInTaskbar = !isDialog;
            this.StartPosition = isDialog ? FormStartPosition.CenterParent : FormStartPosition.WindowsDefaultLocation;
        }
        #endregion

        #region Properties

        /// <summary>
        /// True when opened as a dialog (OpenDialog), false as a window (OpenWindow).
        /// </summary>
        public bool IsDialog
        {
            get { return m_isDialog; }
        }
        #endregion
    }
}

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
    public class ActiveXHostWindow : Form, IEnvironmentWindow, IEnvironmentDialog
    {
        #region Fields

        private readonly string m_dtmId;
        private readonly bool m_sizable;
        private readonly bool m_isDialog;
        private readonly IEnvironmentWindowCallback m_callback;
        private Control m_userInterface;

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
        {
            m_dtmId = dtmId;
            m_sizable = sizable;
            m_callback = callback;
            m_isDialog = isDialog;

            InitializeComponent();

            this.Text = caption ?? string.Empty;
            if (sizable)
            {
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.MaximizeBox = !isDialog;
            }
            else
            {
                this.FormBorderStyle = isDialog ? FormBorderStyle.FixedDialog : FormBorderStyle.FixedSingle;
                this.MaximizeBox = false;
            }
            this.MinimizeBox = !isDialog;
            this.ShowInTaskbar = !isDialog;
            this.StartPosition = isDialog ? FormStartPosition.CenterParent : FormStartPosition.WindowsDefaultLocation;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Id of the DTM whose user interface is hosted.
        /// </summary>
        public string DtmId
        {
            get { return m_dtmId; }
        }

        public bool Sizable
        {
            get { return m_sizable; }
        }

        /// <summary>
        /// True when opened as a dialog (OpenDialog), false as a window (OpenWindow).
        /// </summary>
        public bool IsDialog
        {
            get { return m_isDialog; }
        }

        /// <summary>
        /// The DTM's callback given to the constructor (may be null).
        /// </summary>
        public IEnvironmentWindowCallback Callback
        {
            get { return m_callback; }
        }

        /// <summary>
        /// The hosted user interface; null until SetUserInterface.
        /// </summary>
        public Control UserInterface
        {
            get { return m_userInterface; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Puts the DTM's user interface into the client area, filling it. The window takes the
        /// control's size as its client size; a previous user interface is removed (not disposed).
        /// Callable from any thread.
        /// </summary>
        /// <param name="ui">The user interface; null only removes the current one.</param>
        public void SetUserInterface(Control ui)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<Control>(SetUserInterface), ui);
                return;
            }

            SuspendLayout();
            try
            {
                if (m_userInterface != null)
                {
                    Controls.Remove(m_userInterface);
                    m_userInterface = null;
                }

                if (ui != null)
                {
                    if (ui.Width > 0 && ui.Height > 0)
                    {
                        ClientSize = ui.Size;
                    }
                    ui.Dock = DockStyle.Fill;
                    Controls.Add(ui);
                    m_userInterface = ui;
                }
            }
            finally
            {
                ResumeLayout(true);
            }
        }
        #endregion

        #region Layout

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ActiveXHostWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Name = "ActiveXHostWindow";
            this.ShowIcon = false;
            this.ResumeLayout(false);
        }
        #endregion
    }
}

using System;
using System.Windows.Forms;

namespace OEMFDTContainer.Controls.Project_View
{
    /// <summary>
    /// Modeless progress display the frame opens for a DTM (ProjectViewDialog.ShowProgress). The
    /// DTM reports through IProgressUi.UpdateProgress and closes it with Dispose, both from any
    /// thread. Cancel is offered only when a cancel callback was given.
    /// </summary>
    public class ProgressDialog : Form, Fdt.Frame.Ui.IProgressUi
    {
        #region Fields

        private string m_dtmId;
        private Fdt.Frame.Ui.CancelEventHandler m_cancel;
        private Fdt.ProgressInfo m_lastProgress;

        /// <summary>
        /// Set when the DTM closes the dialog, so its own Close is not taken for the user's.
        /// </summary>
        private bool m_closing;

        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor; Initialize has to be called before the dialog is shown.
        /// </summary>
        public ProgressDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Id of the DTM the progress belongs to.
        /// </summary>
        public string DtmId
        {
            get { return m_dtmId; }
        }

        /// <summary>
        /// The last progress the DTM reported; null before the first report.
        /// </summary>
        public Fdt.ProgressInfo LastProgress
        {
            get { return m_lastProgress; }
        }

        /// <summary>
        /// True once the user has pressed Cancel.
        /// </summary>
        public bool CancelRequested { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets up the dialog for one DTM operation.
        /// </summary>
        /// <param name="dtmId">Id of the DTM reporting the progress.</param>
        /// <param name="caption">Caption, shown as title and as text above the bar.</param>
        /// <param name="cancel">Called when the user cancels; null hides the Cancel button.</param>
        public void Initialize(string dtmId, string caption, Fdt.Frame.Ui.CancelEventHandler cancel)
        {
            m_dtmId = dtmId;
            m_cancel = cancel;
            CancelRequested = false;

            this.Text = caption ?? string.Empty;
            lblCaption.Text = caption ?? string.Empty;
            btnCancel.Visible = cancel != null;
            btnCancel.Enabled = cancel != null;
        }

        /// <summary>
        /// Takes a progress report of the DTM; callable from any thread (posted to the UI thread).
        /// ProgressInfo carries no value to show, so the bar keeps running as a marquee and the
        /// report is kept in LastProgress.
        /// </summary>
        public void UpdateProgress(Fdt.ProgressInfo progressInfo)
        {
            if (InvokeRequired)
            {
                UtilityManager.PostToUiThread(this, new Action<Fdt.ProgressInfo>(UpdateProgress), progressInfo);
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            m_lastProgress = progressInfo;
            progressBar.Refresh();
        }

        /// <summary>
        /// Closes the dialog when the DTM is done; callable from any thread (posted to the UI thread
        /// when called from another one).
        /// </summary>
        void IDisposable.Dispose()
        {
            if (InvokeRequired)
            {
                UtilityManager.PostToUiThread(this, new Action(CloseAndDispose));
                return;
            }

            CloseAndDispose();
        }
        #endregion

        #region Private Methods

        private void CloseAndDispose()
        {
            if (IsDisposed)
            {
                return;
            }

            m_closing = true;
            Close();
            Dispose();
        }


        /// <summary>
        /// Cancel pressed: the button is disabled, so the DTM is asked only once; the dialog stays
        /// open until the DTM disposes it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (m_cancel == null || CancelRequested)
            {
                return;
            }

            CancelRequested = true;
            btnCancel.Enabled = false;
            try
            {
                m_cancel(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, this);
            }
        }

        /// <summary>
        /// The close box acts as Cancel while the DTM is still working; without a cancel callback
        /// the dialog cannot be closed by the user.
        /// </summary>
        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_closing || e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            e.Cancel = true;
            btnCancel_Click(btnCancel, EventArgs.Empty);
        }
        #endregion

        #region Layout

        private void InitializeComponent()
        {
            this.lblCaption = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoEllipsis = true;
            this.lblCaption.Location = new System.Drawing.Point(12, 12);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(376, 34);
            this.lblCaption.TabIndex = 2;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 50);
            this.progressBar.MarqueeAnimationSpeed = 50;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(376, 20);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.Location = new System.Drawing.Point(303, 80);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(85, 25);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ProgressDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 115);
            this.Controls.Add(this.lblCaption);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressDialog_FormClosing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

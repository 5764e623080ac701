using System;
using System.Globalization;
using System.Windows.Forms;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Progress dialog of a topology scan (see DTMScanExecute). Once shown it raises
    /// ExecuteProcessingEvent, the Cancel button raises StopProcess, and the scan closes it through
    /// CloseForm after setting ScanExecuteResult. UpdateProgress, CloseForm and ScanExecuteResult
    /// may be used from any thread.
    /// </summary>
    public partial class DTMScanProgressForm : Form
    {
        public delegate void ExecuteProcessing();

        /// <summary>
        /// Text of the status label; {0} is the number of channels done, {1} the total.
        /// </summary>
        private const string ValueFormat = "Scanning channels... ({0}/{1})";

        /// <summary>
        /// Written by the scan's callbacks, which may run on other threads.
        /// </summary>
        private volatile DialogResult scanExecuteResult;

        /// <summary>
        /// Set by CloseForm, so a close it did not ask for is turned into a cancel request.
        /// </summary>
        private bool closeRequested;

        /// <summary>
        /// Constructor
        /// </summary>
        public DTMScanProgressForm()
        {
            InitializeComponent();

            scanExecuteResult = DialogResult.None;

            // Mono adds the caption bar to a form without control box only once it has a text,
            // and keeps the outer size; the designed client size is restored afterwards.
            var designedClientSize = ClientSize;
            Text = Resources.VisualControls.NetworkViewControl_ScanMessageTitle;
            ClientSize = designedClientSize;
            statusMessageLabel.Text = string.Empty;
            progressBar.Value = progressBar.Minimum;
        }

        #region Events

        /// <summary>
        /// Raised once, on the UI thread, as soon as the form has been shown. The handler starts the
        /// scan; it must not block, because the dialog's message loop waits for it.
        /// </summary>
        public event ExecuteProcessing ExecuteProcessingEvent;

        /// <summary>
        /// Raised on the UI thread when the user presses Cancel (or tries to close the dialog). The
        /// handler stops the scan and closes the dialog; without a handler the dialog closes itself
        /// with Cancel.
        /// </summary>
        public event EventHandler StopProcess;
        #endregion

        #region Properties

        /// <summary>
        /// Outcome of the scan: None while it runs, then OK, Cancel or Abort as set by the scan.
        /// </summary>
        public DialogResult ScanExecuteResult
        {
            get { return scanExecuteResult; }
            set { scanExecuteResult = value; }
        }

        /// <summary>
        /// True once the user has pressed Cancel.
        /// </summary>
        public bool CancelStatus
        {
            get { return !cancelButton.Enabled; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Shows how many channels are done. Callable from any thread: the update is posted to the
        /// UI thread without waiting, so a caller holding a lock cannot deadlock with the UI. A
        /// zero or negative total is ignored and done is kept within 0..total.
        /// </summary>
        /// <param name="done">Number of channels scanned so far.</param>
        /// <param name="total">Number of channels to scan.</param>
        public void UpdateProgress(int done, int total)
        {
            if (0 >= total)
            {
                return;
            }

            if (InvokeRequired)
            {
                UtilityManager.PostToUiThread(this, new Action<int, int>(UpdateProgress), done, total);
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            done = Math.Max(0, Math.Min(done, total));

            progressBar.Maximum = total;
            progressBar.Value = done;
            statusMessageLabel.Text = string.Format(CultureInfo.CurrentCulture, ValueFormat, done, total);
        }

        /// <summary>
        /// Closes the dialog; callable from any thread (posted to the UI thread without waiting).
        /// A modal dialog ends with ScanExecuteResult as its DialogResult (Cancel while it is
        /// still None).
        /// </summary>
        public void CloseForm()
        {
            if (InvokeRequired)
            {
                UtilityManager.PostToUiThread(this, new Action(CloseForm));
                return;
            }

            if (IsDisposed || closeRequested)
            {
                return;
            }

            closeRequested = true;
            if (Modal)
            {
                var result = ScanExecuteResult;
                DialogResult = (DialogResult.None == result) ? DialogResult.Cancel : result;
            }
            else
            {
                Close();
            }
        }
        #endregion

        #region Private Methods


        private void OnStopProcess()
        {
            if (StopProcess != null)
            {
                StopProcess(this, EventArgs.Empty);
            }
            else
            {
                ScanExecuteResult = DialogResult.Cancel;
                CloseForm();
            }
        }

        private void OnExecuteProcessingEvent()
        {
            if (ExecuteProcessingEvent != null)
            {
                ExecuteProcessingEvent();
            }
        }

        /// <summary>
        /// Cancel pressed: the button is disabled first, so a second click cannot stop twice.
        /// </summary>
        private void cancelButton_ClickEventHandler(object sender, EventArgs e)
        {
            if (!cancelButton.Enabled)
            {
                return;
            }

            cancelButton.Enabled = false;
            OnStopProcess();
        }

        /// <summary>
        /// Starts the processing after the first paint: the call is posted, so the dialog is
        /// visible before the handler runs.
        /// </summary>
        private void ScanProgressForm_ShownEventHandler(object sender, EventArgs e)
        {
            BeginInvoke(new Action(OnExecuteProcessingEvent));
        }

        /// <summary>
        /// A close the scan did not ask for (Alt+F4, the title bar's close box) becomes a cancel
        /// request; the StopProcess handler then closes the dialog through CloseForm. The request
        /// is posted, as under Mono a DialogResult set while this close is being cancelled does
        /// not end the modal loop.
        /// </summary>
        private void ScanProgressForm_FormClosingEventHandler(object sender, FormClosingEventArgs e)
        {
            if (closeRequested || e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            e.Cancel = true;
            BeginInvoke(new EventHandler(cancelButton_ClickEventHandler), cancelButton, EventArgs.Empty);
        }
        #endregion
    }
}

using OEMFDTContainer.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace MELVIRIX.FDConfigurator.Forms
{
    /// <summary>
    /// 処理中画面
    /// </summary>
    /// <remarks>
    /// A modal progress dialog whose work is done by its ExecuteProcessingEvent handler, on the UI
    /// thread, while ShowDialog runs.
    /// </remarks>
    public partial class ProgressForm : Form
    {
        /// <summary>
        /// 処理実行イベントデリゲート
        /// </summary>
        public delegate void ExecuteProcessing();

        /// <summary>
        /// 処理実行イベント
        /// </summary>
        /// <remarks>
        /// Raised once, on the UI thread, after the form has been shown and painted, from inside the
        /// message loop of ShowDialog. ShowDialog returns when the handler (or a timer it starts)
        /// closes the form with Close().
        /// </remarks>
        public event ExecuteProcessing ExecuteProcessingEvent;

        /// <summary>
        /// 機器選択システムに接続されたコントロールに与えられたローカルのカルチャー情報
        /// </summary>
        private CultureInfo cultureInfo;

        /// <summary>
        /// 処理中に発生した例外
        /// </summary>
        private ExceptionDispatchInfo processingException;

        /// <summary>
        /// リクエスト結果
        /// </summary>
        /// <remarks>
        /// None until the handler sets it.
        /// </remarks>
        public ImportExportRequestResult RequestResult { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="marquee">true→進捗率のない連続表示, false→進捗率(0～100)の表示</param>
        /// <param name="title">画面タイトル</param>
        /// <param name="cultureInfo">進捗率の表示に使うカルチャー情報</param>
        public ProgressForm(bool marquee, string title, CultureInfo cultureInfo)
        {
            InitializeComponent();

            this.cultureInfo = cultureInfo;
            this.Text = title;
            // Mono sized the window while the designer's Text was still to come and, without a
            // control box, took it for a window without a caption; sizing it again now keeps the
            // client area whole (no change on .NET).
            this.ClientSize = this.ClientSize;
            this.RequestResult = ImportExportRequestResult.None;

            if (marquee)
            {
                this.progressBar.Style = ProgressBarStyle.Marquee;
                this.percentLabel.Visible = false;
            }
        }

        /// <summary>
        /// 進捗の更新
        /// </summary>
        /// <param name="percent">進捗率(0～100, 範囲外は切り詰める)</param>
        /// <param name="message">表示するメッセージ</param>
        public void UpdateProgress(int percent, string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<int, string>(UpdateProgress), percent, message);
                return;
            }

            percent = Math.Max(this.progressBar.Minimum, Math.Min(this.progressBar.Maximum, percent));
            this.progressBar.Value = percent;
            this.percentLabel.Text = (percent / 100.0).ToString("P0", this.cultureInfo);
            this.messageLabel.Text = message ?? string.Empty;

            // The work runs on the UI thread and holds up the message loop, so the form and its
            // labels are invalidated and repainted here rather than when the loop next runs (an
            // Update alone paints only what is already invalid, which under Mono may not yet be the
            // form, and Mono's Refresh of the form paints the form alone, not its labels), and the
            // drawing is sent to the screen at once.
            if (this.Visible)
            {
                this.Refresh();
                this.messageLabel.Refresh();
                this.percentLabel.Refresh();
                using (Graphics graphics = this.CreateGraphics())
                {
                    graphics.Flush(FlushIntention.Sync);
                }
            }
        }

        /// <summary>
        /// モーダル表示
        /// </summary>
        /// <param name="owner">オーナーウィンドウ</param>
        /// <returns>ダイアログ結果</returns>
        /// <remarks>
        /// An exception thrown by the ExecuteProcessingEvent handler closes the form and is
        /// rethrown from here (only through a ProgressForm reference; Form.ShowDialog does not).
        /// </remarks>
        public new DialogResult ShowDialog(IWin32Window owner)
        {
            this.processingException = null;

            DialogResult result = base.ShowDialog(owner);

            if (this.processingException != null)
            {
                this.processingException.Throw();
            }

            return result;
        }

        /// <summary>
        /// 画面表示時の処理
        /// </summary>
        /// <param name="e">イベント通知内容</param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Posted, so the handler runs in the dialog's message loop once the form is on screen.
            this.BeginInvoke(new Action(OnExecuteProcessing));
        }

        /// <summary>
        /// 処理実行イベントの実行
        /// </summary>
        private void OnExecuteProcessing()
        {
            this.Update();

            try
            {
                if (ExecuteProcessingEvent != null)
                {
                    ExecuteProcessingEvent();
                }
            }
            catch (Exception ex)
            {
                this.processingException = ExceptionDispatchInfo.Capture(ex);
                this.Close();
            }
        }
    }
}

/*
 * Shows a progress window that runs a caller-supplied job on a background task once the form
 * loads, and reports that job's progress, result and end. Callers subscribe to
 * ExecuteProcessingEvent, StopProcess and EndProcess. Each handler receives a list whose first
 * item is this form, followed by the items set through DelegateParameter. The job drives the
 * window through UpdateProgress, ShowMessage and CloseForm. The cancel button disables itself,
 * sets requestResult to Cancel and raises StopProcess, and the job can poll CancelStatus to
 * notice. DelegateParameter must be set before Show, because every raise copies it into the
 * argument list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OEMFDTContainer.Controls
{
    public partial class ImportExportProgressForm : Form
    {
        /// <summary>
        /// Shared signature of all three events; obj[0] is always the raising form, and the
        /// remaining items come from delegateParameter in order.
        /// </summary>
        public delegate void ExecuteProcessing(List<object> obj);

        /// <summary>
        /// Starts as None in the constructor; it becomes Cancel on a cancel click, or Exception
        /// when the job throws out of its handler.
        /// </summary>
        public ImportExportRequestResult requestResult;
        private CultureInfo cultureInfo;

        //Messageの表示パターン
        public enum MessageCode
        {
            Complete = 1, 
            NothingDTM = 2,
            Exception = 3,
            ExceedMax = 4,
        }


        //キャンセル判定
        public Boolean CancelStatus
        { 
            get
            {
                // True once the cancel button is disabled, which in this class happens only in its
                // click handler.
                return false == cancelButton.Enabled ? true : false;
            }
        }

        //デリゲートを拡張する
        public List<object> DelegateParameter { set { delegateParameter = value; } }
        /// <summary>
        /// Null until DelegateParameter is set; List.AddRange throws ArgumentNullException on null,
        /// so any event raised before it is set fails.
        /// </summary>
        private List<object> delegateParameter;
        
        //要求原因
        private string strFuncName = "Default";

        //表示内容
        private string strValueFormat = "Running. ({0}/{1})";
        /// <summary>
        /// Caption of every message box shown by ShowMessage; SettingMessage replaces it.
        /// </summary>
        public string strMessageTitle = "ELVIVIA FieldDeviceConfigurator";

        //表示用メッセージ一覧
        private Dictionary<MessageCode, string> MessageFormatList = new Dictionary<MessageCode, string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FuncName">要求原因</param>
        /// <param name="TitleFormat">プログレスタイトル</param>
        /// <param name="ValueFormat">プログレス値フォーマット</param>
        /// <param name="CancelButton">中止ボタン名</param>
        public ImportExportProgressForm(string FuncName, string TitleFormat, string ValueFormat, string CancelButton, CultureInfo cultureInfo)
        {
            InitializeComponent();
            this.strFuncName = FuncName;
            this.strValueFormat = ValueFormat;
            this.cultureInfo = cultureInfo;

            //messageFormatの初期化(言語環境へ対応する必要がある)
            MessageFormatList[MessageCode.Complete] = "Completed.";
            // NothingDTM and ExceedMax start with empty text, so they show a blank box unless
            // SettingMessage supplies wording.
            MessageFormatList[MessageCode.NothingDTM] = "";
            // {0} receives strFuncName and {1} the exception text, e.g. FuncName "Import" with
            // message "Access denied" gives "Import Error:Access denied".
            MessageFormatList[MessageCode.Exception] = "{0} Error:{1}";
            MessageFormatList[MessageCode.ExceedMax] = "";
            requestResult = ImportExportRequestResult.None;

            // TitleFormat's {0} receives FuncName, e.g. "{0} progress" with "Export" titles the
            // window "Export progress".
            InitializeDisplay(string.Format(TitleFormat, this.strFuncName), CancelButton);
        }

        /// <summary>
        /// 処理を実行してる際に外部から呼ばれるプログレスバーを更新する
        /// </summary>
        /// <param name="ProcessCount">処理した回数</param>
        /// <param name="TotalTargets">処理する総回数</param>
        /// <param name="Progress">Progressバーの値</param>
        public void UpdateProgress(int ProcessCount, int TotalTargets, int Progress)
        {
            // A total of zero or less leaves the label and bar untouched. Otherwise ProcessCount
            // is capped at the total, e.g. 12 of 10 shows "Running. (10/10)" with the default
            // format. Progress is capped only at Maximum, so values below Minimum reach the bar as
            // given.
            if (0 >= TotalTargets)
            {
                return;
            }

            // Delegateに変更
            if ( this.InvokeRequired )
            {
                // Invoke is synchronous, so the worker waits until the label and bar are updated
                // on the UI thread by this same method.
                this.Invoke(new Action<int, int, int>( UpdateProgress ), new object[] { ProcessCount, TotalTargets, Progress } );
                return;
            }

            //総処理数量以上なら制限
            ProcessCount = (ProcessCount > TotalTargets) ? TotalTargets : ProcessCount;

            //ラベルの更新
            statusMessageLabel.Text = string.Format(strValueFormat, ProcessCount, TotalTargets);

            //プログレスの更新
            progressBar.Value = (progressBar.Maximum <= Progress) ? progressBar.Maximum : Progress;
        }

        /// <summary>
        /// スレッド以外からフォームを閉じる必要があるとき
        /// </summary>
        public void CloseForm()
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the close without waiting, so a worker calling CloseForm
                // continues immediately.
                this.BeginInvoke(new Action(CloseForm));
                return;
            }
            // EndProcess is raised only after Close, on the UI thread, so subscribers see a closed
            // form.
            Close();

            OnEndProcess();
        }

        /// <summary>
        /// メッセージを変更
        /// </summary>
        /// <param name="Title">メッセージボックスタイトル</param>
        /// <param name="MessageformatList">変更する場合は表示内容を入力</param>
        public void SettingMessage(string Title, Dictionary<MessageCode, string> MessageformatList)
        {
            //メッセージタイトルを変更する場合に選択
            this.strMessageTitle = Title;

            // Only keys present in the argument overwrite entries; the other codes keep their
            // current text. The title is always replaced, even when the dictionary is empty.
            foreach (KeyValuePair<MessageCode, string> mess in MessageformatList)
            {
                MessageFormatList[mess.Key] = mess.Value;
            }
        }

        /// <summary>
        /// 表示できるメッセージ
        /// </summary>
        /// <param name="MessageCode"></param>
        /// <param name="message">例外時のメッセージ</param>
        public void ShowMessage(MessageCode MessageCode, string message = "")
        {
            // Delegateに変更
            if (this.InvokeRequired)
            {
                // Invoke blocks the caller until the modal message box is dismissed, so a worker
                // reporting an error pauses there.
                this.Invoke(new Action<MessageCode, string>(ShowMessage), new object[] { MessageCode, message });
                return;
            }

            // Only Exception formats its text; the other codes show the stored string as is, and
            // all use the Information icon.
            switch (MessageCode)
            {
                case MessageCode.Complete:
                    MessageBox.Show(MessageFormatList[MessageCode.Complete], strMessageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    break;
                case MessageCode.NothingDTM:
                    MessageBox.Show(MessageFormatList[MessageCode.NothingDTM], strMessageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    break;
                case MessageCode.Exception:
                    MessageBox.Show(string.Format(MessageFormatList[MessageCode.Exception], strFuncName, message), strMessageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    break;
                case MessageCode.ExceedMax:
                    MessageBox.Show(MessageFormatList[MessageCode.ExceedMax], strMessageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    break;

                // A value outside the four codes shows nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// プログレスフォームの初期化
        /// </summary>
        private void InitializeDisplay(string formTitle, string CancelButton)
        {
            // ポップアップメッセージを日本語に対応させるため
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            // Both cultures are set on the thread running the constructor, which affects text
            // formatting done on that thread afterwards.
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;

            //タイトル
            Text = formTitle;

            //プログレスバーの初期値
            progressBar.Value = progressBar.Minimum;

            //メッセージの初期値
            statusMessageLabel.Text = "";

            //中止ボタン
            cancelButton.Text = CancelButton;
            
        }

        /// <summary>
        /// 処理判定を納める
        /// デフォルトでの動作を記載
        /// 外部からStopProcessを登録
        /// </summary>
        public event ExecuteProcessing StopProcess;
        /// <summary>
        /// OEMContainer側でStopProcessから制御させる判定
        /// </summary>
        private void OnStopProcess()
        {
            // With no subscriber, nothing is raised and delegateParameter is not read.
            if (StopProcess != null)
            {

                // A fresh list is built on each raise, so handlers may change it without affecting
                // later events.
                List<object> buf = new List<object>();
                buf.Add(this);
                buf.AddRange(delegateParameter);
                StopProcess(buf);
            }
        }

        /// <summary>
        /// FromShown時に設定したい処理を実行させる
        /// デフォルトでの動作を記載
        /// 外部からExecuteProcessingEventを登録
        /// </summary>
        public event ExecuteProcessing ExecuteProcessingEvent;

        /// <summary>
        /// フォームロード時の処理
        /// </summary>
        private void OnExecuteProcessingEvent()
        {
            // Runs on the task thread started in Load, so subscribers run the whole job
            // synchronously inside that task.
            if (ExecuteProcessingEvent != null)
            {
                List<object> buf = new List<object>();
                buf.Add(this);
                buf.AddRange(delegateParameter);
                ExecuteProcessingEvent(buf);
            }
        }
        

        /// <summary>
        /// 処理の終了時に呼ばれるEventHandler
        /// OEMContainer側に登録しておく
        /// </summary>
        public event ExecuteProcessing EndProcess;
        /// <summary>
        /// 処理が終了したことをOEMContainerへ伝える
        /// </summary>
        private void OnEndProcess()
        {
            // Reached only through CloseForm, so it fires once per CloseForm call.
            if (EndProcess != null)
            {
                List<object> buf = new List<object>();
                buf.Add(this);
                buf.AddRange(delegateParameter);
                EndProcess(buf);
            }
        }

        /// <summary>
        /// 中止ボタンが押された時
        /// </summary>
        private void cancelButton_ClickEventHandler(object sender, EventArgs e)
        {
            // Disabling the button blocks repeated clicks and is the state CancelStatus reports.
            // StopProcess runs on the UI thread, so its handlers must not block on the job.
            cancelButton.Enabled = false;
            requestResult = ImportExportRequestResult.Cancel;
            OnStopProcess();
        }
        
        /// <summary>
        /// フォームロード時
        /// </summary>
        private void ProgressForm_LoadEventHandler(object sender, EventArgs e)
        {
            //受信する処理を作成
            Task task = new Task(new Action(() =>
            {
                // This runs on a thread-pool thread, not the UI thread, so handlers must reach the
                // form only through UpdateProgress, ShowMessage and CloseForm, which marshal to
                // the UI thread. The job starts on Load, before the form is first painted. A
                // failure the handler lets escape is shown and closes the form.
                try
                {
                    // When the handler returns normally, nothing here closes the form; the job
                    // itself must call CloseForm.
                    OnExecuteProcessingEvent();
                }
                catch (Exception exc)
                {
                    // The result is recorded before the blocking message box; after the user
                    // dismisses it, CloseForm closes the form and raises EndProcess.
                    requestResult = ImportExportRequestResult.Exception;
                    ShowMessage(MessageCode.Exception, exc.Message);
                    CloseForm();
                }
            }));
            //処理を実行
            task.Start();
        }

    }
}

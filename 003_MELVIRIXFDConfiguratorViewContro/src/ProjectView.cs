/*
 * Hosts a network view control that shows an open device project and answers the DTM environment
 * callbacks for it. Initialize must run once before any project call: it stores the environment
 * and culture, builds the network view, loads the menu template and hooks the view's events.
 * OpenProject and SaveProject each show a modal ProgressForm whose processing event does the real
 * work and sets its RequestResult; while that dialog is up, the shared progressForm field also
 * receives the project's progress events. CloseProject asks whether to save unless a DTM forced
 * termination, then tears the project down. The callback members forward window and dialog
 * requests from DTMs to subscribers or to MessageBox.
 */
using MELVIRIX.FDConfigurator.Forms;
using MELVIRIX.FDConfigurator.Properties;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using DTMDialog = OEMFDTContainer.Runtime.Callbacks.DTMDialog;
using RequestResult = OEMFDTContainer.Controls.ImportExportRequestResult;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MELVIRIX.FDConfigurator.ViewControls
{
    /// <summary>
    /// プロジェクト表示画面
    /// </summary>
#pragma warning disable 1591
    public partial class ProjectView : System.Windows.Forms.UserControl, OEMFDTContainer.Runtime.Callbacks.IEnvironment, OEMFDTContainer.Runtime.Callbacks.IEnvironmentGui, OEMFDTContainer.Runtime.Callbacks.IMultiUserEnvironment
    {
        /// <summary>
        /// Interval in milliseconds for the WinForms timer that closes the save progress dialog, so
        /// the dialog stays up about half a second after the save handler finishes.
        /// </summary>
        private const int INTERVAL = 500;

        #region プロジェクト保存完了イベントハンドラ

        /// <summary>
        /// プロジェクト保存完了イベントデリゲート
        /// </summary>
        /// <param name="projectName">プロジェクト名</param>
        public delegate void ProjectSaved(string projectName);

        /// <summary>
        /// プロジェクト保存完了イベント
        /// </summary>
        public event ProjectSaved ProjectSavedEvent;

        /// <summary>
        /// プロジェクト保存完了イベントの実行
        /// </summary>
        /// <param name="projectName">プロジェクト名</param>
        private void OnProjectSaved(string projectName)
        {
            // With no subscriber the save completes without any notification.
            if (ProjectSavedEvent != null)
            {
                // Receives the name read from FrameProject right after networkView.SaveProject
                // returned without an exception.
                ProjectSavedEvent(projectName);
            }
        }

        #endregion

        #region プロジェクト終了イベント

        /// <summary>
        /// プロジェクト終了イベントデリゲート
        /// </summary>
        public delegate void ProjectClosing();

        /// <summary>
        /// プロジェクト終了イベント
        /// </summary>
        public event ProjectClosing ProjectClosingEvent;

        /// <summary>
        /// プロジェクト終了イベントの実行
        /// </summary>
        private void OnProjectClosing()
        {
            // CloseProject raises this before asking the network view to close, so subscribers run
            // even when that close is later refused and Cancel is returned.
            if (ProjectClosingEvent != null)
            {
                ProjectClosingEvent();
            }
        }

        #endregion

        #region プロジェクトクローズ完了イベント
        /// <summary>
        /// プロジェクトクローズ完了イベントデリゲート
        /// </summary>
        /// <param name="projectName">プロジェクト名</param>
        public delegate void ProjectClosed(string projectName);

        /// <summary>
        /// プロジェクトクローズ完了イベント
        /// </summary>
        public event ProjectClosed ProjectClosedEvent;

        /// <summary>
        /// プロジェクトクローズ完了イベントの実行
        /// </summary>
        /// <param name="projectName">プロジェクト名</param>
        private void OnProjectClosed(string projectName)
        {
            // The name is captured before FrameProject is cleared, so subscribers get it even
            // though ProjectName would already be empty afterwards.
            if (ProjectClosedEvent != null)
            {
                ProjectClosedEvent(projectName);
            }
        }
        #endregion

        #region DTMのフォーム表示要求完了イベントハンドラ

        /// <summary>
        /// DTMのフォーム表示要求完了イベントデリゲート
        /// </summary>
        /// <param name="dtmUI">DTMUIクラス情報</param>
        /// <returns>画面の表示成功フラグ(true→成功,false→失敗)</returns>
        public delegate bool ShowDtmUI(DtmUI dtmUI);

        /// <summary>
        /// DTMのフォーム表示要求完了イベント
        /// </summary>
        public event ShowDtmUI ShowDtmUIEvent;

        /// <summary>
        /// DTMのフォーム表示要求完了イベントの実行
        /// </summary>
        /// <param name="dtmUI">DTMUIクラス情報</param>
        /// <returns>画面の表示成功フラグ(true→成功,false→失敗)</returns>
        private bool OnShowDtmUIEvent(DtmUI dtmUI)
        {
            // Stays false when nobody subscribes, which makes OpenWindow return null.
            bool retVal = false;

            if (ShowDtmUIEvent != null)
            {
                // If several handlers subscribe, the multicast delegate returns only the last
                // handler's result.
                retVal = ShowDtmUIEvent(dtmUI);
            }
            return retVal;
        }

        #endregion

        #region プロジェクト変更通知イベントハンドラ

        /// <summary>
        /// DTMCaption変更通知イベントデリゲート
        /// </summary>
        /// <param name="dtmId">DTM ID</param>
        /// <param name="newTagName">変更したCaption</param>
        public delegate void ChangeDtmUICaption(string dtmId, string newTagName);

        /// <summary>
        /// DTMCaption変更通知イベント
        /// </summary>
        public event ChangeDtmUICaption ChangeDtmUICaptionEvent;

        /// <summary>
        /// DTMCaption変更通知イベントの実行
        /// </summary>
        /// <param name="dtmId">DTM ID</param>
        /// <param name="newTagName">変更したCaption</param>
        private void OnChangeDtmUICaption(string dtmId, string newTagName)
        {
            if (ChangeDtmUICaptionEvent != null)
            {
                // Forwards the tag rename reported by the network view, so open DTM windows can
                // update their captions.
                ChangeDtmUICaptionEvent(dtmId, newTagName);
            }
        }

        #endregion

        #region 強制終了通知イベントハンドラ

        /// <summary>
        /// 強制終了通知イベントデリゲート
        /// </summary>
        public delegate void ForcedTerminationForDtm();

        /// <summary>
        /// 強制終了通知イベント
        /// </summary>
        public event ForcedTerminationForDtm ForcedTerminationForDtmEvent;

        #endregion

        /// <summary>
        /// IDEフレームワークから提供されたコールバック処理のラッパー
        /// </summary>
        private OEMFDTContainer.Runtime.Callbacks.IEnvironment environment;

        /// <summary>
        /// 機器選択システムに接続されたコントロールに与えられたローカルのカルチャー情報
        /// </summary>
        private CultureInfo cultureInfo;

        /// <summary>
        /// メニュー画面に表示対象となるDTMの情報を保持する
        /// </summary>
        private string dtmMenuTemplate;

        /// <summary>
        /// 処理中画面
        /// </summary>
        private ProgressForm progressForm;

        /// <summary>
        /// プロジェクトビュー
        /// </summary>
        private NetworkViewControl networkView;

        /// <summary>
        /// プロジェクトの強制終了フラグ
        /// </summary>
        private bool forcedTerminationFlag = false;

        #region 公開プロパティ

        /// <summary>
        /// IDEフレームワークから提供されたコールバック処理IRuntimeFrame(OEMFDTContainer.dll)
        /// </summary>
        public OEMFDTContainer.Runtime.IRuntimeFrame RuntimeFrame;

        /// <summary>
        /// プロジェクト名称取得
        /// </summary>
        public string ProjectName
        {
            get
            {
                // FrameProject is null before the first open and after a completed close, so the
                // name is empty in those states.
                if (this.FrameProject != null)
                {
                    return this.FrameProject.ProjectName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// ネットワークビューコントローラ
        /// </summary>
        /// <remarks>
        /// NetworkViewControl.Enabled プロパティで編集に制御可能
        /// </remarks>
        public INetworkViewControl NetworkViewControl
        {
            get
            {
                // Null until Initialize has built the view.
                return this.networkView;
            }
        }

        /// <summary>
        /// プロジェクト情報保持
        /// </summary>
        public IFrameProject FrameProject { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ProjectView()
        {
            // Only the designer layout exists here; the network view is created later by
            // Initialize, so no project method may be called before it.
            InitializeComponent();
        }

        #endregion

        #region 他Formからの呼び出しメソッド
        /// <summary>
        /// この画面固有の初期化処理
        /// </summary>
        /// <param name="environment">IDEフレームワークから提供されたコールバック処理のラッパー</param>
        /// <param name="cultureInfo">機器選択システムに接続されたコントロールに与えられたローカルのカルチャー情報</param>
        public void Initialize(OEMFDTContainer.Runtime.Callbacks.IEnvironment environment, CultureInfo cultureInfo)
        {
            // Kept for the Database and EnvironmentCommChannels getters, which pass its values
            // through.
            this.environment = environment;
            // Reused for every ProgressForm created by OpenProject and SaveProject.
            this.cultureInfo = cultureInfo;

            // 画面表示の初期化
            InitializeDisplay(cultureInfo);

            // メニュー画面に表示対象となるDTMの情報を保持する
            this.dtmMenuTemplate = LoadXmlData(Resources.ResourcesPath + Resources.DtmMenuTemplateResource);

            // 右ボタンイベントを登録する
            RegistNetworkViewEventHandlers();
        }

        /// <summary>
        /// プロジェクトを開く
        /// </summary>
        /// <param name="frameProject">フレームプロジェクト</param>
        /// <param name="runtimeFrame">IDEフレームワークから提供されたコールバック処理</param>
        /// <returns>リクエスト結果</returns>
        public RequestResult OpenProject(IFrameProject frameProject, OEMFDTContainer.Runtime.IRuntimeFrame runtimeFrame)
        {
            // The finally block treats anything but Success as a failed open, so every exception
            // path ends with the value None.
            RequestResult retVal = RequestResult.None;

            try
            {
                retVal = RequestResult.None;
                // A forced termination of the previous project does not carry over to this one.
                forcedTerminationFlag = false;
                // Both must be set before registering handlers and before the dialog, because the
                // registration and progressForm_OpenProjectEventHandler read them from these
                // fields.
                this.FrameProject = frameProject;
                this.RuntimeFrame = runtimeFrame;

                // プロジェクトイベントハンドラ登録
                RegistFrameProjectEventHandlers();

                // The subscribed handler performs networkView.OpenProject and sets RequestResult
                // to Success only when that call returns without an exception.
                progressForm = new ProgressForm(false, FormResources.ProgressFormTitleOpeningProject, cultureInfo);
                progressForm.ExecuteProcessingEvent += progressForm_OpenProjectEventHandler;
                progressForm.ShowDialog(this);
                // Read after the modal dialog has closed; a failed open leaves it at whatever the
                // form held before.
                retVal = progressForm.RequestResult;
            }
            catch (ProjectViewException ex)
            {
                // Rewrapped with the same message, so callers see only ProjectViewException from
                // this method.
                throw new ProjectViewException(ex.Message);
            }
            catch (Exception)
            {
                // Any other exception is replaced by the generic open error message.
                throw new ProjectViewException(ExceptionMessageResources.ProjectOpenExceptionError);
            }
            finally
            {
                // Runs on success and failure alike, so no progress dialog or runtime frame
                // outlives this call; later progress events then find progressForm null. A failed
                // open unhooks the project's progress again, as no close will.
                if (RequestResult.Success != retVal)
                {
                    // Only the Progress handler is removed; the DTMError handler added at
                    // registration is anonymous and stays on the project object.
                    UnRegistFrameProjectEventHandlers();
                }
                this.RuntimeFrame = null;
                progressForm = null;
            }

            // Success only when the open handler completed; otherwise None or the form's own
            // result.
            return retVal;
        }

        /// <summary>
        /// プロジェクトの保存
        /// </summary>
        /// <returns>リクエスト結果</returns>
        public RequestResult SaveProject()
        {
            RequestResult retVal = RequestResult.None;
            try
            {
                // The dialog is closed by the timer that progressForm_SaveProjectEventHandler
                // starts, not by the handler itself.
                progressForm = new ProgressForm(false, FormResources.ProgressFormTitleSavingProject, cultureInfo);
                progressForm.ExecuteProcessingEvent += progressForm_SaveProjectEventHandler;
                // Shows the saving title at zero progress before the dialog opens, before any
                // Progress event arrives.
                progressForm.UpdateProgress(0, FormResources.ProgressFormTitleSavingProject);
                progressForm.ShowDialog(this);
                // Success only when networkView.SaveProject and the saved event both ran without
                // an exception.
                retVal = progressForm.RequestResult;
            }
            catch (ProjectViewException ex)
            {
                throw new ProjectViewException(ex.Message);
            }
            catch (Exception)
            {
                // Non-ProjectViewException failures lose their original message and get the
                // generic save error.
                throw new ProjectViewException(ExceptionMessageResources.ProjectSaveExceptionError);
            }

            // Reached only when no exception escaped, after the dialog has closed, so later
            // Progress events are dropped.
            progressForm = null;

            return retVal;
        }

        /// <summary>
        /// プロジェクトのクローズ
        /// </summary>
        /// <returns>リクエスト結果</returns>
        public RequestResult CloseProject()
        {
            try
            {
                if (!this.networkView.Enabled)
                {
                    // The view is enabled only after a successful open and disabled again on a
                    // completed close, so this also makes a second close of the same project a
                    // no-op returning Success.
                    return RequestResult.Success;
                }

                // プロジェクトが開かれていたら保存確認メッセージを表示する
                DialogResult dialogResult = DialogResult.No;

                // After a forced termination no prompt appears and dialogResult stays No, so the
                // project closes without saving.
                if (!forcedTerminationFlag)
                {
                    // Yes saves and continues, No continues without saving, Cancel (or closing the
                    // box) returns Cancel and leaves the project open.
                    dialogResult = MessageBox.Show(MessageResources.ProjectSaveConfirmation, Resources.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                if (DialogResult.Yes == dialogResult)
                {
                    // 保存する
                    SaveProject();
                }
                else if (DialogResult.No != dialogResult)
                {
                    // 保存せず、プロジェクト選択に戻る
                    return RequestResult.Cancel;
                }

                // Captured now because FrameProject is cleared at the end of a successful close.
                string projectName = ProjectName;

                OnProjectClosing();

                // A refusal here returns Cancel with handlers, FrameProject and the enabled view
                // all kept, so the project remains usable.
                if (!networkView.CloseProject())
                {
                    return RequestResult.Cancel;
                }

                // Unhooked before FrameProject is cleared, since the unregister call dereferences
                // FrameProject.
                UnRegistFrameProjectEventHandlers();

                // Marks the project as closed for the early return at the top of this method.
                this.networkView.Enabled = false;

                // プロジェクトクローズ完了イベントの実行
                OnProjectClosed(projectName);

                // Cleared last, so ProjectClosed subscribers can still read FrameProject.
                this.FrameProject = null;
            }
            catch (ProjectViewException ex)
            {
                // During a forced termination every failure is swallowed and the method falls
                // through to Success.
                if (!forcedTerminationFlag)
                {
                    throw new ProjectViewException(ex.Message);
                }
            }
            catch (Exception)
            {
                // Covers failures such as a save error thrown by SaveProject above, which then
                // surfaces with the generic close message.
                if (!forcedTerminationFlag)
                {
                    throw new ProjectViewException(ExceptionMessageResources.ProjectCloseExceptionError);
                }
            }

            // Also the result after a failure that was swallowed under forced termination.
            return RequestResult.Success;
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 画面表示の初期化
        /// </summary>
        /// <param name="cultureInfo">機器選択システムに接続されたコントロールに与えられたローカルのカルチャー情報</param>
        private void InitializeDisplay(CultureInfo cultureInfo)
        {
            // デフォルトのカルチャー情報を言語設定にあわせて変更する
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            // Changes the culture of the calling thread for all later formatting and resource
            // lookups on it, not just for this control.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // プロジェクトの生成（コントロールを画面に表示する）
            CreateNetworkView(cultureInfo);

            // 各要素のテキスト設定
            headerLabel.Text = FormResources.ProjectViewHeader;

            // 起動時はトポロジビューを編集不可にする
            this.networkView.Enabled = false;
        }

        /// <summary>
        /// NW(プロジェクト)生成処理
        /// </summary>
        /// <param name="cultureInfo">文化情報</param>
        private void CreateNetworkView(CultureInfo cultureInfo)
        {
            // Layout is suspended so removing and adding controls does not trigger a layout pass
            // for each step.
            this.SuspendLayout();

            this.Controls.Remove(this.headerLabel);

            // The view starts disabled and stays so until a project opens; Dock Fill makes the
            // Location and Size values irrelevant once layout runs.
            this.networkView = new OEMFDTContainer.Controls.NetworkViewControl
            {
                AllowLeftClickEdit = false,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Location = new System.Drawing.Point(0, 18),
                Name = "networkView",
                Size = new System.Drawing.Size(348, 601),
                TabIndex = 2,
                UseDeviceIcons = false,
                Enabled = false,
                Padding = new System.Windows.Forms.Padding(0, 3, 0, 0)
            };

            this.Controls.Add(this.networkView);

            // Adding headerPanel again after networkView sends it to the back of the z-order, so
            // it is docked to the top first and the Fill view takes only the area below it. Mono
            // leaves a control that is added again in place, so it is sent back explicitly.
            this.Controls.Add(this.headerPanel);
            this.headerPanel.SendToBack();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();

            // Passing false does not force an immediate layout; the docking is applied on the next
            // layout pass.
            this.ResumeLayout(false);
        }

        /// <summary>
        /// リソースのXMLデータ読み込み処理
        /// </summary>
        /// <param name="resourceName">リソースのXMLデータファイル</param>
        /// <returns>XMLデータ</returns>
        private string LoadXmlData(string resourceName)
        {
            // The name passed in is the concatenation of two resource strings, so both together
            // must form the manifest resource name.
            string xml = string.Empty;
            // GetManifestResourceStream returns null for an unknown resource name and the
            // StreamReader constructor then throws ArgumentNullException, so resourceName must be the
            // full manifest resource name.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    stream.Position = 0;
                    // StreamReader with no encoding argument reads UTF-8 and switches encoding if
                    // the resource starts with a byte order mark.
                    xml = reader.ReadToEnd();
                }
            }

            return xml;
        }

        /// <summary>
        /// 呼び出し元から指定されたキャプションを各機器プロジェクト用のキャプションに変更する
        /// </summary>
        /// <param name="dtmId">呼び出し元で指定されたDTMID</param>
        /// <param name="caption">呼び出し元で指定されたキャプション</param>
        /// <returns>各機器プロジェクト用のキャプション</returns>
        private string GetCaption(string dtmId, string caption)
        {
            // Only a caption exactly equal, case included, to a member name of ApplicationIdType
            // is replaced; for example "fdtDiagnosis" becomes
            // networkView.GetMenuCaption("fdtDiagnosis") unless that returns an empty string,
            // while "Diagnosis" is returned unchanged.
            string menuCaption;

            // 呼び出し元から指定されたキャプションを取得する
            foreach (ApplicationIdType type in Enum.GetValues(typeof(ApplicationIdType)))
            {
                // Enumのメンバと同値であれば各機器プロジェクト用のキャプションに変更する
                if (type.ToString() == caption)
                {
                    // Asked with the original enum-name caption.
                    menuCaption = networkView.GetMenuCaption(caption);

                    // 各機器プロジェクト用のキャプションを指定する(変更対象のキャプションが存在しない場合、キャプションは変更しない)
                    if (menuCaption != string.Empty)
                    {
                        caption = menuCaption;
                    }
                }
            }

            // Unchanged when no member name matched or the view offered no replacement.
            return caption;
        }

        /// <summary>
        /// プロジェクトイベントの登録
        /// </summary>
        private void RegistFrameProjectEventHandlers()
        {
            // Attached as a named method so UnRegistFrameProjectEventHandlers can remove it again.
            this.FrameProject.Events.Progress += this.ProgressUpdatedEventHandler;
            // No reference to this anonymous handler is kept, so it stays attached to the
            // project's DTM events for as long as that collection holds it.
            this.FrameProject.DTMs.Events.DTMError += delegate(object sender, string dtmId, string message)
            {
                // Shows the DTM error heading, then a line of tag label plus the DTM's tag, then a
                // line of message label plus the reported message, separated by blank lines.
                MessageBox.Show(
                string.Format("{0}\n\n{1}{2}\n\n{3}{4}",
                MessageResources.DTMError, MessageResources.DTMTagLabel, this.FrameProject.DTMs[dtmId].TAG, MessageResources.MessageLabel, message),
                Resources.ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1);
            };
        }

        /// <summary>
        /// プロジェクトイベントの登録解除
        /// </summary>
        private void UnRegistFrameProjectEventHandlers()
        {
            // Requires FrameProject to be set, as it dereferences it directly.
            this.FrameProject.Events.Progress -= this.ProgressUpdatedEventHandler;
        }

        /// <summary>
        /// 進捗通知のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント通知元</param>
        /// <param name="e">イベント通知内容</param>
        public void ProgressUpdatedEventHandler(object sender, OEMFDTContainer.Runtime.ProgressEventArgs e)
        {
            // Plain progress text is shown as is.
            string message = e.Message;
            Guid guid;
            // A message that parses as a GUID is taken as a DTM id and shown as the tag label
            // followed by that DTM's tag.
            if (!string.IsNullOrEmpty(e.Message) && Guid.TryParse(e.Message, out guid))
            {
                // The lookup key is the GUID in its default lowercase hyphenated form, so
                // "{1A2B...}" is looked up with braces removed and letters lowercased.
                message = string.Format("{0}{1}", MessageResources.DTMTagLabel, this.FrameProject.DTMs[guid.ToString()].TAG);
            }

            // Progress arriving while no progress dialog is open, which is outside OpenProject and
            // SaveProject, is dropped.
            if (this.progressForm != null)
            {
                this.progressForm.UpdateProgress(e.Progress, message);
            }
        }

        #endregion

        #region プロジェク保存完了イベントハンドラ

        /// <summary>
        /// ネットワークビューのDtm選択イベントハンドラ登録
        /// </summary>
        private void RegistNetworkViewEventHandlers()
        {
            // Tag renames are re-raised through ChangeDtmUICaptionEvent.
            this.networkView.TagNameUpdatedEvent += TagNameUpdatedEventHandler;
            // A forced termination from the view sets forcedTerminationFlag before being
            // re-raised.
            this.networkView.ForcedTerminationForDtmEvent += ForcedTerminationForDtmEventHandler;
            // This BringToFront(string) overload is not Control.BringToFront(); it does not change
            // z-order and only re-raises beforeExecuteFunction with the same id.
            this.networkView.beforeExecuteFunction += BringToFront;
        }

        /// <summary>
        /// ネットワークビューのDtm選択イベントハンドラ登録解除
        /// </summary>
        private void UnRegistNetworkViewEventHandlers()
        {
            // Removes the two named handlers above; the beforeExecuteFunction forwarding stays
            // attached.
            this.networkView.TagNameUpdatedEvent -= TagNameUpdatedEventHandler;
            this.networkView.ForcedTerminationForDtmEvent -= ForcedTerminationForDtmEventHandler;
        }

        /// <summary>
        /// グラフ表示部のDtm選択イベントハンドラ
        /// </summary>
        /// <param name="dtmId">DTMID</param>
        /// <param name="newTagName">新しいタグ名</param>
        private void TagNameUpdatedEventHandler(string dtmId, string newTagName)
        {
            // Passes the id and new tag name through unchanged.
            OnChangeDtmUICaption(dtmId, newTagName);
        }

        /// <summary>
        /// プロジェクトを開く処理
        /// </summary>
        private void progressForm_OpenProjectEventHandler()
        {
            try
            {
                // Passes this control as the environment, so DTM callbacks during and after the
                // open arrive at the interface members below.
                networkView.OpenProject(this, this.FrameProject, this.RuntimeFrame, dtmMenuTemplate);

                // Enabling the view is what CloseProject later uses to tell that a project is
                // open.
                networkView.Enabled = true;
            }
            catch (ProjectViewException ex)
            {
                throw new ProjectViewException(ex.Message);
            }
            catch (Exception)
            {
                throw new ProjectViewException(ExceptionMessageResources.ProjectOpenExceptionError);
            }
            finally
            {
                // Closes the dialog on every path so ShowDialog in OpenProject returns even when
                // the open fails.
                progressForm.Close();
            }

            // Set only when no exception escaped, after the dialog close was requested.
            progressForm.RequestResult = RequestResult.Success;
        }

        /// <summary>
        /// 保存後に処理中画面を閉じるタイマー処理
        /// </summary>
        public void OnTimer_SaveAfterProcess(object sender, EventArgs e)
        {
            //アイドル状態で処理を戻す
            if (null != progressForm)
            {
                // The dialog is closed from the timer tick rather than directly from the save
                // handler.
                progressForm.Close();
            }
            if (null != m_SaveAfterTimer)
            {
                // Stopping and dropping the timer makes it one-shot; the null also lets the next
                // save create a new timer.
                m_SaveAfterTimer.Stop();
                m_SaveAfterTimer = null;
            }
        }

        /// <summary>
        /// Non-null only while a close of the save dialog is pending; a pending timer blocks
        /// creation of a second one.
        /// </summary>
        private System.Windows.Forms.Timer m_SaveAfterTimer = null;

        /// <summary>
        /// プロジェクトを保存する処理
        /// </summary>
        private void progressForm_SaveProjectEventHandler()
        {
            try
            {
                // A failure here skips the saved event below.
                networkView.SaveProject(false);

                // プロジェクト保存完了イベントの実行
                OnProjectSaved(FrameProject.ProjectName);
            }
            catch (ProjectViewException ex)
            {
                throw new ProjectViewException(ex.Message);
            }
            catch (Exception)
            {
                throw new ProjectViewException(ExceptionMessageResources.ProjectSaveExceptionError);
            }
            finally
            {
                // The timer starts on both success and failure, so the dialog is closed about
                // INTERVAL milliseconds later either way.
                if (null == m_SaveAfterTimer)
                {
                    //アイドル状態に移行
                    m_SaveAfterTimer = new System.Windows.Forms.Timer();
                    m_SaveAfterTimer.Tick += new System.EventHandler(OnTimer_SaveAfterProcess);
                    m_SaveAfterTimer.Interval = INTERVAL;
                    m_SaveAfterTimer.Start();
                }
            }
            // Set only on the success path, so SaveProject reads Success only when nothing threw.
            progressForm.RequestResult = RequestResult.Success;
        }

        /// <summary>
        /// 強制終了通知のイベントハンドラ
        /// </summary>
        private void ForcedTerminationForDtmEventHandler()
        {
            // Set before subscribers run, so a subscriber calling CloseProject gets no save prompt
            // and no exception; OpenProject clears it for the next project.
            forcedTerminationFlag = true;
            if (ForcedTerminationForDtmEvent != null)
            {
                ForcedTerminationForDtmEvent();
            }
        }

        #endregion

        #region OEMFDTContainer.Runtime.Callbacks.IEnvironment の実装

        #region プロパティ

        /// <summary>
        /// フレームワーク内のすべてのDTMフェーズのインスペクタまたはすべてのプロトコル比較が、ネットワークトポロジを変更できないようにする場合はfalseに設定します。
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IDTMCallbackInterceptor CallbackInterceptor
        {
            get
            {
                // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
                return null;
            }
        }

        /// <summary>
        /// 各機器プロジェクトを管理する
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IClrExtensionManager ClrExtensionManager
        {
            get
            {
                // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
                return null;
            }
        }

        /// <summary>
        /// 各DTM共通のデータベースアプリケーションへのアクセスを提供するDBAdapter
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IDBAdapter2 Database
        {
            get
            {
                // Passes through the environment stored by Initialize, so this is usable only
                // after that call.
                return this.environment.Database;
            }
        }

        /// <summary>
        /// 各DTM共通の通信を利用するサービスへのアクセスを提供する
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IEnvironmentCommChannels EnvironmentCommChannels
        {
            get
            {
                // Passes through the environment stored by Initialize unchanged.
                return this.environment.EnvironmentCommChannels;
            }
        }

        /// <summary>
        /// IDTMUIインスタンスから要求された場合にIDTMUIインスタンスに制御を戻すDTM.NETコールバックサービスへのアクセスを提供する
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IEnvironmentGui EnvironmentGui
        {
            get
            {
                // The control implements the GUI callbacks itself, so OpenWindow, OpenDialog,
                // ShowDialog and the rest are answered here.
                return this;
            }
        }

        /// <summary>
        /// DTMのマルチユーザー処理を管理する
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.IMultiUserEnvironment MultiUserEnvironment
        {
            get
            {
                // The control itself is returned as the multi-user environment.
                return this;
            }
        }

        /// <summary>
        /// 標準プロジェクトアドレッシング機能では必要とされないネットワークアドレスを取得する
        /// </summary>
        public OEMFDTContainer.Runtime.Callbacks.ICustomBusAddressProvider CustomBusAddressProvider
        {
            get
            {
                // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
                return null;
            }
        }


        #endregion

        #region メソッド

        /// <summary>
        /// 指定された UI 関数内の指定されたウィンドウを開く
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="caption">ウィンドウキャプション</param>
        /// <param name="functionId">UI 関数の識別子はDTMのみに意味があります</param>
        /// <param name="isDefaultOfflineWindow"> UI 関数をすべての実装でオフラインで開く必要があるかどうかに関するフレームワークerfutureの情報</param>
        /// <param name="isDefaultOnlineWindow"> UI 関数 をすべての実装でオンラインで開く必要があるかどうかに関するフレームワークerfutureの情報</param>
        /// <param name="captionIsApplicationId">キャプション文字列は、フレームワークであらかじめ定義されたアプリケーションIDを表す</param>
        /// <param name="sizable">ウィンドウのサイズ変更が可能かどうかを判断</param>
        /// <param name="callback">開いたウィンドウからのイベント用に呼び出し元で実装された関数コールバック</param>
        /// <returns>呼び出すソフトウェアのパレットのオブジェクトを返す</returns>
        public OEMFDTContainer.Runtime.Callbacks.IEnvironmentWindow OpenWindow(string dtmId, string caption, string functionId, bool isDefaultOfflineWindow, bool isDefaultOnlineWindow, bool captionIsApplicationId, bool sizable, IEnvironmentWindowCallback callback)
        {
            // The DTM's tag becomes the window name; an id unknown to the project's DTM collection
            // fails here.
            string name = this.FrameProject.DTMs[dtmId].TAG;
            string windowCaption = this.GetCaption(dtmId, caption);

            // Removes every WinForms mnemonic marker, so a caption "Para&meter" becomes
            // "Parameter".
            windowCaption = windowCaption.Replace("&", "");

            // The title is the separator resource followed by the mapped caption.
            DtmUI dtmUI = new DtmUI(dtmId, functionId, name, FormResources.TitleSeparates + windowCaption, callback, sizable);

            // 画面のコントロールを表示する。
            if (!OnShowDtmUIEvent(dtmUI))
            {
                // 失敗した場合nullを返却する。
                return null;
            }

            // Returned to the DTM as its window; a missing subscriber or a false result from one
            // gives null instead.
            return dtmUI;
        }

        /// <summary>
        /// ダイアログウィンドウを開く
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="caption">キャプション</param>
        /// <param name="captionIsApplicationId">キャプション文字列は、フレームワークであらかじめ定義されたアプリケーションIDを表す</param>
        /// <param name="sizable">ウィンドウのサイズ変更が可能かどうかを判断</param>
        /// <param name="callback">開いたウィンドウからのイベント用に呼び出し元で実装された関数コールバック</param>
        /// <returns>呼び出すソフトウェアのパレットのオブジェクトを返す</returns>
        public OEMFDTContainer.Runtime.Callbacks.IEnvironmentDialog OpenDialog(string dtmId, string caption, bool captionIsApplicationId, bool sizable, IEnvironmentWindowCallback callback)
        {
            // Mapped like OpenWindow captions, but '&' markers are kept and no ShowDtmUIEvent is
            // raised.
            caption = this.GetCaption(dtmId, caption);

            return new OEMFDTContainer.Controls.ActiveXHostWindow(dtmId, caption, sizable, callback, true);
        }

        /// <summary>
        /// 処理の実行状況表示する
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="caption">キャプション</param>
        /// <param name="cancelCallback">操作をキャンセルするように要求されたときのイベント用に呼び出し元で実装された関数コールバック</param>
        /// <returns>呼び出すソフトウェアのパレットのオブジェクトを返す</returns>
        public Fdt.Frame.Ui.IProgressUi ShowProgress(string dtmId, string caption, Fdt.Frame.Ui.CancelEventHandler cancelCallback)
        {
            // The returned object ignores every progress update and Dispose, so DTM progress
            // reports show nothing here.
            return new ProgressUi();
        }

        /// <summary>
        /// Empty implementation handed out by ShowProgress.
        /// </summary>
        private class ProgressUi : Fdt.Frame.Ui.IProgressUi
        {
            public ProgressUi()
            {
            }

            /// <summary>
            /// Discards the progress info.
            /// </summary>
            public void UpdateProgress(Fdt.ProgressInfo progressInfo)
            {
            }

            /// <summary>
            /// Holds no resources, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// フレームワークであらかじめ定義されたアプリケーションID
        /// </summary>
        private enum ApplicationIdType
        {
            /// <summary>
            /// GetCaption compares captions with these member names through ToString, so renaming a
            /// member changes which captions get mapped; the numeric values play no part there.
            /// </summary>
            fdtAdjustSetValue = 0,
            fdtAssetManagement = 1,
            fdtAuditTrail = 2,
            fdtConfiguration = 3,
            fdtDiagnosis = 4,
            fdtForce = 5,
            fdtNetworkManagement = 6,
            fdtObserve = 7,
            fdtOfflineCompare = 8,
            fdtOfflineParameterize = 9,
            fdtOnlineCompare = 10,
            fdtOnlineParameterize = 11,
        }

        /// <summary>
        /// 呼び出し元で指定されたキャプション名の各機器プロジェクトのキャプションに変更した文字列を返却する
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="defaultCaption">キャプション</param>
        /// <param name="defaultCaptionIsApplicationId">キャプション文字列は、フレームワークであらかじめ定義されたアプリケーションIDを表す</param>
        /// <returns>各機器プロジェクトのキャプションに変更した文字列</returns>
        string OEMFDTContainer.Runtime.Callbacks.IEnvironmentGui.GetWindowCaption(string dtmId, string defaultCaption, bool defaultCaptionIsApplicationId)
        {
            // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
            return defaultCaption;
        }

        /// <summary>
        /// DTMのUI関数がクローズしなかった旨のメッセージを表示する
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="uiFunction">UI関数の構成情報</param>
        /// <param name="dtmTag">DTMのタグ情報</param>
        /// <param name="unexpectedError">予期しないエラー</param>
        /// <returns>unexpectedErrorの値を返す</returns>
        public bool NotifyUiFunctionFailedToClose(string dtmId, Fdt.Dtm.Functions.UiFunction uiFunction, string dtmTag, bool unexpectedError)
        {
            // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
            return unexpectedError;
        }

        /// <summary>
        /// 指定されたダイアログを表示する
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="text">表示するメッセージ</param>
        /// <param name="caption">キャプション</param>
        /// <param name="buttons">ダイアログ ボタンの種類</param>
        /// <param name="messageType">メッセージの種類</param>
        /// <param name="defaultButton">デフォルトのボタンの種類</param>
        /// <param name="helpFile">タグ付けられたヘルプ ファイルのファイル名</param>
        /// <param name="helpContext">ID 付けられたヘルプ コンテキスト</param>
        /// <returns>結果メッセージ(ボタンの押下状態)を返す</returns>
        public OEMFDTContainer.Runtime.Callbacks.DTMDialog.ResultMessageEnum ShowDialog(
            string dtmId,
            string text,
            string caption,
            OEMFDTContainer.Runtime.Callbacks.DTMDialog.MessageButtonsEnum buttons,
            OEMFDTContainer.Runtime.Callbacks.DTMDialog.MessageTypeEnum messageType,
            OEMFDTContainer.Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum defaultButton,
            string helpFile,
            string helpContext)
        {
            // Defaults used when a switch below meets a value it does not list: no icon, an OK
            // button and the first button as default.
            MessageBoxIcon messageBoxIcon = MessageBoxIcon.None;

            MessageBoxButtons btn = MessageBoxButtons.OK;

            MessageBoxDefaultButton defaultBtn = MessageBoxDefaultButton.Button1;

            switch (messageType)
            {
                case DTMDialog.MessageTypeEnum.Exclamation:
                    messageBoxIcon = MessageBoxIcon.Exclamation;
                    break;

                case DTMDialog.MessageTypeEnum.Information:
                    messageBoxIcon = MessageBoxIcon.Asterisk;
                    break;

                case DTMDialog.MessageTypeEnum.Question:
                    messageBoxIcon = MessageBoxIcon.Question;
                    break;

                case DTMDialog.MessageTypeEnum.Error:
                    messageBoxIcon = MessageBoxIcon.Hand;
                    break;
            }

            // Each listed value maps to the MessageBoxButtons member of the same name; any other
            // value keeps OK.
            switch (buttons)
            {
                case DTMDialog.MessageButtonsEnum.AbortRetryIgnore:
                    btn = MessageBoxButtons.AbortRetryIgnore;
                    break;

                case DTMDialog.MessageButtonsEnum.OK:
                    btn = MessageBoxButtons.OK;
                    break;

                case DTMDialog.MessageButtonsEnum.OKCancel:
                    btn = MessageBoxButtons.OKCancel;
                    break;

                case DTMDialog.MessageButtonsEnum.RetryCancel:
                    btn = MessageBoxButtons.RetryCancel;
                    break;

                case DTMDialog.MessageButtonsEnum.YesNo:
                    btn = MessageBoxButtons.YesNo;
                    break;

                case DTMDialog.MessageButtonsEnum.YesNoCancel:
                    btn = MessageBoxButtons.YesNoCancel;
                    break;
            }

            // Maps the requested default onto the buttons actually shown. Button2 marks the second
            // button for OKCancel and RetryCancel, the third for YesNoCancel and leaves the first
            // for other sets; Button4 marks the second; DefaultButton marks the first for
            // RetryCancel and the second for all other sets.
            switch (defaultButton)
            {
                case DTMDialog.DefaultMessageButtonsEnum.Button1:
                    // 全てのボタンの種類で、ボタン１を指定時
                    defaultBtn = MessageBoxDefaultButton.Button1;
                    break;

                case DTMDialog.DefaultMessageButtonsEnum.Button2:
                    // OKCancelボタン、RetryCancelボタンの場合は２番目
                    // YesNoCancelボタンの場合は３番目
                    switch (buttons)
                    {
                        case DTMDialog.MessageButtonsEnum.OKCancel:
                        case DTMDialog.MessageButtonsEnum.RetryCancel:
                            defaultBtn = MessageBoxDefaultButton.Button2;
                            break;

                        // For example Yes, No, Cancel with Button2 requested defaults to Cancel.
                        case DTMDialog.MessageButtonsEnum.YesNoCancel:
                            defaultBtn = MessageBoxDefaultButton.Button3;
                            break;
                    }
                    break;

                // The third button is chosen whatever button set is shown.
                case DTMDialog.DefaultMessageButtonsEnum.Button3:
                    // ３番目を指定
                    defaultBtn = MessageBoxDefaultButton.Button3;
                    break;

                // For example OKCancel with Button4 requested defaults to Cancel.
                case DTMDialog.DefaultMessageButtonsEnum.Button4:
                    defaultBtn = MessageBoxDefaultButton.Button2;
                    break;

                // Yes is the first button in both YesNo and YesNoCancel.
                case DTMDialog.DefaultMessageButtonsEnum.ButtonYes:
                    // 全てのボタンの種類で、１番目のボタンを指定
                    defaultBtn = MessageBoxDefaultButton.Button1;
                    break;

                case DTMDialog.DefaultMessageButtonsEnum.DefaultButton:
                    // For example YesNo defaults to No and OKCancel to Cancel, while RetryCancel
                    // defaults to Retry.
                    switch (buttons)
                    {
                        case DTMDialog.MessageButtonsEnum.RetryCancel:
                            defaultBtn = MessageBoxDefaultButton.Button1;
                            break;

                        case DTMDialog.MessageButtonsEnum.AbortRetryIgnore:
                        default:
                            defaultBtn = MessageBoxDefaultButton.Button2;
                            break;
                    }
                    break;

                case DTMDialog.DefaultMessageButtonsEnum.SelectedButton:
                    // The first button is used for every button set.
                    defaultBtn = MessageBoxDefaultButton.Button1;
                    break;
            }

            // アイコンを設定
            if (btn == MessageBoxButtons.OK)
            {
                // OKボタンだけのとき
                messageBoxIcon = MessageBoxIcon.Information;
            }
            else
            {
                // それ以外の場合は注意メッセージにする
                messageBoxIcon = MessageBoxIcon.Warning;
            }

            // DTM内部からMessageBoxを表示
            DialogResult dlgResult = MessageBox.Show(this,
                                                    text,
                                                    Resources.ProductName,
                                                    btn,
                                                    messageBoxIcon,
                                                    defaultBtn);

            // None is returned for DialogResult.None or any result without a counterpart.
            DTMDialog.ResultMessageEnum retResult = DTMDialog.ResultMessageEnum.None;

            // Maps the pressed button back one to one onto the DTM result enum.
            switch (dlgResult)
            {
                case DialogResult.Abort:
                    retResult = DTMDialog.ResultMessageEnum.Abort;
                    break;

                case DialogResult.Cancel:
                    retResult = DTMDialog.ResultMessageEnum.Cancel;
                    break;

                case DialogResult.Ignore:
                    retResult = DTMDialog.ResultMessageEnum.Ignore;
                    break;

                case DialogResult.No:
                    retResult = DTMDialog.ResultMessageEnum.No;
                    break;

                case DialogResult.OK:
                    // WinForms OK maps to the member spelled Ok.
                    retResult = DTMDialog.ResultMessageEnum.Ok;
                    break;

                case DialogResult.Retry:
                    retResult = DTMDialog.ResultMessageEnum.Retry;
                    break;

                case DialogResult.Yes:
                    retResult = DTMDialog.ResultMessageEnum.Yes;
                    break;

                case DialogResult.None:
                default:
                    break;
            }

            // None only when MessageBox reported None or a result not listed above.
            return retResult;
        }

        /// <summary>
        /// DTM Dataの同期に失敗した旨を通知する
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <returns>常にtrueを返す</returns>
        public bool DTMDataSynchronizationFailed(string dtmId)
        {
            // 未実装かつ障害が発生しないように本メソッドは実装省略とする。
            return true;
        }

        #endregion

        #endregion

        #region OEMFDTContainer.Runtime.Callbacks.IEnvironmentGui の実装

        /// <summary>
        /// Import処理
        /// </summary>
        /// <param name="FilePath">ファイルのパス</param>
        /// <param name="resorceList">文言のリソースリスト</param>
        public void Import(string FilePath, Dictionary<string, string> resorceList)
        {
            // Forwards the file path and resource list to the network view unchanged.
            this.networkView.Import(FilePath, resorceList);
        }

        /// <summary>
        /// Export処理
        /// </summary>
        /// <param name="FilePath">ファイルのパス</param>
        /// <param name="resorceList">文言のリソースリスト</param>
        public void Export(string FilePath, Dictionary<string, string> resorceList)
        {
            // Forwards the file path and resource list to the network view unchanged.
            this.networkView.Export(FilePath, resorceList);
        }

        #region 各DTMの機能一時停止用イベント

        /// <summary>
        /// 各DTMの機能一時停止用イベントデリゲート
        /// </summary>
        /// <param name="dtmUIId">画面のタスクバー識別ID</param>
        public delegate void BeforeExecuteDefaultFunction(string dtmUIId);

        /// <summary>
        /// 停止用イベント
        /// </summary>
        public event BeforeExecuteDefaultFunction beforeExecuteFunction;

        /// <summary>
        ///　各DTM固有の機能を一時停止
        /// </summary>
        /// <param name="dtmID">画面のタスクバー識別ID</param>
        public void BringToFront(string dtmID)
        {
            //イベントを実施
            if (beforeExecuteFunction != null)
            {
                // Fired when the network view raises its own beforeExecuteFunction, which
                // RegistNetworkViewEventHandlers routes to this method with the same id.
                beforeExecuteFunction(dtmID);
            }
        }

        #endregion

        #endregion
    }
#pragma warning restore 1591
}

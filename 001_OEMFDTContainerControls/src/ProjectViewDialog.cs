/*
 * Hosts a frame project's network view in a form and acts as the environment, GUI and multi-user
 * callback object that the project's DTMs talk to. OpenProject must be called first: it stores the
 * project, subscribes to its progress and DTM error events, sets the access-mode label and save
 * button, and hands itself to the network view control. Database and communication channels are
 * forwarded to the main environment, while windows, dialogs and message boxes are produced here.
 * Closing asks the network view to close the project, and unsubscribes from project events only
 * when it agrees. A successful save raises ProjectSaved.
 */
using System;
using System.Text;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;

namespace OEMFDTContainer.Controls
{
	/// <summary>
	/// Dialog showing the network view of a frame project.
	/// </summary>
	public class ProjectViewDialog : System.Windows.Forms.Form, Runtime.Callbacks.IEnvironment, Runtime.Callbacks.IEnvironmentGui, Runtime.Callbacks.IMultiUserEnvironment
	{

		#region Methods


		#region Constructors

		/// <summary>
		/// FrameProject stays null and saving stays disabled until OpenProject supplies a project
		/// and its access mode.
		/// </summary>
		public ProjectViewDialog(Runtime.Callbacks.IEnvironment mainEnvironment, bool useExtendedWindows)
		{
      // Stored before InitializeComponent so OpenWindow can later choose between the ActiveX host
      // and the user control host.
      this.m_useExtendedWindows = useExtendedWindows;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			FrameProject = null;
			m_mainEnvironment = mainEnvironment;
      m_btnSave.Enabled = false;
		}

		#endregion Constructors


    #region Callback Methods

    public void OnFrameProjectProgress(object sender, Runtime.ProgressEventArgs eventArgs)
    {
      // When Show is false the label is cleared and the bar reset to zero. Otherwise the
      // percentage is shown, so a Progress of 40 gives "40%". Assigning a Value outside the bar's
      // Minimum to Maximum range throws ArgumentOutOfRangeException.
      if (eventArgs.Show)
      {
        m_progressLabel.Text = string.Format(CultureInfo.InvariantCulture, "{0}%", eventArgs.Progress);
        m_progressBar.Value = eventArgs.Progress;
      }
      else
      {
        m_progressLabel.Text = "";
        m_progressBar.Value = 0;
      }
    }

    public void DTMError(object sender, string dtmID, string message)
    {
      // The current cursor is swapped for the default one while the modal error box is open, so a
      // wait cursor does not hide it, and is restored afterwards.
      Cursor saveCursor = Cursor.Current;
      Cursor.Current = Cursors.Default;

      // Show error message.
      StringBuilder builder = new StringBuilder("DTM Error: ");
      // The caption becomes "DTM Error: " followed by the DTM id, and the DTM's own message is the
      // box text.
      builder.Append(dtmID);
      MessageBox.Show(this, message, builder.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);

      Cursor.Current = saveCursor;
    }

    #endregion Callback Methods



		#region Event Handling

		private void btnSave_Click(object sender, System.EventArgs eventArgs)
		{
			// The wait cursor covers the save, and any exception is shown in a dialog instead of
			// leaving the handler. The finally block restores the cursor on both paths.
			Cursor saveCursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;

         SaveProject();
			}
      catch (Exception except)
			{
				LogEntryPointError(except, System.Reflection.MethodBase.GetCurrentMethod());
			}
			finally
			{
				this.Cursor = saveCursor;
			}
		}

		private void btnClose_Click(object sender, System.EventArgs eventArgs)
		{
			Cursor saveCursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;

        DataAccessModeEnum dataAccessMode = FrameProject.DataAccessMode;
        Close();
			}
      catch (Exception except)
			{
				LogEntryPointError(except, System.Reflection.MethodBase.GetCurrentMethod());
			}
			finally
			{
				this.Cursor = saveCursor;
			}
		}

		#endregion Event Handling


		#region Misc

		private void LogEntryPointError(Exception except, MethodBase method)
		{
      // Shows the exception in a dialog owned by this form. The method argument plays no part in
      // what is shown.
      ExceptionDialog.Show(except, this);
		}

		private void RegisterForProjectEvents()
		{
      // These handlers must match the ones removed in UnregisterFromProjectEvents. Delegates built
      // from the same target and method compare equal, so the new instances made there remove
      // these.
      FrameProject.Events.Progress += new Runtime.ProgressEventHandler(OnFrameProjectProgress);
      FrameProject.DTMs.Events.DTMError += new Runtime.DTMErrorEventHandler(this.DTMError);
		}

		private void UnregisterFromProjectEvents()
		{
      FrameProject.Events.Progress -= new Runtime.ProgressEventHandler(OnFrameProjectProgress);
      FrameProject.DTMs.Events.DTMError -= new Runtime.DTMErrorEventHandler(this.DTMError);
		}

		/// <summary>
		/// Designer-generated layout: texts, positions and sizes come from the form's resources.
		/// Setting the event log's SynchronizingObject to this form makes its events be raised on
		/// the form's thread.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectViewDialog));
      this.m_btnSave = new System.Windows.Forms.Button();
      this.m_btnClose = new System.Windows.Forms.Button();
      this.m_progressBar = new System.Windows.Forms.ProgressBar();
      this.m_progressLabel = new System.Windows.Forms.Label();
      this.m_eventLog = new System.Diagnostics.EventLog();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.m_accessModeLabel = new System.Windows.Forms.Label();
      this.m_networkViewControl = new NetworkViewControl();
      ((System.ComponentModel.ISupportInitialize)(this.m_eventLog)).BeginInit();
      this.SuspendLayout();
      // 
      // m_btnSave
      // 
      resources.ApplyResources(this.m_btnSave, "m_btnSave");
      this.m_btnSave.Name = "m_btnSave";
      this.m_btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // m_btnClose
      // 
      resources.ApplyResources(this.m_btnClose, "m_btnClose");
      this.m_btnClose.Name = "m_btnClose";
      this.m_btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // m_progressBar
      // 
      resources.ApplyResources(this.m_progressBar, "m_progressBar");
      this.m_progressBar.Name = "m_progressBar";
      // 
      // m_progressLabel
      // 
      resources.ApplyResources(this.m_progressLabel, "m_progressLabel");
      this.m_progressLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.m_progressLabel.Name = "m_progressLabel";
      // 
      // m_eventLog
      // 
      this.m_eventLog.SynchronizingObject = this;
      // 
      // groupBox1
      // 
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // m_accessModeLabel
      // 
      resources.ApplyResources(this.m_accessModeLabel, "m_accessModeLabel");
      this.m_accessModeLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.m_accessModeLabel.Name = "m_accessModeLabel";
      // 
      // m_networkViewControl
      // 
      resources.ApplyResources(this.m_networkViewControl, "m_networkViewControl");
      this.m_networkViewControl.AllowLeftClickEdit = true;
      this.m_networkViewControl.Name = "m_networkViewControl";
      this.m_networkViewControl.UseDeviceIcons = true;
      // 
      // ProjectViewDialog
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.m_accessModeLabel);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.m_progressLabel);
      this.Controls.Add(this.m_progressBar);
      this.Controls.Add(this.m_btnClose);
      this.Controls.Add(this.m_btnSave);
      this.Controls.Add(this.m_networkViewControl);
      this.Name = "ProjectViewDialog";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Closing += new System.ComponentModel.CancelEventHandler(this.ProjectViewDialog_Closing);
      ((System.ComponentModel.ISupportInitialize)(this.m_eventLog)).EndInit();
      this.ResumeLayout(false);
		}


  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
    // Only disposes the components container when it exists, then lets the base form release its
    // controls.
    if( disposing )
    {
      if (components != null) 
      {
        components.Dispose();
      }
    }
    base.Dispose( disposing );
  }

		#endregion Misc

		#endregion Methods


		#region Methods

		private void SaveProject()
		{
			// Saves through the network view control and then raises ProjectSaved. If the save
			// throws, the event is not raised and the exception goes to btnSave_Click.
			m_networkViewControl.SaveProject(false);
			OnProjectSaved();
		}

		#endregion Methods

    public INetworkViewControl NetworkViewControl
    {
      get
      {
        return this.m_networkViewControl;
      }
    }

    /// <summary>
    /// Assigned only in OpenProject. Every handler and callback that reads it relies on a project
    /// having been opened.
    /// </summary>
    public Runtime.IFrameProject FrameProject
    {
      get;
      private set;
    }


		#region Class IEnvironment

		#region Properties

		/// <summary>
		/// Database and communication channels come from the main environment, while the GUI and
		/// multi-user roles are this dialog itself. The interceptor, CLR extension manager and
		/// custom bus address provider are reported as absent by returning null.
		/// </summary>
		public Runtime.Callbacks.IDBAdapter2 Database
		{ get { return m_mainEnvironment.Database; } }

		public Runtime.Callbacks.IEnvironmentGui EnvironmentGui
		{ get { return this; } }

		public Runtime.Callbacks.IEnvironmentCommChannels EnvironmentCommChannels
		{ get { return m_mainEnvironment.EnvironmentCommChannels; } }


    public Runtime.Callbacks.IMultiUserEnvironment MultiUserEnvironment
    { get { return this; } }


    public Runtime.Callbacks.IDTMCallbackInterceptor CallbackInterceptor
    { get { return null; } }

    public Runtime.Callbacks.IClrExtensionManager ClrExtensionManager
    { get { return null; } }

    public Runtime.Callbacks.ICustomBusAddressProvider CustomBusAddressProvider
    { get { return null; } }


		#endregion Properties

		#region Methods

		#region IEnvironment-Methods

		/// <summary>
		/// Builds a three-line warning from resource strings: the changed-data text filled with the
		/// DTM type name and tag, the no-synchronization notice and the restart question. It
		/// returns true only when the user answers Yes.
		/// </summary>
		public bool DTMDataSynchronizationFailed(string dtmID)
		{
    Runtime.IDTMListItem dtmListItem = this.FrameProject.DTMs[dtmID];

		StringBuilder builder = new StringBuilder();
		builder.AppendFormat(Resources.VisualControls.ProjectViewDialogDtmDataHasBeenChanged, dtmListItem.DTMTypeInfo.Name, dtmListItem.TAG);
		builder.Append("\n");
		builder.Append(Resources.VisualControls.ProjectViewDialogDtmDoesNotSupportDataSynchronization);
		builder.Append("\n");
		builder.Append(Resources.VisualControls.ProjectViewDialogAskForRestartOfDtm);

		DialogResult answer = MessageBox.Show(this, builder.ToString(), Resources.VisualControls.ProjectViewDialogDtmDataSynchronizationFailed, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
		return (answer == DialogResult.Yes);
		}

		public Runtime.Callbacks.IEnvironmentWindow OpenWindow(string dtmID, string caption, string functionID,
                bool isDefaultOfflineWindow, bool isDefaultOnlineWindow, bool captionIsApplicationID, bool sizable, Runtime.Callbacks.IEnvironmentWindowCallback callback)
		{
			Runtime.IDTMListItem dtmListItem = this.FrameProject.DTMs[dtmID];

			// The DTM's tag is put in front of the caption, so tag "FT101" and caption "Parameter"
			// give "FT101 - Parameter".
			caption = dtmListItem.TAG + " - " + caption;

      // When extended windows are off, the ActiveX host is used with its last flag false, for a
      // window. OpenDialog passes true to the same host for a dialog. Otherwise a user control
      // host is returned.
      if (!m_useExtendedWindows)
      {
        return new ActiveXHostWindow(dtmID, caption, sizable, callback, false);
      }

			return new UserControlHostWindow(dtmID, caption, sizable, callback);
		}

		Runtime.Callbacks.IEnvironmentDialog Runtime.Callbacks.IEnvironmentGui.OpenDialog(string dtmID, string caption, bool captionIsApplicationID, bool sizable, Runtime.Callbacks.IEnvironmentWindowCallback callback)
		{
      // Unlike OpenWindow, the caption is used unchanged, without the DTM tag, and the window kind
      // does not depend on the extended-windows setting.
      return new ActiveXHostWindow(dtmID, caption, sizable, callback, true);
		}

    public Fdt.Frame.Ui.IProgressUi ShowProgress(
      string dtmId, string caption, Fdt.Frame.Ui.CancelEventHandler cancelCallback)
    {
      // Calls from a worker thread are marshalled to the form's thread. The nested call then sees
      // InvokeRequired false and creates the dialog there, and Invoke returns its result.
      if (this.InvokeRequired)
      {
        return this.Invoke(
          new Func<Fdt.Frame.Ui.IProgressUi>(() =>
          {
            return ShowProgress(dtmId, caption, cancelCallback);
          })) as Fdt.Frame.Ui.IProgressUi;
      }

      OEMFDTContainer.Controls.Project_View.ProgressDialog dlg = new OEMFDTContainer.Controls.Project_View.ProgressDialog();
      dlg.Initialize(dtmId, caption, cancelCallback);
      // Shown modeless and returned, so the caller keeps control and can update or close the
      // progress dialog through IProgressUi.
      dlg.Show();

      return dlg;
    }

		string Runtime.Callbacks.IEnvironmentGui.GetWindowCaption(string dtmID, string defaultCaption, bool defaultCaptionIsApplicationID)
		{
			// Always returns the default caption, whether or not it is flagged as an application
			// id.
			return defaultCaption;
		}

    public bool NotifyUiFunctionFailedToClose(string dtmId,
      Fdt.Dtm.Functions.UiFunction uiFunction, string dtmTag, bool unexpectedError)
    {
      // The label and tag are format items, so a brace in either is shown as it is.
      string messageFormat =
        "Closing the UI failed. An {0}" +
        "error {1}" +
        "ocurred.\n\n" +
        "UI Function: {3}\n" +
        "DTM Tag: {4}" +
        "{2}";

      string caption = "UI Function Failed to Close";

      // For an unexpected error the text asks whether to force closing: Yes returns true, and the
      // default button is No. The other branch fills in the expected wording and shows only an OK
      // button.
      if (unexpectedError)
      {
        messageFormat = string.Format(messageFormat,
          "unexpected ",
          string.Empty,
          "\n\nYou can force closing the UI which may take some moments " +
          "due to timeouts and may leave the DTM, UI and / or application in " +
          "an unstable state.\n\n" +
          "Do you want to force the closure of this user interface?",
          uiFunction.Label, dtmTag);

        DialogResult dlgResult = 
          MessageBox.Show(this, messageFormat, caption,
            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);

        return (dlgResult == DialogResult.Yes);
      }
      else
      {
        messageFormat = string.Format(messageFormat,
          "expected ",
          "- according FDT behavior - ",
          string.Empty,
          uiFunction.Label, dtmTag);

        DialogResult dlgResult = MessageBox.Show(this, messageFormat, caption,
          MessageBoxButtons.OK, MessageBoxIcon.Information);

        return (dlgResult == DialogResult.Yes);
      }
    }

		public Runtime.Callbacks.DTMDialog.ResultMessageEnum ShowDialog(string dtmID, string text, string caption, Runtime.Callbacks.DTMDialog.MessageButtonsEnum buttons, Runtime.Callbacks.DTMDialog.MessageTypeEnum icon, Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum defaultButton, string helpFile, string helpContext)
		{
      MessageBoxButtons theButtons = MessageBoxButtons.OK;
      MessageBoxIcon theIcon = MessageBoxIcon.None;
      MessageBoxDefaultButton theDefault = MessageBoxDefaultButton.Button1;

      // An icon type matched by no case keeps the initial None, so the box shows no icon.
      switch (icon)
      {
        case Runtime.Callbacks.DTMDialog.MessageTypeEnum.Error:
          theIcon = MessageBoxIcon.Stop;
          break;
        case Runtime.Callbacks.DTMDialog.MessageTypeEnum.Information:
          theIcon = MessageBoxIcon.Information;
          break;
        case Runtime.Callbacks.DTMDialog.MessageTypeEnum.Question:
          theIcon = MessageBoxIcon.Question;
          break;
        case Runtime.Callbacks.DTMDialog.MessageTypeEnum.Exclamation:
          theIcon = MessageBoxIcon.Warning;
          break;
      }
      // A button set matched by no case keeps the initial OK.
      switch (buttons)
      {
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.AbortRetryIgnore:
          theButtons = MessageBoxButtons.AbortRetryIgnore;
          break;
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.OK:
          theButtons = MessageBoxButtons.OK;
          break;
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.OKCancel:
          theButtons = MessageBoxButtons.OKCancel;
          break;
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.RetryCancel:
          theButtons = MessageBoxButtons.RetryCancel;
          break;
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.YesNo:
          theButtons = MessageBoxButtons.YesNo;
          break;
        case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.YesNoCancel:
          theButtons = MessageBoxButtons.YesNoCancel;
          break;
      }
      switch (defaultButton)
      {
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.Button1:
          theDefault = MessageBoxDefaultButton.Button1;
          break;
        // For OKCancel and RetryCancel this selects the second button, and for YesNoCancel the
        // third. With any other button set, theDefault keeps its initial Button1.
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.Button2:
          switch (buttons)
          {
            case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.OKCancel:
            case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.RetryCancel:
              theDefault = MessageBoxDefaultButton.Button2;
              break;
            case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.YesNoCancel:
              theDefault = MessageBoxDefaultButton.Button3;
              break;
          }
          break;
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.Button3:
          theDefault = MessageBoxDefaultButton.Button3;
          break;
        // Button4 is mapped to the second button, and ButtonYes and SelectedButton to the first.
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.Button4:
          theDefault = MessageBoxDefaultButton.Button2;
          break;
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.ButtonYes:
          theDefault = MessageBoxDefaultButton.Button1;
          break;
        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.DefaultButton:

					// For DefaultButton, RetryCancel selects Retry. Every other set selects the
					// second button; with plain OK there is no second button.
					switch (buttons)
					{
						case Runtime.Callbacks.DTMDialog.MessageButtonsEnum.RetryCancel:
							theDefault = MessageBoxDefaultButton.Button1;
							break;

						default:
							theDefault = MessageBoxDefaultButton.Button2;
							break;
					}
					break;

        case Runtime.Callbacks.DTMDialog.DefaultMessageButtonsEnum.SelectedButton:
          theDefault = MessageBoxDefaultButton.Button1;
          break;
      }

      DialogResult result = MessageBox.Show(this, text, caption, theButtons,
        theIcon, theDefault);

      // Each WinForms result is mapped to the DTM result of the same name. None and any unlisted
      // result give ResultMessageEnum.None.
      switch (result)
      {
        case DialogResult.Abort:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Abort;
        case DialogResult.Cancel:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Cancel;
        case DialogResult.Ignore:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Ignore;
        case DialogResult.No:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.No;
        case DialogResult.OK:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Ok;
        case DialogResult.Retry:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Retry;
        case DialogResult.Yes:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.Yes;
        case DialogResult.None:
        default:
          return Runtime.Callbacks.DTMDialog.ResultMessageEnum.None;
      }
		}

		#endregion IEnvironment-Methods

		#endregion Methods


    #region IMultiUserEnvironment Members 

    #region Methods

    #region System Methods

    public void OpenProject(Runtime.IFrameProject frameProject, Runtime.IRuntimeFrame container, string projectName, string xmlFunctionTemplate)
    {
      // The cursor is restored in finally, and any exception reaches the caller rather than being
      // shown here.
      Cursor saveCursor = this.Cursor;
      this.Cursor = Cursors.WaitCursor;

      try
      {
        this.Text = projectName;

        this.FrameProject = frameProject;
        // Subscribes before the network view opens the project, so progress and DTM errors raised
        // while opening already reach this dialog.
        RegisterForProjectEvents();

				m_accessModeLabel.Text = FrameProject.DataAccessMode.ToString();
        // Saving is offered for every access mode except ReadOnly.
        m_btnSave.Enabled = (FrameProject.DataAccessMode != DataAccessModeEnum.ReadOnly);

        m_networkViewControl.OpenProject(this, frameProject, container, xmlFunctionTemplate);
      }
      finally
      {
        this.Cursor = saveCursor;
      }
    }

    #endregion System Methods

    #endregion Methods


    #region Event Handling

    private void ProjectViewDialog_Closing(Object sender, System.ComponentModel.CancelEventArgs eventArgs)
    {
      Cursor saveCursor = this.Cursor;

      try
      {
        // The network view decides whether the project may close. If it refuses, Cancel keeps the
        // form open and the event subscriptions stay in place.
        bool closeAll = this.m_networkViewControl.CloseProject();

        if (closeAll)
        {
          UnregisterFromProjectEvents();
        }
        else
        {
          eventArgs.Cancel = true;
        }
      }
      catch (Exception exc)
      {
        // An exception is shown and Cancel is left as it was, so it does not by itself stop the
        // form from closing.
        LogEntryPointError(exc, System.Reflection.MethodBase.GetCurrentMethod());
      }
      finally
      {
        this.Cursor = saveCursor;
      }
    }

    #endregion Event Handling


    #region Events

    public event EventHandler ProjectSaved;

    private void OnProjectSaved()
    {
      // Raises only when at least one handler is attached, and passes this dialog as the sender.
      if (this.ProjectSaved != null)
      {
        this.ProjectSaved(this, EventArgs.Empty);
      }
    }

    #endregion Events

    #endregion IMultiUserEnvironment Members 

    #endregion Class IEnvironment


    #region Fields

    /// <summary>
    /// Supplies the database and communication channels that this dialog forwards rather than
    /// providing itself.
    /// </summary>
    private Runtime.Callbacks.IEnvironment m_mainEnvironment;
    private NetworkViewControl m_networkViewControl;
    private System.Windows.Forms.Button m_btnSave;
    private System.Windows.Forms.Button m_btnClose;
    private System.Windows.Forms.ProgressBar m_progressBar;
    private System.Windows.Forms.Label m_progressLabel;
    private System.Diagnostics.EventLog m_eventLog;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label m_accessModeLabel;
    /// <summary>
    /// Its initializer is replaced by the constructor argument before any window can be opened.
    /// </summary>
    private bool m_useExtendedWindows = true;

    #endregion Fields

  }

  #region ProjectProperties

  /// <summary>
  /// Holds a project description as an array of strings.
  /// </summary>
  public class ProjectProperties
  {
    #region Constructors

    public ProjectProperties(string[] projectDescription)
    {
      // Stores the reference that was passed, so the caller and this object share one array.
      this.ProjectDescription = projectDescription;
    }

    #endregion Constructors


    #region Properties

    public string[] ProjectDescription
    {
      get
      {
        return this.m_projectDescription;
      }

      set
      {
        this.m_projectDescription = value;
      }
    }

    #endregion Properties


    #region Fields

    private string[] m_projectDescription;

    #endregion Fields
  }

  #endregion ProjectProperties
}

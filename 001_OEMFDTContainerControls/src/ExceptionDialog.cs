/*
 * Reports exceptions to the user either as a plain message box or as a custom modal form. The
 * static Show entry point maps runtime frame exceptions to a resource key and shows a localized
 * message box for any recognised type. All other exceptions, and frame exceptions that map only to
 * the general key, open an ExceptionDialog instead. That form flattens the exception and its inner
 * exceptions into a list and shows the outermost message at the top. In a collapsible details
 * panel the user can page through each level's message and trimmed stack trace, or copy the whole
 * chain as text; a one-shot additional message and a dialog icon are kept in static fields shared
 * by all calls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using OEMFDTContainer.Runtime.Exceptions;


namespace OEMFDTContainer.Controls
{
	public class ExceptionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnPrevious;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TextBox lblDescription;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TextBox lblCallStack;
		private System.Windows.Forms.Button btnCopyToClipboard;
		private System.Windows.Forms.Label lblTopmostException;
		private System.Windows.Forms.Button btnMoreInfo;
		private System.Windows.Forms.ImageList toggleButtonImageList;
		private System.Windows.Forms.Panel moreInfoPanel;
		private System.Windows.Forms.PictureBox pictureBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// True while the details panel is collapsed, meaning the next toggle will expand it; the
		/// constructor's first ToggleMoreInfo call sets it to true.
		/// </summary>
		private bool m_moreInfo;
		private string m_lessInfoButtonText;
		private string m_moreInfoButtonText;

		/// <summary>
		/// Outermost exception first, followed by each InnerException in turn; filled by
		/// SetException.
		/// </summary>
		private ArrayList Exceptions;		
		/// <summary>
		/// Position in Exceptions of the level being shown, or -1 when the list is empty; the
		/// navigation handlers keep it within 0..Count-1.
		/// </summary>
		private int Index = -1;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionDialog));
			this.btnPrevious = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.lblDescription = new System.Windows.Forms.TextBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.lblCallStack = new System.Windows.Forms.TextBox();
			this.btnCopyToClipboard = new System.Windows.Forms.Button();
			this.lblTopmostException = new System.Windows.Forms.Label();
			this.btnMoreInfo = new System.Windows.Forms.Button();
			this.toggleButtonImageList = new System.Windows.Forms.ImageList(this.components);
			this.moreInfoPanel = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.moreInfoPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnPrevious
			// 
			resources.ApplyResources(this.btnPrevious, "btnPrevious");
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
			// 
			// btnNext
			// 
			resources.ApplyResources(this.btnNext, "btnNext");
			this.btnNext.Name = "btnNext";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tabPage1
			// 
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Controls.Add(this.lblDescription);
			this.tabPage1.Name = "tabPage1";
			// 
			// lblDescription
			// 
			this.lblDescription.AcceptsReturn = true;
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.BackColor = System.Drawing.SystemColors.Window;
			this.lblDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblDescription.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.ReadOnly = true;
			// 
			// tabPage2
			// 
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Controls.Add(this.lblCallStack);
			this.tabPage2.Name = "tabPage2";
			// 
			// lblCallStack
			// 
			this.lblCallStack.AcceptsReturn = true;
			resources.ApplyResources(this.lblCallStack, "lblCallStack");
			this.lblCallStack.BackColor = System.Drawing.SystemColors.Window;
			this.lblCallStack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblCallStack.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblCallStack.Name = "lblCallStack";
			this.lblCallStack.ReadOnly = true;
			// 
			// btnCopyToClipboard
			// 
			resources.ApplyResources(this.btnCopyToClipboard, "btnCopyToClipboard");
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			// 
			// lblTopmostException
			// 
			resources.ApplyResources(this.lblTopmostException, "lblTopmostException");
			this.lblTopmostException.Name = "lblTopmostException";
			// 
			// btnMoreInfo
			// 
			resources.ApplyResources(this.btnMoreInfo, "btnMoreInfo");
			this.btnMoreInfo.ImageList = this.toggleButtonImageList;
			this.btnMoreInfo.Name = "btnMoreInfo";
			this.btnMoreInfo.Click += new System.EventHandler(this.btnMoreInfo_Click);
			// 
			// toggleButtonImageList
			// 
			this.toggleButtonImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toggleButtonImageList.ImageStream")));
			this.toggleButtonImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.toggleButtonImageList.Images.SetKeyName(0, "");
			this.toggleButtonImageList.Images.SetKeyName(1, "");
			// 
			// moreInfoPanel
			// 
			resources.ApplyResources(this.moreInfoPanel, "moreInfoPanel");
			this.moreInfoPanel.Controls.Add(this.btnNext);
			this.moreInfoPanel.Controls.Add(this.btnPrevious);
			this.moreInfoPanel.Controls.Add(this.tabControl1);
			this.moreInfoPanel.Controls.Add(this.btnCopyToClipboard);
			this.moreInfoPanel.Name = "moreInfoPanel";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// ExceptionDialog
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.moreInfoPanel);
			this.Controls.Add(this.btnMoreInfo);
			this.Controls.Add(this.lblTopmostException);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExceptionDialog";
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.moreInfoPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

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

		#region Properties
		public static string AdditionalMessage
		{
			set	
			{
				// Null is stored as an empty string so that Show can test Length without a null
				// check.
				m_additionalMessage = value==null ? string.Empty : value;
			}
		}
		#endregion

		#region Methods
		public static DialogResult Show(Exception exception)
		{
			return Show(exception, null);
		}

		/// <summary>
		/// Example: a DBAdapterRecordLockException maps to the key RecordLock, so its resource text
		/// plus any additional message is shown in an OK box with an asterisk icon. A frame
		/// exception mapping to General, or any non-frame exception, reaches the dialog below,
		/// carrying the General text in the first case and an empty message in the second. A null
		/// owner shows the window without a parent.
		/// </summary>
		public static DialogResult Show(Exception exception, IWin32Window owner)
		{
			// Stays empty for non-frame exceptions, which makes SetException show only the
			// exception's own message.
			string message = string.Empty;

			// RuntimeFrameExceptions can be handled by MessageBox
			//
			if (exception is Runtime.Exceptions.RuntimeFrameException)
			{
				// Based on the exception type get the required error message
				//
				string baseName = "OEMFDTContainer.Controls.Resources.Exceptions";
				ResourceManager manager = new ResourceManager(baseName, Assembly.GetExecutingAssembly());
				{
					MessageBoxIcon icon = MessageBoxIcon.Asterisk;
					MessageBoxButtons buttons = MessageBoxButtons.OK; 

					string caption = UtilityManager.LoadString("ProductName");								
					string baseKey = GetExceptionKey(exception);						

					// Get the error message
					// 
					message = manager.GetString(baseKey);				

					// Add the additional message (if available)
					// 
					if (m_additionalMessage.Length > 0)
					{
						// The additional message is consumed here so it is attached to one report
						// only; it is left in place when the exception is not a frame exception.
						message = new StringBuilder(message).Append("\n\n").Append(m_additionalMessage).ToString();
						m_additionalMessage = string.Empty;
					}
				
					// If it is a known Exception, show a standard MessageBox and return immediately
					//
					if (baseKey != "General")
					{
						if (owner == null)
						{
							return MessageBox.Show(message, caption, buttons, icon);					
						}
						else
						{
							return MessageBox.Show(owner, message, caption, buttons, icon);					
						}
					}
				}
			}
			
			// The using block disposes the form once the modal loop returns and its result has
			// been read.
			using (ExceptionDialog dlg = new ExceptionDialog())
			{
				dlg.SetException(message, exception);
				if (owner == null)
				{
					return dlg.ShowDialog();
				}
				else
				{
					return dlg.ShowDialog(owner);
				}
			}
		}

		#region Private Methods

		/// <summary>
		/// Private constructor
		/// </summary>
		private ExceptionDialog()
		{
			InitializeComponent();						
			m_moreInfo = false;

			Exceptions = new ArrayList();

			// Set exception dialog icon
			//
			if (m_dialogIcon != null)
			{
				// The static icon applies to every dialog created after SetDialogIcon was called.
				Icon = m_dialogIcon;
			}

			m_lessInfoButtonText = UtilityManager.LoadString("ExceptionDialog_LessInfo");
			m_moreInfoButtonText = UtilityManager.LoadString("ExceptionDialog_MoreInfo");

			// With m_moreInfo false this runs the collapse branch, so the form opens shrunk by the
			// panel's height with the details hidden.
			ToggleMoreInfo();
		}

		protected override void OnActivated(EventArgs args)
		{
			// Refreshes the current level every time the form is activated, which also fills the
			// text boxes on first display since SetException only loads the list.
			if (Index != -1)
			{
				Exception ex = (Exception)Exceptions[Index];
				DisplayException(ex);
			}
		}

		protected void DisplayException(Exception ex)
		{
			lblCallStack.Clear();
			lblDescription.Clear();

			// Splitting on line feeds lets the multi-line text box show each message line
			// separately.
			string[] lines = ex.Message.Split('\n');
			lblDescription.Lines = lines;

			if (ex != null && ex.StackTrace != null)
			{
				lines = ex.StackTrace.Split('\n');	
				
				for (int i=lines.GetLowerBound(0); i<=lines.GetUpperBound(0); i++)
				{
					char[] trimChar = {' '};

					// Trim the line
					//
					lines[i] = lines[i].TrimStart(trimChar);

					// Remove lines starting with 'at'.
					//
					if (lines[i].StartsWith("at"))
					{
						// Example: the frame line '   at Foo.Bar()' becomes 'Foo.Bar()' after the
						// first trim, the removal of the two-letter prefix and the second trim.
						lines[i] = lines[i].Substring(2);	
					}
					lines[i] = lines[i].TrimStart(trimChar);
				}
				lblCallStack.Lines = lines;
			}
		}

		#endregion

		#region UI Event Handlers
		private void btnMoreInfo_Click(object sender, EventArgs eventArgs)
		{
			try
			{
				ToggleMoreInfo();
			}
			catch (Exception ex)
			{
				UtilityManager.LogEntryPointError(ex, this);
			}
		}

		private void btnPrevious_Click(object sender, EventArgs e)
		{
			// Stops at the outermost exception; there is no wrap-around.
			if (Index > 0)
			{
				--Index;
				Exception ex = (Exception)Exceptions[Index];
				DisplayException(ex);
			}
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			// With an empty list Count - 1 is -1, so nothing happens; otherwise this stops at the
			// innermost exception.
			if (Index < Exceptions.Count - 1)
			{
				++Index;
				Exception ex = (Exception)Exceptions[Index];
				DisplayException(ex);
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			char sep1 = Convert.ToChar(13);
			char sep2 = Convert.ToChar(10);

			// CR LF pair used as the line break throughout the clipboard text.
			string separator = new StringBuilder().Append(sep1).Append(sep2).ToString();
			StringBuilder str = new StringBuilder();

			for (int i=0; i<Exceptions.Count; i++)
			{
				Exception ex = (Exception)Exceptions[i];
				// Level 0 is the outermost exception, matching the order in Exceptions.
				str.Append("Level: ").Append(i).Append(separator)
					.Append("==========").Append(separator)
					.Append("[Description]").Append(separator)
					.Append(separator)
					.Append(ex.Message).Append(separator)
					.Append(separator)
					.Append("[Stack Trace]").Append(separator)
					.Append(separator)
					.Append(ex.StackTrace).Append(separator)
					.Append(separator);
			}

			// Set Clipboard.
			// 
			Clipboard.SetDataObject(str.ToString(), true);
		}
		#endregion		

		private void ToggleMoreInfo()
		{
			// Layout is suspended while the form height and panel visibility change together, and
			// resumed in finally so a failure cannot leave it suspended.
			this.SuspendLayout();
			try
			{
				if (m_moreInfo) 
				{
					Size newFormSize = Size;
					// Growing and shrinking by the same panel height keeps the form size
					// consistent across repeated toggles.
					newFormSize.Height += moreInfoPanel.Size.Height;
					Size = newFormSize;

					moreInfoPanel.Visible = true;
					btnMoreInfo.Text= m_lessInfoButtonText;
					btnMoreInfo.ImageIndex = 0;

					m_moreInfo = false;
				}			
				else
				{
					Size newFormSize = Size;
					newFormSize.Height -= moreInfoPanel.Size.Height;
					Size = newFormSize;

					moreInfoPanel.Visible = false;
					btnMoreInfo.Text = m_moreInfoButtonText;
					btnMoreInfo.ImageIndex = 1;
					
					m_moreInfo = true;
				}	
			}
			finally 
			{
				this.ResumeLayout();
			}
		}

		private void SetException(string message, Exception ex)
		{
			// Don't display the additional message in the Detail/More-Info
			// part of the Exception dialog. Set to lblTopmostException.
			//
			if (message != string.Empty)
			{
				// The caller's message sits above the exception's own message, separated by a
				// blank line, only in the top label and not in the per-level details.
				lblTopmostException.Text = new StringBuilder(message).Append("\n\n").Append(ex.Message).ToString();
			}
			else
			{
				lblTopmostException.Text = ex.Message;
			}

			Exceptions.Clear();
			Index = -1;

			// Example: an exception with one inner exception gives two entries and Index 0; Index
			// stays -1 only when ex is null.
			while (ex != null) 
			{
				Exceptions.Add(ex);
				ex = ex.InnerException;

				// Set starting Index value.
				//
				Index = 0; 
			}
		}

		/// <summary>
		/// Returns the resource key for a known exception type, or General when none matches; the
		/// first matching test wins, so this order decides the key when an exception passes more
		/// than one type check.
		/// </summary>
		private static string GetExceptionKey(Exception exception)
		{
			// Initial value
			//
			string baseKey = "General";

            if (exception is DBAdapterRecordLockException)
            {
                baseKey = "RecordLock";
            }
			else if (exception is DBAdapterRecordReadException)
			{
				baseKey = "RecordRead";
			}
			else if (exception is DBAdapterRecordWriteException)
			{
				baseKey = "RecordWrite";
			}
			else if (exception is DBAdapterRecordAccessException)
			{
				baseKey = "RecordAccess";
			}
			else if (exception is TopologyValidateAddException)
			{
				baseKey = "ValidateAdd";
			}
			else if (exception is TopologyValidateFitException)
			{
				baseKey = "ValidateFit";
			}
			else if (exception is TopologyValidateRemoveException)
			{
				baseKey = "ValidateRemove";
			}
			else if (exception is TopologyValidateException)
			{
				baseKey = "Validate";
			}
			else if (exception is InvalidDTMStateException)
			{
				baseKey = "InvalidDTMState";
			}
			else if (exception is InvalidDataAccessModeException)
			{
				baseKey = "InvalidDataAccessMode";
			}
			else if (exception is InvalidXMLException)
			{
				baseKey = "InvalidXML";
			}
			else if (exception is DTMScanRequestException)
			{
				baseKey = "ScanRequest";
			}
			else if (exception is DTMFunctionNotSupportedException)
			{
				baseKey = "FunctionNotSupported";
			}
			else if (exception is DTMDeleteException)
			{
				baseKey = "Delete";
			}
			else if (exception is DTMActiveXDisposeException)
			{
				baseKey = "ActiveXDispose";
			}
			else if (exception is DTMDisposeException)
			{
				baseKey = "Dispose";
			}
			else if (exception is DTMDownloadParameterException)
			{
				baseKey = "DownloadParameter";
			}
			else if (exception is DTMUploadParameterException)
			{
				baseKey = "UploadParameter";
			}
			else if (exception is DTMOfflineRequestException)
			{
				baseKey = "OfflineRequest";
			}
			else if (exception is DTMOnlineRequestException)
			{
				baseKey = "OnlineRequest";
			}
			else if (exception is DTMStartException)
			{
				baseKey = "Start";
			}
			else if (exception is DTMNotInstalledException)
			{
				baseKey = "NotInstalled";
			}
			else if (exception is DTMException)
			{
				baseKey = "GeneralDTMError";
			}
		
			// return the value
			//
			return baseKey;
		}

		/// <summary>
		/// Sets the icon for dialogs created afterwards, because the constructor is the only place
		/// it is applied.
		/// </summary>
		public static void SetDialogIcon(Icon dialogIcon)
		{
			m_dialogIcon = dialogIcon;
		}

		#endregion

		#region Member variable declaration
		private static Icon m_dialogIcon = null;
		private static string m_additionalMessage = string.Empty;
		#endregion
	}
}

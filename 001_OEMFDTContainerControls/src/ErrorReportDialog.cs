/*
 * Shows a fixed-size, topmost, screen-centred dialog asking whether an error report may be mailed.
 * Send closes it with DialogResult.OK and Cancel with DialogResult.Cancel, and Enter and Escape
 * press the same buttons through AcceptButton and CancelButton. The two MAPI controls are added to
 * the form hidden and out of the tab order, so they are created along with it but never shown.
 */
using System;
using System.Windows.Forms;
using AxMSMAPI;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Asks the user whether an error report may be mailed, and holds the MAPI session and message
    /// controls Reporter mails it with. OK (Send) confirms, Cancel declines.
    /// </summary>
    public class ErrorReportDialog : Form
    {
        /// <summary>
        /// MAPI session control; Reporter signs on and off with it.
        /// </summary>
        internal AxMAPISession axMAPISession;

        /// <summary>
        /// MAPI message control; Reporter composes and sends the report with it.
        /// </summary>
        internal AxMAPIMessages axMAPIMessage;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ErrorReportDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.axMAPISession = new AxMSMAPI.AxMAPISession();
            this.axMAPIMessage = new AxMSMAPI.AxMAPIMessages();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // axMAPISession
            // 
            this.axMAPISession.Enabled = true;
            this.axMAPISession.Location = new System.Drawing.Point(0, 0);
            this.axMAPISession.Name = "axMAPISession";
            this.axMAPISession.Size = new System.Drawing.Size(32, 32);
            this.axMAPISession.TabStop = false;
            this.axMAPISession.Visible = false;
            // 
            // axMAPIMessage
            // 
            this.axMAPIMessage.Enabled = true;
            this.axMAPIMessage.Location = new System.Drawing.Point(32, 0);
            this.axMAPIMessage.Name = "axMAPIMessage";
            this.axMAPIMessage.Size = new System.Drawing.Size(32, 32);
            this.axMAPIMessage.TabStop = false;
            this.axMAPIMessage.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = System.Drawing.SystemIcons.Error.ToBitmap();
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabStop = false;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(56, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(330, 70);
            this.lblMessage.Text = "An error has occurred. An error report (error description and log files) has been prepared "
                + "and can be sent by e-mail to the support team.\r\n\r\nDo you want to send the error report?";
            // 
            // btnSend
            // 
            this.btnSend.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnSend.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSend.Location = new System.Drawing.Point(210, 92);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(85, 25);
            this.btnSend.TabIndex = 0;
            this.btnSend.Text = "Send";
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(301, 92);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(85, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // ErrorReportDialog
            // 
            this.AcceptButton = this.btnSend;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(398, 129);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.axMAPISession);
            this.Controls.Add(this.axMAPIMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Error Report";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The error icon bitmap comes from ToBitmap in InitializeComponent and is not
                // tracked by components, so it is disposed here. Clearing Image afterwards keeps
                // the picture box from holding a disposed bitmap.
                if (pictureBox1 != null && pictureBox1.Image != null)
                {
                    pictureBox1.Image.Dispose();
                    pictureBox1.Image = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Modal dialog for viewing and editing a project's description text. Callers construct it and then
 * use the ShowDialog overload that takes a read-only flag, the project and a ProjectProperties
 * value passed by ref. The description is loaded into the text box, editing and OK are disabled
 * when either the flag or the project's data access mode says read-only, and the edited lines are
 * written back only when the user closes with OK. A help button, shown only when help exists for
 * this form, and the form's HelpRequested event both open the help topic named after the form.
 */
using System;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;
using System.Drawing;

namespace OEMFDTContainer.Controls
{
    class ProjectPropertiesDialog : Form
    {
          /// <summary>
          /// Constructor.
          /// </summary>
        internal ProjectPropertiesDialog()
        {
            InitializeComponent();
            // The designer size becomes the minimum, so the resizable tool window can grow but not
            // shrink below its initial layout.
            this.MinimumSize = this.Size;
            btnHelp.Visible = UtilityManager.IsHelpAvailableForControl(this);
        }

        private void btnHelp_Click(object sender, EventArgs eventArgs)
        {
            ShowHelp();
        }
        #region Show Help Topic
          /// <summary>
          /// Shows the help page associated with this control
          /// </summary>
        private void ShowHelp()
        {
            try
            {
                // Help is looked up by the form's Name, set to ProjectPropertiesDialog in
                // InitializeComponent; errors are logged rather than thrown out of the UI event.
                UtilityManager.ShowHelp(this.Name);
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, this);
            }
        }
          /// <summary>
          /// Method which gets called when Help Requested is triggered.
          /// </summary>
          /// <param name="sender">Calling object.</param>
          /// <param name="args">Additional event info.</param>
        private void OnHelpRequested(object sender, HelpEventArgs args)
        {
            ShowHelp();
            // Marking the event handled stops it from being passed on to the parent control.
            args.Handled = true;
        }
        #endregion
          /// <summary>
          /// Shows the modal dialog.
          /// </summary>
          /// <param name="readOnly">Determines whether the dialog is in read-only mode.</param>
          /// <param name="frameProject">The project.</param>
          /// <param name="projectProperties">The properties of the current project.</param>
          /// <param name="owner">The owning window.</param>
          /// <returns>The result of the dialog.</returns>
        internal DialogResult ShowDialog(Boolean readOnly, IFrameProject frameProject, 
                                        ref ProjectProperties projectProperties, IWin32Window owner)
        {
            // A null description leaves the text box with its designer content.
            if (projectProperties.ProjectDescription != null)
            {
                commentTextBox.Lines = projectProperties.ProjectDescription;
            }

            bool enableProjectPropertiesDialog = true;
            // Either condition alone disables editing; Cancel stays enabled so the dialog can
            // still be closed.
            if (readOnly == true || frameProject.DataAccessMode == DataAccessModeEnum.ReadOnly)
            {
                enableProjectPropertiesDialog = false;
            }

            btnOK.Enabled = enableProjectPropertiesDialog;
            commentTextBox.Enabled = enableProjectPropertiesDialog;

            // OK and Cancel end the modal loop through the DialogResult values assigned to them in
            // InitializeComponent.
            DialogResult dialogResult = base.ShowDialog(owner);
            if (dialogResult == DialogResult.OK)
            {
                // Assigning through the ref parameter writes into the caller's variable; on Cancel
                // it is left untouched.
                projectProperties.ProjectDescription = commentTextBox.Lines;
            }
            return dialogResult;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectPropertiesDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.commentTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // commentTextBox
            // 
            this.commentTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.commentTextBox, "commentTextBox");
            this.commentTextBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.commentTextBox.Name = "commentTextBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Name = "label1";
            // 
            // ProjectPropertiesDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.commentTextBox);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectPropertiesDialog";
            this.ShowInTaskbar = false;
            this.HelpRequested += new HelpEventHandler(OnHelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox commentTextBox;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
    }
}

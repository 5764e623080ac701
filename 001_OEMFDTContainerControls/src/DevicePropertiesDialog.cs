using System;
using System.Drawing;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Read-only dialog showing a <see cref="DeviceProperties"/>: the device (or block) type, the DTM
    /// handling it and the documents the DTM offers. Created without an item for a catalogue device
    /// type and with the list item for a DTM of the project; the two use different help topics.
    /// </summary>
    public class DevicePropertiesDialog : Form
    {
        #region Constant and Field definitions

        private const int LabelWidth = 110;
        private const int RowHeight = 20;
        private const int RowSpacing = 6;
        private const int GroupMargin = 10;

        /// <summary>
        /// Help subject passed to UtilityManager; it is also the dialog's Name, because help
        /// availability is looked up by control name.
        /// </summary>
        private readonly string m_helpTopic;

        private readonly IDTMListItem m_dtmItem;

        private bool m_readOnly;

        /// <summary>
        /// Whether the documentation group is part of the layout (Control.Visible cannot tell
        /// before the dialog is shown).
        /// </summary>
        private bool m_documentationShown = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the properties of a device type from the catalogue.
        /// </summary>
        public DevicePropertiesDialog()
            : this(null, Resources.VisualControls.Help_DevicePropertiesTopic)
        {
        }

        /// <summary>
        /// Constructor for the properties of a DTM of the project.
        /// </summary>
        /// <param name="dtmItem">The DTM whose properties are shown.</param>
        public DevicePropertiesDialog(IDTMListItem dtmItem)
            : this(dtmItem, Resources.VisualControls.Help_DTMPropertiesTopic)
        {
        }

        private DevicePropertiesDialog(IDTMListItem dtmItem, string helpTopic)
        {
            m_dtmItem = dtmItem;
            m_helpTopic = string.IsNullOrEmpty(helpTopic) ? "DevicePropertiesDialog" : helpTopic;

            InitializeComponent();

            this.Name = m_helpTopic;
            // Hides the help button when no help topic exists for this dialog; OK then takes its
            // place at the right.
            bool helpAvailable = UtilityManager.IsHelpAvailableForControl(this);
            btnHelp.Visible = helpAvailable;
            if (!helpAvailable)
            {
                btnOK.Left = btnHelp.Left;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The DTM given to the constructor; null for a catalogue device type.
        /// </summary>
        public IDTMListItem DtmItem
        {
            get { return m_dtmItem; }
        }

        /// <summary>
        /// Read-only flag of the last ShowDialog. Every field of the dialog is read-only anyway, so
        /// it changes nothing on display.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readOnly; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the modal dialog.
        /// </summary>
        /// <param name="readOnly">Determines whether the dialog is in read-only mode.</param>
        /// <param name="deviceProperties">The properties to show.</param>
        /// <param name="owner">The owning window.</param>
        /// <param name="title">The dialog's caption.</param>
        /// <returns>The result of the dialog.</returns>
        public DialogResult ShowDialog(bool readOnly, DeviceProperties deviceProperties, IWin32Window owner, string title)
        {
            UtilityManager.CheckForNullParameter(deviceProperties, "deviceProperties");

            m_readOnly = readOnly;
            this.Text = title ?? string.Empty;

            FillDeviceGroup(deviceProperties);
            FillDtmGroup(deviceProperties);
            FillDocumentationGroup(deviceProperties.AvailableHelp);

            // Calls Form.ShowDialog directly, because this overload has a different signature.
            return base.ShowDialog(owner);
        }
        #endregion

        #region Filling

        private void FillDeviceGroup(DeviceProperties deviceProperties)
        {
            // A block type manager describes block types, every other DTM device types.
            string caption = deviceProperties.IsBtm ? Resources.VisualControls.Properties_Block : Resources.VisualControls.Properties_Device;
            if (string.IsNullOrEmpty(caption))
            {
                caption = deviceProperties.IsBtm ? "Block" : "Device";
            }
            grpDevice.Text = caption;

            txtDeviceName.Text = deviceProperties.DeviceName ?? string.Empty;
            txtDeviceVendor.Text = deviceProperties.DeviceVendor ?? string.Empty;
            txtDeviceVersion.Text = deviceProperties.DeviceVersion ?? string.Empty;
            txtDeviceDate.Text = deviceProperties.DeviceDate ?? string.Empty;
            txtDeviceClassification.Text = deviceProperties.DeviceClassification ?? string.Empty;
            txtDeviceInformation.Text = deviceProperties.DeviceInformation ?? string.Empty;

            Image oldImage = picDeviceIcon.Image;
            picDeviceIcon.Image = null;
            if (oldImage != null)
            {
                oldImage.Dispose();
            }

            if (deviceProperties.DeviceIcon != null)
            {
                // The icon is optional; one that cannot be drawn leaves the picture empty.
                try
                {
                    picDeviceIcon.Image = deviceProperties.DeviceIcon.ToBitmap();
                }
                catch (Exception)
                {
                    picDeviceIcon.Image = null;
                }
            }
        }

        private void FillDtmGroup(DeviceProperties deviceProperties)
        {
            // The DTM fields stay empty when the DTM could not be asked (see DialogPropertiesManager).
            txtDtmName.Text = deviceProperties.DtmName ?? string.Empty;
            txtDtmVendor.Text = deviceProperties.DtmVendor ?? string.Empty;
            txtDtmVersion.Text = deviceProperties.DtmVersion ?? string.Empty;
            txtDtmDate.Text = deviceProperties.DtmDate ?? string.Empty;
            txtFdtVersion.Text = deviceProperties.FdtVersion ?? string.Empty;
        }

        /// <summary>
        /// Lists the DTM's documents as links; the group is left out, and the dialog shortened,
        /// when there are none.
        /// </summary>
        private void FillDocumentationGroup(HelpInfo[] helpInfos)
        {
            while (pnlDocumentation.Controls.Count > 0)
            {
                // Links of an earlier ShowDialog are removed and disposed.
                pnlDocumentation.Controls[0].Dispose();
            }

            bool hasHelp = helpInfos != null && helpInfos.Length != 0;
            if (hasHelp)
            {
                foreach (HelpInfo helpInfo in helpInfos)
                {
                    if (helpInfo == null)
                    {
                        continue;
                    }

                    var link = new LinkLabel();
                    link.AutoSize = true;
                    link.Text = string.IsNullOrEmpty(helpInfo.Label) ? "?" : helpInfo.Label;
                    link.Tag = helpInfo;
                    link.LinkClicked += new LinkLabelLinkClickedEventHandler(documentationLink_LinkClicked);
                    pnlDocumentation.Controls.Add(link);
                }
            }

            if (m_documentationShown != hasHelp)
            {
                int delta = grpDocumentation.Height + GroupMargin;
                m_documentationShown = hasHelp;
                grpDocumentation.Visible = hasHelp;
                this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + (hasHelp ? delta : -delta));
            }
        }
        #endregion

        #region Event handlers

        private void documentationLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                var helpInfo = (HelpInfo)((Control)sender).Tag;
                if (helpInfo.HandleEvent != null)
                {
                    helpInfo.HandleEvent(sender, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, this);
            }
        }

        private void btnHelp_Click(object sender, EventArgs eventArgs)
        {
            ShowHelp();
        }

        /// <summary>
        /// Method which gets called when Help Requested is triggered.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="args">Additional event info.</param>
        private void OnHelpRequested(object sender, HelpEventArgs args)
        {
            ShowHelp();
            // Marks the request handled so it does not propagate to the parent control.
            args.Handled = true;
        }

        /// <summary>
        /// Shows the help page associated with this dialog.
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                UtilityManager.ShowHelp(m_helpTopic);
            }
            catch (Exception ex)
            {
                UtilityManager.LogEntryPointError(ex, this);
            }
        }
        #endregion

        #region Layout

        private void InitializeComponent()
        {
            this.SuspendLayout();

            int groupWidth = 440;

            // Device (or block) type
            this.grpDevice = new System.Windows.Forms.GroupBox();
            this.grpDevice.Name = "grpDevice";
            this.grpDevice.Location = new System.Drawing.Point(GroupMargin, GroupMargin);
            this.grpDevice.Width = groupWidth;
            this.grpDevice.Text = "Device";
            this.picDeviceIcon = new System.Windows.Forms.PictureBox();
            this.picDeviceIcon.Name = "picDeviceIcon";
            this.picDeviceIcon.Size = new System.Drawing.Size(32, 32);
            this.picDeviceIcon.Location = new System.Drawing.Point(groupWidth - 32 - GroupMargin, 20);
            this.picDeviceIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.grpDevice.Controls.Add(this.picDeviceIcon);
            // The rows leave room for the icon on their right.
            int rowWidth = groupWidth - 32 - 2 * GroupMargin;
            int top = 20;
            this.txtDeviceName = AddRow(this.grpDevice, "Name:", rowWidth, false, ref top);
            this.txtDeviceVendor = AddRow(this.grpDevice, "Vendor:", rowWidth, false, ref top);
            this.txtDeviceVersion = AddRow(this.grpDevice, "Version:", rowWidth, false, ref top);
            this.txtDeviceDate = AddRow(this.grpDevice, "Date:", rowWidth, false, ref top);
            this.txtDeviceClassification = AddRow(this.grpDevice, "Classification:", rowWidth, false, ref top);
            this.txtDeviceInformation = AddRow(this.grpDevice, "Information:", rowWidth, true, ref top);
            this.grpDevice.Height = top + 4;

            // DTM
            this.grpDtm = new System.Windows.Forms.GroupBox();
            this.grpDtm.Name = "grpDtm";
            this.grpDtm.Location = new System.Drawing.Point(GroupMargin, this.grpDevice.Bottom + GroupMargin);
            this.grpDtm.Width = groupWidth;
            this.grpDtm.Text = "DTM";
            top = 20;
            rowWidth = groupWidth - GroupMargin;
            this.txtDtmName = AddRow(this.grpDtm, "Name:", rowWidth, false, ref top);
            this.txtDtmVendor = AddRow(this.grpDtm, "Vendor:", rowWidth, false, ref top);
            this.txtDtmVersion = AddRow(this.grpDtm, "Version:", rowWidth, false, ref top);
            this.txtDtmDate = AddRow(this.grpDtm, "Date:", rowWidth, false, ref top);
            this.txtFdtVersion = AddRow(this.grpDtm, "FDT version:", rowWidth, false, ref top);
            this.grpDtm.Height = top + 4;

            // Documentation offered by the DTM
            this.grpDocumentation = new System.Windows.Forms.GroupBox();
            this.grpDocumentation.Name = "grpDocumentation";
            this.grpDocumentation.Location = new System.Drawing.Point(GroupMargin, this.grpDtm.Bottom + GroupMargin);
            this.grpDocumentation.Size = new System.Drawing.Size(groupWidth, 90);
            this.grpDocumentation.Text = "Documentation";
            this.pnlDocumentation = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlDocumentation.Name = "pnlDocumentation";
            this.pnlDocumentation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDocumentation.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlDocumentation.WrapContents = false;
            this.pnlDocumentation.AutoScroll = true;
            this.grpDocumentation.Controls.Add(this.pnlDocumentation);

            // Buttons
            int buttonTop = this.grpDocumentation.Bottom + GroupMargin;
            this.btnOK = new System.Windows.Forms.Button();
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Size = new System.Drawing.Size(80, 25);
            this.btnOK.Location = new System.Drawing.Point(GroupMargin + groupWidth - 2 * 80 - 6, buttonTop);
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Text = "Help";
            this.btnHelp.Size = new System.Drawing.Size(80, 25);
            this.btnHelp.Location = new System.Drawing.Point(GroupMargin + groupWidth - 80, buttonTop);
            this.btnHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);

            // 
            // DevicePropertiesDialog
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(groupWidth + 2 * GroupMargin, buttonTop + 25 + GroupMargin);
            this.Controls.Add(this.grpDevice);
            this.Controls.Add(this.grpDtm);
            this.Controls.Add(this.grpDocumentation);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DevicePropertiesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.HelpRequested += new HelpEventHandler(OnHelpRequested);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Adds a caption and a read-only text box below <paramref name="top"/> and moves
        /// <paramref name="top"/> past them.
        /// </summary>
        private static TextBox AddRow(Control container, string caption, int rowWidth, bool multiline, ref int top)
        {
            var label = new Label();
            label.Text = caption;
            label.Location = new Point(GroupMargin, top + 3);
            label.Size = new Size(LabelWidth, RowHeight - 3);
            label.AutoEllipsis = true;

            var textBox = new TextBox();
            textBox.ReadOnly = true;
            textBox.Location = new Point(GroupMargin + LabelWidth, top);
            textBox.Width = rowWidth - GroupMargin - LabelWidth;
            if (multiline)
            {
                textBox.Multiline = true;
                textBox.WordWrap = true;
                textBox.ScrollBars = ScrollBars.Vertical;
                textBox.Height = 3 * RowHeight;
            }
            else
            {
                textBox.Height = RowHeight;
            }

            container.Controls.Add(label);
            container.Controls.Add(textBox);
            top += textBox.Height + RowSpacing;
            return textBox;
        }

        private System.Windows.Forms.GroupBox grpDevice;
        private System.Windows.Forms.PictureBox picDeviceIcon;
        private System.Windows.Forms.TextBox txtDeviceName;
        private System.Windows.Forms.TextBox txtDeviceVendor;
        private System.Windows.Forms.TextBox txtDeviceVersion;
        private System.Windows.Forms.TextBox txtDeviceDate;
        private System.Windows.Forms.TextBox txtDeviceClassification;
        private System.Windows.Forms.TextBox txtDeviceInformation;
        private System.Windows.Forms.GroupBox grpDtm;
        private System.Windows.Forms.TextBox txtDtmName;
        private System.Windows.Forms.TextBox txtDtmVendor;
        private System.Windows.Forms.TextBox txtDtmVersion;
        private System.Windows.Forms.TextBox txtDtmDate;
        private System.Windows.Forms.TextBox txtFdtVersion;
        private System.Windows.Forms.GroupBox grpDocumentation;
        private System.Windows.Forms.FlowLayoutPanel pnlDocumentation;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnHelp;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

                // The bitmap was made from the device icon for this dialog only.
                if (picDeviceIcon != null && picDeviceIcon.Image != null)
                {
                    picDeviceIcon.Image.Dispose();
                    picDeviceIcon.Image = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

// Part of the stand-in for the FDT container runtime: the user interfaces of the stand-in DTMs (plain WinForms controls) and the document window of the type documents.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace OEMFDTContainer.Runtime
{
    /// <summary>A user interface of a stand-in DTM, put into a window or dialog of the environment.</summary>
    internal abstract class StandInDtmUi : UserControl
    {
        protected StandInDtmUi(string functionId)
        {
            FunctionId = functionId;
            Size = new Size(380, 260);
        }

        public string FunctionId { get; private set; }
        /// <summary>Shows the DTM's own data (not the device's).</summary>
        public virtual bool ShowsDtmData { get { return false; } }
        /// <summary>Values entered but not applied yet.</summary>
        public virtual bool HasChanges { get { return false; } }
        /// <summary>Reports a failure of the user interface's work (the DTM raises DTMError).</summary>
        public Action<string> Report { get; set; }

        public virtual void Reload()
        {
        }

        protected void CloseWindow(DialogResult result)
        {
            var form = FindForm();
            if (form == null) return;
            if (form.Modal) form.DialogResult = result;
            else form.Close();
        }

        protected Button AddButton(string name, string text, int right, EventHandler click)
        {
            var button = new Button { Name = name, Text = text, Size = new Size(75, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            button.Location = new Point(Width - right, Height - 33);
            button.Click += click;
            Controls.Add(button);
            return button;
        }
    }

    /// <summary>
    /// The parameters (name and value) in a grid whose values can be edited. Apply writes the
    /// changed values back, OK applies and closes, Cancel closes.
    /// </summary>
    internal sealed class StandInParameterEditor : StandInDtmUi
    {
        private readonly bool _dtmData;
        private readonly Func<IDictionary<string, string>> _read;
        private readonly Action<IDictionary<string, string>> _write;
        private readonly DataGridView _grid;
        private IDictionary<string, string> _shown = new Dictionary<string, string>();

        public StandInParameterEditor(string functionId, bool dtmData, Func<IDictionary<string, string>> read, Action<IDictionary<string, string>> write)
            : base(functionId)
        {
            _dtmData = dtmData;
            _read = read;
            _write = write;
            _grid = new DataGridView
            {
                Name = "grid", Location = new Point(8, 8), Size = new Size(Width - 16, Height - 49),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            _grid.Columns.Add("Parameter", "Parameter");
            _grid.Columns.Add("Value", "Value");
            _grid.Columns[0].ReadOnly = true;
            Controls.Add(_grid);
            AddButton("btnCancel", "Cancel", 83, (sender, e) => CloseWindow(DialogResult.Cancel));
            AddButton("btnApply", "Apply", 166, (sender, e) => Apply());
            AddButton("btnOK", "OK", 249, (sender, e) =>
            {
                if (Apply()) CloseWindow(DialogResult.OK);
            });
            Reload();
        }

        public override bool ShowsDtmData { get { return _dtmData; } }

        public override bool HasChanges { get { return Edited().Count > 0; } }

        public override void Reload()
        {
            _shown = _read();
            _grid.Rows.Clear();
            foreach (var value in _shown) _grid.Rows.Add(value.Key, value.Value);
        }

        private bool Apply()
        {
            _grid.EndEdit();
            var edited = Edited();
            if (edited.Count == 0) return true;
            try
            {
                _write(edited);
                foreach (var value in edited) _shown[value.Key] = value.Value;
                return true;
            }
            catch (Exception e)
            {
                if (Report != null) Report("The values could not be written: " + e.Message);
                return false;
            }
        }

        private IDictionary<string, string> Edited()
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (DataGridViewRow row in _grid.Rows)
            {
                var name = (string)row.Cells[0].Value;
                var value = Convert.ToString(row.Cells[1].Value) ?? string.Empty;
                string shown;
                if (name != null && (!_shown.TryGetValue(name, out shown) || shown != value)) result[name] = value;
            }
            return result;
        }
    }

    /// <summary>A read-only list of devices on a bus: address, device, and how each identifies itself.</summary>
    internal sealed class StandInDeviceView : StandInDtmUi
    {
        public StandInDeviceView(string functionId, IEnumerable<StandInDevice> devices)
            : base(functionId)
        {
            var list = new ListView
            {
                Name = "list", View = View.Details, FullRowSelect = true, Location = new Point(8, 8), Size = new Size(Width - 16, Height - 49),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };
            foreach (var column in new[] { "Address", "Device", "Manufacturer", "Device type", "Revision" }) list.Columns.Add(column, 70);
            list.Columns[1].Width = 140;
            foreach (var device in devices)
            {
                list.Items.Add(new ListViewItem(new[]
                {
                    device.Address ?? string.Empty, device.Name, device.ManufacturerId, device.DeviceTypeId, device.HardwareRevision + "/" + device.SoftwareRevision,
                }));
            }
            Controls.Add(list);
            AddButton("btnOK", "OK", 83, (sender, e) => CloseWindow(DialogResult.OK));
        }
    }

    /// <summary>
    /// A document of a device type, shown in a plain window (the stand-in has no documents and no
    /// viewer for them): the data sheet made from the type's catalogue data.
    /// </summary>
    internal sealed class StandInDocument : Form
    {
        private StandInDocument(string label, string document, StandInDtmType type)
        {
            Text = label;
            ClientSize = new Size(420, 300);
            var text = new StringBuilder().Append(document).Append("\r\n\r\n");
            if (type != null)
            {
                text.Append(type.Name).Append(", ").Append(type.Vendor).Append("\r\n").Append(type.Description).Append("\r\n\r\n")
                    .Append("Parameters (default):\r\n");
                foreach (var parameter in type.DefaultParameters()) text.Append("  ").Append(parameter.Key).Append(" (").Append(parameter.Value).Append(")\r\n");
            }
            var box = new TextBox { Name = "text", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = text.ToString() };
            Controls.Add(box);
            Shown += (sender, e) => box.Select(0, 0);
        }

        public static void Open(string label, string document, StandInDtmType type)
        {
            new StandInDocument(label, document, type).Show();
        }
    }
}

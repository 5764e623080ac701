/*
 * Exercises ProjectView with the Host fixture: each test builds a saved three-device plant, finds
 * tree nodes by tag and acts through context menus, double-clicks and the DTM windows that open,
 * then checks the tree, the windows and the DTM's parameters. Host answers modal dialogs from a
 * queue, so every Press or Expect is queued before the action that shows the dialog, in the order
 * the dialogs appear. AllAnswered then waits for the queue to empty and fails on any dialog nobody
 * expected. The helpers find controls by name and require exactly one match, so a window left open
 * can break a later lookup with the same caption.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MELVIRIX.FDConfigurator.Forms;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using Xunit;

/// <summary>Jobs 14, 18-25, 33, 55 and 56: working with one device of a plant in ProjectView, as the example does.</summary>
public class DeviceTests
{
    /// <summary>
    /// Reflection flags for reaching non-public instance members: ListView.OnColumnClick,
    /// Control.OnMouseDown and the private fields _menuCtrl and Wnd.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Full label of the transmitter's tree node while unchanged; tests append "*" for a changed
    /// DTM or " (25%)*" and similar while a transfer runs.
    /// </summary>
    const string Pt = "[HART loop 2] - PT-200 Pressure Transmitter - PT-101";

    /// <summary>The plant (interface, gateway, transmitter on the gateway's second loop), saved: no node is marked changed.</summary>
    static IDTMListItem[] Saved(Host host)
    {
        // Plant returns interface, gateway and transmitter in that order, so tests take index 2
        // for the transmitter.
        var plant = host.Plant(host.NewProject());
        // Saving both the file and the project clears every change mark, so a later "*" on a label
        // comes only from the test's own steps.
        host.Frame.SaveFileAs(host.File("p.sdf"));
        host.View.SaveProject();
        return plant;
    }

    static StandInDtmProxy Proxy(IDTMListItem item)
    {
        // The cast throws if OpenDTM returns another proxy type; the typed proxy gives direct
        // Get/SetParameter access that bypasses the user interface.
        return (StandInDtmProxy)item.OpenDTM();
    }

    /// <summary>The one DTM window with the caption.</summary>
    internal static DtmUI Window(string caption)
    {
        // Single throws on zero or several matches, so each test must close or dispose its windows
        // before opening another with the same caption.
        return Application.OpenForms.OfType<DtmUI>().Single(w => w.Text == caption);
    }

    static T Named<T>(Control owner, string name) where T : Control
    {
        // Find with true searches nested children too; Single requires the name to occur exactly
        // once below the owner.
        return (T)owner.Controls.Find(name, true).Single();
    }

    /// <summary>The values a DTM user interface shows, "name = value".</summary>
    static string[] Values(Control ui)
    {
        // A grid row with cells Damping and 0.5 s becomes "Damping = 0.5 s", the form the
        // Assert.Contains checks use.
        return Named<DataGridView>(ui, "grid").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " = " + r.Cells[1].Value).ToArray();
    }

    internal static void Edit(Control ui, string parameter, string value)
    {
        // Only the cell changes; the value reaches the DTM or device when the window's OK button
        // is pressed.
        Named<DataGridView>(ui, "grid").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == parameter).Cells[1].Value = value;
    }

    internal static void Press(Control ui, string button)
    {
        Named<Button>(ui, button).PerformClick();
        // Pumping lets the click's effects, such as applying values and closing the window, run
        // before the caller asserts.
        Host.Pump();
    }

    static string[] Rows(Control owner, string list)
    {
        // Each item becomes its first two columns joined by " / ", e.g. "DP / PROFIBUS DP";
        // further columns are ignored.
        return Named<ListView>(owner, list).Items.Cast<ListViewItem>().Select(i => string.Join(" / ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(2).Select(s => s.Text))).ToArray();
    }

    [Fact]
    public void GoingOnlineAndOfflineShowsInTheTreeAndNeedsTheDevice()
    {
        // Disposing the host closes the project and fails the test if a queued answer was never
        // used.
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            Host.RightClick(node, "Go Online");
            Assert.Equal(DTMStateEnum.Online, pt.DTMState);
            // Online is shown by a bold italic node font; going offline sets NodeFont back to
            // null.
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, node.NodeFont.Style);
            Host.RightClick(node, "Go Offline");
            Assert.Null(node.NodeFont);

            // No device answers at the address the DTM was given: it stays offline.
            Proxy(pt).SetParameter("PollAddress", "5");
            // The answer is queued before the menu click because the modal message box appears
            // while the click is handled.
            host.Press("OK", "could not go online");
            Host.RightClick(node, "Go Online");
            host.AllAnswered();
            Assert.Equal(DTMStateEnum.Offline, pt.DTMState);
        }
    }

    [Fact]
    public void TransfersShowTheirProgressWriteTheDeviceAndCanBeCancelled()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            // Handlers record the node's label at every progress event, so the asserted sequence
            // shows what the tree displayed during the transfer.
            var events = host.View.FrameProject.DTMs.Events;
            var labels = new List<string>();
            var finished = new List<string>();
            events.DTMProgress += (s, id, percent, message, show) => labels.Add(node.Text);
            events.DTMDownloadFinished += (s, id, success) => finished.Add("download " + success);
            events.DTMUploadFinished += (s, id, success) => finished.Add("upload " + success);
            // Offline the device cannot be read.
            host.Press("OK", "could not be uploaded");
            Host.RightClick(node, "Upload Parameters");
            host.AllAnswered();

            Host.RightClick(node, "Go Online");
            Proxy(pt).SetParameter("Damping", "2 s");
            Host.RightClick(node, "Download Parameters");
            // The node is grey while the transfer runs and black again once it has finished.
            Assert.Equal(Color.Gray, node.ForeColor);
            // Waits up to 5 s for the download-finished event instead of a fixed delay.
            Host.Pump(() => finished.Count == 1);
            // Four progress events at 25, 50, 75 and 100 percent, each label carrying the change
            // mark from the SetParameter call.
            Assert.Equal(new[] { 25, 50, 75, 100 }.Select(p => Pt + " (" + p + "%)*"), labels);
            // After the transfer the percentage is gone but the change mark stays.
            Assert.Equal(Pt + "*", node.Text);
            Assert.Equal(Color.Black, node.ForeColor);

            // The device keeps what was downloaded: an upload brings it back into the DTM.
            Proxy(pt).SetParameter("Damping", "9 s");
            Host.RightClick(node, "Upload Parameters");
            Host.Pump(() => finished.Count == 2);
            Assert.Equal("2 s", Proxy(pt).GetParameter("Damping"));

            Host.RightClick(node, "Download Parameters");
            // Cancelling right after starting the download makes it report failure, the third
            // finished event.
            Host.RightClick(node, "Cancel Upload/Download");
            Host.Pump(() => finished.Count == 3);
            Assert.Equal(new[] { "download True", "upload True", "download False" }, finished);
            // Leaves the device offline before the host is disposed.
            Host.RightClick(node, "Go Offline");
        }
    }

    [Fact]
    public void DoubleClickOpensTheDefaultUserInterfaceWhichChangesTheDtm()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var tree = host.Tree();
            var node = Host.Node(tree, "PT-101");
            var functions = new List<string>();
            // Records the function id of each execution; Configuration is the DTM's id followed by
            // "1", the FunctionId checked further down.
            host.View.beforeExecuteFunction += id => functions.Add(id);
            // The project node has no user interface.
            Host.DoubleClick(tree.Nodes[0]);
            Assert.Empty(Application.OpenForms.OfType<DtmUI>());

            // A second double-click finds the window open.
            Host.DoubleClick(node);
            Host.DoubleClick(node);
            var window = Window("PT-101 - Configuration");
            Assert.Equal(new[] { pt.DTMID + "1", pt.DTMID + "1" }, functions);
            Assert.Contains("Damping = 0.5 s", Values(window.UserInterface));
            Edit(window.UserInterface, "Damping", "1 s");
            // OK applies the edit to the DTM, closes the window and marks the node changed.
            Press(window.UserInterface, "btnOK");
            Assert.True(window.IsDisposed);
            Assert.Equal("1 s", Proxy(pt).GetParameter("Damping"));
            Assert.Equal(Pt + "*", node.Text);
        }
    }

    [Fact]
    public void DeviceMenuOffersTheTemplatesFunctionsTheDtmHas()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            // Without an item RightClick only opens the menu and returns it.
            var items = Host.RightClick(node).MenuItems.Cast<MenuItem>().ToArray();
            // Template entries the DTM has no function for are left out.
            var functions = items.SkipWhile(m => m.Text != "Cancel Upload/Download").Skip(1).TakeWhile(m => m.Text != "Chan&nels...").Where(m => m.Text != "-");
            Assert.Equal(new[] { "&Configuration", "O&nline Parameterize", "Additional Func&tions" }, functions.Select(m => m.Text));
            // The second function, Online Parameterize, is disabled while offline.
            Assert.False(functions.ElementAt(1).Enabled);

            // Online it edits the device's values, not the DTM's.
            Host.RightClick(node, "Go Online");
            Host.RightClick(node, "Online Parameterize");
            var ui = Window("PT-101 - Online Parameterize").UserInterface;
            Edit(ui, "Range", "0..16 bar");
            Press(ui, "btnOK");
            // OK wrote the range to the device only; the DTM still holds its own value.
            Assert.Equal("0..10 bar", Proxy(pt).GetParameter("Range"));
            Host.RightClick(node, "Online Parameterize");
            ui = Window("PT-101 - Online Parameterize").UserInterface;
            // Reopening reads from the device, which now reports the edited range.
            Assert.Contains("Range = 0..16 bar", Values(ui));
            Press(ui, "btnCancel");
            Host.RightClick(node, "Go Offline");
        }
    }

    [Fact]
    public void ChannelsShowTheirProtocolsAndRunTheChannelFunctions()
    {
        using (var host = new Host())
        {
            // The return value is unused; this test works on the interface node.
            Saved(host);
            var node = Host.Node(host.Tree(), "CommDPH-101");
            Host.RightClick(node, "Go Online");
            // Filled inside the modal dialog's handler and asserted after AllAnswered.
            string[] rows = null, byHeader = null;
            host.Expect<DTMChannelDisplayDialog>(d => true, d =>
            {
                rows = Rows(d, "m_channelList");
                // A click on the column header sorts the other way, the next one back.
                var header = typeof(ListView).GetMethod("OnColumnClick", Hidden);
                // The first header click reverses the order, captured in byHeader; the second
                // restores it.
                header.Invoke(Named<ListView>(d, "m_channelList"), new object[] { new ColumnClickEventArgs(0) });
                byHeader = Rows(d, "m_channelList");
                header.Invoke(Named<ListView>(d, "m_channelList"), new object[] { new ColumnClickEventArgs(0) });
                // The right click shows the channel's function menu and waits in it (Mono) until one is chosen.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    // The menu is held by the dialog's private menu control, reached through
                    // reflection.
                    var menu = ((DTMFunctionMenuCtrl)typeof(DTMChannelDisplayDialog).GetField("_menuCtrl", Hidden).GetValue(d)).DTMFunctionMenu;
                    menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Diagnosis").PerformClick();
                    ((Control)typeof(Menu).GetField("Wnd", Hidden).GetValue(menu)).Hide();
                };
                timer.Start();
                var list = Named<ListView>(d, "m_channelList");
                var first = list.Items[0].Bounds;
                // A right button press 2 px inside the first row's bounds selects that channel and
                // opens its function menu.
                typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Right, 1, first.X + 2, first.Y + 2, 0) });
            });
            Host.RightClick(node, "Channels...");
            host.AllAnswered();
            Assert.Equal(new[] { "DP / PROFIBUS DP", "HART / HART" }, rows);
            // Enumerable.Reverse of the unsorted rows equals the header-sorted order.
            Assert.Equal(rows.Reverse(), byHeader);
            var live = Window("CommDPH-101 - Diagnosis").UserInterface;
            // The Diagnosis window lists the devices found on the bus as "address / type".
            Assert.Equal(new[] { "3 / DP/HART Gateway", "4 / RIO-8 Remote I/O Station", "12 / FM-10 Flow Meter" }, Rows(live, "list"));
            Host.RightClick(node, "Go Offline");
        }
    }

    [Fact]
    public void PropertiesShowTheDeviceTypeAndTheDtmOfBothFdtVersions()
    {
        using (var host = new Host())
        {
            var plant = Saved(host);
            // Adds a second transmitter of the other FDT version on the gateway's first HART loop.
            host.Add(host.View.FrameProject, "TT-30 Temperature Transmitter", plant[1], "HART1");
            var tree = host.Tree();
            var shown = new List<string>();
            // Two answers are queued in order; each closes one Properties dialog, so shown[0]
            // describes PT-101 and shown[1] TT-101.
            host.Expect<DevicePropertiesDialog>(d => true, d =>
            {
                // Texts of the device and DTM group boxes in control order, joined with " | ".
                shown.Add(d.Text + " | " + string.Join(" | ", new[] { "grpDevice", "grpDtm" }.SelectMany(g => Named<GroupBox>(d, g).Controls.OfType<TextBox>()).Select(t => t.Text)));
                d.Close();
            });
            Host.RightClick(Host.Node(tree, "PT-101"), "Properties...");
            host.Expect<DevicePropertiesDialog>(d => true, d =>
            {
                shown.Add(d.Text + " | " + string.Join(" | ", new[] { "grpDevice", "grpDtm" }.SelectMany(g => Named<GroupBox>(d, g).Controls.OfType<TextBox>()).Select(t => t.Text)));
                d.Close();
            });
            Host.RightClick(Host.Node(tree, "TT-101"), "Properties...");
            host.AllAnswered();
            // The TT-101 entry has one empty text box, seen as the doubled separator before its
            // version field.
            Assert.Equal(new[]
            {
                "PT-101 Properties | PT-200 Pressure Transmitter | Alder Instruments | 1.0 | 2024-03-01 | Pressure | HART pressure transmitter, 4-20 mA"
                    + " | Alder Device DTM | Alder Instruments | 1.2.0 | 2024-03-01 | FdtVersion12",
                "TT-101 Properties | TT-30 Temperature Transmitter | Alder Instruments | 1.0 | 2024-03-01 | temperature | HART temperature transmitter for RTD and thermocouple"
                    + " | Alder Device DTM | Alder Instruments | 2.1.0 |  | FdtVersion2",
            }, shown);
        }
    }

    [Fact]
    public void DocumentationOfTheDeviceTypeOpensFromTheMenuAlsoAfterATransfer()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            var finished = false;
            host.View.FrameProject.DTMs.Events.DTMUploadFinished += (s, id, success) => finished = true;
            Host.RightClick(node, "Go Online");
            Host.RightClick(node, "Upload Parameters");
            // The documentation must still be offered after the upload has finished.
            Host.Pump(() => finished);

            Host.RightClick(node, "Documentation>PT-200 Pressure Transmitter manual");
            // Searches all open forms by title since the document window is not a DtmUI.
            var document = Application.OpenForms.Cast<Form>().Single(f => f.Text == "PT-200 Pressure Transmitter manual");
            Assert.Contains("HART pressure transmitter, 4-20 mA", Named<TextBox>(document, "text").Text);
            document.Close();
            Host.RightClick(node, "Go Offline");
        }
    }

    [Fact]
    public void ProjectDescriptionIsKeptWithTheProjectAndReadOnlyWhenTheProjectIs()
    {
        using (var host = new Host())
        {
            host.NewProject("P");
            host.Expect<Form>(f => f.GetType().Name == "ProjectPropertiesDialog", d =>
            {
                Named<TextBox>(d, "commentTextBox").Text = "Boiler house\r\nLine 2";
                Named<Button>(d, "btnOK").PerformClick();
            });
            // Click, not RightClick: the project node's menu item is chosen without the mouse-down
            // that builds a device menu.
            Host.Click(host.Tree().Nodes[0], "Properties...");
            host.AllAnswered();
            host.Frame.SaveFileAs(host.File("p.sdf"));
            host.View.SaveProject();
            // Answers with No the next message box, which comes up while the project is being
            // closed.
            host.Press("No");
            host.View.CloseProject();

            // Reopening read-only is what makes the dialog's OK button disabled.
            host.View.OpenProject(host.Frame.OpenProject("P", DataAccessModeEnum.ReadOnly, host.View), host.Frame);
            string shown = null;
            host.Expect<Form>(f => f.GetType().Name == "ProjectPropertiesDialog", d =>
            {
                shown = string.Join("/", Named<TextBox>(d, "commentTextBox").Lines) + " " + Named<Button>(d, "btnOK").Enabled;
                Named<Button>(d, "btnCancel").PerformClick();
            });
            Host.Click(host.Tree().Nodes[0], "Properties...");
            host.AllAnswered();
            Assert.Equal("Boiler house/Line 2 False", shown);
        }
    }

    /// <summary>
    /// Resolves to a function of the running Mono runtime that replaces the arguments the process
    /// reports as its command line.
    /// </summary>
    [DllImport("__Internal")]
    static extern void mono_runtime_set_main_args(int argc, string[] argv);

    [Fact]
    public void CooperationValuesOfTheCommandLineGoIntoFdt12DtmsAndTheirFilesAreDeleted()
    {
        // A GUID in the name keeps parallel or repeated runs from sharing the file.
        var file = Path.Combine(Path.GetTempPath(), "cooperation-" + Guid.NewGuid().ToString("N") + ".tmp");
        File.WriteAllText(file, "cooperation data");
        // Kept so the finally block can restore the real command line for later tests.
        var args = Environment.GetCommandLineArgs();
        // As if started by another program: FdtContainer.Example.exe p.sdf /Damping "3 s" /Report <file>
        var started = new[] { args[0], "p.sdf", "/Damping", "3 s", "/Report", file };
        mono_runtime_set_main_args(started.Length, started);
        try
        {
            using (var host = new Host())
            {
                var pt = Saved(host)[2];
                var node = Host.Node(host.Tree(), "PT-101");
                Host.DoubleClick(node);
                // The /Damping value from the command line shows in the Configuration window.
                Assert.Contains("Damping = 3 s", Values(Window("PT-101 - Configuration").UserInterface));
                Press(Window("PT-101 - Configuration").UserInterface, "btnCancel");
                Proxy(pt).SetParameter("Damping", "1 s");
                Host.RightClick(node, "Configuration");
                // Running Configuration again applies the cooperation value over the "1 s" set
                // directly.
                Assert.Equal("3 s", Proxy(pt).GetParameter("Damping"));

                // The example deletes the files named by cooperation values when it ends.
                new DTMSetExecuteCooperateParam().DeleteExecuteCooperateFiles();
                Assert.False(File.Exists(file));
            }
        }
        finally
        {
            // Restores the arguments even on failure; File.Delete does nothing if the file is
            // already gone.
            mono_runtime_set_main_args(args.Length, args);
            File.Delete(file);
        }
    }

    [Fact]
    public void ScanAddsTheDevicesFoundAndSaysWhatItFound()
    {
        using (var host = new Host())
        {
            var plant = Saved(host);
            var tree = host.Tree();
            var iface = Host.Node(tree, "CommDPH-101");
            // Offline the scan cannot start, so nothing is found.
            host.Press("OK", "scan request failed");
            host.Press("OK", "No devices were found");
            Host.RightClick(iface, "Scan>All Channels");
            host.AllAnswered();

            Host.RightClick(iface, "Go Online");
            host.Press("OK", "have been added to the project");
            Host.RightClick(iface, "Scan>All Channels");
            host.AllAnswered();
            // The existing gateway has no change mark; every device the scan added carries "*".
            Assert.Equal(new[]
            {
                "[DP master] - DP/HART Gateway - GW-101", "[DP master] - DP/HART Gateway - GW-102*", "[DP master] - FM-10 Flow Meter - FT-101*",
                "[DP master] - RIO-8 Remote I/O Station - RIO-101*", "[HART master] - PT-200 Pressure Transmitter - PT-102*",
            }, iface.Nodes.Cast<TreeNode>().Select(n => n.Text));

            // A scan run again finds the devices again; closing its window cancels it, and a state change then starts no scan.
            using (var catalog = host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null))
            {
                var dtm = Proxy(plant[0]);
                // A scan over the interface DTM's channels, with the main window as owner of its
                // dialogs.
                var scan = new DTMScanExecute(catalog, dtm.CommChannels.Cast<ICommChannelProxy>().ToList(), host.Main);
                dtm.Events.DTMStateChanged += scan.DTMStateHasChanged;
                Assert.Equal(4, scan.ExecuteScan());
                // A repeated scan finds the same four devices.
                Assert.Equal(4, scan.ExecuteScan());
                host.Expect<DTMScanProgressForm>(f => true, f => f.Close());
                // Closing the progress window cancels the scan, which then reports no devices.
                Assert.Equal(0, scan.ExecuteScan());
                // A state change raised by hand; the pumps give any reaction time to run before
                // the next scan is checked.
                scan.DTMStateHasChanged(dtm, dtm.DTMID, DTMStateEnum.Online, null);
                Host.Pump();
                Host.Pump();
                Assert.Equal(4, scan.ExecuteScan());
                // Unsubscribes before the catalogue is disposed.
                dtm.Events.DTMStateChanged -= scan.DTMStateHasChanged;
            }

            // The gateway's second loop holds a transmitter and a device of no installed type.
            var gw = Host.Node(tree, "GW-101");
            Host.RightClick(gw, "Go Online");
            // Kept as an Action because the same channel choice is queued for two scans.
            Action loop2 = () => host.Expect<DTMScanChannelSelectionDialog>(d => true, d =>
            {
                Named<ListView>(d, "m_channelList").Items.Cast<ListViewItem>().Single(i => i.Text == "HART loop 2").Checked = true;
                Named<Button>(d, "btnOK").PerformClick();
            });
            loop2();
            host.Press("OK", "not registered in the DTM catalogue");
            Host.RightClick(gw, "Scan>Select Channels...");
            host.AllAnswered();
            // Only the new transmitter is added; the device of unregistered type is reported and
            // left out.
            Assert.Equal(new[] { Pt, "[HART loop 2] - PT-200 Pressure Transmitter - PT-103*" }, gw.Nodes.Cast<TreeNode>().Select(n => n.Text));

            // A loop with a device online is in use.
            Host.RightClick(Host.Node(tree, "PT-101"), "Go Online");
            loop2();
            host.Press("OK", "finished with errors");
            Host.RightClick(gw, "Scan>Select Channels...");
            host.AllAnswered();
            // A loop with an online device is not scanned, so the gateway keeps its two children.
            Assert.Equal(2, gw.Nodes.Count);
            foreach (var item in host.View.FrameProject.DTMs)
                item.OpenDTM().GoOffline(false);
        }
    }

    [Fact]
    public void ProjectViewHandsTheDtmWindowsToTheApplicationAndShowsItsDialogs()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            Host.RightClick(node, "Go Online");
            string[] rows = null;
            // ProjectView shows the DTM's dialog modally; the answer reads its list and presses
            // OK.
            host.Expect<ActiveXHostWindow>(d => d.Text == "Device Identification", d =>
            {
                rows = Rows(d, "list");
                Named<Button>(d, "btnOK").PerformClick();
            });
            Host.RightClick(node, "Additional Functions>Device Identification");
            host.AllAnswered();
            Assert.Equal(new[] { "0 / PT-200 Pressure Transmitter" }, rows);
            Host.RightClick(node, "Go Offline");

            Host.RightClick(node, "Configuration");
            var window = Window("PT-101 - Configuration");
            // The caption is TagName plus Title, "PT-101 - Configuration"; FunctionId "1" is the
            // Configuration function.
            Assert.Equal(new[] { pt.DTMID, "1", "PT-101", " - Configuration" }, new[] { window.DtmId, window.FunctionId, window.TagName, window.Title });
            // A device whose user interface is open cannot be removed.
            host.Press("OK", "user interfaces is open");
            Host.RightClick(node, "Remove DTM");
            // Removal is refused while the window is open, and the DTM stays.
            host.AllAnswered();
            window.Close();
            // After the window closes, removal asks for confirmation; Yes drops the project from
            // three DTMs to two.
            host.Press("Yes", "remove the selected DTM");
            Host.RightClick(node, "Remove DTM");
            host.AllAnswered();
            Assert.Equal(2, host.View.FrameProject.DTMs.Count());
        }
    }

    [Fact]
    public void DtmMessagesAndCallbacksGoThroughProjectView()
    {
        using (var host = new Host())
        {
            var pt = Saved(host)[2];
            var node = Host.Node(host.Tree(), "PT-101");
            host.Press("OK", "is offline");
            Host.RightClick(node, "Additional Functions>Device Identification");
            host.AllAnswered();
            // Describe formats entries as "type: title | text", so this checks the message box
            // came from the application window.
            Assert.StartsWith("MessageBoxForm: MELVIRIX FD Configurator |", host.Shown.Last());

            // A window that no longer shows the DTM's data is restarted (ProjectView allows it).
            Host.DoubleClick(node);
            var ui = Window("PT-101 - Configuration").UserInterface;
            // Set directly on the DTM; the open window must show it without reopening.
            Proxy(pt).SetParameter("Unit", "psi");
            Assert.Contains("Unit = psi", Values(ui));

            // A window with values not applied stays open, and the project with it: ProjectView does not force it.
            Edit(ui, "Unit", "kPa");
            // Two No answers in order: do not save, and do not close anyway.
            host.Press("No", "save the project");
            host.Press("No", "close the project anyway");
            // The unapplied edit makes closing return Cancel and leaves both window and project
            // open.
            Assert.Equal(ImportExportRequestResult.Cancel, host.View.CloseProject());
            Assert.False(ui.IsDisposed);
            Press(ui, "btnOK");
            Assert.Equal("kPa", Proxy(pt).GetParameter("Unit"));
        }
    }
}

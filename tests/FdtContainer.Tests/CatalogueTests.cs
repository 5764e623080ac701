/*
 * Drives the catalogue controls, the selection, properties, exception and error-report dialogs and
 * the help and reporting services on real shown WinForms controls against the catalogue of a Host.
 * The helpers place a control on a form, find named children anywhere below an owner, read list
 * rows and gather all texts of a control tree, and fetch one catalogue entry by name. Each dialog
 * test first hands host.Expect a callback that works the dialog and closes it, then makes the
 * modal call, which returns only once the dialog is closed, and ends by calling host.AllAnswered.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Exceptions;
using Xunit;

/// <summary>Jobs 8 and 26-32: the catalogue controls, the stand-alone dialogs and the framework services, as the example hosts them.</summary>
public class CatalogueTests
{
    /// <summary>
    /// Docks the control in a 700 by 500 form, shows it and pumps messages so handles, layout and
    /// queued events exist before the caller looks at it; it returns the same control so a call can
    /// be chained.
    /// </summary>
    static T Shown<T>(T control) where T : Control
    {
        var form = new Form { ClientSize = new System.Drawing.Size(700, 500) };
        control.Dock = DockStyle.Fill;
        form.Controls.Add(control);
        form.Show();
        Host.Pump();
        return control;
    }

    /// <summary>
    /// Searches all descendants, not just direct children; Single throws when the name is missing
    /// or occurs twice, so a renamed or duplicated child fails the test here.
    /// </summary>
    static T Find<T>(Control owner, string name) where T : Control
    {
        return (T)owner.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// The texts are sorted so that assertions do not depend on the order in which the control
    /// filled the list.
    /// </summary>
    static string[] Rows(ListView list)
    {
        return list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
    }

    /// <summary>
    /// Recurses through every descendant and joins the texts with " | "; a leaf titled "X" gives "X
    /// | ", because the join of no children is empty, so the result is a flat string to search for
    /// shown values.
    /// </summary>
    static string Texts(Control control)
    {
        return control.Text + " | " + string.Join(" | ", control.Controls.Cast<Control>().Select(Texts));
    }

    /// <summary>
    /// Single demands exactly one catalogue entry with that name, so a missing or duplicate name
    /// fails here rather than later.
    /// </summary>
    static DeviceTypeInfoEntry Entry(Host host, string name)
    {
        return host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null).DeviceTypeQuery("Name = '" + name + "'", "Name").Single();
    }

    [Fact]
    public void QueryTreeListsTheDeviceTypesOfAVendorAndTellsTheSelection()
    {
        using (var host = new Host())
        {
            var control = new QueryTreeCatalogueCtrl();
            IDTMCatalogueControl catalogue = control;
            catalogue.Initialise();
            catalogue.SetDtmCatalogue(host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null));
            Shown(control);
            var tree = Find<TreeView>(control, "m_queryTree");
            var list = Find<ListView>(control, "m_queryResultList");
            Assert.Equal(14, list.Items.Count);

            // The second top-level node is expanded so its children, the vendor names, can be
            // selected.
            var vendors = tree.Nodes[1];
            vendors.Expand();
            tree.SelectedNode = vendors.Nodes.Cast<TreeNode>().Single(n => n.Text == "Alder Instruments");
            Host.Pump();
            Assert.Equal(new[] { "PT-200 Pressure Transmitter", "TT-30 Temperature Transmitter", "VP-3 Valve Positioner" }, Rows(list));

            var selections = 0;
            catalogue.Events.DeviceSelectionChange += (s, e) => selections++;
            // A row that is not yet selected is taken so that setting Selected really changes the
            // selection and raises DeviceSelectionChange.
            var row = list.Items.Cast<ListViewItem>().First(i => !i.Selected);
            row.Selected = true;
            Host.Pump();
            Assert.True(selections > 0);
            Assert.Equal(row.Text, catalogue.GetCurrentlySelectedDevice().Name);

            // Shown before the host hands it a catalogue, it is filled once the catalogue comes.
            IDTMCatalogueControl early = new QueryTreeCatalogueCtrl();
            early.Initialise();
            // An exception thrown in an event handler while messages are pumped goes to
            // Application.ThreadException rather than to the test, so it is recorded there and
            // Assert.Null can fail on it.
            Exception thrown = null;
            System.Threading.ThreadExceptionEventHandler record = (s, e) => thrown = e.Exception;
            Application.ThreadException += record;
            Shown((Control)early);
            Application.ThreadException -= record;
            Assert.Null(thrown);
            early.SetDtmCatalogue(host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null));
            Assert.Equal(14, Find<ListView>((Control)early, "m_queryResultList").Items.Count);
        }
    }

    [Fact]
    public void QueryComboFillsTheTreeAndTheListOfEachQuery()
    {
        using (var host = new Host())
        {
            var control = Shown(new DTMCatalogCtrl());
            // The catalogue is handed over before FillQueryType, which fills the query combo and
            // the tree from it.
            control.SetDataControl(host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null), null, null);
            control.FillQueryType();
            var tree = Find<TreeView>(control, "m_treeSelection");
            var list = Find<ListView>(control, "m_listViewDeviceType");
            Assert.Contains("Communication", tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Device");
            Host.Pump();
            Assert.Contains("PT-200 Pressure Transmitter", Rows(list));

            // Choosing the second query rebuilds the tree, which must then hold a vendor name.
            Find<ComboBox>(control, "m_comboBoxQuery").SelectedIndex = 1;
            Host.Pump();
            Assert.Contains("Voltaris Energy", tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
        }
    }

    [Fact]
    public void CatalogueEntryDroppedOnADeviceIsAddedUnderIt()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            host.Add(project, "DP/HART Interface");
            var tree = host.Tree();
            var target = Host.Node(tree, "CommDPH-101");
            // A point 2 pixels inside the target node, turned into screen coordinates because
            // DragEventArgs carries screen positions.
            var at = tree.PointToScreen(new System.Drawing.Point(target.Bounds.X + 2, target.Bounds.Y + 2));
            var data = new DataObject("TypeInfoProvider", TypeInfoProvider.Create(Entry(host, "PT-200 Pressure Transmitter")));
            var args = new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.All, DragDropEffects.None);
            // OnDragOver and OnDragDrop are protected, so they are called through reflection to
            // simulate a drag without a mouse; DragOver must first set the effect to Copy for the
            // drop to count.
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(Control).GetMethod("OnDragOver", hidden).Invoke(tree, new object[] { args });
            Assert.Equal(DragDropEffects.Copy, args.Effect);
            typeof(Control).GetMethod("OnDragDrop", hidden).Invoke(tree, new object[] { args });
            Host.Pump();
            Assert.Equal("[HART master] - PT-200 Pressure Transmitter - PT-101*", target.Nodes.Cast<TreeNode>().Single().Text);
        }
    }

    [Fact]
    public void SelectionDialogWantsAnOwnerAndARowAndOffersHelpOnlyWithHelpData()
    {
        using (var host = new Host())
        {
            var catalog = host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null);
            // Without an owner window ShowDialog must throw.
            Assert.Throws<InvalidOperationException>(() => new DTMSelectionDialog(catalog).ShowDialog());

            // The help data must name a file that exists, so an empty page is written first.
            var help = host.File("help.html");
            File.WriteAllText(help, "<html/>");
            var map = new HelpMap();
            UtilityManager.SetHelpData(help, map);
            try
            {
                bool okWithoutRow = true, helpShown = false;
                // Deselects every row inside the open dialog to check that OK is disabled without
                // a selection, and that Help is visible while the map gives a topic.
                host.Expect<DTMSelectionDialog>(d => true, d =>
                {
                    foreach (ListViewItem item in Find<ListView>(d, "m_dtmListView").Items)
                        item.Selected = false;
                    Host.Pump();
                    okWithoutRow = Find<Button>(d, "btnOK").Enabled;
                    helpShown = Find<Button>(d, "btnHelp").Visible;
                    Find<Button>(d, "btnCancel").PerformClick();
                });
                Assert.Equal(DialogResult.Cancel, new DTMSelectionDialog(catalog).ShowDialog(null, host.Main));
                host.AllAnswered();
                Assert.False(okWithoutRow);
                Assert.True(helpShown);

                // With a null topic the map gives no context id for the dialog, so the second
                // showing must hide the Help button.
                map.Topic = null;
                host.Expect<DTMSelectionDialog>(d => true, d =>
                {
                    helpShown = Find<Button>(d, "btnHelp").Visible;
                    Find<Button>(d, "btnCancel").PerformClick();
                });
                new DTMSelectionDialog(catalog).ShowDialog(null, host.Main);
                host.AllAnswered();
                Assert.False(helpShown);
            }
            finally
            {
                // The help data is static, so it is cleared in finally to keep it from leaking
                // into other tests even when an assertion fails.
                UtilityManager.SetHelpData(null, null);
            }
        }
    }

    /// <summary>
    /// Returns Topic only for the object type "DTMSelectionDialog" and null for any other;
    /// SetContextId ignores what it is given.
    /// </summary>
    class HelpMap : IHelpContextMap
    {
        public string Topic = "selection";
        public string GetContextId(string objectType) { return objectType == "DTMSelectionDialog" ? Topic : null; }
        public void SetContextId(string objectType, string contextID) { }
    }

    [Fact]
    public void DeviceTypePropertiesShowTheCatalogueEntry()
    {
        using (var host = new Host())
        {
            string shown = null;
            host.Expect<DevicePropertiesDialog>(d => true, d =>
            {
                shown = Texts(d);
                d.Close();
            });
            ((IPropertiesManager)new DialogPropertiesManager()).DisplayDeviceProperties(true, Entry(host, "TT-30 Temperature Transmitter"), host.Main);
            host.AllAnswered();
            // The trailing space lets the title be followed by either the separator that Texts
            // adds or further words.
            Assert.StartsWith("TT-30 Temperature Transmitter ", shown);
            Assert.Contains("Alder Instruments", shown);
        }
    }

    [Fact]
    public void ExceptionsShowEachLevelOrAPlainMessageForKnownRuntimeErrors()
    {
        using (var host = new Host())
        {
            string[] levels = null;
            string copied = null;
            host.Expect<ExceptionDialog>(d => true, d =>
            {
                var description = Find<TextBox>(d, "lblDescription");
                // More Info opens the detail, Next moves to the inner exception and Previous
                // returns, so the recorded levels are the topmost label, the inner description and
                // the outer description again.
                Find<Button>(d, "btnMoreInfo").PerformClick();
                Find<Button>(d, "btnNext").PerformClick();
                var inner = description.Text;
                Find<Button>(d, "btnPrevious").PerformClick();
                levels = new[] { Find<Control>(d, "lblTopmostException").Text, inner, description.Text };
                Find<Button>(d, "btnCopyToClipboard").PerformClick();
                copied = Clipboard.GetText();
                d.Close();
            });
            ExceptionDialog.Show(new InvalidOperationException("Outer failure", new IOException("Inner cause")), host.Main);
            host.AllAnswered();
            Assert.Equal(new[] { "Outer failure", "Inner cause", "Outer failure" }, levels);
            Assert.Contains("Level: 1", copied);
            Assert.Contains("Inner cause", copied);

            // The message box whose text is the RecordLock resource is answered with OK, so a
            // record-lock exception has to show that plain message instead of the exception
            // dialog.
            host.Press("OK", new System.Resources.ResourceManager("OEMFDTContainer.Controls.Resources.Exceptions", typeof(ExceptionDialog).Assembly).GetString("RecordLock"));
            ExceptionDialog.Show(new DBAdapterRecordLockException("locked"), host.Main);
            host.AllAnswered();
        }
    }

    [Fact]
    public void DeclinedErrorReportIsNotMailed()
    {
        using (var host = new Host())
        {
            var reporter = new Reporter(true);
            reporter.SetInformations("Example 1.0", host.File("error.log"));
            host.Expect<ErrorReportDialog>(d => true, d => Find<Button>(d, "btnCancel").PerformClick());
            // Cancelling the report dialog makes Send return false, yet the message must still
            // have been written to the log file.
            Assert.False(reporter.Send("It broke.", new string[0]));
            host.AllAnswered();
            Assert.Contains("It broke.", File.ReadAllText(host.File("error.log")));
        }
    }
}

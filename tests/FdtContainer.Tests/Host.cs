using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MELVIRIX.FDConfigurator.ViewControls;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The application's part as example/MainForm plays it: DBAdapter2 on a temporary folder, the
/// runtime stand-in with a HART environment channel, a shown main window holding ProjectView, which
/// shows the DTM windows it is asked for (ShowDtmUIEvent); projects are opened with it as their environment.
/// Modal dialogs are answered like a user by a timer, in the order the test expects them; any
/// other dialog is closed after a few seconds and makes AllAnswered (and Dispose) fail.
/// </summary>
sealed class Host : IEnvironment, IEnvironmentCommChannels, IDisposable
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "fdtcontainer-tests", Guid.NewGuid().ToString("N"));
    public readonly DBAdapter2 Adapter;
    public readonly RuntimeFrame Frame;
    public readonly Form Main = new Form { ClientSize = new System.Drawing.Size(520, 600) };
    public readonly ProjectView View = new ProjectView { Dock = DockStyle.Fill };
    /// <summary>Every modal window seen: type, title and texts.</summary>
    public readonly List<string> Shown = new List<string>();
    readonly Queue<Func<Form, bool>> _answers = new Queue<Func<Form, bool>>();
    readonly List<string> _unexpected = new List<string>();
    readonly Dictionary<Form, DateTime> _seen = new Dictionary<Form, DateTime>();
    readonly Timer _timer = new Timer { Interval = 50 };

    public Host()
    {
        Directory.CreateDirectory(Folder);
        Adapter = new DBAdapter2(Path.Combine(Folder, "Catalog", "DtmCatalog.xml"));
        Frame = new RuntimeFrame(Adapter, new UserInformation());
        Frame.EnvironmentProtocols.Add(StandInProtocols.Hart);
        Main.Controls.Add(View);
        View.Initialize(this, CultureInfo.InvariantCulture);
        View.ShowDtmUIEvent += dtmUI => { dtmUI.Show(Main); return true; };
        _timer.Tick += (s, e) => AnswerDialogs();
        _timer.Start();
        Main.Show();
        Application.DoEvents();
    }

    public IDBAdapter2 Database { get { return Adapter; } }
    public IEnvironmentGui EnvironmentGui { get { return null; } }
    public IEnvironmentCommChannels EnvironmentCommChannels { get { return this; } }
    public IMultiUserEnvironment MultiUserEnvironment { get { return null; } }
    public IDTMCallbackInterceptor CallbackInterceptor { get { return null; } }
    public IClrExtensionManager ClrExtensionManager { get { return null; } }
    public ICustomBusAddressProvider CustomBusAddressProvider { get { return null; } }

    public string File(string name)
    {
        return Path.Combine(Folder, name);
    }

    /// <summary>The network view's tree inside the window or control (ProjectView's by default).</summary>
    public TreeView Tree(Control owner = null)
    {
        return (TreeView)(owner ?? View).Controls.Find("m_networkView", true).Single();
    }

    /// <summary>A new project opened in ProjectView, as the example's New does.</summary>
    public IFrameProject NewProject(string name = "P")
    {
        var project = Frame.CreateProject(name, View);
        Assert.Equal(ImportExportRequestResult.Success, View.OpenProject(project, Frame));
        return project;
    }

    /// <summary>Adds a DTM of the catalogue's type under the parent (null: the root) as the runtime does, not through the view.</summary>
    public IDTMListItem Add(IFrameProject project, string typeName, IDTMListItem parent = null, string channel = null)
    {
        using (var catalog = Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null))
        {
            var item = project.DTMs.AddDtm(TypeInfoProvider.Create(catalog.DeviceTypeQuery("Name = '" + typeName + "'", "Name").Single()));
            var fdt2 = item as IFdt2DTMListItem;
            if (fdt2 != null) fdt2.WaitForRunningState();
            project.Topology.AddDTM(item.DTMID, parent == null ? null : parent.DTMID, channel, true);
            Pump();
            return item;
        }
    }

    /// <summary>A DP/HART interface with a gateway on its DP channel and a pressure transmitter on the gateway's second HART loop.</summary>
    public IDTMListItem[] Plant(IFrameProject project)
    {
        var iface = Add(project, "DP/HART Interface");
        var gateway = Add(project, "DP/HART Gateway", iface);
        return new[] { iface, gateway, Add(project, "PT-200 Pressure Transmitter", gateway, "HART2") };
    }

    /// <summary>Selects the node and clicks an item of the context menu the view gives it.</summary>
    public static void Click(TreeNode node, string item)
    {
        node.TreeView.SelectedNode = node;
        var menu = node.TreeView.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text.Replace("&", "") == item);
        Assert.True(menu.Enabled && menu.Visible, item + " is not offered");
        menu.PerformClick();
        Pump();
    }

    /// <summary>
    /// Right-clicks the node as a user opens its context menu (the view selects the node and builds
    /// the menu for it), then clicks the item if one is given ("Submenu>Item" inside a submenu).
    /// </summary>
    public static Menu RightClick(TreeNode node, string item = null)
    {
        var tree = node.TreeView;
        typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Right, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0) });
        Menu menu = tree.ContextMenu;
        if (item == null)
            return menu;
        foreach (var text in item.Split('>'))
        {
            menu = menu.MenuItems.Cast<MenuItem>().Single(m => m.Text.Replace("&", "") == text);
            Assert.True(((MenuItem)menu).Enabled && ((MenuItem)menu).Visible, text + " is not offered");
        }
        ((MenuItem)menu).PerformClick();
        Pump();
        return tree.ContextMenu;
    }

    /// <summary>Double-clicks the node: selects it and raises the tree's DoubleClick.</summary>
    public static void DoubleClick(TreeNode node)
    {
        node.TreeView.SelectedNode = node;
        typeof(Control).GetMethod("OnDoubleClick", Hidden).Invoke(node.TreeView, new object[] { EventArgs.Empty });
        Pump();
    }

    /// <summary>Presses a key in the tree: raises its KeyDown as the focused tree does.</summary>
    public static void Key(TreeView tree, Keys key)
    {
        typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(tree, new object[] { new KeyEventArgs(key) });
        Pump();
    }

    /// <summary>Drags the node onto the target and drops it there (with Ctrl: a copy), as the mouse does.</summary>
    public static void Drop(TreeNode source, TreeNode target, bool copy)
    {
        var tree = target.TreeView;
        var at = tree.PointToScreen(new System.Drawing.Point(target.Bounds.X + 2, target.Bounds.Y + 2));
        var args = new DragEventArgs(new DataObject(source), copy ? 8 : 0, at.X, at.Y, DragDropEffects.All, DragDropEffects.None);
        typeof(Control).GetMethod("OnDragOver", Hidden).Invoke(tree, new object[] { args });
        Assert.NotEqual(DragDropEffects.None, args.Effect);
        typeof(Control).GetMethod("OnDragDrop", Hidden).Invoke(tree, new object[] { args });
        Pump();
    }

    /// <summary>Types the text into the label editor open on the node and ends the edit, as Enter does.</summary>
    public static void Type(TreeNode node, string text)
    {
        Pump(() => node.IsEditing);
        ((TextBox)typeof(TreeView).GetField("edit_text_box", Hidden).GetValue(node.TreeView)).Text = text;
        node.EndEdit(false);
        Pump();
    }

    /// <summary>The one tree node whose label contains the text.</summary>
    public static TreeNode Node(TreeView tree, string text)
    {
        return All(tree.Nodes).Single(n => n.Text.Contains(text));
    }

    public static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
    {
        return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
    }

    /// <summary>Runs the message loop for a moment, or until the condition holds (at most 5 s).</summary>
    public static void Pump(Func<bool> until = null)
    {
        var end = DateTime.Now.AddMilliseconds(until == null ? 300 : 5000);
        while (DateTime.Now < end && (until == null || !until()))
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>Answers the next message box (holding the text, if given) with the button.</summary>
    public void Press(string button, string text = null)
    {
        Expect<Form>(f => f.GetType().Name == "MessageBoxForm" && (text == null || Describe(f).Contains(text)),
            f => f.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick());
    }

    /// <summary>In the next list dialog of type T (DTM or channel selection), selects the row starting with the text and presses OK.</summary>
    public void Pick<T>(string row, Func<T, bool> match = null) where T : Form
    {
        Expect(match ?? (f => true), f =>
        {
            var list = (ListView)f.Controls.Find(f is DTMSelectionDialog ? "m_dtmListView" : "m_channelList", true).Single();
            foreach (ListViewItem item in list.Items)
                item.Selected = item.Text.StartsWith(row);
            Assert.Single(list.SelectedItems);
            ((Button)f.Controls.Find("btnOK", true).Single()).PerformClick();
        });
    }

    /// <summary>Acts on the next modal window of type T that matches.</summary>
    public void Expect<T>(Func<T, bool> match, Action<T> act) where T : Form
    {
        _answers.Enqueue(f =>
        {
            var dialog = f as T;
            if (dialog == null || !match(dialog)) return false;
            act(dialog);
            return true;
        });
    }

    /// <summary>Fails when an expected window did not come or an unexpected one did.</summary>
    public void AllAnswered()
    {
        Pump(() => _answers.Count == 0);
        Assert.Empty(_unexpected);
        Assert.Empty(_answers);
    }

    void AnswerDialogs()
    {
        foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
        {
            if (!_seen.ContainsKey(form))
            {
                _seen[form] = DateTime.Now;
                Shown.Add(Describe(form));
            }
            try
            {
                if (_answers.Count > 0 && _answers.Peek()(form))
                {
                    _answers.Dequeue();
                    return;
                }
            }
            catch (Exception e)
            {
                _answers.Dequeue();
                _unexpected.Add(Describe(form) + " -> " + e.Message);
            }
            // Progress windows close by themselves.
            if (!form.GetType().Name.EndsWith("ProgressForm") && DateTime.Now - _seen[form] > TimeSpan.FromSeconds(3))
            {
                _unexpected.Add(Describe(form));
                form.Close();
            }
        }
    }

    static string Describe(Form form)
    {
        // Mono draws a message box's text; it is kept in a field, not in a control.
        var message = form.GetType().GetField("msgbox_text", Hidden);
        var texts = form.Controls.Cast<Control>().Where(c => !(c is Button) && c.Text != "").Select(c => c.Text);
        return form.GetType().Name + ": " + form.Text + " | " + (message != null ? message.GetValue(form) : string.Join(" | ", texts));
    }

    public void Dispose()
    {
        try
        {
            if (((Control)View.NetworkViewControl).Enabled)
            {
                Press("No");
                View.CloseProject();
            }
            foreach (var project in Frame.OpenProjects.ToArray())
                project.DisposeRequest(true);
            AllAnswered();
        }
        finally
        {
            _timer.Stop();
            Main.Dispose();
            try { Adapter.Close(); } catch (Exception) { }
            Adapter.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}

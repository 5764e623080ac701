/*
 * Edits the topology through the network view. The tests check that node text and font follow
 * device state, progress and changes, and cover adding from the Environment node and moving or
 * copying by drag and drop. They also cover copying, cutting and pasting with keys, removal with
 * its question, changing a DTM, and driving the view from code by index paths. Devices are built
 * with Host.Add or Host.Plant, and nodes are found by tag with Host.Node. The checks then compare
 * tree text and the project's DTMs. Node text reads "[channel] - device type - tag", with an
 * asterisk while changes are unsaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using Xunit;

/// <summary>Jobs 4, 6, 9-12 and 17: the topology edited in the network view of ProjectView.</summary>
public class TopologyTests
{
    [Fact]
    public void TreeShowsDeviceStateProgressAndChanges()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            var modem = host.Add(project, "HART Modem");
            var tt = host.Add(project, "TT-30 Temperature Transmitter", modem);
            var tree = host.Tree();
            var node = Host.Node(tree, "TT-101");
            // The node text joins the parent's channel in brackets, the device type and the tag.
            Assert.Equal("[HART] - TT-30 Temperature Transmitter - TT-101", node.Text);

            var proxy = (StandInDtmProxy)tt.OpenDTM();
            proxy.GoOnline(ConnectMode.Normal);
            // An online transmitter is shown bold and italic.
            Assert.Equal(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, node.NodeFont.Style);
            var during = new List<string>();
            // The node text is recorded at each progress event, so the percentage appended during
            // the download can be seen.
            project.DTMs.Events.DTMProgress += (s, id, percent, message, show) => during.Add(node.Text);
            proxy.DownloadParameters();
            // Messages are pumped until the state returns to Online, which ends the download.
            Host.Pump(() => tt.DTMState == DTMStateEnum.Online);
            Assert.Equal("[HART] - TT-30 Temperature Transmitter - TT-101 (100%)", during.Last());
            // Once progress is over, the percentage is gone from the text.
            Assert.Equal("[HART] - TT-30 Temperature Transmitter - TT-101", node.Text);
            proxy.SetParameter("Unit", "K");
            // A changed parameter marks the node unsaved with an asterisk.
            Assert.Equal("[HART] - TT-30 Temperature Transmitter - TT-101*", node.Text);
            proxy.GoOffline(false);
            Assert.Null(node.NodeFont);

            // The device is removed through the project's topology, not through the view, and the
            // tree still drops the node after pumping.
            project.Topology.RemoveDTM(tt.DTMID, modem.DTMID, false);
            Host.Pump();
            Assert.DoesNotContain(Host.All(tree.Nodes), n => n.Text.Contains("TT-101"));
        }
    }

    [Fact]
    public void EnvironmentNodeOffersTheDevicesOfItsProtocols()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            var tree = host.Tree();
            string[] offered = null;
            // This handler runs when the selection dialog opens and records the offered device
            // type names, sorted, before Pick chooses TT-30.
            host.Expect<DTMSelectionDialog>(d => true, d =>
            {
                var list = (ListView)d.Controls.Find("m_dtmListView", true).Single();
                offered = list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
            });
            host.Pick<DTMSelectionDialog>("TT-30");
            Host.Click(Host.Node(tree, "Environment"), "Add DTM...");
            host.AllAnswered();
            // Only the two transmitter types are offered from the Environment node.
            Assert.Equal(new[] { "PT-200 Pressure Transmitter", "TT-30 Temperature Transmitter" }, offered);
            Assert.Equal("TT-101", project.DTMs.Single().TAG);
            // Added without parent and channel, as at the root (job 6).
            Assert.Same(tree.Nodes[0], Host.Node(tree, "TT-101").Parent);
        }
    }

    [Fact]
    public void MovedAndCopiedDevicesFollowInTheTree()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            host.Plant(project);
            host.Add(project, "DP/HART Interface");
            var tree = host.Tree();

            // Dropped without Ctrl: the gateway moves with its transmitter.
            Host.Drop(Host.Node(tree, "GW-101"), Host.Node(tree, "CommDPH-102"), false);
            // CommDPH-102 is the interface added above. CommDPH-101 has no children left after the
            // move.
            Assert.Empty(Host.Node(tree, "CommDPH-101").Nodes);
            var moved = Host.Node(tree, "GW-101");
            Assert.Equal("DP/HART Interface - CommDPH-102", moved.Parent.Text);
            Assert.Equal("[HART loop 2] - PT-200 Pressure Transmitter - PT-101", moved.Nodes.Cast<TreeNode>().Single().Text);

            // Dropped with Ctrl: a copy of the gateway.
            Host.Drop(moved, Host.Node(tree, "CommDPH-101"), true);
            host.AllAnswered();
            // GW-101 is already taken, so the copy is named GW-101_2, and two nodes now contain
            // GW-101.
            Assert.Contains("DP/HART Gateway - GW-101_2", Host.Node(tree, "CommDPH-101").Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal(2, Host.All(tree.Nodes).Count(n => n.Text.Contains("GW-101")));
        }
    }

    [Fact]
    public void DevicesAreCopiedCutAndPastedWithTheKeys()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            host.Plant(project);
            var tree = host.Tree();

            tree.SelectedNode = Host.Node(tree, "PT-101");
            Host.Key(tree, Keys.Control | Keys.C);
            tree.SelectedNode = Host.Node(tree, "GW-101");
            // Pasting onto the gateway asks for a channel, and HART loop 1 is set up as the answer
            // before the key press.
            host.Pick<DTMChannelSelectionDialog>("HART loop 1");
            Host.Key(tree, Keys.Control | Keys.V);
            host.AllAnswered();
            // The copy gets a free TAG and is put into rename mode.
            var copy = Host.Node(tree, "PT-101_2");
            Host.Type(copy, "PT-102");
            Assert.Equal("[HART loop 1] - PT-200 Pressure Transmitter - PT-102*", copy.Text);
            // There are four DTMs: the three from Plant plus the copy.
            Assert.Equal(4, project.DTMs.Count());

            tree.SelectedNode = copy;
            host.Press("Yes", "remove the selected DTM");
            // Cut first asks the remove question, and Yes takes the node out so it can be pasted.
            Host.Key(tree, Keys.Control | Keys.X);
            tree.SelectedNode = Host.Node(tree, "CommDPH-101");
            Host.Key(tree, Keys.Control | Keys.V);
            var pasted = Host.Node(tree, "PT-102");
            // Typing the same tag keeps PT-102. The node lands on the interface's HART master
            // channel.
            Host.Type(pasted, "PT-102");
            Assert.Equal("[HART master] - PT-200 Pressure Transmitter - PT-102*", pasted.Text);
            Assert.Equal("DP/HART Interface - CommDPH-101", pasted.Parent.Text);
            // Cut and paste moves the device, so the count stays at four.
            Assert.Equal(4, project.DTMs.Count());

            // An online device is not copied; a node with children cannot be cut; a device takes nothing pasted.
            tree.SelectedNode = pasted;
            var online = project.DTMs.Single(d => d.TAG == "PT-102").OpenDTM();
            online.GoOnline(ConnectMode.Normal);
            host.Press("OK", "while the DTM is online");
            Host.Key(tree, Keys.Control | Keys.C);
            online.GoOffline(false);
            host.Press("OK", "cannot be cut");
            tree.SelectedNode = Host.Node(tree, "GW-101");
            Host.Key(tree, Keys.Control | Keys.X);
            host.Press("OK", "cannot be pasted here");
            tree.SelectedNode = Host.Node(tree, "PT-101");
            Host.Key(tree, Keys.Control | Keys.V);
            host.AllAnswered();
            // None of the three refused operations changed the tree. Its six nodes are Project,
            // Environment, the interface, the gateway, PT-101 and PT-102.
            Assert.Equal(6, Host.All(tree.Nodes).Count());
        }
    }

    [Fact]
    public void RemovingAskedForTakesTheSubtreeOutOfTheProject()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            // Index 2 of what Plant returns is the item taken online below.
            var pt = host.Plant(project)[2];
            var tree = host.Tree();
            var node = Host.Node(tree, "CommDPH-101");

            host.Press("No", "remove the selected DTM");
            Host.Click(node, "Remove DTM");
            // No declines the question, so all three DTMs stay.
            Assert.Equal(3, project.DTMs.Count());

            // An online device below refuses the removal.
            pt.OpenDTM().GoOnline(ConnectMode.Normal);
            host.Press("OK", "cannot be removed");
            Host.Click(node, "Remove DTM");
            host.AllAnswered();
            Assert.Equal(3, project.DTMs.Count());
            pt.OpenDTM().GoOffline(false);

            host.Press("Yes", "remove the selected DTM");
            Host.Click(node, "Remove DTM");
            Assert.Equal(new[] { "Project", "Environment" }, Host.All(tree.Nodes).Select(n => n.Text));
            Assert.Empty(project.DTMs);
            // Removing the interface takes the gateway and transmitter below it, leaves only the
            // root and Environment, and selects the root.
            Assert.Same(tree.Nodes[0], tree.SelectedNode);
        }
    }

    [Fact]
    public void ChangingADtmReplacesItAndItsChildrenOnTheSameChannel()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            host.Plant(project);
            var tree = host.Tree();

            // The predicate limits this Pick to the dialog titled Change DTM.
            host.Pick<DTMSelectionDialog>("FM-10", d => d.Text == "Change DTM");
            Host.Click(Host.Node(tree, "GW-101"), "Change DTM...");
            host.AllAnswered();
            // The flow meter takes the gateway's place on the same DP master channel, and the
            // transmitter that was below the gateway is gone.
            Assert.Equal("[DP master] - FM-10 Flow Meter - FT-101*", Host.Node(tree, "CommDPH-101").Nodes.Cast<TreeNode>().Single().Text);
            // Only the interface and the new flow meter remain as DTMs.
            Assert.Equal(new[] { "CommDPH-101", "FT-101" }, project.DTMs.Select(d => d.TAG).OrderBy(t => t));
        }
    }

    [Fact]
    public void ViewIsDrivenFromCodeByIndexPaths()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            var nv = host.View.NetworkViewControl;
            var selected = new List<string>();
            // The SelectionChange handler receives a path made of node texts.
            nv.Events.SelectionChange += (s, path) => selected.Add(path);

            host.Pick<DTMSelectionDialog>("HART Modem");
            nv.AddDTM("0");
            host.AllAnswered();
            // Environment is child 0 of the root, so the new modem sits at 0\1 and is selected.
            // The event path for the same node uses texts instead.
            Assert.Equal(@"0\1", nv.SelectedNodePath);
            Assert.Equal(project.DTMs.Single().DTMID, nv.SelectedNode.NodeID);
            Assert.Contains(@"Project\HART Modem - Modem-101", selected);

            using (var catalog = host.Frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null))
                nv.AddDTM(TypeInfoProvider.Create(catalog.DeviceTypeQuery("Name = 'TT-30 Temperature Transmitter'", "Name").Single()), @"0\1");
            Assert.Equal(@"0\1\0", nv.SelectedNodePath);
            nv.EditTag(@"0\1\0");
            Host.Type(Host.Node(host.Tree(), "TT-101"), "TT-7");
            Assert.Contains("TT-7", project.DTMs.Select(d => d.TAG));
            // Ampersands, the menu access-key markers, are stripped before comparing the context
            // menu item texts.
            Assert.Contains("Remove DTM", nv.SelectedNodeContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text.Replace("&", "")));

            host.Press("Yes", "remove the selected DTM");
            nv.RemoveDTM(@"0\1");
            // Removing the modem takes the transmitter with it, and selection goes back to the
            // root at 0.
            Assert.Empty(project.DTMs);
            Assert.Equal("0", nv.SelectedNodePath);

            // The root and the environment node have no TAG and cannot be removed.
            host.Expect<ExceptionDialog>(d => true, d => d.Close());
            host.Expect<ExceptionDialog>(d => true, d => d.Close());
            Assert.Throws<ArgumentException>(() => nv.EditTag("0"));
            Assert.Throws<ArgumentException>(() => nv.RemoveDTM(@"0\0"));
            host.AllAnswered();
        }
    }
}

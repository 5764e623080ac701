/*
 * Runs ProjectView through a project's life. The tests build a topology from the context menu,
 * rename a device, save, and close with the save and force-close questions. They also reopen from
 * the file, refuse a project whose record cannot be read, and name devices by tag in errors and
 * progress. Answers to message boxes and selection dialogs are set up with Press and Pick before
 * the action that opens them, and AllAnswered checks them afterwards. A trailing asterisk on node
 * text marks unsaved changes, and it is gone after SaveProject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MELVIRIX.FDConfigurator.ViewControls;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using Xunit;

/// <summary>Jobs 1-3, 5, 7, 13 and ProjectView's own (50-53, 57-58): a project built, saved, closed and opened again.</summary>
public class ProjectViewTests
{
    [Fact]
    public void DevicesAddedAndRenamedAreSavedAndShownAgainAfterReopening()
    {
        using (var host = new Host())
        {
            string saved = null, caption = null;
            // Both handlers keep the last value raised, so it can be checked after the rename and
            // the save.
            host.View.ProjectSavedEvent += name => saved = name;
            host.View.ChangeDtmUICaptionEvent += (id, tag) => caption = tag;
            host.NewProject("Plant");
            var tree = host.Tree();

            host.Pick<DTMSelectionDialog>("DP/HART Interface");
            // Each Pick comes before the click that opens the dialog it answers.
            Host.Click(tree.Nodes[0], "Add DTM...");
            // The interface has one channel for the gateway (DP), the gateway two for the transmitter.
            host.Pick<DTMSelectionDialog>("DP/HART Gateway");
            Host.Click(Host.Node(tree, "CommDPH-101"), "Add DTM...");
            host.Pick<DTMSelectionDialog>("PT-200");
            // The chosen channel, HART loop 2, becomes the bracketed prefix of the transmitter's
            // node text.
            host.Pick<DTMChannelSelectionDialog>("HART loop 2");
            Host.Click(Host.Node(tree, "GW-101"), "Add DTM...");
            host.AllAnswered();
            // The asterisk marks the new device as unsaved.
            var pt = Host.Node(tree, "[HART loop 2] - PT-200 Pressure Transmitter - PT-101*");

            Host.Click(pt, "Edit Tag");
            Host.Type(pt, "PT-Boiler");
            Assert.Equal("[HART loop 2] - PT-200 Pressure Transmitter - PT-Boiler*", pt.Text);
            // ChangeDtmUICaptionEvent carries the new tag as its second argument.
            Assert.Equal("PT-Boiler", caption);
            Host.Click(pt, "Edit Tag");
            // An empty tag is not taken, so the node keeps PT-Boiler.
            Host.Type(pt, "");
            Assert.Equal("[HART loop 2] - PT-200 Pressure Transmitter - PT-Boiler*", pt.Text);

            // SaveFileAs gives the frame a file before SaveProject writes the project into it.
            host.Frame.SaveFileAs(host.File("plant.sdf"));
            Assert.Equal(ImportExportRequestResult.Success, host.View.SaveProject());
            Assert.Equal("Plant", saved);
            Assert.DoesNotContain(Host.All(tree.Nodes), n => n.Text.EndsWith("*"));

            // The project was just saved, so answering No to the save question loses nothing.
            host.Press("No");
            Assert.Equal(ImportExportRequestResult.Success, host.View.CloseProject());
            host.Frame.CloseFile();
            // After CloseFile, the same file must open again in exclusive mode.
            Assert.True(host.Frame.OpenFile(host.File("plant.sdf"), DataAccessModeEnum.Exclusive));
            Assert.Equal(ImportExportRequestResult.Success, host.View.OpenProject(host.Frame.OpenProject("Plant"), host.Frame));
            Assert.Equal(new[]
            {
                "Project", "Environment", "DP/HART Interface - CommDPH-101", "[DP master] - DP/HART Gateway - GW-101",
                "[HART loop 2] - PT-200 Pressure Transmitter - PT-Boiler",
            }, Host.All(tree.Nodes).Select(n => n.Text));
            // After opening, the root node is the selected one.
            Assert.Same(tree.Nodes[0], tree.SelectedNode);
        }
    }

    [Fact]
    public void ClosingAsksToSaveAndCancelKeepsTheProjectOpen()
    {
        using (var host = new Host())
        {
            var events = "";
            host.View.ProjectClosingEvent += () => events += "closing ";
            host.View.ProjectClosedEvent += name => events += "closed " + name;
            // Nothing open: the view is disabled and closes without asking.
            Assert.False(((Control)host.View.NetworkViewControl).Enabled);
            Assert.Equal(ImportExportRequestResult.Success, host.View.CloseProject());
            host.AllAnswered();

            var project = host.NewProject("P");
            Assert.True(((Control)host.View.NetworkViewControl).Enabled);
            host.Frame.SaveFileAs(host.File("p.sdf"));
            // Adding a DTM after SaveFileAs leaves unsaved changes, so the next CloseProject asks
            // to save.
            host.Add(project, "HART Modem");

            host.Press("Cancel", "save the project");
            // Cancel returns Cancel, keeps the same project in the view and raises neither the
            // closing nor the closed event.
            Assert.Equal(ImportExportRequestResult.Cancel, host.View.CloseProject());
            Assert.Same(project, host.View.FrameProject);
            Assert.Single(host.Frame.OpenProjects);
            Assert.Equal("", events);

            host.Press("Yes", "save the project");
            Assert.Equal(ImportExportRequestResult.Success, host.View.CloseProject());
            // Yes saves the project. The closing event then fires before the closed event, and the
            // closed event carries the project name P.
            Assert.Equal("closing closed P", events);
            Assert.Empty(host.Frame.OpenProjects);
            // The root node stays in the tree, with no children.
            Assert.Empty(host.Tree().Nodes[0].Nodes);
            Assert.Equal(ImportExportRequestResult.Success, host.View.OpenProject(host.Frame.OpenProject("P"), host.Frame));
            // The modem shows up after reopening, so the Yes answer saved it.
            Assert.Contains(Host.All(host.Tree().Nodes), n => n.Text == "HART Modem - Modem-101");
        }
    }

    [Fact]
    public void ClosingWithADeviceOnlineAsksToForceTheClose()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            var modem = host.Add(project, "HART Modem");
            var node = Host.Node(host.Tree(), "Modem-101");
            modem.OpenDTM().GoOnline(ConnectMode.Normal);
            // A device that is online is shown in bold.
            Assert.True(node.NodeFont.Bold);

            host.Press("No", "save the project");
            host.Press("No", "close the project anyway");
            // No to saving and then No to closing anyway cancels the close, so the same project
            // stays in the view.
            Assert.Equal(ImportExportRequestResult.Cancel, host.View.CloseProject());
            Assert.Same(project, host.View.FrameProject);
            // Another project opened in the view is declined the same way; the view goes on with this one.
            var other = host.Frame.CreateProject("Q", host.View);
            host.Press("No", "close the project anyway");
            ((NetworkViewControl)host.View.NetworkViewControl).OpenProject(host.View, other, host.Frame, "");
            host.Pick<DTMSelectionDialog>("HART Modem");
            Host.Click(host.Tree().Nodes[0], "Add DTM...");
            host.AllAnswered();
            Assert.Equal(2, project.DTMs.Count());
            // The refused project is released here by the caller.
            other.DisposeRequest(true);
            // Still open, the tree still follows the device.
            modem.OpenDTM().GoOffline(false);
            // Going offline clears the node font.
            Assert.Null(node.NodeFont);
            modem.OpenDTM().GoOnline(ConnectMode.Normal);

            host.Press("No", "save the project");
            host.Press("Yes", "close the project anyway");
            // Yes to closing anyway succeeds, and the modem is Offline afterwards, so the forced
            // close takes the device offline.
            Assert.Equal(ImportExportRequestResult.Success, host.View.CloseProject());
            Assert.Null(host.View.FrameProject);
            Assert.Empty(host.Frame.OpenProjects);
            Assert.Equal(DTMStateEnum.Offline, modem.DTMState);
        }
    }

    [Fact]
    public void ProjectThatCannotBeReadIsRefusedAndTheFileStillCloses()
    {
        using (var host = new Host())
        {
            host.Add(host.NewProject("P"), "HART Modem");
            host.Frame.SaveFileAs(host.File("p.sdf"));
            // Yes saves the modem before closing, so the file holds a DTM record to spoil.
            host.Press("Yes", "save the project");
            host.View.CloseProject();
            // Another program spoilt the DTM's record.
            UserInformation[] competitors;
            // The project record is opened directly through the adapter, outside the view.
            using (var record = ((IDBAdapter2)host.Adapter).GetProjectRecord("P", host.Frame.User, DataAccessModeEnum.ReadWrite, out competitors))
            {
                var dtm = record.DTMTable[0];
                UserInformation lockedBy;
                // The DTM record is locked before its custom attributes are overwritten with text
                // that is not well-formed XML. Unlock and the adapter's Save then write it back to
                // the file.
                dtm.Lock(host.Frame.User, out lockedBy);
                dtm.SaveCustomAttributes("<broken");
                dtm.Unlock();
                host.Adapter.Save();
            }

            var project = host.Frame.OpenProject("P");
            // Opening the damaged project throws ProjectViewException, and the view stays
            // disabled.
            Assert.Throws<ProjectViewException>(() => host.View.OpenProject(project, host.Frame));
            Assert.False(((Control)host.View.NetworkViewControl).Enabled);
            // The application releases the project the view could not open, as the example does.
            project.DisposeRequest(true);
            // With nothing open in the view, CloseProject succeeds without asking anything.
            Assert.Equal(ImportExportRequestResult.Success, host.View.CloseProject());
            host.Frame.CloseFile();
            // After the failed open, the file can still be opened again in exclusive mode.
            Assert.True(host.Frame.OpenFile(host.File("p.sdf"), DataAccessModeEnum.Exclusive));
        }
    }

    [Fact]
    public void DtmErrorsAndProgressNameTheDeviceByItsTag()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            host.Add(project, "HART Modem");
            // Apply in Online Parameterize fails once the DTM went offline: the DTM reports it.
            var node = Host.Node(host.Tree(), "Modem-101");
            Host.RightClick(node, "Go Online");
            Host.RightClick(node, "Online Parameterize");
            Host.RightClick(node, "Go Offline");
            // Online Parameterize was opened while the device was online, and the device went
            // offline before Apply is pressed.
            var ui = DeviceTests.Window("Modem-101 - Online Parameterize").UserInterface;
            DeviceTests.Edit(ui, "Retries", "5");
            host.Press("OK", "Tag: Modem-101");
            DeviceTests.Press(ui, "btnApply");
            host.AllAnswered();
            // The error text names the DTM by its tag, Modem-101.
            Assert.Contains("Message: The values could not be written: The DTM 'Modem-101' is no longer online.", host.Shown.Last());
            DeviceTests.Press(ui, "btnCancel");

            // Saving reports each DTM by its id; the progress window shows its tag.
            var messages = new List<string>();
            // On each Progress event, the texts of all controls on the open ProgressForm windows
            // are collected. The tag shown during the save can then be checked.
            project.Events.Progress += (s, e) => messages.AddRange(Application.OpenForms.Cast<Form>()
                .Where(f => f.GetType().Name == "ProgressForm").SelectMany(f => f.Controls.Cast<Control>()).Select(c => c.Text));
            host.Frame.SaveFileAs(host.File("p.sdf"));
            host.View.SaveProject();
            Assert.Contains("Tag: Modem-101", messages);
        }
    }
}

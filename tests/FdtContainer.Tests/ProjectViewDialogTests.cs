/*
 * Drives ProjectViewDialog on a project saved to plant.sdf. Saved builds that project with a modem
 * and a transmitter, saves it and closes it. Open reopens it in a shown dialog using the menu
 * template read from the assembly, and Named finds a control by name. The first test removes a
 * device, saves and closes through the dialog's buttons. The second checks read-only mode, the
 * window and error callbacks, that those callbacks stop once the dialog closes, and where
 * templates put the DTM's own functions.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MELVIRIX.FDConfigurator.ViewControls;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using Xunit;

/// <summary>Jobs 34 and 35: a saved project in ProjectViewDialog, which answers the view's and the DTMs' callbacks itself.</summary>
public class ProjectViewDialogTests
{
    static string Template()
    {
        // The embedded template is read as text on every call, so each caller gets a fresh copy to
        // alter with Replace.
        using (var reader = new StreamReader(typeof(ProjectView).Assembly.GetManifestResourceStream("MELVIRIX.FDConfigurator.ViewControls.Resources.DtmMenuTemplate.xml")))
            return reader.ReadToEnd();
    }

    static ProjectViewDialog Open(Host host, IFrameProject project)
    {
        var dialog = new ProjectViewDialog(host, true);
        dialog.OpenProject(project, host.Frame, project.ProjectName, Template());
        dialog.Show(host.Main);
        // Pending window messages run after Show, before the caller inspects the dialog's
        // controls.
        Host.Pump();
        return dialog;
    }

    /// <summary>The file plant.sdf holding the project Plant: a HART modem with a temperature transmitter.</summary>
    static IDTMListItem Saved(Host host)
    {
        var project = host.NewProject("Plant");
        var tt = host.Add(project, "TT-30 Temperature Transmitter", host.Add(project, "HART Modem"));
        // The file name is set before SaveProject writes into it. The view is then closed with No
        // to the save question, so the project lives only in plant.sdf when reopened.
        host.Frame.SaveFileAs(host.File("plant.sdf"));
        host.View.SaveProject();
        host.Press("No");
        host.View.CloseProject();
        // The returned transmitter item keeps its DTMID, which is later passed to the dialog's
        // callbacks after the project is reopened.
        return tt;
    }

    static Control Named(Control parent, string name)
    {
        // Single throws unless exactly one control with this name exists in the recursive search.
        return parent.Controls.Find(name, true).Single();
    }

    [Fact]
    public void ProjectWindowEditsSavesAndClosesTheProject()
    {
        using (var host = new Host())
        {
            Saved(host);

            using (var dialog = Open(host, host.Frame.OpenProject("Plant")))
            {
                var saved = 0;
                // Each raise of ProjectSaved is counted, so one click on Save must give exactly
                // one.
                dialog.ProjectSaved += (s, e) => saved++;
                Assert.Equal("Plant", dialog.Text);
                Assert.Equal("ReadWrite", Named(dialog, "m_accessModeLabel").Text);
                var tree = host.Tree(dialog);
                // The view's question comes through the dialog's own message box.
                host.Press("Yes", "remove the selected DTM");
                Host.Click(Host.Node(tree, "TT-101"), "Remove DTM");
                Assert.StartsWith("MessageBoxForm: Question |", host.Shown.Last());
                // TT-101 sat below the modem, so after removal only the root, Environment and the
                // modem remain.
                Assert.Equal(new[] { "Project", "Environment", "HART Modem - Modem-101" }, Host.All(tree.Nodes).Select(n => n.Text));

                ((Button)Named(dialog, "m_btnSave")).PerformClick();
                Assert.Equal(1, saved);
                ((Button)Named(dialog, "m_btnClose")).PerformClick();
                Host.Pump();
                Assert.False(dialog.Visible);
                // The Close button also closes the project, leaving the frame with no open
                // project.
                Assert.Empty(host.Frame.OpenProjects);
            }

            // Reopened in the main view, the project no longer has TT-101, which shows the removal
            // was saved.
            host.View.OpenProject(host.Frame.OpenProject("Plant"), host.Frame);
            Assert.DoesNotContain(Host.All(host.Tree().Nodes), n => n.Text.Contains("TT-101"));
        }
    }

    [Fact]
    public void ProjectWindowAnswersTheDtmsOfAReadOnlyProject()
    {
        using (var host = new Host())
        {
            var tt = Saved(host);

            using (var dialog = Open(host, host.Frame.OpenProject("Plant", DataAccessModeEnum.ReadOnly)))
            {
                Assert.Equal("ReadOnly", Named(dialog, "m_accessModeLabel").Text);
                // With read-only access, the Save button is disabled.
                Assert.False(Named(dialog, "m_btnSave").Enabled);
                IEnvironmentGui gui = dialog;
                // The window caption joins the DTM's tag with the function name passed in.
                using (var window = (Form)gui.OpenWindow(tt.DTMID, "Parameter", "1", true, false, false, true, null))
                    Assert.Equal("TT-101 - Parameter", window.Text);
                host.Press("Yes", "TT-101");
                // Answering Yes to the question naming TT-101 makes DTMDataSynchronizationFailed
                // return true.
                Assert.True(gui.DTMDataSynchronizationFailed(tt.DTMID));
                host.Press("OK", "Sensor broken");
                dialog.FrameProject.DTMs.Events.OnDTMError(this, tt.DTMID, "Sensor broken");
                host.AllAnswered();
                Assert.StartsWith("MessageBoxForm: DTM Error: " + tt.DTMID, host.Shown.Last());
                // Events is captured before Close so that the same object can still be raised once
                // the dialog is gone.
                var events = dialog.FrameProject.DTMs.Events;
                dialog.Close();
                Host.Pump();
                // The closed window no longer answers the project's DTM errors.
                var shown = host.Shown.Count;
                events.OnDTMError(this, tt.DTMID, "Sensor broken");
                Host.Pump();
                Assert.Equal(shown, host.Shown.Count);
            }
            // Disposing the dialog leaves the frame with no open project.
            Assert.Empty(host.Frame.OpenProjects);

            // Comments in the menu template are skipped; with no place for the DTM's own functions they go into the menu itself.
            var commented = Template().Replace("<DTMFunctions />", "<!-- the DTM's own functions --><DTMFunctions />");
            // The loop runs two variants of the template: one with a comment before DTMFunctions,
            // and one with that element removed.
            foreach (var template in new[] { commented, Template().Replace("<DTMFunctions />", "") })
                using (var dialog = new ProjectViewDialog(host, true))
                {
                    // Unlike Open, the dialog itself is passed to the frame's OpenProject as its
                    // third argument.
                    dialog.OpenProject(host.Frame.OpenProject("Plant", DataAccessModeEnum.ReadOnly, dialog), host.Frame, "Plant", template);
                    dialog.Show(host.Main);
                    host.Press("OK", "go online");
                    // The menu path depends on the variant: under Additional Functions for the
                    // commented template, at the top level when the element is gone.
                    Host.RightClick(Host.Node(host.Tree(dialog), "TT-101"), (template == commented ? "Additional Functions>" : "") + "Device Identification");
                    host.AllAnswered();
                    dialog.Close();
                    Host.Pump();
                }
        }
    }
}

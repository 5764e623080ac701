/*
 * Exports a topology from one project and imports it into another through the view, then checks
 * the messages Import shows for a missing file and for a file with no DTM. Each step registers the
 * expected message box and its answer with Press before the call that shows it, and AllAnswered
 * checks it afterwards. Texts supplies the captions and messages, so the expected strings are
 * taken from it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Fdt.Frame.ImportExport;
using Xunit;

/// <summary>Jobs 15, 16 and 54: a topology exported from one project and imported into another through ProjectView.</summary>
public class ImportExportTests
{
    /// <summary>
    /// These are the format strings and captions passed to Import and Export, and the assertions
    /// match against them. For example, the empty-file case expects the ImportErrNothingDTM value,
    /// "The file holds no DTM."
    /// </summary>
    static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
    {
        { "ImportFuncName", "Import" }, { "ExportFuncName", "Export" }, { "ImportExportProgressTitle", "{0} topology" },
        { "ImportProgressValue", "Imported {0} of {1}" }, { "ExportProgressValue", "Exported {0} of {1}" }, { "CancelButton", "Cancel" },
        { "ImportCompleteMessage", "The topology was imported." }, { "ExportCompleteMessage", "The topology was exported." },
        { "ImportErrNothingDTM", "The file holds no DTM." }, { "ImportErrExceedMax", "The file holds too many DTMs." },
        { "dtmExceptionMessageFormat", "{0} error: {1}" }, { "ProductName", "Example" },
    };

    [Fact]
    public void ExportedTopologyIsImportedIntoAnotherProject()
    {
        using (var host = new Host())
        {
            host.Plant(host.NewProject("A"));
            var file = host.File("topology.xml");
            host.Press("OK", "The topology was exported.");
            host.View.Export(file, Texts);
            host.AllAnswered();
            Assert.Contains("PT-101", File.ReadAllText(file));

            // Answering No to the save question lets CloseProject finish on project A before
            // project B is created.
            host.Press("No");
            host.View.CloseProject();
            host.NewProject("B");
            host.Press("OK", "The topology was imported.");
            host.View.Import(file, Texts);
            host.AllAnswered();
            Assert.Equal(new[]
            {
                "Project", "Environment", "DP/HART Interface - CommDPH-101", "[DP master] - DP/HART Gateway - GW-101",
                "[HART loop 2] - PT-200 Pressure Transmitter - PT-101",
            }, Host.All(host.Tree().Nodes).Select(n => n.Text.TrimEnd('*')));
            // There are three DTMs: the interface, the gateway and the transmitter. The Project
            // and Environment nodes are not DTMs.
            Assert.Equal(3, host.View.FrameProject.DTMs.Count());
        }
    }

    [Fact]
    public void ImportTellsOfAMissingFileAndOfAnEmptyTopology()
    {
        using (var host = new Host())
        {
            var project = host.NewProject();
            // Only the "{0} error: " prefix is matched, with Import filled in from
            // dtmExceptionMessageFormat, so the detail after it can be anything.
            host.Press("OK", "Import error: ");
            host.View.Import(host.File("missing.xml"), Texts);
            host.AllAnswered();

            var empty = host.File("empty.xml");
            using (var stream = File.Create(empty))
                new DataContractSerializer(typeof(TopologyImportExport)).WriteObject(stream, new TopologyImportExport());
            host.Press("OK", "The file holds no DTM.");
            host.View.Import(empty, Texts);
            host.AllAnswered();
            Assert.Empty(project.DTMs);
        }
    }
}

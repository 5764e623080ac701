/*
 * Checks two behaviours of the controls library. The first is that the network view sorter orders
 * a chosen column naturally, comparing embedded numbers by value and ignoring letter case. The
 * second is that the error reporter appends its message to a log file and drops one mail file into
 * an outbox folder taken from the application settings. That mail lists each existing attachment
 * and the log. The second test writes the outbox setting into the running executable's own
 * configuration file before it calls the reporter.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OEMFDTContainer.Controls;
using Xunit;

/// <summary>The rules part 001 rests on: the natural list order and the error report's mail.</summary>
public class SortAndReportTests
{
    [Fact]
    public void ListsSortNaturallyAndIgnoreCase()
    {
        using (var list = new ListView())
        {
            // Mono sorts a list only once its window exists, as it does in the dialogs.
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            // The tags mix case and digit counts, so an ordinal sort would give Dev1, Dev10, Valve
            // 20, dev2, valve 3. The expected order shows numbers compare by value (1 < 2 < 10, 3
            // < 20) and case is ignored.
            foreach (var tag in new[] { "Dev10", "dev2", "Dev1", "Valve 20", "valve 3" })
                list.Items.Add(new ListViewItem(new[] { "", tag }));
            // Column 1 is the tag sub-item, and true gives the ascending order checked next.
            list.ListViewItemSorter = new NetworkViewControl.NetworkViewSortOrder(1, true);
            Assert.Equal(new[] { "Dev1", "dev2", "Dev10", "valve 3", "Valve 20" },
                list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

            // Assigning a new sorter re-sorts the list, and false reverses the order, so the
            // largest tag leads.
            list.ListViewItemSorter = new NetworkViewControl.NetworkViewSortOrder(1, false);
            Assert.Equal("Valve 20", list.Items[0].SubItems[1].Text);
        }
    }

    [Fact]
    public void ErrorReportIsMailedWithItsAttachments()
    {
        var folder = Path.Combine(Path.GetTempPath(), "reporter-tests", Guid.NewGuid().ToString("N"));
        var outbox = Path.Combine(folder, "outbox");
        Directory.CreateDirectory(folder);
        // The outbox path is written into the executable's appSettings. Remove comes first so Add
        // cannot collide with a value left by an earlier run, and RefreshSection drops the cached
        // section so the new value is read.
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        config.AppSettings.Settings.Remove("AxMSMAPI.Outbox");
        config.AppSettings.Settings.Add("AxMSMAPI.Outbox", outbox);
        config.Save();
        ConfigurationManager.RefreshSection("appSettings");
        try
        {
            var log = Path.Combine(folder, "error.log");
            var attachment = Path.Combine(folder, "project.sdf");
            File.WriteAllText(attachment, "data");
            // The log file does not exist yet, so the log assertion below shows that Send creates
            // it.
            var reporter = new Reporter(false);
            reporter.SetInformations("Version 1.0", log);

            // A missing attachment does not fail the send: Send still returns true and the mail
            // simply leaves that path out.
            Assert.True(reporter.Send("It broke.", new[] { attachment, Path.Combine(folder, "missing.txt") }));

            Assert.Contains("It broke.", File.ReadAllText(log));
            // Assert.Single requires exactly one file in the outbox, so one Send produces one
            // mail.
            var mail = File.ReadAllText(Assert.Single(Directory.GetFiles(outbox)));
            Assert.Contains("support@example.com", mail);
            Assert.Contains(attachment, mail);
            Assert.Contains(log, mail);
            Assert.DoesNotContain("missing.txt", mail);
        }
        finally
        {
            // A recursive delete removes the attachment, the log and the outbox mail together.
            Directory.Delete(folder, true);
        }
    }
}

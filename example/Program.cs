using System;
using System.Windows.Forms;

namespace FdtContainer.Example
{
    /// <summary>
    /// Starts the example: <c>FdtContainer.Example.exe [file.sdf [projectName]] [/name value ...]</c>.
    /// "/name value" pairs are cooperation values that the DTMs read from the command line themselves.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string file = args.Length > 0 && args[0].EndsWith(".sdf", StringComparison.OrdinalIgnoreCase) ? args[0] : null;
            string project = file != null && args.Length > 1 && !args[1].StartsWith("/", StringComparison.Ordinal) ? args[1] : null;

            Application.EnableVisualStyles();
            Application.Run(new MainForm(file, project));
        }
    }
}

// Stand-in for the FDT container runtime: the runtime frame and its projects, written from the parts' calls.
using System;

namespace OEMFDTContainer.Runtime
{
    /// <summary>The running FDT frame: gives access to the DTM catalogue.</summary>
    public interface IRuntimeFrame
    {
        /// <param name="accessMode">How the catalogue is opened.</param>
        /// <param name="filter">Not revealed by the callers; they pass null.</param>
        IDTMCatalog GetDTMCatalog(DataAccessModeEnum accessMode, object filter);
    }

    /// <summary>An open project of the frame: its DTM instances and their topology.</summary>
    public interface IFrameProject
    {
        string ProjectName { get; }
        DataAccessModeEnum DataAccessMode { get; }
        IDTMList DTMs { get; }
        ITopology Topology { get; }
        ICustomAttributes CustomAttributes { get; }
        FrameProjectEvents Events { get; }
        void SaveProject(bool saveAll);
        void DisposeRequest(bool force);
    }

    /// <summary>Named string attributes stored with a project.</summary>
    public interface ICustomAttributes
    {
        bool Exists(string name);
        string this[string name] { get; set; }
        /// <param name="flag">Meaning not revealed by the caller, which passes true.</param>
        void Add(string name, string value, bool flag);
    }

    public class ProgressEventArgs : EventArgs
    {
        /// <summary>False when the progress display is to be cleared.</summary>
        public bool Show { get; set; }
        /// <summary>Percent, 0 to 100.</summary>
        public int Progress { get; set; }
        public string Message { get; set; }
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs eventArgs);

    /// <summary>Events of a frame project.</summary>
    public class FrameProjectEvents
    {
        public event ProgressEventHandler Progress;

        public void OnProgress(object sender, ProgressEventArgs eventArgs)
        {
            var handler = Progress;
            if (handler != null) handler(sender, eventArgs);
        }
    }
}

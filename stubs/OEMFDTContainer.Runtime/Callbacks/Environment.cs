// Stand-in for the FDT container runtime: the environment callbacks a frame application implements, written from the parts' calls.
using Fdt.Dtm.Functions;
using Fdt.Frame.Ui;
using OEMFDTContainer.Runtime.Callbacks.DTMDialog;

namespace OEMFDTContainer.Runtime.Callbacks
{
    /// <summary>What the frame application offers the runtime: database, GUI and channel callbacks.</summary>
    public interface IEnvironment
    {
        IDBAdapter2 Database { get; }
        IEnvironmentGui EnvironmentGui { get; }
        IEnvironmentCommChannels EnvironmentCommChannels { get; }
        IMultiUserEnvironment MultiUserEnvironment { get; }
        IDTMCallbackInterceptor CallbackInterceptor { get; }
        IClrExtensionManager ClrExtensionManager { get; }
        ICustomBusAddressProvider CustomBusAddressProvider { get; }
    }

    /// <summary>The GUI services of the frame application for the DTMs.</summary>
    public interface IEnvironmentGui
    {
        IEnvironmentWindow OpenWindow(string dtmID, string caption, string functionID, bool isDefaultOfflineWindow, bool isDefaultOnlineWindow, bool captionIsApplicationID, bool sizable, IEnvironmentWindowCallback callback);
        IEnvironmentDialog OpenDialog(string dtmID, string caption, bool captionIsApplicationID, bool sizable, IEnvironmentWindowCallback callback);
        string GetWindowCaption(string dtmID, string defaultCaption, bool defaultCaptionIsApplicationID);
        IProgressUi ShowProgress(string dtmId, string caption, CancelEventHandler cancelCallback);
        bool NotifyUiFunctionFailedToClose(string dtmId, UiFunction uiFunction, string dtmTag, bool unexpectedError);
        ResultMessageEnum ShowDialog(string dtmID, string text, string caption, MessageButtonsEnum buttons, MessageTypeEnum icon, DefaultMessageButtonsEnum defaultButton, string helpFile, string helpContext);
        /// <summary>Asks whether a DTM whose data changed elsewhere may be restarted.</summary>
        bool DTMDataSynchronizationFailed(string dtmID);
    }

    /// <summary>Multi-user services of the frame application (no member is used by the parts).</summary>
    public interface IMultiUserEnvironment
    {
    }

    public interface IEnvironmentCommChannels
    {
    }

    public interface IDTMCallbackInterceptor
    {
    }

    public interface IClrExtensionManager
    {
    }

    public interface ICustomBusAddressProvider
    {
    }

    /// <summary>
    /// A window the frame application opens for a DTM user interface. The DTM puts its user
    /// interface into it and shows it (the parts' host windows are Forms with these members).
    /// </summary>
    public interface IEnvironmentWindow
    {
        void SetUserInterface(System.Windows.Forms.Control ui);
        void Show();
    }

    /// <summary>A modal dialog the frame application opens for a DTM user interface; the DTM shows it.</summary>
    public interface IEnvironmentDialog
    {
        void SetUserInterface(System.Windows.Forms.Control ui);
        System.Windows.Forms.DialogResult ShowDialog();
    }

    /// <summary>The DTM side of an environment window.</summary>
    public interface IEnvironmentWindowCallback
    {
    }

    /// <summary>Sends an error report of a session.</summary>
    public interface ISessionReporter
    {
        bool Send(string errorText, string[] attachments);
        void SetInformations(string versionInfo, string fileInfo);
    }
}

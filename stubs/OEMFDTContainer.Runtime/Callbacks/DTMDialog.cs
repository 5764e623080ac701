// Stand-in for the FDT container runtime: the message box kinds a DTM asks the environment for, written from the parts' calls.
namespace OEMFDTContainer.Runtime.Callbacks.DTMDialog
{
    public enum MessageTypeEnum
    {
        Information,
        Question,
        Exclamation,
        Error,
    }

    public enum MessageButtonsEnum
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        RetryCancel,
        YesNo,
        YesNoCancel,
    }

    /// <summary>The button that is the default; Button4 is the second button ("No").</summary>
    public enum DefaultMessageButtonsEnum
    {
        Button1,
        Button2,
        Button3,
        Button4,
        ButtonYes,
        DefaultButton,
        SelectedButton,
    }

    public enum ResultMessageEnum
    {
        None,
        Ok,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
    }
}

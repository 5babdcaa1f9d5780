using System.Windows;

namespace LanraBex.Windows
{
    /// <summary>
    /// The dialog result a popup dialog returns; Cancel is set by cancel buttons.
    /// </summary>
    public enum DialogResult
    {
        OK,
        Cancel,
        Yes,
        NO,
        Abort,
        Retry,
        Ignore,
        // Other spellings callers use for the members above
        YES = Yes,
        No = NO,
        None = OK,
        Success = OK,
        Ok = OK,
        Close = Cancel,
    }
}

using System.Windows;

namespace LanraBex.Windows
{
    /// <summary>
    /// Null is -1 to mean no icon; the other values count up from 0.
    /// </summary>
    public enum UiMessageIcons
    {
        Help = 0,
        Warning,
        Tips,
        Null = -1,
        // Other spelling callers use for the member above
        Message = Tips,
    }
}

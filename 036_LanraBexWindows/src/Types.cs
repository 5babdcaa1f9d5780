/*
 * Enumerations for window state, message buttons, message icons and dialog results.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;


namespace LanraBex.Windows
{
    /// <summary>
    /// 窗口状态
    /// </summary>
    public enum UiWindowState
    {
        Normal,
        Minimized,
        Maximized,
        Closed
    }

    /// <summary> 按钮类型 </summary>
    public enum UiMessageButtons
    {
        /// <summary>
        /// The values are explicit: 1 is unassigned, and Null is the only negative value.
        /// </summary>
        OKButton = 0,
        OKAndCancelButton = 2,
        YesNO = 3,
        YesNOCancel = 4,
        Null = -1
    }

    /// <summary> 图标类型： </summary>

    public enum UiMessageIcons
    {
        Help = 0,
        Warning = 1,
        Tips = 2,
        /// <summary>
        /// Null is -1 here, as in UiMessageButtons.
        /// </summary>
        Null = -1
    }

    /// <summary> 返回值 </summary>
    public enum DialogResult
{
    OK = 0,
Cancel = 1,
Yes = 2,
NO = 3,
Abort = 4,
Retry = 5,
Ignore = 6,
}
}

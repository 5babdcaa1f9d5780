using System;

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// 鼠标钩子(WH_MOUSE)的回调
    /// </summary>
    public delegate IntPtr MouseProc(int nCode, WindowsMessageId wParam, ref MOUSEHOOKSTRUCT lParam);
}

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// 窗口消息(WinUser.h WM_*)
    /// </summary>
    public enum WindowsMessageId
    {
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONUP = 0x0202,
    }
}

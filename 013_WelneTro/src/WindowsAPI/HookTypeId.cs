namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// SetWindowsHookEx 的钩子类型(WinUser.h WH_*)
    /// </summary>
    public enum HookTypeId
    {
        WH_KEYBOARD = 2,
        WH_MOUSE = 7,
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14,
    }
}

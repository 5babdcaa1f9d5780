namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// GetSystemMetrics 的索引(WinUser.h SM_*)
    /// </summary>
    public enum SMFlag
    {
        /// <summary>
        /// 虚拟屏幕左边界
        /// </summary>
        SM_XVIRTUALSCREEN = 76,
        /// <summary>
        /// 虚拟屏幕上边界
        /// </summary>
        SM_YVIRTUALSCREEN = 77,
        /// <summary>
        /// 虚拟屏幕宽度
        /// </summary>
        SM_CXVIRTUALSCREEN = 78,
        /// <summary>
        /// 虚拟屏幕高度
        /// </summary>
        SM_CYVIRTUALSCREEN = 79,
    }
}

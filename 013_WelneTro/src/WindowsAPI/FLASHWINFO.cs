using System;
using System.Runtime.InteropServices;

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// FlashWindowEx 的标志(WinUser.h FLASHW_*)
    /// </summary>
    [Flags]
    public enum FlashWindowFlag : uint
    {
        FLASHW_STOP = 0,
        FLASHW_CAPTION = 1,
        FLASHW_TRAY = 2,
        FLASHW_ALL = 3,
        FLASHW_TIMER = 4,
        FLASHW_TIMERNOFG = 12,
    }

    /// <summary>
    /// Win32 FLASHWINFO, 字段顺序不可改变
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public FlashWindowFlag dwFlags;
        public uint uCount;
        public uint dwTimeout;

        /// <summary>
        /// 填写 cbSize
        /// </summary>
        public void SetSize()
        {
            cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
        }
    }
}

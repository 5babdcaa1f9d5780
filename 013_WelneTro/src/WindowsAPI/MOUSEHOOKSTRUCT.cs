using System;
using System.Runtime.InteropServices;

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// Win32 MOUSEHOOKSTRUCT, 字段顺序不可改变
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEHOOKSTRUCT
    {
        public Point pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }
}

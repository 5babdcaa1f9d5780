/*
 * Wraps the user32 GetCursorPos call, which fills a POINT with the cursor's screen coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace LanraBex.Windows.Common
{
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern Boolean GetCursorPos(ref POINT point);
        public struct POINT
        {
            public Int32 X;
            public Int32 Y;
        }
    }
}

using System.Runtime.InteropServices;

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// Win32 RECT, 字段顺序 left, top, right, bottom 不可改变
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}

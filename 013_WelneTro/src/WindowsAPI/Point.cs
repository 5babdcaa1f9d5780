using System.Runtime.InteropServices;

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// Win32 POINT, 字段顺序 x, y 不可改变
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        public int x;
        public int y;
    }
}

using System.Runtime.InteropServices;

namespace LanraBex.Message
{
    /// <summary>
    /// Windows SYSTEMTIME 结构：8个16位字段，共16字节
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }
}

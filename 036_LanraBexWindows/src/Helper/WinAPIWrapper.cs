/*
 * Reads the cursor position through a native call and converts it to a WPF Point.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using WelneTro.WindowsAPI;
using Point = System.Windows.Point;

namespace LanraBex.Windows.Helper
{
    /// <summary>
    /// 主要是对WindowsAPI的封装。
    /// </summary>
    public static class WinAPIWrapper
    {
        public static bool GetScreenPoint(out Point point)
        {
            // On failure the point stays at (0,0) and the method returns false.
            point = new Point();
            WelneTro.WindowsAPI.Point pt;
            bool result = WindowsFunction.GetCursorPos(out pt);
            if (result)
            {
                point = new Point((double)pt.x, (double)pt.y);
            }
            return result;
        }

    }
}

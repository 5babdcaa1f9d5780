using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace LanraBex.Windows
{
    /// <summary>
    /// 修正无边框(WindowStyle.None)窗口的最大化行为：最大化时铺满所在显示器的工作区，
    /// 不盖住任务栏，也不超出屏幕
    /// </summary>
    public class WindowBehaviorHelper
    {
        private const int WM_GETMINMAXINFO = 0x0024;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        private Window m_window;

        public WindowBehaviorHelper(Window window)
        {
            m_window = window;
        }

        /// <summary>
        /// 窗口句柄建立后挂上消息钩子；句柄已存在时立即挂上
        /// </summary>
        public void RepairBehavior()
        {
            IntPtr handle = new WindowInteropHelper(m_window).Handle;
            if (handle != IntPtr.Zero)
            {
                AddHook(handle);
            }
            else
            {
                m_window.SourceInitialized += (sender, e) => AddHook(new WindowInteropHelper(m_window).Handle);
            }
        }

        private void AddHook(IntPtr handle)
        {
            HwndSource source = HwndSource.FromHwnd(handle);
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);
                System.Drawing.Rectangle work = screen.WorkingArea;
                System.Drawing.Rectangle monitor = screen.Bounds;

                // 最大化位置相对于显示器左上角
                mmi.ptMaxPosition.x = work.Left - monitor.Left;
                mmi.ptMaxPosition.y = work.Top - monitor.Top;
                mmi.ptMaxSize.x = work.Width;
                mmi.ptMaxSize.y = work.Height;
                mmi.ptMaxTrackSize.x = Math.Max(mmi.ptMaxTrackSize.x, work.Width);
                mmi.ptMaxTrackSize.y = Math.Max(mmi.ptMaxTrackSize.y, work.Height);

                Marshal.StructureToPtr(mmi, lParam, true);
            }
            return IntPtr.Zero;
        }
    }
}

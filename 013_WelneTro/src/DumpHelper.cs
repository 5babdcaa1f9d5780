using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WelneTro.DumpHelper
{
    /// <summary>
    /// 程序崩溃转储: 注册后, 未处理的异常写入程序目录下的 Dump 文件夹(异常信息 .txt, Windows 上另写 .dmp 小型转储)。
    /// 只做记录, 不改变异常原有的处理结果。
    /// </summary>
    public class DumpHelper
    {
        private static DumpHelper s_instance;
        private static readonly object s_instanceLock = new object();

        private readonly object m_writeLock = new object();
        private bool m_isDomainRegistered;

        private DumpHelper()
        {
        }

        /// <summary>
        /// 获取转储实例
        /// </summary>
        public static DumpHelper GetDumpInstance()
        {
            lock (s_instanceLock)
            {
                if (s_instance == null)
                {
                    s_instance = new DumpHelper();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// 注册应用程序: UI线程、其他线程和未观察的任务中未处理的异常都写转储
        /// </summary>
        /// <param name="app">应用程序, 为null时只注册其他线程和任务的异常</param>
        public void RegisterApplication(Application app)
        {
            if (app != null)
            {
                app.DispatcherUnhandledException -= App_DispatcherUnhandledException;
                app.DispatcherUnhandledException += App_DispatcherUnhandledException;
            }

            lock (s_instanceLock)
            {
                if (!m_isDomainRegistered)
                {
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                    m_isDomainRegistered = true;
                }
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteDump("DispatcherUnhandledException", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            WriteDump("UnhandledException" + (e.IsTerminating ? "(Terminating)" : ""), e.ExceptionObject as Exception);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            WriteDump("UnobservedTaskException", e.Exception);
        }

        /// <summary>
        /// 写异常信息和转储文件, 文件名: 进程名_时间
        /// </summary>
        private void WriteDump(string source, Exception ex)
        {
            lock (m_writeLock)
            {
                try
                {
                    string dumpFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dump");
                    if (!Directory.Exists(dumpFolder))
                    {
                        Directory.CreateDirectory(dumpFolder);
                    }

                    using (Process process = Process.GetCurrentProcess())
                    {
                        string fileName = string.Format("{0}_{1:yyyyMMddHHmmssfff}", process.ProcessName, DateTime.Now);
                        string text = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}\r\n{2}\r\n", DateTime.Now, source, ex != null ? ex.ToString() : "(null)");
                        File.AppendAllText(Path.Combine(dumpFolder, fileName + ".txt"), text);

                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        {
                            WriteMiniDump(process, Path.Combine(dumpFolder, fileName + ".dmp"));
                        }
                    }
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg("写Dump文件出错，原因：" + e.Message, true);
                }
            }
        }

        private static void WriteMiniDump(Process process, string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            {
                MiniDumpExceptionInformation info = new MiniDumpExceptionInformation();
                info.ThreadId = GetCurrentThreadId();
                info.ExceptionPointers = Marshal.GetExceptionPointers();
                info.ClientPointers = false;
                // 不在异常处理中时(无异常指针)不传异常信息
                IntPtr exceptionParam = IntPtr.Zero;
                try
                {
                    if (info.ExceptionPointers != IntPtr.Zero)
                    {
                        exceptionParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MiniDumpExceptionInformation)));
                        Marshal.StructureToPtr(info, exceptionParam, false);
                    }
                    MiniDumpWriteDump(process.Handle, (uint)process.Id, fs.SafeFileHandle.DangerousGetHandle(),
                        MiniDumpWithDataSegs | MiniDumpWithHandleData | MiniDumpWithThreadInfo,
                        exceptionParam, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    if (exceptionParam != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(exceptionParam);
                    }
                }
            }
        }

        #region dbghelp
        private const uint MiniDumpWithDataSegs = 0x00000001;
        private const uint MiniDumpWithHandleData = 0x00000004;
        private const uint MiniDumpWithThreadInfo = 0x00001000;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MiniDumpExceptionInformation
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, IntPtr hFile, uint dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
        #endregion
    }
}

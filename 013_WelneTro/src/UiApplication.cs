/*
 * Extends the WPF Application class with a static DoEvents that runs a nested dispatcher loop,
 * plus a lazily cached startup folder taken from the entry assembly.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using System.IO;

namespace WelneTro
{
    public class UiApplication : Application
    {
        /// <summary>
        /// A single cached delegate, reused by every DoEvents call.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, so every pending item with a higher
            // priority runs in the nested loop before ExitFrame stops it.
            DispatcherOperation oper = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                                                        exitFrameCallback, frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            // If the frame ended before the queued callback ran, the callback is aborted so it
            // cannot stop a later frame.
            if (oper.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                oper.Abort();
            }
        }

        private static Object ExitFrame(Object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }

        public static string StartUpPath
        {
            get
            {
                // The value is cached after the first non-empty result. With no entry assembly it
                // stays null and the lookup runs again on each access.
                if (string.IsNullOrEmpty(s_startUpPath))
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        s_startUpPath = Path.GetDirectoryName(assembly.Location);
                    }
                }
                return s_startUpPath;
            }
        }

        private static string s_startUpPath;
    }
}

/*
 * Finds a process's parent through the Windows "Process" performance counters. It first locates
 * the counter instance whose "ID Process" value equals the PID, then reads that instance's
 * "Creating Process ID" and opens that process. Any lookup failure ends as an empty instance name
 * or a null result.
 */
using System.Diagnostics;

namespace WelneTro.ProcessWatcher
{
    public static class ProcessExtensions
    {
        #region Methods

        /// <summary>
        /// Returns an empty string when no instance matches or any call throws.
        /// </summary>
        private static string FindIndexedProcessName(int pid)
        {
            var processName = "";
            try
            {
                var processById = Process.GetProcessById(pid);

                var processesByName = Process.GetProcessesByName(processById.ProcessName);
                for (int i = 0; i < processesByName.Length; i++)
                {
                    // Counter instances of processes with the same name get a "#N" suffix. For
                    // example, three processes named app appear as app, app#1 and app#2.
                    string indexedProcessName = i == 0 ? processById.ProcessName : processById.ProcessName + "#" + i;
                    using (var pc = new PerformanceCounter("Process", "ID Process", indexedProcessName))
                    {
                        if ((int) pc.NextValue() == pid)
                        {
                            processName = indexedProcessName;
                            break;
                        }
                    }
                }
            }
            catch {}

            return processName;
        }

        private static Process FindPidFromIndexedProcessName(string indexedProcessName)
        {
            Process process = null;
            if (!string.IsNullOrEmpty(indexedProcessName))
            {
                using (var pc = new PerformanceCounter("Process", "Creating Process ID", indexedProcessName))
                {
                    try
                    {
                        // Throws when the parent has already exited; the catch then leaves the
                        // result null.
                        process = Process.GetProcessById((int) pc.NextValue());
                    }
                    catch { }
                }               
            }
            return process;
        }

        /// <summary>
        /// Returns null when the parent cannot be determined.
        /// </summary>
        public static Process Parent(this Process process)
        {
            return FindPidFromIndexedProcessName(FindIndexedProcessName(process.Id));
        }

        #endregion Methods
    }
}

/*
 * Appends a timestamped message to a per-day file under the application's Log folder, writing each
 * byte XORed with 0xff so reading it back needs the same inversion; any exception is swallowed.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace LanraBex.Helper
{
    public class TestHelper
    {
        private static object s_LockObject = new object();
        public static void WriteLog(string msg)
        {
            try
            {
                // The static lock serializes writers within this process; the FileShare flags
                // still let other handles read or write the file.
                lock (s_LockObject)
                {
                    string logpath = AppDomain.CurrentDomain.BaseDirectory + "Log\\";
                    if (Directory.Exists(logpath) == false)
                    {
                        Directory.CreateDirectory(logpath);

                    }
                    // The yyyyMMdd format yields one file per local calendar day.
                    string logname = logpath + DateTime.Now.ToString("yyyyMMdd") + ".log";

                    using (FileStream fsLog = new FileStream(logname, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
                    {
                        Byte[] info = System.Text.Encoding.Default.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.fff") + ":  " + msg + "\r\n\r\n");
                        for (int i = 0; i < info.Length; ++i)
                        {
                            // XOR with 0xff flips every bit, e.g. 0x41 becomes 0xBE; applying it
                            // again restores the byte.
                            info[i] = (Byte)(info[i] ^ 0xff);
                        }
                        BinaryWriter bwLog = new BinaryWriter(fsLog);
                        bwLog.Write(info);
                        bwLog.Close();
                    }
                }
            }
            catch
            { 
            }
        }
    }
}

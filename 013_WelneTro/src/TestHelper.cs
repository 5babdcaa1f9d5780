/*
 * Writes plain-text log files to folders next to the running program. The static constructor runs
 * once before first use. It creates the Log and OperationLog folders, can read a minimum level
 * from Config/TestHelperConfig.xml, and takes the application name from the executable path. The
 * public Output* methods all go through the private WriteLog, which filters by level and builds a
 * timestamped line with a level letter and an optional stack trace. Under a lock, it appends that
 * line to a per-day file. OutputOperationLog does the same for the operation-log folder under its
 * own lock. Any failure while writing is swallowed, so logging never throws to callers.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace WelneTro
{
    public static class TestHelper
    {
        /// <summary>
        /// When an entry assembly exists this path ends with a separator. In the fallback branch it
        /// does not, and WriteLog appends one before use.
        /// </summary>
        public static string m_strLogPath = string.Empty;//存放测试日志文件路径
        public static string m_strOperationLogPath = string.Empty;//存放操作日志文件路径

        /// <summary>
        /// Set by the static constructor and includes the trailing dot: for "C:\a\App.exe" it
        /// becomes "App.", so log files are named "App." plus the date plus ".Log".
        /// </summary>
        public static string m_strAppName = string.Empty;//本项目名称
        public static string CustomizeLogFileName { get; set; }//自定义日志文件名称
        public static bool UseDefaultLogFileName { get; set; } = true;//是否使用默认日志文件名称
        /// <summary>
        /// Uses the custom name only when defaults are switched off and a custom name is set.
        /// Otherwise it falls back to m_strAppName, which may still be empty if the executable path
        /// had no dot or path separator.
        /// </summary>
        private static string LogFileName
        {
            get
            {
                string file = m_strAppName;
                if (!UseDefaultLogFileName && !string.IsNullOrEmpty(CustomizeLogFileName))
                {
                    file = CustomizeLogFileName;
                }

                return file;
            }
        }

        /// <summary>
        /// The two locks are separate, so a write to the main log never waits for an operation-log
        /// write. They only serialize writers inside this process.
        /// </summary>
        public static object m_lock = new object();//写出到日志文件的文件锁，C#中不允许锁定字符串，所以另起类对象
        public static object m_operationLogLock = new object();//写出到日志文件的文件锁，C#中不允许锁定字符串，所以另起类对象

        /// <summary>
        /// A message is dropped when this threshold compares greater than the message's level. The
        /// default Debug holds unless the config file sets another value.
        /// </summary>
        private static LogLevel s_LogLevel = LogLevel.Debug;

        static TestHelper()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                string strLocation = entryAssembly.Location;
                if (strLocation != null && strLocation != string.Empty)
                {
                    // Keeps the trailing separator so the folder names below can be appended
                    // directly.
                    string strBaseDir = strLocation.Substring(0, strLocation.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
                    // The folder name ends in a hard-coded backslash, so the path always carries a
                    // trailing separator.
                    m_strLogPath = strBaseDir + "Log\\";
                    if (!Directory.Exists(m_strLogPath))
                    {
                        Directory.CreateDirectory(m_strLogPath);
                    }

                    m_strOperationLogPath = strBaseDir + "OperationLog\\";
                    if (!Directory.Exists(m_strOperationLogPath))
                    {
                        Directory.CreateDirectory(m_strOperationLogPath);
                    }

                    // The config file is optional. Without it the Debug default stays.
                    string file = Path.Combine(strBaseDir, "Config", "TestHelperConfig.xml");
                    if (File.Exists(file))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);
                        // This XPath matches the first LogLevel element at any depth under a root
                        // element named config.
                        XmlNode node = doc.SelectSingleNode("config//LogLevel");
                        if (node != null)
                        {
                            int logLevel = 0;
                            // Non-numeric or negative text keeps the default. Any other integer is
                            // cast without checking that a LogLevel member has that value.
                            if (int.TryParse(node.InnerText, out logLevel) && logLevel >= 0)
                            {
                                s_LogLevel = (LogLevel)logLevel;
                            }
                        }
                    }
                }
            }
            else
            {
                // Used when GetEntryAssembly returns null. Path.Combine leaves no trailing
                // separator here.
                m_strLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                if (!Directory.Exists(m_strLogPath))
                {
                    Directory.CreateDirectory(m_strLogPath);
                }

                m_strOperationLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OperationLog");
                if (!Directory.Exists(m_strOperationLogPath))
                {
                    Directory.CreateDirectory(m_strOperationLogPath);
                }
            }

            string strPath = Application.ExecutablePath;
            int lastPoint = strPath.LastIndexOf(".");
            if (lastPoint != -1)
            {
                int lastSlash = strPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (lastSlash != -1)
                {
                    // Length is lastPoint minus lastSlash, so the dot is kept. For "C:\a\App.exe",
                    // lastSlash is 4 and lastPoint is 8, giving Substring(5, 4), which is "App.".
                    m_strAppName = strPath.Substring(lastSlash + 1, lastPoint - lastSlash);
                }
            }
        }

        /// <summary>
        /// The second argument is not passed on. This overload always writes to the default path
        /// with no stack trace. OutputMsg, OutputErrorMsg, OutputLog and OutputErrorLog resolve
        /// here.
        /// </summary>
        private static void WriteLog(string strMsg, bool isEncrypt = true, LogLevel logLevel = LogLevel.Debug)
        {
            //写日志文件
            WriteLog(strMsg, false, true, string.Empty, logLevel);

        }

        private static void WriteLog(string strMsg, bool includingStackTrace, bool isEncrypt = true, string logPath = "", LogLevel logLevel = LogLevel.Debug)
        {
            // The level check runs before taking the lock, so filtered messages cost no file
            // access.
            if (s_LogLevel > logLevel)
            {
                return;
            }
            string strLogFile;
            //日志记录的日志类容
            Byte[] byteContents;
            //日志存贮的路径
            String strPath;
            //写日志文件名
            String strLogName;

            string logLevelString = null;
            // The catch below is empty, so IO errors, locked files and bad paths all end silently.
            try
            {
                lock (m_lock)
                {
                    strPath = logPath;
                    if (string.IsNullOrEmpty(strPath))
                    {
                        strPath = m_strLogPath;
                    }

                    strLogName = LogFileName;
                    // Nothing is written when the folder, file name or message is empty, for
                    // example when no application name could be derived.
                    if (!string.IsNullOrEmpty(strPath) && !string.IsNullOrEmpty(strLogName) && !string.IsNullOrEmpty(strMsg))
                    {
                        // Covers the fallback folder and custom logPath values that lack a
                        // trailing separator.
                        if (!strPath.EndsWith("\\") && !strPath.EndsWith("/")) { strPath += "\\"; }
                        // One file per calendar day, chosen from the current clock at each write.
                        strLogFile = strPath + strLogName + DateTime.Now.ToString("yyyy-MM-dd") + ".Log";

                        // A line reads like "HH:mm:ss.fff" after the date, then two spaces, a
                        // level letter, two spaces and the message. A level outside the five cases
                        // adds no letter.
                        logLevelString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff  ");
                        switch (logLevel)
                        {
                            case LogLevel.Debug:
                                logLevelString += "D  ";
                                break;
                            case LogLevel.Info:
                                logLevelString += "I  ";
                                break;
                            case LogLevel.Warn:
                                logLevelString += "W  ";
                                break;
                            case LogLevel.Error:
                                logLevelString += "E  ";
                                break;
                            case LogLevel.Fatal:
                                logLevelString += "F  ";
                                break;
                            default:
                                break;
                        }
                        if (includingStackTrace)
                        {
                            // The stack text follows on the next line. Each frame line from
                            // GetStackTrace ends with CRLF, so no extra line break is added.
                            logLevelString += string.Format("{0}\r\n{1}", strMsg, GetStackTrace());
                        }
                        else
                        {
                            logLevelString += strMsg + "\r\n";
                        }

                        // Bytes come from Encoding.Default, so the encoding depends on the runtime
                        // and system settings.
                        byteContents = System.Text.Encoding.Default.GetBytes(logLevelString);
                        // Opening with OpenOrCreate and then seeking to the end appends.
                        // FileShare.Write lets other handles write to the file at the same time.
                        using (FileStream fs = new FileStream(strLogFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                        {
                            fs.Seek(0, SeekOrigin.End);
                            fs.Write(byteContents, 0, byteContents.Length);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 标识一段文字输出
        /// </summary>
        /// <param name="strMsg">要输出的文字信息</param>
        /// <param name="bWriteLog">是否同时写入日志文件</param>
        public static void OutputMsg(string strMsg, bool bWriteLog = true)
        {
            //写日志文件
            if (bWriteLog)
            {
                // With a string, a bool and a LogLevel, this call binds to the three-parameter
                // overload, so it writes at Debug level without a stack trace.
                WriteLog(strMsg, true, LogLevel.Debug);
            }
        }


        /// <summary>
        /// 标识一段文字输出
        /// </summary>
        /// <param name="strMsg">要输出的文字信息</param>
        /// <param name="logPath">日志路径</param>
        /// <param name="bWriteLog">是否写入日志文件</param>
        public static void OutputMsg(string strMsg, string logPath, bool bWriteLog = true)
        {
            //写日志文件
            if (bWriteLog)
            {
                string logPath1 = logPath;
                // Binds to the full overload: custom folder, no stack trace, Debug level.
                WriteLog(strMsg, false, true, logPath1);
            }
        }

        /// <summary>
        /// 标识一段文字输出
        /// </summary>
        /// <param name="ex">要输出的异常信息</param>
        /// <param name="bWriteLog">是否同时写入日志文件</param>
        public static void OutputMsg(Exception ex, bool bWriteLog = true)
        {
            // Joins the message and stack trace with CRLF and logs them through the Debug-level
            // path.
            OutputMsg(ex.Message + "\r\n"
            + ex.StackTrace, bWriteLog);
        }

        /// <summary>
        /// 标识一段文字输出
        /// </summary>
        /// <param name="strMsg">要输出的文字信息</param>
        /// <param name="bWriteLog">是否同时写入日志文件</param>
        public static void OutputErrorMsg(string strMsg, bool bWriteLog = true)
        {
            //写日志文件
            if (bWriteLog)
            {
                // Same as OutputMsg but at Error level, so it survives a higher threshold.
                WriteLog(strMsg, true, LogLevel.Error);
            }
        }

        /// <summary>
        /// 输出调用堆栈信息
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bWriteLog"></param>
        public static void OutputStackTraceMsg(string strMsg, bool bWriteLog = true)
        {
            //写日志文件
            if (bWriteLog)
            {
                bool includingStackTrace = true;
                // The only Debug-level path that adds the caller's stack frames, written to the
                // default folder.
                WriteLog(strMsg, includingStackTrace, true, string.Empty);
            }
        }

        /// <summary>
        /// 输出方法调用堆栈信息，UI系统内部使用
        /// </summary>
        public static void PrintOwnSourceStackTrace()
        {
            // Lists only frames from assemblies whose full name contains "WelneTro.", one log line
            // per frame.
            StackTrace stack = new StackTrace(true);
            for (int frameIndex = 0; frameIndex < stack.FrameCount; ++frameIndex)
            {
                StackFrame sf = stack.GetFrame(frameIndex);
                MethodBase currMethodBase = sf.GetMethod();
                // Matches on the assembly's full name containing "WelneTro.", so an assembly named
                // exactly "WelneTro" would not match.
                if (currMethodBase.DeclaringType.Assembly.FullName.Contains("WelneTro."))
                {
                    // Each matching frame becomes its own Debug-level log line, with the declaring
                    // type printed first even though it is the fifth format argument.
                    OutputMsg(string.Format("declaringType: {4}, method: {0}, lineNum: {1}, colNum: {2}, fileName: {3}", sf.GetMethod(), sf.GetFileLineNumber(), sf.GetFileColumnNumber(), Path.GetFileName(sf.GetFileName()), sf.GetMethod().DeclaringType), true);
                }
            }
        }

        public static void OutputLog(string strMsg, LogLevel logLevel = LogLevel.Info)
        {
            // Defaults to Info, unlike OutputMsg, and never adds a stack trace.
            WriteLog(strMsg, true, logLevel);
        }

        public static void OutputLog(string strMsg, string logPath, LogLevel logLevel = LogLevel.Info)
        {
            string logPath1 = logPath;
            LogLevel logLevel1 = logLevel;
            // Custom folder with a caller-chosen level and no stack trace.
            WriteLog(strMsg, false, true, logPath1, logLevel1);
        }

        public static void OutputLog(Exception ex, LogLevel logLevel = LogLevel.Info)
        {
            LogLevel logLevel1 = logLevel;
            OutputLog(ex.Message + "\r\n" + ex.StackTrace, logLevel1);
        }

        public static void OutputErrorLog(string strMsg, LogLevel logLevel = LogLevel.Error)
        {
            LogLevel logLevel1 = logLevel;
            // Goes through the same path as OutputLog. Only the default level differs.
            WriteLog(strMsg, true, logLevel1);
        }

        public static void OutputStackTraceLog(string strMsg, LogLevel logLevel = LogLevel.Info)
        {
            bool includingStackTrace = true;
            LogLevel logLevel1 = logLevel;
            // Like OutputStackTraceMsg but with a caller-chosen level, Info by default.
            WriteLog(strMsg, includingStackTrace, true, string.Empty, logLevel1);
        }

        /// <summary>
        /// 获取文件名、行号、列号、方法名
        /// </summary>
        /// <returns></returns>
        private static string GetStackTrace()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Skipping 3 frames drops GetStackTrace, WriteLog and the public OutputStackTrace
            // method, so the listing starts at the code that asked for the trace.
            StackTrace stackTrace = new StackTrace(3, true);
            StackFrame[] stackFrames = stackTrace.GetFrames();
            foreach (StackFrame stackFrame in stackFrames)
            {
                string fileName = stackFrame.GetFileName();
                // Frames without file information, such as those from assemblies built without
                // symbols, are left out entirely.
                if (!string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.GetFileName(fileName);
                    stringBuilder.Append(string.Format("+ 文件名{0}, 行{1}, 列{2}, 方法{3}\r\n", fileName, stackFrame.GetFileLineNumber(), stackFrame.GetFileColumnNumber(), stackFrame.GetMethod().ToString()));
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Uses the same filter and line format as WriteLog but never adds a stack trace. It writes
        /// to the operation-log folder under its own lock, and Path.Combine supplies any missing
        /// separator.
        /// </summary>
        public static void OutputOperationLog(string strMsg, LogLevel logLevel = LogLevel.Debug)
        {
            if (s_LogLevel > logLevel)
            {
                return;
            }

            string strLogFile;
            Byte[] byteContents;
            String strPath, strLogName;

            string logLevelString = null;
            try
            {
                lock (m_operationLogLock)
                {
                    strPath = m_strOperationLogPath;
                    strLogName = LogFileName;
                    if (!string.IsNullOrEmpty(strPath) && !string.IsNullOrEmpty(strLogName) && !string.IsNullOrEmpty(strMsg))
                    {
                        strLogFile = Path.Combine(strPath, strLogName + DateTime.Now.ToString("yyyy-MM-dd") + ".Log");

                        logLevelString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff  ");
                        switch (logLevel)
                        {
                            case LogLevel.Debug:
                                logLevelString += "D  ";
                                break;
                            case LogLevel.Info:
                                logLevelString += "I  ";
                                break;
                            case LogLevel.Warn:
                                logLevelString += "W  ";
                                break;
                            case LogLevel.Error:
                                logLevelString += "E  ";
                                break;
                            case LogLevel.Fatal:
                                logLevelString += "F  ";
                                break;
                            default:
                                break;
                        }
                        logLevelString += strMsg + "\r\n";

                        byteContents = System.Text.Encoding.Default.GetBytes(logLevelString);
                        // Appends the same way as WriteLog, and any error is swallowed by the
                        // empty catch below.
                        using (FileStream fs = new FileStream(strLogFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                        {
                            fs.Seek(0, SeekOrigin.End);
                            fs.Write(byteContents, 0, byteContents.Length);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}

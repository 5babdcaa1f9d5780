/*
 * Connects the running WPF business process to an external process-watcher executable and keeps
 * that link alive. ConnectToPWatcher creates the one shared PWClient. Its Opened handler logs in
 * with the process ID, entry assembly path and business name, and its Closed handler launches the
 * watcher executable once. After a successful login, two background loops start: one sends
 * heartbeats, and the other polls the watcher's process and shuts the application down when that
 * process is gone. Exit handlers registered on the application's dispatcher send a normal-exit
 * notice only for the expected exit code.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using WelneTro.ProcessWatcher.Communication;

namespace WelneTro.ProcessWatcher.Dispatch
{
    public class PWatcherConnector
    {
        /// <summary>
        /// Created lazily on the first read of SingleInstance and reused afterwards, so every
        /// caller shares one PWClient.
        /// </summary>
        private static PWatcherConnector s_pWatcherConnector;

        public static PWatcherConnector SingleInstance
        {
            get
            {
                if (s_pWatcherConnector == null)
                {
                    s_pWatcherConnector = new PWatcherConnector();
                }
                return s_pWatcherConnector;
            }
        }

        /// <summary>
        /// A bare file name, resolved against UiApplication.StartUpPath in ConnectToPWatcher.
        /// </summary>
        readonly string m_processWatcherFileName;

        public PWClient PWClient { get; private set; }

        /// <summary>
        /// PWClient is assigned before the connection opens or login succeeds, so this turns true
        /// at the start of the first real connect attempt. Later calls to ConnectToPWatcher then do
        /// nothing.
        /// </summary>
        public bool IsBeingWatched
        {
            get
            {
                return PWClient != null;
            }
        }

        private PWatcherConnector()
        {
            m_processWatcherFileName = @"WelneTro.ProcessWatcher.exe";
        }
        /// <summary>
        /// 连接到进程监视器
        /// </summary>
        /// <param name="pwatcherName">进程监视器的名称,这个名称相当于进程监视器的ID</param>
        /// <param name="businessName">业务自己的名称</param>
        /// <param name="correctExitCode">让业务进程正常退出时返回的退出码</param>
        public void ConnectToPWatcher(string pwatcherName, string businessName, int correctExitCode = 0)
        {
            if (string.IsNullOrEmpty(pwatcherName))
            {
                throw new ArgumentNullException("进程监视器的名称不能为空!");
            }
            //判断是否还没有连接到进程监视器
            if (!IsBeingWatched)
            {
                // If the watcher executable is missing beside the application, no client is
                // created and IsBeingWatched stays false.
                string processWatcherFileName = Path.Combine(UiApplication.StartUpPath, m_processWatcherFileName);
                if (File.Exists(processWatcherFileName))
                {
                    if (PWClient == null)
                    {
                        bool isFinished = false;
                        PWClient = new PWClient(pwatcherName);
                        // The handlers capture this local, so they work on the client created
                        // here.
                        var pwClient = PWClient;
                        pwClient.Opened += (sender, e) =>
                        {
                            // Login is sent only after the channel reports Opened. Its callback
                            // sets isFinished, which is the flag handed to MakeUIAlive below.
                            LoginToPWatcher(pwClient, System.Diagnostics.Process.GetCurrentProcess().Id,
                                Assembly.GetEntryAssembly().Location, businessName, correctExitCode, () =>
                                {
                                    isFinished = true;
                                });
                        };
                        // Guards the launch so the watcher executable is started at most once per
                        // call, however many times Closed is raised.
                        bool hasStartedPWatcher = false;
                        pwClient.Closed += (sender, e) =>
                        {
                            TestHelper.OutputMsg("连接不上进程监视器", true);
                            if (!hasStartedPWatcher)
                            {
                                hasStartedPWatcher = true;
                                StartPWatcher(processWatcherFileName, pwatcherName);
                            }
                        };

                        PWClient.Connect();

                        // isFinished is passed by ref to the variable the lambda captured, so the
                        // login callback's write is visible to MakeUIAlive.
                        ThreadRunHelper.MakeUIAlive(ref isFinished, -1);
                    }
                }
            }
        }


        /// <summary>
        /// 登录到进程监视器
        /// </summary>
        /// <param name="pwClient"></param>
        /// <param name="currentProcessID">当前进程的ID</param>
        /// <param name="applicationName">当前程序文件的全路径名称</param>
        /// <param name="businessName">业务名称</param>
        /// <param name="correctExitCode">让业务进程正常退出时返回的退出码</param>
        /// <param name="loginResult">登录回调</param>
        void LoginToPWatcher(PWClient pwClient, int currentProcessID, string applicationName,
            string businessName, int correctExitCode,
            Action loginResult)
        {
            // Does nothing if the client is null or not open.
            if (pwClient != null && pwClient.IsOpen)
            {
                // The payload order is process ID, application path, then business name. The
                // reply's MessageData[0] is read back as the watcher's process ID.
                PWMessageBag msgRnd = new PWMessageBag((int)PWOffer.Login4Client);
                msgRnd.MessageData.Add(currentProcessID);
                msgRnd.MessageData.Add(applicationName);
                msgRnd.MessageData.Add(businessName);
                pwClient.SendMessageBag(msgRnd, (comm, msgRnd_, msgRst) =>
                {
                    TestHelper.OutputMsg(string.Format("登录成功: {0}, 结果码: {1}",
                            PWResultCodeHelper.IsOK(msgRnd_.MessageBagHead.ResultCode),
                            msgRnd_.MessageBagHead.ResultCode), true);
                    // On an OK result code, the watcher's process ID is unboxed as an int, which
                    // throws if the reply holds another type. The alive check and heartbeat start
                    // before loginResult runs.
                    if (PWResultCodeHelper.IsOK(msgRnd_.MessageBagHead.ResultCode))
                    {
                        int pwatcherProcessID = (int)msgRnd_.MessageData[0];
                        StartCheckPWatcherIsAlive(pwatcherProcessID, businessName);
                        StartCommunicateWithPWatcher(businessName, correctExitCode);
                        if (loginResult != null)
                        {
                            loginResult();
                        }
                    }
                    else
                    {
                        // A non-OK result code resends the same login with the same arguments and
                        // callback, so loginResult runs only after some attempt succeeds.
                        LoginToPWatcher(pwClient, currentProcessID,
                            applicationName, businessName, correctExitCode,
                            loginResult);
                    }
                }, 6000);
            }
        }
        /// <summary>
        /// 启动进程监视器
        /// </summary>
        /// <param name="processWatcherFileName"></param>
        void StartPWatcher(string processWatcherFileName, string pwatcherName)
        {
            if (File.Exists(processWatcherFileName))
            {
                Assembly currentAssembly = Assembly.GetEntryAssembly();

                //用新进程启动进程监视器
                System.Diagnostics.ProcessStartInfo procInfo = new System.Diagnostics.ProcessStartInfo();
                procInfo.FileName = processWatcherFileName;
                // The watcher name is the only command-line argument. A name with spaces is passed
                // unquoted.
                procInfo.Arguments = string.Format("{0}", pwatcherName);
                procInfo.UseShellExecute = true;
                var proc = new System.Diagnostics.Process() { StartInfo = procInfo };
                proc.Start();
            }
        }
        /// <summary>
        /// 向进程监视器发定期心跳消息
        /// </summary>
        /// <param name="businessName"></param>
        /// <param name="correctExitCode"></param>
        void StartCommunicateWithPWatcher(string businessName, int correctExitCode)
        {
            //启动用于同进程监视器通讯的线程
            var pwClient = PWClient;
            if (pwClient != null)
            {
                // Sends one Heartbeat with no reply callback, then sleeps about a second, for the
                // life of the process.
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        var msgRnd = new PWMessageBag((int)PWOffer.Heartbeat);
                        pwClient.SendMessageBag(msgRnd, null, 6000);

                        System.Threading.Thread.Sleep(1000);
                    }
                });

                var app = System.Windows.Application.Current;
                // The exit handlers are attached only while the dispatcher is running. Once
                // shutdown has started, none are registered.
                if (app != null && app.Dispatcher != null && !app.Dispatcher.HasShutdownFinished && !app.Dispatcher.HasShutdownStarted)
                {
                    // Queued onto the dispatcher, because the login reply that reaches here may
                    // arrive on another thread.
                    app.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        #region 注册业务退出处理逻辑

                        bool outOfMemoryHappened = false;
                        app.DispatcherUnhandledException += (sender, e) =>
                        {
                            if (!e.Handled)
                            {
                                // The exact type is compared, so subclasses of
                                // OutOfMemoryException are not recorded. Exceptions already marked
                                // Handled are also ignored.
                                if (e.Exception.GetType() == typeof(System.OutOfMemoryException))
                                {
                                    outOfMemoryHappened = true;
                                }
                            }
                        };

                        app.Exit += (sender, e) =>
                        {
                            int exitCode = e.ApplicationExitCode;
                            // The normal/abnormal word in this log depends only on the exit code.
                            // For example, with correctExitCode 0, exit code 0 logs as normal even
                            // after an OutOfMemoryException, yet no notice is sent below.
                            TestHelper.OutputMsg(string.Format("业务({0})己{3}退出, 退出码: {1}, 曾经发生内存不足异常({2})",
                                businessName, exitCode, outOfMemoryHappened, exitCode == correctExitCode ? "正常" : "异常"), true);
                            TestHelper.PrintOwnSourceStackTrace();
                            // Both conditions must hold: the exit code equals correctExitCode and
                            // no out-of-memory was recorded. Any other exit leaves the watcher
                            // without a normal-exit notice.
                            if (exitCode == correctExitCode && !outOfMemoryHappened)
                            {
                                TestHelper.OutputMsg(string.Format("业务({0})通知进程监视器己正常退出, 退出码: {1}", businessName,exitCode), true);
                                bool isFinished = false;
                                PWMessageBag msgRnd = new PWMessageBag((int)PWOffer.NotifyBussinessNormallyExited);
                                pwClient.SendMessageBag(msgRnd, (comm, msgRnd_, msgRst) =>
                                {
                                    isFinished = true;
                                }, 6000);
                                // Gives the notice's reply callback a chance to set isFinished,
                                // using the timeout argument of 1000 rather than the -1 used
                                // during connect.
                                ThreadRunHelper.MakeUIAlive(ref isFinished, 1000);
                            }
                        };
                        #endregion
                    }));
                }
            }
        }
        /// <summary>
        /// 启动一个线程，专门检测进程监视器是否还活着，如果发现异常就立即关掉自身
        /// </summary>
        /// <param name="pwatcherProcessID"></param>
        /// <param name="businessName"></param>
        void StartCheckPWatcherIsAlive(int pwatcherProcessID, string businessName)
        {
            //启动一个线程，专门检测进程监视器是否还活着，如果发现异常就立即关掉自身

            Task.Factory.StartNew(() =>
            {
                bool success;
                System.Diagnostics.Process pwatcherProcess;

                while (true)
                {
                    success = true;
                    try
                    {
                        // GetProcessById throws when no process has that ID. This lands in the
                        // catch and counts as the watcher being gone, just like HasExited.
                        pwatcherProcess = System.Diagnostics.Process.GetProcessById(pwatcherProcessID);
                        if (pwatcherProcess == null || pwatcherProcess.HasExited)
                        {
                            success = false;
                            break;
                        }
                        else
                        {
                            // Polls about ten times a second while the watcher is running.
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        TestHelper.OutputMsg(string.Format("业务({1})检测进程监视器(进程ID: {0})保活状态异常, 原因: {2}",
                            pwatcherProcessID, businessName, ex.Message), true);
                        break;
                    }
                }

                // success is false on every path out of the loop, because the loop exits only by
                // break.
                if (!success)
                {
                    var app = System.Windows.Application.Current;
                    if (app != null && app.Dispatcher != null && !app.Dispatcher.HasShutdownFinished && !app.Dispatcher.HasShutdownStarted)
                    {
                        app.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            //关闭自身时，要返回一个不等于正常退出时的退出码
                            int exitCode = (int)ExitCodeDefine.ExitWhenPWatcherNotExistIntime;
                            TestHelper.OutputMsg(string.Format("由于进程监视器(进程ID: {0})己退出, 自动退出业务({1}), 退出码: {2}",
                                pwatcherProcessID, businessName, exitCode), true);

                            // Shutdown raises the Exit handler registered above. No normal-exit
                            // notice is sent there unless correctExitCode happens to equal this
                            // code.
                            app.Shutdown(exitCode);
                        }));
                    }
                }
            });
        }
    }
}

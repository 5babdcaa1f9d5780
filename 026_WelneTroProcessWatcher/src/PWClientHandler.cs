/*
 * Serves one connected pipe client by reacting to the message bags it sends, chosen by message ID.
 * ID 1 registers a process to watch. If this watcher is that process's parent, it replies and
 * starts a background loop; otherwise it kills the process and launches the executable again. ID 2
 * refreshes the feed time, and ID 3 clears the restart flag and replies. The loop runs on a task
 * and reads LastFeedTime and ShouldStartNewProcess, which the message handler writes. It kills the
 * process after ten seconds without a feed and restarts the executable once the process has gone,
 * unless ID 3 arrived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelneTro.Communication;
using WelneTro.ProcessWatcher.Communication;

namespace WelneTro.ProcessWatcher
{
    public class PWClientHandler
    {
        #region Fields

        /// <summary>
        /// Seconds allowed between feed messages (ID 2) before the watched process is killed.
        /// </summary>
        private const int FEED_OVER_TIME = 10;

        #endregion Fields

        #region Constructors

        public PWClientHandler(PWClient pwClient)
        {
            if (pwClient != null)
            {
                pwClient.MessageBagReceived += pwClient_MessageBagReceived;
            }

            ShouldStartNewProcess = false;
            IsSubProcess = false;
            // MinValue is never compared in the loop, because StartWatchProcess sets the feed time
            // to now before polling begins.
            LastFeedTime = DateTime.MinValue;
        }

        #endregion Constructors

        #region Properties

        public int ProcessID { get; private set; }

        public string ApplicationName { get; private set; }

        public string BusinessName { get; private set; }

        public DateTime LastFeedTime { get; private set; }

        public bool ShouldStartNewProcess { get; private set; }

        public bool IsSubProcess { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Nothing starts unless the ID is positive and the executable path exists. The loop below
        /// ends only when the process is gone, either because it exited or because it was killed
        /// for timing out.
        /// </summary>
        private void StartWatchProcess(int processID, string applicationName, string businessName)
        {
            if (processID > 0 && File.Exists(applicationName))
            {
                // Without this reset, the first check would compare against MinValue and kill the
                // process at once.
                LastFeedTime = DateTime.Now;

                Task.Factory.StartNew(() =>
                {
                    bool isAlive;
                    Process process;
                    do
                    {
                        // The first check happens after a one-second wait, so the process is given
                        // at least that long after registration.
                        Thread.Sleep(1000);
                        isAlive = true;

                        try
                        {
                             // GetProcessById throws when no process has that ID. The catch treats
                             // that as "not alive" and leaves process null.
                             process = Process.GetProcessById(processID);                           
                             if (process == null || process.HasExited)
                             {
                                 isAlive = false;
                             }
                        }
                        catch (Exception)
                        {
                            isAlive = false;
                            process = null;
                        }

                        if (isAlive)
                        {
                            // Example: a feed at 12:00:00 and a check at 12:00:10 give 10 seconds,
                            // which meets FEED_OVER_TIME, so the process is killed.
                            if ((DateTime.Now - LastFeedTime).TotalSeconds >= FEED_OVER_TIME)
                            {
                                TestHelper.OutputMsg(string.Format("由于超时没有收到保活包, 关闭进程(AppName: {0}, 业务({1}, 进程ID: {2}))",
                                     applicationName, businessName, processID), true);

                                isAlive = false;

                                try
                                {
                                    if (process != null)
                                    {
                                        process.Kill();
                                        TestHelper.OutputMsg(string.Format("主动结束进程({0}), 业务({1}, 进程ID: {2})1 原因: 进程己停止喂狗超过{3}秒", applicationName, businessName, processID, FEED_OVER_TIME), true);
                                        // Waiting for the exit means the restart step below never
                                        // overlaps with the old instance.
                                        process.WaitForExit();
                                        TestHelper.OutputMsg(string.Format("主动结束进程({0}), 业务({1}, 进程ID: {2})2 原因: 进程己停止喂狗超过{3}秒", applicationName, businessName, processID, FEED_OVER_TIME), true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TestHelper.OutputMsg(string.Format("停止关联的进程失败, 原因: {0}", ex.Message), true);
                                }
                            }
                        }
                    } while (isAlive);

                    // The flag is cleared only by message ID 3. A process that exits on its own
                    // without that message, or is killed for timing out, is therefore started
                    // again.
                    if (ShouldStartNewProcess)
                    {
                        if (File.Exists(applicationName))
                        {
                            process = Process.Start(applicationName);
                            if (process != null)
                            {
                                // The new ID is recorded in ProcessID. The task still finishes
                                // after this branch.
                                ProcessID = process.Id;
                                processID = ProcessID;
                            }
                            TestHelper.OutputMsg(string.Format("喂狗超时启动新的业务({1}, 进程ID: {2}), 文件({0})", applicationName, businessName, processID), true);
                        }
                        else
                        {
                            TestHelper.OutputMsg(string.Format("喂狗超时启动新的业务({1}, 进程ID: {2})时, 文件({0})不存在!", applicationName, businessName, processID), true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs for each bag the client delivers. Bags whose result code is not OK are ignored, as
        /// are IDs other than 1, 2 and 3.
        /// </summary>
        private void pwClient_MessageBagReceived(object sender, MessageBagEventArgs<PWMessageHead, PWMessageBag> e)
        {
            PWClient pwClient = sender as PWClient;

            PWMessageBag pwMessageBag = e.MessageBag;
            if (pwMessageBag != null)
            {
                if (PWResultCodeHelper.IsOK(pwMessageBag.MessageBagHead.ResultCode))
                {
                    switch (pwMessageBag.MessageBagHead.MsgID)
                    {
                        case 1:
                            {
                                // Expects the data in this order: [0] the process ID as a boxed
                                // int, [1] the executable path and [2] the business name. A
                                // non-int at [0] makes the cast throw.
                                ProcessID = (int)pwMessageBag.MessageData[0];
                                ApplicationName = pwMessageBag.MessageData[1] as string;
                                BusinessName = pwMessageBag.MessageData[2] as string;
                                
                                if ((!string.IsNullOrEmpty(ApplicationName)) && File.Exists(ApplicationName))
                                {
                                    PWMessageBag respMessageBag;

                                    Process process = null;
                                    try
                                    {
                                        process = Process.GetProcessById(ProcessID);
                                    }
                                    catch (Exception ex)
                                    {
                                        TestHelper.OutputMsg(string.Format("获取监视的进程(ID: {0})异常, 原因: {1}", ProcessID, ex.Message), true);
                                    }

                                    // If the process cannot be found or has already exited,
                                    // nothing else happens and no reply is sent.
                                    if (process != null && !process.HasExited)
                                    {
                                        int currentID = Process.GetCurrentProcess().Id;
                                        var parent = process.Parent();
                                        // The process is adopted only when its parent is this
                                        // watcher. Parent returns null when the lookup fails, and
                                        // that case falls to the kill-and-restart branch.
                                        if ( (parent != null) && parent.Id == currentID)
                                        {
                                            IsSubProcess = true;

                                            // The reply carries this watcher's process ID and is
                                            // sent with the request's OrderID.
                                            respMessageBag = new PWMessageBag(65537);
                                            respMessageBag.MessageData.Add(currentID);
                                            pwClient.SendResponseMessageBag(respMessageBag, pwMessageBag.OrderID);

                                            // Set before the loop starts, so a process that dies
                                            // is restarted unless a later ID 3 message clears the
                                            // flag.
                                            ShouldStartNewProcess = true;

                                            StartWatchProcess(ProcessID, ApplicationName, BusinessName);
                                        }
                                        else
                                        {
                                            // Replaces a process this watcher did not start: it
                                            // kills that one and launches the executable again,
                                            // which makes this watcher the new instance's parent.
                                            // No reply is sent and no watch loop starts in this
                                            // branch.
                                            try
                                            {
                                                process.Kill();
                                            }
                                            catch (Exception ex) { }

                                            process = Process.Start(ApplicationName); // start new business

                                            if (process != null)
                                            {
                                                ProcessID = process.Id;                               
                                            }
                                            TestHelper.OutputMsg(string.Format("业务登录启动新的业务({1}, 进程ID: {2}), 文件({0})", ApplicationName, BusinessName, ProcessID), true);
                                        }
                                    }
                                }
                            }
                            break;

                        case 2:
                            LastFeedTime = DateTime.Now;
                            break;
                        case 3:
                            // Clearing the flag stops the loop from restarting the process once it
                            // exits. It also lets the manager shut the watcher down after the last
                            // client closes.
                            ShouldStartNewProcess = false;

                            PWMessageBag logoutRespMessageBag = new PWMessageBag(65539);
                            pwClient.SendResponseMessageBag(logoutRespMessageBag, pwMessageBag.OrderID);

                            TestHelper.OutputMsg(string.Format("业务({1}, 进程ID: {2})己正常退出, 文件({0})", ApplicationName, BusinessName, ProcessID), true);
                            break;
                    }
                }                
            }

        }
        #endregion Methods
    }
}

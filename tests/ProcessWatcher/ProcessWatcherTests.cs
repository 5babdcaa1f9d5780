using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WelneTro.ProcessWatcher;
using WelneTro.ProcessWatcher.Communication;
using Xunit;

namespace Tests.ProcessWatcher
{
    /// <summary>
    /// The watcher side is 026's PWClientManager (the pipe server and one PWClientHandler per
    /// accepted pipe), the business side a PWClient as 023 uses it. The "business" is a `sleep`
    /// process; the program the watcher restarts is a script that appends its pid to a marker file.
    /// </summary>
    public class ProcessWatcherTests : IDisposable
    {
        private const int WAIT = 5000;

        private readonly string m_dir;
        private readonly string m_app;
        private readonly string m_marker;
        private readonly string m_pipeName = "PWTest" + Guid.NewGuid().ToString("N");
        private readonly List<Process> m_processes = new List<Process>();
        private readonly List<PWClient> m_clients = new List<PWClient>();

        public ProcessWatcherTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "pwtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
            m_marker = Path.Combine(m_dir, "started");
            m_app = Path.Combine(m_dir, "business.sh");
            File.WriteAllText(m_app, "#!/bin/sh\necho $$ >> '" + m_marker + "'\n");
            Process.Start(new ProcessStartInfo("chmod", "+x " + m_app) { UseShellExecute = false }).WaitForExit();
        }

        public void Dispose()
        {
            // The script goes first, so a watch loop that sees its business die starts nothing.
            try { Directory.Delete(m_dir, true); } catch { }
            foreach (var client in m_clients) client.Close();
            foreach (var process in m_processes)
            {
                try { if (!process.HasExited) process.Kill(); } catch { }
            }
            PWClientManager.SingleInstance.Stop();
        }

        [Fact]
        public void Login_OverPipe_CallbackGetsReplyWithWatcherProcessID()
        {
            // 026 sends this reply only after its parent check, which reads Windows performance
            // counters (Parent() is null under Mono); the reply is sent here as PWClientHandler sends it.
            var server = new PWServer(m_pipeName, 200);
            string msg;
            Assert.True(server.Start(out msg), msg);
            List<object> loginData = null;
            server.BeginAcceptNamePipeClient(ar =>
            {
                var accepted = server.EndAcceptNamePipeClient(ar);
                accepted.MessageBagReceived += (sender, e) =>
                {
                    loginData = e.MessageBag.MessageData;
                    var respMessageBag = new PWMessageBag(PWMessageID.PWM_0x00010001);
                    respMessageBag.MessageData.Add(4321);
                    ((PWClient)sender).SendResponseMessageBag(respMessageBag, e.MessageBag.OrderID);
                };
            }, server);

            try
            {
                var client = Connect();
                var login = new PWMessageBag((int)PWOffer.Login4Client);
                login.MessageData.Add(1234);
                login.MessageData.Add(m_app);
                login.MessageData.Add("biz");
                PWMessageBag reply = null, request = null;
                var replied = new ManualResetEvent(false);
                client.SendMessageBag(login, (comm, msgRnd, msgRst) => { reply = msgRnd; request = msgRst; replied.Set(); }, 6000);

                Assert.True(replied.WaitOne(WAIT));
                Assert.Equal(new object[] { 1234, m_app, "biz" }, loginData);
                Assert.Same(login, request);
                Assert.Equal(PWMessageID.PWM_0x00010001, reply.MessageBagHead.MsgID);
                Assert.True(reply.MessageBagHead.ResultCode.IsOK());
                Assert.Equal(4321, (int)reply.MessageData[0]);
            }
            finally
            {
                server.Stop(out msg);
            }
        }

        [Fact]
        public void UnansweredRequest_TimeoutReplyReachesCallback()
        {
            // 023 retries a login on this reply; a watcher that accepts the pipe and never answers.
            var server = new PWServer(m_pipeName, 200);
            string msg;
            Assert.True(server.Start(out msg), msg);
            server.BeginAcceptNamePipeClient(ar => server.EndAcceptNamePipeClient(ar), server);

            try
            {
                var client = Connect(new QuickTimeoutClient(m_pipeName));
                var login = new PWMessageBag((int)PWOffer.Login4Client);
                login.MessageData.Add(1234);
                login.MessageData.Add(m_app);
                login.MessageData.Add("biz");
                PWMessageBag reply = null;
                var replied = new ManualResetEvent(false);
                client.SendMessageBag(login, (comm, msgRnd, msgRst) => { reply = msgRnd; replied.Set(); }, 300);

                Assert.True(replied.WaitOne(WAIT));
                Assert.Equal(PWResultCode.Timeout, reply.MessageBagHead.ResultCode);
            }
            finally
            {
                server.Stop(out msg);
            }
        }

        [Fact]
        public void Heartbeats_KeepWatchedBusinessAlive()
        {
            var business = StartBusiness();
            PWClientHandler handler;
            var client = ConnectToManager(out handler);
            WatchAsChild(handler, business);
            // One second short of the 10 s limit: without a heartbeat the next check kills it.
            SetProperty(handler, "LastFeedTime", DateTime.Now.AddSeconds(-9));

            for (int i = 0; i < 10; i++)
            {
                client.SendMessageBag(new PWMessageBag((int)PWOffer.Heartbeat), null, 6000);
                Thread.Sleep(300);
            }

            Assert.False(business.HasExited);
            Assert.True((DateTime.Now - handler.LastFeedTime).TotalSeconds < 1);
            Assert.False(File.Exists(m_marker));
        }

        [Fact]
        public void StoppedHeartbeat_BusinessIsKilledAndStartedAgain()
        {
            var business = StartBusiness();
            PWClientHandler handler;
            ConnectToManager(out handler);
            WatchAsChild(handler, business);
            // The last heartbeat came more than the code's 10 s ago.
            SetProperty(handler, "LastFeedTime", DateTime.Now.AddSeconds(-11));

            Assert.True(business.WaitForExit(WAIT));
            Assert.True(WaitFor(() => File.Exists(m_marker)));
            Assert.True(WaitFor(() => File.ReadAllText(m_marker).Trim() == handler.ProcessID.ToString()));
        }

        [Fact]
        public void NormalExitNotice_IsAnsweredAndStopsRestart()
        {
            var business = StartBusiness();
            PWClientHandler handler;
            var client = ConnectToManager(out handler);
            WatchAsChild(handler, business);

            PWMessageBag reply = null;
            var replied = new ManualResetEvent(false);
            client.SendMessageBag(new PWMessageBag((int)PWOffer.NotifyBussinessNormallyExited), (comm, msgRnd, msgRst) => { reply = msgRnd; replied.Set(); }, 6000);
            Assert.True(replied.WaitOne(WAIT));
            Assert.Equal(PWMessageID.PWM_0x00010003, reply.MessageBagHead.MsgID);
            Assert.True(reply.MessageBagHead.ResultCode.IsOK());
            Assert.False(handler.ShouldStartNewProcess);

            business.Kill();
            business.WaitForExit();
            // The watch loop looks once a second; give it two looks.
            Thread.Sleep(2500);
            Assert.False(File.Exists(m_marker));
        }

        [Fact]
        public void Login_FromProcessNotWatchersChild_KillsItAndStartsApplication()
        {
            // A grandchild: its parent shell has exited, so it is nobody's child here (on Windows
            // the parent comes from performance counters, under Mono Parent() is null: same branch).
            var shell = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 30 >/dev/null 2>&1 & echo $!\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            int pid = int.Parse(shell.StandardOutput.ReadLine());
            shell.WaitForExit();
            PWClientHandler handler;
            var client = ConnectToManager(out handler);

            try
            {
                var login = new PWMessageBag((int)PWOffer.Login4Client);
                login.MessageData.Add(pid);
                login.MessageData.Add(m_app);
                login.MessageData.Add("biz");
                client.SendMessageBag(login, (comm, msgRnd, msgRst) => { }, 6000);

                Assert.True(WaitFor(() => File.Exists(m_marker)));
                Assert.True(WaitFor(() => !IsRunning(pid)));
                Assert.Equal(m_app, handler.ApplicationName);
                Assert.Equal("biz", handler.BusinessName);
                Assert.True(WaitFor(() => File.ReadAllText(m_marker).Trim() == handler.ProcessID.ToString()));
                Assert.False(handler.IsSubProcess);
                Assert.False(handler.ShouldStartNewProcess);
            }
            finally
            {
                try { Process.GetProcessById(pid).Kill(); } catch { }
            }
        }

        [Fact]
        public void Client_WithoutWatcher_RaisesClosedThenReconnectsOnceWatcherListens()
        {
            // 023 starts the watcher on Closed and relies on the client's reconnect to log in.
            var client = new PWClient(m_pipeName);
            m_clients.Add(client);
            var closed = new ManualResetEvent(false);
            var opened = new ManualResetEvent(false);
            client.Closed += (s, e) => closed.Set();
            client.Opened += (s, e) => opened.Set();
            client.Connect();

            Assert.True(closed.WaitOne(WAIT));
            Assert.False(client.IsOpen);
            PWClientManager.SingleInstance.Start(m_pipeName);
            Assert.True(opened.WaitOne(WAIT));
            Assert.True(client.IsOpen);
        }

        #region helpers

        private Process StartBusiness()
        {
            var process = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
            m_processes.Add(process);
            return process;
        }

        private PWClient Connect(PWClient client = null)
        {
            client = client ?? new PWClient(m_pipeName);
            m_clients.Add(client);
            var opened = new ManualResetEvent(false);
            client.Opened += (s, e) => opened.Set();
            client.Connect();
            Assert.True(opened.WaitOne(WAIT));
            return client;
        }

        /// <summary>
        /// Starts 026's manager on this test's pipe, connects a business client and returns the
        /// handler the manager made for it.
        /// </summary>
        private PWClient ConnectToManager(out PWClientHandler handler)
        {
            PWClientManager.SingleInstance.Start(m_pipeName);
            var before = Handlers().Keys.ToList();
            var client = Connect();
            PWClientHandler found = null;
            Assert.True(WaitFor(() => (found = Handlers().Where(kv => !before.Contains(kv.Key)).Select(kv => kv.Value).FirstOrDefault()) != null));
            handler = found;
            return client;
        }

        private static Dictionary<PWClient, PWClientHandler> Handlers()
        {
            var dic = (Dictionary<PWClient, PWClientHandler>)typeof(PWClientManager)
                .GetField("m_pwClientHandlerDic", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(PWClientManager.SingleInstance);
            try { return new Dictionary<PWClient, PWClientHandler>(dic); }
            catch (InvalidOperationException) { return new Dictionary<PWClient, PWClientHandler>(); }
        }

        /// <summary>
        /// What PWClientHandler does once its (Windows-only) parent check finds the business is its
        /// child: mark it, allow restarts, start watching.
        /// </summary>
        private void WatchAsChild(PWClientHandler handler, Process business)
        {
            SetProperty(handler, "IsSubProcess", true);
            SetProperty(handler, "ShouldStartNewProcess", true);
            typeof(PWClientHandler).GetMethod("StartWatchProcess", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(handler, new object[] { business.Id, m_app, "biz" });
        }

        private static void SetProperty(object target, string name, object value)
        {
            target.GetType().GetProperty(name).GetSetMethod(true).Invoke(target, new[] { value });
        }

        private static bool IsRunning(int pid)
        {
            string stat = "/proc/" + pid + "/stat";
            // A killed process whose parent is gone may linger as a zombie until it is reaped.
            return File.Exists(stat) && File.ReadAllText(stat).Split(')')[1].Trim()[0] != 'Z';
        }

        /// <summary>A PWClient that looks for timed-out requests every 100 ms instead of every 30 s.</summary>
        private class QuickTimeoutClient : PWClient
        {
            public QuickTimeoutClient(string pipeName) : base(pipeName) { }

            public override int TimeoutCheckInterval { get { return 100; } }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddMilliseconds(WAIT);
            while (DateTime.Now < end)
            {
                try { if (condition()) return true; } catch (IOException) { }
                Thread.Sleep(50);
            }
            return condition();
        }

        #endregion helpers
    }
}

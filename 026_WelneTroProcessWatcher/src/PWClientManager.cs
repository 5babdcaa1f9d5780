/*
 * Holds one lazily created instance that owns a named-pipe server, along with a dictionary that
 * maps each connected client to its handler. Start replaces any running server, starts a new one
 * and begins an asynchronous accept. Each accept callback registers a handler and listens again.
 * When a client closes, its handler is removed. If that leaves no handlers, and the removed one
 * was adopted as a child and had logged out, the application is shut down on its dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using WelneTro.ProcessWatcher.Communication;

namespace WelneTro.ProcessWatcher
{
    public class PWClientManager
    {
        #region Fields

        /// <summary>
        /// Maximum number of pipe instances passed to the server, which caps how many clients can
        /// connect at once.
        /// </summary>
        private const int DEFAULT_MAX_PIPE_INSTANCES = 200;

        private static PWClientManager s_pwClientManager;

        private PWServer m_pwServer;

        private Dictionary<PWClient, PWClientHandler> m_pwClientHandlerDic;

        #endregion Fields

        #region Constructors

        private PWClientManager()
        {
            m_pwClientHandlerDic = new Dictionary<PWClient, PWClientHandler>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Created on first access, so App's startup and every later caller share the same
        /// instance.
        /// </summary>
        public static PWClientManager SingleInstance
        {
            get
            {
                if (s_pwClientManager == null)
                {
                    s_pwClientManager = new PWClientManager();
                }

                return s_pwClientManager;
            }
        }

        #endregion Properties

        #region Methods

        public void Start(string pwatcherName)
        {
            if (!string.IsNullOrEmpty(pwatcherName))
            {
                // Stops any server from an earlier Start before a new one takes the same name.
                Stop();

                TestHelper.OutputMsg("\r\n", true);
                TestHelper.OutputMsg(string.Format("启动进程监视器(进程ID: {0})",Process.GetCurrentProcess().Id) , true);

                m_pwServer = new PWServer(pwatcherName, DEFAULT_MAX_PIPE_INSTANCES);

                string msg;
                // The message returned by Start is not checked; accepting begins regardless.
                m_pwServer.Start(out msg);
                m_pwServer.BeginAcceptNamePipeClient(AcceptNamePipeClientCallback, m_pwServer);
            }
        }

        public void Stop()
        {
            if (m_pwServer != null)
            {
                string msg;
                m_pwServer.Stop(out msg);
            }
        }

        /// <summary>
        /// Accept callback. It calls BeginAccept again even when EndAccept gives no client, so the
        /// server keeps listening for new connections.
        /// </summary>
        private void AcceptNamePipeClientCallback(IAsyncResult ar)
        {
            PWServer pwserver = ar.AsyncState as PWServer;
            if (pwserver != null)
            {
                PWClient pwClient = pwserver.EndAcceptNamePipeClient(ar);
                if (pwClient != null)
                {
                    PWClientHandler pwClientHandler = new PWClientHandler(pwClient);
                    m_pwClientHandlerDic.Add(pwClient, pwClientHandler);

                    pwClient.Closed += pwClient_Closed;
                }

                pwserver.BeginAcceptNamePipeClient(AcceptNamePipeClientCallback, pwserver);
            }
        }

        private void pwClient_Closed(object sender, EventArgs e)
        {
            PWClient pwClient = sender as PWClient;

            // Unsubscribing first keeps a repeated Closed event from running this handler again.
            pwClient.Closed -= pwClient_Closed;

            PWClientHandler pwClientHandler;
            if (m_pwClientHandlerDic.TryGetValue(pwClient, out pwClientHandler))
            {
                m_pwClientHandlerDic.Remove(pwClient);

                if (m_pwClientHandlerDic.Count == 0)
                {
                    // Only the flags of the last handler removed decide shutdown. The watcher
                    // exits only when that process was its own child and had sent message ID 3.
                    if (pwClientHandler.IsSubProcess && (!pwClientHandler.ShouldStartNewProcess))
                    {
                        var app = Application.Current;
                        // Closed may arrive off the UI thread, so Shutdown is queued through the
                        // dispatcher. It is skipped when the dispatcher is already shutting down
                        // or has finished.
                        if (app != null && app.Dispatcher != null && (!app.Dispatcher.HasShutdownFinished) && (!app.Dispatcher.HasShutdownStarted))
                        {
                            app.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                TestHelper.OutputMsg(string.Format("所有业务都己退出, 正常退出进程监视器(进程ID: {0})\r\n", Process.GetCurrentProcess().Id), true);
                                app.Shutdown();
                            }));
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}

/*
 * Accepts TCP connections on one listening server and wraps each accepted client in a
 * communication handler. The handlers are kept in a concurrent dictionary keyed by the client, and
 * events are raised whenever a handler is added or removed. StartListen creates the server and
 * starts an accept loop, in which AcceptTcpClientCallback registers the new client and then issues
 * the next accept. Lookups copy the handler set under a lock and filter that copy, so callers
 * never iterate the live dictionary. When a derived class turns keep-alive on, a timer calls
 * KeepAlive on every registered handler, stops itself during each pass and restarts afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 基础客户端管理
    /// </summary>
    public partial class BaseClientManager<TMessageBagHead, TMessageBag, TTcpClient>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// 保活的时间间隔
        /// </summary>
        private const int KEEP_ALIVE_INTERVAL = 600000;

        /// <summary>
        /// TCP服务端对象
        /// </summary>
        private TcpServer<TMessageBagHead, TMessageBag, TTcpClient> m_tcpServer = null;

        /// <summary>
        /// 客户端处理器的字典
        /// </summary>
        private ConcurrentDictionary<TTcpClient, TcpClientComHandler<TMessageBagHead, TMessageBag>> m_tcpClientHandlerDic = null;

        /// <summary>
        /// 对象锁
        /// </summary>
        private object m_tcpClientHandlerLock = new object();

        /// <summary>
        /// IP地址
        /// </summary>
        private string m_ipAddress = null;

        /// <summary>
        /// 端口
        /// </summary>
        private int m_port = 0;

        /// <summary>
        /// 获取服务器是否在监听
        /// </summary>
        public bool IsListening
        {
            get
            {
                // False before StartListen and after StopListen, because StopListen drops the
                // server reference; it is also false while a held server reports that it is not
                // open.
                return (m_tcpServer != null && m_tcpServer.IsOpen);
            }
        }

        /// <summary>
        /// 获取服务器的监听端口
        /// </summary>
        public int ListenPort
        {
            get
            {
                // Stays 0 whenever no server is held or it is not open, so callers can treat 0 as
                // not listening.
                int port = 0;

                if (m_tcpServer != null && m_tcpServer.IsOpen)
                {
                    port = m_tcpServer.ListenPort;
                }

                return port;
            }
        }

        /// <summary>
        /// 获取是否有客户端连接服务器
        /// </summary>
        public bool HasTcpClientComHandler
        {
            get
            {
                // Derived from the live count, so it can change between this read and any later
                // lookup.
                return (TcpClientComHandlerCount > 0);
            }
        }

        /// <summary>
        /// 获取现有客户端连接的数目
        /// </summary>
        public int TcpClientComHandlerCount
        {
            get
            {
                // Reads the concurrent dictionary directly, without the handler lock, so the value
                // is only a momentary snapshot.
                return m_tcpClientHandlerDic.Count;
            }
        }

        /// <summary>
        /// 保活定时器
        /// </summary>
        private Timer m_keepAliveTimer = null;
        
        /// <summary>
        /// 保活定时器的对象锁
        /// </summary>
        private object m_keepAliveLock = new object();

        /// <summary>
        /// 获取是否需要执行保活操作
        /// </summary>
        protected virtual bool ShouldDoKeepAlive
        {
            get
            {
                // Keep-alive is off by default; a derived class must override this to return true
                // before the constructor will start the timer.
                return false;
            }
        }

        /// <summary>
        /// 获取保活操作的时间间隔
        /// </summary>
        protected virtual int KeepAliveInterval
        {
            get
            {
                // Zero or any negative value makes StartKeepAliveTimer fall back to
                // KEEP_ALIVE_INTERVAL, which is 600000 ms (ten minutes); the value is read again
                // every time the timer restarts.
                return 0;
            }
        }

        /// <summary>
        /// 构建函数
        /// </summary>
        public BaseClientManager()
        {
            // The dictionary must exist before anything else runs, because the count properties
            // and every lookup read it without a guard.
            m_tcpClientHandlerDic = new ConcurrentDictionary<TTcpClient, TcpClientComHandler<TMessageBagHead, TMessageBag>>();

            // Registration is keyed by the runtime type, so each subclass gets its own slot; a
            // second instance of the same type is only logged, and the first instance stays
            // registered.
            Type type = GetType();
            if (!BaseServiceApp.s_baseClientManagerDic.ContainsKey(type))
            {
                BaseServiceApp.s_baseClientManagerDic.Add(type, this);
            }
            else
            {
                TestHelper.OutputMsg(string.Format("创建了多个类型为({0})的客户端管理器", type), true);
            }

            // Runs last because it calls the virtual ShouldDoKeepAlive and KeepAliveInterval.
            // Overrides of these therefore execute before a derived constructor body and must not
            // rely on fields that body sets.
            DoKeepAlive();
        }

        /// <summary>
        /// 创建客户端处理器对象
        /// </summary>
        /// <param name="tcpClient">TCP客户端对象</param>
        /// <returns>客户端处理器对象</returns>
        protected virtual TcpClientComHandler<TMessageBagHead, TMessageBag> NewTcpClientComHandler(TTcpClient tcpClient)
        {
            // Default factory. An override may return a more specific handler type, which the
            // generic lookups can filter for, or null to refuse the client, because
            // AddTcpClientComHandler skips registration on null.
            return new TcpClientComHandler<TMessageBagHead, TMessageBag>(tcpClient);
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        /// <param name="ipAddress">监听的IP地址</param>
        /// <param name="port">监听的端口</param>
        /// <param name="backBlog">挂起的连接队列的长度</param>
        /// <returns>成功与否</returns>
        public bool StartListen(string ipAddress, int port, int backBlog = 10)
        {
            // Stored before stopping, so both the stop and the start log messages report the newly
            // requested address and port.
            m_ipAddress = ipAddress;
            m_port = port;

            // Closes any previous server first, so only one server is held and a repeated
            // StartListen acts as a restart.
            StopListen();
            // backBlog is the length of the pending-connection queue, 10 by default; APM selects
            // the Begin/End asynchronous accept pattern that the callback below completes.
            m_tcpServer = new TcpServer<TMessageBagHead, TMessageBag, TTcpClient>(ipAddress, port, backBlog, SocketImpMode.APM);
            string error = null;
            // The error text is discarded, so callers only see the boolean.
            bool result = m_tcpServer.Start(out error);
            if (result)
            {
                TestHelper.OutputMsg(string.Format("开始在(IP: {0}; 端口: {1})上监听连接", m_ipAddress, m_port), true);
                // The server is passed as async state so the callback finishes the accept on the
                // exact server that started it.
                m_tcpServer.BeginAcceptTcpClient(AcceptTcpClientCallback, m_tcpServer);
            }

            return result;
        }

        /// <summary>
        /// 结束监听
        /// </summary>
        /// <returns>成功与否</returns>
        public bool StopListen()
        {
            string error = null;
            bool result = false;
            // Returns false when there was no server to stop, as well as when Stop itself fails.
            if (m_tcpServer != null)
            {
                result = m_tcpServer.Stop(out error);
                // Cleared whatever Stop returned, so IsListening and ListenPort report not
                // listening even after a failed stop.
                m_tcpServer = null;
            }
            
            // Skips the log when StartListen has never been called, because the address is then
            // still null.
            if (!string.IsNullOrEmpty(m_ipAddress))
            {
                TestHelper.OutputMsg(string.Format("停止在(IP: {0}; 端口: {1})上监听连接", m_ipAddress, m_port), true);
            }

            return result;
        }

        /// <summary>
        /// 接受TCP客户端连接请求回调
        /// </summary>
        /// <param name="ar">异步的结果</param>
        public void AcceptTcpClientCallback(IAsyncResult ar)
        {
            // A state that is not a matching server ends the loop, because no further accept is
            // issued.
            TcpServer<TMessageBagHead, TMessageBag, TTcpClient> tcpServer = ar.AsyncState as TcpServer<TMessageBagHead, TMessageBag, TTcpClient>;
            if (tcpServer != null)
            {
                TTcpClient tcpClient = null;
                // Taken before the accept completes, so both log lines below show this same time.
                var time2 = DateTime.Now;
                tcpClient = tcpServer.EndAcceptTcpClient(ar);
                TestHelper.OutputMsg(string.Format("处理完一个客户端连接, 时间: {0}", time2.ToString("yyyy/MM/dd HH:mm:ss")), true);
                if (tcpClient != null)
                {
                    // The Closed handler is attached before registration, so the close
                    // notification is already hooked up when the handler becomes visible to
                    // lookups.
                    tcpClient.Closed += new EventHandler<EventArgs>(tcpClient_Closed);
                    AddTcpClientComHandler(tcpClient);
                }
                TestHelper.OutputMsg(string.Format("准备处理新的客户端连接, 时间: {0}", time2.ToString("yyyy/MM/dd HH:mm:ss")), true);

                // Re-arms the accept after each client; without this call no further connections
                // would be accepted.
                tcpServer.BeginAcceptTcpClient(AcceptTcpClientCallback, tcpServer);
            }
        }

        /// <summary>
        /// 添加客户端处理器
        /// </summary>
        /// <param name="tcpClient">TCP客户端对象</param>
        protected void AddTcpClientComHandler(TTcpClient tcpClient)
        {
            // A client that is already present is ignored, so a duplicate registration neither
            // replaces the handler nor raises events.
            if (!m_tcpClientHandlerDic.ContainsKey(tcpClient))
            {
                TcpClientComHandler<TMessageBagHead, TMessageBag> tcpClientHandler = NewTcpClientComHandler(tcpClient);
                // A null handler from an overriding factory leaves the client unregistered and
                // raises no event.
                if (tcpClientHandler != null)
                {
                    lock (m_tcpClientHandlerLock)
                    {
                        m_tcpClientHandlerDic.TryAdd(tcpClient, tcpClientHandler);
                    }

                    // Events are raised outside the lock, each in its own try/catch, so a
                    // subscriber that throws cannot block the other event or break the accept loop
                    // that calls this method.
                    try
                    {
                        OnConnectionCountChanged(new EventArgs());
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(string.Format("引发连接数量变化异常1, 原因: {0}", ex.Message), true);
                    }

                    try
                    {
                        OnTcpClientComHandlerAdded(new TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>>(tcpClientHandler));
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(string.Format("引发客户端处理器新增异常, 原因: {0}", ex.Message), true);
                    }
                }
            }
        }

        /// <summary>
        /// 移除客户端处理器
        /// </summary>
        /// <param name="tcpClient">TCP客户端对象</param>
        protected void RemoveTcpClientComHandler(TTcpClient tcpClient)
        {
            // A client that is no longer present raises no events.
            if (m_tcpClientHandlerDic.ContainsKey(tcpClient))
            {
                TcpClientComHandler<TMessageBagHead, TMessageBag> tcpClientHandler = null;;
                lock (m_tcpClientHandlerLock)
                {
                    // The removed handler is captured here so that subscribers to the removed
                    // event receive the handler that was just dropped.
                    m_tcpClientHandlerDic.TryRemove(tcpClient, out tcpClientHandler);
                }

                try
                {
                    OnConnectionCountChanged(new EventArgs());
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("引发连接数量变化异常2, 原因: {0}", ex.Message), true);
                }

                try
                {
                    OnTcpClientComHandlerRemoved(new TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>>(tcpClientHandler));
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("引发客户端处理器移除异常, 原因: {0}", ex.Message), true);
                }
            }
        }

        /// <summary>
        /// 选择满足条件的客户端处理器集合
        /// </summary>
        /// <typeparam name="TTcpClientComHandler">具体的处理器类型</typeparam>
        /// <param name="predicate">条件</param>
        /// <returns>满足条件的客户端处理器集合</returns>
        public List<TTcpClientComHandler> SelectTcpClientComHandler<TTcpClientComHandler>(Predicate<TcpClientComHandler<TMessageBagHead, TMessageBag>> predicate)
            where TTcpClientComHandler : TcpClientComHandler<TMessageBagHead, TMessageBag>
        {
            // Returns an empty list, not null, when the predicate is null or nothing matches.
            List<TTcpClientComHandler> selectHandlerResults = new List<TTcpClientComHandler>();

            if (predicate != null)
            {
                List<TcpClientComHandler<TMessageBagHead, TMessageBag>> clientComHandlers = null;

                // Copies the values under the lock so the predicate runs outside it and can call
                // back into this manager without holding the lock.
                lock (m_tcpClientHandlerLock)
                {
                    clientComHandlers = m_tcpClientHandlerDic.Values.ToList();
                }

                foreach (var clientComHandler in clientComHandlers)
                {
                    // Handlers not of the requested type are skipped before the predicate sees
                    // them; for a derived handler type, base handlers never reach the predicate.
                    if (clientComHandler is TTcpClientComHandler && predicate(clientComHandler))
                    {
                        selectHandlerResults.Add(clientComHandler as TTcpClientComHandler);
                    }
                }
            }

            return selectHandlerResults;
        }

        /// <summary>
        /// 选择满足条件的第一个或默认的客户端处理器
        /// </summary>
        /// <typeparam name="TTcpClientComHandler">具体的处理器类型</typeparam>
        /// <param name="predicate">条件</param>
        /// <returns>满足条件的第一个或默认的客户端处理器</returns>
        public TTcpClientComHandler SelectTcpClientComHandlerFirst<TTcpClientComHandler>(Predicate<TcpClientComHandler<TMessageBagHead, TMessageBag>> predicate)
            where TTcpClientComHandler : TcpClientComHandler<TMessageBagHead, TMessageBag>
        {
            // Stays null when the predicate is null or when no handler of the requested type
            // matches.
            TTcpClientComHandler selectHandlerResult = default(TTcpClientComHandler);

            if (predicate != null)
            {
                List<TcpClientComHandler<TMessageBagHead, TMessageBag>> clientComHandlers = null;

                lock (m_tcpClientHandlerLock)
                {
                    clientComHandlers = m_tcpClientHandlerDic.Values.ToList();
                }

                // First means first in the dictionary's enumeration order, which
                // ConcurrentDictionary does not tie to connection order.
                foreach (var clientComHandler in clientComHandlers)
                {
                    if (clientComHandler is TTcpClientComHandler && predicate(clientComHandler))
                    {
                        selectHandlerResult = clientComHandler as TTcpClientComHandler;
                        break;
                    }
                }
            }

            return selectHandlerResult;
        }

        /// <summary>
        /// 获取指定的TCP客户端的TCP客户端通信处理器
        /// </summary>
        /// <typeparam name="TTcpClientComHandler">具体的处理器类型</typeparam>
        /// <param name="tcpClient">TCP客户端</param>
        /// <returns>对应的TCP客户端通信处理器</returns>
        public TTcpClientComHandler GetTcpClientComHandler<TTcpClientComHandler>(TTcpClient tcpClient) where TTcpClientComHandler : TcpClientComHandler<TMessageBagHead, TMessageBag>
        {
            // Null for a null client, an unregistered client, or a handler that is not of the
            // requested type.
            TTcpClientComHandler result = default(TTcpClientComHandler);

            if (tcpClient != null)
            {
                TcpClientComHandler<TMessageBagHead, TMessageBag> tcpClientComHandler = null;
                if (m_tcpClientHandlerDic.TryGetValue(tcpClient, out tcpClientComHandler))
                {
                    result = tcpClientComHandler as TTcpClientComHandler;
                }
            }

            return result;
        }

        /// <summary>
        /// 执行保活操作
        /// </summary>
        private void DoKeepAlive()
        {
            // Called once from the constructor; if this returns false, no timer is ever created.
            if (ShouldDoKeepAlive)
            {
                TestHelper.OutputMsg("开始执行保活操作", true);
                StartKeepAliveTimer();
            }
        }

        /// <summary>
        /// 启动保活定时器
        /// </summary>
        private void StartKeepAliveTimer()
        {
            // Disposes any existing timer first, so at most one timer is held at a time.
            StopKeepAliveTimer();

            int keepAliveInterval = KeepAliveInterval;
            // For example, an override returning 0 or -5 gives 600000 ms, while an override
            // returning 30000 gives a thirty-second interval.
            if (keepAliveInterval <= 0)
            {
                keepAliveInterval = KEEP_ALIVE_INTERVAL;
            }
            lock (m_keepAliveLock)
            {
                // Created under the lock shared with StopKeepAliveTimer, so a stop and a start
                // cannot interleave on the field.
                m_keepAliveTimer = new Timer();
                m_keepAliveTimer.Interval = keepAliveInterval;
                m_keepAliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_keepAliveTimer_Elapsed);
                m_keepAliveTimer.Start();
            }
        }

        /// <summary>
        /// 在保活定时器执行时，执行保活操作
        /// </summary>
        /// <param name="sender">事件发送方</param>
        /// <param name="e">参数</param>
        void m_keepAliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is torn down before the pass and rebuilt in finally, so passes never
            // overlap; the effective period is the interval plus however long the pass takes.
            StopKeepAliveTimer();
            try
            {
                // The always-true predicate makes this a snapshot of every registered handler.
                List<TcpClientComHandler<TMessageBagHead, TMessageBag>> tcpClientComHandlers =
                    SelectTcpClientComHandler<TcpClientComHandler<TMessageBagHead, TMessageBag>>(tcpClientComHandler =>
                     {
                         return true;
                     });
                if (tcpClientComHandlers != null && tcpClientComHandlers.Count > 0)
                {
                    foreach (var tcpClientComHandler in tcpClientComHandlers)
                    {
                        // Each handler has its own try/catch, so one failing KeepAlive does not
                        // stop the rest.
                        try
                        {
                            tcpClientComHandler.KeepAlive();
                        }
                        catch (Exception itemEx)
                        {
                            TestHelper.OutputMsg(string.Format("保活失败, 原因: {0}", itemEx.Message), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("保活失败, 原因: {0}", ex.Message), true);
            }
            finally
            {
                // Restarting in finally keeps keep-alive running even after an unexpected
                // exception during the pass.
                StartKeepAliveTimer();
            }
        }

        /// <summary>
        /// 停止保活定时器
        /// </summary>
        private void StopKeepAliveTimer()
        {
            Timer keepAliveTimer = null;
            lock (m_keepAliveLock)
            {
                // The field is swapped to null under the lock, so only one caller stops and
                // disposes a given timer.
                if ((keepAliveTimer = m_keepAliveTimer) != null)
                {
                    m_keepAliveTimer = null;
                    // Removing a newly built delegate still unsubscribes, because delegates for
                    // the same method and target compare equal.
                    keepAliveTimer.Elapsed -= new System.Timers.ElapsedEventHandler(m_keepAliveTimer_Elapsed);
                    keepAliveTimer.Stop();
                    keepAliveTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// 客户端连接数量变化事件
        /// </summary>
        public event EventHandler<EventArgs> ConnectionCountChanged;

        /// <summary>
        /// 引发客户端连接数量变化事件
        /// </summary>
        /// <param name="e">参数</param>
        private void OnConnectionCountChanged(EventArgs e)
        {
            // Runs synchronously on the thread that changed the set; for new connections this is
            // the accept callback's thread.
            if (ConnectionCountChanged != null)
            {
                ConnectionCountChanged(this, e);
            }
        }
        
        /// <summary>
        /// 客户端处理器新增事件
        /// </summary>
        public event EventHandler<TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>>> TcpClientComHandlerAdded;

        /// <summary>
        /// 根据当前TCP客户端通信处理器添加的事件引发处理函数到相应的事件
        /// </summary>
        /// <param name="e">参数</param>
        protected void OnTcpClientComHandlerAdded(TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>> e)
        {
            // Subscribers run before AddTcpClientComHandler returns, so a slow subscriber delays
            // the next accept.
            if (TcpClientComHandlerAdded != null)
            {
                TcpClientComHandlerAdded(this, e);
            }
        }

        /// <summary>
        /// 客户端处理器移除事件
        /// </summary>
        public event EventHandler<TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>>> TcpClientComHandlerRemoved;

        /// <summary>
        /// 根据当前TCP客户端通信处理器移除的事件引发处理函数到相应的事件
        /// </summary>
        /// <param name="e">参数</param>
        protected void OnTcpClientComHandlerRemoved(TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TcpClientComHandler<TMessageBagHead, TMessageBag>> e)
        {
            // The handler in the arguments has already left the dictionary, so lookups made inside
            // a subscriber no longer find it.
            if (TcpClientComHandlerRemoved != null)
            {
                TcpClientComHandlerRemoved(this, e);
            }
        }
    }
}

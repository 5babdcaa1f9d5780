/*
 * Keeps the TCP connections a service opens to servers, one message handler per client, and runs a
 * periodic keep-alive over them. ConnectToCore builds a client, stores its connect callbacks and
 * the main-connection choice in concurrent dictionaries keyed by that client, attaches Opened and
 * Closed handlers and connects. The handler dictionary is read through SelectTcpServerComHandler
 * and GetTcpServerComHandler. The keep-alive timer uses the same selection to call KeepAlive on
 * every stored handler. Each instance registers itself by runtime type in
 * BaseServiceApp.s_baseServerManagerDic when it is constructed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 基础管理器
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息包包头类型</typeparam>
    /// <typeparam name="TMessageBag">消息包类型</typeparam>
    /// <typeparam name="TTcpClient">TCP客户端类型</typeparam>
    public partial class BaseServerManager<TMessageBagHead, TMessageBag, TTcpClient> 
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        #region 常量
        /// <summary>
        /// Fallback keep-alive period in milliseconds, used when KeepAliveInterval returns zero or
        /// less: 600000 ms is ten minutes.
        /// </summary>
        private const Int32 KEEP_ALIVE_INTERVAL = 600000;
        #endregion

        #region 字段
        // TCP服务端处理器字典
        private ConcurrentDictionary<TTcpClient, TcpServerComHandler<TMessageBagHead, TMessageBag>> m_tcpServerHandlerDic;
        // TCP服务端处理器构造方法信息
        private ConstructorInfo m_tcpClientConstructorInfo;
        // 连接动作
        private ConcurrentDictionary<TTcpClient, Action<TcpServerComHandler<TMessageBagHead, TMessageBag>>> m_connectedActionDic;
        /// <summary>
        /// Callbacks keyed by client that PerformLowLevelConnectAction invokes with the raw client;
        /// a client keeps the first callback stored for it.
        /// </summary>
        private ConcurrentDictionary<TTcpClient, Action<TTcpClient>> m_lowLevelconnectedActionDic;
        /// <summary>
        /// Client chosen as the main connection; only the first ConnectToCore call with
        /// isMainConnection set fills it, and later calls just log.
        /// </summary>
        private TTcpClient m_mainTcpClient;
        // 保活定时器
        private System.Timers.Timer m_keepAliveTimer;
        #endregion

        #region 属性
        /// <summary>
        /// 主TCP服务端通信处理器
        /// </summary>
        public TcpServerComHandler<TMessageBagHead, TMessageBag> MainTcpServerComHandler { get; private set; }

        /// <summary>
        /// True once ConnectToCore has recorded a main client, which happens before that client's
        /// Connect is even called.
        /// </summary>
        public bool IsDoingMainConnection
        {
            get { return null != m_mainTcpClient; }
        }

        /// <summary>
        /// 是否执行保活, 用于子类重载
        /// </summary>
        protected virtual bool ShouldDoKeepAlive
        {
            // Defaults to off, so the constructor starts no timer unless a subclass overrides this
            // to return true.
            get { return false; }
        }

        /// <summary>
        /// 保活间隔, 用于子类重载
        /// </summary>
        protected virtual Int32 KeepAliveInterval
        {
            // Zero or less makes StartKeepAliveTimer fall back to KEEP_ALIVE_INTERVAL.
            get { return 0; }
        }
        #endregion

        /// <summary>
        /// m_connectedActionLock wraps adds and removes on m_connectedActionDic,
        /// m_tcpServerHandlerLock wraps the snapshot of the handler values, and m_keepAliveLock
        /// wraps creating and tearing down the timer.
        /// </summary>
        private object m_connectedActionLock = new Object();
        private object m_tcpServerHandlerLock = new Object();
        private object m_closedHandleLock = new Object();
        private object m_keepAliveLock = new Object();

        public BaseServerManager()
        {
            m_tcpServerHandlerDic = new ConcurrentDictionary<TTcpClient, TcpServerComHandler<TMessageBagHead, TMessageBag>>();
            m_connectedActionDic = new ConcurrentDictionary<TTcpClient, Action<TcpServerComHandler<TMessageBagHead, TMessageBag>>>();
            m_lowLevelconnectedActionDic = new ConcurrentDictionary<TTcpClient, Action<TTcpClient>>();
            
            // Registration is per runtime type, so a subclass and its base each get their own
            // slot; a second instance of the same type is only logged, and the first one stays
            // registered.
            var type = GetType();
            if (!BaseServiceApp.s_baseServerManagerDic.ContainsKey(type))
            {
                BaseServiceApp.s_baseServerManagerDic.Add(type, this);
            }
            else
            {
                TestHelper.OutputMsg(String.Format("创建了多个类型为({0})的服务端管理器", type), true);
            }

            // This runs inside the base constructor, so an overridden ShouldDoKeepAlive or
            // KeepAliveInterval is called before the subclass constructor body runs and must not
            // rely on fields set there.
            DoKeepAlive();
        }

        #region 连接相关操作
        /// <summary>
        /// 连接主服务
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="connectedAction">连接事件动作</param>
        /// <param name="isMainConnection">是否是主连接</param>
        private void ConnectToCore(string ipAddress, Int32 port, Action<TcpServerComHandler<TMessageBagHead, TMessageBag>> connectedAction = null, bool isMainConnection = true, Action<TTcpClient> lowLevelConnectedAction=null)
        {
            // 获取或者构建TCP客户端
            TTcpClient tTcpClient = NewTcpClient(ipAddress, port);
            // Without a client, nothing is stored and no connection is attempted.
            if (null == tTcpClient)
            {
                return;
            }

            // 保存连接动作
            if (null != connectedAction)
            {
                // A connect callback is kept only for a client that has no handler yet; TryAdd
                // also keeps an earlier callback if the same client is already in the dictionary.
                if (!m_tcpServerHandlerDic.ContainsKey(tTcpClient))
                {
                    lock(m_connectedActionLock)
                        m_connectedActionDic.TryAdd(tTcpClient, connectedAction);
                }
                else
                {
                    TestHelper.OutputMsg("tcp客户端己存在不能保存连接动作", true);
                }
            }

            // 保存低级别连接动作
            if (null != lowLevelConnectedAction)
            {
                if (!m_lowLevelconnectedActionDic.ContainsKey(tTcpClient))
                {
                    m_lowLevelconnectedActionDic.TryAdd(tTcpClient, lowLevelConnectedAction);
                }
            }

            // 保存主连接
            if (isMainConnection)
            {
                if (null == m_mainTcpClient)
                {
                    m_mainTcpClient = tTcpClient;
                }
                else
                {
                    TestHelper.OutputMsg("多次设置主连接可能引起逻辑错误, 请检查代码是否正确!", true);
                }                
            }

            // 连接之
            ((Communicator<TMessageBagHead, TMessageBag>)tTcpClient).Opened += new EventHandler<EventArgs>(tcpClient_Opened);
            ((Communicator<TMessageBagHead, TMessageBag>)tTcpClient).Closed += new EventHandler<EventArgs>(tcpClient_Closed);
            // Opened and Closed are subscribed above, before this call, so both events from this
            // attempt reach tcpClient_Opened and tcpClient_Closed.
            tTcpClient.Connect();
        }

        /// <summary>
        /// Invokes the low-level callback that ConnectToCore stored for this client, if there is
        /// one. A null client is ignored, and an exception from the callback is logged with its
        /// stack trace and not passed on.
        /// </summary>
        private void PerformLowLevelConnectAction(TTcpClient tcpClient)
        {
            if (null != tcpClient)
            {
                try
                {                    
                    Action<TTcpClient> lowLevelConnectedAction;
                    if (m_lowLevelconnectedActionDic.TryGetValue(tcpClient, out lowLevelConnectedAction))
                    {
                        lowLevelConnectedAction(tcpClient);
                    }
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg(String.Format("执行Tcp客户端连接动作失败2, 原因: {0}, 堆栈: {1}", e.Message, e.StackTrace), true);
                }
            }
        }

        /// <summary>
        /// 移除连接动作
        /// </summary>
        /// <param name="tTcpClient"></param>
        private void RemoveConnectAction(TTcpClient tTcpClient)
        {
            Action<TcpServerComHandler<TMessageBagHead, TMessageBag>> connectedAction;
            Action<TTcpClient> lowLevelConnectedAction;
            // Drops only the stored high-level connect callback for this client; a null client is
            // ignored.
            if (null != tTcpClient)
            {
                lock(m_connectedActionLock)
                    m_connectedActionDic.TryRemove(tTcpClient, out connectedAction);
            }
        }

        /// <summary>
        /// 构建TCP服务端通信处理器,子类可以返回一个绑定了特殊处理器的通信处理器,可以通过注册TCP服务端通信处理器类型来注册
        /// </summary>
        /// <param name="tcpClient">TCP客户端</param>
        protected virtual TcpServerComHandler<TMessageBagHead, TMessageBag> NewTcpServerComHandler(TTcpClient tcpClient)
        {
            // Default factory: a null client gives null, and any other client gets a plain
            // TcpServerComHandler. Overrides can return a derived type, which the typed lookups
            // below can then filter on.
            TcpServerComHandler<TMessageBagHead, TMessageBag> result = null;
            if (null != tcpClient)
            {
                result = new TcpServerComHandler<TMessageBagHead, TMessageBag>((TcpClient<TMessageBagHead, TMessageBag>)tcpClient);
            }
            return result;
        }
        #endregion

        #region 操作TCP服务端通信处理器的方法
        /// <summary>
        /// 查找TCP服务端通信处理器列表
        /// </summary>
        /// <typeparam name="TTcpServerComHandler"></typeparam>
        /// <param name="predicate">procicate=x=>x.IsConnected</param>
        /// <returns></returns>
        public List<TTcpServerComHandler> SelectTcpServerComHandler<TTcpServerComHandler>(Predicate<TcpServerComHandler<TMessageBagHead, TMessageBag>> predicate)
            where TTcpServerComHandler : TcpServerComHandler<TMessageBagHead, TMessageBag>
        {
            // A null predicate returns an empty list.
            var result = new List<TTcpServerComHandler>();
            if (null != predicate)
            {
                List<TcpServerComHandler<TMessageBagHead, TMessageBag>> list;
                // Only the copy of the values is taken under the lock, so the predicate runs
                // without holding it.
                lock (m_tcpServerHandlerLock)
                    list = m_tcpServerHandlerDic.Values.ToList();
                foreach (var tcpClientComHandler in list)
                {
                    // A handler is returned only if it is of the requested type and the predicate
                    // accepts it; for example, asking for a subclass type skips plain
                    // TcpServerComHandler instances.
                    if (tcpClientComHandler is TTcpServerComHandler && predicate(tcpClientComHandler) )
                    {
                        result.Add(tcpClientComHandler as TTcpServerComHandler);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过TCP客户端获取TCP服务端通信处理器
        /// </summary>
        /// <typeparam name="TTcpServerComHandler"></typeparam>
        /// <param name="tcpClient"></param>
        /// <returns></returns>
        public TTcpServerComHandler GetTcpServerComHandler<TTcpServerComHandler>(TTcpClient tcpClient)
            where TTcpServerComHandler : TcpServerComHandler<TMessageBagHead, TMessageBag>
        {
            // Null comes back for a null client, for a client with no handler, and for a handler
            // that is not a TTcpServerComHandler, because the as cast then yields null.
            TTcpServerComHandler result = null; ;
            if (null != tcpClient)
            {
                TcpServerComHandler<TMessageBagHead, TMessageBag> tcpClientComHandler;
                if (m_tcpServerHandlerDic.TryGetValue(tcpClient, out tcpClientComHandler))
                {
                    result = tcpClientComHandler as TTcpServerComHandler;
                }
            }
            return result;
        }
        #endregion

        #region 保活相关方法
        private void DoKeepAlive()
        {
            if (ShouldDoKeepAlive)
            {
                TestHelper.OutputMsg("开始执行保活操作", true);
                StartKeepAliveTimer();
            }
        }

        private void StartKeepAliveTimer()
        {
            // Any existing timer is stopped and disposed before a new one is made.
            StopKeepAliveTimer();

            var interval = KeepAliveInterval;
            // For example, a KeepAliveInterval of 0 gives 600000 ms, while 30000 is used as is.
            if (interval <= 0)
            {
                interval = KEEP_ALIVE_INTERVAL;
            }

            lock(m_keepAliveLock)
            {
                m_keepAliveTimer = new System.Timers.Timer();
                m_keepAliveTimer.Interval = interval;
                m_keepAliveTimer.Elapsed += new ElapsedEventHandler(m_keepAliveTimer_Elapsed);
                m_keepAliveTimer.Start();
            }
        }

        /// <summary>
        /// Each firing stops the timer and builds a new one in finally, so the next pass is
        /// scheduled only after this one ends. The gap between passes is therefore the interval
        /// plus the time the pass took.
        /// </summary>
        private void m_keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // 关闭定时器, 防止上一个保活超时对引起串绕
            StopKeepAliveTimer();

            // 执行保活动作, 如果有异常, 忽略异常
            try
            {
                // The always-true predicate takes every stored handler; the list is a snapshot, so
                // a handler added during the pass waits for the next one.
                var list = SelectTcpServerComHandler<TcpServerComHandler<TMessageBagHead, TMessageBag>>((tcpClientComHandler) =>
                {
                    return true;
                });
                if (null != list && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // The per-handler try keeps one failing KeepAlive from skipping the
                        // remaining handlers.
                        try
                        {
                            item.KeepAlive();
                        }
                        catch (Exception itemEx)
                        {
                            TestHelper.OutputMsg(String.Format("保活失败, 原因: {0}", itemEx.Message), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(String.Format("保活失败, 原因: {0}", ex.Message), true);
            }
            finally
            {
                // 继续启动定时器
                StartKeepAliveTimer();
            }
        }

        /// <summary>
        /// The field is cleared under the lock before the timer is stopped, so a second caller
        /// finds null and does nothing. The removal uses a new delegate, which matches the one
        /// added because delegate equality compares target and method.
        /// </summary>
        private void StopKeepAliveTimer()
        {
            lock (m_keepAliveLock)
            {
                var timer = m_keepAliveTimer;
                if(null!=timer)
                {
                    m_keepAliveTimer = null;
                    timer.Elapsed -= new ElapsedEventHandler(m_keepAliveTimer_Elapsed);
                    timer.Stop();
                    timer.Dispose();
                }
            }
        }
        #endregion
    }
}

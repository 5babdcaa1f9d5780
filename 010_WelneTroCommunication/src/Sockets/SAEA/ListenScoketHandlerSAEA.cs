/*
 * Accepts TCP connections on a listening socket with SocketAsyncEventArgs and wraps each accepted
 * socket in a client object of the generic client type. Start binds and listens, then calls Init,
 * which creates the accept args, the client set, the IO token pool and a counting semaphore that
 * caps open connections at 20000. Each accept round is a pair: BeginAcceptTcpClient posts an
 * AcceptAsync, completion runs through ProcessAccept to the caller's callback, and the caller then
 * calls EndAcceptTcpClient to build the client and give it an IO token. When a client handler
 * raises Closed, its semaphore slot and token are returned, and Stop clears the pool, the set and
 * the semaphore and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// 监听Socket客户端异步请求的帮助类
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息包头类型</typeparam>
    /// <typeparam name="TMessageBag">消息包类型</typeparam>
    /// <typeparam name="TTcpClient">tcp客户端类型</typeparam>
    internal sealed class ListenScoketHandlerSAEA<TMessageBagHead, TMessageBag, TTcpClient>
        : ListenScoketHandler<TMessageBagHead, TMessageBag, TTcpClient>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// 最大2万个并发连接
        /// </summary>
        private const int MAX_CLIENT_COUNT = 20000;
        /// <summary>
        /// Passed to InitPool together with MAX_CLIENT_COUNT, and also the amount
        /// EndAcceptTcpClient asks ExpandPool to add each time the token pool runs dry.
        /// </summary>
        private const int CLIENT_INCREMENT = 1000;

        /// <summary>
        /// 监听Socket事件参数类(包含用来监听连接的Socket对象)
        /// </summary>
        private SocketAsyncEventArgs m_acceptEventArgs;

        /// <summary>
        /// BeginAcceptSocket的等待值
        /// </summary>
        private HPAsyncResult m_acceptAsyncResult;

        /// <summary>
        /// 用来控制最大并发的Signal
        /// </summary>
        private Semaphore m_maxNumberAcceptedClients;

        /// <summary>
        /// 接受Socket请求连接的回调
        /// </summary>
        private AsyncCallback m_acceptCallback;

        /// <summary>
        /// 是否正在等待“监听到一个新的输入请求”
        /// </summary>
        private bool m_isWaitingEndAccept;

        /// <summary>
        /// 消息令牌池
        /// </summary>
        private SocketIOTokenPool m_socketIOTokenPool;
        /// <summary>
        /// Handlers of accepted clients that are still open. Membership decides which Closed
        /// notification returns the semaphore slot and IO token, so each handler is released at
        /// most once. The set is guarded by locking the set itself, not m_socketLock.
        /// </summary>
        private HashSet<ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>> m_tcpClientSet;
        private DateTime m_socketAcceptedTime;

        /// <summary>
        /// 构造一个支持异步的监听帮助类
        /// </summary>
        /// <param name="listenPort">监听端口</param>
        /// <param name="backBlog">请求队列的大小</param>
        public ListenScoketHandlerSAEA(int listenPort, int backBlog = 10)
            : this("", listenPort, backBlog)
        {
        }

        /// <summary>
        /// 构造一个支持异步的监听帮助类
        /// </summary>
        /// <param name="ipAddress">主机IP地址</param>
        /// <param name="listenPort">监听端口</param>
        /// <param name="backBlog">请求队列的大小</param>
        public ListenScoketHandlerSAEA(string ipAddress, int listenPort, int backBlog = 10)
            : base(ipAddress, listenPort, backBlog)
        {
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        /// <param name="errMsg">错误信息</param>
        /// <returns>值指示操作是否成功</returns>
        public override bool Start(out string errMsg)
        {
            errMsg = "";

            IPEndPoint ipe;
            IPAddress ip;

            // All changes to listener state happen under m_socketLock, which BeginAcceptTcpClient,
            // the posted accept, ProcessAccept and EndAcceptTcpClient share.
            lock (this.m_socketLock)
            {
                try
                {
                    // A non-null socket means the listener is already running, so the method falls
                    // through and returns false with an empty errMsg.
                    if (m_socket == null)
                    {
                        if (System.Net.IPAddress.TryParse(this.IPAddress, out ip))
                        {
                            ipe = new IPEndPoint(ip, this.ListenPort);

                            //开始监听socket连接
                            this.m_socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            this.m_socket.Bind(ipe);
                            // The backlog is BackBlog, which is 10 unless a constructor caller
                            // passes another value.
                            this.m_socket.Listen(this.BackBlog);

                            // Init runs only after Bind and Listen succeed, so a failed bind
                            // leaves the previous pool and semaphore in place.
                            Init();

                            this.m_isOpen = true;

                            return true;
                        }
                        else
                        {
                            errMsg = "监听的IP地址不正确";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the field marks the listener as not started, so a later Start takes
                    // the creation path again.
                    this.m_socket = null;

                    errMsg = ex.Message;

                    // 记录信息
                    TestHelper.OutputMsg(string.Format("开始监听SAEA失败, 原因: {0}", ex.Message), true);
                }
            }

            return false;
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        /// <param name="errMsg">错误信息</param>
        /// <returns>值指示操作是否成功</returns>
        public override bool Stop(out string errMsg)
        {
            errMsg = "";
            // With no socket, Stop is a no-op that returns true. Otherwise res is set to false
            // before teardown and set back to true only after Close, so any exception in between
            // makes Stop return false.
            var res = true;

            lock (this.m_socketLock)
            {
                try
                {
                    if (this.m_socket != null)
                    {
                        res = false;
                        this.m_socketIOTokenPool.ClearPool();

                        // 释放对象
                        this.m_maxNumberAcceptedClients.Close();
                        // The null checks in EndAcceptTcpClient and in the Closed handler test
                        // this field, so releases that arrive after Stop skip the closed
                        // semaphore.
                        this.m_maxNumberAcceptedClients = null;

                        lock (this.m_tcpClientSet)
                        {
                            foreach (var clientSocketHandlerSAEA in this.m_tcpClientSet)
                            {
                                // Unsubscribing before Clear means clients that close after Stop
                                // no longer call back into this listener.
                                clientSocketHandlerSAEA.Closed -= this.clientSocketHandlerSAEA_Closed;
                            }
                            this.m_tcpClientSet.Clear();
                        }

                        this.m_socket.Close();

                        res = true;
                    }
                }
                catch(Exception ex)
                {
                    errMsg = ex.Message;

                    // 记录信息
                    TestHelper.OutputMsg(string.Format("停止监听SAEA失败, 原因: {0}", ex.Message), true);
                }
                finally
                {
                    // The finally block marks the listener stopped even when teardown threw. An
                    // accept still in flight then no longer matches m_socket in ProcessAccept or
                    // EndAcceptTcpClient.
                    this.m_socket = null;
                    this.m_isOpen = false;
                }
            }

            return res;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // When Start runs again after Stop, the old accept args are unhooked so their
            // completions no longer reach ProcessAccept.
            if (this.m_acceptEventArgs != null)
            {
                this.m_acceptEventArgs.Completed -= m_acceptEventArgs_Completed;
            }

            this.m_tcpClientSet = new HashSet<ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>>();
            this.m_isWaitingEndAccept = false;

            this.m_acceptEventArgs = new SocketAsyncEventArgs();
            this.m_acceptEventArgs.Completed += m_acceptEventArgs_Completed;

            this.m_socketIOTokenPool = new SocketIOTokenPool();

            this.m_socketIOTokenPool.InitPool(CLIENT_INCREMENT, MAX_CLIENT_COUNT);

            // The initial and maximum counts are both 20000. Each accept takes a slot with
            // WaitOne, and a slot comes back only when an accept yields no client or a tracked
            // handler closes. For example, with 20000 clients open, the next posted accept waits
            // until one of them closes.
            this.m_maxNumberAcceptedClients = new Semaphore(MAX_CLIENT_COUNT, MAX_CLIENT_COUNT);

            // 提示
            TestHelper.OutputMsg(string.Format("端口最多允许{0}个连接", MAX_CLIENT_COUNT), true);
        }

        /// <summary>
        /// 开启接受客户端的异步请求
        /// </summary>
        /// <param name="callback">客户端请求监听回调函数</param>
        /// <param name="state">包含回调函数调用过程信息的对象</param>
        /// <returns>表示异步调用状态的 IAsyncResult</returns>
        public override IAsyncResult BeginAcceptTcpClient(AsyncCallback callback, object state)
        {
            IAsyncResult res = null;

            // Only one accept round may be outstanding at a time: this flag is set below and
            // cleared in EndAcceptTcpClient.
            if (this.m_isWaitingEndAccept)
            {
                throw new InvalidOperationException("BeginAcceptTcpClient和EndAcceptTcpClient必须要成对调用");
            }

            try
            {
                lock (this.m_socketLock)
                {
                    if (this.m_socket != null)
                    {
                        // The socket is captured so the posted work can tell whether a Stop and a
                        // new Start replaced it in the meantime.
                        var listenSocket = this.m_socket;
                        // One result object is reused across rounds. AsyncState is set only when
                        // the object is first created, and each call resets only the completion
                        // flags.
                        if (this.m_acceptAsyncResult == null)
                        {
                            this.m_acceptAsyncResult = new HPAsyncResult();
                            this.m_acceptAsyncResult.AsyncState = state;
                        }
                        this.m_acceptAsyncResult.CompletedSynchronously = false;
                        this.m_acceptAsyncResult.IsCompleted = false;
                        res = this.m_acceptAsyncResult;

                        this.m_acceptCallback = callback;
                        this.m_isWaitingEndAccept = true;

                        // 执行异步监听请求(总是在一个新连接的线程上允许监听新的连接，所以不能用异步模式)
                        var sc = SynchronizationContext.Current;
                        // Without a current context, a plain SynchronizationContext is installed
                        // on this thread. Its Post queues the work to the thread pool, so the
                        // accept runs off the caller's thread.
                        if (sc == null)
                        {
                            sc = new SynchronizationContext();
                            SynchronizationContext.SetSynchronizationContext(sc);
                        }
                        sc.Post(obj =>
                        {
                            lock (this.m_socketLock)
                            {
                                // Skips the accept if the listener was stopped or restarted
                                // between posting and running.
                                if (listenSocket == this.m_socket)
                                {
                                    // UserToken records which listening socket this accept belongs
                                    // to, and ProcessAccept and EndAcceptTcpClient compare it with
                                    // m_socket.
                                    this.m_acceptEventArgs.UserToken = listenSocket;
                                    // With AcceptSocket null, AcceptAsync creates a new socket for
                                    // the incoming connection.
                                    this.m_acceptEventArgs.AcceptSocket = null;

                                    // Takes one connection slot, and waits here if none is free.
                                    this.m_maxNumberAcceptedClients.WaitOne();//若有新的客户端连接请求将请求监听到队列中

                                    // 如果同步完成就立即执行回调
                                    var willRaiseEvent = listenSocket.AcceptAsync(this.m_acceptEventArgs);
                                    // AcceptAsync returns false when it finished synchronously. In
                                    // that case Completed is not raised, so ProcessAccept must be
                                    // called directly.
                                    if (!willRaiseEvent)
                                    {
                                        this.ProcessAccept(this.m_acceptEventArgs);
                                    }
                                }
                            }
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // 记录信息
                TestHelper.OutputMsg(string.Format("开启接受Tcp客户端(类型: {2})失败, 原因: {0}, 异常: {1}", ex.Message, ex, typeof(TTcpClient)), true);
            }

            // Returns null when the listener is not running or when setup threw, since exceptions
            // here are only logged.
            return res;
        }

        /// <summary>
        /// 异步请求的回调过程（异步监听到一个客户端的请求）
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">状态对象</param>
        void m_acceptEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            this.ProcessAccept(e);
        }

        /// <summary>
        /// 处理异步请求，调用 回调函数
        /// </summary>
        /// <param name="acceptEventArgs">异步连接的Socket及附加对象</param>
        void ProcessAccept(SocketAsyncEventArgs acceptEventArgs)
        {
            lock (this.m_socketLock)
            {
                // Ignores completions for a listening socket that is no longer the current one.
                if (acceptEventArgs.UserToken == this.m_socket)
                {
                    // The callback runs while m_socketLock is held. Because C# locks are
                    // re-entrant, a callback that calls EndAcceptTcpClient on the same thread
                    // takes the lock again without blocking.
                    if (this.m_acceptCallback != null)
                    {
                        //给异步返回类赋值
                        this.m_acceptAsyncResult.IsCompleted = true;
                        //调用用户定义的回调函数
                        this.m_acceptCallback(this.m_acceptAsyncResult);
                    }
                }
            }
        }

        /// <summary>
        /// 异步等待请求完成并接受一个输入的TCP连接请求
        /// </summary>
        /// <param name="asyncResult">对象引用由BeginAcceptTcpClient返回</param>
        /// <returns>返回Tcp客户端</returns>
        public override TTcpClient EndAcceptTcpClient(IAsyncResult asyncResult)
        {
            var res = default(TTcpClient);

            try
            {
                lock (this.m_socketLock)
                {
                    // Acts only on an accept that belongs to the current socket. Otherwise the
                    // waiting flag stays set and null is returned.
                    if (this.m_socket != null && this.m_socket == this.m_acceptEventArgs.UserToken)
                    {
                        this.m_isWaitingEndAccept = false;

                        var workSocket = this.m_acceptEventArgs.AcceptSocket;
                        // Clearing AcceptSocket leaves the accepted socket to the client object
                        // built from it.
                        this.m_acceptEventArgs.AcceptSocket = null;

                        // An accept that produced no socket, or one whose remote endpoint is not
                        // an IPEndPoint, gives back its semaphore slot in the else branch below.
                        if (workSocket != null && workSocket.RemoteEndPoint is IPEndPoint)
                        {
                            var tcpClientType = this.TcpClientType;
                            var cons = this.m_tcpClientConstructorInfo;

                            if (cons != null)
                            {
                                // The client is built through the stored constructor that takes
                                // the accepted Socket. If no constructor is stored, or the result
                                // is not a TTcpClient, res stays null.
                                res = cons.Invoke(new object[] { workSocket }) as TTcpClient;
                            }

                            if(res == null)
                            {
                                // A failed construction is logged, and the semaphore slot taken in
                                // BeginAcceptTcpClient is given back.
                                TestHelper.OutputMsg(string.Format("类型{0}未实现保护的构造函数({1}(Socket socket))", tcpClientType, tcpClientType.Name), true);

                                if (this.m_maxNumberAcceptedClients != null)
                                {
                                    this.m_maxNumberAcceptedClients.Release();
                                }
                            }
                            else
                            {
                                res.SetImpMode(SocketImpMode.SAEA);

                                // Only SAEA handlers are tracked and given IO tokens. A client
                                // with any other handler type is returned without them.
                                var handler = res.ClientSocketHandler as ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>;
                                if(handler != null)
                                {
                                    lock (this.m_tcpClientSet)
                                    {
                                        if (!this.m_tcpClientSet.Contains(handler))
                                        {
                                            this.m_tcpClientSet.Add(handler);
                                        }
                                    }

                                    if (this.m_socketIOTokenPool.TokenCount > 0)
                                    {
                                        if (handler != null)
                                        {
                                            // The popped token supplies this connection's send and
                                            // receive SocketAsyncEventArgs and buffers.
                                            handler.IOToken = this.m_socketIOTokenPool.Pop();

                                            // 客户端关闭连接时要收到Tcp客户端关闭的通知
                                            handler.Closed += clientSocketHandlerSAEA_Closed;

                                            // If this pop emptied the pool, the pool is grown by
                                            // 1000 right away so the next connection finds a
                                            // token. Once IsFullCapacity reports true, only a
                                            // warning is logged.
                                            if (this.m_socketIOTokenPool.TokenCount <= 0)
                                            {
                                                if (this.m_socketIOTokenPool.IsFullCapacity)
                                                {
                                                    TestHelper.OutputMsg(string.Format("IO令牌己用完, 新接受的连接没法接收或发送数据"), true);
                                                }
                                                else
                                                {
                                                    this.m_socketIOTokenPool.ExpandPool(CLIENT_INCREMENT);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no token left, the client is still returned and
                                        // kept in the set, but it gets no token and no Closed
                                        // subscription.
                                        TestHelper.OutputMsg(string.Format("IO令牌己用完, 新接受的连接没法接收或发送数据2"), true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this.m_maxNumberAcceptedClients != null)
                            {
                                this.m_maxNumberAcceptedClients.Release();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 记录信息
                TestHelper.OutputMsg(string.Format("接受Tcp客户端(类型: {2})失败, 原因: {0}, 异常: {1}", ex.Message, ex, typeof(TTcpClient)), true);
            }

            return res;
        }

        /// <summary>
        /// 当客户端关闭连接的处理
        /// </summary>
        void clientSocketHandlerSAEA_Closed(object sender, EventArgs e)
        {
            var target = sender as ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>;

            if (target != null)
            {
                lock (this.m_tcpClientSet)
                {
                    // A handler that is not in the set was already released, or Stop has cleared
                    // the set.
                    if (this.m_tcpClientSet.Contains(target))
                    {
                        this.m_tcpClientSet.Remove(target);
                    }
                    else
                    {
                        return;
                    }
                }

                // 由于关闭是异步发起的，此次可能无数次的并发； 其中保证成功的一次才会拿到IOToken并释放一个Semaphore
                target.Closed -= clientSocketHandlerSAEA_Closed;

                // The field is null after Stop, and then no slot is released.
                if (this.m_maxNumberAcceptedClients != null)
                {
                    this.m_maxNumberAcceptedClients.Release();
                }

                // The token goes back to the pool for the next accepted client. It is detached
                // from the handler so it cannot be pushed twice.
                if(target.IOToken != null)
                {
                    this.m_socketIOTokenPool.Push(target.IOToken);

                    target.IOToken = null;
                }
            }
        }
    }
}

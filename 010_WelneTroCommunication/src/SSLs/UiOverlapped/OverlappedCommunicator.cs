/*
 * Runs TCP messaging over an overlapped socket layer in one of three roles, held in
 * IsClientCommunication: true for a client that connects out, false for a listener, and null for a
 * per-connection communicator the listener spawns. The socket layer calls back into OnOpen,
 * OnRead, OnWrite, OnError and OnClose. OnRead copies incoming bytes into a managed array for the
 * base class to parse, and SendDataToRemote pins outgoing bytes for the native write. When the
 * listener accepts a connection, OnOpen builds a new communicator of the same runtime type through
 * a cached reflection constructor and announces it through ClientConnected. Most events are raised
 * through the static AsyncProcessCommMethod delegate, so none of those are raised until it is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using WelneTro.Communication;
using WelneTro.UiMessage;
using WelneTro.Communication.SSLs.Events;
using System.Reflection;

namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// 支持Overlapped模式的TCP协议的通信类
    /// </summary>
    /// <typeparam name="TMessageHead">消息报文头类型</typeparam>
    /// <typeparam name="TMessageBag">消息报文</typeparam>
    public class OverlappedCommunicator<TMessageHead, TMessageBag> : Communicator<TMessageHead, TMessageBag>, IUiOverlappedSocket
        where TMessageHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageHead>
    {
        /// <summary>
        /// 默认超时时间值
        /// </summary>
        public const int DEFAULT_TIMEOUT_VALUE = 10000;

        /// <summary>
        /// 线程休眠时间
        /// </summary>
        protected const int SLEEP_INTERVAL = 10;

        #region 底层通讯, AcceptSocket是监听Socket(服务端), Scoket是用于数据通讯的Scoket
        /// <summary>
        /// 用于收发数据的Socket
        /// </summary>
        private UiOverlappedSocket m_uiOverlappedSocketComm;

        /// <summary>
        /// 用于监听Socket
        /// </summary>
        private UiOverlappedSocket m_UiOverlappedSocketListen;
        #endregion

        #region 构造函数及相关
        /// <summary>
        /// Only stores the server address and port. The role and the socket are chosen later, when
        /// the caller runs BeginConnect or BeginListen.
        /// </summary>
        public OverlappedCommunicator(ServerInfo serverInfo)
            : this()
        {
            this.ServerInfo = serverInfo;
        }

        /// <summary>
        /// Used for accepted connections, and reached through reflection by
        /// InitDataComConstructorInfo, which looks for a constructor whose only parameter is
        /// exactly UiOverlappedSocket. Changing this signature makes the lookup return null, and
        /// the listener then cannot create data communicators.
        /// </summary>
        protected OverlappedCommunicator(UiOverlappedSocket uiOverlappedSocket)
            : this()
        {
            // Null marks this instance as an accepted data communicator.
            // OverlappedCommunicator_Closed checks for exactly this value before it calls Close on
            // the instance itself.
            IsClientCommunication = null;
            //使用低位优先,解决J2ME发送数据在windows上收到数据的顺序号对应不上问题
            UseLittleOrderID = true;

            if (uiOverlappedSocket != null)
            {
                // The socket is kept only if it accepts this instance as its notify target. If it
                // refuses, m_uiOverlappedSocketComm stays null, so IsOpen returns false and sends
                // write nothing.
                if (uiOverlappedSocket.SetNotifyObject(this))
                {
                    m_uiOverlappedSocketComm = uiOverlappedSocket;
                }
            }
            else
            {
                // This branch runs only when the socket is null, so the formatted flag is always
                // true here.
                TestHelper.OutputMsg(string.Format("创建数据通讯对象失败, 原因: 底层通讯对象为空: {0}", 
                    uiOverlappedSocket == null), true);
            }
        }

        /// <summary>
        /// Starts as NotSet, which the SocketFactory property maps to the same Tcp factory used for
        /// the encrypted modes.
        /// </summary>
        private SocketMode m_mode = SocketMode.NotSet;

        /// <summary>
        /// Shared by both public paths. It sets the initial state and subscribes the receive and
        /// close handlers exactly once for each instance.
        /// </summary>
        private OverlappedCommunicator()
        {
            //初始状态为服务端状态下等待连接
            State = CommunicationState.Disconnect;
            // A fixed default for the remote string machine code. It is a plain property, so
            // callers can overwrite it after construction.
            RemoteStringMachineCode = "15E00C5E-314D-454B-871F-AA8CB8DF9126";
            MessageBagReceived += new EventHandler<MessageBagEventArgs<TMessageHead, TMessageBag>>(UiServerTcpCommunication_MessageBagReceived);
            Closed += new EventHandler<EventArgs>(OverlappedCommunicator_Closed);
        }

        /// <summary>
        /// Only accepted data communicators (role null) react here. They unsubscribe this handler
        /// first, so that any later Closed event on the same instance does not call Close again
        /// through this handler.
        /// </summary>
        private void OverlappedCommunicator_Closed(object sender, EventArgs e)
        {
            //只有被动连接的通讯类才需要自循环
            if (IsClientCommunication == null)
            {
                Closed -= OverlappedCommunicator_Closed;
                Close();
            }
        }

        /// <summary>
        /// Forwards each received bag to the virtual hook, so subclasses override
        /// ProcessMessageBagReceived instead of subscribing to the event themselves.
        /// </summary>
        private void UiServerTcpCommunication_MessageBagReceived(object sender, MessageBagEventArgs<TMessageHead, TMessageBag> e)
        {
            ProcessMessageBagReceived(sender, e);
        }

        /// <summary>
        /// 重写此方法, 可以处理实际的业务逻辑
        /// </summary>
        /// <param name="sender">事件发布者</param>
        /// <param name="e">消息报文事件参数</param>
        protected virtual void ProcessMessageBagReceived(object sender, MessageBagEventArgs<TMessageHead, TMessageBag> e)
        {
        }

        /// <summary>
        /// 创建数据通讯类, 重写实现复制功能
        /// </summary>
        /// <param name="uiOverlappedSocket">数据通讯套接字</param>
        /// <returns>返回基于overlapped的数据通讯类(重点: 返回的类型必须为当前实例类型OverlappedCommunicator，不要返回其派生类型)</returns>
        protected virtual OverlappedCommunicator<TMessageHead, TMessageBag> CreateDataCommunication(UiOverlappedSocket uiOverlappedSocket)
        {
            // The reflection-based default builds the same runtime type as this instance. An
            // override that returns any other type is rejected in OnOpen: the type check fails and
            // the connection is only logged.
            return CreateDataCommunicationDefault(uiOverlappedSocket);
        }

        /// <summary>
        /// The constructor is cached in a static field, so the lookup runs once. The field is
        /// shared by all instances of the same closed generic type, which means the runtime type of
        /// whichever instance calls first is the one that gets cached.
        /// </summary>
        private void InitDataComConstructorInfo()
        { 
            if(s_dataComConstructorInfo == null)
            {
                Type t  = this.GetType();
                try
                {
                    //获取数据通讯类的构造函数信息:构造函数里的参数必须是: (UiOverlappedSocket)
                    s_dataComConstructorInfo = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(UiOverlappedSocket) }, null);
                    // A null result means no constructor taking a single UiOverlappedSocket exists
                    // on the type. CreateDataCommunicationDefault then logs and returns null for
                    // every accepted socket.
                    if (s_dataComConstructorInfo == null)
                    {
                        TestHelper.OutputMsg(string.Format("初始化(类型: {0})的数据通讯对象构造函数信息失败, 原因: 获取的构造函数信息为空!", t), true);
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("初始化(类型: {0})的数据通讯对象构造函数信息异常, 原因: {1}", t, ex.Message), true);
                }
            }
        }

        private OverlappedCommunicator<TMessageHead, TMessageBag> CreateDataCommunicationDefault(UiOverlappedSocket uiOverlappedSocket)
        {
            // This is still null if BeginListen has not run yet, or if the lookup failed.
            ConstructorInfo constructorInfo = s_dataComConstructorInfo; //构造函数信息

            OverlappedCommunicator<TMessageHead, TMessageBag> newDataComm = null;
            if (constructorInfo != null && uiOverlappedSocket != null)
            {
                try
                { 
                    // An exception thrown inside the constructor arrives wrapped in a
                    // TargetInvocationException, which the catch below logs. The as cast yields
                    // null if the new object is not of this generic type.
                    newDataComm = constructorInfo.Invoke(new object[] {  uiOverlappedSocket }) as OverlappedCommunicator<TMessageHead, TMessageBag>;   
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("创建默认数据通讯对象异常, 原因: {0}", ex.Message), true);
                }
            }
            else
            {
                TestHelper.OutputMsg(string.Format("创建默认数据通讯对象失败, 原因: 数据通讯对象构造函数信息为空({0}),套接字为空({1})", constructorInfo == null, uiOverlappedSocket == null), true);
            }
            //这里将构造类型使用显式指定，避免出现错误
            return newDataComm as OverlappedCommunicator<TMessageHead, TMessageBag>;
        }

        /// <summary>
        /// 创建超时报文; 如果不希望创建报文则不要重写(如果不重写此方法则在消息超时时, 只调用回调, 报文参数为null)
        /// </summary>
        /// <param name="messgeOrderID"></param>
        /// <returns></returns>
        protected virtual TMessageBag CreateTimeoutMessageBag(int messgeOrderID)
        {
            // The default returns null. Timeout callbacks therefore receive null as the response
            // bag unless a subclass overrides this method.
            return default(TMessageBag);
        }
        #endregion 构造函数及相关

        #region 服务端监听/客户端连接
        /// <summary>
        /// 开始连接到远端服务器
        /// </summary>
        public void BeginConnect(Action callback = null)
        {
            // The callback is stored here, run once when OnOpen reports the connection, and then
            // cleared.
            m_ConnectCallback = callback;
            // Marks the client role and enables automatic reconnection. The Reconnect override
            // further down re-enters this method with no callback.
            IsClientCommunication = true;
            AutoReconnectEnabled = true;
            if (ServerInfo != null)
            {
                string address = ServerInfo.ServerAddress;
                int port = ServerInfo.ServerPort;
                // Forcing ClientEncryption makes SocketFactory hand out the Tcp factory, not the
                // RawTcp one.
                Mode = SocketMode.ClientEncryption;
                if (!string.IsNullOrEmpty(address) && port > 0)
                {
                    // The local socket is bound to port 0 on any address, and the actual target is
                    // given to Connect afterwards.
                    m_uiOverlappedSocketComm = SocketFactory.CreateSocket(this, 0, "0.0.0.0");
                    if (m_uiOverlappedSocketComm != null)
                    {
                        // State stays Connecting until OnOpen moves it to UnLogin.
                        State = CommunicationState.Connecting;
                        // The receive timeout (60000 ms) is set before Connect, so it already
                        // applies to the new connection.
                        m_uiOverlappedSocketComm.SetReceiveTimeout(60000);
                        m_uiOverlappedSocketComm.Connect(address, port);
                    }
                    else
                    {
                        //触发错误事件
                        OnClosed(new EventArgs());
                    }
                }
                else
                {
                    // An empty address or a port of zero or less is logged and reported as a
                    // close, without creating any socket.
                    TestHelper.OutputMsg(string.Format("连接到远端电脑失败, IP地址: {0}, 端口: {1}", address, port), true);
                    //触发错误事件
                    OnClosed(new EventArgs());
                }
            }
            else
            {
                TestHelper.OutputMsg("连接到远端电脑失败, 服务器信息对象为空!", true);
                //触发错误事件
                OnClosed(new EventArgs());
            }
        }

        /// <summary>
        /// 监听
        /// </summary>
        public void BeginListen()
        {
            // False tells OnOpen to spawn a new data communicator for each accepted connection
            // instead of using the socket itself.
            IsClientCommunication = false;
            if (ServerInfo != null)
            {
                // The constructor lookup runs before the socket starts listening, so the cache is
                // filled before OnOpen can need it.
                InitDataComConstructorInfo();
                string address = ServerInfo.ServerAddress;
                int port = ServerInfo.ServerPort;
                if (string.IsNullOrEmpty(address))
                {
                    address = "0.0.0.0";
                }
                if (!System.Text.RegularExpressions.Regex.IsMatch(address, @"^(\d{1,3}\.){3}\d{1,3}$"))
                {
                    TestHelper.OutputMsg(string.Format("开始监听失败, IP地址: {0}, 端口: {1}", address, port), true);
                }
                if (port > 0)
                {
                    // The port has already been checked to be positive, so the uint cast keeps its
                    // value. Example: 8080 stays 8080.
                    m_UiOverlappedSocketListen = SocketFactory.CreateSocket(this, (uint)port, address);
                    if (m_UiOverlappedSocketListen != null)
                    {
                        bool result = m_UiOverlappedSocketListen.Listen(SLEEP_INTERVAL);
                        if (result)
                        {
                            // The third argument is 0. A null list is treated as a failed listen
                            // and raises Closed, yet the completion event below still reports the
                            // Listen result.
                            List < UiOverlappedSocket> list = SocketFactory.CreateSocket(this, m_UiOverlappedSocketListen, 0);
                            if (list == null) //没有创建出数据通讯套接字则直接认为创建监听失败
                            {
                                //触发错误事件
                                OnClosed(new EventArgs());
                            }
                        }

                        // Reports the port and the outcome of Listen itself. Through
                        // OnListenOnPortCompleted, it is raised only if AsyncProcessCommMethod is
                        // set.
                        OnListenOnPortCompleted(new ListenOnPortEventArgs(port, result));
                    }
                    else
                    {
                        //触发错误事件
                        OnClosed(new EventArgs());
                    }
                }
                else
                {
                    TestHelper.OutputMsg(string.Format("开始监听失败, IP地址: {0}, 端口: {1}", address, port), true);
                    //触发错误事件
                    OnClosed(new EventArgs());
                }
            }
            else
            {
                TestHelper.OutputMsg("开始监听失败, 服务器信息对象为空!", true);
                //触发错误事件
                OnClosed(new EventArgs());
            }
        }

        /// <summary>
        /// Closes only the listening socket. Data communicators created earlier keep their own
        /// sockets.
        /// </summary>
        public void EndListen()
        {
            if (m_UiOverlappedSocketListen != null)
            {
                m_UiOverlappedSocketListen.Close();
            }
        }

        /// <summary>
        /// 设定最大缓冲区字节数(单个端口数据包过大导致还没发送或处理完成而导致数据包堆积到内存中的问题)
        /// </summary>
        /// <param name="bufferSize"></param>
        /// <returns>true: 设置成功, false: 设置失败</returns>
        public bool SetMaxSendBufferSize(ulong bufferSize)
        {
            // Always logs and returns false. No buffer limit is applied.
            TestHelper.OutputMsg("新接口未提供SetMaxSendBufferSize的实现", true);
            return false;
        }
        #endregion

        #region 发送消息报文数据
        /// <summary>
        /// 发送消息报文
        /// </summary>
        /// <param name="bag">报文</param>
        public int SendMessageBag(TMessageBag bag)
        {
            // Sends with no callback, which leads to the default 10000 ms timeout through the
            // overload below.
            return SendMessageBag(bag, null);
        }

        /// <summary>
        /// 发送消息报文
        /// </summary>
        /// <param name="bag">报文</param>
        /// <param name="callback">回调处理方法, 如果不需要获取报文处理结果，可以不传入此参数或传入null</param>
        /// <remarks>超时值采用默认值10秒</remarks>
        public int SendMessageBag(TMessageBag bag, SendBagCallback<TMessageHead, TMessageBag> callback)
        {
            // Passes no error callback and the default timeout of 10000 ms.
            return SendMessageBag(bag, callback, null, DEFAULT_TIMEOUT_VALUE);
        }

        #region 顺序函数实现

        /// <summary>
        /// 对消息报文列表发送进行排序, 后一个消息报文的发送总是在前一个报文响应之后再发送
        /// </summary>
        /// <param name="messageBagList">报文消息list</param>
        /// <param name="callback">每一个报文响应时调用的回调函数</param>
        /// <param name="stopWhenFail">如果前一个消息报文失败是否中止发送, 默认为false</param>
        public void SendMessageBagInSequence(List<TMessageBag> messageBagList,
                                            SendBagCallback<TMessageHead, TMessageBag> callback = null,
                                            bool stopWhenFail = false,
                                            Delegate sendCompeletedCallback = null,
                                            params object[] args)
        {
            // The same sequence send, with no cancel token and no cancel action.
            SendMessageBagInSequenceCancelable(messageBagList, callback, stopWhenFail, null, null, sendCompeletedCallback, args);
        }

        public void SendMessageBagInSequenceCancelable(List<TMessageBag> messageBagList,
                                        SendBagCallback<TMessageHead, TMessageBag> callback = null,
                                        bool stopWhenFail = false,
                                        ComCancelToken tcpComCancelToken = null,
                                        Action<OverlappedCommunicator<TMessageHead, TMessageBag>, ComCancelToken> cancelAction = null,
                                        Delegate sendCompeletedCallback = null,
                                        params object[] args
                                        )
        {
            // Stays null when no callback is given, so the base sequence send runs with no
            // response callback.
            MessageBagResponseCallback<TMessageHead, TMessageBag> responseCallback = null;

            if (callback != null)
            {
                responseCallback = delegate(Communicator<TMessageHead, TMessageBag> comm, TMessageBag msgRnd, TMessageBag msgRst, bool isTimeout, object userData)
                {
                    if (callback != null)
                    {
                        if (isTimeout)
                        {
                            // On timeout, the caller gets the result of CreateTimeoutMessageBag
                            // (null by default) in place of a response, built from the OrderID of
                            // msgRst.
                            var bag = CreateTimeoutMessageBag(msgRst.OrderID);
                            callback(comm as OverlappedCommunicator<TMessageHead, TMessageBag>, bag, msgRst);
                        }
                        else
                        {
                            callback(comm as OverlappedCommunicator<TMessageHead, TMessageBag>, msgRnd, msgRst);
                        }
                    }
                };
            }
            // Hands the list to the base overload. It adapts the cancel action to the base
            // signature by casting the communicator back to this type, and skips it when the
            // action is null.
            SendMessageBagInSequenceCancelable(messageBagList, responseCallback, null, stopWhenFail, tcpComCancelToken,
                delegate(Communicator<TMessageHead, TMessageBag> communicator, ComCancelToken comCancelToken)
                {
                    if (cancelAction != null)
                    {
                        cancelAction(communicator as OverlappedCommunicator<TMessageHead, TMessageBag>, comCancelToken);
                    }
                }, sendCompeletedCallback, args);
            
        
        }
        #endregion

        /// <summary>
        /// 发送消息报文
        /// </summary>
        /// <param name="bag">报文</param>
        /// <param name="callback">回调处理方法, 如果不需要获取报文处理结果，可以不传入此参数或传入null</param>
        /// <param name="timeoutValue">超时值，默认值为10秒，因此额外参数errorCallback就失去了原本的效果，建议不使用</param>
        public int SendMessageBag(TMessageBag bag, SendBagCallback<TMessageHead, TMessageBag> callback, SendBagErrorCallback<TMessageHead, TMessageBag> errorCallback, int timeoutValue = DEFAULT_TIMEOUT_VALUE)
        {
            // Stays 0 when the socket is not open, so a return of 0 means nothing was queued.
            int sendSizeTotal = 0;
            if (IsOpen)
            {
                //回调方法有些操作不需要等待返回，但是需要知道超时
                MessageBagResponseCallback<TMessageHead, TMessageBag> responseCallback = null;

                // responseCallback is built only when callback is non-null. An errorCallback
                // passed on its own is therefore never invoked.
                if (callback != null || errorCallback != null)
                {
                    if (callback != null)
                    {
                        responseCallback =
                            delegate(Communicator<TMessageHead, TMessageBag> comm, TMessageBag msgRnd, TMessageBag msgRst, bool isTimeout, object userData)
                            {
                                if (isTimeout)
                                {
                                    if (isTimeout)
                                    {
                                        var bag1 = CreateTimeoutMessageBag(msgRst.OrderID);
                                        if (errorCallback != null)
                                        {
                                            // When an error callback exists, a timeout goes to it
                                            // with ErrorType.Timeout, and callback is not called
                                            // for that timeout.
                                            errorCallback(this, bag1, bag, ErrorType.Timeout, null);
                                        }
                                        else if (callback != null)
                                        {
                                            callback(this, bag1, bag);
                                        }
                                    }
                                }
                                else if (callback != null)
                                {
                                    // Note the third argument is the original request bag captured
                                    // from this method, not msgRst.
                                    callback(this, msgRnd, bag);
                                }
                            };
                    }
                }

                // The base overload queues the bag with the timeout and null user data, and
                // returns the size that was sent.
                sendSizeTotal = this.SendMessageBag(bag, responseCallback, timeoutValue, null);
            }
            else if (callback != null)
            {
                // When the socket is closed, the callback fires synchronously, as if the send had
                // timed out, with the timeout bag and the request. The method then returns 0.
                if (bag != null)
                {
                    var timeoutBag = CreateTimeoutMessageBag(bag.OrderID);
                    callback(this, timeoutBag, bag);
                }
            }
            return sendSizeTotal;
        }
        
        /// <summary>
        /// 转发消息报文：用于对收到的请求报文无改动转发给另一服务器
        /// </summary>
        /// <param name="bag">转发的报文</param>
        /// <param name="callback">转发后服务器返回报文时的回调</param>
        /// <returns>发送报文返回值</returns>
        public int TransferMessageBag(TMessageBag bag, SendBagCallback<TMessageHead, TMessageBag> callback = null)
        {
            int sendBagSize = 0;
            if (bag != null)
            {
                // The forward flag is false for the duration of the send and set to true
                // afterwards, whatever its value was before.
                bag.IsForwardMsg = false;

                // The incoming request's OrderID is captured before sending. Example: a request
                // that arrived with OrderID 7 has its reply rewritten to OrderID 7 before the
                // caller's callback sees it.
                int transferOrderID = bag.MessageBagHead.OrderID; 

                sendBagSize =  SendMessageBag(bag, delegate(OverlappedCommunicator<TMessageHead, TMessageBag> comm, TMessageBag msgRnd, TMessageBag msgRst)
                {
                    // A null reply, such as a timeout with the default timeout bag, skips the
                    // caller's callback entirely.
                    if (msgRnd != null)
                    {
                        msgRnd.MessageBagHead.OrderID = transferOrderID;
                        if (callback != null)
                        {
                            callback(comm, msgRnd, msgRst);
                        }
                    }
                }, null);
                bag.IsForwardMsg = true;
            }
            return sendBagSize;
        }
        #endregion 发送消息报文数据
        
        #region  伪图灵二期需求:客户端/服务器都需要监听/客户端和服务器都需要主动断开连接

        /// <summary>
        /// 关闭客户端/服务器的底层通讯, 但不触发关闭的事件
        /// 在U8服务重新启动伪图灵服务APP时调用
        /// </summary>
        public void CloseInnerComm()
        {
            // Calls CloseCore directly, which only closes the data socket, rather than going
            // through Close.
            CloseCore();
        }
        #endregion 伪图灵二期需求:客户端/服务器都需要监听

        #region 属性和相关函数

        public ServerInfo ServerInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 本地机器特征码(对于伪图灵U8服无需考虑自己的特征码)
        /// </summary>
        public byte[] MachineCode
        {
            get
            {
                return m_machineCode;
            }
            set
            {
                m_machineCode = value;
            }
        }

        /// <summary>
        /// 远端机器的MAC地址列表
        /// </summary>
        public List<byte[]> RemoteMACList
        {
            get;
            set;
        }

        /// <summary>
        /// 远端机器唯一标识码(例如: Guid, 所谓的字符串特征码)
        /// </summary>
        public string RemoteStringMachineCode
        {
            get;
            set;
        }

        /// <summary>
        /// 远端机器特征码(底层的按字节特征码)
        /// </summary>
        public byte[] RemoteMachineCode
        {
            get;
            set;
        }

        /// <summary>
        /// 自己的当前状态
        /// </summary>
        public CommunicationState State
        {
            get;
            set;
        }

        /// <summary>
        /// 端口号
        /// </summary>
        public int ServerPort
        {
            // Returns 0 when ServerInfo is null, and the setter then does nothing. The value
            // always lives in ServerInfo.
            get
            {
                int port = 0;
                if (ServerInfo != null)
                {
                    port = ServerInfo.ServerPort;
                }
                return port;
            }
            set
            {
                if (ServerInfo != null)
                {
                    ServerInfo.ServerPort = value;
                }
            }
        }

        /// <summary>
        /// 通讯的用户名
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// 通讯的密码
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// 操作员ID
        /// </summary>
        public int OperatorID
        {
            get;
            set;
        }

        /// <summary>
        /// 加密模式
        /// </summary>
        public SocketMode Mode
        {
            // Mode selects the socket factory, so it must be set before BeginConnect or
            // BeginListen creates sockets. BeginConnect overwrites it with ClientEncryption.
            get
            {
                return m_mode;
            }
            set
            {
                if (m_mode != value)
                {
                    m_mode = value;
                }
            }
        }

        /// <summary>
        /// 底层套接字创建工厂
        /// </summary>
        private UiOverlappedSocketFactory SocketFactory
        {
            get 
            {
                UiOverlappedSocketFactory factory = null;
                // NotSet and both encryption modes use the Tcp factory, and NotEncryption uses
                // RawTcp. Any other value returns null.
                switch (m_mode)
                {
                    case SocketMode.ClientEncryption:
                    case SocketMode.ServerEncryption:
                    case SocketMode.NotSet:
                        factory = OverlappedSocketFactoryHelper.GetSocketFactory(UiOverlappedSocketFactory.SocketType.Tcp);
                        break;
                    case SocketMode.NotEncryption:
                        factory = OverlappedSocketFactoryHelper.GetSocketFactory(UiOverlappedSocketFactory.SocketType.RawTcp);
                        break;
                    default:
                        break;
                }
                return factory;
            }
        }
        /// <summary>
        /// 是否是服务器后期创建的用来数据通讯的通讯对象
        /// </summary>
        public bool? IsClientCommunication
        {
            // True means client, false means listener, and null means a data communicator created
            // for an accepted connection.
            get;
            private set;
        }

        /// <summary>
        /// 通讯是否被主动关闭
        /// 客户端主动请求关闭/服务器主动请求关闭
        /// 值为true表示无需重连
        /// </summary>
        public bool IsManualClose
        {
            // Reads the base class flag IsManualClosed. The base class sets it.
            get { return IsManualClosed; }
        }

        /// <summary>
        /// 异步方法调用(从工作线程到主线程)
        /// </summary>
        private static AsyncProcessCommCallBack s_asyncProcessCommMethod;

        /// <summary>
        /// DoEvents方法委托
        /// </summary>
        private static Action s_doEventsCallback;

        /// <summary>
        /// Holds the BeginConnect callback until the first OnOpen in the client role.
        /// </summary>
        protected Action m_ConnectCallback;
        private byte[] m_machineCode;
        /// <summary>
        /// 异步方法调用(从工作线程到主线程)
        /// </summary>
        public static AsyncProcessCommCallBack AsyncProcessCommMethod
        {
            // Static and shared by every instance of the same closed generic type. Until it is
            // assigned, InvokeAsyncProcessCommMethod and OnListenOnPortCompleted raise nothing.
            get { return s_asyncProcessCommMethod; }
            set { s_asyncProcessCommMethod = value; }
        }

        /// <summary>
        /// DoEvents方法委托
        /// </summary>
        public static Action DoEventsCallback
        {
            // Static and shared like AsyncProcessCommMethod. DoEvents does nothing while it is
            // null.
            get { return s_doEventsCallback; }
            set { s_doEventsCallback = value; }
        }

        /// <summary>
        /// 是否需要在工作线程解析报文(好处是在工作线程解析，减轻主线程的操作负担)
        /// </summary>
        public bool ShouldParseMsgOnThread { get; set; }

        /// <summary>
        /// 数据通讯类的构造函数信息
        /// </summary>
        private static ConstructorInfo s_dataComConstructorInfo = null;

        /// <summary>
        /// 工作线程是否可以调用回调(通过标记的方式兼容C++端接口:只有调用C++端的不允许在工作线程回调的该方法)
        /// </summary>
        private Func<int, bool> m_shouldInvokeCallbackAtWorkThread;

        /// <summary>
        /// 工作线程是否可以调用回调(默认允许在工作线程回调)
        /// </summary>
        public Func<int, bool> ShouldInvokeCallbackAtWorkThread
        {
            get 
            {
                return m_shouldInvokeCallbackAtWorkThread; 
            }
            set 
            {
                // Keeps the base property ShouldFireMessageBagCallBackOnMainThread as the negation
                // of this delegate. Example: if this returns true for message ID 5, the
                // main-thread check returns false for 5. Null clears both.
                if (m_shouldInvokeCallbackAtWorkThread != value)
                {
                    m_shouldInvokeCallbackAtWorkThread = value;
                    if (m_shouldInvokeCallbackAtWorkThread == null)
                    {
                        ShouldFireMessageBagCallBackOnMainThread = null;
                    }
                    else
                    {
                        ShouldFireMessageBagCallBackOnMainThread = (int msgID) =>
                        {
                            return !m_shouldInvokeCallbackAtWorkThread(msgID);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// 获取远端的终端IP地址(调用客户端或服务端的Socket对象来获取IP地址)
        /// </summary>
        public string RemoteEndPointIP
        {
            get 
            {
                // Returns an empty string when no data socket exists, which is the case for a
                // listener or before BeginConnect.
                string remoteEndPointIP = "";
                if (m_uiOverlappedSocketComm != null)
                {
                    remoteEndPointIP = m_uiOverlappedSocketComm.GetPeerAddr();
                }

                return remoteEndPointIP;
            }
        }

        /// <summary>
        /// 超时检查间隔
        /// </summary>
        public override int TimeoutCheckInterval { get { return 5000; } }
        #endregion 属性和相关函数

        #region 委托调用
        /// <summary>
        /// 调用异步(包装)的异步方法
        /// </summary>
        /// <param name="method">待调用的方法</param>
        /// <param name="param">调用方法的参数</param>
        protected override void InvokeAsyncProcessCommMethod(Delegate method, params object[] param)
        {
            // A null method, or a null AsyncProcessCommMethod, means the call is silently skipped.
            // Nothing runs on the current thread instead.
            if (method != null)
            {
                if (OverlappedCommunicator<TMessageHead, TMessageBag>.AsyncProcessCommMethod != null)
                {
                    OverlappedCommunicator<TMessageHead, TMessageBag>.AsyncProcessCommMethod(method, param);
                }
            }
        }
        #endregion 委托调用

        #region 虚方法实现
        /// <summary>
        /// 调用DoEvents方法
        /// </summary>
        protected virtual void DoEvents()
        {
            // Does nothing unless DoEventsCallback has been assigned.
            if (OverlappedCommunicator<TMessageHead, TMessageBag>.DoEventsCallback != null)
            {
                OverlappedCommunicator<TMessageHead, TMessageBag>.DoEventsCallback();
            }
        }
        #endregion 虚方法实现

        #region 通讯的核心函数实现(当前的核心操作对象是uiOverlappedSocket)
        /// <summary>
        /// 关闭通讯核心
        /// </summary>
        protected override void CloseCore()
        {
            // Closes only the data socket. The listening socket is closed separately, through
            // EndListen.
            if (m_uiOverlappedSocketComm != null)
            {
                m_uiOverlappedSocketComm.Close();
            }
        }

        /// <summary>
        /// 判断底层Socket是否已经连接
        /// </summary>
        /// <returns>isOpen: true 已经连接; isOpen: false 未连接</returns>
        public override bool IsOpen
        {
            get
            {
                bool isOpen = false;
                if (m_uiOverlappedSocketComm != null)
                {
                    // Without a data socket this reports false, which makes SendMessageBag take
                    // its not-open path.
                    isOpen = m_uiOverlappedSocketComm.IsConnected();
                }
                return isOpen;
            }
        }

        /// <summary>
        /// 向远端发送数据(数据来源发送队列)
        /// </summary>
        /// <param name="data">本次发送的按字节数据</param>
        /// <param name="userData">用户数据</param>
        protected override void SendDataToRemote(byte[] data, object userData = null)
        {
            // Null data, or a missing socket, is ignored without any error.
            if (data != null)
            {
                if (m_uiOverlappedSocketComm != null)
                {
                    unsafe
                    {
                        // fixed pins the array so the garbage collector cannot move it while the
                        // native Write reads from the pointer. The pin lasts only for this block.
                        fixed (byte* pData = data)
                        {
                            // The length is passed as uint. Example: a 512-byte array writes 512
                            // bytes starting at pData.
                            m_uiOverlappedSocketComm.Write((IntPtr)pData, (uint)data.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 本地打包失败缓存先关闭连接(这个方法是解决之前的问题: 偶尔会出现请求报文过大而打包失败的情况下,导致缓存的数据越来越大的问题)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessagePackager_PackageFailed(object sender, WelneTro.MessagePackaging.MessagePackageEventArgs e)
        {
            //主动关闭这个连接
            Close();
            // Logs after the connection is closed, and includes the packager's log text as the
            // reason.
            TestHelper.OutputMsg(string.Format("因打包失败主动断开客户端的连接, 原因: {0}", e.PackageLog), true);
        }

        /// <summary>
        /// 子类可以通过重载此方法实现自动重连的功能
        /// </summary>
        protected override void Reconnect()
        {
            // Each reconnect re-runs BeginConnect with no callback, which creates a fresh socket
            // and sets State back to Connecting.
            BeginConnect();
        }

        /// <summary>
        /// 关闭底层通讯套接字的回调
        /// </summary>
        /// <param name="comm"></param>
        public void OnClose(UiOverlappedSocket comm)
        {
            // Closed is queued through AsyncProcessCommMethod, and then the socket is closed and
            // disposed on the calling thread.
            InvokeAsyncProcessCommMethod(new Action<EventArgs>(OnClosed), new EventArgs());
            if (comm != null)
            {
                comm.Close();
                comm.Dispose();
            }
        }

        /// <summary>
        /// 底层通讯套接字出错的回调
        /// </summary>
        /// <param name="src">底层SocketError子码</param>
        /// <param name="code">底层通讯(socket)错误码, 未知时枚举值为1000</param>
        /// <param name="comm">通讯套接字</param>
        public void OnError(uint src, uint code, UiOverlappedSocket comm)
        {
            // Both codes are cast to int for the event args, and OnErrored is queued through
            // AsyncProcessCommMethod.
            CommunicationErrorEventArgs communicationErrorEventArgs = new CommunicationErrorEventArgs((int)src, (int)code);
            InvokeAsyncProcessCommMethod(new Action<CommunicationErrorEventArgs>(OnErrored), communicationErrorEventArgs);
            // After an error the socket is closed and disposed, just as in OnClose.
            if (comm != null)
            {
                comm.Close();
                comm.Dispose();
            }
        }

        /// <summary>
        /// 底层数据通讯套接字成功建立连接的回调(该方法会传入新创建的数据通讯用套接字对象)
        /// </summary>
        /// <param name="comm">数据通讯用套接字(只有服务端成功创建才不会为空)</param>
        public void OnOpen(UiOverlappedSocket comm)
        {
            // Client role: the one-shot connect callback runs first, then State becomes UnLogin,
            // and then Opened is queued.
            if (IsClientCommunication == true)  //当前数据通讯对象已经用于数据传输
            {
                if (m_ConnectCallback != null)
                {
                    m_ConnectCallback();
                    m_ConnectCallback = null;
                }
                State = CommunicationState.UnLogin;
                InvokeAsyncProcessCommMethod(new Action<EventArgs>(OnOpened), new EventArgs());
            }
            else if (IsClientCommunication == false)    //当前通讯对象用于创建数据通讯实体
            {
                // Listener role: comm is the newly accepted socket, which becomes the new
                // communicator's data socket. Role null, the default, does nothing here.
                OverlappedCommunicator<TMessageHead, TMessageBag> dataCom = CreateDataCommunication(comm);    //创建新的数据通讯对象
                if (dataCom != null)
                {
                    // The new communicator inherits the listener's Mode, so it maps to the same
                    // factory choice.
                    dataCom.Mode = Mode;
                    // Requires an exact runtime type match. A subclass or a base type returned by
                    // an override is only logged, and ClientConnected is not raised.
                    if (this.GetType() == dataCom.GetType())
                    {
                        CommConnectedEventArgs<TMessageHead, TMessageBag> arg = new CommConnectedEventArgs<TMessageHead, TMessageBag>(dataCom);
                        InvokeAsyncProcessCommMethod(new Action<CommConnectedEventArgs<TMessageHead, TMessageBag>>(OnClientConnected), arg);
                    }
                    else
                    {
                        TestHelper.OutputMsg("创建数据通讯连接类型不与当前实例类型一致, 请检查是否重写了CreateDataCommunication方法!", true);
                    }

                }
                else
                {
                    TestHelper.OutputMsg("创建数据通讯连接失败, 请检查CreateDataCommunication方法!", true);
                }
            }
        }

        /// <summary>
        /// 收到报文数据的回调
        /// </summary>
        /// <param name="data">数据通讯缓冲区</param>
        /// <param name="len">数据通讯缓冲区的字节数</param>
        /// <param name="comm">发送数据的套接字</param>
        public void OnRead(IntPtr data, int len, UiOverlappedSocket comm)
        {
            // A length of zero or less carries no data and is ignored.
            if (len > 0)    //有数据
            {
                // The native buffer is copied into a new managed array of exactly len bytes before
                // the base class receives it.
                byte[] buf = new byte[len];
                Marshal.Copy(data, buf, 0, len);

                ReceiveDataFromRemote(buf);
            }
        }

        /// <summary>
        /// 发送数据完成的回调
        /// </summary>
        /// <param name="write">已发送成功的数据字节数</param>
        /// <param name="comm">发送数据的套接字</param>
        public void OnWrite(int write, UiOverlappedSocket comm)
        {

        }
        #endregion 通讯的核心函数实现(当前的核心操作对象是uiOverlappedSocket)

        #region 底层套接字出错
        /// <summary>
        /// 通讯出现错误时引发该事件
        /// 该方法会在引发后立即引发相应的其它方法，例如Closed
        /// 驱动程序底层错误引发的事件，子类应首先调用此方法
        /// </summary>
        public event EventHandler<CommunicationErrorEventArgs> Errored;

        /// <summary>
        /// 通讯引发的错误(转换为事件)
        /// </summary>
        /// <param name="e"></param>
        protected void OnErrored(CommunicationErrorEventArgs e)
        {
            // Raised synchronously, on whatever thread calls this. OnError queues it through
            // AsyncProcessCommMethod.
            if (Errored != null)
            {
                Errored(this, e);
            }
        }
        #endregion 底层套接字出错

        #region 连接成功时引发的事件
        /// <summary>
        /// 用于建立连接的事件
        /// 该事件将传出创建的通信对象，由上层应用来创建通信对象
        /// </summary>
        public event EventHandler<CommConnectedEventArgs<TMessageHead, TMessageBag>> ClientConnected;

        /// <summary>
        /// 当客户连接上时调用
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnClientConnected(CommConnectedEventArgs<TMessageHead, TMessageBag> e)
        {
            // Subscribers receive the new data communicator inside the event args and take
            // ownership of it from here on.
            if (ClientConnected != null)
            {
                ClientConnected(this, e);
            }
        }
        #endregion 成功时引发的事件

        #region 监听成功时引发的事件
        /// <summary>
        /// 监听成功时引发的事件
        /// </summary>
        public event EventHandler<ListenOnPortEventArgs> ListenOnPortCompleted;

        /// <summary>
        /// 监听成功时引发的事件
        /// </summary>
        /// <param name="e"></param>
        private void OnListenOnPortCompleted(ListenOnPortEventArgs e)
        {
            if (ListenOnPortCompleted != null)
            {
                // Unlike the other events, the event delegate itself is passed with sender and
                // args. Without AsyncProcessCommMethod, it is not raised at all.
                if (OverlappedCommunicator<TMessageHead, TMessageBag>.AsyncProcessCommMethod != null)
                {
                    OverlappedCommunicator<TMessageHead, TMessageBag>.AsyncProcessCommMethod(ListenOnPortCompleted, this, e);
                }
            }
        }
        #endregion 监听成功引发的事件
    }
}

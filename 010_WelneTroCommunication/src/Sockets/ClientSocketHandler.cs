/*
 * Wraps one TCP socket for a client connection and exposes Opened, Closed and DataReceived events
 * whose handler lists are swapped lock-free. There are two construction paths. The protected
 * socket constructor adopts an existing socket and opens at once through InitSocket. The public
 * host/port constructor only records the target, resolving a host name to its first address, and
 * waits for Connect. Connect, Set, SendDataToRemote and CloseCore only log here; derived handlers
 * supply the transport, call InitSocket once a socket exists and call ReceiveDataFromRemote to
 * raise DataReceived. Reconnect drops m_socket, re-resolves a stored host name and calls Connect
 * again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace WelneTro.Communication.Sockets
{
    /// <summary>
    /// 客户端Socket处理器
    /// </summary>
    public class ClientSocketHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        #region 属性
        /// <summary>
        /// Tcp连接对象的Socket
        /// </summary>
        protected Socket m_socket = null;
        /// <summary>
        /// 连接是否打开
        /// </summary>
        protected bool m_isOpen = false;
        /// <summary>
        /// 当前与服务端连接是否打开,当打开到通讯对象
        /// </summary>
        public bool IsOpen
        {
            // Within this class m_isOpen becomes true only in InitSocket with a non-null socket,
            // and becomes false in Reconnect or in InitSocket with null.
            get
            {
                return m_isOpen;
            }
        }
        #endregion
        #region 事件
        #region 打开事件
        /// <summary>
        /// Backing delegate for Opened; add and remove replace the whole delegate instead of
        /// mutating it.
        /// </summary>
        private EventHandler<EventArgs> m_openedDele = null;
        /// <summary>
        /// 打开事件
        /// </summary>
        public event EventHandler<EventArgs> Opened
        {
            add
            {
                // Lock-free add: read the current delegate, build the combined one, and publish it
                // with CompareExchange only if the field still holds what was read. If another
                // thread changed the field meanwhile, CompareExchange returns that newer value and
                // the loop retries. Example: two threads both read null and one wins; the other
                // gets a non-null return and combines again onto the winner's handler.
                System.EventHandler<System.EventArgs> tmpEventHandler = m_openedDele;
                System.EventHandler<System.EventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    System.EventHandler<System.EventArgs> newEventHandler = (EventHandler<EventArgs>)System.Delegate.Combine(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_openedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
            remove
            {
                // Same retry loop for removal; removing a handler that is not subscribed yields
                // the same delegate, so the exchange succeeds on the first pass.
                EventHandler<EventArgs> tmpEventHandler = m_openedDele;
                EventHandler<EventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    EventHandler<EventArgs> newEventHandler = (EventHandler<EventArgs>)System.Delegate.Remove(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_openedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
        }
        /// <summary>
        /// Runs Opened handlers synchronously on the calling thread; an exception from a handler
        /// propagates to the caller, which in InitSocket is caught and logged.
        /// </summary>
        protected void OnOpened(EventArgs e)
        {
            if (m_openedDele != null)
            {
                m_openedDele(this, e);
            }
        }
        #endregion
        #region 关闭事件
        /// <summary>
        /// Backing delegate for Closed, replaced with the same CompareExchange loop as
        /// m_openedDele.
        /// </summary>
        private EventHandler<EventArgs> m_closedDele = null;
        /// <summary>
        /// 关闭事件
        /// </summary>
        public event EventHandler<EventArgs> Closed
        {
            add
            {
                System.EventHandler<System.EventArgs> tmpEventHandler = m_closedDele;
                System.EventHandler<System.EventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    System.EventHandler<System.EventArgs> newEventHandler = (EventHandler<EventArgs>)System.Delegate.Combine(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_closedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
            remove
            {
                EventHandler<EventArgs> tmpEventHandler = m_closedDele;
                EventHandler<EventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    EventHandler<EventArgs> newEventHandler = (EventHandler<EventArgs>)System.Delegate.Remove(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_closedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
        }
        /// <summary>
        /// Raises Closed synchronously; with no subscribers it does nothing.
        /// </summary>
        protected void OnClosed(EventArgs e)
        {
            if (m_closedDele != null)
            {
                m_closedDele(this, e);
            }
        }
        #endregion
        #region 数据到达事件
        /// <summary>
        /// Carries the received bytes; the array reference is stored as given, so subscribers see
        /// the same array passed to ReceiveDataFromRemote.
        /// </summary>
        public class DataReceivedEventArgs : System.EventArgs
        {
            /// <summary>
            /// 数据
            /// </summary>
            public Byte[] Data { get; private set; }
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="data">数据</param>
            public DataReceivedEventArgs(Byte[] data)
            {
                Data = data;
            }
        }
        /// <summary>
        /// Backing delegate for DataReceived, swapped with the same CompareExchange loop.
        /// </summary>
        private EventHandler<DataReceivedEventArgs> m_dataReceivedDele = null;
        /// <summary>
        /// 数据有消息到达
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived
        {
            add
            {
                System.EventHandler<ClientSocketHandler<TMessageBagHead, TMessageBag>.DataReceivedEventArgs> tmpEventHandler = m_dataReceivedDele;
                System.EventHandler<ClientSocketHandler<TMessageBagHead, TMessageBag>.DataReceivedEventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    System.EventHandler<ClientSocketHandler<TMessageBagHead, TMessageBag>.DataReceivedEventArgs> newEventHandler = (EventHandler<DataReceivedEventArgs>)System.Delegate.Combine(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_dataReceivedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
            remove
            {
                EventHandler<DataReceivedEventArgs> tmpEventHandler = m_dataReceivedDele;
                EventHandler<DataReceivedEventArgs> handle;
                do
                {
                    handle = tmpEventHandler;
                    EventHandler<DataReceivedEventArgs> newEventHandler = (EventHandler<DataReceivedEventArgs>)System.Delegate.Remove(handle, value);
                    tmpEventHandler = System.Threading.Interlocked.CompareExchange(ref m_dataReceivedDele, newEventHandler, handle);
                }
                while ((object)tmpEventHandler != (object)handle);
            }
        }
        /// <summary>
        /// Private, so derived handlers can raise DataReceived only through ReceiveDataFromRemote.
        /// </summary>
        private void OnDataReceived(DataReceivedEventArgs e)
        {
            if (m_dataReceivedDele != null)
            {
                m_dataReceivedDele(this, e);
            }
        }
        #endregion
        #endregion
        #region 服务端信息
        /// <summary>
        /// 服务端主机名
        /// </summary>
        public string HostName { get; private set; }
        /// <summary>
        /// 服务端IP地址
        /// </summary>
        public string IPAddress { get; private set; }
        /// <summary>
        /// 服务端端口
        /// </summary>
        public int Port { get; private set; }
        #endregion
        /// <summary>
        /// 连接时间
        /// </summary>
        public DateTime ConnectedTime { get; set; }
        /// <summary>
        /// 是否为仅用于通讯的Tcp客户端
        /// </summary>
        public bool IsCommunictionTcpClient { get; private set; }
        /// <summary>
        /// 是否为手动关闭
        /// </summary>
        public bool IsManualClosed { get; private set; }
        /// <summary>
        /// Reset to IntPtr.Zero each time InitSocket adopts a socket.
        /// </summary>
        protected IntPtr m_socketSetHandle = IntPtr.Zero;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="socket"></param>
        protected ClientSocketHandler(Socket socket)
        {
            // Accepted-socket path: a null socket skips endpoint capture and InitSocket, so the
            // handler stays closed with IsOpen false.
            if (socket != null)
            {
                // RemoteEndPoint is an IPEndPoint only for IP sockets; otherwise IPAddress and
                // Port keep their defaults and a message is logged.
                var remoteEndPoint = socket.RemoteEndPoint as System.Net.IPEndPoint;
                if (remoteEndPoint != null)
                {
                    IPAddress = remoteEndPoint.Address.ToString();
                    Port = remoteEndPoint.Port;
                }
                else
                {
                    TestHelper.OutputMsg("实例化客户端通讯Socket处理器时,RemoteEndPoint为空", true);
                }
                // InitSocket raises Opened before the ConnectedTime assignment below, and this
                // path does not subscribe ClientSocketHandler_Opened, so the time comes from the
                // following line.
                InitSocket(socket);
            }
            ConnectedTime = DateTime.Now;
            // Marks the handler as a communication-only connection; Reconnect logs a warning for
            // such a handler.
            IsCommunictionTcpClient = true;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipAddress">服务端IP地址字符串或主机名</param>
        /// <param name="port">服务端端口号</param>
        /// 
        public ClientSocketHandler(string ipAddress, int port)
        {
            // The argument may be a literal IP or a host name; for a host name, HostName keeps the
            // original text so Reconnect can resolve it again.
            string hostName;
            string ipAddr;
            ParseHostName(ipAddress, out hostName, out ipAddr);

            HostName = hostName;
            IPAddress = ipAddr;
            Port = port;
            IsCommunictionTcpClient = false;
            // ConnectedTime stays DateTime.MaxValue until Opened fires and
            // ClientSocketHandler_Opened stamps the current time.
            ConnectedTime = DateTime.MaxValue;
            // Subscribed before any Connect, so every later InitSocket on this path records the
            // connection time.
            Opened += ClientSocketHandler_Opened;
        }

        /// <summary>
        /// 解析主机名
        /// </summary>
        /// <param name="hostNameOrAddress">主机或IP字符串</param>
        /// <param name="hostName">主机名</param>
        /// <param name="ipAddress">IP地址</param>
        private void ParseHostName(string hostNameOrAddress, out string hostName, out string ipAddress)
        {
            // Both outputs start empty; a literal IP leaves hostName empty, which makes Reconnect
            // skip re-resolution.
            hostName = "";
            ipAddress = "";
            System.Net.IPAddress address;
            if (System.Net.IPAddress.TryParse(hostNameOrAddress, out address))
            {
                ipAddress = address.ToString();
            }
            else
            {
                try
                {
                    // hostName is assigned before the lookup, so it is kept even when resolution
                    // throws and ipAddress stays empty.
                    hostName = hostNameOrAddress;
                    var entry = System.Net.Dns.GetHostEntry(hostNameOrAddress);
                    if (entry.AddressList.Length > 0)
                    {
                        // Only the first address in the resolver's list is kept.
                        ipAddress = entry.AddressList[0].ToString();
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("解析域名({0})的IP地址列表为空", hostNameOrAddress), true);
                    }
                }
                catch (Exception e)
                {
                    // Resolution failures are logged, not thrown, so the caller just sees an empty
                    // ipAddress.
                    TestHelper.OutputMsg(string.Format("解析域名({0})异常, 原因: {1}", hostNameOrAddress, e.Message), true);
                }
            }
        }
        /// <summary>
        /// 打开事件监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ClientSocketHandler_Opened(object sender, EventArgs e)
        {
            // Runs on every Opened raise, so each successful InitSocket, including those after
            // Reconnect, refreshes ConnectedTime.
            ConnectedTime = DateTime.Now;
        }

        /// <summary>
        /// 开始连接
        /// </summary>
        public virtual void Connect()
        {
            // Base implementation only logs; a derived handler must create the socket and call
            // InitSocket before IsOpen or Opened change.
            TestHelper.OutputMsg(string.Format("({0})没有实现Connect方法", this.GetType()), true);
        }
        /// <summary>
        /// 设置用于接收数据事件
        /// </summary>
        public virtual void Set()
        {
            // Base implementation only logs; no receive handling is set up here.
            TestHelper.OutputMsg(string.Format("({0})没有实现Set方法", this.GetType()), true);
        }

        /// <summary>
        /// 往对端发送数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="userData">用户拓展数据</param>
        public virtual void SendDataToRemote(Byte[] data, object userData = null)
        {
            // Base implementation only logs; the data is not sent and no exception is raised.
            TestHelper.OutputMsg(string.Format("({0})没有实现SendDataToRemote方法", this.GetType()), true);
        }
        /// <summary>
        /// 重新连接方法
        /// </summary>
        public virtual void Reconnect()
        {
            // Reconnect still proceeds after this warning; the flag affects only the log.
            if (IsCommunictionTcpClient)
            {
                TestHelper.OutputMsg(string.Format("仅用于通讯的Tcp客户端(IP: {0}; 端口: {1})进行了重连操作, 请检查代码是否正确!", IPAddress, Port), true);
            }
            try
            {
                try
                {
                    // Failures from Shutdown or Close are logged by the inner catch, and the
                    // finally still clears the reference, so Connect always starts from a null
                    // socket.
                    if (m_socket != null)
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                        m_socket.Close();
                    }
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg(string.Format("在重连里断开与Tcp服务器(IP: {1}; 端口: {2})的连接失败, 原因: {0}", e.Message, IPAddress, Port), true);
                }
            }
            finally
            {
                // Cleared unconditionally, so IsOpen reports false until a later InitSocket
                // succeeds.
                m_socket = null;
                m_isOpen = false;
            }

            // 如果先指定了主机名, 则在重连前重置服务端Ip
            if (!string.IsNullOrEmpty(HostName))
            {
                // Only the host-name path re-resolves; if DNS now fails, IPAddress becomes an
                // empty string before Connect runs.
                string hostName;
                string ipAddr;
                ParseHostName(HostName, out hostName, out ipAddr);
                IPAddress = ipAddr;
            }
            // Connect is virtual, so the actual reconnection is whatever the derived handler
            // implements; the base only logs.
            Connect();
        }
        /// <summary>
        /// 初始化Socket
        /// </summary>
        /// <param name="socket">服务端处理器使用的Tcp通讯Socket</param>
        protected void InitSocket(Socket socket)
        {
            // Installs the new socket and resets m_socketSetHandle before any event fires, so
            // Opened handlers see the new state.
            m_socketSetHandle = IntPtr.Zero;
            m_socket = socket;
            if (m_socket != null)
            {
                // Set before OnOpened, so Opened handlers already read IsOpen as true.
                m_isOpen = true;
                try
                {
                    // A throwing subscriber is caught and logged, so it does not undo the open
                    // state.
                    OnOpened(new EventArgs()); // 打开事件必须在所有有关变量都初始化之后
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg(string.Format("处理连接(IP: {1}; 端口: {2})打开事件失败, 原因: {0}", e.Message, IPAddress, Port), true);
                }
            }
            else
            {
                // A null socket marks the handler closed and raises no event.
                m_isOpen = false;
            }
        }
        /// <summary>
        /// 关闭核心方法
        /// </summary>
        protected virtual void CloseCore()
        {
            TestHelper.OutputMsg(string.Format("({0})没有实现CloseCore方法", this.GetType()), true);
        }
        /// <summary>
        /// 关闭方法
        /// </summary>
        public void Close()
        {
            // Set before CloseCore, so the close logic can tell a user-requested close apart; only
            // this line assigns the private setter, so the flag is never reset.
            IsManualClosed = true;
            CloseCore();
        }   
        /// <summary>
        /// 提供给SuperClientSocketHandler使用
        /// </summary>
        internal void InnerCloseCore()
        {
            // Runs CloseCore without setting IsManualClosed, so the close is not recorded as
            // user-requested.
            CloseCore();
        }
        /// <summary>
        /// 从对端接收数据
        /// </summary>
        /// <param name="data">数据</param>
        protected void ReceiveDataFromRemote(Byte[] data)
        {
            // Derived handlers pass each received buffer here; DataReceived subscribers run
            // synchronously on the caller's thread.
            OnDataReceived(new DataReceivedEventArgs(data));
        }
        /// <summary>
        /// 测试Socket的连接状态
        /// </summary>
        /// <param name="socket"></param>
        /// <returns>true: 在连接状态, false: 没在连接状态</returns>
        protected bool IsConnecting(Socket socket)
        {
            // Probe: a zero-byte send in non-blocking mode returns or fails at once, showing
            // whether the connection still works without sending any payload.
            bool connected = false;
            if (socket != null)
            {
                bool blocking = socket.Blocking;
                try
                {
                    byte[] data = new byte[1];
                    // Non-blocking so the probe cannot stall; the original mode is restored in
                    // finally.
                    socket.Blocking = false;
                    socket.Send(data, 0, SocketFlags.None);
                    connected = true;
                }
                catch (SocketException se)
                {
                    // This one native error code still counts as connected; any other socket error
                    // is logged and reported as not connected. Exceptions other than
                    // SocketException are not caught here.
                    if (se.NativeErrorCode.Equals(10035))
                    {
                        connected = true;
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("测试套接字连接状态为未连接: error code {0}, error message {1}!", se.NativeErrorCode, se.Message), true);
                    }
                }
                finally
                {
                    // Restores the caller's blocking mode whether or not the probe threw.
                    socket.Blocking = blocking;
                }
            }
            // A null socket returns false.
            return connected;
        }     
    }
}

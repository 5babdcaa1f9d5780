/*
 * Owns a listening TCP socket and looks up, through reflection, the non-public Socket-taking
 * constructor of the client type used to wrap accepted sockets. The constructor fixes the address,
 * port and backlog and performs that lookup. Start creates, binds and listens under m_socketLock,
 * and Stop closes only the listening socket under the same lock. The accept pair returns null
 * here, leaving accepting to derived handlers.
 */
using System;
using System.Reflection;
using System.Net.Sockets;
using System.Net;

namespace WelneTro.Communication.Sockets
{
    /// <summary>
    /// 监听Socket处理器
    /// </summary>
    /// <typeparam name="TMessageBagHead"></typeparam>
    /// <typeparam name="TMessageBag"></typeparam>
    /// <typeparam name="TTcpClient"></typeparam>
    internal class ListenScoketHandler<TMessageBagHead, TMessageBag,TTcpClient>
         where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag> 
    {
        #region 监听属性
        /// <summary>
        /// 监听的Socket
        /// </summary>
        protected Socket m_socket = null;
        /// <summary>
        /// 是否开始监听
        /// </summary>
        protected bool m_isOpen = false;
        /// <summary>
        /// 判断监听是否打开
        /// </summary>
        public bool IsOpen
        {
            // True between a successful Start and the next Stop.
            get
            {
                return m_isOpen;
            }
        }
        /// <summary>
        /// TcpClient构造函数信息
        /// </summary>
        protected ConstructorInfo m_tcpClientConstructorInfo = null;
        #endregion
        /// <summary>
        /// 监听的IP
        /// </summary>
        public string IPAddress { get; private set; }
        /// <summary>
        /// 监听的端口
        /// </summary>
        public int ListenPort { get; private set; }
        /// <summary>
        /// 连接队列大小
        /// </summary>
        public int BackBlog { get; private set; }

	    /// <summary>
	    /// Serializes Start and Stop so only one thread at a time creates or tears down m_socket.
	    /// </summary>
	    protected object m_socketLock = new object();   
     
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipAddress">监听的IP</param>
        /// <param name="listenPort">监听的端口</param>
        /// <param name="backBlog">接受客户端连接队列大小</param>
        protected ListenScoketHandler(string ipAddress, int listenPort, int backBlog = 10)
        {
            // An empty or null address falls back to the first local address from DNS, or to
            // loopback if that list is empty. A non-empty value is kept as given and checked only
            // in Start. DNS errors here are not caught and propagate out of the constructor.
            string ip = ipAddress;
            // 如果没有指定监听的IP地址, 则取自动获取的IP地址的第一个ip
            if (string.IsNullOrEmpty(ip))
            {
                var ipEntrys = Dns.GetHostAddresses(Dns.GetHostName());
                if (ipEntrys != null && ipEntrys.Length > 0)
                {
                    // The first local address may be of either family; Start creates its socket
                    // with that address family.
                    ip = ipEntrys[0].ToString();
                }
                else
                {
                    ip = "127.0.0.1";
                }
            }

            IPAddress = ip;
            ListenPort = listenPort;
            BackBlog = backBlog;
            m_isOpen = false;

            // TcpClientType is virtual and called from the base constructor, so an override runs
            // before any derived constructor body and cannot rely on derived fields.
            InitTcpClientConstructorInfo();
        }
        /// <summary>
        /// 初始化Tcp服务端使用的Tcp客户端构造函数信息
        /// </summary>
        private void InitTcpClientConstructorInfo()
        {
            try
            {
                // Looks for an instance, non-public constructor taking exactly one Socket;
                // GetConstructor returns null when none matches, leaving
                // m_tcpClientConstructorInfo null without an exception.
                Type tcpClientType = TcpClientType;
                ConstructorInfo tcpClientConstructorInfo = tcpClientType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new Type[] { typeof(Socket) }, null);
                m_tcpClientConstructorInfo = tcpClientConstructorInfo;
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(string.Format("初始化接受Tcp客户端连接时使用的构造函数信息失败, 原因: {0}", e.Message), true);
            }
        }
        /// <summary>
        /// Tcp客户端类型
        /// </summary>
        protected virtual Type TcpClientType
        {
            get
            {
                // Defaults to the generic argument; an override can supply another client type.
                return typeof(TTcpClient);
            }
        }
        /// <summary>
        /// 开始监听新连接
        /// </summary>
        /// <param name="errMsg"></param>
        public virtual bool Start(out string errMsg)
        {
            // Returns true only when this call created the socket; calling Start while already
            // listening returns false with an empty errMsg and leaves the socket as it is.
            errMsg = "";
            bool bRet = false;

            lock (m_socketLock)
            {
                try
                {
                    if (m_socket == null)
                    {
                        IPAddress ipAddr;
                        // Only a literal IP is accepted here; a host name fails TryParse and
                        // yields an error message without throwing.
                        if (System.Net.IPAddress.TryParse(IPAddress, out ipAddr))
                        {
                            IPEndPoint localEndPoint = new IPEndPoint(ipAddr, ListenPort);
                            // The socket uses the address family of the listen address.
                            m_socket = new Socket(ipAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            // If Bind fails because the address is not local or the port is in
                            // use, the catch clears the reference and returns the exception text
                            // in errMsg.
                            m_socket.Bind(localEndPoint);
                            // BackBlog caps the queue of pending connections not yet accepted; the
                            // default is 10.
                            m_socket.Listen(BackBlog);

                            // Set only after Bind and Listen both succeed.
                            m_isOpen = true;

                            bRet = true;
                        }
                        else
                        {
                            errMsg = "监听的IP地址不正确";
                        }
                    }
                }
                catch (Exception e)
                {
                    m_socket = null;
                    errMsg = e.Message;
                    TestHelper.OutputMsg(string.Format("开始监听失败, 原因: {0}", e.Message), true);
                }
            }

            return bRet;
        }
        /// <summary>
        /// 停止监听新连接
        /// </summary>
        /// <param name="errMsg"></param>
        public virtual bool Stop(out string errMsg)
        {
            errMsg = "";
            // Starts true, so stopping a listener that is already stopped reports success.
            bool bRet = true;

            lock (m_socketLock)
            {
                try
                {
                    if (m_socket != null)
                    {
                        // Set to false around Close, so an exception inside Close returns false
                        // with errMsg set.
                        bRet = false;
                        // 关闭监听时, 仅关闭自身, 不关闭已接收的其他客户端
                        m_socket.Close();

                        bRet = true;
                    }
                }
                catch (Exception e)
                {
                    errMsg = e.Message;
                    TestHelper.OutputMsg(string.Format("停止监听失败, 原因: {0}", e.Message), true);
                }
                finally
                {
                    // Runs even when Close throws, so a later Start always creates a fresh socket.
                    m_socket = null;
                    m_isOpen = false;
                }
            }

            return bRet;
        }
        /// <summary>
        /// 异步开始接受客户端连接
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        public virtual IAsyncResult BeginAcceptTcpClient(AsyncCallback callback, object state)
        {
            // The base class starts no accept and returns null; derived handlers supply the
            // asynchronous accept.
            return null;
        }
        /// <summary>
        /// 异步接受客户端连接
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public virtual TTcpClient EndAcceptTcpClient(IAsyncResult asyncResult)
        {
            // Returns null in the base; overrides produce the wrapped client for an accepted
            // socket.
            return null;
        }        
    }
}

/*
 * Wraps a listen-socket handler picked at construction by SocketImpMode, either APM or SAEA, and
 * passes start, stop and the Begin/End accept pair straight through to it. The constructors chain
 * down to the four-argument one, so the defaults are an empty address, a backlog of 10 and APM
 * mode. The status properties read through to the handler, and they fall back to false, an empty
 * string or 0 when no handler was created.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets
{
    public class TcpServer<TMessageBagHead, TMessageBag, TTcpClient>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// Set only in the constructor and never replaced afterwards. Every property and method
        /// below reads it or delegates to it.
        /// </summary>
        ListenScoketHandler<TMessageBagHead, TMessageBag, TTcpClient>
            m_listenScoketHandler;


        public bool IsOpen
        {
            get
            {
                bool isOpen = false;
                // The handler is null only when the constructor met an unsupported mode. In that
                // case the server reports itself as closed instead of throwing.
                if(m_listenScoketHandler != null)
                { 
                    isOpen = m_listenScoketHandler.IsOpen;
                }
                return isOpen;
            }
        }

        public string IPAddress
        {
            get
            {
                string ipAddress = "";
                // Returns whatever address string the handler holds. This is "" both when there is
                // no handler and when the server was built through the port-only constructor.
                if (m_listenScoketHandler != null)
                {
                    ipAddress = m_listenScoketHandler.IPAddress;
                }
                return ipAddress;
            }
        }

        public int ListenPort
        {
            get 
            {
                int listenPort = 0;
                if (m_listenScoketHandler != null)
                {
                    listenPort = m_listenScoketHandler.ListenPort;
                }
                return listenPort;
            }
        }

        public int BackBlog
        {
            get
            {
                int backBlog = 0;
                if (m_listenScoketHandler != null)
                {
                    backBlog = m_listenScoketHandler.BackBlog;
                }
                return backBlog;
            }
        }

        public SocketImpMode ImpMode
        { get; private set; }



        /// <summary>
        /// Chains with an empty address. For example, TcpServer(8080) ends up as ("", 8080, 10,
        /// APM).
        /// </summary>
        public TcpServer(int listenPort,
                         int backBlog = 10)
            :this("", listenPort, backBlog)
        { }

        /// <summary>
        /// 服务器的构造函数
        /// </summary>
        /// <param name="ipAddress">侦听的地址</param>
        /// <param name="listenPort">侦听的端口</param>
        /// <param name="backBlog">Socket 方法的服务的挂起连接队列的最大长度</param>
        public TcpServer(string ipAddress,
                         int listenPort,
                         int backBlog = 10)
            :this(ipAddress,
                  listenPort,
                  backBlog,
                  SocketImpMode.APM)
        { }

        /// <summary>
        /// 服务器的构造函数
        /// </summary>
        /// <param name="ipAddress">侦听的地址</param>
        /// <param name="listenPort">侦听的端口</param>
        /// <param name="backBlog">Socket 方法的服务的挂起连接队列的最大长度</param>
        public TcpServer(string ipAddress,
                         int listenPort,
                         int backBlog = 10,
                         SocketImpMode socketImpMode = SocketImpMode.APM)
        {
            ImpMode = socketImpMode;

            // Only APM and SAEA build a handler. Any other value is logged, and
            // m_listenScoketHandler stays null.
            switch (ImpMode)
            {
                case SocketImpMode.APM:
                    m_listenScoketHandler = new APM.ListenScoketHandlerAPM<TMessageBagHead, TMessageBag, TTcpClient>(ipAddress, listenPort, backBlog);
                    break;
                case SocketImpMode.SAEA:
                    m_listenScoketHandler = new SAEA.ListenScoketHandlerSAEA<TMessageBagHead, TMessageBag, TTcpClient>(ipAddress, listenPort, backBlog);
                    break;
                default:
                    string errMsg = String.Format("实例化Tcp服务器的时候使用了未实现的Socket模式: {0}",
                                                    socketImpMode);
                    TestHelper.OutputMsg(errMsg, true);
                    break;
            }
        }



        /// <summary>
        /// Forwards to the handler's Start. Whether it succeeds, and any error text, come back
        /// unchanged.
        /// </summary>
        public bool Start(out string errMsg)
        {
            return m_listenScoketHandler.Start(out errMsg);
        }

        public bool Stop(out string errMsg)
        {
            return m_listenScoketHandler.Stop(out errMsg);
        }

        /// <summary>
        /// Follows the standard asynchronous pattern: the IAsyncResult returned here is the one to
        /// pass to EndAcceptTcpClient in the callback.
        /// </summary>
        public IAsyncResult BeginAcceptTcpClient(AsyncCallback callback, object state)
        {
            return m_listenScoketHandler.BeginAcceptTcpClient(callback, state);
        }

        /// <summary>
        /// Virtual, so a derived server can act on or replace the client the handler produces.
        /// </summary>
        public virtual TTcpClient EndAcceptTcpClient(IAsyncResult asyncResult)
        {
            return m_listenScoketHandler.EndAcceptTcpClient(asyncResult);
        }
    }
}

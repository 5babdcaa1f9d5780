using System;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets.APM
{
    /// <summary>
    /// APM版监听Socket处理器(Socket.BeginAccept/EndAccept), 接受的连接使用APM版Socket处理器
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息包头类型</typeparam>
    /// <typeparam name="TMessageBag">消息包类型</typeparam>
    /// <typeparam name="TTcpClient">tcp客户端类型</typeparam>
    internal sealed class ListenScoketHandlerAPM<TMessageBagHead, TMessageBag, TTcpClient>
        : ListenScoketHandler<TMessageBagHead, TMessageBag, TTcpClient>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipAddress">监听的IP</param>
        /// <param name="listenPort">监听的端口</param>
        /// <param name="backBlog">接受客户端连接队列大小</param>
        public ListenScoketHandlerAPM(string ipAddress, int listenPort, int backBlog = 10)
            : base(ipAddress, listenPort, backBlog)
        {
        }

        /// <summary>
        /// 异步开始接受客户端连接, 没有在监听时返回null
        /// </summary>
        /// <param name="callback">接受到连接时的回调</param>
        /// <param name="state">回调的状态对象</param>
        public override IAsyncResult BeginAcceptTcpClient(AsyncCallback callback, object state)
        {
            IAsyncResult res = null;
            try
            {
                lock (m_socketLock)
                {
                    if (m_socket != null)
                    {
                        res = m_socket.BeginAccept(callback, state);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("开启接受Tcp客户端(类型: {1})失败, 原因: {0}", ex.Message, typeof(TTcpClient)), true);
            }
            return res;
        }

        /// <summary>
        /// 结束接受客户端连接, 用接受的Socket构造Tcp客户端; 失败(如监听己停止)时返回null
        /// </summary>
        /// <param name="asyncResult">BeginAcceptTcpClient返回的异步结果</param>
        public override TTcpClient EndAcceptTcpClient(IAsyncResult asyncResult)
        {
            TTcpClient res = null;
            Socket workSocket = null;
            try
            {
                Socket listenSocket;
                lock (m_socketLock)
                {
                    listenSocket = m_socket;
                }

                if (listenSocket != null)
                {
                    workSocket = listenSocket.EndAccept(asyncResult);
                }

                if (workSocket != null && workSocket.RemoteEndPoint is IPEndPoint)
                {
                    var tcpClientType = TcpClientType;
                    if (m_tcpClientConstructorInfo != null)
                    {
                        res = m_tcpClientConstructorInfo.Invoke(new object[] { workSocket }) as TTcpClient;
                    }

                    if (res == null)
                    {
                        TestHelper.OutputMsg(string.Format("类型{0}未实现保护的构造函数({1}(Socket socket))", tcpClientType, tcpClientType.Name), true);
                        workSocket.Close();
                    }
                    else
                    {
                        res.SetImpMode(SocketImpMode.APM);
                    }
                }
                else if (workSocket != null)
                {
                    workSocket.Close();
                }
            }
            catch (Exception ex)
            {
                if (m_socket != null)
                {
                    TestHelper.OutputMsg(string.Format("接受Tcp客户端(类型: {2})失败, 原因: {0}, 异常: {1}", ex.Message, ex, typeof(TTcpClient)), true);
                }
                if (res == null && workSocket != null)
                {
                    workSocket.Close();
                }
            }
            return res;
        }
    }
}

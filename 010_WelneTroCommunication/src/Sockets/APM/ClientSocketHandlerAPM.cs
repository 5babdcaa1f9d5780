using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WelneTro.Communication.Sockets.APM
{
    /// <summary>
    /// APM版Tcp客户端Socket处理器(Socket.BeginConnect/BeginReceive/BeginSend)
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息头类型</typeparam>
    /// <typeparam name="TMessageBag">消息类型</typeparam>
    internal class ClientSocketHandlerAPM<TMessageBagHead, TMessageBag> : ClientSocketHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// 接收数据的缓冲区大小（字节）
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 1024;

        /// <summary>
        /// 发送数据锁, 保证数据按调用顺序发出
        /// </summary>
        private object m_sendDataLock = new object();

        /// <summary>
        /// 关闭锁, 保证关闭事件只引发一次
        /// </summary>
        private object m_closeLock = new object();

        /// <summary>
        /// 本次连接是否己引发过关闭事件(再次关闭时不重复引发)
        /// </summary>
        private bool m_closedRaised = false;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ipAddress">ip地址</param>
        /// <param name="port">端口</param>
        public ClientSocketHandlerAPM(string ipAddress, int port)
            : base(ipAddress, port)
        {
        }

        /// <summary>
        /// (通过Tcp服务器)构造方法
        /// </summary>
        /// <param name="socket">Tcp服务器接受的套接字</param>
        internal ClientSocketHandlerAPM(Socket socket)
            : base(socket)
        {
        }

        /// <summary>
        /// 连接
        /// </summary>
        public override void Connect()
        {
            m_closedRaised = false;
            try
            {
                IPAddress ip;
                if (!String.IsNullOrEmpty(IPAddress) && System.Net.IPAddress.TryParse(IPAddress, out ip)
                    && Port > 0 && m_socket == null)
                {
                    IPEndPoint ipEndPoint = new IPEndPoint(ip, Port);
                    //异步连接服务器
                    Socket socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socketClient.BeginConnect(ipEndPoint, ConnectCallback, socketClient);
                }
                else
                {
                    //参数错误
                    CloseCore();
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("连接Tcp服务器(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, IPAddress, Port), true);
            }
        }

        /// <summary>
        /// 连接回调
        /// </summary>
        /// <param name="ar">异步结果</param>
        private void ConnectCallback(IAsyncResult ar)
        {
            Socket socket = ar.AsyncState as Socket;
            try
            {
                if (null != socket)
                {
                    socket.EndConnect(ar);
                    //连接成功
                    InitSocket(socket);
                }
            }
            catch (Exception e)
            {
                // 连接失败, 没有可以断开的套接字, 直接引发关闭事件
                m_socket = null;
                m_isOpen = false;
                if (null != socket)
                {
                    socket.Close();
                }
                m_closedRaised = true;
                OnClosed(new EventArgs());
                TestHelper.OutputMsg(String.Format("连接Tcp服务器(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, IPAddress, Port), true);
            }
        }

        /// <summary>
        /// 设置(开始接收数据)
        /// </summary>
        public override void Set()
        {
            try
            {
                Socket s = m_socket;
                if (s != null)
                {
                    // 处理重复设置客户端导致重复接收的问题
                    if (m_socketSetHandle != s.Handle)
                    {
                        m_socketSetHandle = s.Handle;
                        BeginReceive(new SocketCommunicationState(s, RECEIVE_BUFFER_SIZE));
                    }
                }
                else
                {
                    TestHelper.OutputStackTraceMsg(String.Format("开始接收Tcp客户端(IP: {0}; 端口: {1})数据失败, 原因: socket为空", IPAddress, Port), true);
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("开始接收Tcp客户端(IP: {1}; 端口: {2})数据失败, 原因: {0}", e.Message, IPAddress, Port), true);
                CloseCore();
            }
        }

        /// <summary>
        /// 开始接收数据
        /// </summary>
        private void BeginReceive(SocketCommunicationState state)
        {
            state.ComSocket.BeginReceive(state.Buffer, state.BufferOffSet, state.BufferLength, SocketFlags.None, ReceiveCallback, state);
        }

        /// <summary>
        /// 接收回调
        /// </summary>
        /// <param name="ar">异步结果</param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            SocketCommunicationState state = ar.AsyncState as SocketCommunicationState;
            try
            {
                // 关闭后到达的接收完成被丢弃
                if (state == null || !IsOpen || state.ComSocket != m_socket)
                {
                    return;
                }

                int count = state.ComSocket.EndReceive(ar);
                if (count > 0)
                {
                    // 缓冲区会被下一次接收使用, 所以先复制出来
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(state.Buffer, state.BufferOffSet, data, 0, count);
                    ReceiveDataFromRemote(data);

                    if (IsOpen && state.ComSocket == m_socket)
                    {
                        BeginReceive(state);
                    }
                }
                else
                {
                    // 对端关闭了连接
                    CloseCore();
                }
            }
            catch (Exception e)
            {
                if (IsOpen && !IsManualClosed)
                {
                    if (!(e is SocketException) && !(e is ObjectDisposedException))
                    {
                        TestHelper.OutputMsg(String.Format("接收Tcp客户端(IP: {1}; 端口: {2})数据失败, 原因: {0}", e.Message, IPAddress, Port), true);
                    }
                    //连接已中断
                    CloseCore();
                }
            }
        }

        /// <summary>
        /// 向远程主机发送数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="userData">用户数据</param>
        public override void SendDataToRemote(byte[] data, object userData = null)
        {
            try
            {
                Socket socket = m_socket;
                if (socket != null && IsOpen && data != null)
                {
                    lock (m_sendDataLock)
                    {
                        BeginSend(socket, data, 0);
                    }
                }
                else
                {
                    TestHelper.OutputStackTraceMsg(String.Format("SendDataToRemote发送Tcp客户端(IP: {3}; 端口: {4})的消息失败, 原因: (套接字为空: {0}; 连接没有打开: {1}; 没有数据: {2})",
                        socket == null, !IsOpen, data == null || data.Length == 0, IPAddress, Port), true);
                    CloseCore();
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("SendDataToRemote发送Tcp客户端(IP: {1}; 端口: {2})的消息失败, 原因: {0}", e.Message, IPAddress, Port), true);
                CloseCore();
            }
        }

        /// <summary>
        /// 从offSet开始发送数据
        /// </summary>
        private void BeginSend(Socket socket, byte[] data, int offSet)
        {
            socket.BeginSend(data, offSet, data.Length - offSet, SocketFlags.None, SendCallback, new object[] { socket, data, offSet });
        }

        /// <summary>
        /// 发送回调, 没有发完时继续发送剩余的数据
        /// </summary>
        /// <param name="ar">异步结果</param>
        private void SendCallback(IAsyncResult ar)
        {
            object[] state = ar.AsyncState as object[];
            try
            {
                Socket socket = (Socket)state[0];
                byte[] data = (byte[])state[1];
                int offSet = (int)state[2];
                int sent = socket.EndSend(ar);
                if (sent <= 0)
                {
                    CloseCore();
                }
                else if (offSet + sent < data.Length)
                {
                    lock (m_sendDataLock)
                    {
                        BeginSend(socket, data, offSet + sent);
                    }
                }
            }
            catch (Exception e)
            {
                if (IsOpen && !IsManualClosed)
                {
                    TestHelper.OutputMsg(String.Format("发送Tcp客户端(IP: {1}; 端口: {2})的消息失败, 原因: {0}", e.Message, IPAddress, Port), true);
                    CloseCore();
                }
            }
        }

        /// <summary>
        /// (内部)关闭连接
        /// </summary>
        protected override void CloseCore()
        {
            Socket socket;
            bool closedRaised;
            lock (m_closeLock)
            {
                socket = m_socket;
                m_socket = null;
                m_isOpen = false;
                closedRaised = m_closedRaised;
                m_closedRaised = true;
            }

            if (null != socket)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // 对端己断开时Shutdown会失败, 仍然关闭套接字
                }
                finally
                {
                    socket.Close();
                }

                TestHelper.OutputMsg(String.Format("{2}断开与Tcp服务器(IP: {0}; 端口: {1})的连接", IPAddress, Port, this), true);
                //触发关闭事件
                OnClosed(new EventArgs());
            }
            else if (!closedRaised)
            {
                // 没有套接字时(如还没连接), 仍然在任务上引发关闭事件, 但己关闭过的连接不再重复引发
                Task.Factory.StartNew(() =>
                {
                    OnClosed(new EventArgs());
                });
            }
        }
    }
}

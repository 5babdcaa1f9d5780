using System;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets
{
    /// <summary>
    /// Tcp客户端通讯控制器: 消息包的打包/解包由Communicator完成, Socket的连接与收发由所选模式(APM/SAEA)的ClientSocketHandler完成
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息头类型</typeparam>
    /// <typeparam name="TMessageBag">消息包类型</typeparam>
    public class TcpClient<TMessageBagHead, TMessageBag> : Communicator<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// Tcp服务器接受的Socket(由Tcp服务器构造时)
        /// </summary>
        private Socket m_acceptedSocket;
        /// <summary>
        /// 服务端IP地址(主动连接时)
        /// </summary>
        private string m_ipAddress;
        /// <summary>
        /// 服务端端口(主动连接时)
        /// </summary>
        private int m_port;
        /// <summary>
        /// Socket处理器
        /// </summary>
        private ClientSocketHandler<TMessageBagHead, TMessageBag> m_clientSocketHandler;

        /// <summary>
        /// (通过Tcp服务器)构造函数, Tcp服务器通过反射调用, 之后由Tcp服务器调用SetImpMode设置Socket模式
        /// </summary>
        /// <param name="socket">Tcp服务器接受的套接字</param>
        protected TcpClient(Socket socket)
        {
            this.m_acceptedSocket = socket;
            var remoteEndPoint = socket != null ? socket.RemoteEndPoint as IPEndPoint : null;
            if (remoteEndPoint != null)
            {
                this.m_ipAddress = remoteEndPoint.Address.ToString();
                this.m_port = remoteEndPoint.Port;
            }
        }

        /// <summary>
        /// 构造函数(主动连接服务端, 调用Connect开始连接)
        /// </summary>
        /// <param name="ipAddress">服务端IP地址或主机名</param>
        /// <param name="port">服务端端口</param>
        /// <param name="socketImpMode">Socket模式</param>
        public TcpClient(string ipAddress, int port, SocketImpMode socketImpMode)
        {
            this.m_ipAddress = ipAddress;
            this.m_port = port;
            this.SetImpMode(socketImpMode);
        }

        #region 属性

        /// <summary>
        /// Socket模式
        /// </summary>
        public SocketImpMode ImpMode { get; private set; }

        /// <summary>
        /// Socket处理器
        /// </summary>
        public ClientSocketHandler<TMessageBagHead, TMessageBag> ClientSocketHandler
        {
            get { return this.m_clientSocketHandler; }
        }

        /// <summary>
        /// 对端IP地址
        /// </summary>
        public string IPAddress
        {
            get
            {
                var handler = this.m_clientSocketHandler;
                return handler != null ? handler.IPAddress : this.m_ipAddress;
            }
        }

        /// <summary>
        /// 对端端口
        /// </summary>
        public int Port
        {
            get
            {
                var handler = this.m_clientSocketHandler;
                return handler != null ? handler.Port : this.m_port;
            }
        }

        /// <summary>
        /// 连接是否打开
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                var handler = this.m_clientSocketHandler;
                return handler != null && handler.IsOpen;
            }
        }

        #endregion

        /// <summary>
        /// 设置Socket模式, 按模式新建Socket处理器(Tcp服务器接受连接后或连接之前调用)
        /// </summary>
        /// <param name="socketImpMode">Socket模式</param>
        public void SetImpMode(SocketImpMode socketImpMode)
        {
            ClientSocketHandler<TMessageBagHead, TMessageBag> handler = null;
            switch (socketImpMode)
            {
                case SocketImpMode.APM:
                    handler = this.m_acceptedSocket != null
                        ? new APM.ClientSocketHandlerAPM<TMessageBagHead, TMessageBag>(this.m_acceptedSocket)
                        : new APM.ClientSocketHandlerAPM<TMessageBagHead, TMessageBag>(this.m_ipAddress, this.m_port);
                    break;
                case SocketImpMode.SAEA:
                    handler = this.m_acceptedSocket != null
                        ? new SAEA.ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>(this.m_acceptedSocket)
                        : new SAEA.ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag>(this.m_ipAddress, this.m_port);
                    break;
                default:
                    TestHelper.OutputMsg(string.Format("实例化Tcp客户端的时候使用了未实现的Socket模式: {0}", socketImpMode), true);
                    return;
            }

            var oldHandler = this.m_clientSocketHandler;
            if (oldHandler != null)
            {
                oldHandler.Opened -= this.ClientSocketHandler_Opened;
                oldHandler.Closed -= this.ClientSocketHandler_Closed;
                oldHandler.DataReceived -= this.ClientSocketHandler_DataReceived;
            }

            this.ImpMode = socketImpMode;
            handler.Opened += this.ClientSocketHandler_Opened;
            handler.Closed += this.ClientSocketHandler_Closed;
            handler.DataReceived += this.ClientSocketHandler_DataReceived;
            this.m_clientSocketHandler = handler;
        }

        #region Socket处理器事件

        private void ClientSocketHandler_Opened(object sender, EventArgs e)
        {
            this.OnOpened(e);
        }

        private void ClientSocketHandler_Closed(object sender, EventArgs e)
        {
            this.OnClosed(e);
        }

        private void ClientSocketHandler_DataReceived(object sender, ClientSocketHandler<TMessageBagHead, TMessageBag>.DataReceivedEventArgs e)
        {
            this.ReceiveDataFromRemote(e.Data);
        }

        #endregion

        /// <summary>
        /// 开始连接服务端
        /// </summary>
        public void Connect()
        {
            var handler = this.m_clientSocketHandler;
            if (handler != null)
            {
                handler.Connect();
            }
        }

        /// <summary>
        /// 开始接收数据
        /// </summary>
        public override void Set()
        {
            var handler = this.m_clientSocketHandler;
            if (handler != null)
            {
                handler.Set();
            }
            else
            {
                TestHelper.OutputMsg(string.Format("Tcp客户端(IP: {0}; 端口: {1})没有设置Socket模式, 不能接收数据", this.IPAddress, this.Port), true);
            }
        }

        /// <summary>
        /// 连接被关闭后重连
        /// </summary>
        protected override void Reconnect()
        {
            var handler = this.m_clientSocketHandler;
            if (handler != null)
            {
                handler.Reconnect();
            }
        }

        /// <summary>
        /// 往对端发送数据
        /// </summary>
        protected override void SendDataToRemote(byte[] data, object userData = null)
        {
            var handler = this.m_clientSocketHandler;
            if (handler != null)
            {
                handler.SendDataToRemote(data, userData);
            }
            else
            {
                TestHelper.OutputMsg(string.Format("Tcp客户端(IP: {0}; 端口: {1})没有设置Socket模式, 不能发送数据", this.IPAddress, this.Port), true);
            }
        }

        /// <summary>
        /// 关闭连接: 手动关闭时Socket处理器也标记为手动关闭
        /// </summary>
        protected override void CloseCore()
        {
            var handler = this.m_clientSocketHandler;
            if (handler != null)
            {
                if (this.IsManualClosed)
                {
                    handler.Close();
                }
                else
                {
                    handler.InnerCloseCore();
                }
            }
        }
    }
}

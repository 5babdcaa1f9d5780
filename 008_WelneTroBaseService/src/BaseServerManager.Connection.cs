using System;
using System.Reflection;
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 基础管理器(连接, 关闭连接, 连接打开/关闭的处理)
    /// </summary>
    public partial class BaseServerManager<TMessageBagHead, TMessageBag, TTcpClient>
    {
        #region 连接相关操作
        /// <summary>
        /// 连接服务, 连接成功后以新建的TCP服务端通信处理器调用连接动作, 连接失败时以null调用
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="connectedAction">连接事件动作</param>
        /// <param name="isMainConnection">是否是主连接</param>
        public void ConnectTo(string ipAddress, Int32 port, Action<TcpServerComHandler<TMessageBagHead, TMessageBag>> connectedAction = null, bool isMainConnection = true)
        {
            ConnectToCore(ipAddress, port, connectedAction, isMainConnection);
        }

        /// <summary>
        /// 关闭主连接, 并停止保活定时器(管理器用完)
        /// </summary>
        public void CloseMainConnection()
        {
            StopKeepAliveTimer();
            TTcpClient mainTcpClient = m_mainTcpClient;
            if (null != mainTcpClient)
            {
                mainTcpClient.Close();
            }
        }

        /// <summary>
        /// 构建TCP客户端, 使用TCP客户端类型的公共构造函数(string ipAddress, int port)
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <param name="port">端口</param>
        /// <returns>TCP客户端, 构建失败时为null</returns>
        protected virtual TTcpClient NewTcpClient(string ipAddress, Int32 port)
        {
            TTcpClient result = null;
            try
            {
                if (null == m_tcpClientConstructorInfo)
                {
                    m_tcpClientConstructorInfo = typeof(TTcpClient).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null,
                        new Type[] { typeof(string), typeof(Int32) }, null);
                }
                if (null != m_tcpClientConstructorInfo)
                {
                    result = m_tcpClientConstructorInfo.Invoke(new object[] { ipAddress, port }) as TTcpClient;
                }
                else
                {
                    TestHelper.OutputMsg(String.Format("类型{0}未实现公共的构造函数({1}(string ipAddress, int port))", typeof(TTcpClient), typeof(TTcpClient).Name), true);
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("构建Tcp客户端(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, ipAddress, port), true);
            }
            return result;
        }

        /// <summary>
        /// 执行并移除连接动作
        /// </summary>
        private void PerformConnectAction(TTcpClient tcpClient, TcpServerComHandler<TMessageBagHead, TMessageBag> tcpServerComHandler)
        {
            Action<TcpServerComHandler<TMessageBagHead, TMessageBag>> connectedAction;
            lock (m_connectedActionLock)
            {
                if (!m_connectedActionDic.TryGetValue(tcpClient, out connectedAction))
                {
                    return;
                }
                RemoveConnectAction(tcpClient);
            }

            try
            {
                if (null != connectedAction)
                {
                    connectedAction(tcpServerComHandler);
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("执行Tcp客户端连接动作失败1, 原因: {0}, 堆栈: {1}", e.Message, e.StackTrace), true);
            }
        }

        /// <summary>
        /// TCP客户端连接打开: 构建TCP服务端通信处理器(重连时沿用原来的处理器, 重新开始接收), 然后执行连接动作
        /// </summary>
        private void tcpClient_Opened(object sender, EventArgs e)
        {
            TTcpClient tcpClient = sender as TTcpClient;
            if (null == tcpClient)
            {
                return;
            }

            TcpServerComHandler<TMessageBagHead, TMessageBag> tcpServerComHandler;
            bool isNewHandler = false;
            lock (m_tcpServerHandlerLock)
            {
                if (!m_tcpServerHandlerDic.TryGetValue(tcpClient, out tcpServerComHandler))
                {
                    tcpServerComHandler = NewTcpServerComHandler(tcpClient);
                    if (null != tcpServerComHandler)
                    {
                        m_tcpServerHandlerDic.TryAdd(tcpClient, tcpServerComHandler);
                        isNewHandler = true;
                    }
                }
            }

            if (!isNewHandler && null != tcpServerComHandler)
            {
                // 重连后的新套接字要重新开始接收数据
                tcpClient.Set();
            }

            if (tcpClient == m_mainTcpClient)
            {
                MainTcpServerComHandler = tcpServerComHandler;
            }

            PerformLowLevelConnectAction(tcpClient);
            PerformConnectAction(tcpClient, tcpServerComHandler);
        }

        /// <summary>
        /// TCP客户端连接关闭: 没有连接成功时以null执行连接动作; 手动关闭或不会重连时移除处理器
        /// </summary>
        private void tcpClient_Closed(object sender, EventArgs e)
        {
            TTcpClient tcpClient = sender as TTcpClient;
            if (null == tcpClient)
            {
                return;
            }

            lock (m_closedHandleLock)
            {
                if (tcpClient.IsManualClosed || !tcpClient.AutoReconnectEnabled)
                {
                    ((Communicator<TMessageBagHead, TMessageBag>)tcpClient).Opened -= new EventHandler<EventArgs>(tcpClient_Opened);
                    ((Communicator<TMessageBagHead, TMessageBag>)tcpClient).Closed -= new EventHandler<EventArgs>(tcpClient_Closed);

                    TcpServerComHandler<TMessageBagHead, TMessageBag> tcpServerComHandler;
                    lock (m_tcpServerHandlerLock)
                    {
                        m_tcpServerHandlerDic.TryRemove(tcpClient, out tcpServerComHandler);
                    }

                    Action<TTcpClient> lowLevelConnectedAction;
                    m_lowLevelconnectedActionDic.TryRemove(tcpClient, out lowLevelConnectedAction);

                    if (tcpClient == m_mainTcpClient)
                    {
                        m_mainTcpClient = null;
                        MainTcpServerComHandler = null;
                    }

                    // 断开且不会重连的连接也关闭(停止它的计时器, 等待应答的请求按超时回调)
                    if (!tcpClient.IsManualClosed)
                    {
                        tcpClient.Close();
                    }
                }
            }

            // 连接失败(从未打开过)时以null执行连接动作
            PerformConnectAction(tcpClient, null);
        }
        #endregion
    }
}

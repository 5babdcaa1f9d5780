/*
 * Runs a TCP client on reusable SocketAsyncEventArgs held in a SocketIOToken. The client either
 * opens its own connection through Connect and ConnectCallback or wraps a socket that a server
 * accepted, and Set starts the receive loop once a socket exists. Outgoing data is cut into chunks
 * of at most 2048 bytes and queued in the token's send buffer manager. Packets go out one at a
 * time: each send completion reaching IO_Completed starts the next send until the queue is empty.
 * Incoming chunks are copied into a shared list that one background task drains into
 * ReceiveDataFromRemote. The flags m_isSendingData and m_isProcessingReceivedData, guarded by
 * their locks, decide when a new sender or drain task starts, and CloseCore disconnects
 * asynchronously and raises Closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// 高性能版Tcp客户端
    /// 内存池版
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息头类型</typeparam>
    /// <typeparam name="TMessageBag">消息类型</typeparam>
    internal class ClientSocketHandlerSAEA<TMessageBagHead, TMessageBag> : ClientSocketHandler<TMessageBagHead, TMessageBag>
    where TMessageBagHead : MessageBagHead
    where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// 已接收的数据列表
        /// </summary>
        private List<byte[]> m_receivedDataList;
        /// <summary>
        /// Io令牌
        /// </summary>
        public SocketIOToken IOToken
        {
            // Swapping tokens first detaches the old token's event args from the socket and
            // unsubscribes IO_Completed, then hooks the new token. Completions of a released token
            // therefore no longer reach this client, and assigning null only detaches.
            get
            {
                return m_ioToken;
            }
            internal set
            {
                if (m_ioToken != value)
                {
                    if(m_ioToken != null)
                    {
                        m_ioToken.SendAsyncEventArgs.AcceptSocket = null;
                        m_ioToken.ReceiveAsyncEventArgs.AcceptSocket = null;
                        m_ioToken.SendAsyncEventArgs.Completed -= IO_Completed;
                        m_ioToken.ReceiveAsyncEventArgs.Completed -= IO_Completed;
                    }
                    m_ioToken = value;
                    if(m_ioToken != null)
                    {
                        m_ioToken.SendAsyncEventArgs.Completed += IO_Completed;
                        m_ioToken.ReceiveAsyncEventArgs.Completed += IO_Completed;
                    }
                }
            }
        }
        private SocketIOToken m_ioToken;
        /// <summary>
        /// 发送数据锁
        /// </summary>
        private object m_sendDataLock = new object();
        /// <summary>
        /// 接收数据锁
        /// </summary>
        private object m_receiveDataLock = new object();
        /// <summary>
        /// 是否正在发送数据
        /// </summary>
        private bool m_isSendingData = false;
        /// <summary>
        /// 是否正在处理已接收的数据
        /// </summary>
        private bool m_isProcessingReceivedData = false;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ipAddress">ip地址</param>
        /// <param name="port">端口</param>
        public ClientSocketHandlerSAEA(string ipAddress, int port)
            : base(ipAddress, port)
            
        {
            // Only this address-based constructor creates a token. The accepted-socket constructor
            // leaves IOToken null, so on that path Set and SendDataToRemote log and fail until a
            // token is assigned through the internal setter.
            IOToken = new SocketIOToken();
            m_receivedDataList = new List<byte[]>();

            // The handler is subscribed only here, so only clients built from an address and port
            // run TcpClientHP_Closed on close.
            Closed += TcpClientHP_Closed;
        }

        /// <summary>
        /// 连接关闭之后调用
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void TcpClientHP_Closed(object sender, EventArgs e)
        {
            // After a manual close, or for the communication client, the handler unsubscribes
            // itself and releases the token, so later closes are not handled here. Any other close
            // keeps the token and only resets the send and receive state.
            if (IsManualClosed || IsCommunictionTcpClient)
            {
                // 手动关闭或者是通讯Tcp客户端, 无需处理
                Closed -= TcpClientHP_Closed;
                IOToken = null;
                TestHelper.OutputStackTraceMsg(string.Format("设置客户端(IP: {0}; 端口: {1})的IO令牌为空, 手动关闭: {2}; 通讯客户端: {3}", IPAddress, Port, IsManualClosed, IsCommunictionTcpClient), true);
            }
            else
            {
                lock (m_receiveDataLock)
                {
                    lock (m_sendDataLock)
                    {
                        // Clearing both flags under both locks lets the next SendDataToRemote
                        // start a new sender and the next received chunk start a new drain task,
                        // instead of waiting on a cycle that ended with the connection.
                        m_isSendingData = false;
                        m_isProcessingReceivedData = false;
                        if(IOToken != null)
                        {
                            IOToken.SendBufferManager.Clear();
                        }
                        if (m_receivedDataList != null)
                        {
                            m_receivedDataList.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// (通过Tcp服务器)构造方法
        /// </summary>
        /// <param name="socket">Tcp服务器接受的套接字</param>
        internal ClientSocketHandlerSAEA(Socket socket) : base(socket)
        {
            m_receivedDataList = new List<byte[]>();
        }

        /// <summary>
        /// 连接
        /// </summary>
        public override void Connect()
        {
            try
            {
                IPAddress ip;
                // A connect is attempted only with a parsable address, a positive port and no
                // current socket. Otherwise CloseCore runs: it disconnects an existing socket, or
                // with no socket it just raises Closed on a background task.
                if (!String.IsNullOrEmpty(IPAddress) && System.Net.IPAddress.TryParse(IPAddress, out ip)
                    && Port > 0 && m_socket == null)
                {
                    IPEndPoint ipEndPoint = new IPEndPoint(ip, Port);
                    //异步连接服务器
                    Socket socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // The new socket is passed as the async state so that ConnectCallback can call
                    // EndConnect on it.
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
                // Exceptions from parsing or BeginConnect are only logged here, and no Closed
                // event is raised on this path.
                TestHelper.OutputMsg(String.Format("连接Tcp服务器(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, IPAddress, Port), true);
            }
        }

        /// <summary>
        /// IO操作的回调
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Both event args of the token complete into this method, and LastOperation tells
            // whether the send or the receive finished.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    ProcessReceiveData(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSendData(e);
                    break;
                default:
                    TestHelper.OutputMsg(String.Format("高性能Tcp客户端接收到一个未预期的操作: {0}", e.LastOperation), true);
                    break;
            }
        }

        /// <summary>
        /// 处理发送的数据
        /// </summary>
        /// <param name="e">事件参数</param>
        private void ProcessSendData(SocketAsyncEventArgs e)
        {
            // A send completion that arrives after close is dropped without touching the send
            // buffer.
            if (!IsOpen)
            {
                return;
            }
            if(e.SocketError == SocketError.Success)
            {
                SocketIOToken token = IOToken;
                lock (m_sendDataLock)
                {
                    // The first queued packet is the one that was handed to SendAsync, so it is
                    // removed before checking whether more remain.
                    token.SendBufferManager.RemoveFirstPacket();
                }
                lock (m_sendDataLock)
                {
                    // While packets remain, sending continues on a new task. An empty queue clears
                    // the buffer and the flag, so the next SendDataToRemote starts a fresh cycle.
                    if (m_isSendingData)
                    {
                        if(token.SendBufferManager.PacketCount > 0)
                        {
                            AsyncSendBufferData();
                        }
                        else
                        {
                            token.SendBufferManager.Clear();
                            m_isSendingData = false;
                        }
                    }
                }
            }
            else
            {
                // A failed send closes the connection.
                CloseCore();
            }
        }

        /// <summary>
        /// 处理接收的数据
        /// </summary>
        /// <param name="e">事件参数</param>
        private void ProcessReceiveData(SocketAsyncEventArgs e)
        {
            try
            {
                SocketIOToken token = IOToken;
                // Completions after close, or after the token was released, return without posting
                // another receive, which ends the receive loop.
                if (!IsOpen || null == token)
                {
                    return;
                }

                // 检查远程主机是否已关闭连接
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {
                    // The event args buffer is reused by the next ReceiveAsync, so the received
                    // bytes are copied out before the receive is posted again.
                    byte[] data = new byte[e.BytesTransferred];
                    Buffer.BlockCopy(e.Buffer, e.Offset, data, 0, data.Length);

                    lock (m_receivedDataList)
                    {
                        m_receivedDataList.Add(data);
                    }
                    // The chunk is handed to the drain task before the next receive is posted, so
                    // reading does not wait for message handling.
                    ProcessReceivedData();
                    Socket s = m_socket;
                    if(s != null)
                    {
                        // When ReceiveAsync completes synchronously, no Completed event fires, so
                        // the result is processed directly. Each such completion recurses one
                        // level deeper.
                        bool willRaiseEvent = s.ReceiveAsync(token.ReceiveAsyncEventArgs);
                        if (!willRaiseEvent)
                        {
                            ProcessReceiveData(token.ReceiveAsyncEventArgs);
                        }
                    }
                    else
                    {
                        TestHelper.OutputMsg("接收数据失败, 原因: socekt为空", true);
                    }
                }
                else
                {
                    // After a manual close the failed receive is left alone. Otherwise the
                    // connection is closed, and reset or aborted operations are closed without
                    // being logged.
                    if(!IsManualClosed)
                    {
                        if (e.SocketError != SocketError.Success && e.SocketError != SocketError.ConnectionReset
                            && e.SocketError != SocketError.OperationAborted)
                        {
                            TestHelper.OutputMsg(String.Format("接收数据失败, 原因: BytesTransferred({0}), SocketError({1})", e.BytesTransferred, e.SocketError), true);
                        }
                        //连接已中断
                        CloseCore();
                    }
                }
            }
            catch (Exception error)
            {
                TestHelper.OutputMsg("处理接收数据异常，原因：" + error.Message, true);
            }
        }

        /// <summary>
        /// 发送缓存中的数据
        /// </summary>
        private void SendBufferData()
        {
            // The socket is read once into a local, so a concurrent CloseCore that sets m_socket
            // to null cannot change it between the check and SendAsync.
            Socket socket = m_socket;
            lock (m_sendDataLock)
            {
                if (socket != null && IsOpen)
                {
                    if (m_isSendingData)
                    {
                        SocketIOToken token = IOToken;
                        if (token.SendBufferManager.PacketCount > 0)
                        {
                            int packetLength;
                            byte[] data = token.SendBufferManager.GetFistPacket(out packetLength);
                            if (data != null && data.Length > 0)
                            {
                                // The buffer is rebound only when the first packet is a different
                                // array; the same array just gets its offset and count reset. The
                                // count is packetLength, not data.Length, so only the packet's
                                // bytes go out.
                                if(token.SendAsyncEventArgs.Buffer == null || 
                                    !ReferenceEquals(token.SendAsyncEventArgs.Buffer, data))
                                {
                                    token.SendAsyncEventArgs.SetBuffer(data, 0, packetLength);
                                }
                                else
                                {
                                    token.SendAsyncEventArgs.SetBuffer(0, packetLength);
                                }
                                // As with receives, a synchronous send completion raises no event,
                                // so ProcessSendData is called here while the send lock is still
                                // held.
                                bool willRaiseEvent = socket.SendAsync(token.SendAsyncEventArgs);
                                if (!willRaiseEvent)
                                {
                                    ProcessSendData(token.SendAsyncEventArgs);
                                }
                            }
                            else
                            {
                                TestHelper.OutputMsg(String.Format("SendBufferData发送Tcp客户端(IP: {0}; 端口: {1})的消息失败, 原因: 从缓存中读取的数据为空", IPAddress, Port), true);
                            }
                        }
                        else
                        {
                            // Reaching this point with an empty queue ends the send cycle.
                            token.SendBufferManager.Clear();
                            m_isSendingData = false;
                        }
                    }
                }
                else
                {
                    // A send attempt without a socket, or without an open connection, closes the
                    // client.
                    TestHelper.OutputMsg(String.Format("SendBufferData发送Tcp客户端(IP: {2}; 端口: {3})的消息失败, 原因: (套接字为空: {0}; 连接没有打开: {1})",
                        socket == null, !IsOpen, IPAddress, Port), true);
                    CloseCore();
                }
            }
        }

        /// <summary>
        /// 异步发送Buffer中的数据
        /// </summary>
        private void AsyncSendBufferData()
        {
            // The send runs on a task, so the completion thread and the caller of SendDataToRemote
            // return without waiting for SendAsync to be posted.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    SendBufferData();
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg(String.Format("异步发送数据异常, 原因: {0}", e.Message), true);
                }
            });
        }

        /// <summary>
        /// 处理接收到的远程客户端的数据
        /// </summary>
        private void ProcessReceivedData()
        {
            // The flag is set under the lock, so a call made while a drain task runs, or made with
            // nothing queued, returns at once and only one drain task runs.
            lock(m_receiveDataLock)
            {
                if (m_isProcessingReceivedData == false && m_receivedDataList.Count > 0)
                {
                    m_isProcessingReceivedData = true;
                }
                else
                {
                    return;
                }
            }
            // 启动异步任务, 处理接受到的消息; 
            // 任务执行中死循环地获取接受到的信息, 直到没有消息处理, 退出异步任务
            Task.Factory.StartNew(() => {
                // The list is copied and cleared under its own lock, so the receive callback can
                // keep appending while the snapshot goes to ReceiveDataFromRemote in arrival
                // order.
                List<byte[]> receivedDataList;
                lock (m_receivedDataList)
                {
                    receivedDataList = m_receivedDataList.ToList();
                    m_receivedDataList.Clear();
                }
                foreach (byte[] receivedData in receivedDataList)
                {
                    ReceiveDataFromRemote(receivedData);
                }

                // The flag is cleared and ProcessReceivedData is called again to pick up chunks
                // that arrived while the flag was still set. The receive callback could not start
                // a task for those chunks.
                lock (m_receiveDataLock)
                {
                    m_isProcessingReceivedData = false;
                }

                // 检测还有无收到的数据, 有的话取出处理
                ProcessReceivedData();
            });
        }

        /// <summary>
        /// 设置(设置套接字)
        /// </summary>
        public override void Set()
        {
            try
            {
                Socket s = m_socket;
                SocketIOToken token = IOToken;
                // m_socketSetHandle holds the handle of the socket that was armed last. A repeated
                // Set for the same socket therefore does not post a second receive on event args
                // that may still be pending.
                if (s != null && token != null)
                {
                    // 处理重复设置客户端导致数据丢失的问题
                    if (m_socketSetHandle != s.Handle)
                    {
                        // Both event args are bound to the socket, and the first receive is
                        // posted. This starts the loop that ProcessReceiveData keeps alive by
                        // reposting after each chunk.
                        m_socketSetHandle = s.Handle;
                        token.SendAsyncEventArgs.AcceptSocket = s;
                        token.ReceiveAsyncEventArgs.AcceptSocket = s;

                        //开始接受服务器返回过来的数据
                        bool willRaiseEvent = s.ReceiveAsync(token.ReceiveAsyncEventArgs);

                        if (!willRaiseEvent)
                        {
                            ProcessReceiveData(token.ReceiveAsyncEventArgs);
                        }
                    }
                }
                else
                {
                    TestHelper.OutputStackTraceMsg(String.Format("开始接收Tcp客户端(IP: {2}; 端口: {3})数据失败, 原因: socket为空({0}) io令牌为空({1})", s == null, IOToken == null, IPAddress, Port), true);
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("开始接收Tcp客户端(IP: {1}; 端口: {2})数据失败, 原因: {0}", e.Message, IPAddress, Port), true);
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
                System.Net.Sockets.Socket socket = m_socket;
                if (socket != null && IsOpen && data != null && IOToken != null)
                {
                    lock (m_sendDataLock)
                    {
                        // Data longer than 2048 bytes is queued as 2048-byte chunks plus a
                        // remainder. For example, 5000 bytes become chunks of 2048, 2048 and 904
                        // bytes, copied from offsets 0, 2048 and 4096. Data of exactly 2048 bytes,
                        // or an empty array, is queued as one packet.
                        int splitSize = 2048;
                        int leftSize = data.Length;

                        if (leftSize > splitSize)
                        {
                            try
                            {
                                int sendCount = splitSize;
                                while (leftSize > 0)
                                {
                                    // Each pass sizes the chunk to the remainder, or to sendCount
                                    // when more than one chunk is left. The source offset
                                    // data.Length - leftSize moves forward by one chunk per pass.
                                    byte[] tmpData = new byte[leftSize];
                                    if (leftSize > sendCount)
                                    {
                                        tmpData = new byte[sendCount];
                                    }
                                    Buffer.BlockCopy(data, data.Length - leftSize, tmpData, 0, tmpData.Length);
                                    leftSize -= tmpData.Length;
                                    IOToken.SendBufferManager.WritePacket(tmpData);
                                }
                            }
                            catch (Exception ex)
                            {
                                // On a failure, the chunks queued so far stay in the buffer, and
                                // the code still goes on to start the sender below.
                                TestHelper.OutputMsg(String.Format("数据分包发送失败, 原因: {0}", ex.Message), true);
                            }
                            TestHelper.OutputMsg("数据分包发送", true);
                        }
                        else
                        {
                            IOToken.SendBufferManager.WritePacket(data);
                        }
                    }
                    lock (m_sendDataLock)
                    {
                        // Only a call made while no send cycle is active starts the sender. Later
                        // calls just add packets, which the running cycle picks up in
                        // ProcessSendData.
                        if (!m_isSendingData)
                        {
                            m_isSendingData = true;
                            AsyncSendBufferData();
                        }
                    }
                }
                else
                {
                    TestHelper.OutputStackTraceMsg(String.Format("SendDataToRemote发送Tcp客户端(IP: {3}; 端口: {4})的消息失败, 原因: (套接字为空: {0}; 连接没有打开: {1}; 没有数据: {2}; io令牌为空: {5})",
                        socket == null, !IsOpen, data == null || data.Length == 0, IPAddress, Port, IOToken == null), true);
                    TestHelper.PrintOwnSourceStackTrace();
                    // A send attempt with null data, no socket, a closed connection or no token
                    // closes the connection after logging the cause.
                    CloseCore();
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("SendDataToRemote发送Tcp客户端(IP: {1}; 端口: {2})的消息失败, 原因: {0}", e.Message, IPAddress, Port), true);
                // Any exception while queueing data also closes the connection.
                CloseCore();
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
                    System.Threading.Thread.Sleep(10);
                    InitSocket(socket);
                }
            }
            catch (Exception e)
            {
                // A failed connect resets the socket and open state and raises Closed directly
                // instead of going through CloseCore.
                m_socket = null;
                m_isOpen = false;
                OnClosed(new EventArgs());
                TestHelper.OutputMsg(String.Format("连接Tcp服务器(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, IPAddress, Port), true);
            }
            
        }

        /// <summary>
        /// 断开连接回调
        /// </summary>
        /// <param name="ar">异步结果</param>
        private void DisconnectCallback(IAsyncResult ar)
        {
            Socket socket = ar.AsyncState as Socket;
            try
            {
                if (null != socket)
                {
                    // After EndDisconnect the socket is shut down, closed and disposed. On an
                    // error it is still closed and disposed, and the finally block raises Closed
                    // in every outcome.
                    socket.EndDisconnect(ar);
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket.Dispose();
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("断开Tcp服务器(IP: {1}; 端口: {2})失败, 原因: {0}", e.Message, IPAddress, Port), true);
                if (null != socket)
                {
                    socket.Close();
                    socket.Dispose();
                }
            }
            finally
            {
                OnClosed(new EventArgs());
            }
        }

        /// <summary>
        /// (内部)关闭连接
        /// </summary>
        protected override void CloseCore()
        {
            try
            {
                // With a socket, Closed is raised later by DisconnectCallback. Without one, Closed
                // is raised on a background task, so the handlers do not run on the caller's
                // thread.
                if (null != m_socket)
                {
                    m_socket.BeginDisconnect(false, DisconnectCallback, m_socket);
                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        //触发关闭事件
                        OnClosed(new EventArgs());
                    });
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(String.Format("断开与Tcp服务器(IP: {1}; 端口: {2})的连接失败, 原因: {0}", e.Message, IPAddress, Port), true);
            }
            finally
            {
                TestHelper.OutputMsg(String.Format("{2}断开与Tcp服务器(IP: {0}; 端口: {1})的连接", IPAddress, Port, this), true);
                // Whatever happened above, the client is marked closed and m_socket is disposed
                // and cleared, so later calls find no socket.
                m_isOpen = false;
                if(m_socket != null)
                {
                    m_socket.Dispose();
                }
                m_socket = null;
            }
        }
    }
}

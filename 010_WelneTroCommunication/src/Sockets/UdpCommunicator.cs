/*
 * Runs a UDP endpoint for the message-bag layer. The constructor stores the address and port, then
 * calls Set, which binds a socket and posts the first asynchronous receive. Each ReceiveCallback
 * copies out the datagram, records its sender under the receive lock, hands the bytes to
 * ReceiveDataFromRemote and posts the next receive, so one receive is outstanding at a time.
 * MessageBagParsed stamps parsed bags with that recorded sender. SendMessageBag stores the bag's
 * endpoint as the destination that SendDataToRemote sends to. Errors are logged instead of thrown,
 * and send failures or non-socket receive failures close the socket through CloseCore.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets
{
    public abstract class UdpCommunicator<TMessageBagHead, TMessageBag>
       : Communicator<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : UdpMessageBag<TMessageBagHead>
    {
        /// <summary>
        /// Used for every receive and send, so all datagram calls behave the same way.
        /// </summary>
        const SocketFlags _SocketFlags = SocketFlags.None;

        Socket m_socket;


        /// <summary>
        /// Sends and receives use separate locks. A send in progress therefore does not hold up
        /// delivery of incoming data, and incoming data does not hold up a send.
        /// </summary>
        object m_sendMsgLock;
        object m_receiveMsgLock;


        /// <summary>
        /// Set only after the socket is bound and the first receive has been posted. CloseCore
        /// clears it.
        /// </summary>
        bool m_isOpened;
        /// <summary>
        /// Destination for outgoing datagrams. It is replaced by each SendMessageBag call.
        /// </summary>
        private IPEndPoint RemoteIPEndPointAcceptingMsg { get; set; }


        /// <summary>
        /// Source address of the datagram currently being delivered, which MessageBagParsed copies
        /// onto parsed bags.
        /// </summary>
        private IPEndPoint RemoteIPEndPointSentingMsg { get; set; }

        public string IPAddress { get; private set; }
        public int ListenPort { get; private set; }


        /// <summary>
        /// Returns 0 without sending when the bag is null or has no RemoteIPEndPoint. The
        /// destination is set and the send is made under one lock, so a concurrent SendMessageBag
        /// cannot swap the endpoint mid-send.
        /// </summary>
        public override int SendMessageBag(TMessageBag messageBag,
                                            MessageBagResponseCallback<TMessageBagHead, TMessageBag> responseCallback = null,
                                            int timeOutInterval = 30000,
                                            object userData = null)
        {
            int sendDataLength = 0;

            if (messageBag != null)
            {
                lock (m_sendMsgLock)
                {
                    RemoteIPEndPointAcceptingMsg = messageBag.RemoteIPEndPoint;

                    if (RemoteIPEndPointAcceptingMsg != null)
                        sendDataLength = SendMessageBagCore(messageBag,
                                                            responseCallback,
                                                            timeOutInterval,
                                                            userData);
                }
            }

            return sendDataLength;
        }

        /// <summary>
        /// The constructor opens the socket immediately through Set. A bind failure is only logged,
        /// which leaves IsOpen false.
        /// </summary>
        public UdpCommunicator(string ipAddress, int listenPort)
        {
            this.IPAddress = ipAddress;
            this.ListenPort = listenPort;
            m_isOpened = false;

            m_sendMsgLock = new object();
            m_receiveMsgLock = new object();

            Set();
        }

        public UdpCommunicator(int listenPort = 0)
            :this("", listenPort)
        { }

        /// <summary>
        /// Does nothing while a socket already exists. After CloseCore has nulled the socket and
        /// cleared m_isOpened, calling Set again builds a fresh socket and restarts receiving.
        /// </summary>
        public override void Set()
        {
            try
            {
                if (m_socket == null)
                {
                    if (!IsOpen)
                    {
                        const int SIO_UDP_CONNRESET = -1744830452;


                        IPEndPoint ipEndPoint;
                        IPAddress ipAddress;
                        int localPort;

                        if (!String.IsNullOrEmpty(IPAddress)
                            && ListenPort > 0)
                        {
                            localPort = ListenPort;
                            if (!System.Net.IPAddress.TryParse(IPAddress,
                            out ipAddress))
                            {
                                ipAddress = System.Net.IPAddress.Any; //任意本地地址
                                localPort = 0; //随机分配端口号
                            }
                        }
                        else
                        {
                            ipAddress = System.Net.IPAddress.Any; //任意本地地址
                            localPort = 0; //随机分配端口号
                        }

                        ipEndPoint = new IPEndPoint(ipAddress, localPort);
                        m_socket = new Socket(AddressFamily.InterNetwork,
                                              SocketType.Dgram,
                                              ProtocolType.Udp);
                        m_socket.Bind(ipEndPoint);
                        // Passing false for SIO_UDP_CONNRESET stops Windows from reporting an ICMP
                        // port-unreachable, caused by an earlier send, as a connection reset on
                        // the next receive. Without it that error would break the receive loop.
                        byte[] inArray = { Convert.ToByte(false) };
                        byte[] outArray = new byte[4];
                        m_socket.IOControl(SIO_UDP_CONNRESET, inArray, outArray);

                        {
                            // The receive buffer is 4096 bytes. Its state object holds the socket
                            // and a placeholder remote endpoint that EndReceiveFrom overwrites
                            // with the actual sender.
                            EndPoint endpoint = new IPEndPoint(System.Net.IPAddress.Any, 0);
                            int receiveBufferSize = 4096;
                            UdpSocketCommunicationState udpSocketCommunicationState
                                = new UdpSocketCommunicationState(m_socket, receiveBufferSize);
                            udpSocketCommunicationState.RemoteEndPoint = endpoint;

                            m_socket.BeginReceiveFrom(udpSocketCommunicationState.Buffer,
                                                      udpSocketCommunicationState.BufferOffSet,
                                                      udpSocketCommunicationState.BufferLength,
                                                      _SocketFlags,
                                                      ref endpoint,
                                                      new AsyncCallback(ReceiveCallback),
                                                      udpSocketCommunicationState);
                            // Reached only after bind and BeginReceiveFrom have both succeeded. If
                            // either one throws, the flag stays false.
                            m_isOpened = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string errMsg = String.Format("启动Udp通讯对象失败, 原因: {0}",
                                    ex.Message);

                TestHelper.OutputMsg(errMsg, true);
            }
        }
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // A callback whose state is not a UdpSocketCommunicationState is ignored, and no
                // new receive is posted for it.
                UdpSocketCommunicationState udpSocketCommunicationState
                    = ar.AsyncState as UdpSocketCommunicationState;
                if (udpSocketCommunicationState != null)
                {
                    Socket socket = udpSocketCommunicationState.ComSocket;
                    EndPoint remoteEndPoint = udpSocketCommunicationState.RemoteEndPoint;
                    int iRx;
                    try
                    {
                        iRx = socket.EndReceiveFrom(ar, ref remoteEndPoint);
                    }
                    catch (SocketException receiveEx)
                    {
                        // A datagram that failed to arrive whole is reported and skipped.
                        TestHelper.OutputMsg(String.Format("接收Udp客户端的消息失败, 原因: {0}",
                                                    receiveEx.Message), true);
                        iRx = 0;
                    }

                    // A zero-length read skips delivery but still falls through to repost the
                    // receive.
                    if (iRx > 0)
                    {
                        // Copies exactly iRx bytes into a new array, because the shared buffer is
                        // reused by the next BeginReceiveFrom. For example, a 100-byte datagram
                        // yields a 100-byte array.
                        Byte[] data = new Byte[iRx];
                        Buffer.BlockCopy(udpSocketCommunicationState.Buffer, udpSocketCommunicationState.BufferOffSet,
                                            data, 0, data.Length);

                        // The lock keeps RemoteIPEndPointSentingMsg pointing at this datagram's
                        // sender for the whole time its bytes are being processed.
                        lock (m_receiveMsgLock)
                        {
                            //取得客户端连接
                            RemoteIPEndPointSentingMsg = remoteEndPoint as IPEndPoint;

                            //接收客户端的数据消息
                            ReceiveDataFromRemote(data);
                        }
                    }

                    // Reposting after every datagram keeps exactly one receive pending on the
                    // reused state object.
                    socket.BeginReceiveFrom(udpSocketCommunicationState.Buffer,
                                              udpSocketCommunicationState.BufferOffSet,
                                              udpSocketCommunicationState.BufferLength,
                                              _SocketFlags,
                                              ref remoteEndPoint,
                                              new AsyncCallback(ReceiveCallback),
                                              udpSocketCommunicationState);
                }
            }
            catch (System.Exception ex)
            {
                // Any other failure closes the socket, and receiving stops for good.
                CloseCore();
                string errMsg = String.Format("接收Udp客户端的消息失败, 原因: {0}",
                                                    ex.Message);
                TestHelper.OutputMsg(errMsg, true);
            }
        }
        protected override void MessageBagParsed(TMessageBag messageBag)
        {
            // A null bag is left alone. Otherwise the bag takes the sender recorded by the current
            // ReceiveCallback.
            bool IsNor = messageBag != null;
            if (!IsNor)
            {
                return;
            }

            messageBag.RemoteIPEndPoint = RemoteIPEndPointSentingMsg;
        }

        protected override void SendDataToRemote(byte[] data, object userData = null)
        {
            try
            {
                // If any precondition is missing, the data is silently dropped with no log entry.
                if (m_socket != null
                    && IsOpen
                    && data != null
                    && RemoteIPEndPointAcceptingMsg != null)
                {
                    //异步发送数据
                    int bufferLength = data.Length;
                    // Each send gets its own state object and buffer sized to the data. The
                    // caller's array is copied, so it can be reused as soon as this returns.
                    UdpSocketCommunicationState udpSocketCommunicationState
                        = new UdpSocketCommunicationState(this.m_socket, bufferLength);
                    Buffer.BlockCopy(data, 0, udpSocketCommunicationState.Buffer,
                                        udpSocketCommunicationState.BufferOffSet,
                                        udpSocketCommunicationState.Buffer.Length);
                    m_socket.BeginSendTo(udpSocketCommunicationState.Buffer,
                                         udpSocketCommunicationState.BufferOffSet,
                                         udpSocketCommunicationState.Buffer.Length,
                                         _SocketFlags,
                                         RemoteIPEndPointAcceptingMsg,
                                         new AsyncCallback(SendCallback),
                                         udpSocketCommunicationState);
                }
            }
            catch (System.Exception ex)
            {
                string errMsg = String.Format("SendDataToRemote发送Udp客户端的消息失败, 原因: {0}",
                                                    ex.Message);
                TestHelper.OutputMsg(errMsg, true);
            };
            return;
        }
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                UdpSocketCommunicationState udpSocketCommunicationState
                    = ar.AsyncState as UdpSocketCommunicationState;
                if (udpSocketCommunicationState != null)
                {
                    Socket socket = udpSocketCommunicationState.ComSocket;
                    // A zero-byte result is treated like a failure and closes the communicator,
                    // which stops receiving too.
                    int iRx = socket.EndSend(ar);
                    if (iRx <= 0)
                    {
                        CloseCore();
                    }
                }
            }
            catch (System.Exception ex)
            {
                CloseCore();
                string errMsg = String.Format("发送Udp客户端的消息失败, 原因: {0}",
                                                    ex.Message);
                TestHelper.OutputMsg(errMsg, true);
            };
        }

        public override bool IsOpen
        {
            // Reflects only the flag set by Set and cleared by CloseCore, not the socket object.
            get { return m_isOpened; }
        }

        /// <summary>
        /// Shutdown may throw on an unconnected UDP socket. The finally block still closes and
        /// drops the socket.
        /// </summary>
        protected override void CloseCore()
        {
            try
            {
                if (m_socket != null)
                {
                    m_socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (System.Exception ex)
            {
                string errMsg = String.Format("关闭Udp通讯对象失败, 原因: {0}",
                                                                ex.Message);
                TestHelper.OutputMsg(errMsg, true);

            }
            finally
            {
                // Read once, so a CloseCore running on a callback thread cannot null it between
                // the check and the call.
                m_socket?.Close();
                // Clearing both the socket and the flag is what allows a later Set call to rebuild
                // the endpoint.
                m_socket = null;
                m_isOpened = false;
            }
        }
    }


}

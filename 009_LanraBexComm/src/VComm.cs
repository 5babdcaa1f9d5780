/*
 * Wraps a TCP client socket. Connection stores the target, connects either by parsed IP address or
 * by host name, and then starts a background thread running ReceiveDataFon. That thread raises
 * ReceiveData once for each chunk it reads, and on a socket error it raises LostConnected and then
 * calls Dispose, which sets the shared socket field to null. Write sends on the same socket from
 * the caller's thread.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace LanraBex.Comm
{
    public class VComm : IDisposable
    {
        public event ReceiveDataHandler ReceiveData;
        public event DisconnectHandler LostConnected;

        /// <summary>
        /// Default port until Connection overwrites it; Port reports the value last passed to
        /// Connection, even if that connection failed.
        /// </summary>
        int m_Port=9786;
        Socket m_Sock;
        string m_ServerIP;

        /// <summary>
        /// 服务器的IP
        /// </summary>
        public string ServerIP { get { return m_ServerIP; } }

        public int Port { get { return m_Port; } }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="serverIP">IP</param>
        /// <param name="port">端口</param>
        public bool Connection(string serverIP, int port) {
            // ServerIP and Port are assigned before connecting, so they keep the new values even
            // when false is returned; any exception from socket creation, name resolution or
            // Connect yields false.
            try
            {
                m_ServerIP = serverIP;
                m_Port = port;
                m_Sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IPAddress ip;
                if (IPAddress.TryParse(serverIP, out ip))
                {
                    m_Sock.Connect(ip, port);
                }
                else
                {
                    m_Sock.Connect(serverIP, port);
                }
                Thread thread = new Thread(ReceiveDataFon);
                // Background, so the endless receive loop does not keep the process alive at exit.
                thread.IsBackground = true;
                thread.Start();

                return m_Sock.Connected;
            }
            catch {
                return false;
            }
        }      

        /// <summary>
        /// 断开链接
        /// </summary>
        public void DisConnection() {

            try
            {
                if (m_Sock != null)
                {
                    m_Sock.Disconnect(false);                    
                    m_Sock.Shutdown(SocketShutdown.Both);
                }
            }
            catch { }
        }

        /// <summary>
        /// 监听并接收数据
        /// </summary>
        private void ReceiveDataFon() {
            
            try {
                if (m_Sock != null) {
                    m_Sock.ReceiveBufferSize = 20000;
                    // Loops until Receive throws a SocketException; a graceful close by the peer
                    // (Receive returns 0) ends it the same way.
                    while (true) {
                        // A new buffer is allocated on each pass, sized by ReceiveBufferSize,
                        // which is set to 20000 above.
                        byte[] buff = new byte[m_Sock.ReceiveBufferSize];

                        int num = m_Sock.Receive(buff);
                        if (num == 0) throw new SocketException((int)SocketError.ConnectionReset);

                        if (num > 0) {
                            byte[] data = new byte[num];
                            // Only the bytes actually read are passed on; for example, a 120-byte
                            // read gives handlers a 120-byte array, not the 20000-byte buffer.
                            Array.Copy(buff, 0, data, 0, data.Length);

                            if (ReceiveData != null)
                            { 
                                // Handlers run on this background thread, not on the thread that
                                // called Connection.
                                ReceiveData(this,data);            
                            }
                        }
                        Thread.Sleep(10);
                    }            
                }

            }
            catch (SocketException){

                // Subscribers are notified before Dispose sets m_Sock to null.
                if (LostConnected != null) {
                    LostConnected(this);                
                }
                Dispose();

            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">要发送的数据</param>
        public void Write(byte[] data) {

            try
            {
                // When the socket is not connected, or Dispose has already set it to null, the
                // data is dropped silently and no event is raised.
                if (m_Sock != null && m_Sock.Connected)
                {                
                    m_Sock.Send(data);
                }            
            }
            catch (SocketException)
            {
                // Unlike the receive path, this does not call Dispose, so the socket field stays
                // set.
                if (LostConnected != null) { 
                    LostConnected(this);   
                }                
            }
        }
        public void Dispose()
        {
            // A second call returns here because the first call set the field to null.
            if (m_Sock == null)
            {
                return;
            }
            // Runs when the receive loop fails, after LostConnected; an already broken socket
            // throws here, which is caught as in DisConnection.
            try
            {
                m_Sock.Disconnect(false);
                m_Sock.Shutdown(SocketShutdown.Both);
            }
            catch { }
            m_Sock = null;
        }
    }

    /// <summary>
    /// 接收数据事件
    /// </summary>
    public delegate void ReceiveDataHandler(VComm comm, byte[] data);

    /// <summary>
    /// 断开链接
    /// </summary>
    public delegate void DisconnectHandler(VComm comm);
}

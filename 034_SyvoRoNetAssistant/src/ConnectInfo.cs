using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// One peer of the assistant: a TCP connection (accepted by the server or opened by the
    /// client), or, without a socket, the remote end of a UDP datagram.
    /// </summary>
    public class ConnectInfo : IDisposable
    {
        private Socket m_Socket;
        private Thread m_ReceiveThread;
        private int m_IsDisposed = 0;
        /// <summary>
        /// The context StartReceiveData was called on (the UI thread); DisConnected is raised on it.
        /// </summary>
        private SynchronizationContext m_Context;

        /// <summary>
        /// Text shown for the connection, "ip:port" of the peer.
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// "TCP" or "UDP" (shown in the connection lists).
        /// </summary>
        public string ProtocolType { get; set; }

        /// <summary>
        /// Raised on the receiving thread for each block of bytes that arrives.
        /// </summary>
        public event EventHandler<ReceivedDataEventArgs> ReceivedData;

        /// <summary>
        /// Raised once, when the peer closes, the connection fails or Dispose is called.
        /// </summary>
        public event EventHandler<ConnectEventArgs> DisConnected;

        public ConnectInfo()
        {
        }

        public ConnectInfo(Socket socket)
        {
            m_Socket = socket;
            ProtocolType = "TCP";
            IPEndPoint remote = socket.RemoteEndPoint as IPEndPoint;
            Desc = remote != null ? remote.ToString() : "";
        }

        /// <summary>
        /// Starts the background receive loop of a TCP connection; a second call does nothing.
        /// </summary>
        public void StartReceiveData()
        {
            if (m_Socket == null || m_ReceiveThread != null)
            {
                return;
            }
            m_Context = SynchronizationContext.Current;
            m_ReceiveThread = new Thread(ReceiveLoop);
            m_ReceiveThread.IsBackground = true;
            m_ReceiveThread.Start();
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int count;
                try
                {
                    count = m_Socket.Receive(buffer);
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count <= 0)
                {
                    // Peer closed or the socket failed (or was closed by Dispose).
                    Dispose();
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                EventHandler<ReceivedDataEventArgs> handler = ReceivedData;
                if (handler != null)
                {
                    handler(this, new ReceivedDataEventArgs(this, data));
                }
            }
        }

        /// <summary>
        /// Sends all bytes on the TCP connection. False with the reason in error when it cannot.
        /// </summary>
        public bool SendData(byte[] data, out string error)
        {
            error = "";
            Socket socket = m_Socket;
            if (socket == null || m_IsDisposed != 0)
            {
                error = "Not connected";
                return false;
            }
            try
            {
                socket.Send(data);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Closes the connection and raises DisConnected; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref m_IsDisposed, 1) != 0)
            {
                return;
            }
            if (m_Socket != null)
            {
                try
                {
                    m_Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                m_Socket.Close();
            }
            EventHandler<ConnectEventArgs> handler = DisConnected;
            if (handler == null)
            {
                return;
            }
            if (m_Context != null && m_Context != SynchronizationContext.Current)
            {
                m_Context.Post(state => handler(this, new ConnectEventArgs(this)), null);
            }
            else
            {
                handler(this, new ConnectEventArgs(this));
            }
        }
    }
}

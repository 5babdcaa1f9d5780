using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// UDP: one socket bound to the local endpoint receives datagrams and sends to any target.
    /// </summary>
    public class UDPManager
    {
        private readonly object m_Lock = new object();
        private Socket m_Socket;

        /// <summary>
        /// Raised on the receiving thread for each datagram; Connect describes the sender.
        /// </summary>
        public event EventHandler<ReceivedDataEventArgs> ReceivedData;

        public bool IsListening
        {
            get { return m_Socket != null; }
        }

        /// <summary>
        /// Binds ip:port and starts receiving. False with the reason in error when it cannot.
        /// </summary>
        public bool StartListen(string ip, int port, out string error)
        {
            error = "";
            lock (m_Lock)
            {
                if (m_Socket != null)
                {
                    error = "Already listening";
                    return false;
                }
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Parse(ip), port));
                }
                catch (Exception ex)
                {
                    socket.Close();
                    error = ex.Message;
                    return false;
                }
                m_Socket = socket;
                Thread thread = new Thread(() => ReceiveLoop(socket));
                thread.IsBackground = true;
                thread.Start();
                return true;
            }
        }

        private void ReceiveLoop(Socket socket)
        {
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = socket.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException ex)
                {
                    // An earlier send to a closed port comes back as a reset on Windows; the socket
                    // itself is still usable.
                    if (ex.SocketErrorCode == SocketError.ConnectionReset && m_Socket == socket)
                    {
                        continue;
                    }
                    return;
                }
                catch (Exception)
                {
                    // The socket was closed by StopListen.
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                EventHandler<ReceivedDataEventArgs> handler = ReceivedData;
                if (handler != null)
                {
                    ConnectInfo info = new ConnectInfo() { Desc = remote.ToString(), ProtocolType = "UDP" };
                    handler(this, new ReceivedDataEventArgs(info, data));
                }
            }
        }

        /// <summary>
        /// Sends one datagram to ip:port through the listening socket.
        /// </summary>
        public bool SendData(byte[] data, string ip, int port, out string error)
        {
            error = "";
            Socket socket = m_Socket;
            if (socket == null)
            {
                error = "Not listening";
                return false;
            }
            try
            {
                socket.SendTo(data, new IPEndPoint(IPAddress.Parse(ip), port));
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public void StopListen()
        {
            Socket socket;
            lock (m_Lock)
            {
                socket = m_Socket;
                m_Socket = null;
            }
            if (socket != null)
            {
                socket.Close();
            }
        }
    }
}

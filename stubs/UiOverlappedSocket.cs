// Stand-in for the native overlapped (IOCP) socket library WelneTro.UiMessage (UiOverlappedSocket,
// UiOverlappedSocketFactory, IUiOverlappedSocket), which is not available. Only the members that
// 010's OverlappedCommunicator calls, doing plain TCP with System.Net.Sockets: the socket types
// Tcp/SSLSocket are not encrypted here, both ends of a connection use this same stand-in.
// Events reach the notify object as the native library reports them: OnOpen when a connection is
// made (for an accepted connection, on the listening socket's notify object), OnRead for each
// received block, OnWrite after a write, OnError when a connect fails, OnClose once when an open
// connection ends.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace WelneTro.UiMessage
{
    /// <summary>
    /// Receiver of a socket's events.
    /// </summary>
    public interface IUiOverlappedSocket
    {
        void OnOpen(UiOverlappedSocket comm);
        void OnClose(UiOverlappedSocket comm);
        void OnError(uint src, uint code, UiOverlappedSocket comm);
        void OnRead(IntPtr data, int len, UiOverlappedSocket comm);
        void OnWrite(int write, UiOverlappedSocket comm);
    }

    /// <summary>
    /// Creates client, listening and accepted sockets of one socket type.
    /// </summary>
    public class UiOverlappedSocketFactory
    {
        /// <summary>
        /// Socket types: the library names the encrypted type both SSLSocket and Tcp, the plain
        /// one both NormalSocket and RawTcp.
        /// </summary>
        public enum SocketType
        {
            NormalSocket,
            SSLSocket,
            Tcp = SSLSocket,
            RawTcp = NormalSocket,
        }

        public SocketType Type { get; private set; }

        private UiOverlappedSocketFactory(SocketType socketType)
        {
            Type = socketType;
        }

        /// <summary>
        /// threadCount sizes the native completion-port pool; .NET's own I/O threads serve here.
        /// </summary>
        public static UiOverlappedSocketFactory CreateObject(SocketType socketType, uint threadCount)
        {
            return new UiOverlappedSocketFactory(socketType);
        }

        /// <summary>
        /// Port 0 gives a socket to Connect with; another port gives a socket that Listen binds to
        /// address:port.
        /// </summary>
        public UiOverlappedSocket CreateSocket(IUiOverlappedSocket notify, uint port, string address)
        {
            return new UiOverlappedSocket(notify, address, (int)port);
        }

        /// <summary>
        /// Starts accepting on a listening socket. The native library prepares count sockets in
        /// advance; here each accepted connection gets its socket when it arrives, so the list is
        /// empty. Null when the socket is not listening.
        /// </summary>
        public List<UiOverlappedSocket> CreateSocket(IUiOverlappedSocket notify, UiOverlappedSocket listenSocket, int count)
        {
            if (listenSocket == null || !listenSocket.BeginAccept(notify))
            {
                return null;
            }
            return new List<UiOverlappedSocket>();
        }
    }

    /// <summary>
    /// One TCP socket: a client, a listener or an accepted connection.
    /// </summary>
    public class UiOverlappedSocket : IDisposable
    {
        private const int RECEIVE_BUFFER_SIZE = 4096;

        private readonly object m_lock = new object();
        private IUiOverlappedSocket m_notify;
        private Socket m_socket;
        private string m_address;
        private int m_port;
        private bool m_connected;

        internal UiOverlappedSocket(IUiOverlappedSocket notify, string address, int port)
        {
            m_notify = notify;
            m_address = address;
            m_port = port;
        }

        private UiOverlappedSocket(IUiOverlappedSocket notify, Socket accepted)
        {
            m_notify = notify;
            m_socket = accepted;
            m_connected = true;
        }

        /// <summary>
        /// Sends this socket's later events to another object.
        /// </summary>
        public bool SetNotifyObject(IUiOverlappedSocket notify)
        {
            if (notify == null)
            {
                return false;
            }
            m_notify = notify;
            return true;
        }

        public void SetReceiveTimeout(int milliseconds)
        {
            Socket socket = m_socket;
            if (socket != null)
            {
                socket.ReceiveTimeout = milliseconds;
            }
        }

        public bool IsConnected()
        {
            return m_connected;
        }

        public string GetPeerAddr()
        {
            try
            {
                Socket socket = m_socket;
                IPEndPoint remote = socket != null ? socket.RemoteEndPoint as IPEndPoint : null;
                return remote != null ? remote.Address.ToString() : "";
            }
            catch (ObjectDisposedException)
            {
                return "";
            }
        }

        public void Connect(string address, int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            lock (m_lock)
            {
                m_socket = socket;
            }
            try
            {
                socket.BeginConnect(address, port, ar =>
                {
                    try
                    {
                        socket.EndConnect(ar);
                        m_connected = true;
                        m_notify.OnOpen(this);
                        BeginReceive(socket, new byte[RECEIVE_BUFFER_SIZE]);
                    }
                    catch (SocketException ex)
                    {
                        m_notify.OnError(0, (uint)ex.ErrorCode, this);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }, null);
            }
            catch (SocketException ex)
            {
                m_notify.OnError(0, (uint)ex.ErrorCode, this);
            }
        }

        /// <summary>
        /// Binds to the address and port given at creation and listens.
        /// </summary>
        public bool Listen(int backlog)
        {
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(m_address), m_port));
                socket.Listen(backlog);
                lock (m_lock)
                {
                    m_socket = socket;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool BeginAccept(IUiOverlappedSocket notify)
        {
            Socket listenSocket = m_socket;
            if (listenSocket == null)
            {
                return false;
            }
            AcceptNext(listenSocket, notify);
            return true;
        }

        private void AcceptNext(Socket listenSocket, IUiOverlappedSocket notify)
        {
            try
            {
                listenSocket.BeginAccept(ar =>
                {
                    Socket accepted;
                    try
                    {
                        accepted = listenSocket.EndAccept(ar);
                    }
                    catch (Exception)
                    {
                        return; // the listener was closed
                    }

                    AcceptNext(listenSocket, notify);

                    // The listener's notify object takes the new connection over (SetNotifyObject)
                    // in OnOpen, before anything is read from it.
                    var comm = new UiOverlappedSocket(notify, accepted);
                    notify.OnOpen(comm);
                    comm.BeginReceive(accepted, new byte[RECEIVE_BUFFER_SIZE]);
                }, null);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void BeginReceive(Socket socket, byte[] buffer)
        {
            try
            {
                socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, ar =>
                {
                    int count;
                    try
                    {
                        count = socket.EndReceive(ar);
                    }
                    catch (Exception)
                    {
                        count = 0;
                    }

                    if (count > 0)
                    {
                        GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        try
                        {
                            m_notify.OnRead(handle.AddrOfPinnedObject(), count, this);
                        }
                        finally
                        {
                            handle.Free();
                        }
                        BeginReceive(socket, buffer);
                    }
                    else
                    {
                        Close();
                    }
                }, null);
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Write(IntPtr data, uint len)
        {
            byte[] buffer = new byte[len];
            Marshal.Copy(data, buffer, 0, (int)len);
            Socket socket = m_socket;
            if (socket == null || !m_connected)
            {
                return;
            }
            try
            {
                int sent;
                lock (m_lock)
                {
                    sent = socket.Send(buffer);
                }
                m_notify.OnWrite(sent, this);
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes the socket; an open connection reports OnClose once.
        /// </summary>
        public void Close()
        {
            Socket socket;
            bool wasConnected;
            lock (m_lock)
            {
                socket = m_socket;
                m_socket = null;
                wasConnected = m_connected;
                m_connected = false;
            }

            if (socket != null)
            {
                try
                {
                    if (wasConnected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (Exception)
                {
                }
                socket.Close();
            }

            if (wasConnected)
            {
                m_notify.OnClose(this);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// TCP server: listens on one local endpoint and reports each accepted peer as a ConnectInfo
    /// (not yet receiving; the receiver of NewConnected starts it).
    /// </summary>
    public class TCPServerManager
    {
        private readonly object m_Lock = new object();
        private Socket m_Listener;
        /// <summary>
        /// The context the manager was created on (the UI thread); NewConnected is raised on it.
        /// </summary>
        private SynchronizationContext m_Context;

        public event EventHandler<ConnectEventArgs> NewConnected;

        public TCPServerManager()
        {
            m_Context = SynchronizationContext.Current;
        }

        public bool IsListening
        {
            get { return m_Listener != null; }
        }

        /// <summary>
        /// Binds and listens on ip:port. False with the reason in error when it cannot.
        /// </summary>
        public bool StartListen(string ip, int port, out string error)
        {
            error = "";
            lock (m_Lock)
            {
                if (m_Listener != null)
                {
                    error = "Already listening";
                    return false;
                }
                Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                try
                {
                    listener.Bind(new IPEndPoint(IPAddress.Parse(ip), port));
                    listener.Listen(100);
                }
                catch (Exception ex)
                {
                    listener.Close();
                    error = ex.Message;
                    return false;
                }
                m_Listener = listener;
                Thread thread = new Thread(() => AcceptLoop(listener));
                thread.IsBackground = true;
                thread.Start();
                return true;
            }
        }

        private void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = listener.Accept();
                }
                catch (Exception)
                {
                    // The listener was closed by StopListen.
                    return;
                }
                ConnectInfo info = new ConnectInfo(client);
                EventHandler<ConnectEventArgs> handler = NewConnected;
                if (handler == null)
                {
                    info.Dispose();
                }
                else if (m_Context != null)
                {
                    m_Context.Post(state => handler(this, new ConnectEventArgs(info)), null);
                }
                else
                {
                    handler(this, new ConnectEventArgs(info));
                }
            }
        }

        /// <summary>
        /// Stops accepting. Connections already accepted stay open.
        /// </summary>
        public void StopListen()
        {
            Socket listener;
            lock (m_Lock)
            {
                listener = m_Listener;
                m_Listener = null;
            }
            if (listener != null)
            {
                listener.Close();
            }
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// TCP client: opens connections to a server.
    /// </summary>
    public class TCPClientManager
    {
        private static readonly TCPClientManager s_Single = new TCPClientManager();
        public static TCPClientManager Single
        {
            get { return s_Single; }
        }

        /// <summary>
        /// Connects asynchronously to ip:port. The callback runs on a worker thread with the new
        /// connection (not yet receiving) and a null error, or with null and the reason.
        /// </summary>
        public void ConnectTo(string ip, int port, Action<ConnectInfo, string> callback)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                socket.BeginConnect(new IPEndPoint(IPAddress.Parse(ip), port), ar =>
                {
                    ConnectInfo info = null;
                    string error = null;
                    try
                    {
                        socket.EndConnect(ar);
                        info = new ConnectInfo(socket);
                    }
                    catch (Exception ex)
                    {
                        socket.Close();
                        error = ex.Message;
                    }
                    if (callback != null)
                    {
                        callback(info, error);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                socket.Close();
                if (callback != null)
                {
                    callback(null, ex.Message);
                }
            }
        }
    }
}

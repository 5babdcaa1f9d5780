// Stand-in for the outside SocketLib assembly (SocketLib.SocketAPI, a device-socket library that
// no package serves), linked into 005 LanraBex.DataTest only. Only the members 005 calls.
// Listening, connecting, closing, receiving and sending are done with .NET sockets. What the real
// library reads from the device (model, MAC, COM number, DI/DO switches) is not known here: those
// calls answer "nothing known" (0, empty, no switch, write refused).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SocketLib
{
    /// <summary>收到一个连接（被动或主动）</summary>
    public delegate void OnAccept(int ConnectID);

    /// <summary>连接关闭</summary>
    public delegate void OnConnectClose(int ConnectID);

    /// <summary>异常</summary>
    public delegate void OnError(int SocketID, int ErrorCode);

    /// <summary>设备开关变化</summary>
    public delegate void OnSwitchChange(int ConnectID, int PortNum, int Value);

    public static class SocketAPI
    {
        private class Connection
        {
            public Socket Sock;
            /// <summary>1 = accepted (passive), 2 = opened (active)</summary>
            public int Type;
        }

        private static readonly object s_Lock = new object();
        private static readonly Dictionary<int, Connection> s_Connections = new Dictionary<int, Connection>();
        private static readonly List<Socket> s_Listeners = new List<Socket>();
        private static int s_NextID = 0;
        private static bool s_UseSocket;

        private static OnAccept s_OnAccept;
        private static OnConnectClose s_OnConnectClose;
        private static OnError s_OnError;
        private static OnSwitchChange s_OnSwitchChange;

        /// <summary>
        /// Registers the callbacks. The fourth and fifth callbacks are not used by the callers (they pass null).
        /// </summary>
        public static void SetCallback(OnAccept onAccept, OnConnectClose onConnectClose, OnError onError, Delegate callback4, Delegate callback5, OnSwitchChange onSwitchChange)
        {
            s_OnAccept = onAccept;
            s_OnConnectClose = onConnectClose;
            s_OnError = onError;
            s_OnSwitchChange = onSwitchChange;
        }

        /// <summary>Connection mode flag of the real library; stored only.</summary>
        public static void SetSocket(bool useSocket)
        {
            s_UseSocket = useSocket;
        }

        public static bool StartListen(string ip, int port)
        {
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(new IPEndPoint(IPAddress.Parse(ip), port));
                listener.Listen(100);
            }
            catch (Exception)
            {
                listener.Close();
                return false;
            }
            lock (s_Lock)
            {
                s_Listeners.Add(listener);
            }
            Thread thread = new Thread(() =>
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
                        break;
                    }
                    int id = AddConnection(client, 1);
                    s_OnAccept?.Invoke(id);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public static void StopListen()
        {
            List<Socket> listeners;
            lock (s_Lock)
            {
                listeners = new List<Socket>(s_Listeners);
                s_Listeners.Clear();
            }
            foreach (Socket listener in listeners)
            {
                listener.Close();
            }
        }

        public static bool OpenConnect(string ip, int port, string localIP, int localPort)
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                sock.Bind(new IPEndPoint(IPAddress.Parse(localIP), localPort));
                sock.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            }
            catch (Exception)
            {
                sock.Close();
                return false;
            }
            int id = AddConnection(sock, 2);
            s_OnAccept?.Invoke(id);
            return true;
        }

        public static void CloseConnect(int connectID)
        {
            Connection conn;
            lock (s_Lock)
            {
                if (!s_Connections.TryGetValue(connectID, out conn))
                {
                    return;
                }
                s_Connections.Remove(connectID);
            }
            try
            {
                conn.Sock.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            conn.Sock.Close();
            s_OnConnectClose?.Invoke(connectID);
        }

        /// <summary>
        /// Reads what has arrived, waiting at most timeout ms. Returns the byte count, 0 when nothing
        /// arrived, -1 for an unknown or closed connection (the peer closing ends the connection).
        /// </summary>
        public static int ReceiveData(int connectID, byte[] buffer, int length, int timeout)
        {
            Socket sock = GetSocket(connectID);
            if (sock == null)
            {
                return -1;
            }
            try
            {
                if (!sock.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    return 0;
                }
                int count = sock.Receive(buffer, 0, length, SocketFlags.None);
                if (count == 0)
                {
                    CloseConnect(connectID);
                    return -1;
                }
                return count;
            }
            catch (Exception)
            {
                CloseConnect(connectID);
                return -1;
            }
        }

        /// <summary>
        /// Sends data to the device's serial port. The device framing is not known here: the bytes
        /// go as they are on the connection. Returns the byte count sent, -1 on failure.
        /// </summary>
        public static int SendToCOM(int connectID, int com, byte[] data, int length)
        {
            Socket sock = GetSocket(connectID);
            if (sock == null)
            {
                return -1;
            }
            try
            {
                return sock.Send(data, 0, length, SocketFlags.None);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>1 = passive, 2 = active, 0 = unknown id</summary>
        public static int GetConnectIDType(int connectID)
        {
            lock (s_Lock)
            {
                Connection conn;
                return s_Connections.TryGetValue(connectID, out conn) ? conn.Type : 0;
            }
        }

        /// <summary>IPv4 address as a number, first octet in the high byte; 0 if unknown.</summary>
        public static uint GetLocalIP(int connectID)
        {
            return ToUInt(GetEndPoint(connectID, true));
        }

        public static int GetLocalPort(int connectID)
        {
            IPEndPoint end = GetEndPoint(connectID, true);
            return end == null ? 0 : end.Port;
        }

        public static uint GetPeerIP(int connectID)
        {
            return ToUInt(GetEndPoint(connectID, false));
        }

        public static int GetPeerPort(int connectID)
        {
            IPEndPoint end = GetEndPoint(connectID, false);
            return end == null ? 0 : end.Port;
        }

        /// <summary>Device MAC: not known here, 0 bytes.</summary>
        public static int GetMAC(int connectID, byte[] mac, int length)
        {
            return 0;
        }

        /// <summary>Device model id: not known here, 0.</summary>
        public static int GetModel(int connectID)
        {
            return 0;
        }

        /// <summary>Model name from the library's own table: not known here, left empty.</summary>
        public static void GetModelString(uint modelID, StringBuilder name, int size)
        {
        }

        /// <summary>Device serial port number: not known here, 0.</summary>
        public static short GetCOM(int connectID)
        {
            return 0;
        }

        /// <summary>0 = DO, 1 = DI, -1 = no such switch (none known here).</summary>
        public static int GetSwitchDirection(int connectID, int portNum)
        {
            return -1;
        }

        /// <summary>No switch known here: -1.</summary>
        public static int GetSwitchValue(int connectID, int portNum)
        {
            return -1;
        }

        /// <summary>No switch known here: the write is refused.</summary>
        public static bool SetSwitchValue(int connectID, int portNum, int value)
        {
            return false;
        }

        private static int AddConnection(Socket sock, int type)
        {
            lock (s_Lock)
            {
                int id = ++s_NextID;
                s_Connections.Add(id, new Connection() { Sock = sock, Type = type });
                return id;
            }
        }

        private static Socket GetSocket(int connectID)
        {
            lock (s_Lock)
            {
                Connection conn;
                return s_Connections.TryGetValue(connectID, out conn) ? conn.Sock : null;
            }
        }

        private static IPEndPoint GetEndPoint(int connectID, bool local)
        {
            Socket sock = GetSocket(connectID);
            if (sock == null)
            {
                return null;
            }
            try
            {
                return (IPEndPoint)(local ? sock.LocalEndPoint : sock.RemoteEndPoint);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static uint ToUInt(IPEndPoint end)
        {
            if (end == null)
            {
                return 0;
            }
            byte[] b = end.Address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}

/*
 * Keeps one process-wide registry of TCP connections to LanraBex servers and drives login, logout,
 * config upload and connection loss over them. Two maps are shared: ServerInfo to VComm records
 * servers that are logged in or awaiting login, and VComm to LanraBexServerTcpCommunication
 * records live connections that can send and receive. A server is usable only when both lookups
 * succeed in turn. Connect opens sockets on a background thread and hands the result to a
 * callback, which LoginServer and GetCommunication use to send requests and then fill in the
 * server map. Incoming bytes and lost connections from each VComm come back through
 * comm_ReceiveData and comm_LostConnected, which update the two maps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanraBex.Comm;
using System.Threading;
using LanraBex.Message;
using System.Windows;
using LanraBex.Helper;
using System.Xml.Linq;

namespace LanraBex.Message
{
    /// <summary>
    /// Lazily created singleton; the constructor is private, so Singleton is the only way to reach
    /// an instance.
    /// </summary>
    public class ServerCommunicationManager
    {
        public static ServerCommunicationManager Singleton
        {
            get { return Nested.Singleton; }
        }

        class Nested
        {
            /// <summary>
            /// The runtime runs Nested's type initialiser once, when Singleton is first read, so
            /// the single instance is created lazily without explicit locking.
            /// </summary>
            public static readonly ServerCommunicationManager Singleton = new ServerCommunicationManager();  
        }

        /// <summary>
        /// 请求登录事件
        /// </summary>
        public event Action<ServerInfo, KeyValuePair<string, string>> StartLogin; 
        /// <summary>
        /// 服务器登录成功事件
        /// </summary>
        public event Action<LanraBexServerTcpCommunication> Logined;
        /// <summary>
        /// 失去服务器连接事件
        /// </summary>
        public event Action<ServerInfo, LanraBexServerTcpCommunication> LostConnected;

        /// <summary>
        /// VComm通讯对象列表
        /// </summary>
        private Dictionary<LanraBex.Comm.VComm, LanraBexServerTcpCommunication> m_CommunicationList = new Dictionary<LanraBex.Comm.VComm, LanraBexServerTcpCommunication>();
        /// <summary>
        /// 一台服务器连接一个通讯连接列表（已经连接服务器列表）
        /// </summary>
        private Dictionary<ServerInfo, LanraBex.Comm.VComm> m_ServerConntecedList = new Dictionary<ServerInfo, LanraBex.Comm.VComm>();
        /// <summary>
        /// 发送数据到服务器后的回调
        /// </summary>
        private static SendBagCallback m_SendDataCallback;
        /// <summary>
        /// 本地客户端窗口句柄，用于绑定通讯关系
        /// </summary>
        public readonly long ClientWindowHandler = Int64.MinValue;
        /// <summary>
        /// 本地客户端窗口唯一标识，用于绑定通讯关系
        /// </summary>
        public readonly Guid ClientWindowIdentify;

        private ServerCommunicationManager()
        {
            // Despite the field name, the value is the current process handle as a 64-bit number;
            // it and ClientWindowIdentify are sent in login and logout requests to identify this
            // client.
            ClientWindowHandler = Process.GetCurrentProcess().Handle.ToInt64();
            // Generated once per process, since the singleton is built only once.
            ClientWindowIdentify = Guid.NewGuid();
        }

        /// <summary>
        /// 连接服务器
        /// </summary> 
        /// <param name="action">成功时，返回服务器通讯对象和通讯底层对象，若服务器已连接则返回已经连接的</param>
        private void Connect(ServerInfo serverInfo, Action<LanraBexServerTcpCommunication, LanraBex.Comm.VComm> action)
        {
            // The try covers only creating and starting the thread; if that throws, the callback
            // gets null for both arguments.
            try
            {
                Thread thread = new Thread(() =>
                {
                    // Stays null when the socket cannot be opened; the callback then receives a
                    // null communicator but still gets the new, unconnected VComm as comm.
                    LanraBexServerTcpCommunication serverCommunicator = null;
                    LanraBex.Comm.VComm comm;
                    // A server with no entry gets a brand-new connection. An entry can exist
                    // without a registered communicator, such as the placeholder VComm that
                    // StartLoginServer adds or a VComm that comm_LostConnected dropped; that case
                    // goes to the else branch.
                    if (!m_ServerConntecedList.TryGetValue(serverInfo, out comm))
                    {
                        #region 连接服务器
                        comm = new LanraBex.Comm.VComm();
                        if (comm.Connection(serverInfo.ServerIP, serverInfo.Port))
                        {
                            // Handlers are attached only after a successful connect, so this
                            // manager sees the connection's incoming bytes and disconnects.
                            comm.ReceiveData += comm_ReceiveData;
                            comm.LostConnected += comm_LostConnected;
                            serverCommunicator = new LanraBexServerTcpCommunication(comm, serverInfo);
                            lock (m_CommunicationList)
                            {
                                if (!m_CommunicationList.ContainsKey(comm))
                                {
                                    m_CommunicationList.Add(comm, serverCommunicator);
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region 复用服务器
                        // Reuses the communicator when the mapped VComm is still registered;
                        // otherwise opens a fresh VComm and leaves the stale one in the server map
                        // for the caller to replace. Example: after StartLoginServer maps a server
                        // to an empty VComm, this lookup fails and a real connection is made here.
                        if (!m_CommunicationList.TryGetValue(comm, out serverCommunicator))
                        {
                            comm = new LanraBex.Comm.VComm();
                            if (comm.Connection(serverInfo.ServerIP, serverInfo.Port))
                            {
                                comm.ReceiveData += comm_ReceiveData;
                                comm.LostConnected += comm_LostConnected;
                                serverCommunicator = new LanraBexServerTcpCommunication(comm, serverInfo);
                                lock (m_CommunicationList)
                                {
                                    if (!m_CommunicationList.ContainsKey(comm))
                                    {
                                        m_CommunicationList.Add(comm, serverCommunicator);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    // Runs on the background thread, not the UI thread; callers that need the UI
                    // marshal through ApplicationDispatcher themselves.
                    if (action != null)
                    {
                        action(serverCommunicator, comm);
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
            catch
            {
                if (action != null)
                {
                    action(null, null);
                }
            }
        }

        /// <summary>
        /// 请求登陆服务器（显示登录界面 --》显示对话框）
        /// </summary>
        /// <param name="serverInfo">服务器信息</param>
        public bool StartLoginServer(ServerInfo serverInfo, string userName, string password)
        {
            // Checking and adding under one lock keeps two concurrent calls for the same server
            // from both raising StartLogin.
            lock (m_ServerConntecedList)
            {
                if (!m_ServerConntecedList.ContainsKey(serverInfo))
                {
                    if (StartLogin != null)
                    {
                        // Reserves the server with an unconnected placeholder VComm so repeat
                        // requests return false while login is pending; LoginServer later
                        // overwrites it with the real connection. With no StartLogin subscriber
                        // nothing is reserved, yet true is still returned.
                        m_ServerConntecedList.Add(serverInfo, new LanraBex.Comm.VComm());
                        StartLogin(serverInfo, new KeyValuePair<string, string>(userName, password));
                    }
                    return true;
                }
            }
            // False means the server is already mapped, either logged in or with a login pending.
            return false;
        }
        /// <summary>
        /// 登陆到服务器
        /// </summary>
        /// <param name="action">整体流程完成（无论成功或失败-除去NoResponse等消息），第1个参数表示远程服务器是否有回应（就是能否和服务器通讯），第2个参数表示与服务器通讯是否成功</param>
        public void LoginServer(ServerInfo serverInfo, string userName, string password, Action<bool, ResponseResult> action)
        {
            // Connect reuses an existing registered communicator, so a second login to a connected
            // server sends a new request over the same socket.
            Singleton.Connect(serverInfo, (communicator, comm) =>//请求连接远程服务器
            {
                //连接通讯
                if (communicator != null)//与服务器通讯成功
                {
                    // The request is built and sent through ApplicationDispatcher instead of on
                    // Connect's background thread.
                    ApplicationDispatcher.BeginInvoke(new Action(() =>
                    {
                        LanraBexMessageBag sendBag = new LanraBexMessageBag((uint)MessageType.LoginHostRequested);//发送登陆到服务器的请求
                        // Field order is handle, client Guid, user name, password; LogoutServer
                        // sends the same order.
                        sendBag.MessageData.Add(ClientWindowHandler);
                        sendBag.MessageData.Add(ClientWindowIdentify);
                        sendBag.MessageData.Add(userName);
                        sendBag.MessageData.Add(password);
                        communicator.SendMessageBag(sendBag, (communication, rndMsg, sndMsg) =>//发送成功后的回调
                        {
                            bool isLogined = rndMsg.Head.ErrorCode == ResponseResult.Success;//服务器将会返回回答结果
                            //触发登陆事件（无论如何都需要触发，否则上层会充满不可预知的消息）
                            if (action != null)
                            {
                                // The caller learns the outcome before the maps and the Logined
                                // event are updated.
                                action(true, rndMsg.Head.ErrorCode);
                            }
                            //回复登陆到服务器消息
                            if (isLogined)
                            {
                                communicator.LoginInfo = new KeyValuePair<string, string>(userName, password);
                                lock (m_ServerConntecedList)
                                {
                                    if (!m_ServerConntecedList.ContainsKey(serverInfo))
                                    {
                                        // Replaces the StartLoginServer placeholder, or adds the
                                        // entry if none, so GetCommunication and LogoutServer can
                                        // now find this connection.
                                        m_ServerConntecedList.Add(serverInfo, comm);
                                    }
                                    else
                                    {
                                        m_ServerConntecedList[serverInfo] = comm;
                                    }
                                }
                                //触发登陆到远程服务器回答结束处理事件
                                if (Logined != null)
                                {
                                    Logined(communication);
                                }
                            }
                            else
                            {
                                // Marking the communicator logged out makes comm_LostConnected
                                // remove the server entry whose IP and port match comm, freeing
                                // the server for another StartLoginServer call; it also raises
                                // LostConnected and drops comm from the connection map.
                                communicator.IsLogOut = true;
                                comm_LostConnected(comm);
                            }
                        }, 100000);
                    }));
                }
                else//无法连接服务器
                {
                    if (action != null)
                    {
                        // Connection failure reports that the server gave no answer, with FAILED;
                        // neither map is changed here.
                        action(false, ResponseResult.FAILED);
                    }
                }
            });
        }

        /// <summary>
        /// 请求退出服务器
        /// </summary>
        /// <param name="action">结果回调</param>
        public bool LogoutServer(ServerInfo serverInfo, string userName, string password, Action<bool, ResponseResult> action)
        {
            LanraBexServerTcpCommunication communicator;
            // Both maps are locked in the same order used by UploadConfigFile and
            // GetCommunication(ServerInfo): server map first, then connection map.
            lock (m_ServerConntecedList)
            {
                LanraBex.Comm.VComm comm;
                // A server that is not mapped is ignored: action is not called and true is still
                // returned.
                if (m_ServerConntecedList.TryGetValue(serverInfo, out comm))
                {
                    lock (m_CommunicationList)
                    {
                        if (m_CommunicationList.TryGetValue(comm, out communicator))
                        {
                            LanraBexMessageBag sendBag = new LanraBexMessageBag((uint)MessageType.LogoutHostRequested);
                            sendBag.MessageData.Add(ClientWindowHandler);
                            sendBag.MessageData.Add(ClientWindowIdentify);
                            sendBag.MessageData.Add(userName);
                            sendBag.MessageData.Add(password);
                            communicator.SendMessageBag(sendBag, (communication, rndMsg, sndMsg) =>
                            {
                                bool isLogout = rndMsg.Head.ErrorCode == ResponseResult.Success;
                                if (isLogout)
                                {
                                    // Set before disconnecting so that, if comm_LostConnected runs
                                    // for this comm, it removes the server entry instead of
                                    // keeping it.
                                    communication.IsLogOut = true;
                                    LanraBexMessageBag bag = new LanraBexMessageBag((uint)MessageType.UnboundRequested);
                                    // The unbind request is sent with no callback, then the socket
                                    // is closed.
                                    communication.SendMessageBag(bag, null, 100000);
                                    comm.DisConnection();
                                }
                                if (action != null)
                                {
                                    action(isLogout, rndMsg.Head.ErrorCode);
                                }
                            }, 100000);
                        }
                        else
                        {
                            // The server is mapped to a VComm with no communicator, such as the
                            // StartLoginServer placeholder or a dropped connection, so the entry
                            // is simply removed and reported both as lost and as a successful
                            // logout.
                            m_ServerConntecedList.Remove(serverInfo);
                            if (LostConnected != null)
                            {
                                LostConnected(serverInfo, null);
                            }
                            if (action != null)
                            {
                                action(true, ResponseResult.Success);
                            }
                        }
                    }
                }
            }

            // True in every case; the real outcome arrives through action.
            return true;
        }

        /// <summary>
        /// 上传配置文件
        /// </summary>
        public bool UploadConfigFile(ServerInfo serverInfo)
        {
            string errMsg = "";
            try
            {
                // Preset so that falling through a failed lookup logs this message; it is replaced
                // when the file is missing or an exception is caught.
                errMsg = "找不到服务器通讯对象，可能连接已断开";
                lock (m_ServerConntecedList)
                {
                    LanraBex.Comm.VComm comm;
                    if (m_ServerConntecedList.TryGetValue(serverInfo, out comm))
                    {
                        lock (m_CommunicationList)
                        {
                            LanraBexServerTcpCommunication communicator;
                            if (m_CommunicationList.TryGetValue(comm, out communicator))
                            {
                                string fullName = AppDomain.CurrentDomain.BaseDirectory + @"data.xml";
                                if (File.Exists(fullName))
                                {
                                    // The whole file is read into memory and sent as one message,
                                    // with both locks held during the read and the send.
                                    using (FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + @"data.xml", FileMode.Open, FileAccess.Read))
                                    {
                                        BinaryReader br = new BinaryReader(fs);
                                        byte[] contentBin = new byte[fs.Length];
                                        br.Read(contentBin, 0, contentBin.Length);
                                        br.Close();
                                        LanraBexMessageBag mb = new LanraBexMessageBag((uint)MessageType.UploadResourceFileRequested);//上传配置文件请求
                                        mb.MessageData.Add("data.xml");
                                        // Payload is file name, byte count, then the bytes; for a
                                        // 2048-byte data.xml that is "data.xml", 2048 and a
                                        // 2048-byte array.
                                        mb.MessageData.Add(contentBin.Length);
                                        mb.MessageData.Add(contentBin);
                                        communicator.SendMessageBag(mb, (communication, rndMsg, sndMsg) =>//发送成功后的回调
                                        {
                                            // Only a failed response is logged; the true returned
                                            // below does not wait for the server's answer.
                                            if (rndMsg.Head.ErrorCode != ResponseResult.Success)
                                            {
                                                LanraBex.Helper.TestHelper.WriteLog("配置文件上传失败，原因：" + WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode));
                                            }
                                        }, 100000);
                                        // Returning here skips the log at the end even though
                                        // errMsg still holds the preset text.
                                        return true;
                                    }
                                }
                                else
                                {
                                    errMsg = "配置文件不存在!";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
            }
            if (errMsg != "")
            {
                LanraBex.Helper.TestHelper.WriteLog(errMsg);
            }
            // Reached on every path except a sent upload.
            return false;
        }

        /// <summary>
        /// 获取已经登陆服务器的列表
        /// </summary>
        public List<ServerInfo> GetLoginedServer()
        {
            lock (m_ServerConntecedList)
            {
                // A copy taken under the lock, so callers can enumerate it while the map changes;
                // it includes servers whose login is still pending from StartLoginServer.
                List<ServerInfo> list = m_ServerConntecedList.Keys.ToList();
                return list;
            }
        }
        /// <summary>
        /// 获取已经连接服务器通讯列表
        /// </summary>
        public List<LanraBexServerTcpCommunication> GetServerCommunitions()
        {
            // Includes every registered communicator, also the local-service connection made by
            // GetCommunication(Action).
            var collection = m_CommunicationList.Values.ToList();
            return collection;
        }
        /// <summary>
        /// 根据服务器信息获取与其通讯的通讯对象
        /// </summary>
        public LanraBexServerTcpCommunication GetCommunication(ServerInfo info)
        {
            // Null when the server is unmapped or mapped to a VComm without a communicator, such
            // as a pending-login placeholder or a dropped connection.
            LanraBexServerTcpCommunication communication = null;
            lock (m_ServerConntecedList)
            {
                if (m_ServerConntecedList.ContainsKey(info))
                {
                    lock (m_CommunicationList)
                    {
                        m_CommunicationList.TryGetValue(m_ServerConntecedList[info], out communication);
                    }
                }
            }
            return communication;
        }
       

        /// <summary>
        /// 本机服务（工具连接端口）配置文件
        /// </summary>
        private static readonly string s_ServerConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ServerConfig.xml");
        /// <summary>
        /// 本机服务信息
        /// </summary>
        private ServerInfo m_LocalServerInfo;

        /// <summary>
        /// 初始化：按配置的工具连接端口连接本机服务
        /// </summary>
        public void Init()
        {
            LoadServerConfig();
            // The cast selects the Action overload, since a bare null would match both
            // GetCommunication overloads; with a null action this only connects to the local
            // service if needed.
            GetCommunication((Action<LanraBexServerTcpCommunication>)null);
        }

        /// <summary>
        /// 读取本机服务配置的工具连接端口（无配置时为ServerInfo的默认端口）
        /// </summary>
        private void LoadServerConfig()
        {
            // Loopback address and ServerInfo's default port are used when the file is missing,
            // unreadable or has no integer Port element.
            ServerInfo serverInfo = new ServerInfo();
            serverInfo.ServerIP = "127.0.0.1";
            try
            {
                if (File.Exists(s_ServerConfigFile))
                {
                    // Example: a root whose Port child holds 9000 sets Port to 9000, while a Port
                    // of "abc" keeps the default.
                    XElement root = XElement.Load(s_ServerConfigFile);
                    XElement portElement = root.Element("Port");
                    int port;
                    if (portElement != null && int.TryParse(portElement.Value, out port))
                    {
                        serverInfo.Port = port;
                    }
                }
            }
            catch
            {
                TestHelper.WriteLog(string.Format("读取服务配置文件失败：{0}", s_ServerConfigFile));
            }
            // Always assigned, even after a read error, so m_LocalServerInfo is non-null
            // afterwards.
            m_LocalServerInfo = serverInfo;
        }

        /// <summary>
        /// 获取与本机服务的通讯对象，未连接时先连接
        /// </summary>
        /// <param name="action">在界面线程上回调，连接失败时为null</param>
        public void GetCommunication(Action<LanraBexServerTcpCommunication> action)
        {
            // Lets callers use this before Init has loaded the config.
            if (m_LocalServerInfo == null)
            {
                LoadServerConfig();
            }
            ServerInfo serverInfo = m_LocalServerInfo;
            LanraBexServerTcpCommunication communication = GetCommunication(serverInfo);
            // An existing connection is handed back synchronously on the caller's thread; only the
            // connect path below invokes action through ApplicationDispatcher.
            if (communication != null)
            {
                if (action != null)
                {
                    action(communication);
                }
                return;
            }
            Connect(serverInfo, (communicator, comm) =>
            {
                if (communicator != null)
                {
                    lock (m_ServerConntecedList)
                    {
                        // The indexer both adds a new entry and replaces a stale VComm left in the
                        // map after a dropped connection.
                        m_ServerConntecedList[serverInfo] = comm;
                    }
                }
                if (action != null)
                {
                    // Called with null when connecting failed, so the caller always gets an
                    // answer.
                    ApplicationDispatcher.BeginInvoke(() => action(communicator));
                }
            });
        }

        /// <summary>
        /// 保存本机服务的工具连接端口，下次连接时使用
        /// </summary>
        public void SaveServerConfig(int port)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_ServerConfigFile));
                // Writes a ServerConfig root with one Port child, the shape LoadServerConfig
                // reads; the Config folder is created first if missing.
                new XElement("ServerConfig", new XElement("Port", port)).Save(s_ServerConfigFile);
            }
            catch
            {
                TestHelper.WriteLog(string.Format("保存服务配置文件失败：{0}", s_ServerConfigFile));
            }
            // The in-memory port changes even if saving failed; nothing is disconnected when the
            // config was never loaded or the port is unchanged.
            if (m_LocalServerInfo != null && m_LocalServerInfo.Port != port)
            {
                //端口改变后断开旧连接，下次按新端口连接
                LanraBex.Comm.VComm comm;
                lock (m_ServerConntecedList)
                {
                    // Looked up and removed while m_LocalServerInfo still holds the old port,
                    // before the key object itself is changed below.
                    m_ServerConntecedList.TryGetValue(m_LocalServerInfo, out comm);
                    m_ServerConntecedList.Remove(m_LocalServerInfo);
                }
                m_LocalServerInfo.Port = port;
                if (comm != null)
                {
                    // Disconnects outside the lock; the next GetCommunication(Action) finds no
                    // entry and connects on the new port.
                    comm.DisConnection();
                }
            }
        }

        /// <summary>
        /// 失去远程服务器的连接响应
        /// </summary>
        private void comm_LostConnected(LanraBex.Comm.VComm comm)
        {
            LanraBexServerTcpCommunication communication = null;
            lock (m_CommunicationList)
            {
                m_CommunicationList.TryGetValue(comm, out communication);
            }
            // Only connections marked logged out lose their server entry; after an unexpected drop
            // the entry stays, so the server still appears in GetLoginedServer and the next
            // Connect opens a fresh VComm for it.
            if (communication != null && communication.IsLogOut)
            {
                lock (m_ServerConntecedList)
                {
                    foreach (var info in m_ServerConntecedList.Keys)
                    {
                        // Matched by IP and port rather than by VComm reference.
                        if (info.ServerIP == comm.ServerIP && info.Port == comm.Port)
                        {
                            m_ServerConntecedList.Remove(info);
                            // Breaking right after Remove stops the enumeration before the changed
                            // dictionary is read again.
                            break;
                        }
                    }
                }
            }
            if (LostConnected != null)
            {
                if (communication != null)
                {
                    LostConnected(communication.ServerInfo, communication);
                }
                else
                {
                    // Without a communicator, the server is found by VComm reference; if no entry
                    // maps to comm, no event is raised.
                    ServerInfo serverInfo = null;
                    foreach (var info in m_ServerConntecedList.Keys)
                    {
                        if (m_ServerConntecedList[info] == comm)
                        {
                            serverInfo = info;
                            break;
                        }
                    }
                    if (serverInfo != null)
                    {
                        LostConnected(serverInfo, null);
                    }
                }
            }
            lock (m_CommunicationList)
            {
                // Removed last, so the lookups above could still find the communicator; afterwards
                // GetCommunication returns null for this server.
                m_CommunicationList.Remove(comm);
            }

        }
        /// <summary>
        /// 本机VCom接收本地或者服务器发送数据响应（目前不会连接客户端程序，所以可忽略本地发送情况）
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="data"></param>
        private void comm_ReceiveData(LanraBex.Comm.VComm comm, byte[] data)
        {

            lock (m_CommunicationList)
            {
                // Bytes from a VComm that is no longer registered are dropped; otherwise its
                // communicator assembles them into message bags while the lock is held.
                if (m_CommunicationList.ContainsKey(comm))
                {
                    m_CommunicationList[comm].ComposeMessageBag(data);
                }
            }

        }
    }
}

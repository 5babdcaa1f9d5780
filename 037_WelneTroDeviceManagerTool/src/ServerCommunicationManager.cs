using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 本机TCP监听端口管理：每个端口一个 NetWorkServerCommunication，设备作为客户端连入后按MAC保存。
    /// 端口列表保存在 Config/ListenPortConfig.xml（&lt;ListenPorts&gt;&lt;Port&gt;n&lt;/Port&gt;…&lt;/ListenPorts&gt;）。
    /// </summary>
    public class ServerCommunicationManager
    {
        private static ServerCommunicationManager s_Single;

        public static ServerCommunicationManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new ServerCommunicationManager();
                }
                return s_Single;
            }
        }

        private readonly object m_ServerListLock = new object();

        /// <summary>
        /// 端口 -> 监听服务（监听失败的端口值为null）
        /// </summary>
        private Dictionary<int, NetWorkServerCommunication> m_ServerList = new Dictionary<int, NetWorkServerCommunication>();

        private ServerCommunicationManager()
        {
        }

        private static string ConfigFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ListenPortConfig.xml"); }
        }

        /// <summary>
        /// 读取保存的监听端口
        /// </summary>
        public List<int> LoadListenPorts()
        {
            List<int> result = new List<int>();
            try
            {
                if (File.Exists(ConfigFile))
                {
                    foreach (var ele in XElement.Load(ConfigFile).Elements("Port"))
                    {
                        int port;
                        if (int.TryParse(ele.Value.Trim(), out port) && port > 0 && port <= 65535 && !result.Contains(port))
                        {
                            result.Add(port);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("读取监听端口配置出错：" + ex.ToString(), true);
            }
            return result;
        }

        private bool SaveListenPorts(List<int> ports)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                new XElement("ListenPorts", ports.Select(p => new XElement("Port", p))).Save(ConfigFile);
                return true;
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("保存监听端口配置出错：" + ex.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// 启动监听：ports 为 null 时按保存的端口启动；否则停止原有监听，按新列表启动并保存。
        /// 所有端口都监听成功（且列表已保存）时返回true。
        /// </summary>
        public bool StartListenPorts(List<int> ports)
        {
            bool save = ports != null;
            if (ports == null)
            {
                ports = LoadListenPorts();
            }
            bool result = true;
            lock (m_ServerListLock)
            {
                foreach (var server in m_ServerList.Values)
                {
                    if (server != null)
                    {
                        server.Dispose();
                    }
                }
                m_ServerList = new Dictionary<int, NetWorkServerCommunication>();
                foreach (int port in ports)
                {
                    NetWorkServerCommunication server = new NetWorkServerCommunication();
                    bool ok = false;
                    try
                    {
                        ok = server.Init(port);
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("TCP端口监听失败，端口号：" + port.ToString() + " " + ex.Message, true);
                    }
                    m_ServerList[port] = ok ? server : null;
                    result &= ok;
                }
            }
            if (save)
            {
                result &= SaveListenPorts(ports);
            }
            return result;
        }

        /// <summary>
        /// 当前监听端口
        /// </summary>
        public List<int> GetListenPoints()
        {
            lock (m_ServerListLock)
            {
                return m_ServerList.Keys.ToList();
            }
        }

        /// <summary>
        /// 端口是否监听成功
        /// </summary>
        public bool GetListenStatus(int port)
        {
            lock (m_ServerListLock)
            {
                NetWorkServerCommunication server;
                return m_ServerList.TryGetValue(port, out server) && server != null;
            }
        }

        /// <summary>
        /// 所有监听端口上已连入的设备
        /// </summary>
        public List<NetDevice> SearchDevice()
        {
            List<NetDevice> result = new List<NetDevice>();
            lock (m_ServerListLock)
            {
                foreach (var server in m_ServerList.Values)
                {
                    if (server != null)
                    {
                        result.AddRange(server.SearchDevice());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 按MAC取设备连入时的连接句柄，未连入为 IntPtr.Zero
        /// </summary>
        public IntPtr GetDeviceConnectHandle(string mac)
        {
            lock (m_ServerListLock)
            {
                foreach (var server in m_ServerList.Values)
                {
                    if (server != null)
                    {
                        IntPtr handle = server.GetCommunication(mac);
                        if (handle != IntPtr.Zero)
                        {
                            return handle;
                        }
                    }
                }
            }
            return IntPtr.Zero;
        }
    }
}

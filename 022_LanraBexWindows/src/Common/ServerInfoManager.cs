using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LanraBex.Helper;
using LanraBex.Message;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 服务器地址管理类：服务器列表保存在 Config\ServerInfo.xml（ServerInfo 节点的 ServerName、ServerIP、Port 属性），
    /// 列表中的对象在程序运行期间共用，修改后调用 UpdateServerInfo 保存
    /// </summary>
    public class ServerInfoManager
    {
        public static ServerInfoManager Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }

        private readonly object m_Lock = new object();
        private List<ServerInfo> m_ServerInfoList = new List<ServerInfo>();

        private ServerInfoManager()
        {
            LoadServerInfo();
        }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        private string ConfigFile
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "Config\\ServerInfo.xml"; }
        }

        /// <summary>
        /// 获取服务器列表
        /// </summary>
        public List<ServerInfo> GetServerInfoList()
        {
            lock (m_Lock)
            {
                return new List<ServerInfo>(m_ServerInfoList);
            }
        }

        /// <summary>
        /// 添加服务器并保存
        /// </summary>
        public void AddServerInfo(ServerInfo serverInfo)
        {
            lock (m_Lock)
            {
                m_ServerInfoList.Add(serverInfo);
                SaveServerInfo();
            }
        }

        /// <summary>
        /// 删除服务器并保存
        /// </summary>
        public void DeleteServerInfo(ServerInfo serverInfo)
        {
            lock (m_Lock)
            {
                m_ServerInfoList.Remove(serverInfo);
                SaveServerInfo();
            }
        }

        /// <summary>
        /// 列表中的服务器信息已修改，保存
        /// </summary>
        public void UpdateServerInfo()
        {
            lock (m_Lock)
            {
                SaveServerInfo();
            }
        }

        /// <summary>
        /// 加载服务器列表，文件不存在或出错时为空列表
        /// </summary>
        private void LoadServerInfo()
        {
            try
            {
                if (File.Exists(ConfigFile))
                {
                    XElement root = XElement.Load(ConfigFile);
                    foreach (XElement element in root.Elements("ServerInfo"))
                    {
                        ServerInfo serverInfo = new ServerInfo();
                        serverInfo.ServerName = element.Attribute("ServerName") == null ? "" : element.Attribute("ServerName").Value;
                        serverInfo.ServerIP = element.Attribute("ServerIP") == null ? "" : element.Attribute("ServerIP").Value;
                        serverInfo.Port = element.Attribute("Port") == null ? 0 : Convert.ToInt32(element.Attribute("Port").Value);
                        m_ServerInfoList.Add(serverInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("加载服务器列表失败，原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 保存服务器列表
        /// </summary>
        private void SaveServerInfo()
        {
            try
            {
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement root = new XElement("ServerInfoList");
                foreach (ServerInfo serverInfo in m_ServerInfoList)
                {
                    XElement element = new XElement("ServerInfo");
                    element.SetAttributeValue("ServerName", serverInfo.ServerName);
                    element.SetAttributeValue("ServerIP", serverInfo.ServerIP);
                    element.SetAttributeValue("Port", serverInfo.Port);
                    root.Add(element);
                }
                doc.Add(root);

                string dir = Path.GetDirectoryName(ConfigFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                doc.Save(ConfigFile);
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("保存服务器列表失败，原因：" + ex.Message);
            }
        }

        private class Nested
        {
            public static readonly ServerInfoManager Singleton;

            static Nested()
            {
                Singleton = new ServerInfoManager();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LanraBex.Helper;
using LanraBex.Message;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 服务器地址列表管理类（登录对话框和服务器管理对话框使用），列表保存在Config\ServerInfoConfig.xml
    /// </summary>
    public class ServerInfoManager
    {
        public static ServerInfoManager Singleton
        {
            get { return Nested.Singleton; }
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
        private string ConfigFileName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ServerInfoConfig.xml"); }
        }

        /// <summary>
        /// 获取服务器地址列表（列表为新建的，其中的ServerInfo与管理类中的为同一对象）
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
        /// 服务器信息已直接修改，保存当前列表
        /// </summary>
        public void UpdateServerInfo()
        {
            lock (m_Lock)
            {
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
        /// 读取服务器列表：Config根节点下每个Server节点的Name、IP、Port属性
        /// </summary>
        private void LoadServerInfo()
        {
            try
            {
                if (File.Exists(ConfigFileName))
                {
                    XElement root = XElement.Load(ConfigFileName);
                    foreach (XElement item in root.Elements("Server"))
                    {
                        ServerInfo info = new ServerInfo();
                        info.ServerName = (string)item.Attribute("Name");
                        info.ServerIP = (string)item.Attribute("IP");
                        if (item.Attribute("Port") != null)
                        {
                            info.Port = Convert.ToInt32(item.Attribute("Port").Value);
                        }
                        m_ServerInfoList.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("读取服务器列表失败，原因：" + ex.Message);
            }
        }

        private void SaveServerInfo()
        {
            try
            {
                XDocument xDoc = new XDocument();
                xDoc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement xRoot = new XElement("Config");
                xDoc.Add(xRoot);
                foreach (ServerInfo info in m_ServerInfoList)
                {
                    XElement xEle = new XElement("Server");
                    xEle.SetAttributeValue("Name", info.ServerName);
                    xEle.SetAttributeValue("IP", info.ServerIP);
                    xEle.SetAttributeValue("Port", info.Port);
                    xRoot.Add(xEle);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFileName));
                xDoc.Save(ConfigFileName);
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

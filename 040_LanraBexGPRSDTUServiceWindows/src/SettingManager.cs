using System;
using System.IO;
using System.Xml.Linq;
using WelneTro;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 服务设置管理，读取程序目录下的 Config/SettingInfo.xml
    /// </summary>
    public class SettingManager
    {
        private static SettingManager s_Single;
        private static readonly object s_SingleLock = new object();
        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static SettingManager Single
        {
            get
            {
                lock (s_SingleLock)
                {
                    if (s_Single == null)
                    {
                        s_Single = new SettingManager();
                    }
                    return s_Single;
                }
            }
        }

        private SettingInfo m_SettingInfo = new SettingInfo();

        private SettingManager()
        {
            LoadSettingInfo();
        }

        /// <summary>
        /// 加载配置信息，文件或元素不存在时保留默认值
        /// </summary>
        private void LoadSettingInfo()
        {
            try
            {
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SettingInfo.xml");
                if (File.Exists(filePath))
                {
                    XElement xe = XElement.Load(filePath);
                    XElement xeItem = xe.Element("ListenIP");
                    if (xeItem != null)
                    {
                        m_SettingInfo.ListenIP = xeItem.Value.Trim();
                    }
                    m_SettingInfo.WSPort = ReadPort(xe, "WSPort", m_SettingInfo.WSPort);
                    m_SettingInfo.DTUPort = ReadPort(xe, "DTUPort", m_SettingInfo.DTUPort);
                    m_SettingInfo.UpgradePort = ReadPort(xe, "UpgradePort", m_SettingInfo.UpgradePort);
                    xeItem = xe.Element("UpgradeFilePath");
                    if (xeItem != null)
                    {
                        m_SettingInfo.UpgradeFilePath = xeItem.Value.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("加载服务设置信息出错，原因：" + ex.Message, true);
            }

            //升级文件目录按程序目录取完整路径
            m_SettingInfo.UpgradeFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_SettingInfo.UpgradeFilePath ?? string.Empty);
        }

        private static int ReadPort(XElement xe, string name, int defaultPort)
        {
            int port = defaultPort;
            XElement xeItem = xe.Element(name);
            if (xeItem != null && !int.TryParse(xeItem.Value.Trim(), out port))
            {
                port = defaultPort;
            }
            return port;
        }

        /// <summary>
        /// 获取配置信息（副本）
        /// </summary>
        public SettingInfo GetSettingInfo()
        {
            SettingInfo info = new SettingInfo();
            info.ListenIP = m_SettingInfo.ListenIP;
            info.WSPort = m_SettingInfo.WSPort;
            info.DTUPort = m_SettingInfo.DTUPort;
            info.UpgradePort = m_SettingInfo.UpgradePort;
            info.UpgradeFilePath = m_SettingInfo.UpgradeFilePath;
            return info;
        }
    }
}

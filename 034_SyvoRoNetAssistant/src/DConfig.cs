using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;

namespace SyvoRo.NetAssistant
{
    // 网络助手的设置，保存在程序目录的NetConfig.xml
    public class DConfig : INotifyPropertyChanged
    {
        private ProtocolType m_ProtocolType;
        private string m_UDPRemoteIP;
        private int m_UDPRemotePort;

        /// <summary>
        /// 协议类型
        /// </summary>
        public ProtocolType ProtocolType
        {
            get { return m_ProtocolType; }
            set { m_ProtocolType = value; OnPropertyChanged("ProtocolType"); }
        }
        /// <summary>
        /// UDP目标IP
        /// </summary>
        public string UDPRemoteIP
        {
            get { return m_UDPRemoteIP; }
            set { m_UDPRemoteIP = value; OnPropertyChanged("UDPRemoteIP"); }
        }
        /// <summary>
        /// UDP目标端口
        /// </summary>
        public int UDPRemotePort
        {
            get { return m_UDPRemotePort; }
            set { m_UDPRemotePort = value; OnPropertyChanged("UDPRemotePort"); }
        }

        public DConfig()
        {
            // 先设默认值，文件里缺少或解析不了的项保留默认值
            ProtocolType = ProtocolType.UDP;
            UDPRemoteIP = "127.0.0.1";
            UDPRemotePort = 8080;

            ReadConfig();
        }

        private static string ConfigPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetConfig.xml"); }
        }

        private void ReadConfig()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    XElement x;
                    using (XmlReader reader = XmlReader.Create(ConfigPath, settings))
                    {
                        x = XDocument.Load(reader).Root;
                    }
                    if (x != null)
                    {
                        ProtocolType type;
                        XElement x1 = x.Element("ProtocolType");
                        if (x1 != null && Enum.TryParse(x1.Value, out type))
                        {
                            ProtocolType = type;
                        }
                        XElement x2 = x.Element("UDPRemoteIP");
                        if (x2 != null)
                        {
                            UDPRemoteIP = x2.Value;
                        }
                        int port;
                        XElement x3 = x.Element("UDPRemotePort");
                        if (x3 != null && int.TryParse(x3.Value, out port))
                        {
                            UDPRemotePort = port;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void WriteConfig()
        {
            try
            {
                XElement x = new XElement("Config",
                    new XElement("ProtocolType", ProtocolType),
                    new XElement("UDPRemoteIP", UDPRemoteIP ?? ""),
                    new XElement("UDPRemotePort", UDPRemotePort));
                x.Save(ConfigPath);
            }
            catch
            {
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}

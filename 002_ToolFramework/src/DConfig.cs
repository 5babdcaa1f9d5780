using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using LanraBex.Windows.Controls.Editor;

namespace Tool.Framework
{
    // 收发界面的设置，保存在程序目录的TransceiverConfig.xml
    public class DConfig : INotifyPropertyChanged
    {
        private bool m_IsAutoSend;
        private int m_AutoSendInterval;
        private bool m_IsSendASCII;
        private bool m_IsReceiveASCII;
        private bool m_IsAutoNewLine;
        private bool m_IsShowDateTime;
        private bool m_IsShowSend;
        private bool m_IsAutoCRC;
        private bool m_IsCRC16;
        private bool m_IsCRC32;
        private bool m_IsAutoScroll;
        private bool m_IsTopMost;
        private SendMode m_SendMode;

        /// <summary>
        /// 自动发送
        /// </summary>
        public bool IsAutoSend
        {
            get { return m_IsAutoSend; }
            set { m_IsAutoSend = value; OnPropertyChanged("IsAutoSend"); }
        }
        /// <summary>
        /// 自动发送间隔（毫秒）
        /// </summary>
        public int AutoSendInterval
        {
            get { return m_AutoSendInterval; }
            set { m_AutoSendInterval = value; OnPropertyChanged("AutoSendInterval"); }
        }
        /// <summary>
        /// 发送内容按ASCII解析（否则按十六进制）
        /// </summary>
        public bool IsSendASCII
        {
            get { return m_IsSendASCII; }
            set { m_IsSendASCII = value; OnPropertyChanged("IsSendASCII"); }
        }
        /// <summary>
        /// 接收内容按ASCII显示（否则按十六进制）
        /// </summary>
        public bool IsReceiveASCII
        {
            get { return m_IsReceiveASCII; }
            set { m_IsReceiveASCII = value; OnPropertyChanged("IsReceiveASCII"); }
        }
        /// <summary>
        /// 每条数据另起一行
        /// </summary>
        public bool IsAutoNewLine
        {
            get { return m_IsAutoNewLine; }
            set { m_IsAutoNewLine = value; OnPropertyChanged("IsAutoNewLine"); }
        }
        /// <summary>
        /// 显示时间
        /// </summary>
        public bool IsShowDateTime
        {
            get { return m_IsShowDateTime; }
            set { m_IsShowDateTime = value; OnPropertyChanged("IsShowDateTime"); }
        }
        /// <summary>
        /// 在接收区显示发送的数据
        /// </summary>
        public bool IsShowSend
        {
            get { return m_IsShowSend; }
            set { m_IsShowSend = value; OnPropertyChanged("IsShowSend"); }
        }
        /// <summary>
        /// 发送时自动加校验码
        /// </summary>
        public bool IsAutoCRC
        {
            get { return m_IsAutoCRC; }
            set { m_IsAutoCRC = value; OnPropertyChanged("IsAutoCRC"); }
        }
        /// <summary>
        /// 校验码为CRC16
        /// </summary>
        public bool IsCRC16
        {
            get { return m_IsCRC16; }
            set { m_IsCRC16 = value; OnPropertyChanged("IsCRC16"); }
        }
        /// <summary>
        /// 校验码为CRC32
        /// </summary>
        public bool IsCRC32
        {
            get { return m_IsCRC32; }
            set { m_IsCRC32 = value; OnPropertyChanged("IsCRC32"); }
        }
        /// <summary>
        /// 接收区自动滚动
        /// </summary>
        public bool IsAutoScroll
        {
            get { return m_IsAutoScroll; }
            set { m_IsAutoScroll = value; OnPropertyChanged("IsAutoScroll"); }
        }
        /// <summary>
        /// 窗口置顶
        /// </summary>
        public bool IsTopMost
        {
            get { return m_IsTopMost; }
            set { m_IsTopMost = value; OnPropertyChanged("IsTopMost"); }
        }
        /// <summary>
        /// 发送方式
        /// </summary>
        public SendMode SendMode
        {
            get { return m_SendMode; }
            set { m_SendMode = value; OnPropertyChanged("SendMode"); }
        }

        public DConfig()
        {
            // 先设默认值，文件里缺少或解析不了的项保留默认值
            IsAutoSend = false;
            AutoSendInterval = 1000;
            IsSendASCII = false;
            IsReceiveASCII = false;
            IsAutoNewLine = true;
            IsShowDateTime = true;
            IsShowSend = true;
            IsAutoCRC = false;
            IsCRC16 = true;
            IsCRC32 = false;
            IsAutoScroll = true;
            IsTopMost = false;
            SendMode = SendMode.Enter;

            ReadConfig();
        }

        private static string ConfigPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TransceiverConfig.xml"); }
        }

        private static XDocument LoadDocument(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                return XDocument.Load(reader);
            }
        }

        private static void ReadBool(XElement root, string name, Action<bool> set)
        {
            bool b;
            XElement x = root.Element(name);
            if (x != null && bool.TryParse(x.Value, out b))
            {
                set(b);
            }
        }

        private void ReadConfig()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    XElement x = LoadDocument(ConfigPath).Root;
                    if (x != null)
                    {
                        ReadBool(x, "IsAutoSend", v => IsAutoSend = v);
                        int result;
                        XElement interval = x.Element("AutoSendInterval");
                        if (interval != null && int.TryParse(interval.Value, out result) && result > 0)
                        {
                            AutoSendInterval = result;
                        }
                        ReadBool(x, "IsSendASCII", v => IsSendASCII = v);
                        ReadBool(x, "IsReceiveASCII", v => IsReceiveASCII = v);
                        ReadBool(x, "IsAutoNewLine", v => IsAutoNewLine = v);
                        ReadBool(x, "IsShowDateTime", v => IsShowDateTime = v);
                        ReadBool(x, "IsShowSend", v => IsShowSend = v);
                        ReadBool(x, "IsAutoCRC", v => IsAutoCRC = v);
                        ReadBool(x, "IsCRC16", v => IsCRC16 = v);
                        ReadBool(x, "IsCRC32", v => IsCRC32 = v);
                        ReadBool(x, "IsAutoScroll", v => IsAutoScroll = v);
                        ReadBool(x, "IsTopMost", v => IsTopMost = v);
                        XElement mode = x.Element("SendMode");
                        SendMode sendMode;
                        if (mode != null && Enum.TryParse(mode.Value, out sendMode))
                        {
                            SendMode = sendMode;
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
                    new XElement("IsAutoSend", IsAutoSend),
                    new XElement("AutoSendInterval", AutoSendInterval),
                    new XElement("IsSendASCII", IsSendASCII),
                    new XElement("IsReceiveASCII", IsReceiveASCII),
                    new XElement("IsAutoNewLine", IsAutoNewLine),
                    new XElement("IsShowDateTime", IsShowDateTime),
                    new XElement("IsShowSend", IsShowSend),
                    new XElement("IsAutoCRC", IsAutoCRC),
                    new XElement("IsCRC16", IsCRC16),
                    new XElement("IsCRC32", IsCRC32),
                    new XElement("IsAutoScroll", IsAutoScroll),
                    new XElement("IsTopMost", IsTopMost),
                    new XElement("SendMode", SendMode));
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

/*
 * Holds the identity and configuration of one device: data length, MAC and IP, model and version,
 * remote endpoint, password values, arrays of network, socket and serial port parameter objects,
 * and the key/label option lists offered for them. Only DataLength, MAC, IP, Model and Version
 * raise a change notification through the inherited OnPropertyChanged; every other member is
 * assigned silently. Two static helpers turn keepalive and registration packet text into bytes.
 * They parse the text as hex pairs when the format code is 0 and as ASCII otherwise, and return
 * null when the text cannot be converted.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LanraBex.Entity
{
    /// <summary>
    /// 设备的基类
    /// 所有配置、控制的基本信息，包括：名称、设备ID、MAC地址
    /// </summary>
    public class BaseDeviceObject : BaseNameObject
    {
        /// <summary>
        /// 数据长度
        /// </summary>
        private Int32 m_DataLength;
        /// <summary>
        /// 数据长度
        /// </summary>
        public Int32 DataLength
        {
            get { return m_DataLength; }
            set
            {
                // The field is written before the notification, so handlers that read DataLength
                // see the new value; the other notifying setters follow the same order.
                m_DataLength = value;
                OnPropertyChanged("DataLength");
            }
        }

        /// <summary>
        /// MAC地址
        /// </summary>
        private String m_MAC;
        public String MAC
        {
            get { return m_MAC; }
            set
            {
                m_MAC = value;
                OnPropertyChanged("MAC");
            }
        }
        /// <summary>
        /// IP地址
        /// </summary>
        private String m_IP;
        public String IP
        {
            get { return m_IP; }
            set
            {
                m_IP = value;
                OnPropertyChanged("IP");
            }
        }

        /// <summary>
        /// Starts as an empty string, not null, and this setter raises no change notification.
        /// </summary>
        private String m_strVerifyPassword = "";
        public String StrVerifyPassword
        {
            get { return m_strVerifyPassword; }
            set { m_strVerifyPassword = value; }
        }

        private String m_Model;
        public String Model
        {
            get { return m_Model; }
            set
            {
                m_Model = value;
                OnPropertyChanged("Model");
            }
        }

        private UInt32 m_ModelId;
        public UInt32 ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; }
        }

        private string m_Version;
        public string Version
        {
            get { return m_Version; }
            set
            {
                m_Version = value;
                OnPropertyChanged("Version");
            }
        }

        public String RemoteIP
        {
            get; 
            set;
        }

        public int RemotePort
        {
            get;
            set;
        }

        /// <summary>
        /// Integer password value, held apart from the string in StrVerifyPassword; nothing in this
        /// class keeps the two in step.
        /// </summary>
        private Int32 m_VerifyPassword;
        public Int32 VerifyPassword
        {
            get { return m_VerifyPassword; }
            set { m_VerifyPassword = value; }
        }

        /// <summary>
        /// 数据段
        /// </summary>
        private NetWorkParameters[] m_NetWorkList = new NetWorkParameters[0];
        /// <summary>
        /// The three parameter arrays start empty rather than null, so they can be iterated without
        /// a null check unless null is assigned through a setter.
        /// </summary>
        public NetWorkParameters[] NetWorkList
        {
            get { return m_NetWorkList; }
            set { m_NetWorkList = value; }
        }

        /// <summary>
        /// 数据段
        /// </summary>
        private SocketParameters[] m_SocketList = new SocketParameters[0];
        public SocketParameters[] SocketList
        {
            get { return m_SocketList; }
            set { m_SocketList = value; }
        }

        /// <summary>
        /// 数据段
        /// </summary>
        private ComParameters[] m_ComList = new ComParameters[0];
        public ComParameters[] ComList
        {
            get { return m_ComList; }
            set { m_ComList = value; }
        }


        private Boolean m_IsRemoteSetting;
        public Boolean IsRemoteSetting
        {
            get { return m_IsRemoteSetting; }
            set { m_IsRemoteSetting = value; }
        }

        /// <summary>
        /// The option lists start null and stay null until assigned; each pair holds an integer
        /// code and its display text.
        /// </summary>
        private List<KeyValuePair<int, string>> m_BaudrateList;
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return m_BaudrateList; }
            set { m_BaudrateList = value; }
        }

        private List<KeyValuePair<int, string>> m_ParityList;
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return m_ParityList; }
            set { m_ParityList = value; }
        }

        private List<KeyValuePair<int, string>> m_StopBitList;
        public List<KeyValuePair<int, string>> StopBitList
        {
            get { return m_StopBitList; }
            set { m_StopBitList = value; }
        }

        private List<KeyValuePair<int, string>> m_DataBitList;
        public List<KeyValuePair<int, string>> DataBitList
        {
            get { return m_DataBitList; }
            set { m_DataBitList = value; }
        }

        /// <summary>
        /// Public field rather than a property, so assignments raise no notification; defaults to
        /// 0.
        /// </summary>
        public int SettingType = 0;

        private List<KeyValuePair<int, string>> m_ComForwardingModeList;
        public List<KeyValuePair<int, string>> ComForwardingModeList
        {
            get { return m_ComForwardingModeList; }
            set { m_ComForwardingModeList = value; }
        }

        private List<KeyValuePair<int, string>> m_SocketWorkTypeList;
        public List<KeyValuePair<int, string>> SocketWorkTypeList
        {
            get { return m_SocketWorkTypeList; }
            set { m_SocketWorkTypeList = value; }
        }

        /// <summary>
        /// 数据段
        /// </summary>
        private MqttConfigInfo m_MqttConfig;
        /// <summary>
        /// Null until assigned; unlike the parameter arrays it gets no default instance.
        /// </summary>
        public MqttConfigInfo MqttConfig
        {
            get { return m_MqttConfig; }
            set { m_MqttConfig = value; }
        }

        /// <summary>
        /// 将心跳包根据格式转换为byte数组
        /// </summary>
        /// <param name="keepPackType">心跳包格式</param>
        /// <param name="keeplivePack">心跳包数据</param>
        /// <returns>心跳包的byte数组</returns>
        public static byte[] KeepliveToBytes(Int32 keepPackType, string keeplivePack)
        {
            // Stays null if any step throws, because the empty catch below swallows the exception
            // and this value is returned.
            byte[] retBuf = null;
            try
            {
                List<byte> tmpData = new List<byte>();
                // Format 0 means hex text. After spaces are removed, each two characters become
                // one byte, so "AA 01 FF" becomes "AA01FF" and yields 0xAA, 0x01, 0xFF. An odd
                // number of digits makes dataStr[i + 1] run past the end, and a non-hex character
                // makes Convert.ToByte throw; both land in the catch and give a null result.
                if (keepPackType == 0)
                {
                    string dataStr = keeplivePack.Replace(" ", "");
                    for (int i = 0; i < dataStr.Length; i += 2)
                    {
                        tmpData.Add(Convert.ToByte(dataStr[i].ToString() + dataStr[i + 1].ToString(), 16));
                    }
                }
                else
                {
                    // Any other format sends the text as ASCII. Encoding.ASCII turns each
                    // non-ASCII character into a single '?', while GBK uses two bytes for
                    // characters such as Chinese ones. Unequal lengths therefore reveal text that
                    // ASCII would corrupt, and the method returns null instead.
                    byte[] asciiStr = System.Text.Encoding.ASCII.GetBytes(keeplivePack);
                    byte[] gb2312Str = System.Text.Encoding.GetEncoding("GBK").GetBytes(keeplivePack);
                    if (asciiStr.Length != gb2312Str.Length)
                    {
                        return null;
                    }
                    tmpData.AddRange(asciiStr);
                }

                // An empty input string passes through either branch and gives an empty array, not
                // null.
                retBuf = tmpData.ToArray();
            }
            catch { }
            return retBuf;
        }

        /// <summary>
        /// 将注册包根据格式转换为byte数组
        /// </summary>
        /// <param name="registerPackType">注册包格式</param>
        /// <param name="registerData">注册包内容</param>
        /// <returns>注册包的byte数组</returns>
        public static byte[] RegisterToBytes(Int32 registerPackType, string registerData)
        {
            // Null input, odd-length or non-hex text, and text with multi-byte GBK characters all
            // give null rather than an exception.
            byte[] retBuf = null;
            try
            {
                List<byte> tmpData = new List<byte>();
                // Same hex rule as KeepliveToBytes, except that NUL characters at both ends are
                // trimmed first, so "01 02" followed by two NULs gives 0x01, 0x02; the ASCII
                // branch below does not trim them.
                if (registerPackType == 0)
                {
                    string dataStr = registerData.Trim(new char[] { '\0' }).Replace(" ", "");
                    for (int i = 0; i < dataStr.Length; i += 2)
                    {
                        tmpData.Add(Convert.ToByte(dataStr[i].ToString() + dataStr[i + 1].ToString(), 16));
                    }
                }
                else
                {
                    byte[] asciiStr = System.Text.Encoding.ASCII.GetBytes(registerData);
                    byte[] gb2312Str = System.Text.Encoding.GetEncoding("GBK").GetBytes(registerData);
                    if (asciiStr.Length != gb2312Str.Length)
                    {
                        return null;
                    }
                    tmpData.AddRange(asciiStr);
                }

                retBuf = tmpData.ToArray();
            }
            catch { }
            return retBuf;
        }
    }
}

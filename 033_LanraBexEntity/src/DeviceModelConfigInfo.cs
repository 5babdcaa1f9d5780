/*
 * Describes what one device model supports. This covers which options are visible or allowed, how
 * many COM ports and connections it has, the lengths of its setting and status data, and its
 * Modbus, UDP and password options. It also holds description text for network and COM parameters.
 * The class is a plain holder with no change notification and no validation, and each value comes
 * from its field initializer until a caller assigns it. Collections start empty rather than null.
 * The flags that default to true (work mode, flow control, naming, DNS and password check) stay
 * true unless explicitly switched off.
 */
using System;
using System.Collections.Generic;

namespace LanraBex.Entity
{
    /// <summary>
    /// 型番参数
    /// </summary>
    public class DeviceModelConfigInfo
    {
        /// <summary>
        /// Empty constructor; all defaults come from the field initializers below.
        /// </summary>
        public DeviceModelConfigInfo()
        {;}

        /// <summary>
        /// 型番ID
        /// </summary>
        private Int32 m_ModelId;
        public Int32 ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; }
        }

        /// <summary>
        /// Each pair is a numeric mode code and its label; the list is empty until filled.
        /// </summary>
        private List<KeyValuePair<Int32, String>> m_ComWorkModeList = new List<KeyValuePair<int, string>>();
        public List<KeyValuePair<Int32, String>> ComWorkModeList
        {
            get { return m_ComWorkModeList; }
            set { m_ComWorkModeList = value; }
        }

        /// <summary>
        /// Allowed data bit values; empty by default, so reading it before it is filled gives no
        /// choices.
        /// </summary>
        private List<Int32> m_DataBitList = new List<Int32>();
        public List<Int32> DataBitList
        {
            get { return m_DataBitList; }
            set { m_DataBitList = value; }
        }

        private Boolean m_WorkModeVisibility = true;
        public Boolean WorkModeVisibility
        {
            get { return m_WorkModeVisibility; }
            set { m_WorkModeVisibility = value; }
        }

        private Boolean m_FlowCtrlVisibility = true;
        public Boolean FlowCtrlVisibility
        {
            get { return m_FlowCtrlVisibility; }
            set { m_FlowCtrlVisibility = value; }
        }

        /// <summary>
        /// 是否有WEB密码
        /// </summary>
        private Boolean m_WebPassword;
        /// <summary>
        /// Defaults to false, unlike most other flags in this class.
        /// </summary>
        public Boolean WebPassword
        {
            get { return m_WebPassword; }
            set { m_WebPassword = value; }
        }

        /// <summary>
        /// 是否可以设置设备名
        /// </summary>
        private Boolean m_AllowSettingName = true;
        public Boolean AllowSettingName
        {
            get { return m_AllowSettingName; }
            set { m_AllowSettingName = value; }
        }

        /// <summary>
        /// 网络参数的描述文本
        /// </summary>
        private String m_NetParameterText;
        public String NetParameterText
        {
            get { return m_NetParameterText; }
            set { m_NetParameterText = value; }
        }

        /// <summary>
        /// COM口参数的描述文本
        /// </summary>
        private Dictionary<Int32, String> m_ComTextList = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by an integer; nothing here checks that the keys stay below ComCount.
        /// </summary>
        public Dictionary<Int32, String> ComTextList
        {
            get { return m_ComTextList; }
            set { m_ComTextList = value; }
        }
        
        /// <summary>
        /// Defaults to 1, as does ComCount, so an unconfigured model reports one connection and one
        /// COM port.
        /// </summary>
        private Int32 m_ConnCount = 1;
        public Int32 ConnCount
        {
            get { return m_ConnCount; }
            set { m_ConnCount = value; }
        }
        
        /// <summary>
        /// Off by default, and ModbusType below stays 0 unless set.
        /// </summary>
        private bool m_IsSupportModbus;
        public bool IsSupportModbus
        {
            get { return m_IsSupportModbus; }
            set { m_IsSupportModbus = value; }
        }

        private Int32 m_ModbusType;
        public Int32 ModbusType
        {
            get { return m_ModbusType; }
            set { m_ModbusType = value; }
        }

        private Int32 m_SettingType;
        public Int32 SettingType
        {
            get { return m_SettingType; }
            set { m_SettingType = value; }
        }

        /// <summary>
        /// Empty string rather than null, so comparisons on it need no null check.
        /// </summary>
        private String m_CustomSettingVersion = "";
        public String CustomSettingVersion
        {
            get { return m_CustomSettingVersion; }
            set { m_CustomSettingVersion = value; }
        }

        /// <summary>
        /// Both data lengths default to 0 and are not checked against any buffer here.
        /// </summary>
        private Int32 m_SettingDataLength;
        public Int32 SettingDataLength
        {
            get { return m_SettingDataLength; }
            set { m_SettingDataLength = value; }
        }

        private Int32 m_StatusDataLength;
        public Int32 StatusDataLength
        {
            get { return m_StatusDataLength; }
            set { m_StatusDataLength = value; }
        }

        private Int32 m_ComCount = 1;
        public Int32 ComCount
        {
            get { return m_ComCount; }
            set { m_ComCount = value; }
        }

        /// <summary>
        /// Empty string by default, not null.
        /// </summary>
        private string m_DeviceModelName = "";
        public string DeviceModelName
        {
            get { return m_DeviceModelName; }
            set { m_DeviceModelName = value; }
        }

        /// <summary>
        /// 是否可以设置DNS
        /// </summary>
        private Boolean m_AllowSettingDNS = true;
        public Boolean AllowSettingDNS
        {
            get { return m_AllowSettingDNS; }
            set { m_AllowSettingDNS = value; }
        }
        
        /// <summary>
        /// 是否支持UDP
        /// </summary>
        private Boolean m_IsSupportUDP;
        /// <summary>
        /// UDP and UDP multicast support are separate flags, both false by default; nothing here
        /// stops multicast from being true while UDP is false.
        /// </summary>
        public Boolean IsSupportUDP
        {
            get { return m_IsSupportUDP; }
            set { m_IsSupportUDP = value; }
        }
        /// <summary>
        /// 是否支持UDP多播
        /// </summary>
        private Boolean m_IsSupportUDPMulticast;
        public Boolean IsSupportUDPMulticast
        {
            get { return m_IsSupportUDPMulticast; }
            set { m_IsSupportUDPMulticast = value; }
        }

        private Boolean m_IsVerifyPassword = true;
        public Boolean IsVerifyPassword
        {
            get { return m_IsVerifyPassword; }
            set { m_IsVerifyPassword = value; }
        }

        /// <summary>
        /// 设备密码验证方式版本号
        /// </summary>
        private string m_VerifyPasswordVersion = "2";
        /// <summary>
        /// Stored as a string with the default "2", not as a number.
        /// </summary>
        public string VerifyPasswordVersion
        {
            get { return m_VerifyPasswordVersion; }
            set { m_VerifyPasswordVersion = value; }
        }
	
        /// <summary>
        /// 无线参数类型
        /// </summary>
        private Int32 m_WIFIType;
        /// <summary>
        /// WIFIType and IOType default to 0 and carry no range check.
        /// </summary>
        public Int32 WIFIType
        {
            get { return m_WIFIType; }
            set { m_WIFIType = value; }
        }

        /// <summary>
        /// IO口的类型
        /// </summary>
        private Int32 m_IOType;
        public Int32 IOType
        {
            get { return m_IOType; }
            set { m_IOType = value; }
        }

        /// <summary>
        /// 密码类型：0--密码为6位数字，1--M系列密码类型 2--M211密码
        /// </summary>
        private int m_PasswordType = 0;
        public int PasswordType
        {
            get { return m_PasswordType; }
            set { m_PasswordType = value; }
        }
    }
}

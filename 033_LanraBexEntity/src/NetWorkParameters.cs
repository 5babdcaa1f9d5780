/*
 * Holds one network port's settings as a bindable object. Private fields sit behind properties
 * whose setters mostly write the field and then call OnPropertyChanged with the property's name.
 * Beside these, it carries WiFi values as plain public fields and two auto-properties, none of
 * which raise a notification. The CanSet flags sit next to the values they concern and are only
 * stored, with no code here acting on them. A second region adds more flags, a Visibility kept as
 * an int, and lower-device cache timing.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace LanraBex.Entity
{
    //网口信息
    public partial class NetWorkParameters : INotifyPropertyChanged
    {
        int m_NetIndex;
        /// <summary>
        /// The static-IP choice is an int rather than a bool, and its setter stores any value.
        /// </summary>
        int m_UseStaticIP;
        /// <summary>
        /// ByValTStr with a SizeConst of 20 describes a fixed-size character buffer for marshaling.
        /// The IPAddr setter accepts strings of any length, and this field starts null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        string m_IPAddr;
        int m_LocalPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        string m_IPNetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        string m_IPGateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        string m_IPDnsServer;
        int m_ModbusMode;                        //MODBUS模式
        /// <summary>
        /// This is the only numeric field here with a non-zero default, so a new instance reports
        /// Modbus ID 1.
        /// </summary>
        int m_ModbusID = 1;                       //MODBUS ID
        int m_ModbusPort;                        //MODBUS端口
        /// <summary>
        /// The peer name gets a 64-wide marshaling buffer, and it starts null like the other
        /// address strings.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        string m_ModbusPeerName;                 //对端MODBUS的域名或者IP
        int m_ModbusPeerPort;                    //对端MODBUS端口
        int m_LowerDeviceCom;                    //下位机对应的串口号
        /// <summary>
        /// The AutosendPack and DeviceID setters both store silently, with no notification.
        /// </summary>
        bool m_AutosendPack;                     //自动发送标签
        uint m_DeviceID;                         //信息发送标签
        int m_ServerPort;                     //服务器端口
        /// <summary>
        /// Unlike the other marshaled strings, this one starts empty, so ServerIP reads as ""
        /// rather than null until it is set.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        string m_ServerIP = "";                   //服务器IP或者域名
        bool m_IsPeerIP;                         //IP地址或者域名
        bool m_IsAutoUpload;                     //自动上传报表到服务器

        /// <summary>
        /// From here down to WIFIGate the values are public fields. They are read and written
        /// directly, with no setter, so changes to them are never announced.
        /// </summary>
        public int NetWorkType;                   //网络类型
        public int APChannel;                     //通道号
        public string APSSID;                     //名称
        public string APPwd;                      //密码
        public string STASSID;                    //AP 名称
        public string STAPwd;                     //AP 密码
        /// <summary>
        /// DHCP is a uint with 0 and 1 named in the comment, but any value can be written to the
        /// field.
        /// </summary>
        public uint WIFIDHCP;                     //0-禁用DHCP, 1-启用DHCP
        public string WIFIIP;                     //IP地址
        public string WIFIMask;                   //子网掩码
        public string WIFIGate;                   //网关

        /// <summary>
        /// The CanSetWIFIFrequency and CanSetSTAExtParam properties store silently, while the later
        /// CanSet flags notify.
        /// </summary>
        private bool m_CanSetWIFIFrequency;                 //是否可以设置WIFI Frequency

        private bool m_CanSetSTAExtParam;                    //是否可以设置STA扩展参数
        /// <summary>
        /// WorkMode is auto-implemented, so assigning it raises no PropertyChanged. It is a uint
        /// here, where ComParameters uses an int.
        /// </summary>
        public uint WorkMode { get; set; }                         //工作模式 (连接Wi-Fi后)

        /// <summary>
        /// AutoUpload is auto-implemented and silent, and it is separate from the notifying
        /// IsAutoUpload property.
        /// </summary>
        public bool AutoUpload { get; set; }                       //将取得的数据自动上报到其他设备

        private bool m_CanSetIOParam;                       //是否可以设置IO设置参数
        private bool m_CanSetRegisterType;                       //是否可以设置注册包类型
        private bool m_CanSetRegisterSwitch;                       //是否可以设置注册包开关
        /// <summary>
        /// The register switch is an int here, unlike the bool in ComParameters. The 0 and 1
        /// meanings in the property's comment are not checked.
        /// </summary>
        private int m_RegisterSwitch;                    //注册开关
        private int m_RegisterType;                      //需要发送的注册包类型
        private int m_RegisterLength;                    //注册包的长度
        private string m_RegisterData = "";                    //注册包的内容

        private bool m_CanSetKeeplive;                       //是否可以设置Keeplive
        /// <summary>
        /// The switch and the pack type are ushorts, so they hold 0 through 65535.
        /// </summary>
        private ushort m_KeepliveSwitch;                     //keeplive开关
        private ushort m_KeepPackType;                       //自定义包时,是普通数据包,还是Modbus报文
        private uint m_KeepliveTime;                         //keeplive的间隔时间
        /// <summary>
        /// The keep-alive length is stored apart from m_KeeplivePack, and nothing here keeps it
        /// equal to the content.
        /// </summary>
        private uint m_KeepPackLen;                          //keeplive包的长度
        private string m_KeeplivePack = "";                     //keeplive包的内容

        private bool m_CanSetMQTTParam;                     //是否可以设置MQTT和Socket服务参数
        private int m_SocketSwitch;                      //Socket开关
        /// <summary>
        /// The MQTTType setter is the only one in this group that raises no notification.
        /// </summary>
        private int m_MQTTType;                          //类型

        private string m_MQTTURL = "";                     //URL
        private string m_MQTTUserName = "";                //用户名
        private string m_MQTTPassword = "";                //密码
        private string m_MQTTClientID = "";                //客户端ID

        #region 属性改变后通知相关绑定控件更新
        //订阅检测属性变化事件
        public event PropertyChangedEventHandler PropertyChanged;
        //属性改变事件激活时，相关的绑定控件立自动更新数据
        internal void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, the call does nothing, so the object can be filled in
            // before any binding exists.
            if (this.PropertyChanged != null)
            {
                // The string must equal a property name for a binding to match it, so renaming a
                // property means changing its literal too.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region 获取属性
        //网口号
        public int NetIndex
        {
            get
            {
                return m_NetIndex;
            }
            set
            {
                // NetIndex is stored silently, with no notification.
                m_NetIndex = value;
            }
        }

        //DHCP
        public int UseStaticIP
        {
            get
            {
                return m_UseStaticIP;
            }
            set
            {
                m_UseStaticIP = value;
                // Any int is accepted here, and then the change is announced.
                OnPropertyChanged("UseStaticIP");
            }
        }

        //服务器IP地址
        public string IPAddr
        {
            get
            {
                return m_IPAddr;
            }
            set
            {
                // The length is not checked against the 20-wide marshaling size, so longer strings
                // are stored as given.
                m_IPAddr = value;
                OnPropertyChanged("IPAddr");
            }
        }

        //本地端口
        public int LocalPort
        {
            get
            {
                return m_LocalPort;
            }
            set
            {
                m_LocalPort = value;
                OnPropertyChanged("LocalPort");
            }
        }

        //子网掩码
        public string IPNetMask
        {
            get
            {
                return m_IPNetMask;
            }
            set
            {
                m_IPNetMask = value;
                OnPropertyChanged("IPNetMask");
            }
        }

        //网关
        public string IPGateway
        {
            get
            {
                return m_IPGateway;
            }
            set
            {
                m_IPGateway = value;
                OnPropertyChanged("IPGateway");
            }
        }

        //DNS
        public string IPDnsServer
        {
            get
            {
                return m_IPDnsServer;
            }
            set
            {
                m_IPDnsServer = value;
                OnPropertyChanged("IPDnsServer");
            }
        }

        //Modbus模式
        public int ModbusMode
        {
            get
            {
                return m_ModbusMode;
            }
            set
            {
                m_ModbusMode = value;
                OnPropertyChanged("ModbusMode");
            }
        }

        //Modbus ID
        public int ModbusID
        {
            get
            {
                return m_ModbusID;
            }
            set
            {
                // This replaces the default of 1, and 0 or negative values are accepted.
                m_ModbusID = value;
                OnPropertyChanged("ModbusID");
            }
        }

        //Modbus端口
        public int ModbusPort
        {
            get
            {
                return m_ModbusPort;
            }
            set
            {
                m_ModbusPort = value;
                OnPropertyChanged("ModbusPort");
            }
        }

        //对端MODBUS IP地址
        public string ModbusPeerName
        {
            get
            {
                return m_ModbusPeerName;
            }
            set
            {
                m_ModbusPeerName = value;
                OnPropertyChanged("ModbusPeerName");
            }
        }

        //对端MODBUS端口
        public int ModbusPeerPort
        {
            get
            {
                return m_ModbusPeerPort;
            }
            set
            {
                m_ModbusPeerPort = value;
                OnPropertyChanged("ModbusPeerPort");
            }
        }

        //下位机对应串口
        public int LowerDeviceCom
        {
            get
            {
                return m_LowerDeviceCom;
            }
            set
            {
                m_LowerDeviceCom = value;
                OnPropertyChanged("LowerDeviceCom");
            }
        }

        //上传报表自动发送标签
        public bool AutosendPack
        {
            get
            {
                return m_AutosendPack;
            }
            set
            {
                // AutosendPack is stored silently, so bound controls are not refreshed by this
                // setter.
                m_AutosendPack = value;
            }
        }

        //上传报表ID
        public UInt32 DeviceID
        {
            get
            {
                return m_DeviceID;
            }
            set
            {
                // DeviceID is stored silently.
                m_DeviceID = value;
            }
        }

        //服务器端口
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
                OnPropertyChanged("ServerPort");
            }
        }

        //服务器IP
        public string ServerIP
        {
            get
            {
                return m_ServerIP;
            }
            set
            {
                m_ServerIP = value;
                OnPropertyChanged("ServerIP");
            }
        }

        //IP主机地址还是域名
        public bool IsPeerIP
        {
            get
            {
                return m_IsPeerIP;
            }
            set
            {
                // This only records whether ServerIP holds an address or a name, and ServerIP is
                // not parsed or checked against it.
                m_IsPeerIP = value;
                OnPropertyChanged("IsPeerIP");
            }
        }

        //远程自动将产生的报表数据上传到远程对端
        public bool IsAutoUpload
        {
            get
            {
                return m_IsAutoUpload;
            }
            set
            {
                // IsAutoUpload notifies, while the AutoUpload auto-property above does not.
                m_IsAutoUpload = value;
                OnPropertyChanged("IsAutoUpload");
            }
        }

        //是否可以设置WIFI Frequency
        public bool CanSetWIFIFrequency
        {
            get
            {
                return m_CanSetWIFIFrequency;
            }
            set
            {
                // CanSetWIFIFrequency is stored silently.
                m_CanSetWIFIFrequency = value;
            }
        }

        //是否可以设置STA扩展参数
        public bool CanSetSTAExtParam
        {
            get
            {
                return m_CanSetSTAExtParam;
            }
            set
            {
                // CanSetSTAExtParam is stored silently.
                m_CanSetSTAExtParam = value;
            }
        }

        //是否可以设置IO设置参数
        public bool CanSetIOParam
        {
            get
            {
                return m_CanSetIOParam;
            }
            set
            {
                // From CanSetIOParam onward, each CanSet flag notifies when it is set.
                m_CanSetIOParam = value;
                OnPropertyChanged("CanSetIOParam");
            }
        }

        //是否可以设置注册包类型
        public bool CanSetRegisterType
        {
            get
            {
                return m_CanSetRegisterType;
            }
            set
            {
                m_CanSetRegisterType = value;
                OnPropertyChanged("CanSetRegisterType");
            }
        }

        //是否可以设置注册包开关
        public bool CanSetRegisterSwitch
        {
            get
            {
                return m_CanSetRegisterSwitch;
            }
            set
            {
                m_CanSetRegisterSwitch = value;
                OnPropertyChanged("CanSetRegisterSwitch");
            }
        }

        //注册开关，0：在通讯过程中沒有数秒的无数据通讯，就会发送注册包    1：仅在上电初始化和重新连接后发送
        public int RegisterSwitch
        {
            get
            {
                return m_RegisterSwitch;
            }
            set
            {
                // Any int is stored, including values other than the 0 and 1 described above.
                m_RegisterSwitch = value;
                OnPropertyChanged("RegisterSwitch");
            }
        }

        //需要发送的注册包类型 
        public int RegisterType
        {
            get
            {
                return m_RegisterType;
            }
            set
            {
                m_RegisterType = value;
                OnPropertyChanged("RegisterType");
            }
        }

        //注册包的长度
        public int RegisterLength
        {
            get
            {
                return m_RegisterLength;
            }
            set
            {
                // The length is announced on its own, and RegisterData is not touched.
                m_RegisterLength = value;
                OnPropertyChanged("RegisterLength");
            }
        }

        //注册包的内容
        public string RegisterData
        {
            get
            {
                return m_RegisterData;
            }
            set
            {
                m_RegisterData = value;
                OnPropertyChanged("RegisterData");
            }
        }

        //是否可以设置Keeplive
        public bool CanSetKeeplive
        {
            get
            {
                return m_CanSetKeeplive;
            }
            set
            {
                m_CanSetKeeplive = value;
                OnPropertyChanged("CanSetKeeplive");
            }
        }

        //keeplive开关
        public ushort KeepliveSwitch
        {
            get
            {
                return m_KeepliveSwitch;
            }
            set
            {
                // The new switch value is announced, and the interval and packet are left
                // unchanged.
                m_KeepliveSwitch = value;
                OnPropertyChanged("KeepliveSwitch");
            }
        }

        //自定义包的包类型
        public ushort KeepPackType
        {
            get
            {
                return m_KeepPackType;
            }
            set
            {
                m_KeepPackType = value;
                OnPropertyChanged("KeepPackType");
            }
        }

        //keeplive的间隔时间
        public uint KeepliveTime
        {
            get
            {
                return m_KeepliveTime;
            }
            set
            {
                // Any uint is accepted as the interval, including zero.
                m_KeepliveTime = value;
                OnPropertyChanged("KeepliveTime");
            }
        }

        //keeplive包的长度
        public uint KeepPackLen
        {
            get
            {
                return m_KeepPackLen;
            }
            set
            {
                // KeepPackLen is not derived from KeeplivePack, so the caller sets both.
                m_KeepPackLen = value;
                OnPropertyChanged("KeepPackLen");
            }
        }

        //keeplive包的内容
        public string KeeplivePack
        {
            get
            {
                return m_KeeplivePack;
            }
            set
            {
                m_KeeplivePack = value;
                OnPropertyChanged("KeeplivePack");
            }
        }

        //是否可以设置MQTT和Socket服务参数
        public bool CanSetMQTTParam
        {
            get
            {
                return m_CanSetMQTTParam;
            }
            set
            {
                m_CanSetMQTTParam = value;
                OnPropertyChanged("CanSetMQTTParam");
            }
        }

        //Socket开关
        public int SocketSwitch
        {
            get
            {
                return m_SocketSwitch;
            }
            set
            {
                m_SocketSwitch = value;
                OnPropertyChanged("SocketSwitch");
            }
        }       
        
        //类型
        public int MQTTType
        {
            get
            {
                return m_MQTTType;
            }
            set
            {
                // MQTTType is stored silently, unlike the MQTT strings around it.
                m_MQTTType = value;
            }
        }

        //URL
        public string MQTTURL
        {
            get
            {
                return m_MQTTURL;
            }
            set
            {
                m_MQTTURL = value;
                // Each MQTT string is stored as given, null included, and then announced.
                OnPropertyChanged("MQTTURL");
            }
        }

        //用户名
        public string MQTTUserName
        {
            get
            {
                return m_MQTTUserName;
            }
            set
            {
                m_MQTTUserName = value;
                OnPropertyChanged("MQTTUserName");
            }
        }

        //密码
        public string MQTTPassword
        {
            get
            {
                return m_MQTTPassword;
            }
            set
            {
                m_MQTTPassword = value;
                OnPropertyChanged("MQTTPassword");
            }
        }

        //客户端ID
        public string MQTTClientID
        {
            get
            {
                return m_MQTTClientID;
            }
            set
            {
                m_MQTTClientID = value;
                OnPropertyChanged("MQTTClientID");
            }
        }
        #endregion

        #region 设置项(C2SHH0301CK2、A2SMD4240AF7等型号)
        /// <summary>
        /// These flags start false and every setter below notifies, so a binding sees each flag as
        /// it is turned on.
        /// </summary>
        private bool m_CanSetDevicePwd;                    //是否可以设置设备密码
        private bool m_CanSetModbusPort;                    //是否可以设置Modbus端口
        private bool m_CanSetAPPwd;                    //是否可以设置AP密码
        private bool m_CanSetSTAIP;                    //是否可以设置STA IP
        private bool m_CanSetDDNS;                    //是否可以设置DDNS
        private bool m_CanSetRouteTable;                    //是否可以设置路由表
        /// <summary>
        /// This field has no initializer, so it starts at 0, which the getter casts to
        /// Visibility.Visible. The Visibility fields in ComParameters instead start Collapsed.
        /// </summary>
        private int m_LowerDeviceCacheVisibility;                    //下位机缓存设置是否显示(Visibility的值，字段不用WPF类型)
        private bool m_LowerDeviceCache;                    //下位机数据缓存
        /// <summary>
        /// The active and valid times are plain ints with no unit or range enforced here.
        /// </summary>
        private int m_LowerDeviceActiveTime;                    //下位机活动时间
        private int m_LowerDeviceValidTime;                    //下位机数据有效时间

        //是否可以设置设备密码
        public bool CanSetDevicePwd
        {
            get
            {
                return m_CanSetDevicePwd;
            }
            set
            {
                m_CanSetDevicePwd = value;
                OnPropertyChanged("CanSetDevicePwd");
            }
        }

        //是否可以设置Modbus端口
        public bool CanSetModbusPort
        {
            get
            {
                return m_CanSetModbusPort;
            }
            set
            {
                m_CanSetModbusPort = value;
                OnPropertyChanged("CanSetModbusPort");
            }
        }

        //是否可以设置AP密码
        public bool CanSetAPPwd
        {
            get
            {
                return m_CanSetAPPwd;
            }
            set
            {
                m_CanSetAPPwd = value;
                OnPropertyChanged("CanSetAPPwd");
            }
        }

        //是否可以设置STA IP
        public bool CanSetSTAIP
        {
            get
            {
                return m_CanSetSTAIP;
            }
            set
            {
                m_CanSetSTAIP = value;
                OnPropertyChanged("CanSetSTAIP");
            }
        }

        //是否可以设置DDNS
        public bool CanSetDDNS
        {
            get
            {
                return m_CanSetDDNS;
            }
            set
            {
                m_CanSetDDNS = value;
                OnPropertyChanged("CanSetDDNS");
            }
        }

        //是否可以设置路由表
        public bool CanSetRouteTable
        {
            get
            {
                return m_CanSetRouteTable;
            }
            set
            {
                m_CanSetRouteTable = value;
                OnPropertyChanged("CanSetRouteTable");
            }
        }

        //下位机缓存设置是否显示
        public Visibility LowerDeviceCacheVisibility
        {
            get
            {
                // The getter casts the stored int to the enum on every read.
                return (Visibility)m_LowerDeviceCacheVisibility;
            }
            set
            {
                // The enum is kept as its int value, and then the change is announced.
                m_LowerDeviceCacheVisibility = (int)value;
                OnPropertyChanged("LowerDeviceCacheVisibility");
            }
        }

        //下位机数据缓存
        public bool LowerDeviceCache
        {
            get
            {
                return m_LowerDeviceCache;
            }
            set
            {
                // The cache flag is announced, and the cache visibility is left unchanged.
                m_LowerDeviceCache = value;
                OnPropertyChanged("LowerDeviceCache");
            }
        }

        //下位机活动时间
        public int LowerDeviceActiveTime
        {
            get
            {
                return m_LowerDeviceActiveTime;
            }
            set
            {
                // Any int is accepted, including zero or negative values.
                m_LowerDeviceActiveTime = value;
                OnPropertyChanged("LowerDeviceActiveTime");
            }
        }

        //下位机数据有效时间
        public int LowerDeviceValidTime
        {
            get
            {
                return m_LowerDeviceValidTime;
            }
            set
            {
                // Any int is accepted, including zero or negative values.
                m_LowerDeviceValidTime = value;
                OnPropertyChanged("LowerDeviceValidTime");
            }
        }
        #endregion
    }
}

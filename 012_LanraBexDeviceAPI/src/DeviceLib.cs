/*
 * Mirrors native device-API data as fixed-layout value types so the interop marshaller can copy
 * them to and from unmanaged memory. Connection descriptors put a FenretecHandleType tag in their
 * first field. Other types hold device search results and device or MQTT settings. The SNMP types
 * hold point-table descriptions. Strings and arrays are stored inline at fixed sizes (ByValTStr,
 * ByValArray), and several types pin their size or packing explicitly, so field order and these
 * sizes are the byte contract and must not be reordered.
 */
using System.Runtime.InteropServices;

namespace LanraBex.DeviceAPI
{
 
    /// <summary>
    /// No underlying type is given, so the enum is int-sized and each m_Type tag below takes 4
    /// bytes when marshalled.
    /// </summary>
    public enum FenretecHandleType
    {
        KHT_None = 0,
        KHT_SerialPortConnect=1,
        KHT_TcpListen=2,
        KHT_UdpConnect=3,
        KHT_TcpConnect=4,
        KHT_SerialPortDevice=5,
        KHT_NetworkDevice=6
    }

    //连接结构体
    public struct TcpListenA
    {
        /// <summary>
        /// Sits first so the receiver can tell which descriptor shape follows from the tag alone.
        /// </summary>
        public FenretecHandleType m_Type;		//Must be set KHT_TcpListen

        public int m_nLocalPort;			//监听端口 

        /// <summary>
        /// ByValTStr with no CharSet marshals as ANSI: 64 bytes inline, and a longer string is cut
        /// to 63 characters plus a terminating zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szLocalIp;			//本地Ip
    }
    /// <summary>
    /// Has no CharSet either, so its layout matches TcpListenA: 4 + 4 + 64 = 72 bytes.
    /// </summary>
    public struct TcpListenW
    {
        public FenretecHandleType m_Type;		//Must be set KHT_TcpListen

        public int m_nLocalPort;			//监听端口 

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szLocalIp;			//本地Ip
    }

    /// <summary>
    /// Default sequential layout: m_Type at 0, m_szIp at 4..68, then three ints to offset 80.
    /// m_hDevice is pointer-sized, so the struct is 88 bytes in a 64-bit process and 84 in a 32-bit
    /// one.
    /// </summary>
    public struct TcpConnectA
    {
        public FenretecHandleType m_Type;		//Must be set KHT_TcpConnet
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szIp;				//设备的IP地址
        public int m_nPort;					//端口号
        public int m_dwModbusIntervalTime;  //Modbus设备查询间隔时间(单位:豪秒)
        public int m_nDeviceCount;//当前该虚IP下增加了几条串口通道
        /// <summary>
        /// Holds the offset handle as pointer-sized, unlike the int in TcpConnectW, so the two
        /// shapes are not interchangeable.
        /// </summary>
        public nint m_hDevice;//static_cast<int>(m_hDevice)—外部传入时，减1获取指针。返回指针地址时，修改+1后返回
    };

    /// <summary>
    /// Pack = 1 with Unicode makes m_szIp 64 UTF-16 characters (128 bytes) with no padding. The
    /// total is 4 + 128 + 7 × 4 = 160 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TcpConnectW
    {
        public FenretecHandleType m_Type;		//Must be set KHT_TcpConnect
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szIp;				//设备的IP地址
        public int m_nPort;					//端口号
        public int m_dwModbusIntervalTime;  //Modbus设备查询间隔时间(单位:豪秒)
        public int m_nComChannelIndex;  //虚IP的串口通道号
        public int m_nDeviceCount;//当前该虚IP下增加了几条串口通道
        public int m_rTimeOut;//接收超时 
        public int m_wTimeOut;//发送超时        
        /// <summary>
        /// Declared as a 32-bit int here, so the handle value passed across must fit in 32 bits.
        /// </summary>
        public int m_hDevice;//static_cast<int>(m_hDevice)—外部传入时，减1获取指针。返回指针地址时，修改+1后返回
    }

   

    /// <summary>
    /// ANSI layout: 4 + 4 + 4 + 64 + 64 + 4 = 144 bytes. The W variant below has no CharSet, so it
    /// produces the same bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UdpConnectA
    {
        public FenretecHandleType m_Type;		//Must be set KHT_UdpConnet

        //本地端口和设备端口
        public int m_nLocalPort;			//端口号
        public int m_nRemotePort;			//设备端口Udp

        //本地IP地址和设备IP地址
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szLocalIp;			//本地IP，如果不知道本地Ip填""长度为0
        /// <summary>
        /// Takes either a dotted address or a host name, limited to 63 characters after
        /// marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szRemoteHost;		//设备IP或主机名

        public int m_dwModbusIntervalTime;  //Modbus设备查询间隔时间(单位:豪秒)
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct UdpConnectW
    {
        public FenretecHandleType m_Type;		//Must be set KHT_UdpConnet

        //本地端口和设备端口
        public int m_nLocalPort;			//端口号
        public int m_nRemotePort;			//设备端口Udp

        //本地IP地址和设备IP地址
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szLocalIp;			//本地IP，如果不知道本地Ip填""长度为0
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_szRemoteHost;		//设备IP或主机名

        public int m_dwModbusIntervalTime;  //Modbus设备查询间隔时间(单位:豪秒)
    };

    /// <summary>
    /// Four ints fill 16 bytes, then the pointer-sized m_hDevice follows: 24 bytes on 64-bit, 20 on
    /// 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SerialPortConnectA
    {
        public FenretecHandleType m_Type;			//Must be set KHT_SerialPortConnet

        public int m_nPort;					    //Com端口号,1表示Com1,2表示Com2
        public int dwModbusIntervalTime;        //Modbus设备查询间隔时间(单位:豪秒)

        public int m_nDeviceCount;//当前该虚IP下增加了几条串口通道
        public nint m_hDevice;//static_cast<int>(m_hDevice)—外部传入时，减1获取指针。返回指针地址时，修改+1后返回
    } ;

    /// <summary>
    /// Begins with the embedded DeviceInfoBase by value, so its bytes precede the MAC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NetworkDeviceA
    {
        public DeviceInfoBase m_Base;

        /// <summary>
        /// Six MAC bytes copied inline rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] m_byMac;
        public int m_nSetttingInfoByteCount;
    };

    /// <summary>
    /// The line settings follow the embedded base in order. The parity and stop-bit fields use the
    /// numeric codes in their comments, not baud-style values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SerialPortDeviceA
    {
        public DeviceInfoBase m_Base;

        public int m_nBaudrate;		//波特率
        public int m_nUnitNo;		//Unit号码	
        public int m_nParityBit;		//检验位,0->None,1->Odd,2->Even
        public int m_nDataBit;		//数据位,5,6,7,8
        public int m_nStopBit;		//停止位,0->1bit,1->1.5bit,2->2bit
    };

    /// <summary>
    /// Pack = 1 keeps dwIP at offset 6 instead of padding it to 8. The record is 6 + 4 + 2 + 2 + 2
    /// + 20 = 36 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SearchNetworkDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] byMac;			//网卡物理地址
        /// <summary>
        /// Compare addresses in this raw form, and convert byte order only when formatting for
        /// display.
        /// </summary>
        public uint dwIP;				//主机IP地址(网络字节序，调用inet_ntoa前需htonl)
        public ushort dwModel;			//型号
        public ushort wVersion1;		//软件版本,从高字节到低字节依次是：主版本号(Major),次版本号(Minor)和维护版本号(Maintenance)
        public ushort wVersion2;		//硬件版本,从高字节到低字节依次是：主版本号(Major),次版本号(Minor)和维护版本号(Maintenance)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] szName;         //设备名称，以0结尾
    };

    /// <summary>
    /// Packed ANSI layout: 2 + 2 + 2 + 20 + 2 + 2 = 30 bytes. szName holds at most 19 characters
    /// plus a zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack =1)]
    public struct SearchSerialPortDeviceInfo
    {
        public ushort  wUnitNo;			//Unit号
        public ushort wModel;			//型号,参见VCom_API.h的定义
        public ushort wVersion;		//软件版本,从高字节到低字节依次是：主版本号(Major),次版本号(Minor)和维护版本号(Maintenance)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string szName;         //The object name string
        public ushort nAddress485;		//485地址
        public ushort nBaudrate;       //波特率2400-115200
    };

    //搜索串联设备的信息
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SearchCascadeDeviceInfo
    {
        /// <summary>
        /// Precedes an array that is always marshalled as exactly 255 inline elements, whatever
        /// value this count holds.
        /// </summary>
        public uint nSearchCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public CascadeDeviceInfo[] CascadeDevice;
    };

    /// <summary>
    /// Default sequential ANSI layout. The 4-byte address fields each hold one byte per octet. The
    /// leading fields up to Name follow the same order as NewDeviceSettingStruct, except that the
    /// ushort here is Saved rather than AutoUploadData.
    /// </summary>
    public struct ModbusGatewaySettingStruct
    {
        public uint Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public uint ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public int AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public uint ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public int WorkType;
        /// <summary>
        /// Occupies the same position that AutoUploadData holds in the other setting structs.
        /// </summary>
        public ushort Saved;
        public ushort DeviceId;   //设备ID，目前仅用于工控机下装
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;       //设备名称
        public ushort ComMasterSlaveType; //串口采用主从方式还是级联方式  0x0493串口主从方式 0x0494级联方式 
        public ushort ComModbusType; //串口Modbus方式                     0x0491客户端方式          0x0492服务器方式
        public uint Baudrate;
        public byte Databit;
        public byte Parity;
        public byte Stopbit;
        public byte ComSaved;
        public ushort HeaderTimeout;//超时时间
        public ushort SpanTimeout;  //超时时间
        public int ConnectCount;
        /// <summary>
        /// Thirty-two destination entries are always embedded. ConnectCount is a separate field,
        /// and the array length does not follow it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public DestinationHostStruct[] DestinationHost;
    };

    /// <summary>
    /// Both setting structs are embedded by value, socket first, so their layouts add up end to
    /// end.
    /// </summary>
    public struct MultiComSettingStruct
    {
        public SocketSettingStruct SocketSetting;
        public ComSettingStruct ComSetting;
    };

    //新设备下装
    public struct NewDeviceSettingStruct
    {
        /// <summary>
        /// Fields up to Name mirror ZGBDeviceSettingStruct, which differs only by its trailing
        /// reserved block.
        /// </summary>
        public uint Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public uint ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public int AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr,SizeConst = 64)]
        public string ServerName;
        public uint ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public int WorkType;
        public ushort AutoUploadData;
        public ushort DeviceId;           //设备ID，目前仅用于工控机下装
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
         public string Name;               //设备名称
        /// <summary>
        /// Sixteen sub-device slots are always marshalled. This count is carried alongside them and
        /// does not resize the array.
        /// </summary>
        public uint SubDeviceCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
         public NewSubDeviceSettingStruct[] SubDevices;
    };

    /// <summary>
    /// Size is 36 bytes: 2 + 2 + 20, then Baudrate at 24 (already aligned), four bytes, then two
    /// ushorts. Sixteen of them add 576 bytes to a parent.
    /// </summary>
    public struct NewSubDeviceSettingStruct
    {
        public ushort SubDeviceModel;        //设备Model
        public ushort SubDeviceAddress;        //设备地址(开关量：1-64;继电器：65-128;三模块：129-254)
        /// <summary>
        /// Limited to 19 ANSI characters plus a zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name; //子设备名称
        public uint Baudrate;    //子设备波特率
        public byte Databit;     //子设备的数据位
        public byte Parity;  //子设备的校验位
        public byte Stopbit;       //子设备的停止位
        public byte Saved;
        public ushort HeaderTimeout;//超时时间
        public ushort SpanTimeout;  //超时时间
    };

    //老设备下装
    public struct OldDeviceSettingStruct
    {
        //控制器参数
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        /// <summary>
        /// The netmask and gateway use the same one-byte-per-octet form as IPAddr.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public int AutoIPAddress;
        /// <summary>
        /// Each two-byte field is copied inline exactly as given.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ModuleInputType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ModuleVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public OldSubDeviceSettingStruct[] SubDevices;
    };

    /// <summary>
    /// Layout runs without padding: 2 + 2 + 1 + 1 + 2 + 2 + 6 + 20 + 4 = 40 bytes.
    /// </summary>
    public struct OldSubDeviceSettingStruct
    {
        public ushort Model;          //设备Model
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Version;          //设备Version
        public byte Address;           //设备地址(开关量：1-64;继电器：65-128;三模块：129-254)
        public byte DeviceInputType;   //输入类型
        public ushort PrivateBaseAddress;    //私有量的基地址
        public ushort PrivateBaseAddressCount; //连续的私有量的个数
        public byte PrivateRWStartAddress1; //可读写区起始地址1
        public byte PrivateRWEndAddress1;    //可读写区结束地址1
        public byte PrivateRWStartAddress2;  //可读写区起始地址2
        public byte PrivateRWEndAddress2;    //可读写区结束地址2
        public byte PrivateRWStartAddress3;   //可读写区起始地址3
        public byte PrivateRWEndAddress3;   //可读写区结束地址3
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;                 //子设备名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Saved;
    };

    /// <summary>
    /// Wraps the old device settings and appends the server fields after them, so the device block
    /// comes first in memory.
    /// </summary>
    public struct OldServerDeviceSettingStruct
    {
        /// <summary>
        /// Embedded by value, including its sixteen sub-device entries.
        /// </summary>
        public OldDeviceSettingStruct DeviceSetting; //下装参数
        //服务器下装参数
        public int WorkType;        //工作方式
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;   //目标URL   
        public uint ServerPort;    //目标端口
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;    //DNS地址
        public int ModuleId;        //设备编号
        public int AutoUploadData;//是否自动上传数据
    };

    /// <summary>
    /// CA, CERT and KEY are plain ints here, while MQTTSetStruct carries text in the same
    /// positions. The two types differ in size and cannot be copied field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MQTTGetStruct
    {
        public int SSL;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string URL;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string User;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Password;
        /// <summary>
        /// Three 4-byte ints follow the three 64-byte strings, giving 4 + 192 + 12 = 208 bytes.
        /// </summary>
        public int CA;
        public int CERT;
        public int KEY;
    }

    /// <summary>
    /// ANSI layout: 4 + 3 × 64 + 1500 + 1500 + 1800 = 4996 bytes, all inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MQTTSetStruct
    {
        public int SSL;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string URL;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string User;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Password;
        /// <summary>
        /// Certificate text longer than 1499 characters is truncated by the marshaller, so a longer
        /// PEM arrives incomplete.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr,SizeConst = 1500)]
        public string CA;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1500)]
        public string CERT;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1800)]
        public string KEY;
    }

    /// <summary>
    /// Same fields as NewDeviceSettingStruct, followed by a reserved block.
    /// </summary>
    public struct ZGBDeviceSettingStruct
    {
        public uint Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public  byte[] IPAddr;
        public uint ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public int AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public uint ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public int WorkType;
        public ushort AutoUploadData;
        public ushort DeviceId;           //设备ID，目前仅用于工控机下装
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;               //设备名称
        public uint SubDeviceCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public NewSubDeviceSettingStruct[] SubDevices;

        /// <summary>
        /// Sixty-four bytes always occupy the struct's tail. Adding parameters inside this span
        /// keeps the total size unchanged.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ExtReserved;  //保留扩展方便后续参数添加，避免下装函数
    };

    //点表换算关系结构体
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct SnmpPointConver
    {
        /// <summary>
        /// Fields sum to exactly the fixed size: 2 + 1 + 1 + 8 + 8 + 1 + 1 + 1 + 1 = 24 bytes.
        /// </summary>
        public ushort point_num;
        public byte SN;
        public byte condition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] condition_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] execute_data;
        public byte point_type;
        public byte point_len;
        public byte execute_type;
        public byte crc_8;
    }

    //打开SNMP文件函数返回的相关的SNMP点表，资源描述符信息
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct snmp_point_mib_para
    {
        /// <summary>
        /// The 432-byte system block comes first. With Pack = 1 the whole record is 432 + 24 × 4 +
        /// 128 + 2 = 658 bytes.
        /// </summary>
        public snmpSysInfo sysInfo;
        /// <summary>
        /// Twenty-four 32-bit OID arcs are always copied inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public uint[] base_oid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string oid_symbol;
        public ushort oid_len;
    }
    
    //SNMP中定义的设备系统信息结构体
    [StructLayout(LayoutKind.Sequential, Size = 432)]
    public struct snmpSysInfo
    {
        /// <summary>
        /// ANSI string sizes add up to the declared total: seven names (20 + 128 + 5 × 20 = 248),
        /// two ushorts (252), two versions (380), year and date (412), and equipclass1 (432).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string sys_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sys_des;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string equipclass;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string eName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string eManufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string eModel;
        /// <summary>
        /// Two ushort indexes sit between the name strings and the version strings.
        /// </summary>
        public ushort alarm_point_index;
        public ushort air_point_index;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string hard_version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string protocol_version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string year;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string date;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string equipclass1;
    }

    /// <summary>
    /// Four single-byte fields fill the fixed 4-byte size with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Size = 4)]
    public struct snmp_point_attribute
    {
        public byte point_type;
        public byte access_type;
        public byte para;
        public byte reserve;
    }

    /// <summary>
    /// Layout is 4 + 2 + 2 + 4 = 12 bytes, matching the declared size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    public struct snmp_point_des
    {
        public uint oid;
        public ushort point_num;
        public ushort point_cnt;
        public snmp_point_attribute point_attr;
    }

    /// <summary>
    /// Layout is 4 + 2 + 2 = 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct snmp_table_des
    {
        public uint oid;
        public ushort column_cnt;
        public ushort row_cnt;
    }

    /// <summary>
    /// Four ushorts plus the 4-byte attribute make 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    public struct snmp_column_des
    {
        public ushort table_oid;
        public ushort point_num;
        public ushort column;
        public ushort row;
        public snmp_point_attribute point_attr;
    }

    /// <summary>
    /// Works as a C-style union: three descriptor views share bytes from offset 4, so writing one
    /// view changes the others.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    public struct snmp_point_des_node
    {
        /// <summary>
        /// This is the only field before the overlapping region.
        /// </summary>
        [FieldOffset(0)]
        public uint node_type;
        /// <summary>
        /// point_des and column_des both span offsets 4 to 16, and table_des spans only 4 to 12.
        /// </summary>
        [FieldOffset(4)]
        public snmp_point_des point_des;
        [FieldOffset(4)]
        public snmp_table_des table_des;
        [FieldOffset(4)]
        public snmp_column_des column_des;
        /// <summary>
        /// Starts right after the longest view ends at 16, so the record totals 16 + 8 = 24 bytes.
        /// </summary>
        [FieldOffset(16)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] default_value;
    }

    public struct snmp_node
    {
        /// <summary>
        /// ByValArray with SizeConst = 1 marshals exactly one node inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public snmp_point_des_node[] des_node;
    }
    
    public struct snmp_point_des_file
    {
        public ushort node_cnt;
        public ushort crc;
        /// <summary>
        /// Only one node is copied after the two ushort header fields, whatever node_cnt says.
        /// </summary>
        public snmp_node des_node;
    }

}

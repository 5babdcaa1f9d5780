using System;
using System.Runtime.InteropServices;

namespace LanraBex.DeviceAPI
{
    //-------------------------------
    //C2000API使用的结构体
    //-------------------------------
    //字符串均为ANSI定长缓冲区(ByValTStr),长度与LanraBex.Entity中对应字段的MarshalAs一致:
    //IP地址20字节,对端名称64字节,名称20字节.
    //网口/Socket/串口的设置和状态记录都是1024字节:字段之后是pbUnused扩展区,
    //网口和Socket为936字节,串口为972字节(调用者按此长度填写扩展区).

    /// <summary>
    /// 搜索到的设备信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVICEINFO
    {
        /// <summary>
        /// MAC地址,如"00:11:22:33:44:55"
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string strMAC;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string strIP;
        public UInt32 dwModel;      //型号
        /// <summary>
        /// 软件版本,从高字节到低字节依次是主版本号,次版本号和维护版本号
        /// </summary>
        public UInt32 dwVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string strName;      //设备名称
    }

    /// <summary>
    /// 型号信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000MODEL
    {
        public UInt32 dwModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strModel;     //型号名称
        public UInt32 dwNetCount;   //网口数量
        public UInt32 dwComCount;   //串口数量
        public UInt32 dwSocketCount;//Socket数量(串口数*每个串口的连接数)
    }

    /// <summary>
    /// 网口设置
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000NETSETTING
    {
        public Int32 nNetIndex;
        public Int32 bUseStaticIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipAddr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipNetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipGateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipDnsServer;
        /// <summary>
        /// 扩展区,按型号存放Modbus参数(CJ08B06K23_Modbus_Info,E232_Modbus_Info,ModbusInfo)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 936)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// Socket设置
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000SOCKETSETTING
    {
        public Int32 nComIndex;
        public Int32 nSocketIndex;
        public Int32 bUseSocket;    //0为使用
        public Int32 nWorkMode;
        public Int32 nLocalPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szPeerName;   //对端主机名称或IP
        public Int32 nPeerPort;
        /// <summary>
        /// 扩展区,按型号存放C2000_E210U_SETTING或C2000_E210TU_SETTING
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 936)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// 串口设置
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000COMSETTING
    {
        public Int32 nComIndex;
        public Int32 nBaudrate;
        public Int32 nDatabit;
        public Int32 nParity;
        public Int32 nStopbit;
        public Int32 nFlowCtrl;
        public UInt32 nIntervalTimeout;     //帧间隔超时
        public UInt32 nMaxFrameLength;      //最大帧长度
        public Int32 nInceptBytesLength;    //起始帧特征码长度
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] pbInceptBytes;        //起始帧特征码
        public Int32 nTermBytesLength;      //结束帧特征码长度
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] pbTermBytes;          //结束帧特征码
        public Int32 nWorkMode;
        /// <summary>
        /// 扩展区,按型号存放B2_SWH0101_EB1_SETTING或CommonComStruct
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 972)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// 网口状态
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000NETSTATUS
    {
        public Int32 nNetIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipAddr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipNetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipGateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipDnsServer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 940)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// Socket状态
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000SOCKETSTATUS
    {
        public Int32 nComIndex;
        public Int32 nSocketIndex;
        public Int32 bUseSocket;    //0为使用
        public Int32 nWorkMode;
        public Int32 nLocalPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ipCurPeerAddr;    //当前连接的对端IP
        public Int32 nCurPeerPort;      //当前连接的对端端口
        public Int32 bConnected;        //1为已连接
        public UInt32 m_nConversionMode;
        public UInt32 m_nFrameType;
        public UInt32 m_nEnableFrameInfoToNet;
        public UInt32 m_nEnableFrameIdToNet;
        public UInt32 m_nFrameID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 956)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// 串口状态
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000COMSTATUS
    {
        public Int32 nComIndex;
        public Int32 nBaudrate;
        public Int32 nDatabit;
        public Int32 nParity;
        public Int32 nStopbit;
        public Int32 nFlowCtrlMode;
        public Int32 nFlowCtrlStatus;
        public Int32 nIntervalTimeout;
        public Int32 nMaxFrameLength;
        public Int32 nWorkMode;
        /// <summary>
        /// 扩展区,型号0x25F存放B2_SWH0101_EB1_SETTING
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 984)]
        public byte[] pbUnused;
    }

    /// <summary>
    /// mini2000(M208 V1.7)网络参数,字段顺序同NewDeviceSettingStruct,IP地址为32位整数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct M208_V1_7
    {
        public UInt32 m_dwPassword;
        public UInt32 m_dwIP;
        public UInt32 m_dwPort;         //侦听端口
        public UInt32 m_dwNetMask;
        public UInt32 m_dwGateway;
        public UInt32 m_bDhcp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_cServerName;
        public UInt32 m_dwServerPort;
        public UInt32 m_dwDns;
        public UInt32 m_dwWorkMode;     //1--客户端模式 2--服务器模式
        public UInt32 m_bAutoSend;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string m_cName;          //设备名称
    }

    /// <summary>
    /// mini2000(M208 V1.7)子设备,布局同NewSubDeviceSettingStruct(停止位后的保留字节由默认对齐补齐)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct M208_V1_7_SubDevice
    {
        public UInt16 m_wModel;         //设备Model
        public UInt16 m_nAddress;       //设备地址
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string m_cName;          //子设备名称
        public UInt32 m_nBtl;           //波特率
        public Byte m_nSjw;             //数据位
        public Byte m_nJyfs;            //校验方式
        public Byte m_nTzw;             //停止位
        public UInt16 m_nHeadTimeout;   //超时时间
        public UInt16 m_nTimeout;       //超时时间
    }

    /// <summary>
    /// C2000SOCKETSETTING扩展区:UDP组播地址
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct C2000_E210U_SETTING
    {
        public Int32 nUDPMulticastIP;
    }

    /// <summary>
    /// C2000SOCKETSETTING扩展区:E210TU(型号606)的UDP目标地址和端口段
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct C2000_E210TU_SETTING
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string m_IpAddr;
        public Int32 m_nStartPort;      //网络字节序
        public Int32 m_nPortCount;      //网络字节序
    }

    /// <summary>
    /// C2000COMSETTING扩展区:型号0x25F的WIFI参数,布局同DeviceWIFISettingStruct的WIFI部分
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct B2_SWH0101_EB1_SETTING
    {
        public UInt32 m_nNetworkMode;   //0--禁用，1-STA，2-AP
        public UInt32 m_nApChannel;     //1-11 通道
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string m_ApSsid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_ApPwd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string m_StaSsid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_StaPwd;
    }

    /// <summary>
    /// C2000COMSETTING扩展区:其它型号的总超时和采集周期
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CommonComStruct
    {
        public Int32 nTotalTimeout;
        public Int32 nCollectCycle;
    }

    /// <summary>
    /// C2000NETSETTING扩展区:CJ08B06K23(型号0x1112)的Modbus参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CJ08B06K23_Modbus_Info
    {
        public Int32 ModbusMode;
        public Int32 ModbusID;
        public Int32 ModbusPort;
        public Int32 ServerPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerIP;         //服务器IP或者域名
        public Int32 IsPeerIP;          //1为IP地址,0为域名
        public Int32 IsAutoUpload;      //自动上传报表到服务器
    }

    /// <summary>
    /// C2000NETSETTING扩展区:E232(型号配置ModbusType为1)的Modbus参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct E232_Modbus_Info
    {
        public Int32 nModbusMode;
        public Int32 nModbusPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szModbusPeerName; //对端MODBUS的域名或者IP
        public UInt32 nAutosendPack;    //自动发送标签
        public UInt32 nDeviceID;        //信息发送标签
    }

    /// <summary>
    /// C2000NETSETTING扩展区:其它型号的Modbus参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ModbusInfo
    {
        public Int32 nModbusMode;
        public Int32 nModbusPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szModbusPeerName; //对端MODBUS的域名或者IP
        public Int32 nModbusPeerPort;
        public Int32 nLowerDeviceCom;   //下位机对应的串口号
    }
}

/*
 * Defines the managed shapes shared with the device library: callback signatures handed to the
 * KonNaDAPI wrapper, protocol and result-code enums, and structs whose field order, fixed-size
 * strings and fixed-size arrays reproduce the binary layouts exchanged with the library. Several
 * setting structs begin with the same run of fields, Password through Name, and differ only in
 * their tails. The Wi-Fi and 4G structs embed DeviceComSettingStruct first, so their leading bytes
 * match it. Structs without an explicit StructLayout still lay out sequentially with default
 * alignment, while those marked Pack = 1 have no padding. Changing a field's type, order,
 * SizeConst or packing therefore moves every offset after it.
 */
using System;
using System.Runtime.InteropServices;

namespace LanraBex.DeviceAPI
{
    //-------------------------------
    //委托函数==>Delegate.cs
    //-------------------------------
	/// <summary>
	/// 侦听收到连接后回调函数的原型
	/// </summary>
	/// <param name="hAcceptConnect">Accpet返回的通讯通道句柄</param>
	/// <param name="hConnec">返回的监听通讯通道句柄</param>
	/// <param name="pParam">用户自定义数据</param>
	public delegate void FN_lpOnTcpOpen(IntPtr hAcceptConnect, IntPtr hConnec, IntPtr pParam);
	/// <summary>
	/// 通讯通道关闭回调
	/// </summary>
	/// <param name="hConnect">通讯通道句柄</param>
	/// <param name="pParam">用户定义参数</param>
	public delegate void FN_lpOnTcpClose(IntPtr hConnect, IntPtr pParam);

    /// <summary>
    /// 执行Modbus命令的回调函数原型
    /// </summary>
    /// <param name="hDevice">串口设备</param>
    /// <param name="nCmd">Modbus协议命令字</param>
    /// <param name="dwStart">起始寄存器</param>
    /// <param name="dwCount">寄存器数量</param>
    /// <param name="pData">数据缓冲区</param>
    /// <param name="dwDataCount">结果数量</param>
    /// <param name="pParam">回调函数自定义数据</param>
    /// <param name="nModbusError">执行出错时候的错误信息</param>
    public delegate void FN_lpGetRegisterValue(IntPtr hDevice, Int32 nCmd, Int32 dwStart, Int32 dwCount, IntPtr pData, Int32 dwDataCount, IntPtr pParam, Int32 nModbusError);
    /// <summary>
    /// 当目标物理设备自动定时发送0x03 0x04命令后的回调函数
    /// </summary>
    /// <param name="hDevice">绑定后的设备</param>
    /// <param name="nCmd">定时发送的命令</param>
    /// <param name="nResponseDataBytes">主站要模拟从站的数据字节数</param>
    /// <param name="pData">存储数据的缓冲区</param>
    /// <param name="nCount">数据个数</param>
    /// <param name="pParam">回调函数指定的自定义数据</param>
    public delegate void FN_lpOnAutoSendRegValue(IntPtr hDevice, Int32 nCmd, Int32 nResponseDataBytes, IntPtr pData, Int32 nCount, IntPtr pParam);
    /// <summary>
    /// 当KonNaD API库收到通知的时候，执行回调函数的原型
    /// </summary>
    /// <param name="hEventObject">收到通知的对象句柄</param>
    /// <param name="nEventState">当前返回的方法对应KND_INVOKING_OBJECT_METHOD中定义的方法值</param>
    /// <param name="pParam">回调函数自定义数据</param>
    /// <param name="hEventReferenceObject"></param>
    /// <returns></returns>
    public delegate Int32 FN_lpOnKndEventNotify(IntPtr hEventObject, Int32 nEventNotifyCode, Int32 nEventState, IntPtr pParam, IntPtr hEventReferenceObject);
    /// <summary>
    /// 一个KonNaD API库的句柄被关闭以后执行的回调函数，这给用户提供了一个通过句柄对象枚举句柄的机制
    /// </summary>
    /// <param name="hKndHandle"></param>
    /// <param name="nHandleType"></param>
    /// <param name="pParam"></param>
    public delegate void FN_lpOnKndHandleClosing(IntPtr hKndHandle, Int32 nHandleType, IntPtr pParam);
    /// <summary>
    /// 数据通讯回调函数的原型
    /// </summary>
    /// <param name="hEventDevice"></param>
    /// <param name="hEventConnect"></param>
    /// <param name="nTransferMode"></param>
    /// <param name="nTransferBytes"></param>
    /// <param name="pTransferData"></param>
    /// <param name="pParam"></param>
    public delegate void FN_lpOnKndTransferDataNotify(IntPtr hEventDevice, IntPtr hEventConnect, Int32 nTransferMode, Int32 nTransferBytes, System.IntPtr pTransferData, IntPtr pParam);

    /// <summary>
    /// 系统内建的设备配置信息
    /// </summary>
    public enum DeviceProtocolType
    {
        /// <summary>
        /// RTU协议，不带CRC校验
        /// </summary>
        IO = 0,
        /// <summary>
        /// Lora协议
        /// </summary>
        Lora = 1,
        /// <summary>
        /// 透明传输的DTU协议
        /// </summary>
        DTU = 2

    }

    /// <summary>
    /// Combines the common network prefix with a socket sub-struct and a serial sub-struct. With
    /// default alignment every prefix field already falls on its natural boundary: Password at 0,
    /// IPAddr 4, ListenPort 8, Mask 12, GateWay 16, AutoIPAddress 20, ServerName 24, ServerPort 88,
    /// DnsServer 92, WorkType 96, AutoUploadData 100, DeviceId 102 and Name 104. The prefix ends at
    /// byte 124, where SocketSetting starts.
    /// </summary>
    public struct DeviceComSettingStruct
    {
        public UInt32 Password;
        /// <summary>
        /// Marshaling copies exactly SizeConst elements, so the array has to be allocated with four
        /// bytes before the struct is passed; a shorter array cannot be marshaled into the fixed
        /// slot.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        /// <summary>
        /// ByValTStr reserves 64 characters including the terminator, so at most 63 characters
        /// survive marshaling and longer text is cut off; with the default ANSI character set this
        /// slot is 64 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public Int32 WorkType;
        /// <summary>
        /// AutoUploadData and DeviceId are two UInt16 values sharing one four-byte slot, which
        /// keeps Name at offset 104 without padding.
        /// </summary>
        public UInt16 AutoUploadData;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        /// <summary>
        /// SocketSettingStruct is declared with Pack = 1, so it contributes 4 + 1024 + 1024 = 2052
        /// bytes with no internal padding, and ComSetting follows it directly.
        /// </summary>
        public SocketSettingStruct SocketSetting;
        public ComSettingStruct ComSetting;
    }

    /// <summary>
    /// Pack = 1 keeps each entry at exactly four bytes, model first and 485 address second, so an
    /// array of entries can be walked in 4-byte steps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CascadeDeviceInfo
    {
        public UInt16 dwModel;	//级联设备型号
        public UInt16 nAddress485;	//级联设备485地址
    };

    /// <summary>
    /// No Pack is set, so with default alignment one padding byte follows nCmd to put nRegStart at
    /// offset 2, giving a 6-byte struct; adding Pack = 1 would shrink it to 5 bytes and move both
    /// register fields.
    /// </summary>
    public struct DvcConfig_Reg
    {
        public Byte nCmd;
        public UInt16 nRegStart;
        public UInt16 nRegCount;
    }


    public struct DvcConfig
    {
        public Int32 m_dwModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt32[] Flag;
        public Int32 ConfigCount;
        public Int32 SettingBufferSize;
        public Int32 nComCount;
        /// <summary>
        /// SizeConst = 1 means only one DvcConfig_Reg entry is marshaled in either direction,
        /// inside this managed struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public DvcConfig_Reg[] RegConfig;
    }

    /// <summary>
    /// Shares the 124-byte prefix of DeviceComSettingStruct and replaces its socket and serial
    /// sub-structs with a fixed list of per-port settings.
    /// </summary>
    public struct DeviceMultiComSettingStruct
    {
        public UInt32 Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public Int32 WorkType;
        public UInt16 AutoUploadData;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        /// <summary>
        /// Ten MultiComSettingStruct entries are always marshaled, so the array must hold ten
        /// elements even when fewer are filled in.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public MultiComSettingStruct[] ComSettingList;
    }

    /// <summary>
    /// Starts with a full DeviceComSettingStruct, so its leading bytes can be read as that struct,
    /// and it matches DeviceWIFISettingStruct field for field through STAPwd before adding
    /// ProtocolType and RegisterData.
    /// </summary>
    public struct Device4GIOSettingStruct
    {
        public DeviceComSettingStruct BaseSettingStruct;
        public Int32 NetWorkType;//AP=0,SATA=1,AP_STA=2
        public Int32 APChannel;
        /// <summary>
        /// SSID slots hold 32 characters and password slots 64, each including the terminator, so
        /// the usable lengths are 31 and 63.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string APSSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string APPwd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string STASSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string STAPwd;
        public Int32 ProtocolType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string RegisterData;
    }

    public struct DeviceWIFISettingStruct
    {
        public DeviceComSettingStruct BaseSettingStruct;
        public Int32 NetWorkType;//AP=0,SATA=1,AP_STA=2
        public Int32 APChannel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string APSSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string APPwd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string STASSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string STAPwd;
    }

    /// <summary>
    /// The sizes add up with no padding under default alignment: a 4-byte address, a 2-byte port at
    /// offset 4, three single bytes at 6, 7 and 8, and the 3-byte Saved block at 9, for 12 bytes in
    /// total.
    /// </summary>
    public struct DestinationHostStruct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DestinationHostIPAddr;
        public UInt16 DestinationHostPort;
        public Byte DestinationHostMinId;
        public Byte DestinationHostMaxId;
        public Byte DestinationHostIdOffSet;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Saved;
    }

    /// <summary>
    /// Pack = 1 removes trailing padding: the 124-byte common prefix plus ComWorkType, Baudrate and
    /// Parity makes 127 bytes, where default alignment would round the struct up to 128.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LoraSettingStruct
    {
        public UInt32 Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public Int32 WorkType;
        public UInt16 AutoUploadData;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        public Byte ComWorkType;
        /// <summary>
        /// Baudrate and Parity are single bytes here, unlike the Int32 fields of the same names in
        /// ComSettingStruct and DeviceCom140SettingStruct.
        /// </summary>
        public Byte Baudrate;
        public Byte Parity;
    }



    /// <summary>
    /// Same 124-byte prefix as DeviceComSettingStruct, followed directly by four Int32 serial
    /// parameters instead of the socket and serial sub-structs, so offsets 124, 128, 132 and 136
    /// hold Baudrate, Databit, Parity and Stopbit, ending at 140.
    /// </summary>
    public struct DeviceCom140SettingStruct
    {
        public UInt32 Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public Int32 WorkType;
        public UInt16 AutoUploadData;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        public Int32 Baudrate;
        public Int32 Databit;
        public Int32 Parity;
        public Int32 Stopbit;
    }


    /// <summary>
    /// Codes run consecutively from 0x10001 to 0x1000D, all above the 16-bit range, and the int
    /// base type lets an Int32 result be cast to this enum directly.
    /// </summary>
    public enum CmdResultCode : int
    {
        RC_0x10001 = 0x00010001,//0x10001 执行完毕无数据返回
        RC_0x10002 = 0x00010002,//0x10002 Scoket通讯超时，设备无响应
        RC_0x10003 = 0x00010003,//0x10003 Scoket通讯出错
        RC_0x10004 = 0x00010004,//0x10004 串口通道已经关闭或被占用
        RC_0x10005 = 0x00010005,//0x10005 虚拟串口已经关闭或被占用
        RC_0x10006 = 0x00010006,//0x10006 串口通讯超时，没有收到正确响应
        RC_0x10007 = 0x00010007,//0x10007 0x10007 串口通讯出错
        RC_0x10008 = 0x00010008,//0x10008 数据长度超出最大值，传入参数错误
        RC_0x10009 = 0x00010009,//0x10009 调用者传入的LpKndHandle无效
        RC_0x1000A = 0x0001000A,//0x1000A 命令成功发出，但没有有效执行完毕
        RC_0x1000B = 0x0001000B,//0x1000B 命令成功发出，设备返回错误码，设备不支持此命令
        RC_0x1000C = 0x0001000C,//0x1000C 参数不对
        RC_0x1000D = 0x0001000D,//0x1000D 密码错误
    };

    /// <summary>
    /// Holds three buffers, each described by a capacity, a filled size and an unmanaged pointer,
    /// and is passed by ref to MakeCovtConfigDataFromXml_Version. The IntPtr fields are 4 bytes in
    /// a 32-bit process and 8 in a 64-bit one, so every offset after m_pConfigData depends on
    /// process bitness.
    /// </summary>
    public struct CovtConfigData
    {
        public UInt32 m_dwError;
        public UInt32 m_dwFunction;
        public UInt32 m_nConfigDataBufferSize;
        public UInt32 m_nConfigDataSize;
        public IntPtr m_pConfigData;
        public UInt32 m_nPointTableBufferSize;
        public UInt32 m_nPointTableSize;
        public IntPtr m_pPointTable;
        public UInt32 m_nMuxBaseTableBufferSize;
        public UInt32 m_nMuxBaseTableSize;
        public IntPtr m_pMuxBaseTable;
    }



    /// <summary>
    /// Three UInt16 fields make a 6-byte struct; GetHandleInfoW documents ver = 1 as returning this
    /// shape, so that buffer needs at least 6 bytes.
    /// </summary>
    public struct KndHandleType
    {
        public UInt16 nHandleInfoSize;
        public UInt16 nVer;
        public UInt16 enKndHandleType;
    };

    /// <summary>
	///设备结构的基础信息
	/// </summary>
	public struct DeviceInfoBase
    {
        /// <summary>
        /// 句柄类型
        /// </summary>
        public KndHandleType m_Type;
        /// <summary>
        /// DeviceType中预定义的设备型号
        /// </summary>
        public UInt32 m_nModel; //设备型号
        /// <summary>
        /// 记录设备的当前状态
        /// </summary>
        public UInt32 m_enFlag; //设备执行命令情况
        /// <summary>
        /// 通讯超时结构
        /// </summary>
        COMMTIMEOUTS comTimeOut;
        /// <summary>
        /// 通讯通道的句柄
        /// </summary>
        public IntPtr m_hConnect; //通讯通道句柄
    }

    /// <summary>
    ///超时结构
    /// </summary>
    public struct COMMTIMEOUTS
    {
        /// <summary>
        /// The fields mirror the Win32 COMMTIMEOUTS structure, all in milliseconds:
        /// ReadIntervalTimeout limits the gap between two received bytes, and a read's total limit
        /// is multiplier times bytes requested plus constant, so a multiplier of 10 and constant of
        /// 100 allow 10 × 50 + 100 = 600 ms for a 50-byte read; the write fields combine the same
        /// way.
        /// </summary>
        public uint ReadIntervalTimeout;
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }


    /// <summary>
    /// 串口连接属性
    /// </summary>
    public struct ComSettingStruct
    {
        /// <summary>
        /// 波特率
        /// </summary>
        public Int32 Baudrate;
        /// <summary>
        /// 数据位
        /// </summary>
        public Int32 Databit;
        /// <summary>
        /// 校验
        /// </summary>
        public Int32 Parity;
        /// <summary>
        /// 终止
        /// </summary>
        public Int32 Stopbit;
        /// <summary>
        /// 流控制
        /// </summary>
        public Int32 FlowControl;
        /// <summary>
        /// 当前客户端通讯状态不稳定的时候，接收客户端数据时候的接收上限值
        /// </summary>
        public uint BytesIntervalTimeOut;
        /// <summary>
        /// 最大帧长度
        /// </summary>
        public Int32 MaxFrameLength;
        /// <summary>
        /// 数据起始帧特征码长度
        /// </summary>
        public Int32 DataStartFrameIndexLength;
        /// <summary>
        /// 数据起始帧特征码
        /// </summary>
        public Int32 DataStartFrameIndex;
        /// <summary>
        /// 数据结束帧特征码长度
        /// </summary>
        public Int32 DataEndFrameIndexLength;
        /// <summary>
        /// 数据结束帧特征码
        /// </summary>
        public Int32 DataEndFrameIndex;
        /// <summary>
        /// 协议类型
        /// </summary>
        public Int32 WorkType;
    };



    /// <summary>
    /// Field order differs from the other setting structs: DeviceId and Name come before WorkType,
    /// and ListenPort follows WorkType. With default alignment DeviceId sits at 24 and Name at 26
    /// to 46, and two padding bytes put WorkType at 48, so this struct cannot be overlaid on
    /// DeviceComSettingStruct.
    /// </summary>
    public struct ConverterSettingStruct
    {
        public UInt32 Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        public Int32 WorkType;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        //串口参数
        public Int32 Baudrate;
        public Int32 Databit;
        public Int32 Parity;
        public Int32 Stopbit;
        public Int32 FlowControl;
        //串口数据帧空闲时间
        public UInt32 IntervalTimeOut;
        //端口工作方式设置
        public Int32 SerialPortWorkType;
        //关联的从设备数量
        public UInt32 SubDeviceCount;
        //子设备关联表
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] SubDevices;
    }

    /// <summary>
    /// Prefixes the shared network fields with Time, a 6-byte MAC, a UInt16 Saved and a 16-byte
    /// password array, 28 bytes in all, so IPAddr lands at offset 28 instead of 4 and there is no
    /// UInt32 Password.
    /// </summary>
    public struct CustomASettingStruct
    {
        public UInt32 Time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] MAC;
        public UInt16 Saved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Password;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IPAddr;
        public UInt32 ListenPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] GateWay;
        public Int32 AutoIPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ServerName;
        public UInt32 ServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DnsServer;
        public Int32 WorkType;
        public UInt16 AutoUploadData;
        public UInt16 DeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string Name;
        /// <summary>
        /// From IPAddr to ComSetting the fields repeat DeviceComSettingStruct's sequence, each 24
        /// bytes further along.
        /// </summary>
        public SocketSettingStruct SocketSetting;
        public ComSettingStruct ComSetting;
    }

    /// <summary>
    /// Pack = 1 makes the size exactly 4 + 1024 + 1024 = 2052 bytes. Url is a raw byte array rather
    /// than a string, so callers encode the text and any terminator into it themselves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SocketSettingStruct
    {
        /// <summary>
        /// 通讯设备使用的Modecol
        /// </summary>
        public int WorkProtocolType;
        /// <summary>
        /// 当协议为HTTPClient方式的时候，保存URL
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] Url;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] SavedParam;
    }
}

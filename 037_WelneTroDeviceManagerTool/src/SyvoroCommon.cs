/*
 * Declares the device kind and product class enums and the structs that mirror device
 * configuration blocks for marshaling. The C# structs use sequential layout with natural alignment
 * by default. The ByValArray and ByValTStr attributes make the arrays and strings fixed-size
 * inline fields, so Marshal.SizeOf and the field offsets are fixed. Arrays assigned to these
 * fields must match SizeConst when they are marshaled to unmanaged memory.
 */
using System;

using System.Runtime.InteropServices;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceTypeEnum
    {
        /// <summary>
        /// 网口设备
        /// </summary>
        NetWorkDevice,

        /// <summary>
        /// 串口设备
        /// </summary>
        SerialPortDevice
    }
    /// <summary>
    /// IO, LANRABEX, DTU, S3 and Lora take the values 0 to 4.
    /// </summary>
    public enum SyvoroClass
    {
        IO,
        LANRABEX,
        DTU,
        S3,
        Lora,
        //旧名称：IO设备
        GPRS = IO,
        M1 = IO
    }

    #region modbus网关设置结构体

    /// <summary>
    /// 主机地址结构体
    /// </summary>
    public struct DestinationHostStruct
    {
        /// <summary>
        /// With default packing, this struct takes 12 bytes: 4 for the address, 2 for the port at
        /// offset 4, three id bytes at 6 to 8, and 3 spare bytes at 9 to 11.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*目标主机IP地址，网络字节序，D-L*/)]
        public System.Byte[] DestinationHostIPAddr;

        public ushort DestinationHostPort;

        public byte DestinationHostMinId;

        public byte DestinationHostMaxId;

        public byte DestinationHostIdOffSet;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3/*备用*/)]
        public System.Byte[] Saved;
    }

    /// <summary>
    /// Modbus网关订制设置子结构体
    /// </summary>
    public struct ModbusGatewaySubSettingStruct
    {

        /// <summary>
        /// The fields before the host array take 20 bytes (2+2+4+4×1+2+2+4, all aligned), so 32
        /// hosts of 12 bytes give 404 bytes in total.
        /// </summary>
        public ushort ComMasterSlaveType;

        public ushort ComModbusType;

        public uint Baudrate;

        public byte Databit;

        public byte Parity;

        public byte Stopbit;

        public byte ComSaved;

        public ushort HeaderTimeout;

        public ushort SpanTimeout;

        public int ConnectCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32/*主机地址参构体数组，D-L*/)]
        public DestinationHostStruct[] DestinationHost;
    };
    /// <summary>
    /// Modbus网关订制设置子结构体
    /// </summary>
    public struct ModbusGatewaySubSettingStruct1
    {

        /// <summary>
        /// This struct has the same 20-byte header as the 32-host version, but only 10 hosts
        /// follow, so it takes 140 bytes.
        /// </summary>
        public ushort ComMasterSlaveType;

        public ushort ComModbusType;

        public uint Baudrate;

        public byte Databit;

        public byte Parity;

        public byte Stopbit;

        public byte ComSaved;

        public ushort HeaderTimeout;

        public ushort SpanTimeout;

        public int ConnectCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10/*主机地址参构体数组，D-L*/)]
        public DestinationHostStruct[] DestinationHost;
    };
    #endregion


    public struct CanFilterParaUnit
    {
        public byte ft;/*ft is filter tpye. (0-standard frame,1-extended frame)*/
        public byte active;/*1-active,0-disable by user*/
        public byte bits; /* 滤波器组的滤波位数 */
        public byte mode; /* 滤波器的工作模式 */
        public uint id;//CAN ID
        public uint mask;
    };
    public struct CanFilterParam
    {
        /// <summary>
        /// This is 28 units, and each unit takes 12 bytes (four bytes, then two uints), so the
        /// array takes 336 bytes inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7 * 4)]
        public CanFilterParaUnit[] Units;
    };

    public struct MqttCfg
    {
        public byte Mode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserve;
        /// <summary>
        /// Under the default ANSI character set, each ByValTStr field is a fixed byte buffer, so
        /// the struct takes 1+3+128+5×64 = 452 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string URI;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string UserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ClientId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string TxTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string RxTopic;
    }

}

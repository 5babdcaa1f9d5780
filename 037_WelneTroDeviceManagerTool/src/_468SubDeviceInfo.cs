/*
 * Extends _252SubDeviceInfo with network type, hotspot, station and static addressing fields. It
 * converts the whole record to and from a fixed binary layout. SetBytes reads fields in order, and
 * the position advances by reference after each read. GetBytes writes the same fields in the same
 * order and widths. Any field added, removed or resized in one method must be changed in the other
 * in the same way, or the layouts stop matching. The constructor sets the required length and the
 * default serial and socket values.
 */
using System;
using System.Collections.Generic;
namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 终端使用串口2配置信息
    /// </summary>
    public class _468SubDeviceInfo : _252SubDeviceInfo
    {
        /// <summary>
        /// 网络类型
        /// </summary>
        public int NetWorkType;

        /// <summary>
        /// 热点播放信道
        /// </summary>
        public int APChannel;

        /// <summary>
        /// 热点服务SSID
        /// </summary>
        public string APSSID;

        /// <summary>
        /// 热点服务密码
        /// </summary>
        public string APPwd;

        /// <summary>
        /// 需要连接的SSID
        /// </summary>
        public string STASSID;

        /// <summary>
        /// 连接SSID密码
        /// </summary>
        public string STAPwd;

        /// <summary>
        /// DHCP开关
        /// </summary>
        public UInt32 DHCP;

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP;

        /// <summary>
        /// 子网掩码
        /// </summary>
        public string Mask;

        /// <summary>
        /// 网关
        /// </summary>
        public string Gate;

        public _468SubDeviceInfo()
        {
            // Lenth is the minimum number of bytes that SetBytes requires after the given offset.
            this.Lenth = 344;
            this.SocWorkType = 0;
            this.SocLocalPort = 7000;
            this.Server = "10.1.1.1";
            this.ServerPort = 8000;
            this.ComBaudRate = 9600;
            this.ComDataBits = 8;
            this.ComParity = 1;
            this.ComStopBits = 1;
            this.ComControlType = 0;
            ComFrameStartLen = 0;
            ComFrameStartByteOrder = 0;
            ComFrameStopLen = 0;
            ComFrameStopByteOrder = 0;

            this.NetWorkType = 0;
            this.IP = "";
            this.Gate = "";
            this.Mask = "";
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A null buffer or too few bytes is ignored silently, leaving every field as it was.
            // For example, a 400-byte buffer at offset 100 leaves 300 bytes, which is fewer than
            // 344, so nothing is parsed.
            if (data == null || (data.Length - offset) < this.Lenth)
            {
                return;
            }

            // Each read advances offset, so the order of these statements is the record layout
            // itself.
            SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
            SocLocalPort = DeviceDataParse.ReadUInt32(data, ref offset);

            Server = DeviceDataParse.ReadString(data, ref offset, 64);

            ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);

            // A stored 0 means IsUse is true, and any other value means false. GetBytes writes the
            // same inverted mapping.
            IsUse = DeviceDataParse.ReadUInt32(data, ref offset) == 0 ? true : false;
            ComBaudRate = DeviceDataParse.ReadUInt32(data, ref offset);
            ComDataBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComParity = DeviceDataParse.ReadUInt32(data, ref offset);
            ComStopBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComControlType = DeviceDataParse.ReadUInt32(data, ref offset);

            ComTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            ComMaxFrame = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStartLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStartByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);

            // These two fields are read as 16-bit values and written as Short in GetBytes.
            ComType = DeviceDataParse.ReadUInt16(data, ref offset);
            ComWorkType = DeviceDataParse.ReadUInt16(data, ref offset);

            NetWorkType = DeviceDataParse.ReadInt32(data, ref offset);
            APChannel = DeviceDataParse.ReadInt32(data, ref offset);

            // The fixed string widths of 32 and 64 must equal those passed to StringToBytes in
            // GetBytes.
            APSSID = DeviceDataParse.ReadString(data, ref offset, 32);
            APPwd = DeviceDataParse.ReadString(data, ref offset, 64);

            STASSID = DeviceDataParse.ReadString(data, ref offset, 32);
            STAPwd = DeviceDataParse.ReadString(data, ref offset, 64);

            DHCP = DeviceDataParse.ReadUInt32(data, ref offset);

            // The three addresses are read with BytesToIPString and written back with
            // IPStringToBytes.
            IP = DeviceDataParse.BytesToIPString(data, ref offset);
            Mask = DeviceDataParse.BytesToIPString(data, ref offset);
            Gate = DeviceDataParse.BytesToIPString(data, ref offset);
        }

        /// <summary>
        /// Builds the record in the same field order and widths that SetBytes reads, so the result
        /// can be parsed back starting at offset 0.
        /// </summary>
        public override byte[] GetBytes()
        {
            List<byte> data = new List<byte>();
            data.AddRange(DeviceDataParse.ObjectToBytes(this.SocWorkType, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.SocLocalPort, FieldType.Int));

            data.AddRange(DeviceDataParse.StringToBytes(this.Server, 64));
            
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort, FieldType.Int));
            // Inverts the flag: true is written as 0 and false as 1.
            data.AddRange(DeviceDataParse.ObjectToBytes((this.IsUse == true) ? 0 : 1, FieldType.Int));

            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComBaudRate, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComDataBits, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComParity, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComStopBits, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComControlType, FieldType.Int));

            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComTimeout, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComMaxFrame, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStartLen, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStartByteOrder, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStopLen, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStopByteOrder, FieldType.Int));

            // The UInt16 casts give these two fields the Short width that SetBytes reads with
            // ReadUInt16.
            data.AddRange(DeviceDataParse.ObjectToBytes((UInt16)this.ComType, FieldType.Short));
            data.AddRange(DeviceDataParse.ObjectToBytes((UInt16)this.ComWorkType, FieldType.Short));

            data.AddRange(DeviceDataParse.ObjectToBytes(this.NetWorkType, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(this.APChannel, FieldType.UInt));

            data.AddRange(DeviceDataParse.StringToBytes(this.APSSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(this.APPwd, 64));

            data.AddRange(DeviceDataParse.StringToBytes(this.STASSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(this.STAPwd, 64));

            data.AddRange(DeviceDataParse.ObjectToBytes(this.DHCP, FieldType.Int));

            data.AddRange(DeviceDataParse.IPStringToBytes(this.IP));
            data.AddRange(DeviceDataParse.IPStringToBytes(this.Mask));
            data.AddRange(DeviceDataParse.IPStringToBytes(this.Gate));
            return data.ToArray();
        }
    }
}

/*
 * Holds a sub-device's serial-port settings as a 16-byte block of four 32-bit values, with
 * defaults set in the constructor, and converts that block to and from bytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WelneTro.DeviceManagerTool
{
    public class _140SubDeviceInfo : DeviceInfoBase
    {

        public _140SubDeviceInfo()
        {
            // Lenth is the minimum number of bytes SetBytes requires; the defaults below remain
            // whenever SetBytes rejects its input.
            Lenth = 16;  //结构体长度  
            ComBaudRate = 9600;
            ComDataBits = 8;
            ComParity = 1;
            ComStopBits = 1;
        }
        /// <summary>
        /// 波特率
        /// </summary>
        public uint ComBaudRate { get; set; }
        /// <summary>
        /// 数据位
        /// </summary>
        public uint ComDataBits { get; set; }
        /// <summary>
        /// 校验
        /// </summary>
        public uint ComParity { get; set; }
        /// <summary>
        /// 停止位
        /// </summary>
        public uint ComStopBits { get; set; }

        public override void SetBytes(byte[] data, int offset)
        {
            // Input that is null or has fewer than 16 bytes after offset is ignored and the
            // current values are kept; for example, 20 bytes at offset 8 leave 12 and are
            // rejected.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }
            // offset is a local copy advanced by each ReadUInt32 call, so the fields are read in
            // order and the caller's offset does not move.
            ComBaudRate = DeviceDataParse.ReadUInt32(data, ref offset, false);
            ComDataBits = DeviceDataParse.ReadUInt32(data, ref offset, false);
            ComParity = DeviceDataParse.ReadUInt32(data, ref offset, false);
            ComStopBits = DeviceDataParse.ReadUInt32(data, ref offset, false);
        }

        public override byte[] GetBytes()
        {
            List<byte> list = new List<byte>();
            // Writes the fields in the same order SetBytes reads them.
            list.AddRange(DeviceDataParse.ObjectToBytes(this.ComBaudRate, FieldType.SINT32));
            list.AddRange(DeviceDataParse.ObjectToBytes(this.ComDataBits, FieldType.SINT32));
            list.AddRange(DeviceDataParse.ObjectToBytes(this.ComParity, FieldType.SINT32));
            list.AddRange(DeviceDataParse.ObjectToBytes(this.ComStopBits, FieldType.SINT32));
            return list.ToArray();
        }
    }
}

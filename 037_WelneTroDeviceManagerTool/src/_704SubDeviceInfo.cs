/*
 * Describes one sub-device attached to the unit as a fixed 36-byte record: type and address, a
 * 20-byte name, serial line settings and two frame timeouts. SetBytes and GetBytes walk the same
 * field order. The reserved byte is kept in a private field so it is written back as it was read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _704SubDeviceInfo : DeviceInfoBase
    {
        /// <summary>
        /// Reserved byte of the record, kept only so that GetBytes reproduces what SetBytes read;
        /// it is zero on a newly built instance.
        /// </summary>
        private UInt32 Preserve;
        /// <summary>
        /// 设备类型
        /// </summary>
        public UInt32 DeviceType { get; set; }  // 2 
        /// <summary>
        /// 设备地址
        /// </summary>
        public UInt32 Address { get; set; } // 2 
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; } // 20 
        /// <summary>
        /// 波特率
        /// </summary>
        public UInt32 BaudRate { get; set; } // 4
        /// <summary>
        /// 数据位
        /// </summary>
        public UInt32 DataBits { get; set; } // 1
        /// <summary>
        /// 奇偶位
        /// </summary>
        public UInt32 Pairty { get; set; } // 1
        /// <summary>
        /// 停止位
        /// </summary>
        public UInt32 StopBits { get; set; } // 1
        /// <summary>
        /// 帧头间隔时间，单位毫秒
        /// </summary>
        public UInt32 HeadTimeOut { get; set; } // 2 
        /// <summary>
        /// 帧内字符时间，单位毫秒
        /// </summary>
        public UInt32 IntervalTimeOut { get; set; } // 2
        /// <summary>
        /// These defaults apply when an entry is built rather than parsed: 9600 baud, 8 data bits,
        /// parity code 0, 1 stop bit, a 500 ms head gap and a 20 ms character gap.
        /// </summary>
        public _704SubDeviceInfo() : base()
        {
            // 2+2+20+4+1+1+1+1+2+2 = 36, which is the step the container class advances by for
            // each entry.
            Lenth = 36;
            BaudRate = 9600;
            DataBits = 8;
            Pairty = 0;
            StopBits = 1;
            HeadTimeOut = 500;
            IntervalTimeOut = 20;
        }
        public override void SetBytes(byte[] data, int offset)
        {
            // Short or null input leaves the existing values untouched, including the constructor
            // defaults.
            if (data == null || (data.Length - offset < Lenth))
            {
                return;
            }

            DeviceType = DeviceDataParse.ReadUInt16(data, ref offset);
            Address = DeviceDataParse.ReadUInt16(data, ref offset);
            DeviceName = DeviceDataParse.ReadString(data, ref offset, 20);
            BaudRate = DeviceDataParse.ReadUInt32(data, ref offset);
            DataBits = DeviceDataParse.ReadByte(data, ref offset);
            Pairty = DeviceDataParse.ReadByte(data, ref offset);
            StopBits = DeviceDataParse.ReadByte(data, ref offset);
            Preserve = DeviceDataParse.ReadByte(data, ref offset);
            HeadTimeOut = DeviceDataParse.ReadUInt16(data, ref offset);
            IntervalTimeOut =  DeviceDataParse.ReadUInt16(data, ref offset);
        }

        public override byte[] GetBytes()
        {
            List<byte> bytesList = new List<byte>();
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(DeviceType, FieldType.Int16));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(Address, FieldType.Int16));
            bytesList.AddRange(DeviceDataParse.StringToBytes(DeviceName, 20));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(BaudRate, FieldType.Int32, false));
            // Each of these four settings occupies a single byte, so its useful range is 0 to 255;
            // the cast keeps only the low 8 bits.
            bytesList.Add((byte)DataBits);
            bytesList.Add((byte)Pairty);
            bytesList.Add((byte)StopBits);
            bytesList.Add((byte)Preserve);
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(HeadTimeOut, FieldType.Int16));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(IntervalTimeOut, FieldType.Int16));
            return bytesList.ToArray();
        }
    }
}

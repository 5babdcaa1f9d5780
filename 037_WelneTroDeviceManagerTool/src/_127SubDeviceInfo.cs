/*
 * Holds three one-byte serial settings of a sub-device (work mode, baud-rate code and parity) and
 * converts them to and from a 3-byte form, read and written in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool
{
    public class _127SubDeviceInfo:DeviceInfoBase
    {
        /// <summary>
        /// 工作方式
        /// </summary>
        public UInt32 ComWorkMode
        {
            get;
            set;
        }

        /// <summary>
        /// 波特率代号
        /// </summary>
        public UInt32 ComBaudRate
        {
            get;
            set;
        }

        /// <summary>
        /// 校验位
        /// </summary>
        public UInt32 ComParity
        {
            get;
            set;
        }

        public _127SubDeviceInfo()
        {
            // Lenth is the encoded size in bytes. The defaults are mode 0, baud-rate code 4 and
            // parity 1.
            this.Lenth = 3;
            ComWorkMode = 0;
            ComBaudRate = 4;
            ComParity = 1;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // Leaves the current values unchanged when data is null or fewer than 3 bytes remain
            // after offset. For example, a 10-byte array with offset 8 has only 2 bytes left.
            if (data == null || (data.Length - offset) < Lenth)
            {
                return;
            }

            ComWorkMode = DeviceDataParse.ReadByte(data, ref offset);
            ComBaudRate = DeviceDataParse.ReadByte(data, ref offset);
            ComParity = DeviceDataParse.ReadByte(data, ref offset);
        }

        public override byte[] GetBytes()
        {
            List<byte> list = new List<byte>();
            list.AddRange(DeviceDataParse.ObjectToBytes(ComWorkMode, FieldType.Byte));
            list.AddRange(DeviceDataParse.ObjectToBytes(ComBaudRate, FieldType.Byte));
            list.AddRange(DeviceDataParse.ObjectToBytes(ComParity, FieldType.Byte));
            return list.ToArray();
        }
    }
}

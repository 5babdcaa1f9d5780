/*
 * Two device record classes that convert between typed properties and a fixed-layout byte block.
 * SetBytes reads the fields from a buffer starting at a given offset, and GetBytes writes them
 * back in the same order. Both use DeviceDataParse helpers and pass the offset by reference, so
 * each read moves it past the field just consumed. Lenth is the smallest number of bytes that must
 * remain after the offset before SetBytes reads anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 256M等级子设备数据结构体
    /// </summary>
    public class _256SubDeviceInfo : _252SubDeviceInfo
    {
        public _256SubDeviceInfo()
        {
            // 132 is the 64-byte Server slot plus 17 numeric fields, assuming each ReadUInt32
            // consumes four bytes: 64 + 17 × 4 = 132.
            Lenth = 132;
            SocWorkType = 0;
            SocLocalPort = 7000;
            Server = "10.1.1.1";
            ServerPort = 8000;
            ComBaudRate = 9600;
            ComDataBits = 8;
            ComParity = 1;
            ComStopBits = 1;
            ComControlType = 0;
            ComFrameStartLen = 0;
            ComFrameStartByteOrder = 0;
            ComFrameStopLen = 0;
            ComFrameStopByteOrder = 0;
            ComType = 2;
            ComWorkType = 0;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A null or short buffer leaves every property as it was instead of throwing. For
            // example, a 140-byte buffer read at offset 10 has only 130 bytes left, which is under
            // 132, so nothing is read.
            if (data == null || (data.Length - offset) < Lenth)
                return;

            // This read order is the wire layout and must stay in step with GetBytes. Each call
            // advances offset through ref, so reordering two lines swaps their values.
            SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
            SocLocalPort = DeviceDataParse.ReadUInt32(data, ref offset);
            // Server always takes a fixed 64-byte slot, whatever the length of the text.
            Server = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);
            // The flag is inverted on the wire: a stored 0 means IsUse is true, and any other
            // value means false.
            IsUse = DeviceDataParse.ReadUInt32(data, ref offset) == 0;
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
            ComType = DeviceDataParse.ReadUInt32(data, ref offset);
            ComWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
        }

        public override byte[] GetBytes()
        {
            // Fields are appended in exactly the order SetBytes reads them, so both methods
            // describe one layout.
            List<byte> retList = new List<byte>();
            retList.AddRange(DeviceDataParse.ObjectToBytes(SocWorkType));
            retList.AddRange(DeviceDataParse.ObjectToBytes(SocLocalPort));
            retList.AddRange(DeviceDataParse.StringToBytes(Server, 64));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ServerPort));
            // Writes 0 for true and 1 for false, matching the inverted read in SetBytes.
            retList.AddRange(DeviceDataParse.ObjectToBytes(IsUse ? 0 : 1));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComBaudRate));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComDataBits));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComParity));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComStopBits));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComControlType));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComTimeout));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComMaxFrame));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartLen));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartByteOrder));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopLen));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopByteOrder));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComType));
            retList.AddRange(DeviceDataParse.ObjectToBytes(ComWorkType));

            return retList.ToArray();
        }
    }

    /// <summary>
    /// 840设备的扩展信息
    /// </summary>
    public class _840DeviceExtInfo : DeviceInfoBase
    {
        public _840DeviceExtInfo()
        {
            // The whole block is one four-byte signed DelayTime.
            Lenth = 4;
        }

        int m_DelayTime;
        public int DelayTime
        {
            get
            {
                return m_DelayTime;
            }
            set
            {
                m_DelayTime = value;
            }
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A buffer with fewer than four bytes past offset is ignored, and DelayTime keeps its
            // current value.
            if (data == null || data.Length - offset < Lenth)
                return;

            DelayTime = DeviceDataParse.ReadInt32(data, ref offset);
        }

        public override byte[] GetBytes()
        {
            List<byte> retList = new List<byte>();
            // The explicit FieldType.Int32 names the encoding for DelayTime, so it lines up with
            // the ReadInt32 in SetBytes.
            retList.AddRange(DeviceDataParse.ObjectToBytes(DelayTime, FieldType.Int32));

            return retList.ToArray();
        }
    }
}

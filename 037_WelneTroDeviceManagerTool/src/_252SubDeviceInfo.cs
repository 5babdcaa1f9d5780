/*
 * Holds one fixed 128-byte settings record for a sub-device: a socket mode, local port, 64-byte
 * server name, server port and enable flag, followed by serial-port and frame parameters. The
 * constructor sets defaults, SetBytes reads the serialized fields from a buffer in a fixed order,
 * and GetBytes writes them in that same order. Because of this, any field added, removed or
 * reordered in one method must be changed identically in the other.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _252SubDeviceInfo : DeviceInfoBase
    {
        /************************** MB */
        public uint SocWorkType { get; set; }
        public uint SocLocalPort { get; set; }
        public string Server { get; set; }
        public uint ServerPort { get; set; }

        /// <summary>
        /// In the byte form, 0 means in use and any other value means not in use; SetBytes and
        /// GetBytes both apply this inverted encoding.
        /// </summary>
        public bool IsUse { get; set; }

        /************************** Per */
        public uint ComBaudRate { get; set; }
        public uint ComDataBits { get; set; }
        public uint ComParity { get; set; }
        public uint ComStopBits { get; set; }
        public uint ComControlType { get; set; }

        public uint ComTimeout { get; set; }
        public uint ComMaxFrame { get; set; }
        public uint ComFrameStartLen { get; set; }
        public uint ComFrameStartByteOrder { get; set; }
        public uint ComFrameStopLen { get; set; }
        public uint ComFrameStopByteOrder { get; set; }

        public uint ComType { get; set; }
        /// <summary>
        /// Neither SetBytes nor GetBytes touches this property, so its value exists only in this
        /// object and is not part of the 128 bytes.
        /// </summary>
        public uint ComWorkType { get; set; }
        public _252SubDeviceInfo()
        {
            // With each UINT32 field taking four bytes, 4+4+64+4+4 gives 80 for the socket part,
            // seven serial fields bring the total to 108, and five frame and type fields reach
            // 128.
            Lenth = 128;
            //****************** MB
            SocWorkType = 0;
            SocLocalPort = 7000;
            Server = "10.1.1.1";
            ServerPort = 8000;           
            //****************** Per
            ComBaudRate = 9600;
            ComDataBits = 8;
            ComParity = 1;
            ComStopBits = 1;
            ComControlType = 0;
            //*****************合并通讯参数            
            ComFrameStartLen = 0;
            ComFrameStartByteOrder = 0;
            ComFrameStopLen = 0;
            ComFrameStopByteOrder = 0;
            ComType = 2;
            ComWorkType = 0;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A null or too-short buffer returns without changing anything, so every property
            // keeps its earlier value.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }

            // Each read advances offset past the field it consumes, so the statement order here is
            // the wire layout.
            SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
            SocLocalPort = DeviceDataParse.ReadUInt32(data, ref offset);
            // The server name occupies a fixed 64-byte slot, which matches the 64 passed to
            // StringToBytes in GetBytes.
            Server = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);
            // Only a stored 0 reads as true, which is the inverse of the usual flag convention.
            IsUse = DeviceDataParse.ReadUInt32(data, ref offset) == 0;


            ComBaudRate = DeviceDataParse.ReadUInt32(data, ref offset);
            ComDataBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComParity = DeviceDataParse.ReadUInt32(data, ref offset);
            ComStopBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComControlType = DeviceDataParse.ReadUInt32(data, ref offset);
            ComTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            ComMaxFrame = DeviceDataParse.ReadUInt32(data, ref offset);
            //************************ 合并新增加
            ComFrameStartLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStartByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            ComType = DeviceDataParse.ReadUInt32(data, ref offset);
        }

        public override byte[] GetBytes()
        {
            List<byte> rt = new List<byte>();
            rt.AddRange(DeviceDataParse.ObjectToBytes(SocWorkType, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(SocLocalPort, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.StringToBytes(Server, 64, true));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ServerPort, FieldType.UINT32, false, 0, 1));
            // Writes 0 for true and 1 for false, which is the same encoding SetBytes reads.
            rt.AddRange(DeviceDataParse.ObjectToBytes(IsUse ? 0 : 1, FieldType.UINT32, false, 0, 1));

            rt.AddRange(DeviceDataParse.ObjectToBytes(ComBaudRate, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComDataBits, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComParity, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComStopBits, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComControlType, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComTimeout, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComMaxFrame, FieldType.UINT32, false, 0, 1));
            //*************************** 合并类型
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartLen, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartByteOrder, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopLen, FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopByteOrder , FieldType.UINT32, false, 0, 1));
            rt.AddRange(DeviceDataParse.ObjectToBytes(ComType, FieldType.UINT32, false, 0, 1));
            return rt.ToArray();
        }
    }
}

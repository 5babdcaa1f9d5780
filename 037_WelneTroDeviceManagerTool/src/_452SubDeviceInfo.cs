/*
 * Holds a device's socket, serial and WiFi settings and converts them to and from a 328-byte
 * record. The constructor sets defaults, SetBytes reads the fields from a buffer in a fixed order,
 * and GetBytes writes them back in that same order. Any change to a field's order or width in one
 * method must be matched in the other. The WiFi fields come after the inherited socket and serial
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Adds six WiFi settings to the inherited fields: NetWorkType and APChannel are 4-byte signed
    /// ints on the wire, and the four strings take 32, 64, 32 and 64 bytes.
    /// </summary>
    public class _452SubDeviceInfo : _252SubDeviceInfo
    {
        public int NetWorkType;
        public int APChannel;
        public string APSSID;
        public string APPwd;
        public string STASSID;
        public string STAPwd;

        public _452SubDeviceInfo():base()
        {
            // Record size: 15 four-byte values plus the 64-byte Server field make 124, two
            // two-byte values bring it to 128, the two WiFi ints to 136, and 192 bytes of WiFi
            // strings to 328.
            Lenth = 328;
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
            // Fields not assigned here, such as APChannel and the WiFi strings, keep what the base
            // constructor or C# defaults give them.
            NetWorkType = 0;
        }


        public override void SetBytes(byte[] data, int offset)
        {
             // A null or too-short buffer is ignored and every field keeps its value; e.g. offset
             // 10 in a 300-byte array leaves 290 bytes, fewer than 328.
             if(data == null || data.Length - offset < Lenth)
             {
                 return;
             }
             // offset is this method's own copy, advanced by each read, so the caller's offset
             // does not move.
             SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
             SocLocalPort =DeviceDataParse.ReadUInt32(data, ref offset);
             Server = DeviceDataParse.ReadString(data, ref offset, 64);
             ServerPort =DeviceDataParse.ReadUInt32(data, ref offset);
             // IsUse is stored inverted: 0 on the wire means true, and GetBytes writes 0 for true,
             // so a round trip keeps the value.
             IsUse =DeviceDataParse.ReadUInt32(data, ref offset) == 0;
             ComBaudRate =DeviceDataParse.ReadUInt32(data, ref offset);
             ComDataBits =DeviceDataParse.ReadUInt32(data, ref offset);
             ComParity =DeviceDataParse.ReadUInt32(data, ref offset);
             ComStopBits =DeviceDataParse.ReadUInt32(data, ref offset);
             ComControlType =DeviceDataParse.ReadUInt32(data, ref offset);
             ComTimeout =DeviceDataParse.ReadUInt32(data, ref offset);
             ComMaxFrame =DeviceDataParse.ReadUInt32(data, ref offset);
             ComFrameStartLen =DeviceDataParse.ReadUInt32(data, ref offset);
             ComFrameStartByteOrder =DeviceDataParse.ReadUInt32(data, ref offset);
             ComFrameStopLen =DeviceDataParse.ReadUInt32(data, ref offset);
             ComFrameStopByteOrder =DeviceDataParse.ReadUInt32(data, ref offset);
             ComType =DeviceDataParse.ReadUInt16(data, ref offset);
             ComWorkType =DeviceDataParse.ReadUInt16(data, ref offset);

             // The WiFi block begins 128 bytes into the record, right after the two 16-bit serial
             // fields.
             NetWorkType = DeviceDataParse.ReadInt32(data, ref offset);
             APChannel = DeviceDataParse.ReadInt32(data, ref offset);
             APSSID = DeviceDataParse.ReadString(data, ref offset, 32);
             APPwd = DeviceDataParse.ReadString(data, ref offset, 64);
             STASSID = DeviceDataParse.ReadString(data, ref offset, 32);
             STAPwd = DeviceDataParse.ReadString(data, ref offset, 64);
        }

        public override byte[] GetBytes()
        {
            List<byte> resultListArrByte = new List<byte>();
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(SocWorkType, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(SocLocalPort, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.StringToBytes(Server, 64, true));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ServerPort, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(this.IsUse ? 0 : 1, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComBaudRate, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComDataBits, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComParity, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComStopBits, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComControlType, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComTimeout, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComMaxFrame, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartLen, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartByteOrder, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopLen, FieldType.UINT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopByteOrder, FieldType.UINT, false, 0, 1));
            // The casts to ushort match the two-byte reads of ComType and ComWorkType in SetBytes.
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes((ushort)ComType, FieldType.USHORT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes((ushort)ComWorkType, FieldType.USHORT, false, 0, 1));
            
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(NetWorkType, FieldType.INT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.ObjectToBytes(APChannel, FieldType.INT, false, 0, 1));
            resultListArrByte.AddRange(DeviceDataParse.StringToBytes(APSSID, 32, true));
            resultListArrByte.AddRange(DeviceDataParse.StringToBytes(APPwd, 64, true));
            resultListArrByte.AddRange(DeviceDataParse.StringToBytes(STASSID, 32, true));
            resultListArrByte.AddRange(DeviceDataParse.StringToBytes(STAPwd, 64, true));
           
            return resultListArrByte.ToArray();
        }
    }
}

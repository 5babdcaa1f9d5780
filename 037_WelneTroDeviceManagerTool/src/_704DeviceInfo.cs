/*
 * Holds a device's network, server and identity settings and converts them to and from one binary
 * record. SetBytes reads the fields in a fixed order, with each DeviceDataParse reader advancing a
 * shared offset. GetBytes writes them back in the same order, so a parsed record can be edited and
 * sent back. The device name is written by a private helper that fills its 20-byte slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelneTro.DeviceManagerTool
{
    public class _704DeviceInfo : DeviceInfoBase
    {

        public UInt32 Password { get; set; }
        public string IP { get; set; }
        public UInt32 Port { get; set; }
        public string Mask { get; set; }
        public string Gate { get; set; }
        public bool AutoIP { get; set; }
        public string Server { get; set; }
        public UInt32 ServerPort { get; set; }
        public string DNS { get; set; }
        public UInt32 WorkMode { get; set; }
        public bool AutoUpload { get; set; }
        public UInt32 DeviceID { get; set; }
        public string DeviceName { get; set; }

        public _704DeviceInfo() : base()
        {
            // Minimum number of bytes SetBytes requires after the offset.
            Lenth = 124;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // Null or short input is ignored, leaving every property at its previous value rather
            // than half filled.
            if (data == null || (data.Length - offset < Lenth))
            {
                return;
            }

            // The order of these calls is the record layout; it must stay identical to the write
            // order in GetBytes.
            Password = DeviceDataParse.ReadUInt32(data, ref offset);
            IP = DeviceDataParse.BytesToIPString(data, ref offset);
            Port = DeviceDataParse.ReadUInt32(data, ref offset);
            Mask = DeviceDataParse.BytesToIPString(data, ref offset);
            Gate = DeviceDataParse.BytesToIPString(data, ref offset);
            // Only a stored value of exactly 1 reads as true; 0 or any other value gives false.
            AutoIP = DeviceDataParse.ReadUInt32(data, ref offset) == 1;
            Server = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);
            DNS = DeviceDataParse.BytesToIPString(data, ref offset);
            WorkMode = DeviceDataParse.ReadUInt32(data, ref offset);
            AutoUpload = DeviceDataParse.ReadUInt16(data, ref offset) == 1;
            // Takes two bytes in the record, matching how GetBytes writes it, although the
            // property is 32-bit.
            DeviceID =  DeviceDataParse.ReadUInt16(data, ref offset);
            DeviceName = DeviceDataParse.ReadString(data, ref offset, 20);
        }

        public override byte[] GetBytes()
        {
            List<byte> bytesList = new List<byte>();
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(Password, FieldType.Int32, false));
            bytesList.AddRange(DeviceDataParse.IPStringToBytes(IP));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(Port, FieldType.Int32, false));
            bytesList.AddRange(DeviceDataParse.IPStringToBytes(Mask));
            bytesList.AddRange(DeviceDataParse.IPStringToBytes(Gate));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(AutoIP?1:0, FieldType.Int32, false));
            bytesList.AddRange(DeviceDataParse.StringToBytes(Server, 64));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(ServerPort, FieldType.Int32, false));
            bytesList.AddRange(DeviceDataParse.IPStringToBytes(DNS));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(WorkMode, FieldType.Int32, false));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(AutoUpload ? 1 : 0, FieldType.Int16));
            bytesList.AddRange(DeviceDataParse.ObjectToBytes(DeviceID, FieldType.Int16));
            bytesList.AddRange(DeviceNameToBytes(DeviceName, 20));
            return bytesList.ToArray();
        }

        /// <summary>
        /// Encodes the name one character at a time in GB2312, so a multi-byte character is never
        /// cut in half. It stops before the total would pass dataLength - 1, which keeps at least
        /// one trailing zero byte, then zero-fills up to dataLength. Example with dataLength 20:
        /// nine two-byte characters give 18 bytes, and a tenth would make 20 &gt; 19, so the loop
        /// stops and 2 zero bytes follow.
        /// </summary>
        private byte[] DeviceNameToBytes(string deviceName, int dataLength)
        {
            List<byte> bytesList = new List<byte>();
            for (int i = 0; i < deviceName.Length; i++)
            {
                var chs = Encoding.GetEncoding("GB2312").GetBytes(deviceName[i].ToString());
                if (bytesList.Count + chs.Length > (dataLength - 1))
                {
                    break;
                }
                bytesList.AddRange(chs);
            }

            if (bytesList.Count < dataLength)
            {
                bytesList.AddRange(new byte[dataLength - bytesList.Count]);
            }

            return bytesList.ToArray();
        }
    }
}

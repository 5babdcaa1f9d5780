/*
 * Holds a fixed 40-byte network record made up of three addresses, an auto-address flag, two
 * 16-bit values and a 20-byte name. SetBytes and GetBytes convert this record to and from bytes in
 * one shared field order.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _680DeviceInfo : DeviceInfoBase
    {
        public string IP { get; set; }
        public string Mask { get; set; }
        public string Gate { get; set; }
        public bool AutoIP { get; set; }
        public ushort IPTCPInputRange { get; set; }
        public ushort M8Verison { get; set; }
        public string IPTCPName { get; set; }
        public _680DeviceInfo()
        {
            // The 20-byte name, the two 16-bit values and the 32-bit flag take 28 bytes, which
            // leaves 12 of the 40 bytes for the three addresses.
            Lenth = 40;
        }
        public override void SetBytes(byte[] data, int offset)
        {
            // A null or too-short buffer leaves every property unchanged.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }
            IP = DeviceDataParse.BytesToIPString(data, ref offset);
            Mask = DeviceDataParse.BytesToIPString(data, ref offset);
            Gate = DeviceDataParse.BytesToIPString(data, ref offset);
            // Only a stored 1 reads as true; GetBytes writes back either 1 or 0.
            AutoIP = DeviceDataParse.ReadUInt32(data, ref offset) == 1;
            IPTCPInputRange = DeviceDataParse.ReadUInt16(data, ref offset);
            M8Verison = DeviceDataParse.ReadUInt16(data, ref offset);
            IPTCPName = DeviceDataParse.ReadString(data, ref offset, 20);
        }

        public override byte[] GetBytes()
        {
            List<byte> rev = new List<byte>();
            rev.AddRange(DeviceDataParse.IPStringToBytes(IP));
            rev.AddRange(DeviceDataParse.IPStringToBytes(Mask));
            rev.AddRange(DeviceDataParse.IPStringToBytes(Gate));
            rev.AddRange(DeviceDataParse.ObjectToBytes(AutoIP ? 1 : 0, FieldType.UINT32));
            rev.AddRange(DeviceDataParse.ObjectToBytes(IPTCPInputRange, FieldType.UINT16, false, 0, 1));
            rev.AddRange(DeviceDataParse.ObjectToBytes(M8Verison, FieldType.UINT16, false, 0, 1));
            // The 20-byte length matches the slot that SetBytes reads, which keeps the record at
            // exactly 40 bytes.
            rev.AddRange(DeviceDataParse.StringToBytes(IPTCPName, 20, true));
            return rev.ToArray();
        }
    }
}

/*
 * Reads and writes a 24-byte record: a 32-bit ProtocolType followed by a 20-byte RegisterData
 * string. SetBytes returns without changes when fewer than 24 bytes remain after offset. GetBytes
 * emits the fields in the same order, with the string fixed at 20 bytes.
 */
using System.Collections.Generic;
using System.Linq;
using LanraBex.Entity;

namespace WelneTro.DeviceManagerTool
{
    public class _4GIODeviceInfo : RegisterDeviceInfo
    {
        public int ProtocolType;

        public _4GIODeviceInfo()
        {
            // 24 bytes is the 4-byte int plus the 20-byte string.
            this.Lenth = 24;

            ProtocolType = 0;
            RegisterData = "";

        }

        public override void SetBytes(byte[] data, int offset)
        {
            if (data == null || (data.Length - offset) < this.Lenth) { return; }

            // The offset is passed by ref, so each read advances it past the field it consumed.
            ProtocolType = DeviceDataParse.ReadInt32(data, ref offset);
            RegisterData = DeviceDataParse.ReadString(data, ref offset, 20);
        }

        public override byte[] GetBytes()
        {
            List<byte> tmpList = new List<byte>();
            tmpList.AddRange(DeviceDataParse.ObjectToBytes(ProtocolType, FieldType.int32));
            tmpList.AddRange(DeviceDataParse.StringToBytes(RegisterData, 20, true));
            return tmpList.ToArray();
        }

    }

}

/*
 * Reads and writes the settings record of a device variant that shares every property of
 * _224DeviceInfo but has no encrypted-password block. SetBytes and GetBytes walk the same fields
 * in the same order, so a change to one must be mirrored in the other to keep the byte layout
 * symmetrical.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _192DeviceInfo : _224DeviceInfo
    {
        private string m_MAC = "";
        public _192DeviceInfo(string mac)
            : base(mac)
        {
            // Replaces the 140 set by the base constructor. 124 is 16 less, the size of the
            // encrypted-password block this layout omits, and SetBytes uses it to reject buffers
            // that are too short.
            Lenth = 124;
            m_MAC = mac;
        }

        /// <summary>
        /// 通过一个字节数组设置数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="offset">偏移</param>
        public override void SetBytes(byte[] data, int offset)
        {
            // Null or too-short input leaves every property unchanged rather than throwing. For
            // example, a 200-byte buffer read from offset 100 has only 100 bytes left and is
            // ignored.
            if (data == null || (data.Length - offset) < Lenth)
                return;

            this.Password = DeviceDataParse.ReadUInt32(data, ref offset, false).ToString();
            this.IP = DeviceDataParse.BytesToIPString(data, ref offset);
            this.Mask = DeviceDataParse.BytesToIPString(data, ref offset);
            this.Gate = DeviceDataParse.BytesToIPString(data, ref offset);
            this.AutoIP = (DeviceDataParse.ReadUInt32(data, ref offset, false) == 1);
            this.DNS = DeviceDataParse.BytesToIPString(data, ref offset);
            this.DeviceID = DeviceDataParse.ReadUInt32(data, ref offset, false);
            this.DeviceName = DeviceDataParse.ReadString(data, ref offset, 20);
            this.WorkMode = DeviceDataParse.ReadUInt32(data, ref offset, false);
            this.Port = DeviceDataParse.ReadUInt32(data, ref offset, false);
            this.Server = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort = DeviceDataParse.ReadUInt32(data, ref offset, false);
            
        }

        /// <summary>
        /// 获取下发的字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            List<byte> buffer = new List<byte>();

            // Unlike the base class, the password goes out as a UInt32 in the first field, with no
            // encryption and no MAC-derived key.
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.Password, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.IP));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.Mask));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.Gate));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.AutoIP ? 1 : 0, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.DNS));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.DeviceID, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.StringToBytes(this.DeviceName, 20, true));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.WorkMode, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.Port, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.StringToBytes(this.Server, 64, true));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort, FieldType.UInt32, false, 0, 1));
            return buffer.ToArray();
        }
    }
}

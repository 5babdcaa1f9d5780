/*
 * Holds a device's registration and keep-alive packet settings and converts them to and from a
 * fixed 96-byte block. SetBytes parses the block into the numeric fields and renders each packet
 * payload as spaced hex or ASCII text, depending on its type flag. GetBytes does the reverse,
 * using RegisterToBytes and KeepliveToBytes to turn the text back into bytes. Each payload sits in
 * a 40-byte slot, with a length field saying how many of those bytes are meaningful.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using WelneTro.DataSerialization;
using WelneTro.Utility;

namespace WelneTro.DeviceManagerTool
{
    public class KeepliveDeviceInfo2 : RegisterDeviceInfo
    {
        /// <summary>
        /// 心跳包类型0=HEX 1=ASCII
        /// </summary>
        public ushort RegisterPackType { get; set; }
        /// <summary>
        /// 心跳包长度
        /// </summary>
        public ushort RegisterPackLen { get; set; }
        /// <summary>
        /// 保活信息开关0=关闭 1=开启
        /// </summary>
        public ushort KeepliveSwitch { get; set; }
        /// <summary>
        /// 保活包类型0=HEX 1=ASCII
        /// </summary>
        public ushort KeepPackType { get; set; }
        /// <summary>
        /// 保活发送间隔，单位秒
        /// </summary>
        public uint KeepliveTime { get; set; }
        /// <summary>
        /// 保活包长度
        /// </summary>
        public uint KeepPackLen { get; set; }
        /// <summary>
        /// 保活发送内容
        /// </summary>
        public string KeeplivePack { get; set; }

        /// <summary>
        /// Lenth is the block size: 4 bytes of register type and length, a 40-byte register
        /// payload, 12 bytes of switch, type, interval and length, and a 40-byte keep-alive
        /// payload, 96 in all. Both texts start empty so the converters always have a string to
        /// work on.
        /// </summary>
        public KeepliveDeviceInfo2()
        {
            this.Lenth = 4 + 40 + 12 + 40;
            this.RegisterData = "";
            this.KeeplivePack = "";
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // Null or too-short input leaves every property unchanged instead of parsing part of
            // the block.
            if (data == null || data.Length - offset < this.Lenth) return;
            RegisterPackType = DeviceDataParse.ReadUInt16(data, ref offset);
            RegisterPackLen = DeviceDataParse.ReadUInt16(data, ref offset);
            // The whole 40-byte slot is consumed so the offset lands on the keep-alive fields, but
            // only the first RegisterPackLen bytes, at most 40, are kept. Example: type 0, length
            // 3 and a slot starting 01 02 03 give RegisterData "01 02 03".
            byte[] regDatas = DeviceDataParse.ReadBytes(data, ref offset, 40);
            int len = 40;
            if (RegisterPackLen < len) len = RegisterPackLen;
            int off = 0;
            byte[] buf = DeviceDataParse.ReadBytes(regDatas, ref off, len);
            if (RegisterPackType == 0)
                this.RegisterData = BitConverter.ToString(buf).Replace("-", " ");
            else
                this.RegisterData = Encoding.ASCII.GetString(buf).Trim('\0');
            KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref offset);
            KeepPackType = DeviceDataParse.ReadUInt16(data, ref offset);
            KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset);
            KeepPackLen = DeviceDataParse.ReadUInt32(data, ref offset);
            len = 40;
            if (KeepPackLen < len) len = (int)KeepPackLen;
            // The keep-alive payload is the last field, so only its meaningful bytes are read;
            // ASCII text also has NULs trimmed from both ends.
            buf = DeviceDataParse.ReadBytes(data, ref offset, len);
            if (KeepPackType == 0)
                this.KeeplivePack = BitConverter.ToString(buf).Replace("-", " ");
            else
                this.KeeplivePack = Encoding.ASCII.GetString(buf).Trim('\0');
        }

        /// <summary>
        /// Writes the fields in the same order and widths that SetBytes reads. The length fields
        /// come from the converted payloads, not from RegisterPackLen or KeepPackLen. A payload
        /// that fails to convert is written as length 0 with an all-zero slot, and payloads longer
        /// than 40 bytes are cut to 40.
        /// </summary>
        public override byte[] GetBytes()
        {
            List<byte> buf = new List<byte>();
            buf.AddRange(DeviceDataParse.ObjectToBytes(RegisterPackType, FieldType.UInt16));

            byte[] regDatas = new byte[40];
            byte[] datas = this.RegisterToBytes() ?? new byte[0];
            int len = datas.Length;
            if (len > regDatas.Length) len = regDatas.Length;
            Array.Copy(datas, regDatas, len);
            buf.AddRange(DeviceDataParse.ObjectToBytes((ushort)len, FieldType.UInt16));
            buf.AddRange(regDatas);

            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepliveSwitch, FieldType.UInt16));
            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepPackType, FieldType.UInt16));
            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepliveTime, FieldType.UInt32));

            regDatas = new byte[40];
            byte[] b = KeepliveToBytes() ?? new byte[0];
            len = b.Length;
            if (len > regDatas.Length) len = regDatas.Length;
            Array.Copy(b, regDatas, len);
            // Written as Int32 to fill the four bytes that SetBytes reads as UInt32.
            buf.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int32));
            buf.AddRange(regDatas);

            return buf.ToArray();
        }

        /// <summary>
        /// Converts KeeplivePack according to KeepPackType. Hex text has NULs trimmed and spaces
        /// removed, then is parsed two digits per byte, so "0A 1B" gives 0x0A, 0x1B. An odd digit
        /// count or a non-hex character raises an exception that is caught, and the method returns
        /// null.
        /// </summary>
        public byte[] KeepliveToBytes()
        {
            byte[] datas = null;
            try
            {
                List<byte> buf = new List<byte>();
                if (KeepPackType == 0)
                {
                    string keepData = this.KeeplivePack.Trim('\0').Replace(" ", "");
                    for (int i = 0; i < keepData.Length; i += 2)
                    {
                        buf.Add(Convert.ToByte(keepData.Substring(i, 2), 16));
                    }
                }
                else
                {
                    // Encoding the text both ways detects non-ASCII content: a character that GBK
                    // stores in two bytes, such as a Chinese one, makes the lengths differ and the
                    // method returns null.
                    byte[] asciiBuf = Encoding.ASCII.GetBytes(this.KeeplivePack);
                    byte[] gbk = Encoding.GetEncoding("GBK").GetBytes(this.KeeplivePack);
                    if (asciiBuf.Length != gbk.Length) return null;
                    buf.AddRange(asciiBuf);
                }

                datas = buf.ToArray();
            }
            catch
            {
            }
            return datas;
        }

        /// <summary>
        /// Same conversion as KeepliveToBytes, applied to RegisterData under RegisterPackType, with
        /// the same null result for bad hex or non-ASCII text.
        /// </summary>
        public byte[] RegisterToBytes()
        {
            byte[] datas = null;
            try
            {
                List<byte> buf = new List<byte>();
                if (RegisterPackType == 0)
                {
                    string regData = this.RegisterData.Trim('\0').Replace(" ", "");
                    for (int i = 0; i < regData.Length; i += 2)
                    {
                        buf.Add(Convert.ToByte(regData.Substring(i, 2), 16));
                    }
                }
                else
                {
                    byte[] asciiBuf = Encoding.ASCII.GetBytes(this.RegisterData);
                    byte[] gbk = Encoding.GetEncoding("GBK").GetBytes(this.RegisterData);
                    if (asciiBuf.Length != gbk.Length) return null;
                    buf.AddRange(asciiBuf);
                }

                datas = buf.ToArray();
            }
            catch
            {
            }
            return datas;
        }
    }
}

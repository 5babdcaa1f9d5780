using System;
using System.Collections.Generic;
using System.Text;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 注册包信息：固定20字节的注册数据字符串（与 _4GIODeviceInfo 的 RegisterData 同宽）。
    /// 设置块 472 = 124(_704DeviceInfo) + 328(_452SubDeviceInfo) + 20。
    /// </summary>
    public class RegisterDeviceInfo : DeviceInfoBase
    {
        /// <summary>
        /// 注册包内容
        /// </summary>
        public string RegisterData { get; set; }

        public RegisterDeviceInfo()
        {
            this.Lenth = 20;
            this.RegisterData = "";
        }

        public override void SetBytes(byte[] data, int offset)
        {
            if (data == null || (data.Length - offset) < this.Lenth) return;
            RegisterData = DeviceDataParse.ReadString(data, ref offset, 20);
        }

        public override byte[] GetBytes()
        {
            return DeviceDataParse.StringToBytes(RegisterData, 20, true);
        }
    }

    /// <summary>
    /// 注册包 + 保活包信息，72字节：20字节注册数据，保活开关(2)、保活包类型(2)、保活间隔(4)、保活包长度(4)、
    /// 40字节保活包。设置块 524 = 124 + 328 + 72，660 = 124 + 464 + 72。
    /// 保活包按类型保存为文本：0=HEX（"01 AB"），1=ASCII。
    /// </summary>
    public class KeepliveDeviceInfo : RegisterDeviceInfo
    {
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

        public KeepliveDeviceInfo()
        {
            this.Lenth = 20 + 12 + 40;
            this.KeeplivePack = "";
        }

        public override void SetBytes(byte[] data, int offset)
        {
            if (data == null || (data.Length - offset) < this.Lenth) return;
            base.SetBytes(data, offset);
            offset += 20;
            KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref offset);
            KeepPackType = DeviceDataParse.ReadUInt16(data, ref offset);
            KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset);
            KeepPackLen = DeviceDataParse.ReadUInt32(data, ref offset);
            int len = 40;
            if (KeepPackLen < len) len = (int)KeepPackLen;
            byte[] buf = DeviceDataParse.ReadBytes(data, ref offset, len);
            if (KeepPackType == 0)
                this.KeeplivePack = BitConverter.ToString(buf).Replace("-", " ");
            else
                this.KeeplivePack = Encoding.ASCII.GetString(buf).Trim('\0');
        }

        public override byte[] GetBytes()
        {
            List<byte> buf = new List<byte>();
            buf.AddRange(base.GetBytes());
            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepliveSwitch, FieldType.UShort));
            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepPackType, FieldType.UShort));
            buf.AddRange(DeviceDataParse.ObjectToBytes(KeepliveTime, FieldType.UInt));

            byte[] keepDatas = new byte[40];
            byte[] b = KeepliveToBytes();
            int len = b == null ? 0 : b.Length;
            if (len > keepDatas.Length) len = keepDatas.Length;
            if (len > 0) Array.Copy(b, keepDatas, len);
            buf.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int));
            buf.AddRange(keepDatas);
            return buf.ToArray();
        }

        /// <summary>
        /// 保活包转字节：HEX 去空格每两字符一字节；ASCII 含非ASCII字符时返回 null；解析出错返回 null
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
    }
}

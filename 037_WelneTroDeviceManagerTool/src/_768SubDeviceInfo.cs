/*
 * Maps a fixed 644-byte device block to three settings read from consecutive bytes near its end,
 * keeping the whole block so unrelated bytes survive a round trip.
 */
using System;
using LanraBex.DeviceAPI;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ZigBee节点设置（768）
    /// </summary>
	public class _768SubDeviceInfo : DeviceInfoBase
	{
		/// <summary>
		/// 波特率
		/// </summary>
		public uint BaudRate { get; set; }
		/// <summary>
		/// 测试模式
		/// </summary>
		public uint TestMode { get; set; }
		/// <summary>
		/// 校验方式
		/// </summary>
		public uint Parity { get; set; }

		private byte[] m_Data;
		
		public _768SubDeviceInfo()
		{
			this.Lenth = 644;
		}
		public override void SetBytes(byte[] data, int offset)
		{
			// Input shorter than 644 bytes past offset is ignored and the previous values stay.
			if (data != null && data.Length - offset >= this.Lenth)
			{
				this.m_Data = new byte[this.Lenth];
				Array.Copy(data, offset, this.m_Data, 0, this.Lenth);
				// 644 - 64 = 580, so TestMode is byte 580, BaudRate 581 and Parity 582.
				int startIndex = this.Lenth-64;
				this.TestMode = DeviceDataParse.ReadByte(m_Data, ref startIndex);
				this.BaudRate = DeviceDataParse.ReadByte(m_Data, ref startIndex);
				this.Parity = DeviceDataParse.ReadByte(m_Data, ref startIndex);
			}
		}
		public override byte[] GetBytes()
		{
			if (this.m_Data == null)
			{
				this.m_Data = new byte[this.Lenth];
			}
			int startIndex = this.Lenth - 64;
			// Casting to byte keeps only the low 8 bits, so 256 is written as 0; the returned
			// array is the stored buffer itself.
			this.m_Data[startIndex] = (byte)this.TestMode;
			this.m_Data[startIndex + 1] = (byte)this.BaudRate;
			this.m_Data[startIndex + 2] = (byte)this.Parity;
			return this.m_Data;
		}
	}
}

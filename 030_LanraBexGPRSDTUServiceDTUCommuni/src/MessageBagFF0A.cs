/*
 * Converts the body of message 0xFF0A between a list of eight values and bytes. BodyToBytes writes
 * the values in a fixed order, and ParseBody reads them back in that same order, appending them to
 * the caller's list. The list holds four status bytes (as boxed ints), a 16-byte GBK registration
 * field (as a string), two Single values, and a time that WriteDateTime packs and ReadDateTime
 * rebuilds. No field carries its own length, so both methods must keep the same field order and
 * widths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelneTro.DataSerialization;
using System.IO;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF0A : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF0A }; }
		}

		/// <summary>
		/// Expects at least eight items, and the first four must be boxed ints: (byte)(int) unboxes
		/// to int before narrowing, which matches what ParseBody adds. A null or empty list writes
		/// nothing.
		/// </summary>
		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData == null || pwMessageBagData.Count == 0)
			{
				return;
			}
			//查询指明
			BaseParseUtility.WriteObject(stream, (byte)(int)pwMessageBagData[0]);
			//sim卡状态
			BaseParseUtility.WriteObject(stream, (byte)(int)pwMessageBagData[1]);
			//连接状态
			BaseParseUtility.WriteObject(stream, (byte)(int)pwMessageBagData[2]);
			//注册状态
			BaseParseUtility.WriteObject(stream, (byte)(int)pwMessageBagData[3]);
			//注册包信息
			BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[4].ToString(), 16));
			//信号强度数值
			BaseParseUtility.WriteObject(stream, (float)pwMessageBagData[5]);
			//电源电压
			BaseParseUtility.WriteObject(stream, (float)pwMessageBagData[6]);
			//当前DTU时间
			WriteDateTime(stream, (DateTime)pwMessageBagData[7]);
		}
		/// <summary>
		/// GBK-encodes str into a zero-filled buffer of exactly len bytes and cuts off longer
		/// input; for example, "AB" with len 16 gives two bytes followed by fourteen zeros.
		/// </summary>
		private byte[] StringToBytes(string str, int len)
		{
			byte[] buffer = new byte[len];

			byte[] tempbuffer = Encoding.GetEncoding("GBK").GetBytes(str);

			if (tempbuffer.Length > buffer.Length)
			{
				Array.Copy(tempbuffer, buffer, buffer.Length);
			}
			else
			{
				Array.Copy(tempbuffer, buffer, tempbuffer.Length);
			}

			return buffer;
		}
		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//查询指明
			pwMessageBagData.Add((int)BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
			//sim卡状态
			pwMessageBagData.Add((int)BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
			//连接状态
			pwMessageBagData.Add((int)BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
			//注册状态
			pwMessageBagData.Add((int)BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
			//注册包信息
			pwMessageBagData.Add(Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 16)).Trim().Trim('\0'));
			//信号强度数值
			pwMessageBagData.Add(BaseParseUtility.ReadSingle(bodyByteArray, ref offSet));
			//电源电压
			pwMessageBagData.Add(BaseParseUtility.ReadSingle(bodyByteArray, ref offSet));
			//当前DTU时间
			pwMessageBagData.Add(ReadDateTime(bodyByteArray, ref offSet));
		}

		/// <summary>
		/// Reads seven bytes: a 16-bit year, then one byte each for month, day, hour, minute and
		/// second. A month or day of 0 makes the DateTime constructor throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private DateTime ReadDateTime(byte[] data, ref int offset)
		{
			int y = BaseParseUtility.ReadUInt16(data, ref offset);
			int m = BaseParseUtility.ReadByte(data, ref offset);
			int d = BaseParseUtility.ReadByte(data, ref offset);
			int h = BaseParseUtility.ReadByte(data, ref offset);
			int mi = BaseParseUtility.ReadByte(data, ref offset);
			int s = BaseParseUtility.ReadByte(data, ref offset);
			return new DateTime(y, m, d, h, mi, s);
		}
		private void WriteDateTime(Stream stream, DateTime time)
		{
			BaseParseUtility.WriteObject(stream, (UInt16)time.Year);
			BaseParseUtility.WriteObject(stream, (byte)time.Month);
			BaseParseUtility.WriteObject(stream, (byte)time.Day);
			BaseParseUtility.WriteObject(stream, (byte)time.Hour);
			BaseParseUtility.WriteObject(stream, (byte)time.Minute);
			BaseParseUtility.WriteObject(stream, (byte)time.Second);
		}
		#endregion
	}
}

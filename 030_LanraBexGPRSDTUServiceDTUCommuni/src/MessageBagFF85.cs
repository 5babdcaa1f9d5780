/*
 * Handles message 0xFF85, whose body is one 8-byte GBK text field. BodyToBytes pads or truncates
 * the first item's ToString text to 8 bytes, and ParseBody turns those bytes back into a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF85 : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF85 }; }
		}

		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData == null || pwMessageBagData.Count == 0)
			{
				return;
			}
			//信号强度值
			BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[0].ToString(), 8));
		}
		/// <summary>
		/// Zero-fills a len-byte buffer and copies in the GBK bytes of str, cutting them off at
		/// len.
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
		/// <summary>
		/// The value comes back as a string even if a number was written, because only its text
		/// form is sent.
		/// </summary>
		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//信号强度值
			string buff = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim();
			var result = buff.Trim('\0');
			pwMessageBagData.Add(result);
		}

		#endregion
	}
}

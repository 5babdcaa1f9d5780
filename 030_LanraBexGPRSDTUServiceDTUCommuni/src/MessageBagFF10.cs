/*
 * Handles message 0xFF10, which carries a 16-bit command id followed by a raw byte payload that
 * fills the rest of the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF10 : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF10 }; }
		}

		/// <summary>
		/// The id goes through ToString and Convert.ToUInt16, so an int, a ushort or a numeric
		/// string all work; values above 65535 throw OverflowException.
		/// </summary>
		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData == null || pwMessageBagData.Count == 0)
			{
				return;
			}
			//命令id，0x1991,0x1992 0x2020 0x2021
			BaseParseUtility.WriteObject(stream, System.Convert.ToUInt16(pwMessageBagData[0].ToString()));
			//发送的字节流
			BaseParseUtility.WriteObject(stream, (byte[])pwMessageBagData[1]);
		}

		/// <summary>
		/// Everything after the id is taken as the payload; a 10-byte body read from offset 0 gives
		/// the id plus an 8-byte array.
		/// </summary>
		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			pwMessageBagData.Add((int)BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet));
			//剩余字节数
			int leftByteCount = bodyByteArray.Length - offSet;
			byte[] returnByteArray = BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, leftByteCount);
			pwMessageBagData.Add(returnByteArray);
		}

		#endregion
	}
}

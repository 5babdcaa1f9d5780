/*
 * Codec for response ID 0x00010001. Its body is a single Int32, taken from MessageData[0] when
 * encoding and appended to MessageData when decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication.PWMessageBags
{
	/// <summary>
	/// 客户端回复服务端的启动指定进程的心跳消息的解析器
	/// </summary>
	public class PWMessageBagParser0x00010001 : IPWMessageBagParser
	{
		#region IPWMessageBodyParser 成员

		public int[] PWMessageIDs
		{
			get { return new int[] { PWMessageID.PWM_0x00010001 }; }
		}

		public void BodyToBytes(Stream stream, List<Object> pwMessageBagData)
		{
			// Throws InvalidCastException unless item 0 is a boxed int.
			int msgID = (int)pwMessageBagData[0];

			stream.WriteObject(msgID);
		}

		public void ParseBody(List<Object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			int msgID = bodyByteArray.ReadInt32(ref offSet);

			pwMessageBagData.Add(msgID);
		}

		#endregion
	}
}

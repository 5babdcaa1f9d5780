/*
 * Codec for message ID 1. Its body is an Int32 interval, a string and an optional second string.
 * Encoding needs at least two list items and writes an empty string when the third is absent.
 * Decoding reads the third string only while bytes remain and always appends three items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication.PWMessageBags
{
	/// <summary>
	/// 服务端发起的启动指定进程的心跳消息的解析器
	/// </summary>
	public class PWMessageBagParser0x00000001 : IPWMessageBagParser
	{
		#region IPWMessageBodyParser 成员

		public int[] PWMessageIDs
		{
			get { return new int[] { PWMessageID.PWM_0x00000001 }; }
		}

		public void BodyToBytes(Stream stream, List<Object> pwMessageBagData)
		{
			string processInfoDesc;
			string processParams = "";

			// Throws InvalidCastException unless item 0 is a boxed int, and
			// ArgumentOutOfRangeException on an empty list.
			int interval = (int)pwMessageBagData[0];
			processInfoDesc = pwMessageBagData[1] as string;

			if (pwMessageBagData.Count >= 3)
			{
				// A non-string third item becomes null through the as-cast.
				processParams = pwMessageBagData[2] as string;
			}

			stream.WriteObject(interval);
			stream.WriteObject(processInfoDesc);
			stream.WriteObject(processParams);
		}

		public void ParseBody(List<Object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			string processInfoDesc;
			string processParams = "";

			var interval = bodyByteArray.ReadInt32(ref offSet);
			processInfoDesc = bodyByteArray.ReadString(ref offSet);

			// If the body ends right after the first string, offSet equals Length and the third
			// value stays the empty string.
			if (bodyByteArray.Length > offSet)
			{
				processParams = bodyByteArray.ReadString(ref offSet);
			}

			pwMessageBagData.Add(interval);
			pwMessageBagData.Add(processInfoDesc);
			pwMessageBagData.Add(processParams);
		}

		#endregion
	}
}

/*
 * Codec for message ID 2 with an empty body: encoding writes nothing, and decoding consumes no
 * bytes, leaving MessageData empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication.PWMessageBags
{
	public class PWMessageBagParser0x00000002 : IPWMessageBagParser
	{
		#region IPWMessageBodyParser 成员

		public int[] PWMessageIDs
		{
			get
			{
				return new int[] { PWMessageID.PWM_0x00000002 };
			}
		}

		public void BodyToBytes(Stream stream, List<Object> pwMessageBagData)
		{ }

		public void ParseBody(List<Object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{ }

		#endregion
	}
}

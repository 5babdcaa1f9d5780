/*
 * Codec for response ID 0x00010003 with an empty body: nothing is written or read, so MessageData
 * stays empty.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication.PWMessageBags
{
	public class PWMessageBagParser0x00010003 : IPWMessageBagParser
	{
		#region IPWMessageBodyParser 成员

		public int[] PWMessageIDs
		{
			get
			{
				return new int[] { PWMessageID.PWM_0x00010003 };
			}
		}

		public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
		{ }

		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{ }

		#endregion
	}
}

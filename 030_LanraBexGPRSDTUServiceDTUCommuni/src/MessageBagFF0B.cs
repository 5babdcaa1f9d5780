/*
 * Handles message 0xFF0B, whose body is empty: BodyToBytes writes nothing, and ParseBody adds no
 * items and leaves offSet unchanged.
 */
using System.Collections.Generic;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF0B : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF0B }; }
		}

		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			//空的
		}

		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//空的
		}

		#endregion
	}
}

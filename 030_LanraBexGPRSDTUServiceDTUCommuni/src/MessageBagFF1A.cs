/*
 * Handles message 0xFF1A, whose body is a single byte.
 */
using System.Collections.Generic;
using WelneTro.DataSerialization;
using System.IO;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF1A : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF1A }; }
		}

		/// <summary>
		/// The item must be a boxed byte, as ParseBody adds, because unboxing a boxed int to byte
		/// throws. An empty list writes nothing.
		/// </summary>
		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData.Count > 0)
			{
				//读卡器数据
				BaseParseUtility.WriteObject(stream, (byte)pwMessageBagData[0]);
			}
		}

		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//读卡器数据
			pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
		}

		#endregion
	}
}

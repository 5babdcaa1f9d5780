/*
 * Handles message 0xFF86, whose body is one byte.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF86 : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF86 }; }
		}

		/// <summary>
		/// A null or empty list writes nothing. Otherwise the first item must be a boxed byte,
		/// matching what ParseBody adds, since unboxing a boxed int to byte throws
		/// InvalidCastException.
		/// </summary>
		public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData == null || pwMessageBagData.Count == 0)
			{
				return;
			}
			//温度
			BaseParseUtility.WriteObject(stream, (byte)pwMessageBagData[0]);
		}

		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//温度
			pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
		}

		#endregion
	}
}

/*
 * Body codec for one or more message IDs: writes MessageData items to a stream and reads them back
 * from bytes, advancing offSet.
 */
using System.Collections.Generic;
using System.IO;

namespace WelneTro.ProcessWatcher.Communication
{
	public interface IPWMessageBagParser
	{
		int[] PWMessageIDs { get; }
		void BodyToBytes(Stream stream, List<object> pwMessageBagData);
		void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet);
	}
}

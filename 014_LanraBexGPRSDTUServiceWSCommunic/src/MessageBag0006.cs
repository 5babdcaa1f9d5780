/*
 * Maps message ID 6 to an empty body. BodyToBytes writes no bytes, and ParseBody adds nothing to
 * the list and leaves the offset where it was.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag0006 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00000006 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
        }
    }
}

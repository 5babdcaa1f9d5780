/*
 * Maps response ID 65536 | 4 to an empty body. BodyToBytes writes no bytes, and ParseBody adds
 * nothing and leaves the offset unchanged.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1004 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001004 };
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

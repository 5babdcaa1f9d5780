/*
 * Parser registered for message ID 0xFF01 whose encode and decode are both empty: no body bytes
 * are written or read, and nothing is added.
 */
using System.IO;
using System.Collections.Generic;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF01 : IDTUMessageBagParser
    {
        public int[] ParsingMsgIDs { get { return new int[] { 0xFF01 }; } }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
           
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
           
        }

    }
}

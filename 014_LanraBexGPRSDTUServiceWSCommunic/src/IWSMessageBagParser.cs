/*
 * Contract for the codec of one or more message IDs: the IDs it handles, writing a body list to a
 * stream, and reading it back while advancing an offset.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public interface IWSMessageBagParser
    {
        int[] ParsingMsgIDs { get; }
        void BodyToBytes(Stream stream, List<object> pwMessageBagData);
        void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet);
    }
}

/*
 * Contract for converting a message body's object list to stream bytes and back, for the listed
 * message IDs.
 */
using System.Collections.Generic;
using System.IO;

namespace WelneTro.Communication.WrapMessage
{
    public interface IWrapMessageBagParser
    {
        int[] ParsingMsgIDs { get; }

        void BodyToBytes(Stream stream, List<object> pwMessageBagData);

        void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet);
    }
}

/*
 * Declares the result codes and the parser contract that each message-body class implements.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public enum DTUResultCode
    {
        OK = 0,
        Timeout = -1,
        UnvalidMsg = -2147483647,
        EncryptMsgFailed = -2147483646,
        DecryptMsgFailed = -2147483645
    }
    public interface IDTUMessageBagParser
    {
        /// <summary>
        /// Lists the message ids this parser handles; each class shown returns one.
        /// </summary>
        int[] ParsingMsgIDs { get; }
        void BodyToBytes(Stream stream, List<object> pwMessageBagData);
        /// <summary>
        /// Reads from offSet, advances it past the bytes consumed, and appends the values to the
        /// list.
        /// </summary>
        void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet);
    }
}

/*
 * Encodes and decodes the body of message ID 1 as a ulong followed by a byte array. They come from
 * list items 0 and 1 and are appended back in the same order. Both methods must keep this order so
 * the indexes line up on each side.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag0001 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00000001 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // With fewer than two items nothing is written, giving an empty body. Item 0 must be a
            // boxed ulong, or the unboxing cast throws InvalidCastException. A non-byte[] item 1
            // writes only the ulong.
            if (pwMessageBagData.Count > 1)
            {
                BaseParseUtility.WriteObject(stream, (ulong)pwMessageBagData[0]);
                byte[] byteArray = pwMessageBagData[1] as byte[];
                if (byteArray != null)
                {
                    BaseParseUtility.WriteByteArray(stream, byteArray);
                }
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            pwMessageBagData.Add(BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet));
            byte[] buffer = BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet);
            pwMessageBagData.Add(buffer);
        }
    }
}

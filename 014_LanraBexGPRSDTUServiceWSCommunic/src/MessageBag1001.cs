/*
 * Encodes and decodes the body of response ID 65536 | 1 with the same layout as message 1: a ulong
 * then a byte array, at list items 0 and 1.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag1001 : IWSMessageBagParser
    {

        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00001001 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // Fewer than two items write an empty body. Item 0 must be a boxed ulong. A non-byte[]
            // item 1 writes only the ulong.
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

/*
 * Encodes and decodes the body of message ID 5 as a ulong followed by two DateTime values. They
 * are taken from list items 0, 1 and 2 and appended back in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class MessageBag0005 : IWSMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { WSMessageID.WSM_0x00000005 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // Fewer than three items write an empty body. The items must be a boxed ulong and two
            // boxed DateTime values, or the unboxing casts throw InvalidCastException.
            if (pwMessageBagData.Count > 2)
            {
                BaseParseUtility.WriteObject(stream, (ulong)pwMessageBagData[0]);
                BaseParseUtility.WriteObject(stream, (DateTime)pwMessageBagData[1]);
                BaseParseUtility.WriteObject(stream, (DateTime)pwMessageBagData[2]);
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            pwMessageBagData.Add(BaseParseUtility.ReadUInt64(bodyByteArray, ref offSet));
            pwMessageBagData.Add(BaseParseUtility.ReadDateTime(bodyByteArray, ref offSet));
            pwMessageBagData.Add(BaseParseUtility.ReadDateTime(bodyByteArray, ref offSet));
        }
    }
}

/*
 * Encodes and decodes the body of command FF13 as two UInt16 values, 4 bytes in all, kept as the
 * first two items of the message data list in wire order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF13 : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { DTUCommandWords.FF13 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // With fewer than two items nothing is written. Both items must be boxed UInt16, since
            // unboxing any other integer type throws.
            if (pwMessageBagData.Count > 1)
            {
                BaseParseUtility.WriteObject(stream, (UInt16)pwMessageBagData[0]);
                BaseParseUtility.WriteObject(stream, (UInt16)pwMessageBagData[1]);
            }
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // Both values are always appended, first the one read first.
            pwMessageBagData.Add(BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet));
            pwMessageBagData.Add(BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet));
        }

        #endregion
    }
}

/*
 * Converts the body of message 0x00010002, a single DateTime, between the message value list and
 * bytes: BodyToBytes writes element 0, and ParseBody reads one DateTime at offSet and appends it.
 */
using System;
using System.Collections.Generic;
using WelneTro.DataSerialization;

namespace WelneTro.Communication.WrapMessage.WrapMessageBagParser
{
    public class WrapMessageBagParser0x00010002 : IWrapMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            get
            {
                return new int[] { 0x00010002 };
            }
        }
        public void BodyToBytes(System.IO.Stream stream, List<object> pwMessageBagData)
        {
            // Element 0 must be a boxed DateTime; an empty list or another type makes this line
            // throw.
            DateTime time = (DateTime)pwMessageBagData[0];
            BaseParseUtility.WriteObject(stream, time);
        }
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            DateTime time = BaseParseUtility.ReadDateTime(bodyByteArray, ref offSet);
            pwMessageBagData.Add(time);
        }
    }
}

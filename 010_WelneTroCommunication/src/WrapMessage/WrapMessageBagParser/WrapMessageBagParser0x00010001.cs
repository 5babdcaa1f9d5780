/*
 * Serializes and parses the body of message ID 0x00010001, whose body holds a single byte array.
 * BodyToBytes writes element 0 of the list, and ParseBody reads one array at offSet, advances
 * offSet past it and appends the array to the list.
 */
using System;
using System.Collections.Generic;
using WelneTro.DataSerialization;
using System.IO;

namespace WelneTro.Communication.WrapMessage.WrapMessageBagParser
{
    public class WrapMessageBagParser0x00010001 : IWrapMessageBagParser
    {
        public int[] ParsingMsgIDs
        {
            // A new array is returned on every read.
            get { return new int[] { 0x00010001}; }
        }

        public void BodyToBytes(Stream stream, List<Object> pwMessageBagData)
        {
            // Only the first list element is written, and only if it is a byte[]. Any other
            // elements are ignored.
            byte[] pwMessageBagDataBytes = pwMessageBagData[0] as byte[];
            BaseParseUtility.WriteByteArray(stream, pwMessageBagDataBytes);
        }

        public void ParseBody(List<object> pwMessageBagData,
                              byte[] bodyByteArray,
                              ref int offSet)
        {
            byte[] pwMessageBagDataBytes = BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet);
            pwMessageBagData.Add(pwMessageBagDataBytes);
        }
    }

}

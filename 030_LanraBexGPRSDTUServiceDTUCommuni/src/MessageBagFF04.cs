/*
 * Carries the body of command FF04 as a single byte, taken from and added to the message data
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;
using System.Windows;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF04 : IDTUMessageBagParser
    {

        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get 
            {
                return new int[] { DTUCommandWords.FF04 };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // The first list item must be a boxed byte. A boxed int or an empty list throws
            // instead of writing.
            BaseParseUtility.WriteObject(stream, (byte)pwMessageBagData[0]);
        }

        public void ParseBody(List<object> pwMessageBagData, Byte[] bodyByteArray, ref int offSet)
        {
            pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
        }
        #endregion
    }

}

/*
 * Carries the body of command FF0E as one byte, taken from and added to the message data list.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF0E : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get 
            {
                return new int[] { DTUCommandWords.FF0E };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // A null or empty list gives an empty body instead of an exception. Otherwise the
            // first item must be a boxed byte.
            if (pwMessageBagData == null || pwMessageBagData.Count == 0) return ;
            BaseParseUtility.WriteObject(stream, (byte)pwMessageBagData[0]);

        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
        }

        #endregion
    }

   
}

/*
 * Passes the body of command FF0F through as raw bytes, with no fields decoded.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF0F : IDTUMessageBagParser
    {
        #region IDTUMessageBagParser 成员

        public int[] ParsingMsgIDs
        {
            get 
            {
                return new int[] { DTUCommandWords.FF0F };
            }
        }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // The first list item must be a byte array.
            BaseParseUtility.WriteObject(stream, (byte[])pwMessageBagData[0]);
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // Adds bodyByteArray itself, whatever offSet holds, and leaves offSet unchanged.
            pwMessageBagData.Add(bodyByteArray);
        }

        #endregion
    }
}

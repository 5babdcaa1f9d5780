/*
 * Carries a bare GBK text body for message 0xFF11 with no length prefix: encoding writes the
 * string form of the first list item, and decoding turns the whole body into one string.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF11 : IDTUMessageBagParser
    {
        public int[] ParsingMsgIDs { get { return new int[] { 0xFF11 }; } }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData == null || pwMessageBagData.Count == 0)
            {
                return;
            }
            byte[] datas = Encoding.GetEncoding("GBK").GetBytes(pwMessageBagData[0].ToString());
            BaseParseUtility.WriteObject(stream, datas);
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // The whole array is decoded regardless of offSet, and offSet is left unchanged.
            string msg = Encoding.GetEncoding("GBK").GetString(bodyByteArray);
            pwMessageBagData.Add(msg);
        }       
    }
}

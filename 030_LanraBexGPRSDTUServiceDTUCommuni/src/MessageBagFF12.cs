/*
 * Handles message 0xFF12, whose body is one byte, a 16-bit length and then that many bytes of GBK
 * text. Decoding appends the byte, the length and the trimmed text as three items, and encoding
 * takes the same three positions, ignoring the stored length and recomputing it from the text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF12 : IDTUMessageBagParser
    {
        public int[] ParsingMsgIDs { get { return new int[] { 0xFF12 }; } }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData == null || pwMessageBagData.Count < 3)
            {
                return;
            }
            // The unboxing cast needs item 0 to be a boxed byte; a boxed int here throws
            // InvalidCastException.
            BaseParseUtility.WriteObject(stream, (byte)pwMessageBagData[0]);
            byte[] datas = Encoding.GetEncoding("GBK").GetBytes(pwMessageBagData[2].ToString());
            // The length is the encoded byte count, not the character count: two Chinese
            // characters in GBK give 4.
            BaseParseUtility.WriteObject(stream, (UInt16)datas.Length);
            BaseParseUtility.WriteObject(stream, datas);
        }
        
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));

            UInt16 dataLength = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);
            pwMessageBagData.Add(dataLength);

            byte[] bodyData = BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, dataLength);
            // A single trim removes any mix of "\r", "\n" and zero padding at either end.
            pwMessageBagData.Add(Encoding.GetEncoding("GBK").GetString(bodyData).Trim(new char[] { '\r', '\n', '\0' }));


        }
    }
}

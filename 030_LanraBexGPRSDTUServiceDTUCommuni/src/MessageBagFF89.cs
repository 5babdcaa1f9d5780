/*
 * Handles message 0xFF89, whose fixed-layout body is a 64-byte GBK text slot, a 32-bit integer, a
 * second 64-byte text slot and a 16-bit value. Decoding appends these as string, int, string, int,
 * and encoding takes the same four positions in the same order. Text is zero padded or cut to 64
 * bytes on write and stripped of whitespace and zero padding on read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class MessageBagFF89 : IDTUMessageBagParser
    {
        public int[] ParsingMsgIDs { get { return new int[] { 0xFF89 }; } }

        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            if (pwMessageBagData == null || pwMessageBagData.Count < 4)
            {
                return;
            }
            BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[0].ToString(), 64));
            // The unboxing cast needs item 1 to be a boxed int; any other boxed numeric type
            // throws InvalidCastException.
            BaseParseUtility.WriteObject(stream, (int)pwMessageBagData[1]);
            BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[2].ToString(), 64));
            // Item 3 must also be a boxed int, narrowed to 16 bits; in an unchecked context 65536
            // becomes 0.
            BaseParseUtility.WriteObject(stream, (UInt16)(int)pwMessageBagData[3]);
        }

        /// <summary>
        /// Encodes text as GBK into exactly len bytes, cutting longer text and zero-padding shorter
        /// text.
        /// </summary>
        private byte[] StringToBytes(string str, int len)
        {
            byte[] bytes = new byte[len];
            byte[] srcBytes = Encoding.GetEncoding("GBK").GetBytes(str);
            if (srcBytes.Length > bytes.Length)
            {
                Array.Copy(srcBytes, bytes, bytes.Length);
            }
            else
            {
                Array.Copy(srcBytes, bytes, srcBytes.Length);
            }
            return bytes;
        }

        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            
            // Whitespace is trimmed first, then zero padding, so a slot holding "ABC" and 61 zero
            // bytes yields "ABC".
            string supplierCodeStr = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim();
            string supplierCode = supplierCodeStr.Trim(new char[] { '\0' });

            int hardwareVersionID = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);


            string hardwareCodeStr = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim();
            string hardwareCode = hardwareCodeStr.Trim(new char[] { '\0' });

            // The value is read unsigned and stored as int, so it ranges from 0 to 65535.
            int firmWareVersion = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);

            pwMessageBagData.Add(supplierCode);
            pwMessageBagData.Add(hardwareVersionID);
            pwMessageBagData.Add(hardwareCode);
            pwMessageBagData.Add(firmWareVersion);
        }
    }
}

/*
 * Writes and reads the body for ID DTUM_0x0000FF81 as two fixed 8-byte GBK text fields, 16 bytes
 * in all. MessageData holds the two strings in field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应 设置帐号 命令
    /// </summary>
    public class MessageBagFF81 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                return new[] { DTUMessageID.DTUM_0x0000FF81 };
            }
        }

        /// <summary>
        /// 把消息体对像的数据转成字节数组，并输出到指定的流对像中
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="pwMessageBagData"></param>
        public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
        {
            // Null or empty data writes no body. Otherwise both indexes are read, so at least two
            // elements are required.
            if (pwMessageBagData == null || pwMessageBagData.Count == 0)
            {
                return;
            }

            // Each element is written through ToString, so any type is sent as its text,
            // zero-padded or cut to 8 bytes.
            BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[0].ToString(), 8));
            BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[1].ToString(), 8));
        }

        /// <summary>
        /// ASCII字符串转成byte数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        byte[] StringToBytes(string str, int len)
        {
            // For example, "ABC" becomes 3 bytes followed by 5 zeros, and a 10-byte text keeps
            // only its first 8 bytes.
            byte[] ret = new byte[len];
            
            var bye = System.Text.Encoding.GetEncoding("GBK").GetBytes(str);
            if (bye.Length > ret.Length)
            {
                Array.Copy(bye, ret, ret.Length);
            }
            else
            {
                Array.Copy(bye, ret, bye.Length);
            }
            return ret;
        }

        /// <summary>
        /// 把消息体的字节流转成成消息实体数据
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="pwMessageBagData"></param>
        /// <param name="bodyByteArray"></param>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // Trim() leaves zero bytes in place, so the padding is removed by the Trim('\0') that
            // follows; "ABC" plus 5 zeros reads back as "ABC".
            var Value1 = System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim('\0');
            var Value2 = System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim('\0');
            pwMessageBagData.Add(Value1);
            pwMessageBagData.Add(Value2);
        }
    }
}

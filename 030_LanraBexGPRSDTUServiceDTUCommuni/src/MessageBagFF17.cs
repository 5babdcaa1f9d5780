/*
 * Writes and reads the body for ID DTUM_0x0000FF17: a fixed 20-byte GBK field, then a one-byte
 * length and that many GBK bytes. MessageData holds the two strings in that order; ParseBody
 * appends them in the same order BodyToBytes reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应 设置DTU时间 命令 的消息体解析
    /// </summary>
    public class MessageBagFF17 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                return new[] { DTUMessageID.DTUM_0x0000FF17 };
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
            // Element 0 fills the fixed 20-byte field and element 1 the length-prefixed field, so
            // both elements must be present.
            BaseParseUtility.WriteObject(stream, StringToBytes(pwMessageBagData[0].ToString(), 20));
            var buffer = System.Text.Encoding.GetEncoding("GBK").GetBytes(pwMessageBagData[1].ToString());
            // The length prefix is a single byte, so it matches the bytes written after it only
            // for text of up to 255 GBK bytes.
            BaseParseUtility.WriteObject(stream, (byte)buffer.Length);
            BaseParseUtility.WriteObject(stream, buffer);
        }

        /// <summary>
        /// ASCII字符串转成byte数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        byte[] StringToBytes(string str, int len)
        {
            // The result is always exactly len bytes: shorter text is padded with zeros and longer
            // text is cut. For example, "AB" with len 20 gives 2 bytes followed by 18 zeros.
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
            // Trim() does not remove zero bytes, so the padding is stripped by the Trim('\0') that
            // follows. "AB" plus 18 zeros reads back as "AB", but "AB " plus zeros keeps its
            // trailing space.
            pwMessageBagData.Add(System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0'));
            
            // 内容长度
            int nlength = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
            string value = "";
            // A zero length reads nothing more and stores an empty string.
            if (nlength > 0)
            {
                // 时间内容
                value = System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, nlength));
            }
            pwMessageBagData.Add(value);
        }
    }
}

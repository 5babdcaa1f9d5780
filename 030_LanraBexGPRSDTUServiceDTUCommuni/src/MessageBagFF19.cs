/*
 * Writes and reads the body for ID DTUM_0x0000FF19: a count byte, then that many entries. Each
 * entry is a 20-byte GBK key, a one-byte value length and the value bytes. MessageData holds a
 * single element, a List<KeyValuePair<string, string>>, which ParseBody builds and BodyToBytes
 * expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应 开关量读取 命令 的消息体解析
    /// </summary>
    public class MessageBagFF19 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                return new[] { DTUMessageID.DTUM_0x0000FF19 };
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
            if (pwMessageBagData.Count > 0)
            {
                // Element 0 must be a List<KeyValuePair<string, string>>. Any other type makes the
                // as-cast yield null, and the Count access below then throws.
                List<KeyValuePair<string, string>> lsData = pwMessageBagData[0] as List<KeyValuePair<string, string>>;

                if (lsData.Count > 0)
                {
                    // The count and each value length take one byte each, so they describe the
                    // data only up to 255 entries and 255 value bytes.
                    BaseParseUtility.WriteObject(stream, (byte)lsData.Count);
                    foreach (var item in lsData)
                    {
                        BaseParseUtility.WriteObject(stream, StringToBytes(item.Key, 20));
                        var bs = System.Text.Encoding.GetEncoding("GBK").GetBytes(item.Value);
                        BaseParseUtility.WriteObject(stream, (byte)bs.Length);
                        BaseParseUtility.WriteObject(stream, bs);
                    }
                }
                else
                {
                    // An empty list is written as a single zero count byte, while an empty
                    // MessageData writes no body at all.
                    BaseParseUtility.WriteObject(stream, (byte)0);
                }
            }
        }

        /// <summary>
        /// ASCII字符串转成byte数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        byte[] StringToBytes(string str, int len)
        {
            // Pads with zeros or cuts the text to exactly len bytes, the same scheme
            // MessageBagFF17 uses.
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
            // 通道个数
            int nlength = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);

            var dic = new List<System.Collections.Generic.KeyValuePair<string, string>>();
            // One entry with a 2-byte value makes the body 1 + 20 + 1 + 2 = 24 bytes.
            for (int i = 0; i < nlength; i++)
            {
                // 通道号
                string nkey = System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim('\0').Trim();

                // 通道值长度
                int nvlength = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);

                // 通道值
                string nvalue = System.Text.Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, nvlength)).Trim('\0').Trim();

                // Keys and values are trimmed of zeros first and of whitespace second, the reverse
                // of MessageBagFF17, so a key of "1 " padded with zeros ends up as "1".
                dic.Add(new KeyValuePair<string,string>(nkey, nvalue));
            }

            // The list is appended as one element, even when the count byte is 0.
            pwMessageBagData.Add(dic);
        }
    }
}

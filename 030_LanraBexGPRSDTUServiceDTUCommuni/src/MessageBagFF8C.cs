/*
 * Writes and reads the body for ID DTUM_0x0000FF8C as one byte, kept in MessageData as a boxed
 * byte.
 */
using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应 数字值读取 命令 的消息体解析
    /// </summary>
    public class MessageBagFF8C : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                return new[] { DTUMessageID.DTUM_0x0000FF8C };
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
            // When data is null or empty, the result is an empty body.
            if (pwMessageBagData == null || pwMessageBagData.Count == 0)
            {
                return;
            }

            // Unboxing needs element 0 to be a byte; storing an int such as 3 instead throws
            // InvalidCastException.
            byte ret = (byte)pwMessageBagData[0];
            BaseParseUtility.WriteObject(stream, ret);
        }

        /// <summary>
        /// 把消息体的字节流转成成消息实体数据
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="pwMessageBagData"></param>
        /// <param name="bodyByteArray"></param>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // One byte is read and appended, the same type BodyToBytes expects when this data is
            // sent again.
            pwMessageBagData.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应 设置DTU 报警短信重发 命令 的消息体解析
    /// </summary>
    public class MessageBagFF16 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                // Registered under this single ID only.
                return new[] { DTUMessageID.DTUM_0x0000FF16 };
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
            // A null list throws here, because only the count is checked.
            if (pwMessageBagData.Count > 0)
            {
                // The element must be a boxed ushort; an int throws on unboxing.
                BaseParseUtility.WriteObject(stream, (ushort)pwMessageBagData[0]);
            }
        }

        /// <summary>
        /// 把消息体的字节流转成成消息实体数据
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="pwMessageBagData"></param>
        /// <param name="bodyByteArray"></param>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
            // The value is stored as a ushort, so it matches the type BodyToBytes expects on the
            // way back.
            pwMessageBagData.Add(BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU响应获取当前参数 命令
    /// </summary>
    public class MessageBagFF07 : IDTUMessageBagParser
    {
        /// <summary>
        /// 解析的消息ID
        /// </summary>
        public int[] ParsingMsgIDs
        {
            get
            {
                // Registered so that lookups succeed, even though no body is encoded or decoded.
                return new[] { DTUMessageID.DTUM_0x0000FF07 };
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
        }

        /// <summary>
        /// 把消息体的字节流转成成消息实体数据
        /// (不包括消息头和校验码)
        /// </summary>
        /// <param name="pwMessageBagData"></param>
        /// <param name="bodyByteArray"></param>
        public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
        {
        }
    }
}

/*
 * Builds and parses the fixed 16-byte header of wrapped messages. The header holds four 32-bit
 * fields in this order: a constant marker, the protocol version, the message ID and the body
 * length. ToBytes writes them in that order. ParseHead reads them back only from an array of
 * exactly 16 bytes whose first field matches the marker.
 */
namespace WelneTro.Communication.WrapMessage
{
    using System;
    using System.IO;
    using WelneTro.DataSerialization;

    internal class WrapMessageHead : MessageBagHead
    {
        /// <summary>
        /// 固定的消息头
        /// </summary>
        public const int FIX_HEAD = 0x0EFF0EFF;
        /// <summary>
        /// 消息头长度
        /// 由于缓存池类限制(buffer length不能超过2048), 空头必须为4的倍数
        /// </summary>
        public const int MSG_HEAD_LENGTH = 16; // sizeof(int) * 4;
        /// <summary>
        /// 校验码长度
        /// </summary>
        public const int CHECK_CODE_LENGTH = 4; // sizeof(int) * 1;
        /// <summary>
        /// 版本
        /// </summary>
        public const int VERSION = 1;

        /// <summary>
        /// 从数据包的哪一位开始为消息内容的数据长度
        /// </summary>
        public override int BodyLengthOffSet
        {
            get
            {
                // The four-byte fields sit at offsets 0, 4, 8 and 12, so the body length is the
                // last field, matching the write order in ToBytes.
                return 12; // 4 * 3;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="messageID">消息编号</param>
        public WrapMessageHead(int messageID)
            :base(messageID)
        {
            
        }

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public override bool IsSucceeded { get { return true; } }

        /// <summary>
        /// 转化成为数据
        /// </summary>
        /// <returns>数据</returns>
        public override byte[] ToBytes()
        {
            // The write order here is the order in which ParseHead reads the fields back.
            // MSG_HEAD_LENGTH assumes four bytes for each of the four values.
            MemoryStream ms = new MemoryStream();
            BaseParseUtility.WriteObject(ms, FIX_HEAD);
            BaseParseUtility.WriteObject(ms, VERSION);
            BaseParseUtility.WriteObject(ms, MsgID);
            BaseParseUtility.WriteObject(ms, BodyLength);
            return ms.ToArray();
        }

        /// <summary>
        /// 解析数据头
        /// </summary>
        /// <param name="bytes">消息头数据</param>
        /// <returns>协议数据</returns>
        public static WrapMessageHead ParseHead(byte[] bytes)
        {
            // Null input, a length other than 16, or a marker mismatch is logged and yields null,
            // so callers must check the result.
            WrapMessageHead msgHead = null;
            if(bytes != null)
            {
                if(bytes.Length == MSG_HEAD_LENGTH)
                {
                    int offSet = 0;
                    int fix = BaseParseUtility.ReadInt32(bytes, ref offSet);
                    if (fix == FIX_HEAD)
                    {
                        // The version is read as a 32-bit integer and widened to float, so a
                        // header written with VERSION 1 parses as 1.0.
                        float version = BaseParseUtility.ReadInt32(bytes, ref offSet);
                        int messageID = BaseParseUtility.ReadInt32(bytes, ref offSet);
                        int bodylength = BaseParseUtility.ReadInt32(bytes, ref offSet);
                        msgHead = new WrapMessageHead(messageID) { Version = version, BodyLength = bodylength};
                    }
                    else
                    {
                        TestHelper.OutputMsg(String.Format("消息协议头(类型: {1})不正确, 收到的协议头: {0:X}", fix, typeof(WrapMessageHead)), true);
                    }
                }
                else
                {
                    TestHelper.OutputMsg(String.Format("消息头组包里数据字节长度不等于消息头固有长度, 数据长度: {0}; 消息头固有长度: {1}", bytes.Length, MSG_HEAD_LENGTH), true);
                }
            }
            else
            {
                TestHelper.OutputMsg("消息头组包里数据字节为空", true);
            }
            return msgHead;
        }
    }
}

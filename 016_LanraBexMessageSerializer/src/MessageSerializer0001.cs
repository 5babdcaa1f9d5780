/*
 * Registers command ID 1 (0x0000 in the upper 16 bits, 0x0001 in the lower) and hands both parsing
 * and serialization straight to the base Message.Serializer, adding no body layout of its own.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 设置数据通道响应消息
    /// </summary>
    public class MessageSerializer0001 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0001) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

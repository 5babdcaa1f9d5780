/*
 * For command ID 8 parsing is left to the base serializer, while ToBytes writes the first two
 * MessageData items as ints, in index order.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 多网关数据中心注册响应消息
    /// </summary>
    public class MessageSerializer0008 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0008) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Both items must be boxed ints and the list needs at least two entries, or the cast
            // or the index throws.
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[1]);
        }
    }
}

/*
 * For command ID 0x00040006 parsing stays with the base class, and ToBytes writes the item count
 * followed by every item as an int.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询请求消息
    /// </summary>
    public class MessageSerializer40006 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0006) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            int value = bag.MessageData.Count;
            Message.ParseUtility.WriteObject(stream, value);
            // foreach unboxes each item to int, so a non-int entry throws partway through, after
            // the earlier bytes are already written.
            foreach (int gprscode in bag.MessageData)
            {
                Message.ParseUtility.WriteObject(stream, gprscode);
            }
        }
    }
}

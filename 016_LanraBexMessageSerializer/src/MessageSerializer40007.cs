/*
 * Command ID 0x00040007 uses the base serializer to parse, and ToBytes emits the number of items
 * and then each item as an int.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询请求消息
    /// </summary>
    public class MessageSerializer40007 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0007) };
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
            // Every item must be a boxed int; the first one that is not throws after the count and
            // the earlier items are already on the stream.
            foreach (int gprscode in bag.MessageData)
            {
                Message.ParseUtility.WriteObject(stream, gprscode);
            }
        }
    }
}

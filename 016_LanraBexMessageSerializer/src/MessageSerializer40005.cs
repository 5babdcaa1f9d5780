/*
 * For command ID 0x00040005 (262149) parsing is the base serializer's, and ToBytes writes
 * MessageData[0] as a single int, which throws if the bag is empty or the item is not a boxed int.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// sim卡GPRS状态查询请求消息
    /// </summary>
    public class MessageSerializer40005 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0005) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
        }
    }
}

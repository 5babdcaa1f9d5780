/*
 * For command ID 0x00020004 (131076) ParseBody reads a single 32-bit int from offset 0 into
 * MessageData, and writing falls back to the base serializer.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 组态配置请求消息
    /// </summary>
    public class MessageSerializer20004 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0002 << 16 | 0x0004) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            // Only this first int is read; any later bytes in the body are ignored.
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

/*
 * For command ID 0x00060002 ParseBody takes one 32-bit int from offset 0 into MessageData and
 * ignores any later bytes, while writing is the base serializer's.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询请求消息
    /// </summary>
    public class MessageSerializer60002 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                // 0x0006 << 16 is 393216, and OR-ing 0x0002 gives 393218.
                return new int[] { (0x0006 << 16 | 0x0002) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

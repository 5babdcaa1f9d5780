/*
 * For command ID 0x00060001 (393217) the base serializer does the parsing, and ToBytes emits only
 * MessageData[0] as an int, so the bag needs at least one boxed int.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询请求消息
    /// </summary>
    public class MessageSerializer60001: Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0006 << 16 | 0x0001) };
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

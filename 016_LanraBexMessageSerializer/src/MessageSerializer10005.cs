/*
 * For command ID 0x00010005 (65541) parsing belongs to the base serializer, and ToBytes writes
 * only MessageData[0], which must be a boxed int or the cast throws.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 多网关数据中心注册请求消息
    /// </summary>
    public class MessageSerializer10005 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0001 << 16 | 0x0005) };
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

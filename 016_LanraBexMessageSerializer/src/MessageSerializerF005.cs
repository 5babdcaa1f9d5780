/*
 * Serves command ID 0xF005. ParseBody reads a date-time via ReadDateTime and then five 32-bit ints
 * in sequence, so the bag ends with six items in that order; writing falls back to the base
 * serializer.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 日志导入请求消息
    /// </summary>
    public class MessageSerializerF005 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                // The upper half is 0x0000, so the ID is just 0xF005, or 61445.
                return new int[] { (0x0000 << 16 | 0xF005) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            result.MessageData.Add(Message.ParseUtility.ReadDateTime(bodyBytes, ref pos));
            // Each read advances the shared cursor, so the order of these calls fixes which
            // MessageData index receives which field.
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

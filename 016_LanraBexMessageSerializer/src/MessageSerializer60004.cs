/*
 * Decodes the LanraBexGetC2000Online reply: one 32-bit integer stored as the only bag item.
 * Encoding defers to the Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 读取连接数
    public class MessageSerializer60004 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetC2000Online  }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            // Read once; any bytes after it are ignored, and consumers take it as a boxed int at
            // MessageData[0].
            int count = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            bag.MessageData.Add(count);
            return bag;
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

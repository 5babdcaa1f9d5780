/*
 * Decodes a reply whose body is read as a single 32-bit integer, stored as the bag's only item;
 * encoding is left to the Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 处理10F001的消息
    public class MessageSerializer1F001 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetINFO2 }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            // Only this one integer is read, and any bytes after it are ignored.
            int unvalid = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);

            // Consumers read the value back as the boxed int at MessageData[0].
            bag.MessageData.Add(unvalid);
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

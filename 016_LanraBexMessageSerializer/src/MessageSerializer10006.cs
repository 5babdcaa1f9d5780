/*
 * Parses message bodies for command ID 65542 as one 32-bit integer stored in the bag's data, while
 * serializing back to bytes is left to the base Serializer.
 */
using System.IO;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer10006 : Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { 65542 }; }
        }

        public override LanraBex.Message.LanraBexMessageBag ParseBody(LanraBex.Message.MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag messageBag = new LanraBexMessageBag(head);

            int startIndex = 0;
            // Only the first integer is read, so any later bytes in the body are ignored.
            messageBag.MessageData.Add(ParseUtility.ReadInt32(bodyBytes, ref startIndex));

            return messageBag;
        }

        public override void ToBytes(LanraBex.Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

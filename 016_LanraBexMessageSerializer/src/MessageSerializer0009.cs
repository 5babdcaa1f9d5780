/*
 * Parses message bodies for command ID 9 into a bag of integer key/value pairs, while writing
 * bytes is left to the base Serializer. The body holds a 32-bit count followed by that many key
 * and value integers, read in order through one cursor that is shared by passing startIndex by
 * reference.
 */
using System.Collections.Generic;
using System.IO;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer0009 : Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { 9 }; }
        }

        public override LanraBex.Message.LanraBexMessageBag ParseBody(LanraBex.Message.MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag messageBag = new LanraBexMessageBag(head);

            int startIndex = 0;
            int count = ParseUtility.ReadInt32(bodyBytes, ref startIndex);
            // A count of zero or less skips the loop, which leaves the bag with no data entries.
            for (int i = 0; i < count; i++)
            {
                int key = ParseUtility.ReadInt32(bodyBytes, ref startIndex);
                int value = ParseUtility.ReadInt32(bodyBytes, ref startIndex);
                messageBag.MessageData.Add(new KeyValuePair<int, int>(key, value));
            }

            return messageBag;
        }

        public override void ToBytes(LanraBex.Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

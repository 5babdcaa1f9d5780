/*
 * Decodes C2000WriteExtensionConfigFeedBack: time, channel, a 32-bit length and that many content
 * bytes, stored as four bag items in body order. Encoding defers to the Serializer base.
 */
using System;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializerF001 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.C2000WriteExtensionConfigFeedBack }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            DateTime time = ParseUtility.ReadDateTime(bodyBytes, ref scanIndex);
            int channel = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            int len = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            // len must be read first because it sets how many bytes are taken here. The content is
            // the last field, and both the length and the array are kept so consumers can compare
            // them.
            byte[] content = ParseUtility.ReadByteArray(bodyBytes, ref scanIndex, len);
           
            bag.MessageData.Add(time);
            bag.MessageData.Add(channel);
            bag.MessageData.Add(len);
            bag.MessageData.Add(content);
            return bag;
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

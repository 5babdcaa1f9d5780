/*
 * Decodes C2000GetChannelConfigFeedback into three bag items: time, a 32-bit number and a 32-bit
 * result length. Only these header fields are read, so any bytes after them stay unread. Encoding
 * defers to the Serializer base.
 */
using System;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializerF002 : LanraBex.Message.Serializer 
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int) LanraBexCommand.C2000GetChannelConfigFeedback}; }
        }
        #region 
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            DateTime time = ParseUtility.ReadDateTime(bodyBytes, ref scanIndex);
            int index = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            // Stored as the third item; no bytes are read using this length.
            int resultLength = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);

            bag.MessageData.Add(time);
            bag.MessageData.Add(index);
            bag.MessageData.Add(resultLength);
            return bag;
        }
        #endregion
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

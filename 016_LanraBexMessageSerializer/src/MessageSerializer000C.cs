/*
 * Decodes the LanraBexQueryLanraBexAppShowThresholdPacks reply into channel and card ID pairs,
 * while encoding is left to the Serializer base.
 */
using System.Collections.Generic;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer000C : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexQueryLanraBexAppShowThresholdPacks }; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            // Leading record count; zero or a negative value skips the loop and returns an empty
            // bag.
            int channelValue = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            for (int i = 0; i < channelValue; i++)
            {
                int channel = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
                int cardId = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
                
                // Each record becomes one KeyValuePair<int,int> with the channel as Key and the
                // card ID as Value, kept in body order; repeated channels stay as separate
                // entries.
                bag.MessageData.Add(new KeyValuePair<int,int>(channel, cardId));
            }
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

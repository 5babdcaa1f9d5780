/*
 * Encodes the outgoing body for LanraBexSetAppShowThresholdPacks as two 32-bit integers taken from
 * the first two bag items, while parsing is left to the Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer000B : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexSetAppShowThresholdPacks }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }
        public override void ToBytes(LanraBex.Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Both items must be boxed ints, because unboxing a boxed long or short with (int)
            // throws InvalidCastException; a missing second item throws after the first value is
            // already in the stream.
            ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
            ParseUtility.WriteObject(stream, (int)bag.MessageData[1]);
        }
    }
}

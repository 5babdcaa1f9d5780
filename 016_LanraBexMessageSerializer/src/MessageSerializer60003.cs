/*
 * Encodes the LanraBexQueryC2000Model body as one 32-bit integer from MessageData[0]; parsing of
 * replies defers to the Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 读取C2000的机型
    public class MessageSerializer60003 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexQueryC2000Model }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Needs a boxed int at index 0; any other items are not sent.
            ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
        }
    }
}

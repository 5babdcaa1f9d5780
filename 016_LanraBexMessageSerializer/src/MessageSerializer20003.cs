/*
 * Encodes the LanraBexGetSearchedConnected body as one 32-bit integer taken from MessageData[0];
 * parsing is left to the Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer20003 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetSearchedConnected }; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Only the first item is written and later items are ignored; a first item that is not
            // a boxed int throws InvalidCastException.
            ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
        }
    }
}

/*
 * Encodes the LanraBexGetSearchedDevices body as a count, then an IP and an integer for each
 * entry; parsing is left to the Serializer base.
 */
using System.Collections.Generic;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer20002 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetSearchedDevices }; }
        }

        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Every MessageData item must be a KeyValuePair<string,int>; any other type throws
            // InvalidCastException inside the loop, after the count and earlier entries were
            // already written.
            int devuceCount = bag.MessageData.Count;
            ParseUtility.WriteObject(stream, devuceCount);
            for (int i = 0; i < devuceCount; i++)
            {
                KeyValuePair<string, int> device = (KeyValuePair<string, int>)bag.MessageData[i];
                // The string key is converted by ParseIP before writing, and the integer value
                // follows it.
                ParseUtility.WriteObject(stream, ParseUtility.ParseIP(device.Key));
                ParseUtility.WriteObject(stream, device.Value);
            }
        }
    }
}

/*
 * Encodes the LanraBexSetC2000TimeSyncPackRestartDevice body with the same layout as the read
 * request: a count, then for each entry a MAC parsed by ParseMAC and a 16-bit value. Parsing is
 * left to the Serializer base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanraBex.Entity;
using LanraBex.Message;
namespace LanraBex.MessageSerializer
{
    // 批量设置时间同步
    public class MessageSerializer30005 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexSetC2000TimeSyncPackRestartDevice }; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            ParseUtility.WriteObject(stream, bag.MessageData.Count);
            // Each item must be a KeyValuePair<string,short>; other types throw
            // InvalidCastException after the count and earlier entries are already written.
            foreach (KeyValuePair<string, short> kv in bag.MessageData)
            {
                ParseUtility.WriteObject(stream, ParseUtility.ParseMAC(kv.Key));
                ParseUtility.WriteObject(stream, kv.Value);       
            }
        }
    }
}

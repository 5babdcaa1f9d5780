/*
 * Handles bulk setting of device names. The outgoing body carries a count and, for each item, a
 * MAC and a name converted by ParseC2000Name. The reply carries a count followed by that many
 * MACs, each added to the bag as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 批量设置C2000的名称
    public class MessageSerializer30003 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexSetC2000Name }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            int count = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            for (int i = 0; i < count; i++)
            {
                // The reply lists only MACs, in body order; a zero or negative count gives an
                // empty bag.
                string mac = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);
                bag.MessageData.Add(mac);
            }
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            ParseUtility.WriteObject(stream, bag.MessageData.Count);
            // The foreach casts every item to KeyValuePair<string,string>, so any other item type
            // throws InvalidCastException partway through, after the count and earlier pairs are
            // written.
            foreach (KeyValuePair<string, string> kv in bag.MessageData)
            {
                ParseUtility.WriteObject(stream, ParseUtility.ParseMAC(kv.Key));
                // Key is the MAC and Value is the name; since every item is written, the count
                // sent first matches the number of pairs.
                ParseUtility.WriteObject(stream, ParseUtility.ParseC2000Name(kv.Value));
            }
        }
    }
}

/*
 * Handles bulk reading of device names. The outgoing body carries a count and one MAC per item.
 * The reply carries a count and, for each device, a MAC followed by a fixed 40-byte GBK-encoded
 * name, which becomes a MAC-to-name KeyValuePair<string,string>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 批量读取C2000的名称
    public class MessageSerializer30002 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetC2000Name }; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            // Each name takes exactly 40 bytes in the body, so the next record's MAC starts right
            // after those 40 bytes.
            int nameLength = 40;
            int count = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            for (int i = 0; i < count; i++)
            {
                string mac = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);
                byte[] nameBytes = ParseUtility.ReadByteArray(bodyBytes, ref scanIndex, nameLength);
                string name = Encoding.GetEncoding("GBK").GetString(nameBytes);
                // Names shorter than 40 bytes are padded with NUL characters, which are trimmed
                // from the end here; a NUL in the middle of a name stays.
                name = name.TrimEnd("\0".ToCharArray());
                // Pairs are added in body order, with the MAC as Key and the trimmed name as
                // Value.
                bag.MessageData.Add(new KeyValuePair<string, string>(mac, name));
            }
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            ParseUtility.WriteObject(stream, bag.MessageData.Count);
            foreach (object kv in bag.MessageData)
            {
                // Each item's ToString() is handed to ParseMAC, so items are expected to be MAC
                // strings; no names go out in this body.
                ParseUtility.WriteObject(stream, ParseUtility.ParseMAC(kv.ToString()));
            }
        }
    }
}

/*
 * Serves command ID 0x00030001. ParseBody reads a 32-bit count, then for each entry a MAC via
 * ReadMAC followed by a 32-bit value, storing (MAC, value) pairs. ToBytes writes a different
 * shape: the item count followed by one MAC per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 设备MAC注册请求消息
    /// </summary>
    public class MessageSerializer30001 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0003 << 16 | 0x0001) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);

            int pos = 0;
            int mapCount = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            for (int i = 0; i < mapCount; i++)
            {
                string mac = Message.ParseUtility.ReadMAC(bodyBytes, ref pos);
                int value = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);

                result.MessageData.Add(new KeyValuePair<string, int>(mac, value));
            }

            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            Message.ParseUtility.WriteObject(stream, bag.MessageData.Count);
            foreach (object mac in bag.MessageData)
            {
                // Each item is turned into text with ToString() and passed to ParseMAC, so items
                // are expected to be MAC strings; unlike ParseBody, no value follows the MAC.
                Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseMAC(mac.ToString()));
            }
        }
    }
}

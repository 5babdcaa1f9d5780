/*
 * Serves command ID 0x00010001. ParseBody reads a 32-bit count followed by that many records of a
 * 32-bit code, a MAC from ReadMAC and a 16-bit channel, storing each as code → (MAC, channel).
 * ToBytes writes the count and every record back in the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 通道状态信息请求消息
    /// </summary>
    public class MessageSerializer10001 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                // Shifting 1 into the upper 16 bits and OR-ing 1 into the lower gives 0x00010001,
                // or 65537.
                return new int[] { (0x0001 << 16 | 0x0001) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);

            int pos = 0;
            int count = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            for (int i = 0; i < count; i++)
            {
                int networkCode = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                string mac      = Message.ParseUtility.ReadMAC(bodyBytes, ref pos);
                int channelCode = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);

                result.MessageData.Add(new KeyValuePair<int, KeyValuePair<string, int>>(networkCode,
                                               new KeyValuePair<string, int>(mac, channelCode)));
            }

            return result; 
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            Message.ParseUtility.WriteObject(stream, bag.MessageData.Count);
            // foreach casts each item to this nested pair type, so any other item type throws.
            foreach (KeyValuePair<int, KeyValuePair<string, int>> networkState in bag.MessageData)
            {
                Message.ParseUtility.WriteObject(stream, networkState.Key);
                Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseMAC(networkState.Value.Key));
                // The short cast matches the ReadInt16 in ParseBody; values outside the short
                // range wrap, so 70000 becomes 4464.
                Message.ParseUtility.WriteObject(stream, (short)networkState.Value.Value);
            }
        }
    }
}

/*
 * Serves command ID 0x00010003. The body opens with two 32-bit ints kept at MessageData[0] and
 * [1], then a 32-bit count and that many records of code, MAC and 16-bit channel, appended from
 * index 2 onward as code → (MAC, channel) pairs. ToBytes depends on these fixed positions: it
 * writes the two leading ints, derives the record count from the remaining items and writes each
 * record.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 通道状态信息响应消息
    /// </summary>
    public class MessageSerializer10003 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0001 << 16 | 0x0003) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            int hasBody = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            result.MessageData.Add(hasBody);
            int errCode = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            result.MessageData.Add(errCode);
            // The count itself is not stored in the bag; ToBytes recomputes it from the list
            // length.
            int mapCount = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);

            for (int i = 0; i < mapCount; i++)
            {
                int networkCode = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                string mac = Message.ParseUtility.ReadMAC(bodyBytes, ref pos);
                int channelCode = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);

                result.MessageData.Add(new KeyValuePair<int, KeyValuePair<string, int>>(networkCode,
                                               new KeyValuePair<string, int>(mac, channelCode)));
            }

            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[1]);
            // Every item after the two leading ints counts as a record; with 5 items this writes 3
            // and then items 2, 3 and 4.
            int count = bag.MessageData.Count - 2;
            Message.ParseUtility.WriteObject(stream, count);
            for (int i = 2; i < bag.MessageData.Count; i++)
            {
                // Each item from index 2 on must be the nested pair type, so any extra value
                // appended to the bag makes this cast throw.
                KeyValuePair<int, KeyValuePair<string, int>> networkState = (KeyValuePair<int, KeyValuePair<string, int>>)bag.MessageData[i];

                Message.ParseUtility.WriteObject(stream, networkState.Key);
                Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseMAC(networkState.Value.Key));
                Message.ParseUtility.WriteObject(stream, (short)networkState.Value.Value);
            }
        }
    }
}

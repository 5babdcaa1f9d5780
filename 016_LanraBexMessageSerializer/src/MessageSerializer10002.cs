/*
 * Serves command ID 0x00010002 with a symmetric layout: a 32-bit count, then per record a 32-bit
 * code, a MAC via ReadMAC and a 16-bit channel, each kept as code → (MAC, channel). ToBytes writes
 * the count and then each record in that field order, so a bag parsed here serializes back in the
 * same sequence.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 通道状态信息请求消息
    /// </summary>
    public class MessageSerializer10002 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                // 0x0001 << 16 is 65536, and OR-ing 0x0002 gives 65538.
                return new int[] { (0x0001 << 16 | 0x0002) };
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
                string mac = Message.ParseUtility.ReadMAC(bodyBytes, ref pos);
                int channelCode = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);

                result.MessageData.Add(new KeyValuePair<int, KeyValuePair<string, int>>(networkCode, 
                                               new KeyValuePair<string, int>(mac, channelCode)));
            }

            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            int count = bag.MessageData.Count;
            Message.ParseUtility.WriteObject(stream, count);

            foreach (object obj in bag.MessageData)
            {
                // The explicit cast throws InvalidCastException for any item that is not exactly
                // this nested pair type.
                KeyValuePair<int, KeyValuePair<string, int>> networkState = (KeyValuePair<int, KeyValuePair<string, int>>)obj;
                Message.ParseUtility.WriteObject(stream, networkState.Key);
                Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseMAC(networkState.Value.Key));
                // Casting to short keeps the channel at 16 bits to match ReadInt16; out-of-range
                // values wrap instead of failing.
                Message.ParseUtility.WriteObject(stream, (short)networkState.Value.Value);
            }
        }
    }
}

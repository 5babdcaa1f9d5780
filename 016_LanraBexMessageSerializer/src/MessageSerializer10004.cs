/*
 * Parses command ID 0x00010004: two leading 32-bit ints, then a counted list of code, MAC and
 * 16-bit channel records, grouped into a dictionary keyed by MAC. The parsed bag ends with three
 * items, the two ints followed by that dictionary, while serialization stays with the base class.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 通道状态信息请求消息
    /// </summary>
    public class MessageSerializer10004 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0001 << 16 | 0x0004) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));

            int mapCount = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);

            Dictionary<string, Dictionary<int, int>> networkState = new Dictionary<string, Dictionary<int, int>>();
            for (int i = 0; i < mapCount; i++)
            {
                int networkCode    = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                string mac         = Message.ParseUtility.ReadMAC(bodyBytes, ref pos);
                int channelCode    = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);
                
                Dictionary<int, int> channelCode2networkCode = null;
                // Records that share a MAC go into the same inner dictionary, which maps channel
                // to code.
                if (!networkState.TryGetValue(mac, out channelCode2networkCode))
                {
                    channelCode2networkCode = new Dictionary<int, int>();
                    networkState.Add(mac, channelCode2networkCode);
                }

                // A repeated MAC and channel keeps the first code seen; for records (code 5, MAC
                // M, channel 1) then (code 9, M, 1), channel 1 under M stays 5.
                if (!channelCode2networkCode.ContainsKey(channelCode))
                {
                    channelCode2networkCode.Add(channelCode, networkCode);
                }
            }

            result.MessageData.Add(networkState);

            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

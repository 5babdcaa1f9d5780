/*
 * Serves command ID 6. ParseBody reads a 32-bit count and that many 32-bit ints into one
 * List<int>, which becomes the bag's single entry. ToBytes expects a flat layout instead, with a
 * count in MessageData[0] and the codes after it.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询响应消息
    /// </summary>
    public class MessageSerializer0006 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0006) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            List<int> networkList = new List<int>();
            int pos = 0;
            int layerCount = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            for (int i = 0; i < layerCount; i++)
            {
                int gprscode = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                networkList.Add(gprscode);
            }
            result.MessageData.Add(networkList);
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Only the codes are written, not the count; with MessageData {2, 10, 20} this writes
            // 10 and then 20.
            int count = (int)bag.MessageData[0];
            for (int i = 0; i < count; i++)
            {
                // The i + 1 offset skips the count slot at index 0.
                int gprscode = (int)bag.MessageData[i + 1];
                Message.ParseUtility.WriteObject(stream, gprscode);
            }
        }
    }
}

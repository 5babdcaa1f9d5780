/*
 * Serves command ID 5. ParseBody reads two count-prefixed runs of 32-bit ints from one shared
 * cursor and stores each run as a List<int>, so a parsed bag ends with exactly two list entries,
 * the states first and the enable states second. ToBytes writes the number of MessageData items
 * followed by each item cast to int.
 */
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// sim卡GPRS状态查询响应消息
    /// </summary>
    public class MessageSerializer0005 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0005) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);

            List<int> gprsStateList = new List<int>();
            List<int> gprsSimEnableStateList = new List<int>();
            int pos = 0;
            int gprsStateList_Count = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            for (int i = 0; i < gprsStateList_Count; i++)
            {
                int gprsState = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                gprsStateList.Add(gprsState);
            }

            // This second count is read exactly where the first run ended, so the two runs must
            // appear in this order with nothing between them.
            int gprsSimEnableStateList_Count = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
            for (int i = 0; i < gprsSimEnableStateList_Count; i++)
            {
                int gprsSimEnableState = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                gprsSimEnableStateList.Add(gprsSimEnableState);
            }

            result.MessageData.Add(gprsStateList);
            result.MessageData.Add(gprsSimEnableStateList);
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // The written count equals the item count, and every item must unbox to int or the
            // cast throws partway through writing.
            int count = bag.MessageData.Count;
            Message.ParseUtility.WriteObject(stream, count);
            for (int i = 0; i < count; i++)
            {
                int gprscode = (int)bag.MessageData[i];
                Message.ParseUtility.WriteObject(stream, gprscode);
            }
        }
    }
}

/*
 * Parses the body for command ID 4 into a fresh list of KeyValuePair<int, int>, one per counted
 * entry, each made of two 16-bit reads widened to int; writing stays with the base serializer.
 */
using System.Collections.Generic;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// sim卡GPRS状态查询请求消息
    /// </summary>
    public class MessageSerializer0004 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0004) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            try
            {
                Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
                result.MessageData = new List<object>();
                int pos = 0;
                // A leading 32-bit count sets how many pairs follow; zero or a negative count
                // leaves the list empty.
                int GprsSimState_Count = Message.ParseUtility.ReadInt32(bodyBytes, ref pos);
                for (int i = 0; i < GprsSimState_Count; i++)
                {
                    int layerCode = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);
                    int SimState  = Message.ParseUtility.ReadInt16(bodyBytes, ref pos);
                    result.MessageData.Add(new KeyValuePair<int, int>(layerCode, SimState));
                }

                return result;
            }
            catch
            {
                // Any exception thrown while reading yields null rather than a partially filled
                // bag, so callers must check for null.
                return null;
            }
        }
    }
}

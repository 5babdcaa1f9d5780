/*
 * For command ID 0x00040003 parsing is left to the base class, while ToBytes writes three strings
 * taken from MessageData[0], [1] and [2], each as a character count followed by its UTF-16 bytes.
 */
using System;
using System.Text;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 嵌入式网关软件MAC地址报告请求消息
    /// </summary>
    public class MessageSerializer40003 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0003) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // Each value goes through ToString() and gets a NUL terminator, so a value "1.0" is
            // sent as length 4 followed by 8 bytes.
            String gateWayVersion = bag.MessageData[0].ToString() + "\0";

            String ethernetCode   = bag.MessageData[1].ToString() + "\0";

            String gprsCode       = bag.MessageData[2].ToString() + "\0";

            Message.ParseUtility.WriteObject(stream, gateWayVersion.Length);
            Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(gateWayVersion));

            Message.ParseUtility.WriteObject(stream, ethernetCode.Length);
            Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(ethernetCode));

            Message.ParseUtility.WriteObject(stream, gprsCode.Length);
            Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(gprsCode));
        }
    }
}

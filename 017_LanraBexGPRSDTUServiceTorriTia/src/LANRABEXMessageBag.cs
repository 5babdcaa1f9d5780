/*
 * Wraps raw payload bytes as a message with no header framing. The body is kept as the first
 * element of MessageData, and each received body is appended to that list. Serialization returns
 * only that first element, so ToBytes and BodyToBytes give the same bytes.
 */
using System.Collections.Generic;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.TorriTia
{
    public class LANRABEXMessageBag : MessageBag<LANRABEXMessageHead>
    {
        public LANRABEXMessageBag(LANRABEXMessageHead pwMessageHead)
            : base(pwMessageHead) 
        {
            this.MessageData = new List<object>();
        }
        public LANRABEXMessageBag(int messageID)
            : this(new LANRABEXMessageHead(messageID)) 
        {
        }
        public List<object> MessageData { get; set; }
        public override byte[] BodyToBytes()
        {
            byte[] dataInByteArray = new byte[0];
            if (this.MessageData != null && this.MessageData.Count > 0)
            {
                // If the first element is not a byte array, the as-cast makes the result null.
                dataInByteArray = this.MessageData[0] as byte[];
            }
            return dataInByteArray;
        }

        public override void ParseBody(byte[] bodyByteArray)
        {
            this.MessageData.Add(bodyByteArray);
        }

        public override byte[] ToBytes()
        {
            byte[] dataInByteArray = this.BodyToBytes();
            return dataInByteArray;
        }

        public static LANRABEXMessageBag ParseFromBytes(byte[] data)
        {
            LANRABEXMessageBag msgBag = null;
            if (data != null && data.Length > 0)
            {
                // Null or empty input returns null; otherwise the bag gets message ID 0 and holds
                // the given array itself.
                msgBag = new LANRABEXMessageBag(0);
                msgBag.MessageData.Add(data);
            }
            return msgBag;
        }
    }
}

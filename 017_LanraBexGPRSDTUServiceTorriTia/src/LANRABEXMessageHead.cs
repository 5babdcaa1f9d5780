/*
 * Describes a header of zero length: it serializes to an empty array, reports body-length offset 0
 * and always reports success, and ParseHead ignores its input and returns a head with message ID
 * 0.
 */
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.TorriTia
{
    public class LANRABEXMessageHead : MessageBagHead
    {
        public const int MSG_HEAD_LENGTH = 0;

        public LANRABEXMessageHead(int messageID)
            : base(messageID)
        {
        }

        public override int BodyLengthOffSet
        {
            get { return 0; }
        }

        public override byte[] ToBytes()
        {
            byte[] headbytes = new byte[0];
            return headbytes;
        }

        public static LANRABEXMessageHead ParseHead(byte[] bytes)
        {
            LANRABEXMessageHead header = new LANRABEXMessageHead(0);
            return header;
        }

        public override bool IsSucceeded
        {
            get { return true; }
        }
    }
}

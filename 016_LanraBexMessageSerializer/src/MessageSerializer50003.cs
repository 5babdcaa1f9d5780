/*
 * Registers CopyConfigFile_Feedback with no custom layout: both parsing and encoding defer to the
 * Serializer base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;
namespace LanraBex.MessageSerializer
{
    // 处理10(F+5)0003消息
    public class MessageSerializer50003 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.CopyConfigFile_Feedback }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

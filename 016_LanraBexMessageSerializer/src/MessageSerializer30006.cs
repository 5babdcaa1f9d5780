/*
 * Binds LanraBexSetHostCOMPropertyBytes to a serializer without custom layout: both parsing and
 * encoding defer to the Serializer base, and the command appears only in SerializeCommandIDs.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 小数据的主机串口设置
    public class MessageSerializer30006 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexSetHostCOMPropertyBytes  }; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            return base.ParseBody(head, bodyBytes);
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

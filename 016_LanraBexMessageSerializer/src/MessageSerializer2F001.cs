/*
 * Decodes a LanraBexDisconnected notice into two bag items, the event time first and then a
 * ComConnectedInfo describing the device. The IP and port are optional tail fields that are read
 * only when enough bytes remain, so shorter bodies still parse. Encoding defers to the Serializer
 * base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 主机对C2000连接情况做出的反应
    public class MessageSerializer2F001 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexDisconnected }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            ComConnectedInfo c2000 = new ComConnectedInfo();

            bag.MessageData.Add(ParseUtility.ReadDateTime(bodyBytes, ref scanIndex));  // 时间
            c2000.ConnectedID = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);   // 编号
            c2000.MAC = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);  // MAC地址
            c2000.C2000ComIndex = ParseUtility.ReadInt16(bodyBytes, ref scanIndex); // C2000的串口
            c2000.C2000ModelID = ParseUtility.ReadInt32(bodyBytes, ref scanIndex); // C2000的机型
            // The IP is read only if at least 40 bytes remain after the model ID; for example,
            // with scanIndex at 30 the body must be at least 70 bytes long. Otherwise C2000IP and
            // C2000Port keep whatever values the new ComConnectedInfo holds.
            if (bodyBytes.Length >= scanIndex + 40)
            {
                c2000.C2000IP = ParseUtility.ReadIP(bodyBytes, ref scanIndex); // C2000的IP
                // The port needs four more bytes after the IP; without them only the IP is filled
                // in.
                if (bodyBytes.Length >= scanIndex + 4)   // 此版本不支持端口
                    c2000.C2000Port = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);  // C2000的端口
            }
            // The device object is added second, so consumers find the time at index 0 and the
            // device at index 1.
            bag.MessageData.Add(c2000);
            return bag;
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

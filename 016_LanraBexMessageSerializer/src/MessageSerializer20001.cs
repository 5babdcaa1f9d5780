/*
 * Decodes the connected-device list: a count followed by that many fixed-order device records,
 * each turned into a ComConnectedInfo and appended to the bag. Encoding defers to the Serializer
 * base.
 */
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    public class MessageSerializer20001 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexGetConnected }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            // Record count; zero or a negative value skips the loop and yields an empty bag.
            int devuceCount = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            // 读多个C2000设备信息
            for (int i = 0; i < devuceCount; i++)
            {
                ComConnectedInfo device = new ComConnectedInfo();

                // Field order matters: every read moves the shared scanIndex forward, so ID, MAC,
                // 16-bit serial port index, 32-bit model, IP and 32-bit port must stay in this
                // sequence for the next record to start in the right place.
                device.ConnectedID = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
                device.MAC = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);
                device.C2000ComIndex = ParseUtility.ReadInt16(bodyBytes, ref scanIndex);
                device.C2000ModelID = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
                device.C2000IP = ParseUtility.ReadIP(bodyBytes, ref scanIndex);
                device.C2000Port = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);

                // Devices are appended in body order, so MessageData[i] is the i-th record.
                bag.MessageData.Add(device);
            }
            return bag;
        }
        public override void ToBytes(LanraBex.Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

/*
 * Decodes a LanraBexDownloadC2000FileFromFtpTransfered_Notify body into five bag items: time,
 * number, MAC, 16-bit serial port index and a 32-bit value read as a file-name length. Unlike the
 * stream notices it reads no bytes after that length, so only the count reaches the caller.
 * Encoding defers to the Serializer base.
 */
using System;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 处理D9 54返回的数据
    public class MessageSerializer2F004 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexDownloadC2000FileFromFtpTransfered_Notify }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;

            DateTime time = ParseUtility.ReadDateTime(bodyBytes, ref scanIndex);
            int index = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            string mac = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);
            Int16 comIndex = ParseUtility.ReadInt16(bodyBytes, ref scanIndex);
            // This value is only stored: no name bytes are read with it, and anything left in the
            // body is ignored.
            int fnameLength = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);

            bag.MessageData.Add(time);
            bag.MessageData.Add(index);
            bag.MessageData.Add(mac);
            bag.MessageData.Add(comIndex);
            // Stored as a boxed int at index 4, after the four header items.
            bag.MessageData.Add(fnameLength);
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}

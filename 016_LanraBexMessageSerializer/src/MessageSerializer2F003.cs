/*
 * Decodes a broadcast notice that carries a file stream. A header of time, number, MAC and serial
 * port index comes first, then a 32-bit length and that many payload bytes. The six bag items
 * follow body order, with the length kept next to the byte array. Encoding defers to the
 * Serializer base.
 */
using System;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;
namespace LanraBex.MessageSerializer
{   // 广播消息 
    public class MessageSerializer2F003 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.LanraBexC2000GetFileStreamNotifyToAll}; }
        }
        public override LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;


            DateTime sendTime = ParseUtility.ReadDateTime(bodyBytes, ref scanIndex);
            int index = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            string mac = ParseUtility.ReadMAC(bodyBytes, ref scanIndex);
            short comIndex = ParseUtility.ReadInt16(bodyBytes, ref scanIndex);
            // Byte count of the payload that follows; it sets how much the ReadByteArray call
            // below takes.
            int resultLength = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);

            bag.MessageData.Add(sendTime);
            bag.MessageData.Add(index);
            bag.MessageData.Add(mac);
            bag.MessageData.Add(comIndex);
            bag.MessageData.Add(resultLength);
            // The payload is read last because resultLength must be known first; for example, a
            // length of 512 takes the next 512 bytes and stores them as MessageData[5].
            bag.MessageData.Add(ParseUtility.ReadByteArray(bodyBytes, ref scanIndex, resultLength));//描述文件 
           return bag;
        }

        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }


    }
}

/*
 * Handles the QueryConfigFile command. Outgoing bodies carry a NUL-terminated UTF-16 file name
 * with its character count, then an integer and a raw byte array. Incoming bodies are read as a
 * string followed by an integer, giving two bag items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    // 处理10(F+5)0001消息
    public class MessageSerializer50001 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.QueryConfigFile }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            // A fresh list is assigned before any item is added, so the bag holds only the two
            // values read here.
            bag.MessageData = new List<object>();
            int scanIndex = 0;

            String fileName = ParseUtility.ReadString(bodyBytes, ref scanIndex);
            bag.MessageData.Add(fileName);
            bag.MessageData.Add(ParseUtility.ReadInt32(bodyBytes, ref scanIndex));
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            //在文件名后加"\0" 
            String fileName = bag.MessageData[0].ToString() + "\0";
            // The length counts characters, including the terminator, not bytes: "a.cfg" becomes
            // "a.cfg\0", so 6 is written, followed by 12 bytes of little-endian UTF-16.
            ParseUtility.WriteObject(stream, fileName.Length);
            ParseUtility.WriteObject(stream, System.Text.Encoding.Unicode.GetBytes(fileName));
            // MessageData[1] must be a boxed int and MessageData[2] a byte[]; a bag with fewer
            // than three items throws after the name is already written.
            ParseUtility.WriteObject(stream, (int)bag.MessageData[1]);
            ParseUtility.WriteObject(stream, (byte[])bag.MessageData[2]);
        }
    }
}

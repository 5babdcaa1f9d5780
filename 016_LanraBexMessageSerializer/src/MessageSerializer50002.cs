/*
 * Handles QueryConfigFile_Feedback. Incoming bodies are decoded into the file name, the content
 * length and a copy of that many content bytes. Outgoing bodies carry only the NUL-terminated
 * UTF-16 file name with its character count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LanraBex.Entity;
using LanraBex.Message;
namespace LanraBex.MessageSerializer
{
    // 处理10(F+5)0002消息
    public class MessageSerializer50002 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.QueryConfigFile_Feedback }; }
        }
        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            bag.MessageData = new List<object>();
            int scanIndex = 0;

            String fileName = ParseUtility.ReadString(bodyBytes, ref scanIndex);
            int fileLen = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
            // Rejects a length that is negative or larger than what remains after the name and
            // length fields. For example, a 100-byte body with scanIndex at 30 allows at most 70
            // content bytes, so a length of 80 throws before any array is allocated.
            if (fileLen < 0 || scanIndex < 0 || scanIndex > bodyBytes.Length || fileLen > bodyBytes.Length - scanIndex)
                throw new ArgumentOutOfRangeException("fileLen");
            byte[] content = new byte[fileLen];
            // The copy starts at the current scanIndex without moving it, so the content must be
            // the last field; any bytes beyond fileLen are ignored.
            Array.Copy(bodyBytes, scanIndex ,content, 0, fileLen);

            bag.MessageData.Add(fileName);
            bag.MessageData.Add(fileLen);
            // Items are name, length and content, in that order, so consumers read the bytes from
            // MessageData[2].
            bag.MessageData.Add(content);
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            //在文件名后加"\0" 
            String fileName = bag.MessageData[0].ToString() + "\0";
            // Character count including the terminator, the same encoding the QueryConfigFile
            // serializer uses for its name.
            ParseUtility.WriteObject(stream, fileName.Length);
            ParseUtility.WriteObject(stream, System.Text.Encoding.Unicode.GetBytes(fileName));
        }   
    }
}

/*
 * Serves command ID 0x00040001. ParseBody acts only when the header reports Success, replacing
 * MessageData with a new list of a 64-bit int, a Guid built from the next 16 bytes and another
 * 64-bit int. ToBytes writes a longer layout from four items: a long, a Guid, and two strings each
 * sent as a length followed by UTF-16 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 设置数据通道请求消息
    /// </summary>
    public class MessageSerializer40001 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0001) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            // Any other error code leaves the body unread and MessageData as the constructor set
            // it.
            if (head.ErrorCode == LanraBex.Message.ResponseResult.Success)
            {
                result.MessageData = new List<object>();
                int pos = 0;
                result.MessageData.Add(Message.ParseUtility.ReadInt64(bodyBytes, ref pos));
                Guid guid = new Guid(Message.ParseUtility.ReadByteArray(bodyBytes, ref pos, 16));
                result.MessageData.Add(guid);
                result.MessageData.Add(Message.ParseUtility.ReadInt64(bodyBytes, ref pos));
            }
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // A null or empty MessageData writes nothing.
            if (bag.MessageData != null && bag.MessageData.Count > 0)
            {
                Message.ParseUtility.WriteObject(stream, (long)bag.MessageData[0]);
                Guid sessionID = (Guid)bag.MessageData[1];
                Message.ParseUtility.WriteObject(stream, sessionID.ToByteArray());
                // The appended NUL terminator is counted in the written length: "srv" becomes 4
                // characters and 8 UTF-16 bytes.
                String server = bag.MessageData[2].ToString() + "\0";
                String ftpserver = bag.MessageData[3].ToString() + "\0";
                Message.ParseUtility.WriteObject(stream, server.Length);
                Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(server));
                Message.ParseUtility.WriteObject(stream, ftpserver.Length);
                Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(ftpserver));
            }
        }
    }
}

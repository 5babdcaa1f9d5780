/*
 * Serves command ID 0x00040002 (262146). ParseBody reads a 64-bit int and a 16-byte Guid, but only
 * when the header's error code is Success. ToBytes, given at least one item, writes MessageData[0]
 * as a long, [1] as a Guid's 16 bytes, and [2] and [3] as NUL-terminated UTF-16 strings, each
 * preceded by its character count.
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
    public class MessageSerializer40002 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] {  (0x0004 << 16 | 0x0002) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            if (head.ErrorCode == LanraBex.Message.ResponseResult.Success)
            {
                result.MessageData = new List<object>();
                int pos = 0;
                result.MessageData.Add(Message.ParseUtility.ReadInt64(bodyBytes, ref pos));
                // The Guid is built straight from these 16 bytes in Guid's own byte order, which
                // is the order ToByteArray produces on the write side.
                Guid guid = new Guid(Message.ParseUtility.ReadByteArray(bodyBytes, ref pos, 16));
                result.MessageData.Add(guid);
            }
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            if (bag.MessageData != null && bag.MessageData.Count>0)
            {
                Message.ParseUtility.WriteObject(stream, (long)bag.MessageData[0]);
                Guid sessionID = (Guid)bag.MessageData[1];
                Message.ParseUtility.WriteObject(stream, sessionID.ToByteArray());
                String server  = bag.MessageData[2].ToString() + "\0";
                String ftpserver = bag.MessageData[3].ToString() + "\0";
                // The length is in characters including the added NUL, so for BMP text the byte
                // run that follows is twice as long.
                Message.ParseUtility.WriteObject(stream, server.Length);
                Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(server));
                Message.ParseUtility.WriteObject(stream, ftpserver.Length);
                Message.ParseUtility.WriteObject(stream, Encoding.Unicode.GetBytes(ftpserver));
            }
        }
    }
}

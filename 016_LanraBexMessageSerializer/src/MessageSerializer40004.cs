/*
 * Serves command ID 0x00040004. ParseBody reads a date-time via ReadDateTime and then a 32-bit int
 * into a fresh MessageData list. ToBytes writes two date-time values instead: MessageData[0] and
 * the local clock at the moment of writing, both converted by ParseDateTime.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询请求消息
    /// </summary>
    public class MessageSerializer40004 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0004 << 16 | 0x0004) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            result.MessageData = new List<object>();
            int pos = 0;
            result.MessageData.Add(Message.ParseUtility.ReadDateTime(bodyBytes, ref pos));
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseDateTime((DateTime)bag.MessageData[0]));
            // This second value comes from DateTime.Now rather than from the bag, so two writes of
            // the same bag can differ.
            Message.ParseUtility.WriteObject(stream, Message.ParseUtility.ParseDateTime(DateTime.Now));
        }
    }
}

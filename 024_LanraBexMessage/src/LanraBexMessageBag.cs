using System.Collections.Generic;

namespace LanraBex.Message
{
    /// <summary>
    /// 消息包
    /// </summary>
    public class LanraBexMessageBag
    {
        /// <summary>
        /// 带命令初始化消息包
        /// </summary>
        /// <param name="cmdId"></param>
        public LanraBexMessageBag(int cmdId)
        {
            // The head starts with only the command ID; its data length is filled in during
            // serialization.
            Head = new MessageHead();
            //记录命令码
            Head.CommandID = cmdId;
            //实例化内容
            MessageData = new List<object>();
        }

        /// <summary>
        /// 带命令初始化消息包（命令码为无符号数）
        /// </summary>
        /// <param name="cmdId"></param>
        public LanraBexMessageBag(uint cmdId) : this((int)cmdId)
        {
        }

        /// <summary>
        /// 带命令初始化消息包
        /// </summary>
        /// <param name="head"></param>
        public LanraBexMessageBag(MessageHead head)
        {
            Head = head;
            //实例化内容
            MessageData = new List<object>();
        }

        /// <summary>
        /// 消息头
        /// </summary>
        public MessageHead Head { get; private set; }

        /// <summary>
        /// 校验码
        /// </summary>
        public uint CheckCode { get; set; }

        /// <summary>
        /// 消息命令码
        /// </summary>
        public int CmdID
        {
            // Forwards to the head, so changing Head.CommandID changes which serializer is used.
            get
            {
                return Head.CommandID;
            }
        }

        /// <summary>
        /// 消息内容
        /// </summary>
        public List<object> MessageData { get; set; }
    }
}

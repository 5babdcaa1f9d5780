using System;

namespace WelneTro.Communication
{
    /// <summary>
    /// 消息头基类
    /// </summary>
    public abstract class MessageBagHead
    {
        /// <summary>
        /// 从数据包的哪一位开始为消息内容的数据长度
        /// </summary>
        public abstract int BodyLengthOffSet { get; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="msgID">消息编号</param>
        public MessageBagHead(int msgID)
        {
            // New outgoing messages start with order 0 and no follow-up message.
            MsgID = msgID;
            OrderID = 0;
            HasFollowMsg = false;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        internal MessageBagHead()
        {
        }

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public abstract bool IsSucceeded { get; }

        /// <summary>
        /// 请求是否失败
        /// </summary>
        public bool IsFailed { get { return !IsSucceeded; } }

        /// <summary>
        /// 转化成为数据
        /// </summary>
        /// <returns>数据</returns>
        public abstract byte[] ToBytes();

        /// <summary>
        /// 消息编号
        /// </summary>
        public int MsgID { get; protected set; }

        /// <summary>
        /// 版本
        /// </summary>
        public float Version { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public int OrderID { get; set; }

        /// <summary>
        /// 消息顺序编号, 用于接收多个消息时排序, 从0开始
        /// </summary>
        public int MsgOrder { get; set; }
        /// <summary>
        /// 是否还有后续消息
        /// </summary>
        public virtual bool HasFollowMsg { get; set; }

        /// <summary>
        /// 消息体的长度
        /// </summary>
        public int BodyLength { get; set; }
    }
}

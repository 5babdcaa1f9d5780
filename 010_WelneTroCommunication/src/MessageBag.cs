using System;

namespace WelneTro.Communication
{
    /// <summary>
    /// 消息包基类: 消息头 + 消息体 (+ 校验码), 由派生类实现包体与字节数组的转换
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息头类型</typeparam>
    public abstract class MessageBag<TMessageBagHead>
        where TMessageBagHead : MessageBagHead
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="messageBagHead">消息头</param>
        protected MessageBag(TMessageBagHead messageBagHead)
        {
            this.MessageBagHead = messageBagHead;
        }

        /// <summary>
        /// 消息头
        /// </summary>
        public TMessageBagHead MessageBagHead { get; private set; }

        /// <summary>
        /// 事务号(存放在消息头里)
        /// </summary>
        public int OrderID
        {
            get { return this.MessageBagHead.OrderID; }
            set { this.MessageBagHead.OrderID = value; }
        }

        /// <summary>
        /// 是否是应答消息
        /// </summary>
        public bool IsResponseMsg { get; set; }

        /// <summary>
        /// 是否是通知消息(不需要应答, 事务号为0)
        /// </summary>
        public bool IsNotifyMsg { get; set; }

        /// <summary>
        /// 是否是转发消息(保留原来的事务号)
        /// </summary>
        public bool IsForwardMsg { get; set; }

        /// <summary>
        /// 是否是己发送请求的回调消息(收到时由通讯控制器设置)
        /// </summary>
        public bool IsCallbackMsg { get; set; }

        /// <summary>
        /// 是否还有后续消息
        /// </summary>
        public bool HasFollowMsg
        {
            get { return this.MessageBagHead.HasFollowMsg; }
        }

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool IsSucceeded
        {
            get { return this.MessageBagHead.IsSucceeded; }
        }

        /// <summary>
        /// 请求是否失败
        /// </summary>
        public bool IsFailed
        {
            get { return !this.IsSucceeded; }
        }

        /// <summary>
        /// 应答回调是否在工作线程上引发(否则按通讯控制器的设置, 可能回到主线程)
        /// </summary>
        public bool ShouldInvokeCallbackAtWorkThread { get; set; }

        /// <summary>
        /// 将消息包体转换为字节数组
        /// </summary>
        public abstract byte[] BodyToBytes();

        /// <summary>
        /// 解析字节数组并填充包体数据
        /// </summary>
        /// <param name="bodyByteArray">包体字节数组(不包括头和校验码)</param>
        public abstract void ParseBody(byte[] bodyByteArray);

        /// <summary>
        /// 将整个消息包(头, 体, 校验码)转换为字节数组
        /// </summary>
        public abstract byte[] ToBytes();
    }
}

using System.Net;

namespace WelneTro.Communication
{
    /// <summary>
    /// Udp消息包, 带有对端地址: 发送时作为目的地址, 接收时为发送方地址
    /// </summary>
    /// <typeparam name="TMessageBagHead">消息头类型</typeparam>
    public abstract class UdpMessageBag<TMessageBagHead> : MessageBag<TMessageBagHead>
        where TMessageBagHead : MessageBagHead
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="messageBagHead">消息头</param>
        protected UdpMessageBag(TMessageBagHead messageBagHead)
            : base(messageBagHead)
        {
        }

        /// <summary>
        /// 对端地址
        /// </summary>
        public IPEndPoint RemoteIPEndPoint { get; set; }
    }
}

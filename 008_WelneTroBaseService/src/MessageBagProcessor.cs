using WelneTro.Communication;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 消息包处理器, 按消息ID注册到TcpClientHandler, 处理时可以使用注册它的处理器
    /// </summary>
    /// <typeparam name="TTcpClientHandler">TCP客户端处理器类型</typeparam>
    /// <typeparam name="TMessageBagHead">消息包包头类型</typeparam>
    /// <typeparam name="TMessageBag">消息包类型</typeparam>
    public abstract class MessageBagProcessor<TTcpClientHandler, TMessageBagHead, TMessageBag>
        where TTcpClientHandler : TcpClientHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// 处理消息包
        /// </summary>
        /// <param name="tcpClientHandler">注册本处理器的TCP客户端处理器</param>
        /// <param name="communicator">收到消息包的通信器</param>
        /// <param name="messageBag">消息包</param>
        public abstract void ProcessMessageBag(TTcpClientHandler tcpClientHandler, Communicator<TMessageBagHead, TMessageBag> communicator, TMessageBag messageBag);
    }
}

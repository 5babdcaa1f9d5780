using WelneTro.Communication;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 消息包处理委托, 按消息ID注册到TcpClientHandler
    /// </summary>
    /// <param name="communicator">收到消息包的通信器</param>
    /// <param name="messageBag">消息包</param>
    public delegate void MessageBagHandler<TMessageBagHead, TMessageBag>(Communicator<TMessageBagHead, TMessageBag> communicator, TMessageBag messageBag)
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>;
}

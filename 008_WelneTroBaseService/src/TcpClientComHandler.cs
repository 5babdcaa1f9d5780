using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    /// <summary>
    /// Handler type the client manager creates for each accepted connection.
    /// </summary>
    public class TcpClientComHandler<TMessageBagHead, TMessageBag> : TcpClientHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        public TcpClientComHandler(TcpClient<TMessageBagHead, TMessageBag> tcpClient)
            : base(tcpClient)
        {
        }
    }
}

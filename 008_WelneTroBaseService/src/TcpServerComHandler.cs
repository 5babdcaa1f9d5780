/*
 * Gives the manager a handler type for server connections that passes the TCP client straight to
 * TcpClientHandler's constructor, so dispatch works unchanged.
 */
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    public class TcpServerComHandler<TMessageBagHead, TMessageBag> : TcpClientHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        public TcpServerComHandler(TcpClient<TMessageBagHead, TMessageBag> tcpClient)
            : base(tcpClient)
        {
        }
    }
}

/*
 * Holds one server manager and one client manager that share the same message head, message and
 * TCP client types, so protocol code can reach both through a single object. Both references are
 * set only in the constructor, and neither is checked for null.
 */
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 协议处理
    /// </summary>
    public class ProtocolHandler<TMessageBagHead, TMessageBag, TTcpClient>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClient : TcpClient<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// 获取或设置服务端
        /// </summary>
        public BaseServerManager<TMessageBagHead, TMessageBag, TTcpClient> ServerManager { get; private set; }

        /// <summary>
        /// 获取或设置客户端
        /// </summary>
        public BaseClientManager<TMessageBagHead, TMessageBag, TTcpClient> ClientManager { get; private set; }

        /// <summary>
        /// 构建函数
        /// </summary>
        /// <param name="baseServerManager">服务端管理</param>
        /// <param name="baseClientManager">客户端管理</param>
        public ProtocolHandler(BaseServerManager<TMessageBagHead, TMessageBag, TTcpClient> baseServerManager,
            BaseClientManager<TMessageBagHead, TMessageBag, TTcpClient> baseClientManager)
        {
            // The setters are private, so this pairing of server and client manager cannot change
            // after construction.
            ServerManager = baseServerManager;

            ClientManager = baseClientManager;
        }
    }
}

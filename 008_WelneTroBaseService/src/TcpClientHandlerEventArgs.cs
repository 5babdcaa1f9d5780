/*
 * Event data carrying a single TCP client handler; BaseClientManager passes it when a handler is
 * added to or removed from its dictionary.
 */
using System;
using WelneTro.Communication;

namespace WelneTro.BaseService
{
    /// <summary>
    /// TCP客户端通信处理器事件参数
    /// </summary>
    public class TcpClientHandlerEventArgs<TMessageBagHead, TMessageBag, TTcpClientHandler> : EventArgs
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
        where TTcpClientHandler : TcpClientHandler<TMessageBagHead, TMessageBag>
    {
        /// <summary>
        /// 获取TCP客户端通信处理器对象
        /// </summary>
        public TTcpClientHandler TcpClientHandler { get; private set; }

        /// <summary>
        /// 构建TCP客户端通信处理器事件参数
        /// </summary>
        /// <param name="tcpClientHandler">TCP客户端通信处理器对象</param>
        public TcpClientHandlerEventArgs(TTcpClientHandler tcpClientHandler)
        {
            // Set once here, and the private setter keeps it fixed for the life of the event data;
            // a null handler is passed through unchanged.
            TcpClientHandler = tcpClientHandler;
        }
    }
}

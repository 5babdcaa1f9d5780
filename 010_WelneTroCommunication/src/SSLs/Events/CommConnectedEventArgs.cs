/*
 * Event data that carries the client Communicator for a newly connected peer. The constructor
 * stores the given reference as is, null included, and the private setter keeps it fixed for every
 * subscriber.
 */
using System;

namespace WelneTro.Communication.SSLs.Events
{
    /// <summary>
    /// 多端通讯类连接成功事件参数
    /// </summary>
    public class CommConnectedEventArgs<TMessageHead, TMessageBag> : EventArgs
        where TMessageHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageHead>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="clientCommunicator">客户端通讯类</param>
        public CommConnectedEventArgs(Communicator<TMessageHead, TMessageBag> clientCommunicator)
        {
            ClientCommunicator = clientCommunicator;
        }
        /// <summary>
        /// 客户端通讯类
        /// </summary>
        public Communicator<TMessageHead, TMessageBag> ClientCommunicator { get; private set; }
    }
}

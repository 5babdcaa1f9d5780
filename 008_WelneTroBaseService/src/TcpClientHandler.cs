/*
 * Dispatches the message bags that arrive on one communicator, by message ID. The constructor
 * creates the lookup tables and lets subclasses fill them through the virtual
 * RegisterMessageBagHandler. It then subscribes to MessageBagReceived, so every received bag goes
 * to ProcessMessageBag. A bag goes first to a delegate handler, otherwise to a processor object,
 * and failing both it may be answered once as unsupported. KeepAlive is an empty hook that
 * BaseServerManager's timer calls on each stored handler.
 */
using System;
using System.Collections.Generic;
using WelneTro.Communication;
using WelneTro.Communication.Sockets;

namespace WelneTro.BaseService
{
    public class TcpClientHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        private TcpClient<TMessageBagHead, TMessageBag> m_tcpClient;
        /// <summary>
        /// Delegate handlers keyed by MsgID; they are checked before m_messageBagProcessorDic, so a
        /// handler takes precedence over a processor with the same ID.
        /// </summary>
        private Dictionary<Int32, MessageBagHandler<TMessageBagHead, TMessageBag>> m_messageBagHandlerDic;
        /// <summary>
        /// Processor objects keyed by MsgID, used only when no delegate handler matches; each
        /// receives this handler as its first argument.
        /// </summary>
        private Dictionary<Int32, MessageBagProcessor<TcpClientHandler<TMessageBagHead, TMessageBag>, TMessageBagHead, TMessageBag>> m_messageBagProcessorDic;
        // 保证不发送重复的异常消息回去
        private HashSet<Int32> m_unsupportMsgOrderIDSet;

        /// <summary>
        /// 构造TcpClient处理器
        /// </summary>
        /// <param name="tcpClient">等价下面的构造函数, 只是TcpClient会被隐式转化为Communicator</param>
        public TcpClientHandler(TcpClient<TMessageBagHead, TMessageBag> tcpClient)
            : this((Communicator<TMessageBagHead, TMessageBag>)tcpClient)
        {

        }

        /// <summary>
        /// 构造通信器处理器
        /// </summary>
        /// <param name="communicator">通信器</param>
        public TcpClientHandler(Communicator<TMessageBagHead, TMessageBag> communicator)
        {
            // The tables exist before RegisterMessageBagHandler is called so that overrides can
            // add entries; that virtual call runs before any subclass constructor body.
            m_messageBagHandlerDic = new Dictionary<int, MessageBagHandler<TMessageBagHead, TMessageBag>>();
            m_messageBagProcessorDic = new Dictionary<int, MessageBagProcessor<TcpClientHandler<TMessageBagHead, TMessageBag>, TMessageBagHead, TMessageBag>>();
            m_unsupportMsgOrderIDSet = new HashSet<Int32>();
            Communicator = communicator;
            RegisterMessageBagHandler();
            // A null communicator leaves the handler unsubscribed, so it handles only bags passed
            // to ProcessMessageBag directly.
            if (null != Communicator)
            {
                Communicator.MessageBagReceived += new EventHandler<MessageBagEventArgs<TMessageBagHead, TMessageBag>>(TcpClient_MessageBagReceived);
                Communicator.Set();
            }
        }

        /// <summary>
        /// 参照ConnectionProtocol_MessageBagReceived
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TcpClient_MessageBagReceived(object sender, MessageBagEventArgs<TMessageBagHead, TMessageBag> e)
        {
            // If sender is not a Communicator, tcpClient is null: handlers and processors still
            // receive the bag, but the unsupported-message reply is skipped.
            var tcpClient = sender as Communicator<TMessageBagHead, TMessageBag>;
            var messageBag = e.MessageBag;
            ProcessMessageBag(tcpClient, messageBag);
        }

        /// <summary>
        /// 处理消息包, 1 子类需要首先调用本方法, 再处理自己的特殊方法
        /// 2. 如果子类已经有方法重载了本方法 改名为ProcessMessageBag
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="messageBag"></param>
        public virtual void ProcessMessageBag(Communicator<TMessageBagHead, TMessageBag> tcpClient, TMessageBag messageBag)
        {
            if (null == m_messageBagHandlerDic)
            {
                return;
            }
            MessageBagHandler<TMessageBagHead, TMessageBag> messageBagHandler;
            // Lookup order is delegate handler, then processor, then the unsupported path.
            if (m_messageBagHandlerDic.TryGetValue(messageBag.MessageBagHead.MsgID, out messageBagHandler))
            {
                messageBagHandler(tcpClient, messageBag);
            }
            else if (null != m_messageBagProcessorDic)
            {
                MessageBagProcessor<TcpClientHandler<TMessageBagHead, TMessageBag>, TMessageBagHead, TMessageBag> messageBagProcessor;
                if (m_messageBagProcessorDic.TryGetValue(messageBag.MessageBagHead.MsgID, out messageBagProcessor))
                {
                    messageBagProcessor.ProcessMessageBag(this, tcpClient, messageBag);
                }
                else
                {
                    // A reply is attempted only on an open communicator, for a bag whose head has
                    // a nonzero OrderID, and only if the bag is marked failed and is not a
                    // callback.
                    if (null != tcpClient && tcpClient.IsOpen)
                    {
                        if (messageBag.MessageBagHead.OrderID != 0)
                        {
                            var ip = "";
                            var port = 0;
                            if (messageBag.IsFailed && !messageBag.IsCallbackMsg)
                            {
                                // The lock keeps the check, the clear and the add together, so
                                // concurrent receives reply at most once per OrderID until the set
                                // is cleared.
                                lock(m_unsupportMsgOrderIDSet)
                                {
                                    if (!m_unsupportMsgOrderIDSet.Contains(messageBag.OrderID))
                                    {
                                        // This caps memory. Once 100000 IDs are stored, the set is
                                        // emptied before the add, so an ID seen before the clear
                                        // can be answered again.
                                        if (m_unsupportMsgOrderIDSet.Count >= 100000)
                                        {
                                            m_unsupportMsgOrderIDSet.Clear();
                                        }
                                        m_unsupportMsgOrderIDSet.Add(messageBag.OrderID);
                                        // The received bag itself is handed to
                                        // SendResponseMessageBag together with its OrderID.
                                        tcpClient.SendResponseMessageBag(messageBag, messageBag.OrderID);

                                        // IP stays empty and port stays 0 when the communicator is
                                        // not a TcpClient.
                                        var tcp = tcpClient as TcpClient<TMessageBagHead, TMessageBag>;
                                        if (null != tcp)
                                        {
                                            ip = tcp.IPAddress;
                                            port = tcp.Port;
                                        }

                                        // MsgID is printed in hex, so 26 shows as 0x1A.
                                        TestHelper.OutputMsg(String.Format("写不支持消息(IP: {3}; 端口: {4}; 消息类型: {0}; 消息ID: 0x{1:X} 事务号: {2})日志",
                                            messageBag.GetType(), messageBag.MessageBagHead.MsgID,
                                            messageBag.MessageBagHead.OrderID, ip, port), true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理消息包, 要求ProcessMessageBag重写Vitural的方法, 先执行这个方法
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="messageBag"></param>
        public virtual void ProcessMessageBag(TcpClient<TMessageBagHead, TMessageBag> tcpClient, TMessageBag messageBag)
        {
            // The cast selects the Communicator overload; without it this call would resolve to
            // itself and recurse.
            ProcessMessageBag((Communicator<TMessageBagHead, TMessageBag>)tcpClient, messageBag);
        }

        #region 属性
        /// <summary>
        /// TCP客户端, 可能为空, 建议使用Communicator
        /// </summary>
        public TcpClient<TMessageBagHead, TMessageBag> TcpClient
        {
            get
            {
                // The cast result is cached only when it is non-null, so for a communicator that
                // is not a TcpClient the cast is repeated on every read and null is returned.
                if (null == m_tcpClient)
                {
                    m_tcpClient = Communicator as TcpClient<TMessageBagHead, TMessageBag>;
                }
                return m_tcpClient;
            }
        }

        /// <summary>
        /// 通信器
        /// </summary>
        public Communicator<TMessageBagHead, TMessageBag> Communicator { get; private set; }
        #endregion

        #region 方法
        /// <summary>
        /// 注册消息包处理器
        /// </summary>
        protected virtual void RegisterMessageBagHandler()
        {

        }

        /// <summary>
        /// 注册消息包处理器
        /// </summary>
        /// <param name="msgID">消息ID</param>
        /// <param name="messageBagHandler">消息包处理器</param>
        public void RegisterMessageBagHandler(Int32 msgID, MessageBagHandler<TMessageBagHead, TMessageBag> messageBagHandler)
        {
            if (null != m_messageBagHandlerDic)
            {
                // The first registration for an ID wins, and a later one for the same ID is
                // ignored without error.
                if (!m_messageBagHandlerDic.ContainsKey(msgID))
                {
                    m_messageBagHandlerDic.Add(msgID, messageBagHandler);
                }
            }
        }

        /// <summary>
        /// 注册消息包处理器
        /// </summary>
        /// <param name="msgID">消息ID</param>
        /// <param name="messageBagProcessor">消息包处理器</param>
        public void RegisterMessageBagProcessor(Int32 msgID, MessageBagProcessor<TcpClientHandler<TMessageBagHead, TMessageBag>, TMessageBagHead, TMessageBag> messageBagProcessor)
        {
            if (null != m_messageBagProcessorDic)
            {
                // Same first-wins rule as for handlers. An ID can sit in both tables, and the
                // delegate handler then takes precedence.
                if (!m_messageBagProcessorDic.ContainsKey(msgID))
                {
                    m_messageBagProcessorDic.Add(msgID, messageBagProcessor);
                }
            }
        }

        /// <summary>
        /// 反注册消息包处理器
        /// </summary>
        /// <param name="msgID">消息ID</param>
        public void UnregisterMessageBagHandler(Int32 msgID)
        {
            // Removes the ID from both tables, so later bags with that ID fall through to the
            // unsupported path.
            if (null != m_messageBagHandlerDic)
            {
                m_messageBagHandlerDic.Remove(msgID);
            }
            if (null != m_messageBagProcessorDic)
            {
                m_messageBagProcessorDic.Remove(msgID);
            }
        }

        /// <summary>
        /// 是否注册了消息包处理器
        /// </summary>
        /// <param name="msgID">消息ID</param>
        /// <returns></returns>
        public bool HasRegisterMessageBagHandler(Int32 msgID)
        {
            var result = false;
            if (null != m_messageBagHandlerDic)
            {
                // True if either table holds the ID.
                result = m_messageBagHandlerDic.ContainsKey(msgID) || m_messageBagProcessorDic.ContainsKey(msgID);
            }
            return result;
        }

        /// <summary>
        /// 保活
        /// </summary>
        public virtual void KeepAlive()
        {

        }
        #endregion
    }
}

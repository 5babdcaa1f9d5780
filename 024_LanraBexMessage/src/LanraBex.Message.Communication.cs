using System;
using System.Collections.Generic;

using LanraBex.Comm;
using LanraBex.Message.MessagePackaging;
using LanraBex.Helper;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace LanraBex.Message
{
    /// <summary>
    /// Receives framed bytes, assembles them into message bags and pairs each reply with the
    /// pending request whose OrderID matches, then raises MessageBagReceived.
    /// </summary>
    [Browsable(false)]
    public class LanraBexServerTcpCommunication
    {
        #region 属性

        /// <summary>
        /// 100000 ms; the timeout is stored with each pending request, and a reply that arrives
        /// after it is not passed to the request's callback.
        /// </summary>
        const int DEFAULT_TIMEOUT_VALUE = 5000 * 20;
        /// <summary>
        /// 服务器信息
        /// </summary>
        private ServerInfo m_ServerInfo;

        /// <summary>
        /// 服务器信息
        /// </summary>
        public ServerInfo ServerInfo
        {
            get { return m_ServerInfo; }
        }

        #region 用户登录信息

        /// <summary>
        /// 主动注销通讯器
        /// </summary>
        private bool m_IsLogOut;
        /// <summary>
        /// 主动注销通讯器
        /// </summary>
        public bool IsLogOut
        {
            get { return m_IsLogOut; }
            set { m_IsLogOut = value; }
        }

        /// <summary>
        /// 保存此套接字的登录connID和登录密码
        /// </summary>
        private KeyValuePair<string, string> m_LoginInfo;
        /// <summary>
        /// 保存此套接字的登录connID和登录密码
        /// </summary>
        public KeyValuePair<string, string> LoginInfo
        {
            get { return m_LoginInfo; }
            set { m_LoginInfo = value; }
        }

        #endregion

        /// <summary>
        /// 通信体
        /// </summary>
        private VComm m_Comm;

        /// <summary>
        /// 消息包装器
        /// </summary>
        private MessagePackager<MessageHead> m_messagePackager;
        #endregion

        #region 对外事件

        public event EventHandler<MessageBagEventArgs> MessageBagReceived;

        #endregion

        #region 构造函数

        /// <summary>
        /// Without a VComm, SendMessageBag throws at m_Comm.Write; the exception is logged and 0 is
        /// returned.
        /// </summary>
        public LanraBexServerTcpCommunication()
        {
            InitMessagePacker();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comm">通信器</param>
        /// <param name="serverInfo">服务器信息</param>
        public LanraBexServerTcpCommunication(VComm comm, ServerInfo serverInfo)
        {
            m_Comm = comm;
            m_ServerInfo = serverInfo;
            InitMessagePacker();
        }

        /// <summary>
        /// 消息打包器初始化
        /// </summary>
        private void InitMessagePacker()
        {
            // Each frame is a 24-byte head, then a body of DataLength bytes, then a 4-byte
            // checksum at the end.
            m_messagePackager = new MessagePackager<MessageHead>(MessageHead.HeadLength, 4,
                                                                            CheckCodePosition.End);
            m_messagePackager.HeadChecker = HeadChecker;
            m_messagePackager.BodyLengthParser = BodyLengthParser;
            m_messagePackager.PackageFailed += m_messagePackager_PackageFailed;
            m_messagePackager.PackageSucceeded += m_messagePackager_PackageSucceeded;
        }

        /// <summary>
        /// 检查消息头
        /// </summary>
        /// <param name="messageHeadInBytes">消息头字节数组</param>
        /// <returns>检查结果</returns>
        private MessageHead HeadChecker(byte[] messageHeadInBytes)
        {
            return MessageHead.Parse(messageHeadInBytes);
        }

        /// <summary>
        /// 分析返回消息体的长度
        /// </summary>
        /// <param name="msgHead">消息头</param>
        /// <returns>消息体的长度</returns>
        private int BodyLengthParser(MessageHead msgHead)
        {
            int length = 0;
            if (msgHead != null)
            {
                // The 4 added bytes are the trailing checksum, which the packager reads as part of
                // the body. For DataLength 10 it expects 14 bytes after the head.
                length = msgHead.DataLength + 4;
            }

            return length;
        }

        /// <summary>
        /// 消息包打包成功事件
        /// </summary>
        /// <param name="e">消息包打包成功事件参数</param>
        private void m_messagePackager_PackageSucceeded(object sender, MessagePackagSuceededEventArgs<MessageHead> e)
        {
            //反序列化消息
            if (e.MessageHead != null)
            {
                // The reply is parsed before the lock is taken, so deserialization does not hold
                // up senders that are registering requests.
                LanraBexMessageBag msgBag = SerializerManager.Singleton.ParseBody(e.MessageHead, e.BodyByteArray);

                // The callback runs while m_SendBagDataList is locked. A callback that sends from
                // another thread will block until it returns.
                lock (m_SendBagDataList)
                {
                    //是否找到AckHead 
                    if (m_SendBagDataList.ContainsKey(e.MessageHead.OrderID))
                    {
                        if (m_SendBagDataList[e.MessageHead.OrderID].Callback != null && (DateTime.Now - m_SendBagDataList[e.MessageHead.OrderID].SendTime).TotalMilliseconds <= m_SendBagDataList[e.MessageHead.OrderID].TimeoutValue)
                        {
                            // The callback gets the parsed reply and the original request bag. The
                            // entry is removed afterwards, so each OrderID is answered once.
                            m_SendBagDataList[e.MessageHead.OrderID].Callback(this, msgBag, m_SendBagDataList[e.MessageHead.OrderID].SendedBag);
                        }
                        //移除
                        m_SendBagDataList.Remove(e.MessageHead.OrderID);
                    }
                    else
                    {
                        // Unmatched frames with OrderID 0 are not logged. Bag.Head.OrderID is set
                        // from m_LastOrderId, which starts at 1 and wraps to 1, so those frames
                        // never come from this class.
                        if (e.MessageHead.OrderID > 0)
                        {
                            TestHelper.WriteLog(
                               DateTime.Now.ToString() + string.Format("  打包成功，但没有找到相应的事务号！事务号为：{0}   命令号为：{1}", e.MessageHead.OrderID, msgBag.CmdID));
                        }
                    }
                }

                // The event fires for every parsed frame, matched or not, and only after the lock
                // has been released.
                if (MessageBagReceived != null)
                {
                    MessageBagReceived(this, new MessageBagEventArgs(this, msgBag));
                }
            }
        }

        /// <summary>
        /// 消息包打包失败事件
        /// </summary>
        /// <param name="e">消息包打包失败事件参数</param>
        private void m_messagePackager_PackageFailed(object sender, MessagePackageEventArgs e)
        {
            TestHelper.WriteLog(DateTime.Now.ToString() + "-----消息打包失败！！！！" + e.PackageLog);
        }

        #region 发送方法

        /// <summary>
        /// 发送功能消息包
        /// </summary>
        /// <param name="bag">需要发送的消息包</param>
        /// <param name="callBack">应答回掉函数</param>
        /// <param name="timeout">当前请求最大超时时间</param>
        /// <returns>发送的消息包中的事务号 </returns>
        public int SendMessageBag(LanraBexMessageBag bag, SendBagCallback callBack, int timeout = DEFAULT_TIMEOUT_VALUE)
        {
            int orderId = 0;
            try
            {
                byte[] sendMessageBuffer = null;
                // The OrderID is assigned and the bag serialized under one lock, so the bytes on
                // the wire carry the same OrderID that is registered below.
                lock (m_OrderLock)
                {
                    bag.Head.OrderID = m_LastOrderId;

                    sendMessageBuffer = SerializerManager.Singleton.ToBytes(bag);

                    // The counter wraps from 65535 back to 1 and skips 0. m_LastOrderId is static,
                    // so every instance shares one sequence.
                    if (m_LastOrderId == (ushort)0xFFFF)
                    {
                        m_LastOrderId = 1;
                    }
                    else
                    {
                        m_LastOrderId++;
                    }
                }
                lock (m_SendBagDataList)
                {
                    // After a wrap, an OrderID whose reply never arrived may still be registered.
                    // Once its timeout has passed it is replaced by the new request; while it is
                    // still pending the new request is logged and sent without being recorded.
                    if (!m_SendBagDataList.ContainsKey(bag.Head.OrderID) || (DateTime.Now - m_SendBagDataList[bag.Head.OrderID].SendTime).TotalMilliseconds > m_SendBagDataList[bag.Head.OrderID].TimeoutValue)
                    {
                        SendBagData sendBagData = new SendBagData();
                        sendBagData.Callback = callBack;
                        sendBagData.SendedBag = bag;
                        sendBagData.SendTime = DateTime.Now;
                        sendBagData.TimeoutValue = timeout;

                        m_SendBagDataList[bag.Head.OrderID] = sendBagData;
                    }
                    else
                    {
                        TestHelper.WriteLog(DateTime.Now.ToString() + "  事务号重复，事务号为：" + bag.Head.OrderID);
                    }
                }

                //通过通讯组件发送消息
                if (sendMessageBuffer != null)
                {
                    //发送信息
                    m_Comm.Write(sendMessageBuffer);
                }

                // On any exception this line is not reached and 0 is returned. 0 is never a valid
                // OrderID here.
                orderId = bag.Head.OrderID;
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog(@"发送消息包失败，原因:" + ex.Message);
            }

            return orderId;
        }

        #endregion

        #region 接收方法

        /// <summary>
        /// 接收数据并进行打包
        /// </summary>
        /// <param name="buffer">需要打包的字节数组</param>
        public virtual void ComposeMessageBag(byte[] buffer)
        {
            try
            {
                if (m_messagePackager != null)
                {
                    // Bytes are packaged on the WPF dispatcher thread, so packager state is
                    // touched by one thread only and the receive events fire on the UI thread.
                    // With no Application, they are packaged on the receiving thread.
                    ApplicationDispatcher.BeginInvoke(new Action(() =>
                    {
                        m_messagePackager.PackageMessage(buffer);
                    }));
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog(@"ComposeMessageBag出错：" + ex.Message);
            }
        }

        #endregion

        #region 事务号管理

        /// <summary>
        /// 事务号对应的发送数据包缓冲
        /// </summary>
        private Dictionary<ushort, SendBagData> m_SendBagDataList = new Dictionary<ushort, SendBagData>();
        /// <summary>
        /// 事务号发送锁
        /// </summary>
        private object m_OrderLock = new object();
        /// <summary>
        /// 最后一个发送的事务号
        /// </summary>
        private static ushort m_LastOrderId = 1;

        #endregion
        #endregion
    }

    /// <summary>
    /// 事务号
    /// </summary>
    class SendBagData
    {
        /// <summary>
        /// 发出去的包对象
        /// </summary>
        public LanraBexMessageBag SendedBag { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendTime { get; set; }
        /// <summary>
        /// 一个封装发出的事务号，等待接收的回调指令
        /// </summary>
        public SendBagCallback Callback { get; set; }
        /// <summary>
        /// 发送的数据包超时时间值
        /// </summary>
        public int TimeoutValue { get; set; }
    }

    /// <summary>
    /// 消息包接收事件参数
    /// </summary>
    public class MessageBagEventArgs : EventArgs
    {
        /// <summary>
        /// 消息包接收事件参数构造函数
        /// </summary>
        /// <param name="comm">通信器</param>
        /// <param name="rndBag">接收的消息包</param>
        public MessageBagEventArgs(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndBag)
        {
            Communication = comm;
            MessageBag = rndBag;
        }

        /// <summary>
        /// 通信器
        /// </summary>
        public LanraBexServerTcpCommunication Communication { get; set; }
        /// <summary>
        /// 接收的消息包
        /// </summary>
        public LanraBexMessageBag MessageBag { get; set; }
    }
}

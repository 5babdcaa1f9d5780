/*
 * Pairs outgoing DTU requests with their replies and gives up on them after a timeout. SendMessage
 * records a pending entry with its send time and callback, then sends the bag. The
 * DTUClientHandler.ReceivedMessage handler completes each pending entry whose device number
 * matches and whose message ID is one below the reply's, then raises ReceivedMessage for the
 * reply. A background thread, started in the private constructor, checks the pending list every
 * second and calls back with null for entries older than 30 seconds. Every access to the pending
 * list shared by these three paths is made under m_SendInfoListLock.
 */
using System;
using System.Collections.Generic;
using LanraBex.GPRSDTUService.DTUCommunication;
using System.Threading;
using WelneTro.Communication;
using WelneTro;

namespace LanraBex.GPRSDTUService.Processing
{
    #region DTU消息管理器

    public class DTUMessageManager
    {
        private static DTUMessageManager s_Single;
        /// <summary>
        /// Created on first access. The constructor starts the timeout thread and subscribes to DTU
        /// messages, so neither begins until Single is first read.
        /// </summary>
        public static DTUMessageManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new DTUMessageManager();
                }
                return s_Single;
            }
        }       

        public event EventHandler<ReceivedDTUMessageEventArgs> ReceivedMessage;
        /// <summary>
        /// Raises the event only when there are subscribers and the bag is non-null; it is called
        /// for every incoming DTU bag, whether or not it matched a request.
        /// </summary>
        private void OnReceivedMessage(DTUMessageBag bag)
        {
            if (ReceivedMessage != null && bag != null)
            {
                ReceivedMessage(this, new ReceivedDTUMessageEventArgs(bag));
            }
        }

        /// <summary>
        /// Pending requests still waiting for a reply; read and changed only under
        /// m_SendInfoListLock.
        /// </summary>
        private List<SendInfo> m_SendInfoList = new List<SendInfo>();
        private readonly object m_SendInfoListLock = new object();
        private DTUMessageManager()
        {
            //开启定时器处理消息超时情况
            ThreadStart Fun = delegate
            {
                while (true)
                {
                    try
                    {
                        // Timed-out entries are gathered under the lock, then removed and
                        // completed one by one, so the callbacks run without the lock held.
                        List<SendInfo> timeoutSendInfoList = new List<SendInfo>();

                        lock (m_SendInfoListLock)
                        {
                            foreach (SendInfo si in m_SendInfoList)
                            {
                                // An entry sent at tick 1000 expires once the tick count passes
                                // 31000, that is after more than 30 seconds; with one-second
                                // polling, a callback can come about 31 seconds after the send.
                                if (Math.Abs(Environment.TickCount - si.SendTickCount) > 30000)
                                {
                                    timeoutSendInfoList.Add(si);
                                }
                            }
                        }

                        if (timeoutSendInfoList.Count > 0)
                        {
                            foreach (SendInfo si in timeoutSendInfoList)
                            {
                                lock (m_SendInfoListLock)
                                {
                                    m_SendInfoList.Remove(si);
                                }

                                // A null argument tells the caller the request timed out; entries
                                // are only added with a non-null callback, so the call needs no
                                // null check.
                                si.SendCallback(null);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the loop goes on, so one bad callback does not
                        // end timeout handling.
                        TestHelper.OutputMsg("处理DTU超时线程出错，原因：" + ex.Message, true);
                    }

                    Thread.Sleep(1000);
                }
            };

            // A background thread, so it does not keep the process alive on exit.
            Thread thread = new Thread(Fun) { IsBackground = true };
            thread.Start();
            
            //D3000通讯处理器收到消息通知
            DTUClientHandler.ReceivedMessage += new EventHandler<DTUMessageArgs>(DTUClientHandler_ReceivedMessage);
        }

        private void DTUClientHandler_ReceivedMessage(object sender, DTUMessageArgs e)
        {
            if (e != null && e.MessageBag != null)
            {
                // A reply matches a request from the same device whose MsgID is one lower; for
                // example, a request with MsgID 0x10 is completed by a reply with MsgID 0x11.
                UInt64 devNum = e.MessageBag.MessageBagHead.DeviceNumber;

                List<SendInfo> matchSendInfoList = new List<SendInfo>();
                
                lock(m_SendInfoListLock)
                {
                    foreach(SendInfo si in m_SendInfoList)
                    {
                        if (si.SendBag != null && si.SendBag.MessageBagHead.DeviceNumber == devNum && si.SendBag.MessageBagHead.MsgID + 1 == e.MessageBag.MessageBagHead.MsgID)
                        {
                            matchSendInfoList.Add(si);
                        }
                    }
                }

                // Several pending entries can match the same reply, and each one is removed and
                // completed with the same bag.
                if (matchSendInfoList.Count > 0)
                {
                    foreach (SendInfo si in matchSendInfoList)
                    {
                        lock(m_SendInfoListLock)
                        {
                            m_SendInfoList.Remove(si);
                        }

                        if (si.SendCallback != null)
                        {
                            si.SendCallback(e.MessageBag);
                        }
                    }

                    matchSendInfoList.Clear();
                }

                // The bag is passed to ReceivedMessage subscribers even when it also completed a
                // request.
                OnReceivedMessage(e.MessageBag); 

            }
        }

        /// <summary>
        /// Without a callback, the bag is sent and nothing is tracked. With a null bag or handler,
        /// nothing is sent and the callback gets null at once.
        /// </summary>
        public void SendMessage(DTUMessageBag bag, DTUClientHandler handler, Action<DTUMessageBag> callback)
        {
            if (bag != null && handler != null)
            {
                if (callback != null)
                {
                    SendInfo si = new SendInfo();
                    si.SendBag = bag;
                    // The timeout is measured from this tick count, which is taken before the bag
                    // goes out.
                    si.SendTickCount = Environment.TickCount;
                    si.SendCallback = callback;

                    lock(m_SendInfoListLock)
                    {
                        m_SendInfoList.Add(si);
                    }
                }

                handler.Communicator.SendMessageBag(bag);
            }
            else
            {
                if (callback != null)
                {
                    callback(null);
                }
            }
        }
    }

    /// <summary>
    /// One pending request: the bag sent, the Environment.TickCount when it was recorded, and the
    /// callback to complete with the reply or with null.
    /// </summary>
    class SendInfo
    {
       public DTUMessageBag SendBag;

       public int SendTickCount;

       public Action<DTUMessageBag> SendCallback;
    }

    #endregion



}

/*
 * Sends LoRa messages over one TCP socket and pairs each outgoing message with the next reply that
 * arrives. SendMessage only queues a message. A background loop sends queued messages one at a
 * time and waits until each message's callback has fired before it takes the next. Each send
 * registers a cache entry that holds its callback; the receive chain parses replies and hands each
 * one to the oldest entry, while a second loop fails any entry older than 10 seconds. Both loops
 * start in the constructor and run until Close, and sends fail at once until Connect has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WelneTro.DeviceManagerTool.LoRa
{
    public class LoRaCommunication
    {
        private string m_Host = "";
        private int m_Port;
        /// <summary>
        /// This is the current connection. It is null before Connect succeeds and after OnClose,
        /// and TempSendMessage reports a null socket as an immediate failure.
        /// </summary>
        private Socket m_Socket;

        /// <summary>
        /// Holds bytes received but not yet parsed. Only the receive chain touches it, and the next
        /// receive is armed after ParseData returns, so calls never overlap.
        /// </summary>
        private List<byte> m_DataList = new List<byte>();
        /// <summary>
        /// Holds pending replies in send order. ParseData takes index 0 for every parsed message,
        /// so matching depends on replies arriving in the order their requests were sent.
        /// </summary>
        private List<LoRaMessageCache> m_CacheList = new List<LoRaMessageCache>();
        private readonly object m_CacheListLock = new object();

        private List<LoRaSendMessageInfo> m_SendMessageInfoList = new List<LoRaSendMessageInfo>();
        private readonly object m_SendMessageInfoListLock = new object();

        /// <summary>
        /// Only Close sets this flag. It ends both worker loops and the send loop's wait for a
        /// reply.
        /// </summary>
        private bool m_IsClosed = false;

        /// <summary>
        /// Raised on a connect failure, an error while starting a receive, the peer closing (a
        /// 0-byte read) or a receive exception. Close itself does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        public LoRaCommunication(string host, int port)
        {
            m_Host = host;
            m_Port = port;

            // Both workers start here on thread-pool threads, before any connection exists.
            OnTimeOut();

            OnSendMessage();
        }

        private void OnTimeOut()
        {
            ThreadPool.QueueUserWorkItem((obj) =>
                {
                    while (!m_IsClosed)
                    {
                        List<LoRaMessageCache> list = new List<LoRaMessageCache>();

                        lock (m_CacheListLock)
                        {
                            foreach (LoRaMessageCache cache in m_CacheList)
                            {
                                // Entries that are 10,000 ms old or more expire. For example, an
                                // entry sent at tick 5,000 expires from tick 15,000 on. The list
                                // is checked every 500 ms, so a timeout fires between 10 and about
                                // 10.5 seconds after the send.
                                if (Environment.TickCount - cache.StartTime >= 10 * 1000)
                                {
                                    list.Add(cache);
                                }
                            }
                        }

                        // Callbacks run after the lock is released, so a slow callback does not
                        // hold up ParseData or new sends.
                        foreach (LoRaMessageCache cache in list)
                        {
                            if (cache.Action != null)
                            {
                                cache.Action(false, null);
                            }

                            lock (m_CacheListLock)
                            {
                                m_CacheList.Remove(cache);
                            }
                        }

                        Thread.Sleep(500);
                    }
                });
        }

        private void OnSendMessage()
        {
            ThreadPool.QueueUserWorkItem((obj) =>
                {
                    while (!m_IsClosed)
                    {
                        bool isReturn = false;

                        LoRaSendMessageInfo info = null;
                        lock (m_SendMessageInfoListLock)
                        {
                            if (m_SendMessageInfoList.Count > 0)
                            {
                                info = m_SendMessageInfoList[0];
                                // Taking from the head sends messages in the order SendMessage
                                // queued them.
                                m_SendMessageInfoList.RemoveAt(0);
                            }
                        }

                        if (info != null)
                        {
                            isReturn = false;

                            // The wrapper flags completion on every outcome that TempSendMessage
                            // reports: a reply, a send error, a missing socket, or expiry through
                            // the timeout loop.
                            TempSendMessage(info.Message, (result, rndMsg) =>
                                {
                                    isReturn = true;

                                    if (info.Action != null)
                                    {
                                        info.Action(result, rndMsg);
                                    }
                                });

                            // Waiting here keeps at most one request from this loop pending, which
                            // lets ParseData match each reply to m_CacheList[0]. At worst the wait
                            // lasts about 10 seconds, until the timeout loop fires.
                            while (!m_IsClosed)
                            {
                                if (isReturn)
                                {
                                    break;
                                }

                                Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                });
        }

        /// <summary>
        /// The host must be a literal IPv4 address, because IPAddress.Parse throws synchronously
        /// for anything else. Any current socket is closed first, and the result reaches action on
        /// an I/O callback thread.
        /// </summary>
        public void Connect(Action<bool> action)
        {
            OnClose();

            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(m_Host), m_Port);

            sock.BeginConnect(ep, (ret) =>
            {
                Socket tempSock = ret.AsyncState as Socket;

                try
                {
                    tempSock.EndConnect(ret);
                    // The socket is stored only after EndConnect succeeds, so TempSendMessage
                    // picks it up only once it is connected.
                    m_Socket = tempSock;

                    // The receive chain starts before action(true), so replies to sends made from
                    // within the callback are still caught.
                    OnReceive(sock);

                    if (action != null)
                    {
                        action(true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("回调错误: " + ex.Message);

                    if (tempSock != null) tempSock.Close();

                    if (action != null)
                    {
                        action(false);
                    }

                    if (Closed != null)
                    {
                        Closed(this, new EventArgs());
                    }
                }
            }, sock);
        }

        /// <summary>
        /// Stops both loops for good. Calling Connect afterwards replaces the socket but does not
        /// restart the loops.
        /// </summary>
        public void Close()
        {
            m_IsClosed = true;
            OnClose();
        }

        /// <summary>
        /// Swallows close errors and does not raise Closed. Callers that need the event raise it
        /// themselves.
        /// </summary>
        private void OnClose()
        {
            try
            {
                if (m_Socket != null)
                {
                    m_Socket.Close();
                    m_Socket = null;
                }
            }
            catch { }
        }

        private void OnReceive(Socket sock)
        {
            try
            {
                StateObject stateObject = new StateObject();
                stateObject.Socket = sock;

                // One StateObject and its buffer are reused for the whole receive chain.
                sock.BeginReceive(stateObject.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(OnReceiveCallback), stateObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
            }
        }

        private void OnReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject stateObject = (StateObject)ar.AsyncState;
                Socket sock = stateObject.Socket;

                int readSize = sock.EndReceive(ar);
                if (readSize > 0)
                {
                    byte[] buf = new byte[readSize];
                    // Only readSize bytes are copied, because the shared buffer still holds older
                    // data past that point.
                    Array.Copy(stateObject.buffer, buf, readSize);
                    m_DataList.AddRange(buf);

                    ParseData();

                    sock.BeginReceive(stateObject.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(OnReceiveCallback), stateObject);
                }
                else
                {
                    // A 0-byte read means the peer closed the connection.
                    OnClose();

                    if (Closed != null)
                    {
                        Closed(this, new EventArgs());
                    }
                }
            }
            catch
            {
                OnClose();

                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Waits until at least 10 bytes are buffered, then parses at most one message from the
        /// start of the buffer on each call. A success that yields no message leaves the bytes for
        /// a later read. A failed parse discards everything buffered.
        /// </summary>
        private void ParseData()
        {
            byte[] data = m_DataList.ToArray();
            if (data.Length >= 10)
            {
                Message.LoRaMessage receiveMsg = null;

                if (Message.LoRaMessage.FromBytes(data, ref receiveMsg))
                {
                    if (receiveMsg != null)
                    {
                        // Drops exactly one message's bytes; for example, Length 20 plus
                        // FixedLength 10 removes 30 bytes and keeps any bytes after them.
                        m_DataList.RemoveRange(0, receiveMsg.Length + receiveMsg.FixedLength);

                        LoRaMessageCache cache = null;
                        lock (m_CacheListLock)
                        {
                            if (m_CacheList.Count > 0)
                            {
                                cache = m_CacheList[0];
                                m_CacheList.RemoveAt(0);
                            }
                        }

                        if (cache != null)
                        {
                            // If no entry is pending, the reply is dropped. The callback is queued
                            // to the thread pool, so the receive chain re-arms without waiting for
                            // it.
                            cache.Action.BeginInvoke(true, receiveMsg,null,null);
                        }
                    }
                }
                else
                {
                    m_DataList.Clear();
                }  
            }
        }

        /// <summary>
        /// Returns immediately. The action runs later, on the send worker, the timeout loop or a
        /// thread-pool thread.
        /// </summary>
        public void SendMessage(Message.LoRaMessage msg, Action<bool, Message.LoRaMessage> action)
        {
            LoRaSendMessageInfo info = new LoRaSendMessageInfo();
            info.Message = msg;
            info.Action = action;

            lock (m_SendMessageInfoListLock)
            {
                m_SendMessageInfoList.Add(info);
            }
        }

        private void TempSendMessage(Message.LoRaMessage msg, Action<bool, Message.LoRaMessage> action)
        {
            // A local copy is taken so that OnClose nulling the field mid-send cannot cause a null
            // reference.
            Socket sock = m_Socket;
            if (sock == null)
            {
                if (action != null)
                {
                    action(false, null);
                }

                return;
            }

            if (msg == null)
            {
                return;
            }

            LoRaMessageCache cache = new LoRaMessageCache();
            cache.Action = action;
            cache.StartTime = Environment.TickCount;

            // The entry is registered before Send, so a reply that arrives before Send returns
            // still finds its entry.
            lock (m_CacheListLock)
            {
                m_CacheList.Add(cache);
            }

            try
            {
                byte[] data = msg.ToBytes();
                sock.Send(data);
            }
            catch (Exception)
            {
                // Removing the entry stops the timeout loop from reporting the same failure a
                // second time.
                lock (m_CacheListLock)
                {
                    m_CacheList.Remove(cache);
                }

                if (action != null)
                {
                    action(false, null);
                }
            }
        }
    }
}

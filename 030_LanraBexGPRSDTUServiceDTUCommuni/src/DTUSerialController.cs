/*
 * Talks to a DTU over a serial port and keeps a single outstanding request. Open configures and
 * opens the port, starts a background timeout thread and subscribes to DataReceived. SendMessage
 * serializes a message bag, records its callback as the only pending request and writes the bytes.
 * Incoming bytes build up in m_DataList until DTUMessageBag.ParseFromBytes yields a frame; that
 * frame is removed from the buffer and handed, on the WPF dispatcher thread, first to the pending
 * callback and then to the ReceivedMessage event. The timeout thread answers requests older than
 * 60 seconds with a null callback, and Dispose stops the thread and releases the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro;
using System.IO.Ports;
using System.Threading;
using System.Windows;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class DTUSerialPortClient
    {
        public string Com
        { 
            get { return m_Com; }
            set { m_Com = value; } 
        }
        public int Baudrate
        {
            get { return m_Baudrate; }
            set { m_Baudrate = value; }
        }
        public int DataBit
        {
            get { return m_DataBit; }
            set { m_DataBit = value; }
        }

        public int StopBit
        {
            get { return m_StopBit; }
            set { m_StopBit = value; }
        }

        public int Pairty
        {
            get { return m_Pairty; }
            set { m_Pairty = value; }
        }

        /// <summary>
        /// Empty until set, and Open returns false while it is blank.
        /// </summary>
        private string m_Com = "";
        /// <summary>
        /// Defaults are 19200 baud, 8 data bits, one stop bit and no parity.
        /// </summary>
        private int m_Baudrate = 19200;
        private int m_DataBit = 8;
        private int m_StopBit = 1;
        private int m_Pairty = 0;
        private SerialPort m_SerialPort;
        private bool m_IsDisposed;

        /// <summary>
        /// Pending requests. SendMessage keeps at most one entry, and the timeout thread and the
        /// dispatcher-side receive code touch the list only under m_SendMessageInfoListLock.
        /// </summary>
        private List<SendMessageInfo> m_SendMessageInfoList = new List<SendMessageInfo>();
        private readonly object m_SendMessageInfoListLock = new object();

        public event EventHandler<ReceivedDTUMessageEventArgs> ReceivedMessage;
        /// <summary>
        /// Raises the event only when a handler is subscribed and the bag is not null.
        /// </summary>
        private void OnReceivedMessage(DTUMessageBag bag)
        {
            if (null != this.ReceivedMessage
                && null != bag)
            {
                this.ReceivedMessage(this, new ReceivedDTUMessageEventArgs(bag));
            }
        }

        public bool Open()
        {
            if (string.IsNullOrWhiteSpace(Com)) 
            {
                return false;
            }

            bool result = false;

            try
            {
                m_SerialPort = new SerialPort(Com);
                m_SerialPort.BaudRate = Baudrate;
                m_SerialPort.DataBits = DataBit;
                // StopBit and Pairty are cast straight to the .NET enums, so StopBit 1 means
                // StopBits.One and 0 means StopBits.None, and Pairty 0 means None, 1 Odd and 2
                // Even.
                m_SerialPort.StopBits = (StopBits)StopBit;
                m_SerialPort.Parity = (Parity)m_Pairty;
                m_SerialPort.Open();
                // Cleared before the thread starts so that its loop runs; Dispose sets it again to
                // end the loop.
                m_IsDisposed = false;
                StartTimeOutThread();
                m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
                result = true;
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(string.Format("打开串口号：{0}出错，原因：{1}", Com, e.Message), true);
                // With the port dropped, SendMessage sees no port and answers every callback with
                // null.
                m_SerialPort = null;
            }

            return result;
        }

        private void StartTimeOutThread()
        {
            // Polls every 100 ms until Dispose sets m_IsDisposed.
            new Thread(new ThreadStart(() =>
            {
                while (!this.m_IsDisposed)
                {
                    try
                    {
                        List<SendMessageInfo> timeOutInfos = new List<SendMessageInfo>();
                        lock (m_SendMessageInfoListLock)
                        {
                            foreach (SendMessageInfo info in m_SendMessageInfoList)
                            {
                                // Example: a request sent at tick 1,000 expires from tick 61,001
                                // on, when the difference 60,001 exceeds 60,000 ms.
                                if (Math.Abs(Environment.TickCount - info.SendTickCount) > 60000) //如果大于超时直接删除
                                {
                                    timeOutInfos.Add(info);
                                }
                            }
                        }

                        // Expired entries are collected under the lock but called back outside it.
                        // The dispatcher code that handles replies takes the same lock on the UI
                        // thread, so holding the lock across the blocking Dispatcher.Invoke could
                        // leave both threads waiting on each other.
                        if (timeOutInfos.Count > 0) 
                        {
                            foreach (SendMessageInfo item in timeOutInfos) 
                            {
                                if (item.Callback != null) 
                                {
                                    // Invoke blocks this thread until the callback has run on the
                                    // UI thread; the null argument means no reply arrived in time.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        item.Callback(null);
                                    }));
                                }

                                lock (m_SendMessageInfoListLock)
                                {
                                    m_SendMessageInfoList.Remove(item);
                                }
                            }

                            timeOutInfos.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        TestHelper.OutputMsg("串口处理超时线程出错，原因：" + e.Message, true);
                    }

                    Thread.Sleep(100);
                }
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Every path ends either in a write or in an immediate null callback: no bag, no open
        /// port, empty serialized bytes, or an exception during serialization or the write.
        /// </summary>
        public void SendMessage(DTUMessageBag sndBag, Action<DTUMessageBag> action)
        {
            if (sndBag != null && m_SerialPort != null)
            {
                try
                {
                    byte[] dataArr = sndBag.ToBytes();

                    if (dataArr != null && dataArr.Length > 0)
                    {
                        if (action != null)
                        {
                            SendMessageInfo info = new SendMessageInfo();
                            info.SendTickCount = Environment.TickCount;
                            info.Callback = action;
                            lock (m_SendMessageInfoListLock)
                            {
                                // Clearing first keeps a single pending request; an earlier
                                // request still waiting is dropped and its callback is never
                                // called.
                                this.m_SendMessageInfoList.Clear();
                                this.m_SendMessageInfoList.Add(info);
                            }
                        }

                        // Leftover partial bytes from an earlier exchange are discarded so that
                        // they cannot be joined to the start of this reply.
                        this.m_DataList.Clear();

                        m_SerialPort.Write(dataArr, 0, dataArr.Length);
                    }
                    else 
                    {
                        if (action != null) 
                        {
                            action(null);
                        }
                    }
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg("发送串口命令出错，原因：" + e.Message, true);
                    if (action != null) 
                    {
                        action(null);
                    }
                }
            }
            else 
            {
                if (action != null) 
                {
                    action(null);
                }
            }
        }

        /// <summary>
        /// The flag is set first so that the timeout thread leaves its loop within about 100 ms.
        /// Pending callbacks are removed without being called.
        /// </summary>
        public void Dispose()
        {
            this.m_IsDisposed = true;
            if (m_SerialPort != null)
            {
                m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
                m_SerialPort.Close();
                m_SerialPort.Dispose();
                m_SerialPort = null;
            }

            lock (m_SendMessageInfoListLock)
            {
                this.m_SendMessageInfoList.Clear();
            }

            this.m_DataList.Clear();
        }

        private List<byte> m_DataList = new List<byte>();
        private void m_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (this.m_SerialPort != null)
                {
                    // Reads whatever is available, up to ReadBufferSize bytes, and then appends
                    // only the bytes actually read to the buffer.
                    byte[] receivedArs = new byte[this.m_SerialPort.ReadBufferSize];
                    int receivedLen = this.m_SerialPort.Read(receivedArs, 0, receivedArs.Length);
                    if (receivedLen > 0)
                    {
                        byte[] serorganism = new byte[receivedLen];
                        Array.Copy(receivedArs, serorganism, receivedLen);
                        m_DataList.AddRange(serorganism);
                        // The whole buffer is parsed each time. When it does not yet hold a
                        // complete frame the result is null and the bytes stay for the next
                        // DataReceived event.
                        DTUMessageBag bag = DTUMessageBag.ParseFromBytes(m_DataList.ToArray());

                        if (bag != null)
                        {
                            // The parsed frame is taken out of the buffer here, so data arriving
                            // later starts a new message, after any frame that came with this one.
                            byte[] parsedData = m_DataList.GetRange(0, 16 + bag.MessageBagHead.BodyLength + 2).ToArray();
                            // The removed length is header + body + check code; a body length of 4
                            // removes 16 + 4 + 2 = 22 bytes.
                            m_DataList.RemoveRange(0, parsedData.Length);
                            // Reply handling is queued asynchronously on the WPF dispatcher, so
                            // callbacks and ReceivedMessage handlers run on the UI thread, not on
                            // the serial port's event thread.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                TestHelper.OutputMsg(string.Format("解析串口数据成功，数据：{0}",
                                    BitConverter.ToString(parsedData).Replace("-", " ")), true);

                                lock (m_SendMessageInfoListLock)
                                {
                                    if (m_SendMessageInfoList.Count > 0)
                                    {
                                        // The oldest pending entry receives this frame whatever
                                        // its command word, and its callback runs before the
                                        // ReceivedMessage event.
                                        SendMessageInfo info = m_SendMessageInfoList[0];
                                        if (info.Callback != null)
                                        {
                                            info.Callback(bag);
                                        }
                                        m_SendMessageInfoList.Remove(info);
                                    }
                                }

                                this.OnReceivedMessage(bag);
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The buffer is logged but not cleared, so unparsable bytes stay at its front.
                TestHelper.OutputMsg(
                    string.Format("解析串口数据出错，原因：{0} 数据：{1}", 
                            ex.Message, BitConverter.ToString(m_DataList.ToArray()).Replace("-", " ")), true);
            }
        }
    }

    /// <summary>
    /// One pending request: the Environment.TickCount at send time, which the 60-second timeout is
    /// measured from, and the callback that receives either the reply or null.
    /// </summary>
    class SendMessageInfo
    {
        public int SendTickCount
        {
            get { return m_SendTickCount; }
            set { m_SendTickCount = value; }
        }
        public Action<DTUMessageBag> Callback
        {
            get { return m_Callback; }
            set { m_Callback = value; }
        }
        private int m_SendTickCount;
        private Action<DTUMessageBag> m_Callback;
    }
}

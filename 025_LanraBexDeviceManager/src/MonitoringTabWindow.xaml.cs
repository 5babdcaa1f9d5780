/*
 * Shows the live serial traffic of one virtual COM port that a remote device (identified by MAC
 * address and port index) exposes through the server connection. The constructor copies the port
 * info into bindable properties, subscribes to server messages and to reconnect events, and sends
 * an AddMonitoringPort request. Incoming message bags flash four indicator brushes, bump packet
 * and byte counters, and for data messages queue a hex dump in m_CacheDataList. A background
 * thread drains that queue every 100 ms into the text box and, while saving is on, into a file. A
 * 100 ms DispatcherTimer turns idle indicators back to the default colour, and RemoveTabWindow
 * unregisters the port and detaches every handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Windows.Input;
using LanraBex.Entity;
using WelneTro.TreeView;
using LanraBex.Message;
using LanraBex.MessageID;
using LanraBex.Helper;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// 监视功能 TabWindow
    /// </summary>
    public partial class MonitoringTabWindow : BaseTabWindow
    {
        #region Members

        /// <summary>
        /// Idle colour for the four indicators. m_timer_Tick compares the brush properties to this
        /// exact instance by reference, so the registered defaults (separate brush objects of the
        /// same colour) count as not idle until the first reset replaces them.
        /// </summary>
        private readonly Brush m_DefaultBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(253,221,216));
        /// <summary>
        /// VCom服务端通信适配器
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;
        /// <summary>
        /// 串口信息
        /// </summary>
        private ComInfo m_ComInfo;

        /// <summary>
        /// Its interval is set to 100 ms in the constructor, and it ticks on the UI thread, so
        /// m_timer_Tick may set dependency properties directly.
        /// </summary>
        private DispatcherTimer m_timer = new DispatcherTimer();

        /// <summary>
        /// 数据保存路径
        /// </summary>
        private string m_DataSavePath = "";
        /// <summary>
        /// 是否继续显示数据
        /// </summary>
        private bool m_IsDisplayData = true;
        /// <summary>
        /// 是否暂停显示收发的数据
        /// </summary>
        private bool m_IsPause = false;
        /// <summary>
        /// 数据缓存
        /// </summary>
        private List<string> m_CacheDataList = new List<string>();
        /// <summary>
        /// 数据缓存锁
        /// </summary>
        private readonly object m_CacheDataListLock = new object();

        /// <summary>
        /// Time of the last flash for each indicator, written by the handler lambdas on the UI
        /// thread and read by m_timer_Tick. Starting at construction time means the registered
        /// default brushes are swapped for m_DefaultBrush about 200 ms after the tab opens.
        /// </summary>
        private DateTime m_LastTimeFromApp = DateTime.Now;
        private DateTime m_LastTimeToApp = DateTime.Now;
        private DateTime m_LastTimeFromC2000 = DateTime.Now;
        private DateTime m_LastTimeToC2000 = DateTime.Now;

        /// <summary>
        /// MAC
        /// </summary>
        public string MAC
        {
            get { return (string)GetValue(MACProperty); }
            set { SetValue(MACProperty, value); }
        }

        /// <summary>
        /// C2000IP
        /// </summary>
        public string C2000IP
        {
            get { return (string)GetValue(C2000IPProperty); }
            set { SetValue(C2000IPProperty, value); }
        }

        /// <summary>
        /// COM索引
        /// </summary>
        public int ComIndex
        {
            get { return (int)GetValue(ComIndexProperty); }
            set { SetValue(ComIndexProperty, value); }
        }

        /// <summary>
        /// 连接Id
        /// </summary>
        public int ConnectionId
        {
            get { return (int)GetValue(ConnectionIdProperty); }
            set { SetValue(ConnectionIdProperty, value); }
        }

        /// <summary>
        /// 虚拟串口名称
        /// </summary>
        public string VirtualComName
        {
            get { return (string)GetValue(VirtualComNameProperty); }
            set { SetValue(VirtualComNameProperty, value); }
        }

        /// <summary>
        /// 接收数据的字节数
        /// </summary>
        public int ReceivedDataByteCount
        {
            get { return (int)GetValue(ReceivedDataByteCountProperty); }
            set { SetValue(ReceivedDataByteCountProperty, value); }
        }

        /// <summary>
        /// 发送数据的字节数
        /// </summary>
        public int SendDataByteCount
        {
            get { return (int)GetValue(SendDataByteCountProperty); }
            set { SetValue(SendDataByteCountProperty, value); }
        }


        /// <summary>
        /// 接收数据的包数
        /// </summary>
        public int ReceivedDataBagCount
        {
            get { return (int)GetValue(ReceivedDataBagCountProperty); }
            set { SetValue(ReceivedDataBagCountProperty, value); }
        }

        /// <summary>
        /// 发送数据的包数
        /// </summary>
        public int SendDataBagCount
        {
            get { return (int)GetValue(SendDataBagCountProperty); }
            set { SetValue(SendDataBagCountProperty, value); }
        }

        /// <summary>
        /// 【接收】来自应用程序的指示灯颜色
        /// </summary>
        public Brush ReceivedFromAppBrush
        {
            // The message handler sets this to Brushes.Green when application-side write traffic
            // arrives, and m_timer_Tick sets it back to m_DefaultBrush.
            get { return (Brush)GetValue(ReceivedFromAppBrushProperty); }
            set { SetValue(ReceivedFromAppBrushProperty, value); }
        }

        /// <summary>
        /// 【接收】来自C2000的指示灯的颜色
        /// </summary>
        public Brush ReceivedFromC2000Brush
        {
            get { return (Brush)GetValue(ReceivedFromC2000BrushProperty); }
            set { SetValue(ReceivedFromC2000BrushProperty, value); }
        }

        /// <summary>
        /// 【发送】发往C2000的指示灯的颜色
        /// </summary>
        public Brush SendToC2000Brush
        {
            get { return (Brush)GetValue(SendToC2000BrushProperty); }
            set { SetValue(SendToC2000BrushProperty, value); }
        }

        /// <summary>
        /// 【发送】发往应用程序的指示灯的颜色
        /// </summary>
        public Brush SendToAppBrush
        {
            get { return (Brush)GetValue(SendToAppBrushProperty); }
            set { SetValue(SendToAppBrushProperty, value); }
        }

        public override BitmapImage ItemImage
        {
            get
            {
                // The getter ignores anything stored through the setter and builds a new image on
                // each read, from the Image folder at the application's site of origin.
                return new BitmapImage(new Uri("pack://siteoforigin:,,,/Image/Monitoring.png"));
            }
            set
            {
                // The value is stored only in the base class; the getter above never reads it
                // back.
                base.ItemImage = value;
            }
        }


        /// <summary>
        /// MAC
        /// </summary>
        public static readonly DependencyProperty MACProperty =
            DependencyProperty.Register("MAC", typeof(string), typeof(MonitoringTabWindow), new UIPropertyMetadata(""));

        /// <summary>
        /// C2000IP
        /// </summary>
        public static readonly DependencyProperty C2000IPProperty =
            DependencyProperty.Register("C2000IP", typeof(string), typeof(MonitoringTabWindow), new UIPropertyMetadata(""));

        /// <summary>
        /// COM索引
        /// </summary>
        public static readonly DependencyProperty ComIndexProperty =
            DependencyProperty.Register("ComIndex", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(1));

        /// <summary>
        /// 连接ID
        /// </summary>
        public static readonly DependencyProperty ConnectionIdProperty =
            DependencyProperty.Register("ConnectionId", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(0));

        /// <summary>
        /// 虚拟串口名称
        /// </summary>
        public static readonly DependencyProperty VirtualComNameProperty =
            DependencyProperty.Register("VirtualComName", typeof(string), typeof(MonitoringTabWindow), new UIPropertyMetadata(""));

        /// <summary>
        /// 接收数据的字节数
        /// </summary>
        public static readonly DependencyProperty ReceivedDataByteCountProperty =
            DependencyProperty.Register("ReceivedDataByteCount", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(0));

        /// <summary>
        /// 发送数据的字节数
        /// </summary>
        public static readonly DependencyProperty SendDataByteCountProperty =
            DependencyProperty.Register("SendDataByteCount", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(0));

        /// <summary>
        /// 接收数据的包数
        /// </summary>
        public static readonly DependencyProperty ReceivedDataBagCountProperty =
            DependencyProperty.Register("ReceivedDataBagCount", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(0));

        /// <summary>
        /// 发送数据的包数
        /// </summary>
        public static readonly DependencyProperty SendDataBagCountProperty =
            DependencyProperty.Register("SendDataBagCount", typeof(int), typeof(MonitoringTabWindow), new UIPropertyMetadata(0));

        /// <summary>
        /// ReceivedFromAppBrush
        /// </summary>
        public static readonly DependencyProperty ReceivedFromAppBrushProperty =
            DependencyProperty.Register("ReceivedFromAppBrush", typeof(Brush), typeof(MonitoringTabWindow), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 221, 216))));

        /// <summary>
        /// ReceivedFromC2000Brush
        /// </summary>
        public static readonly DependencyProperty ReceivedFromC2000BrushProperty =
            DependencyProperty.Register("ReceivedFromC2000Brush", typeof(Brush), typeof(MonitoringTabWindow), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 221, 216))));

        /// <summary>
        /// SendToC2000Brush
        /// </summary>
        public static readonly DependencyProperty SendToC2000BrushProperty =
            DependencyProperty.Register("SendToC2000Brush", typeof(Brush), typeof(MonitoringTabWindow), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 221, 216))));

        /// <summary>
        /// SendToAppBrush
        /// </summary>
        public static readonly DependencyProperty SendToAppBrushProperty =
            DependencyProperty.Register("SendToAppBrush", typeof(Brush), typeof(MonitoringTabWindow), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 221, 216))));

        #endregion

        #region 构造函数
        public MonitoringTabWindow(ComInfo info, LanraBexServerTcpCommunication communication)
        {
            // This must run first so that txtSendData and the buttons exist before the display
            // thread and the handlers touch them.
            InitializeComponent();

            ImageBrush brush = new ImageBrush(new BitmapImage(new Uri("pack://siteoforigin:,,,/Image/TreeBackGround.jpg")));
            Background = brush;

            //标题
            WindowTitle = info.VirtualComName + MultiLanguageHelper.GetMultiLanguage("Common.Monitoring");

            // Both fields must be set before Init and AddMonitoring run, because those methods
            // read them and do nothing when either is null.
            m_ComInfo = info;
            m_Communication = communication;

            Init();

            // The handler is attached before the registration request below, so traffic the server
            // forwards once registration takes effect reaches it.
            m_Communication.MessageBagReceived += m_Communication_MessageBagReceived;
            // These server-wide events let the tab follow reconnects. LostConnected drops the
            // adapter and Logined adopts the new one and registers again. DeleteMonitoring
            // unsubscribes both.
            ServerCommunicationManager.Singleton.Logined += Singleton_Logined;
            ServerCommunicationManager.Singleton.LostConnected += Singleton_LostConnected;

            // Asks the server to start forwarding traffic for this MAC and port index.
            AddMonitoring();

            // With a 100 ms tick and the 200 ms hold in m_timer_Tick, a flash stays green for 200
            // to 300 ms after its last message.
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_timer.Tick += m_timer_Tick;
            m_timer.Start();

            // Starts the consumer of m_CacheDataList. It runs until DeleteMonitoring clears
            // m_IsDisplayData.
            StartDisplayDataFunc();
        }

        /// <summary>
        /// Unhooks the handler and nulls the adapter, so AddMonitoring and DeleteMonitoring send
        /// nothing until Singleton_Logined supplies a new one. Both arguments are ignored.
        /// </summary>
        private void Singleton_LostConnected(ServerInfo arg1, LanraBexServerTcpCommunication arg2)
        {
            if (null != m_Communication)
            {
                m_Communication.MessageBagReceived -= m_Communication_MessageBagReceived;
                m_Communication = null;
            }
        }

        private void Singleton_Logined(LanraBexServerTcpCommunication obj)
        {
            // A null adapter is ignored, and the tab stays detached.
            if (null != obj)
            {
                m_Communication = obj;
                m_Communication.MessageBagReceived += m_Communication_MessageBagReceived;
                // The port is registered again through the new adapter, after the handler is
                // attached, for the same reason as in the constructor.
                AddMonitoring();
            }
        }
        /// <summary>
        /// 开始显示数据的方法
        /// </summary>
        private void StartDisplayDataFunc()
        {
            // Every 100 ms the loop moves everything AddDisplayData queued into one string,
            // appends it to the save file if one is set, and posts it to the text box. Producers
            // and this thread share only m_CacheDataList, always under m_CacheDataListLock.
            Thread workThread = new Thread(() =>
                {
                    while (m_IsDisplayData)
                    {
                        try
                        {
                            Action action = null;
                            string data = "";

                            // Concatenating and clearing in one locked step puts each entry added
                            // meanwhile in exactly one batch. For example, queued "A" and "B"
                            // become "AB" and leave the list empty.
                            lock (m_CacheDataListLock)
                            {
                                foreach (string item in m_CacheDataList)
                                {
                                    data += item;
                                }

                                m_CacheDataList.Clear();
                            }
                            if (!string.IsNullOrEmpty(data))
                            {
                                // An empty path means not saving; the save buttons set and clear
                                // it. The file is opened in append mode and closed for every
                                // batch, so each batch is fully on disk before the next one.
                                if (!string.IsNullOrEmpty(m_DataSavePath))
                                {
                                    try
                                    {
                                        using (StreamWriter sw = File.AppendText(m_DataSavePath))
                                        {
                                            sw.Write(data);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A write failure is only logged, and the batch is still
                                        // shown on screen.
                                        TestHelper.WriteLog("保存数据出错，原因：" + ex.Message);
                                    }
                                }

                                // The text box may only be touched on the UI thread. BeginInvoke
                                // queues the update without waiting, so this loop never blocks on
                                // the UI.
                                Dispatcher.BeginInvoke(action = () =>
                                {
                                    // Once the box holds more than 500,000 characters it is wiped
                                    // before the next batch is appended, which bounds its size.
                                    // The save file is not affected.
                                    if (this.txtSendData.Text.Length > 500000)
                                    {
                                        this.txtSendData.Text = "";
                                    }

                                    this.txtSendData.AppendText(data);

                                    // Auto-scroll is skipped while the left mouse button is held,
                                    // so a selection or scrollbar drag in progress is not pulled
                                    // to the end.
                                    if (Mouse.LeftButton != MouseButtonState.Pressed)
                                    {
                                        this.txtSendData.ScrollToEnd();
                                    }
                                });
                            }
                        }
                        catch { }
                        // This sleep sets the batch period. Exceptions from an iteration are
                        // swallowed above so the loop keeps running.
                        Thread.Sleep(100);
                    }
                });
            // As a background thread it does not keep the process alive when the application
            // exits.
            workThread.IsBackground = true;
            workThread.Start();
        }

        /// <summary>
        /// Each indicator that is not already idle goes back to m_DefaultBrush once its last flash
        /// is at least timeWidth ms old. For example, green set at t=0 is kept at the tick near 100
        /// ms (age 100) and reset at the tick near 200 ms (age 200).
        /// </summary>
        void m_timer_Tick(object sender, EventArgs e)
        {
            int timeWidth = 200;

            // This is a reference comparison. Both Brushes.Green and the registered default differ
            // from m_DefaultBrush, and once reset the property is skipped on later ticks.
            if (ReceivedFromAppBrush != m_DefaultBrush)
            {
                if ((DateTime.Now - m_LastTimeFromApp).TotalMilliseconds >= timeWidth)
                {
                    ReceivedFromAppBrush = m_DefaultBrush;
                }
            }

            if (SendToC2000Brush != m_DefaultBrush)
            {
                if ((DateTime.Now - m_LastTimeToC2000).TotalMilliseconds >= timeWidth)
                {
                    SendToC2000Brush = m_DefaultBrush;
                }
            }

            if (ReceivedFromC2000Brush != m_DefaultBrush)
            {
                if ((DateTime.Now - m_LastTimeFromC2000).TotalMilliseconds >= timeWidth)
                {
                    ReceivedFromC2000Brush = m_DefaultBrush;
                }
            }

            if (SendToAppBrush != m_DefaultBrush)
            {
                if ((DateTime.Now - m_LastTimeToApp).TotalMilliseconds >= timeWidth)
                {
                    SendToAppBrush = m_DefaultBrush;
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// 加载
        /// </summary>
        private void Init()
        {
            // Copies the port info into dependency properties for XAML binding. With null info the
            // registered defaults stay: empty strings, ComIndex 1 and ConnectionId 0.
            if (null != m_ComInfo)
            {
                MAC = m_ComInfo.MAC;
                C2000IP = m_ComInfo.IP;
                ComIndex = m_ComInfo.ComIndex;
                ConnectionId = m_ComInfo.ConnectedId;
                VirtualComName = m_ComInfo.VirtualComName;
            }
        }

        /// <summary>
        /// 注册监视功能
        /// </summary>
        private void AddMonitoring()
        {
            // Nothing is sent while disconnected (Singleton_LostConnected nulls m_Communication)
            // or without port info.
            if (null != m_Communication && null != m_ComInfo)
            {
                LanraBexMessageBag request = new LanraBexMessageBag(LanraBexMsgID.AddMonitoringPort);
                // The device is identified by the MAC and the port index cast to short.
                // DeleteMonitoring sends the same pair, and incoming network messages are matched
                // on it at MessageData[2] and [3].
                KeyValuePair<string, short> device = new KeyValuePair<string, short>(m_ComInfo.MAC, (short)m_ComInfo.ComIndex);//MAC地址和串口索引号
                request.MessageData.Add(device);
                m_Communication.SendMessageBag(request, null, 100000);
            }
        }

        /// <summary>
        /// 取消注册监视功能
        /// </summary>
        private void DeleteMonitoring()
        {
            // Teardown order: stop the display loop, stop reacting to ticks and reconnect events,
            // then unregister with the server and unhook the message handler. The display thread
            // exits at the next check of the flag, after its current sleep.
            m_IsDisplayData = false;
            m_timer.Tick -= m_timer_Tick;
            ServerCommunicationManager.Singleton.Logined -= Singleton_Logined;
            ServerCommunicationManager.Singleton.LostConnected -= Singleton_LostConnected;

            if (null != m_Communication && null != m_ComInfo)
            {
                LanraBexMessageBag request = new LanraBexMessageBag(LanraBexMsgID.DeleteMonitoringPort);
                KeyValuePair<string, short> device = new KeyValuePair<string, short>(m_ComInfo.MAC, (short)m_ComInfo.ComIndex);//MAC地址和串口索引号
                request.MessageData.Add(device);
                m_Communication.SendMessageBag(request, null, 100000);
                // This runs only when an adapter is present. When there is none,
                // Singleton_LostConnected has already unhooked the handler.
                m_Communication.MessageBagReceived -= m_Communication_MessageBagReceived;

            }
        }

        /// <summary>
        /// 添加显示数据
        /// </summary>
        /// <param name="dataType">数据类型0：接收，1：发送</param>
        /// <param name="time">数据到达的时间</param>
        /// <param name="length">数据长度</param>
        /// <param name="data">数据</param>
        private void AddDisplayData(int dataType, DateTime time, int length, Byte[] data)
        {
            // The header label depends on dataType: 1 selects SendDataInfo and any other value
            // keeps ReceivedDataInfo.
            string strDataType = MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.ReceivedDataInfo", this) + "----";

            if (dataType == 1)
            {
                strDataType = MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.SendDataInfo", this) + "----";
            }

            string tempStr = "";
            // The header holds the label, the time with its milliseconds appended after a colon
            // without padding (45 ms prints as ":45"), and the length argument, which is the
            // reported length rather than data.Length.
            tempStr += strDataType + MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.Time", this) + time.ToString() + ":" + time.Millisecond + "        " + MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.Length", this) + length.ToString() + "\r\n";
            // Each byte is written as two uppercase hex digits and a space, so {0x0A, 0xFF}
            // becomes "0A FF ".
            foreach (byte item in data)
            {
                tempStr += item.ToString("X2") + " ";
            }

            // The blank line separates one record from the next in the text box and the save file.
            tempStr += "\r\n\r\n";

            // This is called from the handler lambdas on the UI thread. It only queues the text;
            // the display thread writes it out.
            lock (m_CacheDataListLock)
            {
                m_CacheDataList.Add(tempStr);
            }
        }

        #endregion

        #region 重写父类方法
        /// <summary>
        /// 关闭Tab标签
        /// </summary>
        public override void RemoveTabWindow()
        {
            // DeleteMonitoring runs first, then the port is removed from the shared registry,
            // which is keyed by MAC and holds port indexes. Any exception is logged so that
            // closing continues.
            try
            {
                DeleteMonitoring();
                // The lock is taken on the shared dictionary object itself, so other code that
                // locks it sees a consistent state.
                lock (DeviceManagerTabWindow.s_MonitoringComList)
                {
                    // Only the port index is removed. The MAC entry remains even when it has no
                    // ports left.
                    if (DeviceManagerTabWindow.s_MonitoringComList.ContainsKey(m_ComInfo.MAC))
                    {
                        DeviceManagerTabWindow.s_MonitoringComList[m_ComInfo.MAC].Remove(m_ComInfo.ComIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("关闭Tab标签出错，原因：" + ex.Message);
            }
        }
        #endregion


        #region 事件
        /// <summary>
        /// 收到消息
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件参数</param>
        private void m_Communication_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            // While paused, every message is dropped rather than buffered, so counters, indicators
            // and text all freeze. Every UI change below is posted through Dispatcher.BeginInvoke
            // rather than made directly.
            if (null != e.MessageBag && !m_IsPause)
            {
                switch (e.MessageBag.CmdID)
                {
                    // The four application-side cases match on MessageData[1], which must unbox as
                    // int, compared with m_ComInfo.VirtualCom. The Count > 1 guard makes index 1
                    // exist. These cases only flash an indicator and add no text or counts.
                    case LanraBexMsgID.WriteSerialPortData:
                        {
                            if (e.MessageBag.MessageData.Count > 1 && null != m_ComInfo && (int)e.MessageBag.MessageData[1] == m_ComInfo.VirtualCom)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ReceivedFromAppBrush = Brushes.Green;
                                    m_LastTimeFromApp = DateTime.Now; 
                                }));
                            }

                            break;
                        }
                    case LanraBexMsgID.WriteSerialPortNoData:
                        {
                            if (e.MessageBag.MessageData.Count > 1 && null != m_ComInfo && (int)e.MessageBag.MessageData[1] == m_ComInfo.VirtualCom)
                            {
                                Dispatcher.BeginInvoke(new Action(() => 
                                { 
                                    ReceivedFromAppBrush = Brushes.Green;
                                    m_LastTimeFromApp = DateTime.Now;
                                }));
                            }

                            break;
                        }
                    // The ToBuffer variants flash the SendToApp indicator instead of
                    // ReceivedFromApp.
                    case LanraBexMsgID.WriteSerialPortDataToBuffer:
                        {
                            if (e.MessageBag.MessageData.Count > 1 && null != m_ComInfo && (int)e.MessageBag.MessageData[1] == m_ComInfo.VirtualCom)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                { 
                                    SendToAppBrush = Brushes.Green;
                                    m_LastTimeToApp = DateTime.Now;
                                }));
                            }
                            break;
                        }
                    case LanraBexMsgID.WriteSerialPortNoDataToBuffer:
                        {
                            if (e.MessageBag.MessageData.Count > 1 && null != m_ComInfo && (int)e.MessageBag.MessageData[1] == m_ComInfo.VirtualCom)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                { 
                                    SendToAppBrush = Brushes.Green;
                                    m_LastTimeToApp = DateTime.Now;
                                }));
                            }

                            break;
                        }
                    // Network-side messages are matched on the MAC at index 2 (compared through
                    // ToString) and the port index at index 3, which must unbox as short. Index 0
                    // is the arrival time, index 4 the length and index 5 the bytes. The data
                    // cases require six entries and the NoData cases five.
                    case LanraBexMsgID.ReceivedNetData:
                        {
                            if (e.MessageBag.MessageData.Count > 5)
                            {
                                // Matching happens inside the posted action, so m_ComInfo is read
                                // when the action runs on the UI thread.
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (e.MessageBag.MessageData[2].ToString() == m_ComInfo.MAC && (short)e.MessageBag.MessageData[3] == m_ComInfo.ComIndex)
                                    {
                                        AddDisplayData(0, (DateTime)e.MessageBag.MessageData[0], (int)e.MessageBag.MessageData[4], (Byte[])e.MessageBag.MessageData[5]);
                                        ReceivedFromC2000Brush = Brushes.Green;
                                        ReceivedDataBagCount += 1;
                                        // The byte counter adds the reported length from index 4,
                                        // not the length of the byte array.
                                        ReceivedDataByteCount += (int)e.MessageBag.MessageData[4];
                                        m_LastTimeFromC2000 = DateTime.Now;
                                    }
                                }));

                            }

                            break;
                        }
                    // A NoData message counts as a packet and flashes the indicator, but adds no
                    // text and leaves the byte count unchanged.
                    case LanraBexMsgID.ReceivedNetNoData:
                        {
                            if (e.MessageBag.MessageData.Count > 4)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (e.MessageBag.MessageData[2].ToString() == m_ComInfo.MAC && (short)e.MessageBag.MessageData[3] == m_ComInfo.ComIndex)
                                    {
                                        ReceivedFromC2000Brush = Brushes.Green;
                                        ReceivedDataBagCount += 1;
                                        m_LastTimeFromC2000 = DateTime.Now;
                                    }
                                }));
                            }

                            break;
                        }
                    // This mirrors ReceivedNetData for outgoing traffic, using dataType 1 and the
                    // send counters and indicator.
                    case LanraBexMsgID.SendNetData:
                        {
                            if (e.MessageBag.MessageData.Count > 5)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (e.MessageBag.MessageData[2].ToString() == m_ComInfo.MAC && (short)e.MessageBag.MessageData[3] == m_ComInfo.ComIndex)
                                    {
                                        AddDisplayData(1, (DateTime)e.MessageBag.MessageData[0], (int)e.MessageBag.MessageData[4], (Byte[])e.MessageBag.MessageData[5]);
                                        SendToC2000Brush = Brushes.Green;
                                        SendDataBagCount += 1;
                                        SendDataByteCount += (int)e.MessageBag.MessageData[4];
                                        m_LastTimeToC2000 = DateTime.Now;
                                    }
                                }));
                            }

                            break;
                        }
                    case LanraBexMsgID.SendNetNoData:
                        {
                            if (e.MessageBag.MessageData.Count > 4)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (e.MessageBag.MessageData[2].ToString() == m_ComInfo.MAC && (short)e.MessageBag.MessageData[3] == m_ComInfo.ComIndex)
                                    {
                                        SendToC2000Brush = Brushes.Green;
                                        SendDataBagCount += 1;
                                        m_LastTimeToC2000 = DateTime.Now;
                                    }
                                }));
                            }
                            break;
                        }
                }
            }
        }
        #endregion

        #region 组件事件

        /// <summary>
        /// 暂停monitor
        /// </summary>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Pause takes effect in the message handler. Text already queued still appears at the
            // next drain. Only the opposite button stays enabled.
            m_IsPause = true;
            btnPause.IsEnabled = false;
            btnContinue.IsEnabled = true;
        }

        /// <summary>
        /// 继续monitor
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            m_IsPause = false;
            btnPause.IsEnabled = true;
            btnContinue.IsEnabled = false;
        }

        /// <summary>
        /// 重新计数
        /// </summary>
        private void btnReCount_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the four counters. The text and the indicators are untouched.
            ReceivedDataBagCount = 0;
            ReceivedDataByteCount = 0;
            SendDataBagCount = 0;
            SendDataByteCount = 0;
        }

        /// <summary>
        /// 清空显示数据
        /// </summary>
        private void btnClearSendData_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the box. A batch still queued appears at the next drain, and the save
            // file is not affected.
            txtSendData.Text = "";
        }

        /// <summary>
        /// Ctrl+F opens a search dialog over the monitor text. The static TextSearchDialog.s_IsShow
        /// flag keeps it to one dialog at a time.
        /// </summary>
        private void m_monitoringTabWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.F
                    && !TextSearchDialog.s_IsShow)
                {
                    // The dialog searches txtSendData and is owned by the main window.
                    TextSearchDialog textSearchDialog = new TextSearchDialog(this.txtSendData);
                    textSearchDialog.Owner = Application.Current.MainWindow;
                    textSearchDialog.Show(null);
                }
            }
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        private void btnSaveData_Click(object sender, RoutedEventArgs e)
        {
            // Starting a save creates the chosen file. The display thread then appends each later
            // batch to it, so only data drained after this point is saved.
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.TextFile", this) + "|*.txt";
            if (save.ShowDialog() == true)
            {
                try
                {
                    m_DataSavePath = save.FileName;
                    // File.Create truncates an existing file. The stream is closed at once because
                    // writes happen per batch through File.AppendText.
                    FileStream fs = File.Create(m_DataSavePath);
                    fs.Close();
                    btnSaveData.IsEnabled = false;
                    btnStopSaveData.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    // On failure the path is cleared so the display thread does not append, and
                    // the buttons keep their previous state.
                    m_DataSavePath = "";
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MonitoringTabWindow.CreateFileFailed", this), null);
                    TestHelper.WriteLog("创建文件失败，原因：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 停止保存数据
        /// </summary>
        private void btnStopSaveData_Click(object sender, RoutedEventArgs e)
        {
            // From the next batch on nothing more is appended. The file keeps what was already
            // written.
            m_DataSavePath = "";
            btnSaveData.IsEnabled = true;
            btnStopSaveData.IsEnabled = false;
        }
        #endregion
    }
}

/*
 * Drives a WPF network test panel. It accepts or opens connections over plain UDP, plain TCP or
 * the native SocketAPI library, and lists each connection as a ConnectionInfo row in the
 * dgvConnected grid. It sends the hex bytes from txtSend to the selected rows and shows bytes
 * received from selected rows, with RX/TX counters. SocketAPI callbacks are registered once in the
 * static constructor and relay to static events; each instance joins those events in InitEvent and
 * leaves them in RemoveEvent. Receiving runs on background threads, which post grid and text
 * changes to the UI thread through the Dispatcher. OnControlClose stops listening, unsubscribes
 * and closes the rows' connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using WelneTro.Utility.MultiLanguage;
using SocketLib;
using LanraBex.Helper;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Threading;

namespace LanraBex.DataTest
{
    /// <summary>
    /// NetTestControl.xaml 的交互逻辑
    /// </summary>
    public partial class NetTestControl : UserControl
    {

        #region 成员变量

        /// <summary>
        /// Dependency property behind SelectedEncoding, an int that defaults to 0 and is open to
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty SelectedEncodingProperty = DependencyProperty.Register("SelectedEncoding", typeof(int), typeof(NetTestControl), new PropertyMetadata(0));
       
        /// <summary>
        /// DLL API接收数据的线程
        /// </summary>
        private Dictionary<int, Thread> m_ReceiveDataThreadList = new Dictionary<int, Thread>();
        /// <summary>
        /// 收到DLL API连接回调函数
        /// </summary>
        private static OnAccept onAccept = (ConnectID) =>
        {
            // The native library is handed this static delegate, and the static field keeps it
            // reachable for the life of the class. The relay forwards to the static event, which
            // is null while no instance has subscribed; the null check keeps a callback that
            // arrives then from throwing.
            if (onAccept1 != null)
            {
                // Every subscribed instance receives the call, so each instance's handler has to
                // drop connections that are not its own (see the listening and m_LastRequestData
                // checks in OnAcceptFun).
                onAccept1(ConnectID);
            }
        };

        /// <summary>
        /// DLL API关闭连接回调函数
        /// </summary>
        private static OnConnectClose onConnectClose = (ConnectID) =>
        {
            // Same relay pattern for connection close. The handlers do their own marshalling to
            // the UI thread through the Dispatcher, so the relay itself touches no UI.
            if (onConnectClose1 != null)
            {
                // Every subscribed instance gets the close. OnConnectCloseFun in an instance that
                // does not hold this ID finds no thread entry and no matching row, and changes
                // nothing.
                onConnectClose1(ConnectID);
            }
        };

        /// <summary>
        /// DLL API异常回调函数
        /// </summary>
        private static OnError onError = (SocketID, ErrorCode) =>
        {
            // Relays native error reports; with no subscriber the report is simply dropped.
            if (onError1 != null)
            {
                // Each subscribed instance writes its own tip line for the same error, so several
                // open controls each show it.
                onError1(SocketID, ErrorCode);
            }
        };

        /// <summary>
        /// DLL API设备开关变化回调函数
        /// </summary>
        private static OnSwitchChange onSwitchChange = (ConnectID, PortNum, Value) =>
        {
            // Relays switch (DI/DO) changes from the native library to the static event.
            if (onSwitchChange1 != null)
            {
                // OnSwitchChangeFun applies the value only if the instance's switch control is
                // currently showing this connection ID.
                onSwitchChange1(ConnectID, PortNum, Value);
            }
        };

        /// <summary>
        /// 连接事件
        /// </summary>
        private static event OnAccept onAccept1;
        /// <summary>
        /// 关闭连接事件
        /// </summary>
        private static event OnConnectClose onConnectClose1;
        /// <summary>
        /// 异常事件
        /// </summary>
        private static event OnError onError1;
        /// <summary>
        /// 开关变化事件
        /// </summary>
        private static event OnSwitchChange onSwitchChange1;
        /// <summary>
        /// 自动按指定时间发送消息定时器
        /// </summary>
        private DispatcherTimer m_AutoSendDataTimer = new DispatcherTimer();
        /// <summary>
        /// 监听列表。键是本地监听IP，值是本地监听端口列表
        /// </summary>
        public static Dictionary<string, List<int>> s_ListenningList = new Dictionary<string, List<int>>();
        /// <summary>
        /// 接受的UDP Socket
        /// </summary>
        private Socket m_UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        /// <summary>
        /// TCP监听Socket
        /// </summary>
        private Socket m_TCPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// 标识是否开始UDP监听
        /// </summary>
        private bool m_IsStartUDPReceiveData = false;
        /// <summary>
        /// 标识是否开始TCP监听
        /// </summary>
        private bool m_IsStartTCPListen = false;
        /// <summary>
        /// 最后一个主动连接的对象HashCode
        /// </summary>
        private static int m_LastRequestData = 0;
        #endregion 成员变量

        /// <summary> 
        /// ConnectionInfoList依赖属性
        /// </summary> 
        public static readonly DependencyProperty ConnectionInfoListProperty =
            DependencyProperty.Register("ConnectionInfoList", typeof(ObservableCollection<ConnectionInfo>),
            typeof(NetTestControl), new UIPropertyMetadata(new ObservableCollection<ConnectionInfo>()));

        /// <summary> 
        /// ConnectionTypeList依赖属性
        /// </summary> 
        public static readonly DependencyProperty ConnectionTypeListProperty =
            DependencyProperty.Register("ConnectionTypeList", typeof(List<string>),
            typeof(NetTestControl), new UIPropertyMetadata(new List<string>()));

        /// <summary> 
        /// IPAddressList依赖属性
        /// </summary> 
        public static readonly DependencyProperty IPAddressListProperty =
            DependencyProperty.Register("IPAddressList", typeof(List<string>),
            typeof(NetTestControl), new UIPropertyMetadata(new List<string>()));

        /// <summary> 
        /// RXCount依赖属性
        /// </summary> 
        public static readonly DependencyProperty RXCountProperty =
            DependencyProperty.Register("RXCount", typeof(int),
            typeof(NetTestControl), new UIPropertyMetadata(0));

        /// <summary> 
        /// TXCount依赖属性
        /// </summary> 
        public static readonly DependencyProperty TXCountProperty =
            DependencyProperty.Register("TXCount", typeof(int),
            typeof(NetTestControl), new UIPropertyMetadata(0));

        /// <summary>
        /// 构造函数
        /// </summary>
        public NetTestControl()
        {
            // Must run first: Init and InitEvent use named controls that InitializeComponent
            // creates.
            InitializeComponent();
            // Fills the bound lists, combos and background before any native callback can reach
            // this instance.
            Init();
            // From here on, native callbacks can reach this instance's handlers on whatever thread
            // raises them.
            InitEvent();

            //标识自动发送数据的定时器
            m_AutoSendDataTimer = new DispatcherTimer();
            // DispatcherTimer ticks on the UI thread, so SendData can read txtSend and the grid
            // selection directly. cbAutoSend_Checked sets the interval and starts this timer.
            m_AutoSendDataTimer.Tick += new EventHandler(m_AutoSendDataTimer_Tick);

            //加载Rebel设备的配置信息
            LoadRebelDevices();
        }

        /// <summary>
        /// Taken around ConnectionInfoList edits and scans. Each place that takes it runs on the UI
        /// thread, either inside a Dispatcher callback or in a click handler.
        /// </summary>
        private readonly object m_ConnectionInfoListLock = new object();
        /// <summary>
        /// Per-model DI/DO flags loaded from RebelDevices.xml, keyed by RebelInfo.ID and looked up
        /// with a row's DeviceModelID in ChangedSwitch.
        /// </summary>
        private Dictionary<int, RebelInfo> m_RebelDevices = new Dictionary<int, RebelInfo>();
        /// <summary>
        /// A static constructor runs once before the class is first used. So the native library
        /// gets one set of callbacks however many controls are created; the two null arguments are
        /// callback slots this class does not hook.
        /// </summary>
        static NetTestControl()
        {
            #region 设置回调函数
            //设置回调函数
            SocketAPI.SetCallback(onAccept, onConnectClose, onError, null, null, onSwitchChange);
            #endregion 设置回调函数
        }

        /// <summary>
        /// 注册回调事件
        /// </summary>
        private void InitEvent()
        {
            // Instance methods attached to static events: the events keep this control reachable
            // until RemoveEvent detaches them (OnControlClose calls it).
            onAccept1 += OnAcceptFun;
            onConnectClose1 += OnConnectCloseFun;
            onError1 += OnErrorFun;
            onSwitchChange1 += OnSwitchChangeFun;
        }

        /// <summary>
        /// 移除
        /// </summary>
        private void RemoveEvent()
        {
            // Must mirror InitEvent; removing the same method groups detaches exactly this
            // instance's handlers.
            onAccept1 -= OnAcceptFun;
            onConnectClose1 -= OnConnectCloseFun;
            onError1 -= OnErrorFun;
            onSwitchChange1 -= OnSwitchChangeFun;
        }

        /// <summary>
        /// 自动发送定时器触发事件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_AutoSendDataTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread at the interval set in cbAutoSend_Checked. Each tick sends the
            // current txtSend contents to all selected rows.
            SendData();
        }

        /// <summary>
        /// DLL API接收到连接
        /// </summary>
        /// <param name="ConnectID"></param>
        private void OnAcceptFun(int ConnectID)
        {
            // Asks the library what kind of connection this ID is. Type 1 is treated as an
            // incoming (accepted) connection and type 2 as one this side opened. Any other value,
            // including 0 or a negative, is ignored.
            int type = SocketAPI.GetConnectIDType(ConnectID);
            if (type > 0)
            {
                if (type == 1)//被动连接
                {
                    //弹出是否允许连接的窗口
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // A disabled Start button means this instance is listening, because
                        // btnStartListen_Click disables it only after a successful start. An
                        // instance that is not listening does not add the row.
                        if (btnStartListen.IsEnabled == false)//开启了监听，则允许连接
                        {
                            // The library reports the local address and port of the connection,
                            // which are compared with this instance's listen settings below.
                            uint listenIP = SocketAPI.GetLocalIP(ConnectID);
                            int listenPort = SocketAPI.GetLocalPort(ConnectID);
                            // A zero local IP is skipped, so such a connection gets no row from
                            // this instance.
                            if (listenIP != 0)
                            {
                                string ip = "";
                                // The uint's bytes are reversed and joined as a dotted quad. For
                                // example, on a little-endian machine 0xC0A80001 gives bytes
                                // 01,00,A8,C0; reversed, they print as 192.168.0.1.
                                byte[] ipData = BitConverter.GetBytes(listenIP);
                                Array.Reverse(ipData);
                                ip = ipData[0] + "." + ipData[1] + "." + ipData[2] + "." + ipData[3];
                                // The connection is claimed only if its local IP is one of the
                                // listen combo's entries and its local port equals this instance's
                                // listen port. This separates several open controls that all
                                // receive the same static callback.
                                if (cmbListenIP.Items.Contains(ip) && Convert.ToInt32(txtListenPort.Value) == listenPort)
                                {
                                    CreateConnectInfo(ConnectID);
                                }
                            }
                        }
                    }));
                }
                else if (type == 2)//主动连接
                {
                    // m_LastRequestData is static and holds the hash code of the instance that
                    // last called OpenConnect in btnRequestConnection_Click. While it is 0, any
                    // instance that gets the callback adds the row.
                    if (m_LastRequestData == 0 || this.GetHashCode() == m_LastRequestData)
                    {
                        CreateConnectInfo(ConnectID);
                    }
                }
            }
        }

        /// <summary>
        /// 创建连接信息
        /// </summary>
        private void CreateConnectInfo(int ConnectID)
        {
            // The details are read from the library on whichever thread called this method: the
            // callback thread for type 2, or the UI thread for type 1.
            string mac = GetMac(ConnectID);
            string IP = GetIP(ConnectID);
            int port = GetPort(ConnectID);
            int modelId = SocketAPI.GetModel(ConnectID);
            short com = SocketAPI.GetCOM(ConnectID);

            ConnectionInfo info = new ConnectionInfo();
            info.ConnectionID = ConnectID;
            // DLLAPI rows have no Sock. SendData, the close handlers and OnControlClose branch on
            // this type to use SocketAPI calls instead.
            info.ConnectionType = ConnectedType.DLLAPI;
            info.DeviceModelID = modelId;
            // GetModelString reads DeviceConfig.xml from disk on every call, then falls back to
            // the library's own model name.
            info.DeviceModel = GetModelString(modelId);
            info.IP = IP;
            info.MAC = mac;
            info.Port = port;
            // The COM value is kept so SendData can pass it to SendToCOM.
            info.Com = com;
            // Invoke blocks the calling thread until the UI thread has added the row and started
            // the receive thread. When already on the UI thread, the action runs inline.
            this.Dispatcher.Invoke(new Action(() =>
            {
                lock (m_ConnectionInfoListLock)
                {
                    ConnectionInfoList.Add(info);
                    // With nothing selected, row 0 becomes selected; that is the oldest row in the
                    // list, not necessarily the one just added.
                    if (dgvConnected.SelectedItems.Count == 0)
                    {
                        dgvConnected.SelectedIndex = 0;
                    }
                }


                // The dictionary doubles as its own lock. The key check keeps a single receive
                // thread per connect ID if the same accept is reported twice.
                lock (m_ReceiveDataThreadList)
                {
                    if (!m_ReceiveDataThreadList.ContainsKey(ConnectID))
                    {
                        StartReceiveThread(info);
                    }
                }

                // The localized text is a format string, and the peer IP is passed as its {0}
                // argument.
                AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.DeviceConnectedInfo", this), info.IP));
            }));

        }

        /// <summary>
        /// 获取机型名称
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        private string GetModelString(int modelId)
        {
            string modelString = "";
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\DeviceConfig.xml");
                if (File.Exists(path))
                {
                    XElement doc = XElement.Load(path);
                    foreach (XElement dev in doc.Elements("Device"))
                    {
                        if (dev.Attribute("Model") != null)
                        {
                            string modelValue = dev.Attribute("Model").Value;
                            int modelIdStr = -1;
                            // A Model value containing "0x" anywhere is parsed as hex, and
                            // anything else as decimal. For example, Model="0x1A" and Model="26"
                            // both give 26 (Convert.ToInt32 with base 16 accepts the 0x prefix).
                            if (modelValue.ToLower().Contains("0x"))
                            {
                                modelIdStr = Convert.ToInt32(modelValue, 16);
                            }
                            else
                            {
                                modelIdStr = Convert.ToInt32(modelValue);
                            }

                            // The scan stops at the first matching Device. If that element has no
                            // Name, modelString stays empty and the library fallback below is
                            // used.
                            if (modelIdStr == modelId)
                            {
                                if (dev != null && dev.Attribute("Name") != null)
                                {
                                    modelString = dev.Attribute("Name").Value;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            // A missing file, a load error or a Model value that is not a number (which throws and
            // ends the scan) all arrive here with an empty name.
            if (string.IsNullOrEmpty(modelString))
            {
                StringBuilder sbsplitter = new StringBuilder(255);
                // The native call writes the model name into the StringBuilder, whose text becomes
                // the result.
                SocketAPI.GetModelString((uint)modelId, sbsplitter, 256);
                modelString = sbsplitter.ToString();
            }
            return modelString;
        }

        /// <summary>
        /// 开启接收数据的线程
        /// </summary>
        /// <param name="info"></param>
        private void StartReceiveThread(ConnectionInfo info)
        {
            // One background thread per native connection polls ReceiveData every 20 ms into a
            // fresh 4096-byte buffer. A positive length goes to ShowReceiveData; zero or a
            // negative length is ignored and the loop carries on.
            Thread thread = new Thread(new ParameterizedThreadStart((obj) =>
            {
                try
                {
                    while (true)
                    {
                        byte[] buf = new byte[4096];
                        int length = SocketAPI.ReceiveData(info.ConnectionID, buf, buf.Length, 0);
                        if (length > 0)
                        {
                            // ShowReceiveData reads buf later on the UI thread. Allocating a new
                            // buffer each pass keeps that deferred read from seeing the next
                            // receive's bytes.
                            ShowReceiveData(info.IP, info.Port, length, buf);
                        }

                        buf = null;

                        Thread.Sleep(20);
                    }
                }
                catch (Exception ex)
                {
                    // The while(true) loop has no break, so it ends only through an exception,
                    // such as the Abort issued by OnConnectCloseFun; the message is logged here.
                    TestHelper.WriteLog(MultiLanguageHelper.GetMultiLanguage("NetTestControl.RecevveDataError", this) + ex.Message);
                }
            }));
            // A background thread, so a receive loop that is still running does not keep the
            // process alive on exit.
            thread.IsBackground = true;
            thread.Start();
            // Registered after Start while the caller holds the m_ReceiveDataThreadList lock;
            // OnConnectCloseFun uses this entry to stop the thread.
            m_ReceiveDataThreadList.Add(info.ConnectionID, thread);
        }

        /// <summary>
        /// 显示接收数据
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="len"></param>
        /// <param name="buf"></param>
        private void ShowReceiveData(string ip, int port, int len, byte[] buf)
        {
            // Posts to the UI thread and returns at once. Data is shown and counted only when its
            // source IP and port match a selected row, so bytes from unselected connections reach
            // neither the view nor RXCount.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool bReceived = false;
                foreach (var item in dgvConnected.SelectedItems)
                {
                    var connInfo = item as ConnectionInfo;
                    if (connInfo != null)
                    {
                        // Rows are matched by IP and port rather than by object, so any selected
                        // row with the same endpoint counts as a match.
                        if (connInfo.IP == ip && connInfo.Port == port)//判断接收数据源
                        {
                            bReceived = true;
                            break;
                        }
                    }
                }
                if (bReceived)
                {
                    // cbIsStopShow pauses only the display; RXCount still grows below.
                    if (cbIsStopShow.IsChecked == false)
                    {
                        // Only the first len bytes of buf are written as hex; the rest of the
                        // buffer is ignored.
                        txtReceivedData.AppendHexText(buf, len);
                        if (cbIsAutoEnter.IsChecked.Value)
                        {
                            txtReceivedData.AppendEnter();
                        }
                        // While the left mouse button is held, auto-scroll is skipped so the user
                        // can select text as data arrives.
                        if (Mouse.LeftButton != MouseButtonState.Pressed)
                        {
                            txtReceivedData.ScrollToEnd();
                        }
                    }
                    // For example, two 10-byte packets from a selected row raise RXCount by 20.
                    // dgvConnected_SelectedCellsChanged and the clear button reset it.
                    RXCount = RXCount + len;
                }
            }));
        }

        /// <summary>
        /// DLL API与对端断开连接
        /// </summary>
        /// <param name="ConnectID"></param>
        private void OnConnectCloseFun(int ConnectID)
        {
            // The receive thread for this ID is aborted and its entry removed. The finally block
            // removes the entry even when Abort throws.
            lock (m_ReceiveDataThreadList)
            {
                if (m_ReceiveDataThreadList.ContainsKey(ConnectID))
                {
                    try
                    {
                        m_ReceiveDataThreadList[ConnectID].Abort();
                    }
                    catch
                    {

                    }
                    finally
                    {
                        m_ReceiveDataThreadList.Remove(ConnectID);
                    }
                }
            }
            // Row removal is posted to the UI thread. The loop breaks right after Remove, so the
            // foreach never advances over the changed collection.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (m_ConnectionInfoListLock)
                {
                    foreach (var conn in ConnectionInfoList)
                    {
                        if (conn.ConnectionID == ConnectID)
                        {
                            ConnectionInfoList.Remove(conn);
                            break;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// DLL API异常处理
        /// </summary>
        /// <param name="SocketID"></param>
        /// <param name="ErrorCode"></param>
        private void OnErrorFun(int SocketID, int ErrorCode)
        {
            // The tip is built from two localized parts: ex1 from SocketID (0 versus positive) and
            // ex2 from ErrorCode (1000 or 1001). Any other value leaves its part empty, so a
            // negative SocketID with another code gives a bare line break.
            string ex1 = "";
            string ex2 = "";
            if (SocketID == 0)
            {
                ex1 = MultiLanguageHelper.GetMultiLanguage("NetTestControl.ErrorType1", this);
            }
            else if (SocketID > 0)
            {
                ex1 = MultiLanguageHelper.GetMultiLanguage("NetTestControl.ErrorType2", this);
            }

            if (ErrorCode == 1000)
            {
                ex2 = MultiLanguageHelper.GetMultiLanguage("NetTestControl.ErrorType3", this);
            }
            else if (ErrorCode == 1001)
            {
                ex2 = MultiLanguageHelper.GetMultiLanguage("NetTestControl.ErrorType4", this);
            }

            // AddTipInfo posts to the UI thread, so this handler can run on the callback's thread.
            AddTipInfo(ex1 + ex2 + "\r\n");
        }

        /// <summary>
        /// DLL API 设备DI/DO变化
        /// </summary>
        /// <param name="ConnectID"></param>
        /// <param name="PortNum"></param>
        /// <param name="Value"></param>
        private void OnSwitchChangeFun(int ConnectID, int PortNum, int Value)
        {
            // Invoke blocks the callback thread until the switch control has been updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A change for any connection other than the one shown in m_SwitchCtrl is ignored;
                // ChangedSwitch sets CurrentConnectId.
                if (m_SwitchCtrl.CurrentConnectId == ConnectID)
                {
                    m_SwitchCtrl.ChangedSwitchValue(PortNum, Value);
                }
            }));
        }

        /// <summary>
        /// 获取Mac
        /// </summary>
        /// <param name="connectID"></param>
        /// <returns></returns>
        private string GetMac(int connectID)
        {
            // Formats up to 16 bytes from the library as two-digit hex joined by dashes; for
            // example, 0,17,34,51,68,85 gives 00-11-22-33-44-55. A length of 0 or less gives an
            // empty string.
            string mac = "";
            byte[] macData = new byte[16];
            int length = SocketAPI.GetMAC(connectID, macData, macData.Length);
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // Keeps the index inside the 16-byte buffer when the reported length is
                    // larger.
                    if (i < macData.Length)
                    {
                        mac += macData[i].ToString("X2");
                        if (i < length - 1)
                        {
                            mac += "-";
                        }
                    }
                }
            }
            return mac;
        }

        /// <summary>
        /// 获取IP
        /// </summary>
        /// <param name="connectID"></param>
        /// <returns></returns>
        private string GetIP(int connectID)
        {
            // Same byte reversal as in OnAcceptFun, applied to the peer address. A zero value
            // gives an empty IP string.
            string ip = "";
            uint ipValue = SocketAPI.GetPeerIP(connectID);
            if (ipValue != 0)
            {
                byte[] ipData = BitConverter.GetBytes(ipValue);
                Array.Reverse(ipData);
                ip = ipData[0] + "." + ipData[1] + "." + ipData[2] + "." + ipData[3];
            }
            return ip;
        }

        /// <summary>
        /// 获取Port
        /// </summary>
        /// <param name="connectID"></param>
        /// <returns></returns>
        private int GetPort(int connectID)
        {
            // Peer port from the library. ShowReceiveData later matches native rows on info.IP and
            // this port.
            int port = SocketAPI.GetPeerPort(connectID);
            return port;
        }

        #region 公开属性

        /// <summary>
        /// ConnectionInfoList 属性
        /// </summary>
        public ObservableCollection<ConnectionInfo> ConnectionInfoList
        {
            // Init and OnControlClose assign a new collection, so code reads it through this
            // property each time instead of holding an old reference.
            get { return (ObservableCollection<ConnectionInfo>)GetValue(ConnectionInfoListProperty); }
            set { SetValue(ConnectionInfoListProperty, value); }
        }

        /// <summary>
        /// ConnectionTypeList 属性
        /// </summary>
        public List<string> ConnectionTypeList
        {
            get { return (List<string>)GetValue(ConnectionTypeListProperty); }
            set { SetValue(ConnectionTypeListProperty, value); }
        }

        /// <summary>
        /// IPAddressList 属性
        /// </summary>
        public List<string> IPAddressList
        {
            get { return (List<string>)GetValue(IPAddressListProperty); }
            set { SetValue(IPAddressListProperty, value); }
        }

        /// <summary>
        /// RXCount 属性
        /// </summary>
        public int RXCount
        {
            // RXCount and TXCount are changed only on the UI thread: in ShowReceiveData's posted
            // action, in SendData, in the clear handler and in the selection handler.
            get { return (int)GetValue(RXCountProperty); }
            set { SetValue(RXCountProperty, value); }
        }

        /// <summary>
        /// TXCount 属性
        /// </summary>
        public int TXCount
        {
            get { return (int)GetValue(TXCountProperty); }
            set { SetValue(TXCountProperty, value); }
        }

        #endregion 公开属性

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            txtSend.SetUndo(1);
            txtReceivedData.SetUndo(0);
            // The dependency property defaults are single objects shared by every NetTestControl.
            // Without these new instances, all controls would add rows to one shared list.
            ConnectionInfoList = new ObservableCollection<ConnectionInfo>();
            ConnectionTypeList = new List<string>();
            // Index checks elsewhere treat 0 as UDP, 1 as TCP socket and any other index as
            // SocketAPI; both connection-type combos start on 1.
            ConnectionTypeList.Add("UDP");
            ConnectionTypeList.Add("Socket");
            ConnectionTypeList.Add(MultiLanguageHelper.GetMultiLanguage("NetTestControl.UseControl", this));
            cmbListenConnectionType.SelectedIndex = 1;
            cmbResquestConnectionType.SelectedIndex = 1;

            IPAddressList = new List<string>();
            // Loopback and the any-address come first, followed by the host's own addresses.
            IPAddressList.Add("127.0.0.1");
            IPAddressList.Add("0.0.0.0");
            //本机IP地址
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                // IPv6 link-local, multicast, site-local and Teredo addresses are dropped; IPv4
                // and other IPv6 addresses stay in the list.
                if (!ip.IsIPv6LinkLocal && !ip.IsIPv6Multicast && !ip.IsIPv6SiteLocal && !ip.IsIPv6Teredo)
                {
                    IPAddressList.Add(ip.ToString());
                }
            }
            if (IPAddressList.Count > 0)
            {
                cmbListenIP.SelectedIndex = 0;
            }

            #region 设置背景图片
            // The background image is optional; without the file, the tab keeps its default
            // background.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Style", "PopuDialogImage", "background.jpg");
            if (File.Exists(path))
            {
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = new BitmapImage(new Uri(path));
                tabDataTest.Background = brush;
            }
            #endregion 设置背景图片

            #region 编码方式
            Dictionary<int, string> dic = new Dictionary<int, string>();
            // Each CodingType value becomes a dictionary entry keyed by its int value, with
            // Services.GetText as the display text, and the dictionary is the combo's item source.
            foreach (CodingType item in Enum.GetValues(typeof(CodingType)))
            {
                dic.Add((int)item, Services.GetText(item));
            }
            cmbCodingType.ItemsSource = dic;
            #endregion 编码方式
        }

        /// <summary>
        /// 加载Rebel设备
        /// </summary>
        private void LoadRebelDevices()
        {
            // Rebuilds m_RebelDevices from Config\RebelDevices.xml. A missing file leaves it
            // empty, and a Device element lacking ID, DI or DO is skipped.
            m_RebelDevices.Clear();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\RebelDevices.xml");
            if (File.Exists(path))
            {
                XElement root = XElement.Load(path);
                if (root != null)
                {
                    IEnumerable<XElement> devices = root.Elements("Device");
                    foreach (XElement device in devices)
                    {
                        XElement idElement = device.Element("ID");
                        XElement diElement = device.Element("DI");
                        XElement doElement = device.Element("DO");
                        if (idElement != null && diElement != null && doElement != null)
                        {
                            RebelInfo info = new RebelInfo();
                            int tempInt;
                            // A non-numeric ID leaves info.ID at whatever RebelInfo starts with.
                            if (int.TryParse(idElement.Value, out tempInt))
                            {
                                info.ID = tempInt;
                            }
                            bool tempBool;
                            // bool.TryParse accepts "true" or "false" in any letter case but not
                            // "1" or "0"; an unparsable DI or DO keeps its starting value.
                            if (bool.TryParse(diElement.Value, out tempBool))
                            {
                                info.DI = tempBool;
                            }
                            if (bool.TryParse(doElement.Value, out tempBool))
                            {
                                info.DO = tempBool;
                            }

                            // Dictionary.Add throws on a repeated ID. LoadRebelDevices has no
                            // catch, so that exception reaches the constructor.
                            m_RebelDevices.Add(info.ID, info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 关闭前的操作
        /// </summary>
        public void OnControlClose()
        {
            // An enabled Stop button means a listener is active, so it is stopped exactly as the
            // button would stop it.
            if (btnStopListen.IsEnabled)
            {
                btnStopListen_Click(null, null);
            }
            // Handlers are detached before the connections are closed, so any close callbacks
            // raised by the CloseConnect calls below no longer reach this instance.
            RemoveEvent();
            // The rows are copied first so that closing connections, which can lead to row
            // removal, does not change the list being walked.
            List<ConnectionInfo> conlist = new List<ConnectionInfo>();
            //close connected socket
            foreach (ConnectionInfo info in ConnectionInfoList)
            {
                conlist.Add(info);
            }

            foreach (ConnectionInfo info in conlist)
            {
                if (info.ConnectionType == ConnectedType.DLLAPI)
                {
                    SocketAPI.CloseConnect(info.ConnectionID);
                }
                else
                {
                    if (info.Sock != null)
                    {
                        // IsReceiveData is cleared before Close so the receive loops exit instead
                        // of trying again.
                        info.IsReceiveData = false;
                        info.Sock.Close();
                    }
                }
            }
            // A fresh empty collection clears the grid. Removals posted later by receive threads
            // run against this new list and find nothing.
            ConnectionInfoList = new ObservableCollection<ConnectionInfo>();
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        private void SendData()
        {
            // Sends txtSend's bytes once to every selected row according to its type: SendToCOM
            // for native rows, Send for TCP rows and SendTo the row's endpoint for UDP rows.
            if (dgvConnected.SelectedItems.Count > 0)
            {
                // A null or empty result sends nothing and leaves TXCount unchanged.
                byte[] data = txtSend.GetHexData();
                if (data != null && data.Length > 0)
                {
                    foreach (var item in dgvConnected.SelectedItems)
                    {
                        try
                        {
                            var connInfo = item as ConnectionInfo;
                            if (connInfo != null)
                            {
                                if (connInfo.ConnectionType == ConnectedType.DLLAPI)
                                {
                                    SocketAPI.SendToCOM(connInfo.ConnectionID, connInfo.Com, data, data.Length);
                                }
                                else if (connInfo.ConnectionType == ConnectedType.Socket)//TCP
                                {
                                    if (connInfo.Sock != null)
                                    {
                                        IPEndPoint end = new IPEndPoint(IPAddress.Parse(connInfo.IP), connInfo.Port);
                                        connInfo.Sock.Send(data);
                                    }
                                }
                                else if (connInfo.ConnectionType == ConnectedType.UDP)//UDP
                                {
                                    if (connInfo.Sock != null)
                                    {
                                        IPEndPoint end = new IPEndPoint(IPAddress.Parse(connInfo.IP), connInfo.Port);
                                        // UDP rows made by the listener share m_UDPSocket, so
                                        // replies to them go out from the listening port.
                                        connInfo.Sock.SendTo(data, end);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged, and the loop moves on to the next
                            // row.
                            TestHelper.WriteLog("发送数据失败，原因：" + ex.Message);
                        }
                    }
                    // TXCount grows by the data length once per call, not once per row; for
                    // example, sending 8 bytes to three selected rows adds 8, even if a send
                    // failed.
                    TXCount = TXCount + data.Length;
                }
            }
        }

        /// <summary>
        /// 开启自动发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAutoSend_Checked(object sender, RoutedEventArgs e)
        {
            // A blank interval is first set to 500 ms.
            if (txtTimeSpan.Value.Trim() == "")
            {
                txtTimeSpan.Value = "500";
            }
            // Non-numeric text makes Convert.ToInt32 throw, and a negative number makes the
            // DispatcherTimer.Interval setter throw, before the timer starts.
            m_AutoSendDataTimer.Interval = TimeSpan.FromMilliseconds(Convert.ToInt32(txtTimeSpan.Value.Trim()));
            m_AutoSendDataTimer.Start();
        }

        /// <summary>
        /// 停止自动发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAutoSend_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only the timer stops; the counters and the data already sent are unaffected.
            m_AutoSendDataTimer.Stop();
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearData_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the displayed text; RXCount is left as it is.
            txtReceivedData.Text = "";
        }

        /// <summary>
        /// 清除计数统计
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearCount_Click(object sender, RoutedEventArgs e)
        {
            // Resets both counters; the received text stays.
            RXCount = 0;
            TXCount = 0;
        }

        /// <summary>
        /// 手动发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnManualSend_Click(object sender, RoutedEventArgs e)
        {
            SendData();
        }

        /// <summary>
        /// 开启监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartListen_Click(object sender, RoutedEventArgs e)
        {
            // The static s_ListenningList is shared by every NetTestControl. Its duplicate check
            // and the later Add both run inside this lock, so the same IP and port cannot be
            // registered twice.
            lock (s_ListenningList)
            {
                if (cmbListenIP.SelectedIndex < 0)
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.PlsSelectListenIP", this));
                    return;
                }
                if (txtListenPort.Value == "")
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.PlsSelectListenPort", this));
                    return;
                }
                if (s_ListenningList.ContainsKey(cmbListenIP.SelectedValue.ToString()) && s_ListenningList[cmbListenIP.SelectedValue.ToString()].Contains(Convert.ToInt32(txtListenPort.Value)))
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ListenFail", this));
                    return;
                }
                try
                {
                    // Index 0 binds a new UDP socket and reads it on a background thread, index 1
                    // uses StartTCPListen, and any other index uses the native listener.
                    if (cmbListenConnectionType.SelectedIndex == 0)
                    {
                        m_UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(cmbListenIP.SelectedValue.ToString()), Convert.ToInt32(txtListenPort.Value));
                        m_UDPSocket.Bind(ipEnd);

                        // The flag must be true before the thread starts, because its loop
                        // condition is checked on entry.
                        m_IsStartUDPReceiveData = true;
                        StartUDPReceiveDataThread();
                    }
                    else if (cmbListenConnectionType.SelectedIndex == 1)
                    {
                        // Set before StartTCPListen for the same reason: the accept thread loops
                        // only while this flag is true.
                        m_IsStartTCPListen = true;
                        if (!StartTCPListen(cmbListenIP.SelectedValue.ToString(), Convert.ToInt32(txtListenPort.Value)))
                        {
                            MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ListenFail", this));
                            return;
                        }
                    }
                    else
                    {
                        // SetSocket(false) is called before each native StartListen and
                        // OpenConnect in this class.
                        SocketAPI.SetSocket(false);
                        bool result = SocketAPI.StartListen(cmbListenIP.SelectedValue.ToString(), Convert.ToInt32(txtListenPort.Value));
                        if (!result)
                        {
                            MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ListenFail", this));
                            return;
                        }
                    }

                    //设置连接类型及IP、端口不可编辑
                    cmbListenConnectionType.IsEnabled = false;
                    cmbListenIP.IsEnabled = false;
                    txtListenPort.IsEnabled = false;

                    //设置按键使能
                    btnStopListen.IsEnabled = true;
                    btnStartListen.IsEnabled = false;

                    // The IP and port are recorded only after the listener has started, so a
                    // failed start leaves no entry behind.
                    if (s_ListenningList.ContainsKey(cmbListenIP.SelectedValue.ToString()) == false)//如果此IP没有监听任何端口
                    {
                        s_ListenningList.Add(cmbListenIP.SelectedValue.ToString(), new List<int>());
                    }
                    s_ListenningList[cmbListenIP.SelectedValue.ToString()].Add(Convert.ToInt32(txtListenPort.Value));//加入端口列表
                }
                catch (Exception)
                {
                    // Bind and parse failures land here. The input controls stay enabled because
                    // they are disabled only after success.
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ListenFail", this));
                }
            }

        }

        /// <summary>
        /// 开始TCP监听
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool StartTCPListen(string ip, int port)
        {
            // Binds a new TCP socket and starts one background accept thread that loops while
            // m_IsStartTCPListen is true; each accepted client gets a row and its own receive
            // thread. It returns false only if creating or binding the socket throws.
            try
            {
                m_TCPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(cmbListenIP.SelectedValue.ToString()), Convert.ToInt32(txtListenPort.Value));
                m_TCPSocket.Bind(ipEnd);

                new Thread(new ThreadStart(() =>
                {
                    while (m_IsStartTCPListen)
                    {
                        try
                        {
                            // Listen is called at the top of each pass with a backlog of 1000,
                            // then Accept blocks for the next client.
                            m_TCPSocket.Listen(1000);
                            // Closing m_TCPSocket in btnStopListen_Click makes the blocked Accept
                            // throw. The catch below logs it, and the loop ends once
                            // m_IsStartTCPListen has been cleared.
                            Socket newSocket = m_TCPSocket.Accept();
                            ConnectionInfo info = new ConnectionInfo();
                            info.Sock = newSocket;

                            IPEndPoint ipNetEnd = (IPEndPoint)newSocket.RemoteEndPoint;
                            info.IP = ipNetEnd.Address.ToString();
                            info.Port = ipNetEnd.Port;
                            info.IsReceiveData = true;
                            info.ConnectionType = ConnectedType.Socket;
                            // The row is added on the UI thread; the receive thread below starts
                            // without waiting for it.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ConnectionInfoList.Add(info);
                                if (dgvConnected.SelectedItems.Count == 0)
                                {
                                    dgvConnected.SelectedIndex = 0;
                                }

                                AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.DeviceConnectedInfo", this), info.IP));
                            }));

                            new Thread(new ThreadStart(() =>
                            {
                                // Each accepted client gets a background receive loop that runs
                                // while info.IsReceiveData is true.
                                byte[] buf = new byte[newSocket.ReceiveBufferSize];
                                while (info.IsReceiveData)
                                {
                                    try
                                    {
                                        buf = new byte[newSocket.ReceiveBufferSize];
                                        // Poll with -1 waits with no timeout until the socket is
                                        // readable, which covers arriving data as well as a peer
                                        // close or reset.
                                        if (newSocket.Poll(-1, SelectMode.SelectRead))
                                        {
                                            // When Receive returns 0, the peer has closed its
                                            // side, so the row is removed and the thread ends.
                                            int length = newSocket.Receive(buf);
                                            if (length > 0)
                                            {
                                                ShowReceiveData(info.IP, info.Port, length, buf);
                                            }
                                            else
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    lock (m_ConnectionInfoListLock)
                                                    {
                                                        ConnectionInfoList.Remove(info);

                                                    }
                                                }));
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any receive error, including the one raised when the
                                        // row's socket is closed from the grid, removes the row
                                        // and ends this thread.
                                        TestHelper.WriteLog("TCP Listen Received:" + ex.Message);
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            lock (m_ConnectionInfoListLock)
                                            {
                                                ConnectionInfoList.Remove(info);

                                            }
                                        }));
                                        break;
                                    }

                                    Thread.Sleep(50);
                                }
                            }))
                            { IsBackground = true }.Start();

                            // A short pause before the next Listen and Accept pass.
                            Thread.Sleep(50);
                        }
                        catch (Exception ex1)
                        {
                            // Errors in the accept loop are logged, and the loop tries again while
                            // the flag is still set.
                            TestHelper.WriteLog("TCP Listen Received1:" + ex1.Message);
                        }
                    }

                }))
                { IsBackground = true }.Start();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopListen_Click(object sender, RoutedEventArgs e)
        {
            // The listen-type combo is disabled while listening, so this branch matches the socket
            // or listener that btnStartListen_Click opened.
            if (cmbListenConnectionType.SelectedIndex == 0)
            {
                m_UDPSocket.Close();
            }
            else if (cmbListenConnectionType.SelectedIndex == 1)
            {
                m_TCPSocket.Close();
            }
            else
            {
                SocketAPI.StopListen();
            }
            // Both flags are cleared whichever type was used; the UDP and TCP loops see the change
            // on their next check.
            m_IsStartUDPReceiveData = false;
            m_IsStartTCPListen = false;

            cmbListenConnectionType.IsEnabled = true;
            cmbListenIP.IsEnabled = true;
            txtListenPort.IsEnabled = true;
            btnStopListen.IsEnabled = false;
            btnStartListen.IsEnabled = true;

            lock (s_ListenningList)
            {
                // Removes this IP and port from the shared list so that this or another control
                // can listen there again. The IP key stays, with a possibly empty port list.
                if (s_ListenningList.ContainsKey(cmbListenIP.SelectedValue.ToString()))
                {
                    s_ListenningList[cmbListenIP.SelectedValue.ToString()].Remove(Convert.ToInt32(txtListenPort.Value));
                }
            }
        }

        /// <summary>
        /// 开始接收数据的线程
        /// </summary>
        private void StartUDPReceiveDataThread()
        {
            // Background loop that reads datagrams from m_UDPSocket while m_IsStartUDPReceiveData
            // is true. Each new sender IP and port becomes a UDP row sharing the listening socket,
            // and the payload goes to ShowReceiveData.
            new Thread(new ThreadStart(() =>
            {
                while (m_IsStartUDPReceiveData)
                {
                    ConnectionInfo currentInfo = null;
                    try
                    {
                        // A fresh buffer each pass, because ShowReceiveData reads it later on the
                        // UI thread.
                        byte[] buffer = new byte[m_UDPSocket.ReceiveBufferSize];
                        // IPAddress.Any with port 0 is the starting endpoint that ReceiveFrom
                        // replaces with the sender's endpoint.
                        IPEndPoint Ipend = new IPEndPoint(IPAddress.Any, 0);
                        EndPoint remoteEP = (EndPoint)Ipend;
                        int length = m_UDPSocket.ReceiveFrom(buffer, ref remoteEP);

                        string ip = "";
                        int port = 0;
                        if (remoteEP != null)
                        {
                            Ipend = remoteEP as IPEndPoint;
                            if (Ipend != null)
                            {
                                ip = Ipend.Address.ToString();
                                port = Ipend.Port;

                                // CreateUDPConnectionInfo posts to the UI thread and returns at
                                // once. currentInfo is set only when that post runs, and stays
                                // null for a sender that is already listed.
                                CreateUDPConnectionInfo(m_UDPSocket, ip, port, (info) =>
                                {
                                    currentInfo = info;
                                });
                            }
                        }

                        // This post is queued after the row-adding post at the same priority, so
                        // the row exists by the time it runs. The data appears only if that row is
                        // selected.
                        ShowReceiveData(ip, port, length, buffer);
                        buffer = null;

                        Thread.Sleep(20);
                    }
                    catch (Exception ex)
                    {
                        // Closing m_UDPSocket on stop makes ReceiveFrom throw. The error is logged
                        // here, and the loop ends once the flag is false.
                        TestHelper.WriteLog(MultiLanguageHelper.GetMultiLanguage("NetTestControl.RecevveUDPDataError", this) + ex.Message);
                        if (currentInfo != null)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                lock (m_ConnectionInfoListLock)
                                {
                                    ConnectionInfoList.Remove(currentInfo);
                                }
                            }));
                        }
                    }
                }
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 开始接收数据的线程
        /// </summary>
        private void StartRequestUDPReceiveDataThread(ConnectionInfo info, Socket sock)
        {
            // Receive loop for a UDP socket opened by btnRequestConnection_Click; it runs while
            // the row's IsReceiveData is true. Datagrams from any sender go to ShowReceiveData,
            // which shows them only if that sender matches a selected row.
            new Thread(new ThreadStart(() =>
            {
                while (info.IsReceiveData)
                {
                    try
                    {
                        byte[] buffer = new byte[sock.ReceiveBufferSize];
                        IPEndPoint Ipend = new IPEndPoint(IPAddress.Any, 0);
                        EndPoint remoteEP = (EndPoint)Ipend;
                        int length = sock.ReceiveFrom(buffer, ref remoteEP);

                        string ip = "";
                        int port = 0;
                        if (remoteEP != null)
                        {
                            Ipend = remoteEP as IPEndPoint;
                            if (Ipend != null)
                            {
                                ip = Ipend.Address.ToString();
                                port = Ipend.Port;
                            }
                        }

                        ShowReceiveData(ip, port, length, buffer);
                        Thread.Sleep(20);
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the loop continues. Closing the row from the grid
                        // clears IsReceiveData, and that is what ends the loop.
                        TestHelper.WriteLog(MultiLanguageHelper.GetMultiLanguage("NetTestControl.RequestRecevveUDPDataError", this) + ex.Message);
                    }
                }
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 主动连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRequestConnection_Click(object sender, RoutedEventArgs e)
        {
            // Validates the host and port and resolves a host name to IPv4. It then opens the
            // chosen type: UDP binds a local port, TCP connects on a background thread, and the
            // native path calls OpenConnect.
            if (txtResquestIP.Text.Trim() == "")
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.PlsInputResquestIP", this));
                return;
            }
            if (txtResquestPort.Value == "")
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.PlsInputResquestPort", this));
                return;
            }

            string ip = "";
            try
            {
                // A failed DNS lookup throws and is reported as ConnectionFail. A name with no
                // IPv4 address returns an empty string, and the click then does nothing more.
                ip = GetIPAddress(txtResquestIP.Text.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ConnectionFail", this));
                TestHelper.WriteLog(ex.Message);
                return;
            }
            if (!string.IsNullOrEmpty(ip))
            {
                if (cmbResquestConnectionType.SelectedIndex == 0)
                {
                    if (txtLocalPort.Value == "")
                    {
                        MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.PlsInputLocalPort", this));
                        return;
                    }
                    int localPort = 0;
                    // The local port must parse and lie within 0 to 65535; binding to 0 lets the
                    // system pick a free port.
                    if (!int.TryParse(txtLocalPort.Value, out localPort) || localPort < 0 || localPort > 65535)
                    {
                        MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.LocalPortError", this));
                        return;
                    }
                    try
                    {
                        Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        // Bound on all local IPv4 addresses, so replies arriving at this port on
                        // any interface are received.
                        sock.Bind(new IPEndPoint(IPAddress.Parse("0.0.0.0"), localPort));

                        // A non-numeric remote port makes Convert.ToInt32 throw inside this try,
                        // which is reported as UDPRequestConnectFail.
                        CreateUDPConnectionInfo(sock, ip, Convert.ToInt32(txtResquestPort.Value), (info) =>
                        {
                            // A null info means a UDP row for this IP and port already exists, so
                            // the new socket is closed instead of being kept.
                            if (info != null)
                            {
                                StartRequestUDPReceiveDataThread(info, sock);
                            }
                            else
                            {
                                sock.Close();
                                sock.Dispose();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        AddTipInfo(MultiLanguageHelper.GetMultiLanguage("NetTestControl.UDPRequestConnectFail", this));
                        TestHelper.WriteLog("通过UDP方式请求连接失败，原因：" + ex.Message);
                        return;
                    }

                }
                else if (cmbResquestConnectionType.SelectedIndex == 1)
                {
                    // The button stays disabled while the TCP connect runs. The callback
                    // re-enables it through BeginInvoke because ConnecteSocket can call the
                    // callback from its background thread.
                    btnRequestConnection.IsEnabled = false;
                    ConnecteSocket(ip, Convert.ToInt32(txtResquestPort.Value), (result) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnRequestConnection.IsEnabled = true;
                            if (!result)
                            {
                                //连接失败
                                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ConnectionFail", this));
                                return;
                            }
                        }));
                    });
                    return;
                }
                else
                {
                    SocketAPI.SetSocket(false);
                    // Marks this instance as the requester, so OnAcceptFun in other instances
                    // skips the type 2 accept that follows.
                    m_LastRequestData = this.GetHashCode();
                    // No row is added here; OnAcceptFun adds it when the library reports a type 2
                    // connection.
                    bool result = SocketAPI.OpenConnect(ip, Convert.ToInt32(txtResquestPort.Value), "0.0.0.0", 0);
                    if (!result)
                    {
                        //连接失败
                        MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ConnectionFail", this));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 取得输入的ip地址可能是域名，此时取得对应的IP
        /// </summary>
        /// <param name="ipOrHost"></param>
        /// <returns></returns>
        private string GetIPAddress(string ipOrHost)
        {
            IPAddress ipAddr;
            if (IPAddress.TryParse(ipOrHost, out ipAddr)) //是否为IP地址
            {
                return ipAddr.ToString();
            }
            else
            {
                var hostEntry = Dns.GetHostEntry(ipOrHost);
                if (hostEntry != null && hostEntry.AddressList.Length > 0)
                {
                    foreach (var ip in hostEntry.AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)//返回IPV4地址
                        {
                            return ip.ToString();
                        }
                    }
                }

                // No IPv4 address was found; the caller treats the empty string as nothing to
                // connect to.
                return "";
            }
        }

        /// <summary>
        /// 主动建立Socket连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="action"></param>
        private void ConnecteSocket(string ip, int port, Action<bool> action)
        {
            #region 检测客户端是否已经建立连接，如果建立则取消
            // A second TCP row to the same IP and port is refused by reporting false at once. This
            // scan runs on the UI thread that made the click.
            foreach (var conn in ConnectionInfoList)
            {
                if (conn.ConnectionType == ConnectedType.Socket && conn.IP == ip && conn.Port == port)
                {
                    if (action != null)
                    {
                        action.Invoke(false);
                    }
                    return;
                }
            }
            #endregion 检测客户端是否已经建立连接，如果建立则取消
            // The socket is created before the address is parsed; if parsing fails, the else
            // branch reports false.
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            IPAddress ipaddr;
            if (IPAddress.TryParse(ip, out ipaddr))
            {
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // Connect blocks this background thread, not the UI. On failure, false is
                        // reported and the thread ends.
                        sock.Connect(ipaddr, port);
                    }
                    catch
                    {
                        if (action != null)
                        {
                            action.Invoke(false);
                        }
                        return;
                    }

                    ConnectionInfo info = new ConnectionInfo();
                    info.Sock = sock;
                    info.IP = ip;
                    info.Port = port;
                    info.IsReceiveData = true;
                    info.ConnectionType = ConnectedType.Socket;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ConnectionInfoList.Add(info);
                        if (dgvConnected.SelectedItems.Count == 0)
                        {
                            dgvConnected.SelectedIndex = 0;
                        }

                        AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.DeviceConnectedInfo", this), info.IP));
                    }));

                    // true is reported right after the row add is posted. The button comes back
                    // while this thread goes on to receive.
                    if (action != null)
                    {
                        action.Invoke(true);
                    }

                    // The same thread that connected now becomes the receive loop for this
                    // connection.
                    while (info.IsReceiveData)
                    {
                        try
                        {
                            byte[] buf = new byte[sock.ReceiveBufferSize];
                            // Receive blocks until data arrives. A result of 0 means the peer
                            // closed, which clears the flag, removes the row and ends the loop.
                            int length = sock.Receive(buf);
                            if (length > 0)
                            {
                                ShowReceiveData(ip, port, length, buf);
                            }
                            else
                            {
                                info.IsReceiveData = false;
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    lock (m_ConnectionInfoListLock)
                                    {
                                        ConnectionInfoList.Remove(info);
                                    }
                                }));
                                break;
                            }
                        }
                        catch (SocketException ex1)
                        {
                            // A SocketException such as a reset clears the flag, removes the row
                            // and ends the loop. Other exceptions only add a tip, and the loop
                            // repeats while IsReceiveData stays true.
                            info.IsReceiveData = false;
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                lock (m_ConnectionInfoListLock)
                                {
                                    ConnectionInfoList.Remove(info);
                                }
                            }));
                            AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.SocketRecevveDataError", this), info.IP) + ex1.Message);
                            break;
                        }
                        catch (Exception ex)
                        {
                            AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.SocketRecevveDataError", this), info.IP) + ex.Message);
                        }
                        Thread.Sleep(50);
                    }
                }))
                { IsBackground = true }.Start();
            }
            else
            {
                // An ip string that does not parse reports false without starting a thread.
                if (action != null)
                {
                    action.Invoke(false);
                }
                return;
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopConnection_Click(object sender, RoutedEventArgs e)
        {
            // The selected rows are copied first because removing rows changes SelectedItems while
            // the loop runs.
            if (dgvConnected.SelectedItems.Count > 0)
            {
                List<ConnectionInfo> conlist = new List<ConnectionInfo>();
                foreach (var item in dgvConnected.SelectedItems)
                {
                    var connInfo = item as ConnectionInfo;
                    if (connInfo != null)
                    {
                        conlist.Add(connInfo);
                    }
                }
                foreach (ConnectionInfo info in conlist)
                {
                    if (info.ConnectionType == ConnectedType.DLLAPI)
                    {
                        SocketAPI.CloseConnect(info.ConnectionID);
                    }
                    else
                    {
                        // For TCP and UDP rows, clearing the flag before Close lets the receive
                        // loop leave once the blocked call throws. Native rows are removed later
                        // by OnConnectCloseFun. The shared UDP listening socket stays open.
                        if (info.Sock != null && info.Sock != m_UDPSocket)
                        {
                            info.IsReceiveData = false;
                            info.Sock.Close();
                        }
                        lock (m_ConnectionInfoListLock)
                        {
                            ConnectionInfoList.Remove(info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建UDP连接信息
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        private void CreateUDPConnectionInfo(Socket sock, string ip, int port, Action<ConnectionInfo> action)
        {
            // Runs its body later on the UI thread and returns immediately. The action then
            // receives null if a UDP row with this IP and port already exists, and otherwise the
            // new row after it has been added.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (m_ConnectionInfoListLock)
                {
                    foreach (var conn in ConnectionInfoList)
                    {
                        if (conn.ConnectionType == ConnectedType.UDP && conn.IP == ip && conn.Port == port)
                        {
                            if (action != null)
                            {
                                action.Invoke(null);
                            }
                            return;
                        }
                    }

                    ConnectionInfo info = new ConnectionInfo();
                    info.Sock = sock;
                    info.IP = ip;
                    info.Port = port;
                    info.IsReceiveData = true;
                    info.ConnectionType = ConnectedType.UDP;
                    ConnectionInfoList.Add(info);
                    if (dgvConnected.SelectedItems.Count == 0)
                    {
                        dgvConnected.SelectedIndex = 0;
                    }

                    AddTipInfo(string.Format(MultiLanguageHelper.GetMultiLanguage("NetTestControl.DeviceConnectedInfo", this), info.IP));

                    if (action != null)
                    {
                        action.Invoke(info);
                    }
                }
            }));
        }

        /// <summary>
        /// 内部数据变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvConnected_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Send, stop and auto-send controls are enabled only while a row is selected. A
            // non-empty selection also clears the received text and RXCount, so the counter covers
            // the current selection.
            if (dgvConnected.SelectedItems.Count > 0)
            {
                btnManualSend.IsEnabled = true;
                btnStopConnection.IsEnabled = true;
                cbAutoSend.IsEnabled = true;
                txtTimeSpan.IsEnabled = true;
                RXCount = 0;
                txtReceivedData.Text = "";
            }
            else
            {
                btnManualSend.IsEnabled = false;
                btnStopConnection.IsEnabled = false;
                cbAutoSend.IsEnabled = false;
                txtTimeSpan.IsEnabled = false;
            }
            // The DI/DO panel is rebuilt on every selection change, whether or not anything is
            // selected.
            ChangedSwitch();
        }

        /// <summary>
        /// 切换对应的开关
        /// </summary>
        private void ChangedSwitch()
        {
            // Clears the panel, then queries switch ports 1 to 128 for the first selected native
            // row with a nonzero ID. Direction 0 adds a DO and direction 1 adds a DI with its
            // current value; any other direction adds nothing.
            m_SwitchCtrl.ClearDIDO();

            if (dgvConnected.SelectedItems.Count > 0)
            {
                // When several rows are selected, only the first one drives the panel.
                var connInfo = dgvConnected.SelectedItems[0] as ConnectionInfo;
                if (connInfo != null)
                {
                    if (connInfo.ConnectionType == ConnectedType.DLLAPI && connInfo.ConnectionID != 0)
                    {
                        m_SwitchCtrl.CurrentConnectId = connInfo.ConnectionID;

                        for (int i = 1; i <= 128; i++)
                        {
                            int dir = SocketAPI.GetSwitchDirection(connInfo.ConnectionID, i);
                            if (dir == 0)//DO
                            {
                                int val = SocketAPI.GetSwitchValue(connInfo.ConnectionID, i);
                                // The last argument is the DO flag of the RebelDevices.xml entry
                                // whose ID equals the row's DeviceModelID, or false when there is
                                // no such entry.
                                m_SwitchCtrl.AddDO(connInfo.ConnectionID, i, val, m_RebelDevices.ContainsKey(connInfo.DeviceModelID) ? m_RebelDevices[connInfo.DeviceModelID].DO : false);
                            }
                            else if (dir == 1)
                            {
                                int val = SocketAPI.GetSwitchValue(connInfo.ConnectionID, i);
                                m_SwitchCtrl.AddDI(i, val, m_RebelDevices.ContainsKey(connInfo.DeviceModelID) ? m_RebelDevices[connInfo.DeviceModelID].DI : false);
                            }
                        }

                    }
                }
            }
            // The tab headers show only when at least one switch was added. Otherwise they are
            // hidden and tab 0 is selected.
            if (m_SwitchCtrl.GetSwitchCount() > 0)
            {
                tabDataTest.HeaderVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tabDataTest.HeaderVisibility = System.Windows.Visibility.Hidden;
                tabDataTest.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// 添加提示信息
        /// </summary>
        /// <param name="msg"></param>
        private void AddTipInfo(string msg)
        {
            // Posts to the UI thread, so background threads can call it. Each line is prefixed
            // with the local time to the millisecond and a colon.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtTip.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": " + msg + "\r\n");
                txtTip.ScrollToEnd();
            }));
        }

        /// <summary>
        /// 清除Tip信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the tip log.
            txtTip.Text = "";
        }

        /// <summary>
        /// 显示关闭连接右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvConnected_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is rebuilt on each right-click and left null when nothing is selected, so
            // an empty selection opens no menu.
            dgvConnected.ContextMenu = null;
            if (dgvConnected.SelectedItems.Count > 0)
            {
                dgvConnected.ContextMenu = CreateConnectMenu();
            }
        }

        /// <summary>
        /// Builds a one-item menu whose CloseConnection entry runs item_Click. Each call makes a
        /// new MenuItem, so handlers do not pile up on a single item.
        /// </summary>
        private ContextMenu CreateConnectMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem item = new MenuItem();
            item.Header = MultiLanguageHelper.GetMultiLanguage("NetTestControl.CloseConnection", this);
            item.Click += new RoutedEventHandler(item_Click);
            menu.Items.Add(item);
            return menu;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            // The same closing steps as btnStopConnection_Click, reached from the grid's context
            // menu.
            if (dgvConnected.SelectedItems.Count > 0)
            {
                List<ConnectionInfo> conlist = new List<ConnectionInfo>();
                foreach (var item in dgvConnected.SelectedItems)
                {
                    var connInfo = item as ConnectionInfo;
                    if (connInfo != null)
                    {
                        conlist.Add(connInfo);
                    }
                }
                foreach (ConnectionInfo info in conlist)
                {
                    if (info.ConnectionType == ConnectedType.DLLAPI)
                    {
                        SocketAPI.CloseConnect(info.ConnectionID);
                    }
                    else
                    {
                        if (info.Sock != null && info.Sock != m_UDPSocket)
                        {
                            info.IsReceiveData = false;
                            info.Sock.Close();
                        }
                        lock (m_ConnectionInfoListLock)
                        {
                            ConnectionInfoList.Remove(info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 切换主动连接类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbResquestConnectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The local port applies only to UDP requests (index 0), where
            // btnRequestConnection_Click binds it.
            if (cmbResquestConnectionType.SelectedIndex == 0)
            {
                txtLocalPort.IsEnabled = true;
            }
            else
            {
                txtLocalPort.IsEnabled = false;
            }

        }

        /// <summary>
        /// Paints the auto-send check box white while it is enabled. On disable, ClearValue drops
        /// the local value so the style or inherited foreground applies again.
        /// </summary>
        private void cbAutoSend_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            if (cb != null)
            {
                if (cb.IsEnabled)
                {
                    cb.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    cb.ClearValue(CheckBox.ForegroundProperty);
                }
            }
        }

        /// <summary>
        /// CLR wrapper for SelectedEncodingProperty. WPF bindings set the dependency property
        /// directly, so logic added to this wrapper would not run for them.
        /// </summary>
        public int SelectedEncoding
        {
            get { return (int)GetValue(SelectedEncodingProperty); }
            set { SetValue(SelectedEncodingProperty, value); }
        }
    }
}

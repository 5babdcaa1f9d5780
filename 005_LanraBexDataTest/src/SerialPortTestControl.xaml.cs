/*
 * A WPF panel for testing a serial port. It lists COM ports, combining virtual ports reported by
 * the first server connection with the machine's own ports, and lets the user pick line settings
 * through bound dependency properties. It then opens a SerialPort with those settings and
 * exchanges raw bytes. Received bytes arrive on the port's worker thread, are marshalled to the
 * dispatcher into a shared, capped byte list, and a 200 ms timer drains that list into the receive
 * box. SendData is driven by the manual-send button or an auto-send timer, a 2 s timer rescans the
 * port list, and CloseSerialPort stops the port and all three timers.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Helper;
using LanraBex.Message;
using System.Windows.Media;

namespace LanraBex.DataTest
{
    /// <summary>
    /// SerialPortTestControl.xaml 的交互逻辑
    /// </summary>
    public partial class SerialPortTestControl : UserControl
    {
        /// <summary>
        /// Registered with a default of 0, and read and written only through the SelectedEncoding
        /// wrapper below.
        /// </summary>
        public static readonly DependencyProperty SelectedEncodingProperty =
           DependencyProperty.Register("SelectedEncoding", typeof(int), typeof(SerialPortTestControl), new PropertyMetadata(0));

        public int SelectedEncoding
        {
            get { return (int)GetValue(SelectedEncodingProperty); }
            set { SetValue(SelectedEncodingProperty, value); }
        }
        /// <summary>
        /// 添加com口列表属性
        /// </summary>
        public static readonly DependencyProperty ComListProperty =
              DependencyProperty.Register("ComList", typeof(List<string>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<string>()));

        /// <summary>
        /// 添加波特率列表属性
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty =
              DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 数据位列表属性
        /// </summary>
        public static readonly DependencyProperty DatabitListProperty =
              DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 校验位列表属性
        /// </summary>
        public static readonly DependencyProperty ParityListProperty =
              DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<Parity, string>>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<KeyValuePair<Parity, string>>()));

        /// <summary>
        /// 停止位列表属性
        /// </summary>
        public static readonly DependencyProperty StopbitListProperty =
              DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<StopBits, string>>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<KeyValuePair<StopBits, string>>()));

        /// <summary>
        /// 流控列表属性
        /// </summary>
        public static readonly DependencyProperty FlowCtrlListProperty =
              DependencyProperty.Register("FlowCtrlList", typeof(List<KeyValuePair<int, string>>), typeof(SerialPortTestControl), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 选择COM选项属性
        /// </summary>
        public static readonly DependencyProperty ComSelectedValueProperty =
              DependencyProperty.Register("ComSelectedValue", typeof(string), typeof(SerialPortTestControl), new UIPropertyMetadata("", new PropertyChangedCallback((obj, args) =>
                {
                    // WPF calls this callback only when the stored value actually changes, so
                    // setting the same port name twice does not notify subscribers.
                    if (obj != null)
                    {
                        if ((obj as SerialPortTestControl) != null)
                        {
                            // The handler field is read directly rather than through the event, so
                            // a control with no subscribers simply skips notification.
                            if ((obj as SerialPortTestControl).m_ComSelecteChangedHandler != null)
                            {
                                (obj as SerialPortTestControl).m_ComSelecteChangedHandler((obj as SerialPortTestControl).ComSelectedValue);
                            }
                        }
                    }
                })));

        /// <summary>
        /// 选择波特率属性
        /// </summary>
        public static readonly DependencyProperty BaudrateSelectedValueProperty =
              DependencyProperty.Register("BaudrateSelectedValue", typeof(int), typeof(SerialPortTestControl), new UIPropertyMetadata(9600));

        /// <summary>
        /// 选择数据位属性
        /// </summary>
        public static readonly DependencyProperty DatabitSelectedValueProperty =
              DependencyProperty.Register("DatabitSelectedValue", typeof(int), typeof(SerialPortTestControl), new UIPropertyMetadata(8));

        /// <summary>
        /// 选择校验位属性
        /// </summary>
        public static readonly DependencyProperty ParitySelectedValueProperty =
              DependencyProperty.Register("ParitySelectedValue", typeof(Parity), typeof(SerialPortTestControl), new UIPropertyMetadata(Parity.None));

        /// <summary>
        /// 选择停止位属性
        /// </summary>
        public static readonly DependencyProperty StopbitSelectedValueProperty =
              DependencyProperty.Register("StopbitSelectedValue", typeof(StopBits), typeof(SerialPortTestControl), new UIPropertyMetadata(StopBits.One));

        /// <summary>
        /// 选择流控属性
        /// </summary>
        public static readonly DependencyProperty FlowCtrlSelectedValueProperty =
              DependencyProperty.Register("FlowCtrlSelectedValue", typeof(int), typeof(SerialPortTestControl), new UIPropertyMetadata(0));

        /// <summary>
        /// 接收字节数属性
        /// </summary>
        public static readonly DependencyProperty RXCountProperty =
              DependencyProperty.Register("RXCount", typeof(int), typeof(SerialPortTestControl), new UIPropertyMetadata(0));

        /// <summary>
        /// 发送字节数属性
        /// </summary>
        public static readonly DependencyProperty TXCountProperty =
              DependencyProperty.Register("TXCount", typeof(int), typeof(SerialPortTestControl), new UIPropertyMetadata(0));

        /// <summary>
        /// 是否停止显示属性
        /// </summary>
        public static readonly DependencyProperty IsStopShowProperty =
              DependencyProperty.Register("IsStopShow", typeof(bool), typeof(SerialPortTestControl), new UIPropertyMetadata(false));

        /// <summary>
        /// 是否自动回车属性
        /// </summary>
        public static readonly DependencyProperty IsAutoEnterProperty =
              DependencyProperty.Register("IsAutoEnter", typeof(bool), typeof(SerialPortTestControl), new UIPropertyMetadata(false));

        /// <summary>
        /// 串口对象
        /// </summary>
        SerialPort m_SerialPort = new SerialPort();
        /// <summary>
        /// 自动发送数据数据定时器
        /// </summary>
        DispatcherTimer m_AutoSendDataTimer = new DispatcherTimer();
        /// <summary>
        /// 串口数据更新定时器（防止有待监测的COM丢失，需要隔一定时间从新监测）
        /// </summary>
        DispatcherTimer m_UpdateComTimer = new DispatcherTimer();
        /// <summary>
        /// 显示数据定时器
        /// </summary>
        DispatcherTimer m_ShowDataTimer = new DispatcherTimer();
        /// <summary>
        /// 接收数据标志
        /// </summary>
        bool m_IsReceivedData = false;
        /// <summary>
        /// 已接收字节数数组
        /// </summary>
        List<byte> m_ReceivedDataList = new List<byte>();
        /// <summary>
        /// 选择COM口改变事件
        /// </summary>
        public event Action<string> ComSelecteChanged
        {          
            // Lock-free add. It reads the current delegate, builds the combined delegate, and
            // swaps it in only if the field still holds the value that was read; otherwise it
            // retries with the newer value, so concurrent subscriptions are not lost.
            add
            {
                Action<string> current = this.m_ComSelecteChangedHandler;
                Action<string> original;
                do
                {
                    original = current;
                    Action<string> comb = (Action<string>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ComSelecteChangedHandler, comb, original);
                }
                while (current != original);
            }
            remove
            {
                // Mirror of add: Delegate.Remove yields null once the last handler is gone, and
                // the compare-exchange loop retries if another thread changed the field meanwhile.
                Action<string> current = this.m_ComSelecteChangedHandler;
                Action<string> original;
                do
                {
                    original = current;
                    Action<string> comb = (Action<string>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ComSelecteChangedHandler, comb, original);
                }
                while (current != original);
            }
        }
        /// <summary>
        /// Backing store for ComSelecteChanged; it is invoked from the ComSelectedValue
        /// property-changed callback.
        /// </summary>
        private Action<string> m_ComSelecteChangedHandler;
        /// <summary>
        /// 构造函数
        /// </summary>
        public SerialPortTestControl()
        {
            // InitializeComponent must run first because InitData touches txtSend, txtReceivedData
            // and the port list bindings created by the XAML.
            InitializeComponent();
            InitData("");
            this.Loaded += SerialPortTestControl_Loaded;
            Dictionary<int, string> kvlist = new Dictionary<int, string>();
            // Each CodingType value maps its integer to localized text from Services.GetText;
            // cmbCodingType then shows those texts.
            foreach (CodingType menu in Enum.GetValues(typeof(CodingType)))
            {
                kvlist.Add((int)menu, Services.GetText(menu));
            }
            cmbCodingType.ItemsSource = kvlist;
        }
        /// <summary>
        /// 以串口名为参数的构造函数
        /// </summary>
        /// <param name="selectedComName"></param>
        public SerialPortTestControl(string selectedComName)
        {
            InitializeComponent();
            // A non-empty name opens that port automatically once the scanned list contains it;
            // see InitData.
            InitData(selectedComName);
            this.Loaded += SerialPortTestControl_Loaded;
        }
        /// <summary>
        /// 加载事件
        /// </summary>
        void SerialPortTestControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this a one-time setup, so reloading the control (for example
            // moving it in the visual tree) does not attach duplicate Tick handlers.
            this.Loaded -= SerialPortTestControl_Loaded;
            // No interval is set here; cbAutoSend_Checked sets it from the time box before
            // starting.
            this.m_AutoSendDataTimer = new DispatcherTimer();
            this.m_AutoSendDataTimer.Tick += new EventHandler(this.m_AutoSendDataTimer_Tick);

            this.m_UpdateComTimer = new DispatcherTimer();
            // The list is rescanned every 2 seconds so ports that appear or vanish are picked up
            // without user action.
            this.m_UpdateComTimer.Interval = TimeSpan.FromSeconds(2.0);
            this.m_UpdateComTimer.Tick += new EventHandler(this.m_UpdateComTimer_Tick);
            this.m_UpdateComTimer.Start();
        }
        /// <summary>
        /// 串口数据更新定时器（防止有待监测的COM丢失，需要隔一定时间从新监测）
        /// </summary>
        void m_UpdateComTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first means no further tick fires while a scan is pending; the timer is
            // restarted only after the new list has been delivered, so scans never overlap.
            m_UpdateComTimer.Stop();

            //下拉控件弹出时不去添加或删除节点，否则弹出选项框会关闭。
            if (cmbCom.IsEnabled && !cmbCom.IsDropDownOpen)
            {
                InitComList(new Action<List<string>>(lst =>
                {
                    this.ComList = lst;
                    m_UpdateComTimer.Start();
                }));
            }
            else
            {
                m_UpdateComTimer.Start();
            }
        }
        /// <summary>
        /// 自动发送数据定时器
        /// </summary>
        void m_AutoSendDataTimer_Tick(object sender, EventArgs e)
        {
            // Stop and restart around the send so a slow Write cannot let ticks pile up; the next
            // send is one full interval after this one finishes.
            m_AutoSendDataTimer.Stop();
            SendData();
            m_AutoSendDataTimer.Start();
        }
        /// <summary>
        /// 获取或设置com口列表属性
        /// </summary>
        public List<string> ComList
        {
            // Replaced as a whole list by InitComList callbacks; items are never edited in place.
            get { return (List<string>)GetValue(ComListProperty); }
            set { SetValue(ComListProperty, value); }
        }
        /// <summary>
        /// 获取或设置波特率列表属性
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }
        /// <summary>
        /// 获取或设置数据位列表属性
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }
        /// <summary>
        /// 获取或设置校验位列表属性
        /// </summary>
        public List<KeyValuePair<Parity, string>> ParityList
        {
            get { return (List<KeyValuePair<Parity, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }
        /// <summary>
        /// 获取或设置停止位列表属性
        /// </summary>
        public List<KeyValuePair<StopBits, string>> StopbitList
        {
            get { return (List<KeyValuePair<StopBits, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }
        /// <summary>
        /// 获取或设置流控列表属性
        /// </summary>
        public List<KeyValuePair<int, string>> FlowCtrlList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowCtrlListProperty); }
            set { SetValue(FlowCtrlListProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择COM口的值
        /// </summary>
        public string ComSelectedValue
        {
            get { return (string)GetValue(ComSelectedValueProperty); }
            set { SetValue(ComSelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择波特率的值
        /// </summary>
        public int BaudrateSelectedValue
        {
            get { return (int)GetValue(BaudrateSelectedValueProperty); }
            set { SetValue(BaudrateSelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择数据位的值
        /// </summary>
        public int DatabitSelectedValue
        {
            get { return (int)GetValue(DatabitSelectedValueProperty); }
            set { SetValue(DatabitSelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择校验位的值
        /// </summary>
        public Parity ParitySelectedValue
        {
            get { return (Parity)GetValue(ParitySelectedValueProperty); }
            set { SetValue(ParitySelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择停止位的值
        /// </summary>
        public StopBits StopbitSelectedValue
        {
            get { return (StopBits)GetValue(StopbitSelectedValueProperty); }
            set { SetValue(StopbitSelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已选择流控的值
        /// </summary>
        public int FlowCtrlSelectedValue
        {
            get { return (int)GetValue(FlowCtrlSelectedValueProperty); }
            set { SetValue(FlowCtrlSelectedValueProperty, value); }
        }
        /// <summary>
        /// 获取或设置已接收字节数的值
        /// </summary>
        public int RXCount
        {
            get { return (int)GetValue(RXCountProperty); }
            set { SetValue(RXCountProperty, value); }
        }
        /// <summary>
        /// 获取或设置已发送字节数的值
        /// </summary>
        public int TXCount
        {
            get { return (int)GetValue(TXCountProperty); }
            set { SetValue(TXCountProperty, value); }
        }
        /// <summary>
        /// 获取或设置是否停止显示
        /// </summary>
        public bool IsStopShow
        {
            get { return (bool)GetValue(IsStopShowProperty); }
            set { SetValue(IsStopShowProperty, value); }
        }

        /// <summary>
        /// 是否自动回车
        /// </summary>
        public bool IsAutoEnter
        {
            get { return (bool)GetValue(IsAutoEnterProperty); }
            set { SetValue(IsAutoEnterProperty, value); }
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        void InitData(string selectedComName = "")
        {
            // txtSend reads one line of input and txtReceivedData shows many lines, per the
            // existing notes; SetUndo is a helper on these boxes.
            this.txtSend.SetUndo(1); //设置发送框（单独一行）
            this.txtReceivedData.SetUndo(0); //设置接收框（多行）

            //监测COM口
            InitComList(new Action<List<string>>(lst =>
            {
                this.ComList = lst;
                // Auto-open happens only when the requested name is among the scanned ports;
                // btnOpenSerialPort_Click still also requires cmbCom to have a selection,
                // otherwise it shows the prompt and returns.
                if (!string.IsNullOrEmpty(selectedComName) && ComList.Contains(selectedComName))
                {
                    this.ComSelectedValue = selectedComName;
                    this.btnOpenSerialPort_Click(null, null);
                }
            }));

            //获取波特率列表
            this.BaudrateList = InitBaudrateList();
            //获取数据位列表
            this.DatabitList = InitDatabitList();
            //获取校验位列表
            this.ParityList = InitParityList();
            //获取停止位列表
            this.StopbitList = InitStopbitList();
            //获取流控位列表
            this.FlowCtrlList = InitFlowCtrlList();
        }

        /// <summary>
        /// 初始化COM口列表
        /// </summary>
        public virtual void InitComList(Action<List<string>> action)
        {
            // Virtual ports are gathered first, then local ones; the callback always receives a
            // list, empty if neither source yields anything.
            GetCreatedVirtualSerialPort(comlist =>
            {
                List<string> lstCom = new List<string>();

                //虚拟com加入
                if (comlist != null && comlist.Count > 0)
                {
                    foreach (int port in comlist)
                    {
                        // Virtual entries are numbers, so each becomes "COM" + number; the
                        // Contains check drops repeats, such as a number reported twice.
                        if (!lstCom.Contains("COM" + port))
                        {
                            lstCom.Add("COM" + port);
                        }
                    }
                }

                //本地com口加入
                foreach (string s in SerialPort.GetPortNames())
                {
                    // A local port already reported as virtual is not added again, so each name
                    // appears once.
                    if (!lstCom.Contains(s))
                    {
                        lstCom.Add(s);
                    }
                }
                //com口排序
                lstCom.Sort(LanraBexSort);

                if (action != null)
                {
                    action(lstCom);
                }
            });
        }
        /// <summary>
        /// Asks the first server connection for its serial-port table and passes the port numbers
        /// whose status is SerialPortFindIndex or SerialPortLookingIndex to the callback. Without a
        /// connection, or on any exception, the callback gets an empty list, so the local ports
        /// still get listed.
        /// </summary>
        public void GetCreatedVirtualSerialPort(Action<List<int>> action)
        {
            try
            {
                // Only the first entry of GetServerCommunitions is queried; an empty collection or
                // a null first entry skips the request.
                if (ServerCommunicationManager.Singleton.GetServerCommunitions().Count > 0 && ServerCommunicationManager.Singleton.GetServerCommunitions()[0] != null)
                {
                    LanraBexMessageBag sendmsg = new LanraBexMessageBag((uint)MessageType.GetClientSerialPortInfo);
                    var itcp = ServerCommunicationManager.Singleton.GetServerCommunitions()[0];
                    itcp.SendMessageBag(sendmsg, (comm, rndMsg, sndMsg) =>
                    {
                        List<int> vcomlist = new List<int>();
                        // A non-OK response leaves vcomlist empty but still invokes the callback,
                        // so the port scan always completes.
                        if (rndMsg.Head.ErrorCode == ResponseResult.OK)
                        {
                            // Each element of MessageData is unboxed as KeyValuePair<int,int>: Key
                            // is the port number, Value its status code.
                            foreach (KeyValuePair<int, int> lanrabex in (List<object>)rndMsg.MessageData)
                            {
                                if (lanrabex.Value == (int)ValueType.SerialPortFindIndex
                                    || lanrabex.Value == (int)ValueType.SerialPortLookingIndex)
                                {
                                    vcomlist.Add(lanrabex.Key);
                                }
                            }
                        }

                        if (action != null)
                        {
                            action(vcomlist);
                        }
                    }, 100000);
                }
                else
                {
                    if (action != null)
                    {
                        action(new List<int>());
                    }
                }
            }
            catch
            {
                if (action != null)
                {
                    action(new List<int>());
                }
            }
        }
        /// <summary>
        /// 初始化波特率列表
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitBaudrateList()
        {
            // Keys are the numeric rates bound to BaudrateSelectedValue; values are the display
            // text.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(300,"300"),
                new KeyValuePair<int, string>(600,"600"),
                new KeyValuePair<int, string>(1200,"1200"),
                new KeyValuePair<int, string>(2400,"2400"),
                new KeyValuePair<int, string>(4800,"4800"),
                new KeyValuePair<int, string>(9600,"9600"),
                new KeyValuePair<int, string>(19200,"19200"),
                new KeyValuePair<int, string>(28800,"28800"),
                new KeyValuePair<int, string>(38400,"38400"),
                new KeyValuePair<int, string>(57600,"57600"),
                new KeyValuePair<int, string>(115200,"115200"),
                new KeyValuePair<int, string>(128000,"128000"),
                new KeyValuePair<int, string>(230400,"230400"),
                new KeyValuePair<int, string>(256000,"256000"),
                new KeyValuePair<int, string>(460800,"460800"),
                new KeyValuePair<int, string>(921600,"921600")
            };
        }

        /// <summary>
        /// 初始化数据位列表
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitDatabitList()
        {
            // Offered data bits are 6, 7 and 8; the key feeds DatabitSelectedValue and then the
            // SerialPort constructor.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(6,"6"),
                new KeyValuePair<int, string>(7,"7"),
                new KeyValuePair<int, string>(8,"8")
            };
        }

        /// <summary>
        /// 初始化校验位列表
        /// </summary>
        public virtual List<KeyValuePair<Parity, string>> InitParityList()
        {
            // Display texts come from the multi-language resources, so they follow the current UI
            // language at the time the list is built.
            return new List<KeyValuePair<Parity, string>>()
            {
                new KeyValuePair<Parity, string>(Parity.None,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<Parity, string>(Parity.Odd,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<Parity, string>(Parity.Even,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
                new KeyValuePair<Parity, string>(Parity.Mark,MultiLanguageHelper.GetMultiLanguage("Common.Mark")),
                new KeyValuePair<Parity, string>(Parity.Space,MultiLanguageHelper.GetMultiLanguage("Common.Spaces"))
            };
        }

        /// <summary>
        /// 初始化停止位列表
        /// </summary>
        public virtual List<KeyValuePair<StopBits, string>> InitStopbitList()
        {
            // The StopBits enum is used as key so the selection passes straight to the SerialPort
            // constructor.
            return new List<KeyValuePair<StopBits, string>>() 
            {
                new KeyValuePair<StopBits, string>(StopBits.One,"1"),
                new KeyValuePair<StopBits, string>(StopBits.OnePointFive,"1.5"),
                new KeyValuePair<StopBits, string>(StopBits.Two,"2")
            };
        }

        /// <summary>
        /// 初始化流控列表
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitFlowCtrlList()
        {
            // Keys 0, 1 and 2 are the codes btnOpenSerialPort_Click maps to Handshake.None,
            // RequestToSend and XOnXOff.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0,MultiLanguageHelper.GetMultiLanguage("Common.NoFlowCtrl")),
                new KeyValuePair<int,string>(1,"RTS / CTS"),
                new KeyValuePair<int,string>(2,"XON / XOFF")
            };
        }

        /// <summary>
        /// 关闭SerialPort
        /// </summary>
        public void CloseSerialPort()
        {
            // Stops reception and every timer, including the port rescan; all errors are
            // swallowed, so it can be called during teardown.
            try
            {
                m_IsReceivedData = false;
                // Close and Dispose run only if the port is open; a never-opened port is left as
                // it is.
                if (m_SerialPort.IsOpen == true)
                {
                    m_SerialPort.Close();
                    m_SerialPort.Dispose();
                }
                m_AutoSendDataTimer.Stop();
                m_UpdateComTimer.Stop();
                m_ShowDataTimer.Stop();
            }
            catch { }
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        private void btnOpenSerialPort_Click(object sender, RoutedEventArgs e)
        {
            // Both the bound name and an actual combo selection are needed; a stale name with no
            // selected item is rejected.
            if (string.IsNullOrEmpty(this.ComSelectedValue) || cmbCom.SelectedIndex < 0)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("SerialPortTestControl.PlsSelectOpenCom", this));
                return;
            }

            try
            {
                // A new SerialPort is built on every open. Flow control is applied from
                // FlowCtrlSelectedValue before the port is opened.
                m_SerialPort = new SerialPort(ComSelectedValue, BaudrateSelectedValue, ParitySelectedValue, DatabitSelectedValue, StopbitSelectedValue);
                // 1 selects RTS/CTS, 2 selects XON/XOFF, and any other value, including 0, gives
                // no handshaking.
                m_SerialPort.Handshake = FlowCtrlSelectedValue == 1 ? Handshake.RequestToSend : (FlowCtrlSelectedValue == 2 ? Handshake.XOnXOff : Handshake.None);

                // The handler is attached to this new instance; earlier instances were closed, so
                // their handlers no longer receive data.
                m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);

                // Open throws for a busy or missing port; the catch shows the message and skips
                // all the button and combo changes below, so the UI stays in the closed state.
                m_SerialPort.Open();

                m_IsReceivedData = true;

                // A fresh display timer is created on each open, replacing the one stopped at the
                // last close.
                this.m_ShowDataTimer = new DispatcherTimer();
                this.m_ShowDataTimer.Interval = TimeSpan.FromMilliseconds(200.0);
                this.m_ShowDataTimer.Tick += new EventHandler(this.m_ShowDataTimer_Tick);
                this.m_ShowDataTimer.Start();

                // While open, the line settings are locked and the send controls unlocked; the
                // close handler restores the opposite state.
                this.btnOpenSerialPort.IsEnabled = false;
                this.btnCloseSerialPort.IsEnabled = true;
                this.cmbBaudrate.IsEnabled = false;
                this.cmbCom.IsEnabled = false;
                this.cmbDatabit.IsEnabled = false;
                this.cmbFlowCtrl.IsEnabled = false;
                this.cmbParity.IsEnabled = false;
                this.cmbStopbit.IsEnabled = false;
                this.cbAutoSend.IsEnabled = true;
                this.txtTimeSpan.IsEnabled = true;
                this.btnManualSend.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("SerialPortTestControl.OpenComFail", this) + ex.Message);
            }
        }

        /// <summary>
        /// 显示定时器
        /// </summary>
        void m_ShowDataTimer_Tick(object sender, EventArgs e)
        {
            // Same stop/start pattern as the other timers: each drain finishes before the next 200
            // ms wait starts.
            m_ShowDataTimer.Stop();
            ShowReceivedData();
            m_ShowDataTimer.Start();
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        private void btnCloseSerialPort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close and Dispose run without an IsOpen check; any exception is reported through
                // the localized close-failure message and leaves the controls unchanged.
                m_IsReceivedData = false;
                m_SerialPort.Close();
                m_SerialPort.Dispose();

                //显示定时器
                m_ShowDataTimer.Stop();

                this.btnOpenSerialPort.IsEnabled = true;
                this.btnCloseSerialPort.IsEnabled = false;
                this.cmbBaudrate.IsEnabled = true;
                this.cmbCom.IsEnabled = true;
                this.cmbDatabit.IsEnabled = true;
                this.cmbFlowCtrl.IsEnabled = true;
                this.cmbParity.IsEnabled = true;
                this.cmbStopbit.IsEnabled = true;
                this.cbAutoSend.IsEnabled = false;
                this.txtTimeSpan.IsEnabled = false;
                this.btnManualSend.IsEnabled = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("SerialPortTestControl.CloseComFail", this) + ex.Message);
            }
        }

        /// <summary>
        /// 接收串口数据事件
        /// </summary>
        void m_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Runs on the SerialPort event thread. It reads up to ReadBufferSize bytes of
                // whatever is buffered, and Read returns how many it actually took.
                byte[] recBuf = new byte[this.m_SerialPort.ReadBufferSize];
                int len = this.m_SerialPort.Read(recBuf, 0, recBuf.Length);
                byte[] tempBuf = new byte[len];
                // The exact-length copy keeps the large scratch buffer out of the queued delegate
                // and out of the shared list.
                Array.Copy(recBuf, 0, tempBuf, 0, len);
                // The rest runs on the UI thread because IsStopShow and RXCount are dependency
                // properties, which can only be read and written there.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsStopShow == false)
                    {
                        // The lock pairs with the one in ShowReceivedData so a drain never sees a
                        // half-appended chunk.
                        lock (m_ReceivedDataList)
                        {
                            m_ReceivedDataList.AddRange(tempBuf.ToList());
                            //限制接收字节数为100k
                            var maxLen = 102400;//数组长度大于100k执行清理
                            if (m_ReceivedDataList.Count > maxLen)
                            {
                                // Oldest bytes are dropped and the newest 102400 kept: with 102500
                                // queued, the first 100 are removed.
                                m_ReceivedDataList.RemoveRange(0, m_ReceivedDataList.Count - maxLen);
                            }
                        }
                    }
                    // RXCount counts every byte read, even while display is stopped and the bytes
                    // are discarded.
                    RXCount += len;
                }));
            }
            catch (Exception ex)
            {
                // AddTipInfo marshals to the dispatcher itself, so it is safe to call from this
                // worker thread.
                AddTipInfo(MultiLanguageHelper.GetMultiLanguage("SerialPortTestControl.ReceiveDataError", this) + ex.Message);
            }
        }

        /// <summary>
        /// 显示已收到数据
        /// </summary>
        void ShowReceivedData()
        {
            byte[] buf = new byte[0];
            // Copy-and-clear under the lock hands the whole backlog to this tick at once, and new
            // bytes go into the emptied list.
            lock (m_ReceivedDataList)
            {
                buf = m_ReceivedDataList.ToArray();
                m_ReceivedDataList.Clear();
            }
            if (buf.Length > 0)
            {
                if (IsStopShow == false)
                {
                    // The drained bytes are appended through AppendHexText; when IsAutoEnter is
                    // on, each 200 ms batch ends with a line break.
                    txtReceivedData.AppendHexText(buf, buf.Length);
                    if (IsAutoEnter)
                    {
                        txtReceivedData.AppendEnter();
                    }
                    // Auto-scroll is skipped while the left mouse button is down, so a user
                    // dragging the scrollbar or selecting text is not pulled to the bottom.
                    if (Mouse.LeftButton != MouseButtonState.Pressed)
                    {
                        txtReceivedData.ScrollToEnd();
                    }
                }
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        void SendData()
        {
            try
            {
                // GetHexData turns the send box text into bytes; nothing is sent, and TXCount is
                // unchanged, when it yields no bytes or the port is closed.
                byte[] senddata = txtSend.GetHexData();
                if (senddata != null && senddata.Length > 0 && m_SerialPort.IsOpen)
                {
                    if (senddata != null && senddata.Length > 0)
                    {
                        //串口发送超时时间=数据长度*10/波特率*1000+100，添加100是为兼容虚拟仿真软件并且不影响物理串口收发。
                        m_SerialPort.WriteTimeout = Convert.ToInt32(senddata.Length / (m_SerialPort.BaudRate / 10000.0)) + 100;
                        m_SerialPort.Write(senddata, 0, senddata.Length);
                    }
                    // TXCount grows only after Write returns, so a timed-out or failed send is not
                    // counted.
                    TXCount += senddata.Length;
                }
            }
            catch (TimeoutException ex)
            {
                // Timeouts get their own log line with the port name before the message goes to
                // the tip box; other errors only reach the tip box.
                TestHelper.WriteLog(string.Format("串口测试写数据超时，串口号为:{0}", m_SerialPort.PortName.ToString()));
                AddTipInfo(ex.Message);
            }
            catch (Exception ex)
            {
                AddTipInfo(MultiLanguageHelper.GetMultiLanguage("SerialPortTestControl.SendDataError", this) + ex.Message);
            }
        }

        /// <summary>
        /// 手动发送
        /// </summary>
        private void btnManualSend_Click(object sender, RoutedEventArgs e)
        {
            SendData();
        }

        /// <summary>
        /// 清除计数
        /// </summary>
        private void btnClearCount_Click(object sender, RoutedEventArgs e)
        {
            // Only the counters are reset; the receive box and queued bytes are untouched.
            RXCount = 0;
            TXCount = 0;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        private void btnClearData_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shown text only; bytes still queued in m_ReceivedDataList appear on the
            // next display tick.
            this.txtReceivedData.Text = "";
        }

        /// <summary>
        /// 自动发送选中
        /// </summary>
        private void cbAutoSend_Checked(object sender, RoutedEventArgs e)
        {
            
            // An empty box falls back to 500 ms and writes that value back so the user sees it;
            // any other text must parse as an integer for Convert.ToInt32.
            if (txtTimeSpan.Value.Trim() == "")
            {
                this.txtTimeSpan.Value = "500";
            }
            m_AutoSendDataTimer.Interval = TimeSpan.FromMilliseconds(Convert.ToInt32(txtTimeSpan.Value.Trim()));
            // Checking again while running resets the interval to the current box value.
            m_AutoSendDataTimer.Start();
        }

        /// <summary>
        /// 自动发送取消
        /// </summary>
        private void cbAutoSend_Unchecked(object sender, RoutedEventArgs e)
        {
            // Sends already finished are kept; only future ticks stop.
            m_AutoSendDataTimer.Stop();
        }

        /// <summary>
        /// COM排序
        /// </summary>
        static int LanraBexSort(string A, string B)
        {
            // Comparator for List.Sort: it returns a negative, zero or positive value. Length
            // decides first, and only names of equal length fall back to string comparison, e.g.
            // "COM9" before "COM10" because 4 < 5.
            if (A.Length != B.Length)
            {
                return A.Length.CompareTo(B.Length); ;
            }
            else
            {
                return A.CompareTo(B);
            }
        }

        void AddTipInfo(string msg)
        {
            // BeginInvoke queues the write on the UI thread, so this can be called from the serial
            // event thread; each line is prefixed with a millisecond timestamp.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtTip.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ":" + msg + "\r\n");
                txtTip.ScrollToEnd();
            }));
        }

        /// <summary>
        /// 清除提示
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clears the tip box only; the log written by TestHelper.WriteLog is not affected.
            txtTip.Text = "";
        }

        private void cbAutoSend_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // An enabled checkbox gets white text; when it is disabled, ClearValue drops the local
            // brush so the style's or inherited foreground applies again.
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                if (checkbox.IsEnabled)
                {
                    checkbox.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    checkbox.ClearValue(CheckBox.ForegroundProperty);
                }
            }
        }
    }
}

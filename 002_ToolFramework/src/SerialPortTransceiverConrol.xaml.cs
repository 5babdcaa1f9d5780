/*
 * Provides a WPF panel for sending and receiving serial data through an ITransceiver, with record
 * display, byte counters, auto-send and helper tool windows. Text typed in txtInput is parsed as
 * ASCII or hex, optionally given a CRC, and handed to Transceiver.Send. The transceiver reports
 * traffic back through the IController methods Send, Receive and Log, which queue work on the
 * dispatcher. That work formats entries and passes them to every IRecorder in m_RecorderList: the
 * on-screen txtRecord and an optional file recorder. The constructor taking a FrameworkWindow
 * builds Config, the recorder list and the timer; the parameterless one only loads the XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Collections.ObjectModel;
using WelneTro.Utility.MultiLanguage;
using WelneTro;
using LanraBex.Windows.Controls.Editor;

namespace Tool.Framework
{
    /// <summary>
    /// SerialPortTransceiverConrol.xaml 的交互逻辑
    /// </summary>
    public partial class SerialPortTransceiverConrol : UserControl, IController
    {
        /// <summary>
        /// 发送的文字在接收区时显示的字体颜色画刷
        /// </summary>
        public Brush SenderBrush
        {
            get { return (Brush)GetValue(SenderBrushProperty); }
            set { SetValue(SenderBrushProperty, value); }
        }
        /// <summary>
        /// Default green brush for sent data; AddSendRecord passes it to the recorders so sent
        /// entries can be told apart from received ones.
        /// </summary>
        public static readonly DependencyProperty SenderBrushProperty =
            DependencyProperty.Register("SenderBrush", typeof(Brush),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(new SolidColorBrush(Colors.Green)));

        /// <summary>
        /// 接收到的文字显示的字体颜色画刷
        /// </summary>
        public Brush ReceiverBrush
        {
            get { return (Brush)GetValue(ReceiverBrushProperty); }
            set { SetValue(ReceiverBrushProperty, value); }
        }
        /// <summary>
        /// Default blue brush for received data, passed to the recorders by AddReceiveRecord.
        /// </summary>
        public static readonly DependencyProperty ReceiverBrushProperty =
            DependencyProperty.Register("ReceiverBrush", typeof(Brush),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(new SolidColorBrush(Colors.Blue)));


        /// <summary>
        /// 保存的配置
        /// </summary>
        public DConfig Config
        {
            get { return (DConfig)GetValue(ConfigProperty); }
            // The setter is private and used only in the constructor, which subscribes
            // Singleton_PropertyChanged to that one instance; replacing it would leave the handler
            // attached to the old object.
            private set { SetValue(ConfigProperty, value); }
        }

        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(DConfig),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 发送的字节计数
        /// </summary>
        public int TxCounter
        {
            get { return (int)GetValue(TxCounterProperty); }
            // Raised by AddSendRecord by the byte count of each reported send, including the
            // appended CRC bytes. btnClearCount_Click and btnClearSendCounter_Click reset it to 0.
            set { SetValue(TxCounterProperty, value); }
        }

        public static readonly DependencyProperty TxCounterProperty =
            DependencyProperty.Register("TxCounter", typeof(int),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(0));

        /// <summary>
        /// 接收的字节计数
        /// </summary>
        public int RxCounter
        {
            get { return (int)GetValue(RxCounterProperty); }
            // Raised by AddReceiveRecord by the byte count of each received block. Blocks dropped
            // while receiving is paused are not counted. btnClearCount_Click and
            // btnClearReceiveCounter_Click reset it to 0.
            set { SetValue(RxCounterProperty, value); }
        }

        public static readonly DependencyProperty RxCounterProperty =
            DependencyProperty.Register("RxCounter", typeof(int),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(0));

        /// <summary>
        /// 记录文件所在的路径
        /// </summary>
        public string LogFile
        {
            get { return (string)GetValue(LogFileProperty); }
            // Set by AddFileRecorder and cleared to "" by RemoveFileRecorder, so a non-empty value
            // means a file recorder is active. OpenLogFile_Click does nothing while it is empty.
            set { SetValue(LogFileProperty, value); }
        }

        public static readonly DependencyProperty LogFileProperty =
            DependencyProperty.Register("LogFile", typeof(string),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(""));

        /// <summary>
        /// 发送方式的列表列表
        /// </summary>
        public List<KeyValuePair<SendMode, string>> SendModeList
        {
            get { return (List<KeyValuePair<SendMode, string>>)GetValue(SendModeListProperty); }
            // Filled by InitSelection with the two Enter and CtrlEnter entries; each key is paired
            // with its display text.
            set { SetValue(SendModeListProperty, value); }
        }

        public static readonly DependencyProperty SendModeListProperty =
            DependencyProperty.Register("SendModeList", typeof(List<KeyValuePair<SendMode, string>>),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 帮助文字
        /// </summary>
        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            // Loaded by InitOthers from the language resources.
            set { SetValue(HelpTextProperty, value); }
        }

        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(""));

        /// <summary>
        /// 登记图片
        /// </summary>
        public BitmapImage CSImage
        {
            get { return (BitmapImage)GetValue(CSImageProperty); }
            // Like TagImage, TMallImage and LogoImage, loaded by InitOthers from the Images folder
            // under the application base directory; stays null if loading fails.
            set { SetValue(CSImageProperty, value); }
        }

        public static readonly DependencyProperty CSImageProperty =
            DependencyProperty.Register("CSImage", typeof(BitmapImage),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 标签图片
        /// </summary>
        public BitmapImage TagImage
        {
            get { return (BitmapImage)GetValue(TagImageProperty); }
            set { SetValue(TagImageProperty, value); }
        }

        public static readonly DependencyProperty TagImageProperty =
            DependencyProperty.Register("TagImage", typeof(BitmapImage),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 工具窗口弹出的目标位置
        /// </summary>
        public UIElement ToolPopupPlaceTarget
        {
            get { return (UIElement)GetValue(ToolPopupPlaceTargetProperty); }
            // Updated to the clicked element by m_MainWindow_ToolSysBtnClick and btnTools_Checked.
            set { SetValue(ToolPopupPlaceTargetProperty, value); }
        }

        public static readonly DependencyProperty ToolPopupPlaceTargetProperty =
            DependencyProperty.Register("ToolPopupPlaceTarget", typeof(UIElement),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 天猫图片
        /// </summary>
        public BitmapImage TMallImage
        {
            get { return (BitmapImage)GetValue(TMallImageProperty); }
            set { SetValue(TMallImageProperty, value); }
        }

        public static readonly DependencyProperty TMallImageProperty =
            DependencyProperty.Register("TMallImage", typeof(BitmapImage),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// 做Logo用的图片
        /// </summary>
        public BitmapImage LogoImage
        {
            get { return (BitmapImage)GetValue(LogoImageProperty); }
            set { SetValue(LogoImageProperty, value); }
        }

        public static readonly DependencyProperty LogoImageProperty =
            DependencyProperty.Register("LogoImage", typeof(BitmapImage),
            typeof(SerialPortTransceiverConrol), new UIPropertyMetadata(null));

        /// <summary>
        /// Never assigned in this class; callers must set it. While it is null, Send and
        /// SendMessage return without sending or logging anything.
        /// </summary>
        public ITransceiver Transceiver
        {
            get { return m_Transceiver; }
            set { m_Transceiver = value; }
        }

        /// <summary>
        /// Null when the parameterless constructor is used; the topmost handlers check for that,
        /// and CreateToolWindow uses it as the owner.
        /// </summary>
        private FrameworkWindow m_MainWindow;

        /// <summary>
        /// 自动发送定时器
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_AutoSendTimer;

        /// <summary>
        /// Backing field for IsAutoSend; it is separate from Config.IsAutoSend, which selects the
        /// mode, while this flag says whether the timer is running.
        /// </summary>
        private bool m_IsAutoSend = false;
        /// <summary>
        /// Starts true, so incoming data is shown until the user pauses receiving.
        /// </summary>
        private bool m_IsReceive = true;

        /// <summary>
        /// txtRecord is added first and stays in the list; AddFileRecorder and RemoveFileRecorder
        /// add and remove the single file recorder after it.
        /// </summary>
        private List<IRecorder> m_RecorderList;

        /// <summary>
        /// 文件记录器
        /// </summary>
        private FileRecorder m_FileRecorder;

        /// <summary>
        /// 接收器
        /// </summary>
        private ITransceiver m_Transceiver;

        /// <summary>
        /// Flag of the last data entry written; AddRecord compares against it to decide between a
        /// new header entry and appending to the previous one. AddLog resets it to "".
        /// </summary>
        private string m_RecordFlag = "";

        /// <summary>
        /// Loads only the XAML. Config, m_RecorderList and m_AutoSendTimer stay null, and no window
        /// events are hooked.
        /// </summary>
        public SerialPortTransceiverConrol()
        {
            InitializeComponent();
        }

        public SerialPortTransceiverConrol(FrameworkWindow mainWindow)
        {
            m_MainWindow = mainWindow;
            if (m_MainWindow != null)
            {
                // Removing the handler before adding it keeps window_Closed from being attached
                // twice to the same window's Closed event.
                m_MainWindow.Closed -= window_Closed;
                m_MainWindow.Closed += window_Closed;
                m_MainWindow.ToolSysBtnClick += m_MainWindow_ToolSysBtnClick;
            }

            // Config is created before InitializeComponent, so it exists by the time the XAML
            // elements are built.
            Config = new Tool.Framework.DConfig();
            InitializeComponent();

            InitSelection();
            InitOthers();

            m_RecorderList = new List<IRecorder>();
            // txtRecord is an IRecorder, so on-screen output uses the same path as file output.
            m_RecorderList.Add(txtRecord);

            m_AutoSendTimer = new System.Windows.Threading.DispatcherTimer();
            // The interval is set only when IsAutoSend is switched on, not here.
            m_AutoSendTimer.Tick += m_AutoSendTimer_Tick;

            // Later changes to Config reach Singleton_PropertyChanged; the values present at load
            // time are applied in window_Loaded.
            Config.PropertyChanged += Singleton_PropertyChanged;

            // Registering with handledEventsToo set to true makes the popup close even when an
            // element inside it has already marked the mouse-down as handled.
            popSendMode.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(popSendMode_MouseLeftButtonDown), true);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // PropertyChanged fires only on later changes, so the Process calls push the current
            // Config values into button labels and enabled states once.
            OtherInit();
            Singleton_PropertyChanged(null, null);
            ProcessAutoScroll();
            ProcessTopmost();
            ProcessAutoSend();
        }

        private void OtherInit()
        {
        }

        /// <summary>
        /// 组件属性更改的事件处理
        /// </summary>
        private void Singleton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is ignored.
            if (e != null)
            {
                // Only IsAutoSend, IsAutoScroll and IsTopMost trigger work. The other listed
                // names, and any unlisted name, leave the UI unchanged because those settings are
                // read from Config at the moment data is sent or recorded.
                switch (e.PropertyName)
                {
                    case "IsAutoSend":
                        ProcessAutoSend();
                        break;
                    case "IsSendASCII":
                    case "IsSendHex":
                    case "IsReceiveASCII":
                    case "IsReceiveHex":
                    case "IsAutoNewLine":
                    case "IsShowDateTime":
                    case "IsShowSend":
                    case "IsAutoCRC":
                    case "IsCRC16":
                    case "IsCRC32":
                    case "SendMode":
                        break;
                    case "IsAutoScroll":
                        ProcessAutoScroll();
                        break;
                    case "IsTopMost":
                        ProcessTopmost();
                        break;
                }
            }
        }

        private void ProcessAutoSend()
        {
            // In auto-send mode the button shows the start label and the interval panel is
            // enabled; otherwise it is a one-shot send button with the interval panel disabled.
            // btnSend_Click branches on the same flag.
            if (Config.IsAutoSend)
            {
                btnSend.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.StartSend", this);
                spSendInterval.IsEnabled = true;
            }
            else
            {
                btnSend.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.Send", this);
                spSendInterval.IsEnabled = false;
            }
        }

        private void ProcessAutoScroll()
        {
            string content;
            if (Config.IsAutoScroll)
            {
                content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.StopAutoRoll", this);
            }
            else
            {
                content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.AutoRoll", this);
            }
        }

        private void ProcessTopmost()
        {
            string content;
            if (Config.IsTopMost)
            {
                content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.StopKeepFront", this);
            }
            else
            {
                content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.KeepFront", this);
            }
        }

        /// <summary>
        /// 自动发送定时器事件
        /// </summary>
        private void m_AutoSendTimer_Tick(object sender, EventArgs e)
        {
            // Each tick goes through the same checks as a manual click, so empty input logs a
            // prompt on every tick.
            Send();
        }

        /// <summary>
        /// Adds the separator only when the builder already has text, so there is none at the
        /// front. For example, appending "a" then "b" gives "a,b".
        /// </summary>
        private void AddStrToStringBulider(StringBuilder sb, string str, string decollator = ",")
        {
            if (sb.Length > 0)
            {
                sb.Append(decollator);
            }
            sb.Append(str);
        }

        #region 初始化
        private void InitSelection()
        {
            SendModeList = GetSendModeList();
        }

        /// <summary>
        /// The list keeps its order, Enter first and CtrlEnter second, and Output.GetText supplies
        /// each label.
        /// </summary>
        private List<KeyValuePair<SendMode, string>> GetSendModeList()
        {
            List<KeyValuePair<SendMode, string>> list = new List<KeyValuePair<SendMode, string>>()
            {
                new KeyValuePair<SendMode, string>(SendMode.Enter,Output.GetText(SendMode.Enter)),
                new KeyValuePair<SendMode, string>(SendMode.CtrlEnter,Output.GetText(SendMode.CtrlEnter))
            };
            return list;
        }

        private void InitOthers()
        {
            // A failure on any image is written out through TestHelper.OutputMsg and stops the
            // sequence, so the images after the failing one stay null.
            try
            {
                HelpText = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.KNDDesc", this);
                // BaseDirectory normally ends with a path separator, so concatenating it gives an
                // absolute path that the Uri constructor accepts.
                BitmapImage image = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\cs.png"));
                CSImage = image;
                image = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\tag.png"));
                TagImage = image;
                image = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\tmall.png"));
                TMallImage = image;
                image = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\syvoro.png"));
                LogoImage = image;
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }
        #endregion

        #region 控件事件

        #region 设置区域
        private void btnClearCount_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the on-screen record and both counters; a file recorder keeps what it
            // has already written.
            txtRecord.Clear();
            RxCounter = 0;
            TxCounter = 0;
        }
        #endregion

        #region 发送区域

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // In auto-send mode the button starts or stops the timer instead of sending once.
            if (Config.IsAutoSend)
            {
                IsAutoSend = !IsAutoSend;
            }
            else
            {
                Send();
            }
        }

        private void Send()
        {
            // Empty input is reported in the record instead of being sent.
            if (string.IsNullOrEmpty(txtInput.Text))
            {
                AddLog(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.PleaseInputSendData", this));
            }
            else
            {
                // No transceiver means nothing happens, not even a log entry.
                if(Transceiver == null)
                    return;
                string reason;
                // When the transceiver refuses, its reason is shown in the record and nothing is
                // sent.
                if (Transceiver.CanSend(out reason))
                {
                    SendMessage(txtInput.Text);
                    return;
                }
                AddLog(reason);
            }
        }

        private void btnSend_SplitButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the send-mode chooser; picking an entry or clicking inside the popup closes it
            // again.
            popSendMode.IsOpen = true;
        }
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            popSendMode.IsOpen = false;
        }
        private void popSendMode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popSendMode.IsOpen = false;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="message">需要发送的消息</param>
        private void SendMessage(string message)
        {
            if (Transceiver == null)
                return;

            // The ASCII flag decides how the typed text is parsed. Anything else is treated as hex
            // text; text that is not hex is reported in the record, as empty input is.
            byte[] data;
            try
            {
                data = Config.IsSendASCII ? Output.ASCIIStringToBytes(message) : Output.HexStringToBytes(message);
            }
            catch (FormatException ex)
            {
                AddLog(ex.Message);
                return;
            }
            // Stays empty when auto-CRC is off, so the Concat below leaves the data unchanged.
            byte[] dataFormat = new byte[0];
            if (Config.IsAutoCRC)
            {
                // IsCRC16 alone decides the algorithm: when it is false, CRC32 is used even if
                // IsCRC32 is also false.
                if (Config.IsCRC16)
                {
                    // BitConverter writes the value in the machine's byte order, low byte first on
                    // little-endian machines. For example, a 16-bit result of 0x1234 is appended
                    // as 0x34, 0x12.
                    dataFormat = BitConverter.GetBytes(Output.CRC16(data));
                }
                else
                {
                    dataFormat = BitConverter.GetBytes(Output.CRC32(data));
                }
            }
            data = data.Concat(dataFormat).ToArray();
            string reason;
            // Nothing is recorded or counted here; the record and TxCounter change only when
            // IController.Send is called.
            Transceiver.Send(data, out reason);
        }

        private void AddSendRecord(byte[] data, string to = "")
        {
            if (Config.IsShowSend)
            {
                // With a destination the flag is "to   " plus it; the three spaces make it five
                // characters wide like "from ", so the two kinds of header line up.
                AddRecord(string.IsNullOrEmpty(to) ? MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.Send", this) : "to   " + to, data, SenderBrush);
            }
            // The bytes are counted even when IsShowSend hides them from the record.
            if (data != null && data.Length > 0) { TxCounter += data.Length; }
        }

        private void AddReceiveRecord(byte[] data, string from = "")
        {
            // The IsReceive check is made in Receive, so every block that reaches this method is
            // shown and counted.
            AddRecord(string.IsNullOrEmpty(from) ? MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.Receive", this) : "from " + from, data, ReceiverBrush);
            if (data != null && data.Length > 0) { RxCounter += data.Length; }
        }

        private void AddRecord(string recordFlag, byte[] data, Brush brush)
        {
            // Null or empty data writes nothing and leaves m_RecordFlag unchanged.
            if (data != null && data.Length > 0)
            {
                foreach (IRecorder recorder in m_RecorderList)
                {
                    // A header entry is written when the flag is non-empty and differs from the
                    // last one, or when timestamps are on and either each entry gets its own line
                    // or the record is empty. Otherwise the data is appended to the previous
                    // entry. For example, with timestamps off, two receives in a row give one
                    // header and then an appended block. txtRecord.IsEmpty decides this for every
                    // recorder, including the file recorder.
                    if (!(String.IsNullOrEmpty(recordFlag) || recordFlag.Equals(m_RecordFlag)) || (Config.IsShowDateTime && (Config.IsAutoNewLine || txtRecord.IsEmpty)))
                    {
                        // The header entry holds the flag, a timestamp, the byte count such as
                        // "5bytes", and the data text. IsReceiveASCII selects the text form for
                        // sent data as well as received data.
                        recorder.AddRecord(string.Format("{0}  {1}", recordFlag, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        string.Format("{0}bytes", data.Length), Config.IsReceiveASCII ? Output.ToASCIIString(data) : Output.ToHexString(data), brush);
                    }
                    else
                    {
                        // The second argument is the separator put before the appended text: a new
                        // line when auto-new-line is on, otherwise a space.
                        recorder.AddRecord(Config.IsReceiveASCII ? Output.ToASCIIString(data) : Output.ToHexString(data), Config.IsAutoNewLine ? Environment.NewLine : " ");
                    }
                }

                // Updated only after every recorder has been written, so all of them make the same
                // header decision for this block.
                m_RecordFlag = recordFlag;
            }
        }

        public void AddLog(string info)
        {
            // Clearing the flag makes the next data entry start with a new header after the log
            // line.
            m_RecordFlag = "";
            foreach (IRecorder recorder in m_RecorderList)
            {
                recorder.AddLog(info);
            }
        }

        private void RecordToFile_Click(object sender, RoutedEventArgs e)
        {
            // Any current file recorder is removed first, so there is at most one. Cancelling the
            // dialog therefore leaves file recording stopped.
            RemoveFileRecorder();

            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Title = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.SelectRecordFile", this);
            // Overwrite confirmation is turned off, so an existing file can be chosen without a
            // prompt.
            saveDialog.OverwritePrompt = false;
            saveDialog.Filter = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.RecordFile", this) + "|*.txt";
            if (saveDialog.ShowDialog() == true)
            {
                AddFileRecorder(saveDialog.FileName);
            }
            else
            {

            }
        }

        private void StopRecordToFile_Click(object sender, RoutedEventArgs e)
        {
            RemoveFileRecorder();
        }

        private void AddFileRecorder(string filePath)
        {
            // The new recorder goes after txtRecord in the list and receives only entries added
            // from now on.
            m_FileRecorder = new FileRecorder(filePath);
            m_RecorderList.Add(m_FileRecorder);

            LogFile = filePath;
        }

        private void RemoveFileRecorder()
        {
            // Does nothing when no file recorder is active; otherwise LogFile is cleared as well.
            if (m_FileRecorder != null)
            {
                m_RecorderList.Remove(m_FileRecorder);
                m_FileRecorder = null;

                LogFile = "";
            }
        }

        private void OpenLogFile_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(LogFile))
            {
                //打开日志文件
                string filePath = LogFile;
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = @"explorer";
                // Quotes are stripped from the path so the quotes added around it stay balanced;
                // explorer's /select option opens the folder with the file highlighted.
                proc.StartInfo.Arguments = @"/select,""" + filePath.Replace("\"", "") + @"""";

                proc.Start();
            }
        }

        #endregion

        #region 窗口
        private void window_Closed(object sender, EventArgs e)
        {
            // The settings are saved before the transceiver is told the application is exiting.
            Config.WriteConfig();
            if (Transceiver != null)
            {
                Transceiver.AppExit();
            }
        }

        private void m_MainWindow_ToolSysBtnClick(object sender, RoutedEventArgs e)
        {
            ToolPopupPlaceTarget = sender as UIElement;
        }

        private void btnTools_Checked(object sender, RoutedEventArgs e)
        {
            ToolPopupPlaceTarget = sender as UIElement;
        }

        /// <summary>
        /// Sets the window state directly; Config.IsTopMost is not changed here.
        /// </summary>
        private void TopMost_Click(object sender, RoutedEventArgs e)
        {
            if (m_MainWindow != null)
            {
                m_MainWindow.Topmost = true;
            }
        }

        private void StopTopMost_Click(object sender, RoutedEventArgs e)
        {
            if (m_MainWindow != null)
            {
                m_MainWindow.Topmost = false;
            }
        }
        #endregion
        #endregion

        #region IController接口
        /// <summary>
        /// These six methods let other code place its own elements into the setting, receive and
        /// send panels. Removing an element that is not in the panel has no effect.
        /// </summary>
        public void AddElementToSettingZone(UIElement element)
        {
            _Container.Children.Add(element);
        }

        public void RemoveElementFromSettingZone(UIElement element)
        {
            _Container.Children.Remove(element);
        }

        public void AddElementToReceiveZone(UIElement element)
        {
            _ReceiverZoneContainer.Children.Add(element);
        }

        public void RemoveElementFromReceiveZone(UIElement element)
        {
            _ReceiverZoneContainer.Children.Remove(element);
        }

        public void AddElementToSendZone(UIElement element)
        {
            _SendZoneContainer.Children.Add(element);
        }

        public void RemoveElementFromSendZone(UIElement element)
        {
            _SendZoneContainer.Children.Remove(element);
        }

        public void Send(byte[] data, string dest = "")
        {
            // BeginInvoke queues the work on the control's dispatcher and returns without waiting,
            // so callers on any thread can report sent data. The entry shows up after this call
            // returns.
            this.Dispatcher.BeginInvoke((System.Action)(()=> { AddSendRecord(data, dest); }));
        }

        public void Receive(byte[] data, string source = "")
        {
            // The pause state is read at call time; blocks arriving while paused are dropped, not
            // buffered, and not counted.
            if(IsReceive)
            {
                this.Dispatcher.BeginInvoke((System.Action)(() => { AddReceiveRecord(data, source); }));
            }
        }

        public void Log(string info)
        {
            // Queued on the dispatcher like Send and Receive, so log lines and data entries stay
            // in call order.
            this.Dispatcher.BeginInvoke((System.Action)(() => { AddLog(info); }));
        }

        public void AutoCRC(bool state)
        {
            // True turns on auto-CRC with CRC16. False turns auto-CRC off and leaves IsCRC32 set.
            Config.IsAutoCRC = state;
            Config.IsCRC16 = state;
            Config.IsCRC32 = !state;
        }

        public void AutoCRC32(bool state)
        {
            // Mirror of AutoCRC: true selects CRC32, and false turns auto-CRC off with IsCRC16
            // left set.
            Config.IsAutoCRC = state;
            Config.IsCRC16 = !state;
            Config.IsCRC32 = state;
        }
        #endregion

        private void btnStartAutoSend_Click(object sender, RoutedEventArgs e)
        {
            // Starts or stops the timer without sending at once; the first send happens on the
            // first tick.
            IsAutoSend = !IsAutoSend;
        }

        public bool IsAutoSend
        {
            get { return m_IsAutoSend; }
            private set
            {
                m_IsAutoSend = value;
                if (m_IsAutoSend)
                {
                    // Config.AutoSendInterval is read as milliseconds only at start, so 1000 gives
                    // one send per second. A changed interval takes effect on the next start.
                    m_AutoSendTimer.Interval = new TimeSpan(0, 0, 0, 0, Config.AutoSendInterval);
                    m_AutoSendTimer.Start();
                    btnSend.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.StopSend", this);
                    // The auto-send settings panel is disabled while the timer runs and enabled
                    // again when it stops.
                    spAutoSend.IsEnabled = false;
                }
                else
                {
                    m_AutoSendTimer.Stop();
                    btnSend.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.StartSend", this);
                    spAutoSend.IsEnabled = true;
                }
            }
        }

        private void btnClearReceive_Click(object sender, RoutedEventArgs e)
        {
            txtRecord.Clear();
        }

        private void btnClearSend_Click(object sender, RoutedEventArgs e)
        {
            txtInput.Clear();
        }

        private void btnClearSendCounter_Click(object sender, RoutedEventArgs e)
        {
            TxCounter = 0;
        }

        private void btnClearReceiveCounter_Click(object sender, RoutedEventArgs e)
        {
            RxCounter = 0;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Title = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.SelectRecordFile2", this);
            saveDialog.Filter = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.RecordFile", this) + "|*.txt";
            if (saveDialog.ShowDialog() == true)
            {
                // Writes the whole on-screen record as UTF-8. The dialog keeps its default
                // overwrite prompt, unlike the record-to-file dialog.
                System.IO.File.WriteAllText(saveDialog.FileName, txtRecord.Text, Encoding.UTF8);
            }
            else
            {

            }
        }

        public bool IsReceive
        {
            get { return m_IsReceive; }
            private set
            {
                // The button label changes only when the value really changes.
                if (m_IsReceive != value)
                {
                    m_IsReceive = value;
                    if (m_IsReceive)
                    {
                        btnIsReceive.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.PauseReceive", this);
                    }
                    else
                    {
                        btnIsReceive.Content = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.ContinueReceive", this);
                    }
                }
            }
        }

        private void btnIsReceive_Click(object sender, RoutedEventArgs e)
        {
            IsReceive = !IsReceive;
        }

        private void btnAITool_Click(object sender, RoutedEventArgs e)
        {
            FrameworkWindow toolWindow = null;
            // An existing window is found by comparing its title with the localized tool name; if
            // one is open, nothing more happens, so at most one such window is created per title.
            foreach (var win in Application.Current.Windows)
            {
                if (win is FrameworkWindow)
                {
                    var temp = win as FrameworkWindow;
                    if (temp.Title == MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.AnalogueConvertTool", this))
                    {
                        toolWindow = temp;
                        break;
                    }
                }
            }
            if (toolWindow == null)
            {
                AQFormulaConversionControl ctrl = new AQFormulaConversionControl();
                ctrl.AQRangeList = new ObservableCollection<AQRange>();
                // Four preset input ranges are offered: 0–20 mA, 4–20 mA, 0–5 V and 0–10 V.
                ctrl.AQRangeList.Add(new AQRange() { Start = 0, End = 20, Unit = "mA" });
                ctrl.AQRangeList.Add(new AQRange() { Start = 4, End = 20, Unit = "mA" });
                ctrl.AQRangeList.Add(new AQRange() { Start = 0, End = 5, Unit = "V" });
                ctrl.AQRangeList.Add(new AQRange() { Start = 0, End = 10, Unit = "V" });
                toolWindow = CreateToolWindow(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.AnalogueConvertTool", this), ctrl);
                toolWindow.Width = 400;
                toolWindow.Height = 175;
                toolWindow.Show();
            }
        }

        private void btnFloatConvertTool_Click(object sender, RoutedEventArgs e)
        {
            FrameworkWindow toolWindow = null;
            // Same single-window lookup by localized title as the analogue tool.
            foreach (var win in Application.Current.Windows)
            {
                if (win is FrameworkWindow)
                {
                    var temp = win as FrameworkWindow;
                    if (temp.Title == MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.BSConvertTool", this))
                    {
                        toolWindow = temp;
                        break;
                    }
                }
            }
            if (toolWindow == null)
            {
                FloatNumConvertToolControl ctrl = new FloatNumConvertToolControl();
                toolWindow = CreateToolWindow(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.BSConvertTool", this), ctrl);
                toolWindow.Width = 360;
                toolWindow.Height = 200;
                toolWindow.Show();
            }
        }

        private FrameworkWindow CreateToolWindow(string title, Control content)
        {
            FrameworkWindow win = new FrameworkWindow();
            win.Title = title;
            win.SetContent(content);
            win.LogoVisibility = System.Windows.Visibility.Collapsed;
            win.ToolSysBtnVisibility = System.Windows.Visibility.Collapsed;
            win.CanResize = false;
            win.MinWidth = 200;
            win.MinHeight = 150;
            // Centring on the owner, with the owner set below, keeps the tool window over the main
            // window; without a main window there is no owner.
            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            win.Owner = m_MainWindow;
            win.Topmost = true;
            return win;
        }

        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the operating system to open.
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }

        private void TabRadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            uint n = 0;
            // Only typed text that parses as an unsigned integer gets through. For example, "7" is
            // accepted, while "-", "." or "a" are blocked. Only the new characters are checked,
            // not the box's whole content.
            if (uint.TryParse(e.Text, out n))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}

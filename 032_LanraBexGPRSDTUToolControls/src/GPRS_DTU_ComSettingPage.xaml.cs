/*
 * Lets a user edit the ComPara communication settings of a BaseGPRS_DTU_Info object as one wizard
 * page, through dependency properties bound from the XAML. The constructor builds the option lists
 * for the combo-style fields. The first Loaded event adds ten blank rows each for specific numbers
 * and time-online windows. EnterPage copies ComPara into the page: scalar fields go into
 * properties, the wakeup bitmask sets checkboxes, and the lists become rows. ExitPage checks three
 * timing values first. If any check fails it shows a localized message and returns false without
 * writing anything. Otherwise it copies every field back, turning rows into a list of strings and
 * four-byte time lists, and checkboxes into a bitmask.
 */
using System;
using System.Collections.Generic;
using WelneTro;
using System.Windows;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Controls.Editor;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_ComSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_ComSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Looked up once, when the field is initialized, using this control's type as the language
        /// context. The WizardContentTitle setter can later replace it.
        /// </summary>
        private string m_WizardContentTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Title", typeof(GPRS_DTU_ComSettingPage));

        /// <summary>
        /// The setup order matters here. InitializeComponent creates the named controls that later
        /// methods read. The two collections are created before Loaded fills them. Init assigns the
        /// option lists.
        /// </summary>
        public GPRS_DTU_ComSettingPage()
        {
            InitializeComponent();
            // Each instance gets its own collections here. Without this, every page would read and
            // mutate the single collection object stored as the default value in the property
            // metadata.
            SpecificNumberItems = new ObservableCollection<SpecificNumberItem>();
            TimeOnlineItems = new ObservableCollection<TimeOnlineItem>();
            Init();
            // The rows are not built here; they are built when the control first loads.
            this.Loaded += new RoutedEventHandler(GPRS_DTU_ComSettingPage_Loaded);
        }

        /// <summary>
        /// Fills both row collections with ten blank entries the first time the control is loaded.
        /// </summary>
        void GPRS_DTU_ComSettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing with a new delegate works because delegates compare equal by target
            // and method. After this the handler never runs again, so a later reload does not
            // rebuild the rows.
            this.Loaded -= new RoutedEventHandler(GPRS_DTU_ComSettingPage_Loaded);
            InitSpecificNumberItems();
            InitTimeOnlineItems();
        }

        /// <summary>
        /// The Init*List methods for baud rate, data bits, parity and stop bits are virtual and are
        /// called from the constructor. In a derived class, their overrides run before that class's
        /// constructor body.
        /// </summary>
        private void Init()
        {
            BaudrateList = InitBaudrateList();
            DatabitList = InitDatabitList();
            ParityList = InitParityList();
            StopbitList = InitStopbitList();
            ForwardingProtocolList = InitForwardingProtocolList();
            OnlineModeList = InitOnlineModeList();
            CommunicationModeList = InitCommunicationModeList();
        }

        #region DependencyProperty 串口通讯属性

        /// <summary>
        /// 波特率参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        /// <summary>
        /// The default here is one shared empty list. Init replaces it per instance with the result
        /// of InitBaudrateList.
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty =
            DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 选中波特率
        /// </summary>
        public int BaudRate
        {
            get { return (int)GetValue(BaudRateProperty); }
            set { SetValue(BaudRateProperty, value); }
        }

        /// <summary>
        /// The value is a key into BaudrateList, not a baud rate. The default 3 matches the key of
        /// the "9600" entry in InitBaudrateList.
        /// </summary>
        public static readonly DependencyProperty BaudRateProperty =
            DependencyProperty.Register("BaudRate", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(3));

        /// <summary>
        /// 数据位参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }

        public static readonly DependencyProperty DatabitListProperty =
            DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 选中数据位
        /// </summary>
        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        /// <summary>
        /// The default 3 matches the only key InitDatabitList provides, the "8" entry.
        /// </summary>
        public static readonly DependencyProperty DatabitProperty =
            DependencyProperty.Register("Databit", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(3));

        /// <summary>
        /// 停止位参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }

        public static readonly DependencyProperty StopbitListProperty =
            DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 选中停止位
        /// </summary>
        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }

        /// <summary>
        /// The default 0 is the key of the "1" entry. InitStopbitList uses keys 0 and 2, with no
        /// key 1.
        /// </summary>
        public static readonly DependencyProperty StopbitProperty =
            DependencyProperty.Register("Stopbit", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 校验位参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        public static readonly DependencyProperty ParityListProperty =
            DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 校验位
        /// </summary>
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        /// <summary>
        /// The default 0 is the key of the first InitParityList entry, labelled from "Common.No".
        /// </summary>
        public static readonly DependencyProperty ParityProperty =
            DependencyProperty.Register("Parity", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 转发协议参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> ForwardingProtocolList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ForwardingProtocolListProperty); }
            set { SetValue(ForwardingProtocolListProperty, value); }
        }

        public static readonly DependencyProperty ForwardingProtocolListProperty =
            DependencyProperty.Register("ForwardingProtocolList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 转发协议
        /// </summary>
        public int ForwardingProtocol
        {
            get { return (int)GetValue(ForwardingProtocolProperty); }
            set { SetValue(ForwardingProtocolProperty, value); }
        }

        /// <summary>
        /// Holds a key from ForwardingProtocolList. The keys there are not in list order, so
        /// position and key differ from the third entry on.
        /// </summary>
        public static readonly DependencyProperty ForwardingProtocolProperty =
            DependencyProperty.Register("ForwardingProtocol", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 在线模式参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> OnlineModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(OnlineModeListProperty); }
            set { SetValue(OnlineModeListProperty, value); }
        }

        public static readonly DependencyProperty OnlineModeListProperty =
            DependencyProperty.Register("OnlineModeList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// 在线模式
        /// </summary>
        public int OnlineMode
        {
            get { return (int)GetValue(OnlineModeProperty); }
            set { SetValue(OnlineModeProperty, value); }
        }

        public static readonly DependencyProperty OnlineModeProperty =
            DependencyProperty.Register("OnlineMode", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));


        /// <summary>
        /// Bound row collection of specific numbers. It holds ten rows after Loaded or EnterPage,
        /// blank or not.
        /// </summary>
        public ObservableCollection<SpecificNumberItem> SpecificNumberItems
        {
            get { return (ObservableCollection<SpecificNumberItem>)GetValue(SpecificNumberItemsProperty); }
            set { SetValue(SpecificNumberItemsProperty, value); }
        }

        /// <summary>
        /// The shared default instance is never used by a constructed page, because the constructor
        /// assigns a new collection.
        /// </summary>
        public static readonly DependencyProperty SpecificNumberItemsProperty =
            DependencyProperty.Register("SpecificNumberItems", typeof(ObservableCollection<SpecificNumberItem>), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(new ObservableCollection<SpecificNumberItem>()));

        /// <summary>
        /// Ten time-window rows, each with a BeginTime and EndTime. They are converted to and from
        /// four-byte lists by GetTimeOnlineItems and InitTimeOnlineItems.
        /// </summary>
        public ObservableCollection<TimeOnlineItem> TimeOnlineItems
        {
            get { return (ObservableCollection<TimeOnlineItem>)GetValue(TimeOnlineItemsProperty); }
            set { SetValue(TimeOnlineItemsProperty, value); }
        }

        public static readonly DependencyProperty TimeOnlineItemsProperty =
            DependencyProperty.Register("TimeOnlineItems", typeof(ObservableCollection<TimeOnlineItem>), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(new ObservableCollection<TimeOnlineItem>()));


        /// <summary>
        ///  APN名称
        /// </summary>
        public string APNName
        {
            get { return (string)GetValue(APNNameProperty); }
            set { SetValue(APNNameProperty, value); }
        }

        public static readonly DependencyProperty APNNameProperty =
            DependencyProperty.Register("APNName", typeof(string), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(null));

        /// <summary>
        ///  APN用户名
        /// </summary>
        public string APNUserName
        {
            get { return (string)GetValue(APNUserNameProperty); }
            set { SetValue(APNUserNameProperty, value); }
        }

        public static readonly DependencyProperty APNUserNameProperty =
            DependencyProperty.Register("APNUserName", typeof(string), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(null));

        /// <summary>
        ///  SIM的PIN码
        /// </summary>
        public string SIMPINCode
        {
            get { return (string)GetValue(SIMPINCodeProperty); }
            set { SetValue(SIMPINCodeProperty, value); }
        }

        public static readonly DependencyProperty SIMPINCodeProperty =
            DependencyProperty.Register("SIMPINCode", typeof(string), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(null));

        /// <summary>
        ///  SIM的PUK码
        /// </summary>
        public string SIMPUKCode
        {
            get { return (string)GetValue(SIMPUKCodeProperty); }
            set { SetValue(SIMPUKCodeProperty, value); }
        }

        public static readonly DependencyProperty SIMPUKCodeProperty =
            DependencyProperty.Register("SIMPUKCode", typeof(string), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(null));

        /// <summary>
        /// 心跳间隔秒数
        /// </summary>
        public int HeartbeatInterval
        {
            get { return (int)GetValue(HeartbeatIntervalProperty); }
            set { SetValue(HeartbeatIntervalProperty, value); }
        }

        /// <summary>
        /// The default 0 is below the minimum of 10 that ExitPage accepts. The page cannot be left
        /// until EnterPage or the user supplies a value between 10 and 65535.
        /// </summary>
        public static readonly DependencyProperty HeartbeatIntervalProperty =
            DependencyProperty.Register("HeartbeatInterval", typeof(int), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(0));

        /// <summary>
        /// 自动离线时间
        /// </summary>
        public int AutoOffLineTime
        {
            get { return (int)GetValue(AutoOffLineTimeProperty); }
            set { SetValue(AutoOffLineTimeProperty, value); }
        }

        /// <summary>
        /// The default 0 also fails ExitPage, which requires 1 to 65535.
        /// </summary>
        public static readonly DependencyProperty AutoOffLineTimeProperty =
            DependencyProperty.Register("AutoOffLineTime", typeof(int), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(0));

        /// <summary>
        /// 断开连接次数
        /// </summary>
        public int BreakConnectionTimes
        {
            get { return (int)GetValue(BreakConnectionTimesProperty); }
            set { SetValue(BreakConnectionTimesProperty, value); }
        }

        public static readonly DependencyProperty BreakConnectionTimesProperty =
            DependencyProperty.Register("BreakConnectionTimes", typeof(int), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(0));

        /// <summary>
        /// 断开连接间隔
        /// </summary>
        public int BreakConnectionInterval
        {
            get { return (int)GetValue(BreakConnectionIntervalProperty); }
            set { SetValue(BreakConnectionIntervalProperty, value); }
        }

        public static readonly DependencyProperty BreakConnectionIntervalProperty =
            DependencyProperty.Register("BreakConnectionInterval", typeof(int), typeof(GPRS_DTU_ComSettingPage),
            new UIPropertyMetadata(0));

        /// <summary>
        /// 恶意短信错误次数
        /// </summary>
        public int MaliciousSMSError
        {
            get { return (int)GetValue(MaliciousSMSErrorProperty); }
            set { SetValue(MaliciousSMSErrorProperty, value); }
        }

        public static readonly DependencyProperty MaliciousSMSErrorProperty =
           DependencyProperty.Register("MaliciousSMSError", typeof(int), typeof(GPRS_DTU_ComSettingPage),
           new UIPropertyMetadata(0));

        /// <summary>
        /// 恶意短信屏蔽时间
        /// </summary>
        public int MaliciousSMSShieldingTime
        {
            get { return (int)GetValue(MaliciousSMSShieldingTimeProperty); }
            set { SetValue(MaliciousSMSShieldingTimeProperty, value); }
        }

        public static readonly DependencyProperty MaliciousSMSShieldingTimeProperty =
           DependencyProperty.Register("MaliciousSMSShieldingTime", typeof(int), typeof(GPRS_DTU_ComSettingPage),
           new UIPropertyMetadata(0));

        /// <summary>
        /// 通讯模式参数集合
        /// </summary>
        public List<KeyValuePair<int, string>> CommunicationModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(CommunicationModeListProperty); }
            set { SetValue(CommunicationModeListProperty, value); }
        }

        /// <summary>
        /// Unlike the other list defaults this is null, but Init assigns the real list during
        /// construction.
        /// </summary>
        public static readonly DependencyProperty CommunicationModeListProperty =
            DependencyProperty.Register("CommunicationModeList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), 
            new UIPropertyMetadata(null));

        /// <summary>
        /// 通讯模式
        /// </summary>
        public int CommunicationMode
        {
            get { return (int)GetValue(CommunicationModeProperty); }
            set { SetValue(CommunicationModeProperty, value); }
        }

        public static readonly DependencyProperty CommunicationModeProperty =
            DependencyProperty.Register("CommunicationMode", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        /// <summary>
        /// 注册包
        /// </summary>
        public string RegData
        {
            get { return (string)GetValue(RegDataProperty); }
            set { SetValue(RegDataProperty, value); }
        }

        public static readonly DependencyProperty RegDataProperty =
             DependencyProperty.Register("RegData", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(""));
        /// <summary>
        /// 没有数据重连时间
        /// </summary>
        public int NoDataReconnectTime
        {
            get { return (int)GetValue(NoDataReconnectTimeProperty); }
            set { SetValue(NoDataReconnectTimeProperty, value); }
        }

        /// <summary>
        /// The default 60 already lies within ExitPage's accepted range of 10 to 65535.
        /// </summary>
        public static readonly DependencyProperty NoDataReconnectTimeProperty =
             DependencyProperty.Register("NoDataReconnectTime", typeof(int), typeof(GPRS_DTU_ComSettingPage), 
            new UIPropertyMetadata(60));
        
        #endregion
        #region IWizardContent 成员

        /// <summary>
        /// Part of the wizard contract. The getter returns the localized title unless a caller has
        /// set another one.
        /// </summary>
        public string WizardContentTitle
        {
            get { return m_WizardContentTitle; }
            set { m_WizardContentTitle = value; }
        }

        /// <summary>
        /// Loads the page from the initiator. Anything other than a BaseGPRS_DTU_Info with a
        /// non-null ComPara leaves the page unchanged. The method returns true in every case, so
        /// entering is never refused.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                BaseGPRS_DTU_Info dtuInfo = initiator as BaseGPRS_DTU_Info;
                if (dtuInfo != null && dtuInfo.ComPara != null)
                {
                    BaudRate = dtuInfo.ComPara.Baudrate;
                    Databit = dtuInfo.ComPara.Databit;
                    Parity = dtuInfo.ComPara.Parity;
                    Stopbit = dtuInfo.ComPara.Stopbit;
                    APNName = dtuInfo.ComPara.APNName;
                    APNUserName = dtuInfo.ComPara.APNUserName;
                    // The APN password is written to txtAPNPassword.Password directly. It is not
                    // kept in a dependency property like the other text fields.
                    txtAPNPassword.Password = dtuInfo.ComPara.APNPassword;
                    SIMPINCode = dtuInfo.ComPara.SIMPINCode;
                    SIMPUKCode = dtuInfo.ComPara.SIMPUKCode;
                    HeartbeatInterval = dtuInfo.ComPara.HeartbeatInterval;
                    AutoOffLineTime = dtuInfo.ComPara.AutoOffLineTime;
                    BreakConnectionTimes = dtuInfo.ComPara.BreakConnectionTimes;
                    BreakConnectionInterval = dtuInfo.ComPara.BreakConnectionInterval;
                    ForwardingProtocol = dtuInfo.ComPara.ForwardingProtocol;
                    OnlineMode = dtuInfo.ComPara.OnlineMode;
                    // Only checks the wakeup boxes whose Tag bits are all present in the stored
                    // mask.
                    InitWakeupValue(dtuInfo.ComPara.WakeupOnlineConfiguration);
                    // Rebuilds the ten rows from the stored numbers, replacing the blank rows that
                    // Loaded created.
                    InitSpecificNumberItems(dtuInfo.ComPara.SpecificNumberItems);
                    InitTimeOnlineItems(dtuInfo.ComPara.TimeOnlineItems);
                    MaliciousSMSError = dtuInfo.ComPara.MaliciousSMSError;
                    MaliciousSMSShieldingTime = dtuInfo.ComPara.MaliciousSMSShieldingTime;
                    CommunicationMode = dtuInfo.ComPara.CommunicationMode;
                    RegData = dtuInfo.ComPara.RegData;
                    NoDataReconnectTime = dtuInfo.ComPara.NoDataReconnectTime;
                }
            }
            // Reached whether or not any data was copied.
            return true;
        }

        /// <summary>
        /// Collects the Number of each row that is not empty, keeping row order. Blank gaps
        /// collapse. For example, with numbers in rows 0 and 5 the result has two entries, and a
        /// later EnterPage puts them into rows 0 and 1.
        /// </summary>
        private List<string> GetSpecificNumbers()
        {
            List<string> items = new List<string>();
            if (SpecificNumberItems != null && SpecificNumberItems.Count > 0)
            {
                foreach (SpecificNumberItem item in SpecificNumberItems)
                {
                    if (!item.IsEmpty())
                    {
                        items.Add(item.Number);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Converts each non-empty row into four bytes: begin hour, begin minute, end hour, end
        /// minute. "HH" gives a 24-hour value, so 08:30 to 17:45 becomes [8, 30, 17, 45].
        /// </summary>
        private List<List<byte>> GetTimeOnlineItems()
        {
            List<List<byte>> items = new List<List<byte>>();
            if (TimeOnlineItems != null && TimeOnlineItems.Count > 0)
            {
                List<byte> times;
                foreach (TimeOnlineItem item in TimeOnlineItems)
                {
                    // A row that throws while formatting or converting is skipped. Later rows are
                    // still processed, so the result can be shorter than the number of filled
                    // rows.
                    try
                    {
                        if (!item.IsEmpty())
                        {
                            times = new List<byte>();
                            times.Add((byte)Convert.ToInt32(item.BeginTime.ToString("HH")));
                            times.Add((byte)Convert.ToInt32(item.BeginTime.ToString("mm")));
                            times.Add((byte)Convert.ToInt32(item.EndTime.ToString("HH")));
                            times.Add((byte)Convert.ToInt32(item.EndTime.ToString("mm")));
                            items.Add(times);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Validates and then writes the page back into the accepter's ComPara. When the accepter
        /// is null or of another type, nothing is validated or written and the method returns true.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (dataAccepter != null)
            {
                BaseGPRS_DTU_Info dtuInfo = dataAccepter as BaseGPRS_DTU_Info;
                if (dtuInfo != null && dtuInfo.ComPara != null)
                {
                    // The text box's raw Value is tested as well as the int property, so empty or
                    // whitespace text fails whatever number the property holds. Accepted range is
                    // 10 to 65535: 9 fails and 10 passes.
                    if (string.IsNullOrWhiteSpace(txtHeartbeatInterval.Value)
                        || HeartbeatInterval < 10 || HeartbeatInterval > 65535)
                    {
                        UiMessageBox.ShowDialog(
                            WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.HeartbeatIntervalError", this));
                        return false;
                    }
                    // The same pattern for the auto-offline time, with a lower bound of 1 instead
                    // of 10.
                    if (string.IsNullOrWhiteSpace(txtAutoOffLineTime.Value)
                        || AutoOffLineTime < 1 || AutoOffLineTime > 65535)
                    {
                        UiMessageBox.ShowDialog(
                            WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.AutoOffLineTimeError", this));
                        return false;
                    }
                    // All three checks run before any assignment. On the first failure, ComPara
                    // keeps its previous values untouched.
                    if (string.IsNullOrWhiteSpace(txtNoDataReconnectTime.Value)
                        || NoDataReconnectTime < 10 || NoDataReconnectTime > 65535)
                    {
                        UiMessageBox.ShowDialog(
                            WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.NoDataReconnectTimeError", this));
                        return false;
                    }
                    // These assignments mirror the ones in EnterPage field for field. A new
                    // setting needs adding to both methods to survive a round trip.
                    dtuInfo.ComPara.Baudrate = BaudRate;
                    dtuInfo.ComPara.Databit = Databit;
                    dtuInfo.ComPara.Parity = Parity;
                    dtuInfo.ComPara.Stopbit = Stopbit;
                    dtuInfo.ComPara.APNName = APNName;
                    dtuInfo.ComPara.APNUserName = APNUserName;
                    // As on entry, the password comes from the control itself, not from a
                    // property.
                    dtuInfo.ComPara.APNPassword = txtAPNPassword.Password;
                    dtuInfo.ComPara.SIMPINCode = SIMPINCode;
                    dtuInfo.ComPara.SIMPUKCode = SIMPUKCode;
                    dtuInfo.ComPara.HeartbeatInterval = HeartbeatInterval;
                    dtuInfo.ComPara.AutoOffLineTime = AutoOffLineTime;
                    dtuInfo.ComPara.BreakConnectionTimes = BreakConnectionTimes;
                    dtuInfo.ComPara.BreakConnectionInterval = BreakConnectionInterval;
                    dtuInfo.ComPara.ForwardingProtocol = ForwardingProtocol;
                    dtuInfo.ComPara.OnlineMode = OnlineMode;
                    // The three checkbox states are folded into one integer mask.
                    dtuInfo.ComPara.WakeupOnlineConfiguration = GetWakeupValue();
                    dtuInfo.ComPara.SpecificNumberItems = GetSpecificNumbers();
                    // Replaces the stored lists with new ones built from the current rows. Blank
                    // and unparseable rows drop out.
                    dtuInfo.ComPara.TimeOnlineItems = GetTimeOnlineItems();
                    dtuInfo.ComPara.MaliciousSMSError = MaliciousSMSError;
                    dtuInfo.ComPara.MaliciousSMSShieldingTime = MaliciousSMSShieldingTime;
                    dtuInfo.ComPara.CommunicationMode = CommunicationMode;
                    dtuInfo.ComPara.RegData = RegData;
                    dtuInfo.ComPara.NoDataReconnectTime = NoDataReconnectTime;
                }
            }
            return true;
        }

        /// <summary>
        /// ORs together the integer Tag of each checked wakeup box. For example, two checked boxes
        /// whose Tags parse to 1 and 4 give 5. With nothing checked the result is 0.
        /// </summary>
        private int GetWakeupValue()
        {
            int value = 0;
            if (cbWakeup1.IsChecked.Value)
                value |= Convert.ToInt32(cbWakeup1.Tag);
            if (cbWakeup2.IsChecked.Value)
                value |= Convert.ToInt32(cbWakeup2.Tag);
            if (cbWakeup4.IsChecked.Value)
                value |= Convert.ToInt32(cbWakeup4.Tag);
            return value;
        }

        /// <summary>
        /// The reverse of GetWakeupValue. A box is checked when every bit of its Tag is set in the
        /// value. A value of 5 checks the boxes tagged 1 and 4, but not one tagged 2.
        /// </summary>
        private void InitWakeupValue(int value)
        {
            // The Tags are parsed from the XAML each time, so the bit assignments live in the
            // markup rather than in this class.
            int value1 = Convert.ToInt32(cbWakeup1.Tag);
            int value2 = Convert.ToInt32(cbWakeup2.Tag);
            int value4 = Convert.ToInt32(cbWakeup4.Tag);
            if ((value & value1) == value1)
                cbWakeup1.IsChecked = true;
            if ((value & value2) == value2)
                cbWakeup2.IsChecked = true;
            if ((value & value4) == value4)
                cbWakeup4.IsChecked = true;
        }

        /// <summary>
        /// Keys are consecutive indices 0 to 8; the strings are the display labels. BaudRate and
        /// ComPara.Baudrate hold the key, not the rate.
        /// </summary>
        public virtual System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> InitBaudrateList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, "1200"),
				new System.Collections.Generic.KeyValuePair<int, string>(1, "2400"),
				new System.Collections.Generic.KeyValuePair<int, string>(2, "4800"),
				new System.Collections.Generic.KeyValuePair<int, string>(3, "9600"),
				new System.Collections.Generic.KeyValuePair<int, string>(4, "19200"),
				new System.Collections.Generic.KeyValuePair<int, string>(5, "38400"),
                new System.Collections.Generic.KeyValuePair<int, string>(6, "56000"),
				new System.Collections.Generic.KeyValuePair<int, string>(7, "57600"),
				new System.Collections.Generic.KeyValuePair<int, string>(8, "115200")
			};
        }

        /// <summary>
        /// Offers a single choice, key 3 labelled "8". This matches the Databit default.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitDatabitList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(3, "8")
			};
        }

        /// <summary>
        /// Five parity options with keys 0 to 4, labelled through the multi-language helper's
        /// common entries.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitParityList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.No")),
				new System.Collections.Generic.KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
				new System.Collections.Generic.KeyValuePair<int, string>(2, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
				new System.Collections.Generic.KeyValuePair<int, string>(3, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Spaces")),
				new System.Collections.Generic.KeyValuePair<int, string>(4, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Mark"))
			};
        }

        /// <summary>
        /// Two choices, with keys 0 and 2.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitStopbitList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, "1"),
				new System.Collections.Generic.KeyValuePair<int, string>(2, "2")
			};
        }

        /// <summary>
        /// Labels are localized with this control as context. The entries are listed with keys 0,
        /// 1, 3, 2, so code matching a selection must use the key, not the index.
        /// </summary>
        private List<KeyValuePair<int, string>> InitForwardingProtocolList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol0", this)),
				new System.Collections.Generic.KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol1", this)),
                new System.Collections.Generic.KeyValuePair<int, string>(3, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol3", this)),
                new System.Collections.Generic.KeyValuePair<int, string>(2, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol2", this))
			};
        }

        /// <summary>
        /// Three online modes with keys 0 to 2 and localized labels.
        /// </summary>
        private List<KeyValuePair<int, string>> InitOnlineModeList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode0", this)),
				new System.Collections.Generic.KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode1", this)),
                new System.Collections.Generic.KeyValuePair<int, string>(2, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode2", this))
			};
        }

        /// <summary>
        /// Clears the rows and recreates exactly ten. Called from Loaded with no argument, this
        /// gives ten blank rows. Called from EnterPage, it fills the first rows from the list.
        /// </summary>
        private void InitSpecificNumberItems(List<string> specificNumbers = null)
        {
            SpecificNumberItems.Clear();
            // The row count is fixed at ten. Stored numbers beyond the tenth are not shown, and
            // GetSpecificNumbers then writes back at most ten.
            for (int index = 0; index < 10; index++)
            {
                SpecificNumberItem item = new SpecificNumberItem();
                // With three stored numbers, rows 0 to 2 get them and rows 3 to 9 stay blank.
                if (specificNumbers != null && specificNumbers.Count > index)
                {
                    item.Number = specificNumbers[index];
                }
                SpecificNumberItems.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds exactly ten time rows from lists laid out as [beginHour, beginMinute, endHour,
        /// endMinute]. This is the layout that GetTimeOnlineItems produces.
        /// </summary>
        private void InitTimeOnlineItems(List<List<byte>> timeOnlineItems = null)
        {
            TimeOnlineItems.Clear();
            for (int index = 0; index < 10; index++)
            {
                TimeOnlineItem item = new TimeOnlineItem();
                // Any failure leaves the row as far as it was filled; the row is still added. Such
                // failures include a list shorter than four bytes, or an hour above 23 or a minute
                // above 59 rejected by DateTime. So one bad entry does not stop the others.
                try
                {
                    if (timeOnlineItems != null && timeOnlineItems.Count > index)
                    {
                        List<byte> times = timeOnlineItems[index];
                        // A null or empty entry yields a blank row in that position.
                        if (times != null && times.Count > 0)
                        {
                            // The date and seconds are taken from the current time, only to build
                            // a valid DateTime. On the way out, GetTimeOnlineItems reads back only
                            // hours and minutes.
                            DateTime now = DateTime.Now;
                            // For example, the bytes [8, 30, 17, 45] give BeginTime at 08:30 today
                            // and EndTime at 17:45 today.
                            item.BeginTime = new DateTime(now.Year, now.Month, now.Day, Convert.ToInt32(times[0].ToString()), Convert.ToInt32(times[1].ToString()), now.Second);
                            item.EndTime = new DateTime(now.Year, now.Month, now.Day, Convert.ToInt32(times[2].ToString()), Convert.ToInt32(times[3].ToString()), now.Second);
                        }

                    }
                }
                catch
                {
                }
                TimeOnlineItems.Add(item);
            }
        }

        /// <summary>
        /// Two communication modes with keys 0 and 1. Their labels are fixed strings, not looked up
        /// through the multi-language helper.
        /// </summary>
        private List<KeyValuePair<int, string>> InitCommunicationModeList()
        {
            return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>
			{
				new System.Collections.Generic.KeyValuePair<int, string>(0, "云服务器模式"),
				new System.Collections.Generic.KeyValuePair<int, string>(1, "直连模式")
			};
        }

        #endregion
    }
}

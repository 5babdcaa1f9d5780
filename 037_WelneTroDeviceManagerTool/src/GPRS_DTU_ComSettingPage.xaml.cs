/*
 * Presents and edits the serial-port and cellular connection settings of a GPRS DTU device as one
 * step of a wizard. Each setting is a dependency property on the control. The constructor builds
 * the selectable options as key/label lists, and the ten specific-number rows and ten time-window
 * rows are built on first load. EnterPage copies values from the ComPara of a BaseGPRS_DTU_Info
 * into the properties, the password box and the wake-up check boxes. ExitPage validates the input
 * in a fixed order and, only when every check passes, writes all values back to the same ComPara,
 * storing list-style settings as keys rather than labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    public partial class GPRS_DTU_ComSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Title reported to the wizard through WizardContentTitle; it is read from the resource
        /// key once per instance and can be replaced through the setter.
        /// </summary>
        private string m_WizardContentTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Title", typeof(GPRS_DTU_ComSettingPage));

        /// <summary>
        /// Option list for BaudRate; the registered default is a single list object held in
        /// metadata, and Init replaces it with a fresh list for each instance.
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        /// <summary>
        /// Holds a key of BaudrateList, not a rate: the default 3 is the key that InitBaudrateList
        /// pairs with the label 9600.
        /// </summary>
        public static readonly DependencyProperty BaudRateProperty = DependencyProperty.Register("BaudRate", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(3));
        public static readonly DependencyProperty DatabitListProperty = DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        /// <summary>
        /// Default 3 is the only key InitDatabitList offers, labelled 8.
        /// </summary>
        public static readonly DependencyProperty DatabitProperty = DependencyProperty.Register("Databit", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(3));
        public static readonly DependencyProperty StopbitListProperty = DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        /// <summary>
        /// Default 0 is the key InitStopbitList labels 1; that list offers no key 1.
        /// </summary>
        public static readonly DependencyProperty StopbitProperty = DependencyProperty.Register("Stopbit", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty ForwardingProtocolListProperty = DependencyProperty.Register("ForwardingProtocolList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty ForwardingProtocolProperty = DependencyProperty.Register("ForwardingProtocol", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty OnlineModeListProperty = DependencyProperty.Register("OnlineModeList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty OnlineModeProperty = DependencyProperty.Register("OnlineMode", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        /// <summary>
        /// The registered default collection lives in metadata; Init gives each page its own
        /// collection before any row is added.
        /// </summary>
        public static readonly DependencyProperty SpecificNumberItemsProperty = DependencyProperty.Register("SpecificNumberItems", typeof(ObservableCollection<SpecificNumberItem>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new ObservableCollection<SpecificNumberItem>()));
        public static readonly DependencyProperty TimeOnlineItemsProperty = DependencyProperty.Register("TimeOnlineItems", typeof(ObservableCollection<TimeOnlineItem>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(new ObservableCollection<TimeOnlineItem>()));
        public static readonly DependencyProperty APNNameProperty = DependencyProperty.Register("APNName", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty APNUserNameProperty = DependencyProperty.Register("APNUserName", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SIMPINCodeProperty = DependencyProperty.Register("SIMPINCode", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SIMPUKCodeProperty = DependencyProperty.Register("SIMPUKCode", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(null));
        /// <summary>
        /// Default 0 lies below the 10 to 65535 range that ExitPage accepts, so the value must come
        /// from EnterPage or the user before the page can be left.
        /// </summary>
        public static readonly DependencyProperty HeartbeatIntervalProperty = DependencyProperty.Register("HeartbeatInterval", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty AutoOffLineTimeProperty = DependencyProperty.Register("AutoOffLineTime", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty BreakConnectionTimesProperty = DependencyProperty.Register("BreakConnectionTimes", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty BreakConnectionIntervalProperty = DependencyProperty.Register("BreakConnectionInterval", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty MaliciousSMSErrorProperty = DependencyProperty.Register("MaliciousSMSError", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty MaliciousSMSShieldingTimeProperty = DependencyProperty.Register("MaliciousSMSShieldingTime", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        /// <summary>
        /// Unlike the other option lists, the registered default here is null; Init fills it in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty CommunicationModeListProperty = DependencyProperty.Register("CommunicationModeList", typeof(List<KeyValuePair<int, string>>), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommunicationModeProperty = DependencyProperty.Register("CommunicationMode", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(0));
        public static readonly DependencyProperty RegDataProperty = DependencyProperty.Register("RegData", typeof(string), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(""));
        /// <summary>
        /// Default 60 falls inside the 10 to 65535 range that ExitPage checks.
        /// </summary>
        public static readonly DependencyProperty NoDataReconnectTimeProperty = DependencyProperty.Register("NoDataReconnectTime", typeof(int), typeof(GPRS_DTU_ComSettingPage), new UIPropertyMetadata(60));


        /// <summary>
        /// Builds the option lists before any binding reads them, then defers creating the editable
        /// rows to the first Loaded event.
        /// </summary>
        public GPRS_DTU_ComSettingPage()
        {
            InitializeComponent();
            Init();
            this.Loaded += GPRS_DTU_ComSettingPage_Loaded;
        }

        void GPRS_DTU_ComSettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so the rows are built only on the first load; a control that is
            // unloaded and loaded again keeps its rows. Because each Init…Items call clears its
            // collection first, whichever of this handler and EnterPage runs last decides the rows
            // shown.
            this.Loaded -= GPRS_DTU_ComSettingPage_Loaded;
            InitSpecificNumberItems();
            InitTimeOnlineItems();
        }


        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Assigns a new list to every option property and new row collections, so no instance
            // edits the defaults registered with the dependency properties.
            BaudrateList = InitBaudrateList();
            DatabitList = InitDatabitList();
            ParityList = InitParityList();
            StopbitList = InitStopbitList();
            ForwardingProtocolList = InitForwardingProtocolList();
            OnlineModeList = InitOnlineModeList();
            CommunicationModeList = InitCommunicationModeList();
            SpecificNumberItems = new ObservableCollection<SpecificNumberItem>();
            TimeOnlineItems = new ObservableCollection<TimeOnlineItem>();
        }

        /// <summary>
        /// 波特率列表
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            // Every property below only wraps GetValue and SetValue on its dependency property, so
            // bindings and code read and write the same value.
            get { return (List<KeyValuePair<int, string>>)this.GetValue(BaudrateListProperty); }
            set { this.SetValue(BaudrateListProperty, value); }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            // Stored and copied to ComPara.Baudrate as the list key; the label shown comes from
            // BaudrateList.
            get { return (int)this.GetValue(BaudRateProperty); }
            set { this.SetValue(BaudRateProperty, value); }
        }

        /// <summary>
        /// 数据位
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(DatabitListProperty); }
            set { this.SetValue(DatabitListProperty, value); }
        }

        public int Databit
        {
            get { return (int)this.GetValue(DatabitProperty); }
            set { this.SetValue(DatabitProperty, value); }
        }

        /// <summary>
        /// 停止位
        /// </summary>
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(StopbitListProperty); }
            set { this.SetValue(StopbitListProperty, value); }
        }

        public int Stopbit
        {
            get { return (int)this.GetValue(StopbitProperty); }
            set { this.SetValue(StopbitProperty, value); }
        }

        /// <summary>
        /// 校验
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(ParityListProperty); }
            set { this.SetValue(ParityListProperty, value); }
        }

        public int Parity
        {
            get { return (int)this.GetValue(ParityProperty); }
            set { this.SetValue(ParityProperty, value); }
        }

        /// <summary>
        /// 转发协议
        /// </summary>
        public List<KeyValuePair<int, string>> ForwardingProtocolList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(ForwardingProtocolListProperty); }
            set { this.SetValue(ForwardingProtocolListProperty, value); }
        }

        public int ForwardingProtocol
        {
            get { return (int)this.GetValue(ForwardingProtocolProperty); }
            set { this.SetValue(ForwardingProtocolProperty, value); }
        }

        /// <summary>
        /// 联机工作类型
        /// </summary>
        public List<KeyValuePair<int, string>> OnlineModeList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(OnlineModeListProperty); }
            set { this.SetValue(OnlineModeListProperty, value); }
        }

        public int OnlineMode
        {
            get { return (int)this.GetValue(OnlineModeProperty); }
            set { this.SetValue(OnlineModeProperty, value); }
        }

        /// <summary>
        /// 特定号码
        /// </summary>
        public ObservableCollection<SpecificNumberItem> SpecificNumberItems
        {
            // Holds ten rows once the page has loaded or EnterPage has run; GetSpecificNumbers
            // skips the empty ones.
            get { return (ObservableCollection<SpecificNumberItem>)this.GetValue(SpecificNumberItemsProperty); }
            set { this.SetValue(SpecificNumberItemsProperty, value); }
        }

        /// <summary>
        /// 特定时间段
        /// </summary>
        public ObservableCollection<TimeOnlineItem> TimeOnlineItems
        {
            // Holds ten rows once the page has loaded or EnterPage has run; GetTimeOnlineItems
            // packs only the non-empty ones.
            get { return (ObservableCollection<TimeOnlineItem>)this.GetValue(TimeOnlineItemsProperty); }
            set { this.SetValue(TimeOnlineItemsProperty, value); }
        }

        /// <summary>
        /// APN名
        /// </summary>
        public string APNName
        {
            get { return (string)this.GetValue(APNNameProperty); }
            set { this.SetValue(APNNameProperty, value); }
        }

        /// <summary>
        /// APN用户名
        /// </summary>
        public string APNUserName
        {
            get { return (string)this.GetValue(APNUserNameProperty); }
            set { this.SetValue(APNUserNameProperty, value); }
        }

        /// <summary>
        /// SIM卡的PIN码
        /// </summary>
        public string SIMPINCode
        {
            get { return (string)this.GetValue(SIMPINCodeProperty); }
            set { this.SetValue(SIMPINCodeProperty, value); }
        }

        /// <summary>
        /// SIM卡的PUk码
        /// </summary>
        public string SIMPUKCode
        {
            get { return (string)this.GetValue(SIMPUKCodeProperty); }
            set { this.SetValue(SIMPUKCodeProperty, value); }
        }

        /// <summary>
        /// 心跳间隔
        /// </summary>
        public int HeartbeatInterval
        {
            // ExitPage requires a non-blank text in txtHeartbeatInterval and a value from 10 to
            // 65535.
            get { return (int)this.GetValue(HeartbeatIntervalProperty); }
            set { this.SetValue(HeartbeatIntervalProperty, value); }
        }


        /// <summary>
        /// 自主断线时间
        /// </summary>
        public int AutoOffLineTime
        {
            // ExitPage requires a non-blank text in txtAutoOffLineTime and a value from 1 to
            // 65535.
            get { return (int)this.GetValue(AutoOffLineTimeProperty); }
            set { this.SetValue(AutoOffLineTimeProperty, value); }
        }

        /// <summary>
        /// 断开连接策略之断开次数
        /// </summary>
        public int BreakConnectionTimes
        {
            // ExitPage requires 1 to 65535; zero is rejected.
            get { return (int)this.GetValue(BreakConnectionTimesProperty); }
            set { this.SetValue(BreakConnectionTimesProperty, value); }
        }

        /// <summary>
        /// 断开连接策略之等待时间
        /// </summary>
        public int BreakConnectionInterval
        {
            // ExitPage accepts 0 to 65535, so zero is allowed here, unlike BreakConnectionTimes.
            get { return (int)this.GetValue(BreakConnectionIntervalProperty); }
            set { this.SetValue(BreakConnectionIntervalProperty, value); }
        }

        /// <summary>
        /// 恶意短信错误数
        /// </summary>
        public int MaliciousSMSError
        {
            // ExitPage limits this to 0 to 255, the only setting on the page held to one byte's
            // range.
            get { return (int)this.GetValue(MaliciousSMSErrorProperty); }
            set { this.SetValue(MaliciousSMSErrorProperty, value); }
        }

        /// <summary>
        /// 恶意短信屏蔽时间
        /// </summary>
        public int MaliciousSMSShieldingTime
        {
            // ExitPage accepts 0 to 65535.
            get { return (int)this.GetValue(MaliciousSMSShieldingTimeProperty); }
            set { this.SetValue(MaliciousSMSShieldingTimeProperty, value); }
        }

        /// <summary>
        /// 通讯模式列表
        /// </summary>
        public List<KeyValuePair<int, string>> CommunicationModeList
        {
            get { return (List<KeyValuePair<int, string>>)this.GetValue(CommunicationModeListProperty); }
            set { this.SetValue(CommunicationModeListProperty, value); }
        }

        /// <summary>
        /// 通讯模式
        /// </summary>
        public int CommunicationMode
        {
            // Key of CommunicationModeList, 0 or 1 in the list built here.
            get { return (int)this.GetValue(CommunicationModeProperty); }
            set { this.SetValue(CommunicationModeProperty, value); }
        }

        /// <summary>
        /// 登录数据
        /// </summary>
        public string RegData
        {
            // Copied to and from ComPara.RegData unchanged; ExitPage performs no check on it.
            get { return (string)this.GetValue(RegDataProperty); }
            set { this.SetValue(RegDataProperty, value); }
        }

        /// <summary>
        /// 无数据重连服务时间
        /// </summary>
        public int NoDataReconnectTime
        {
            get { return (int)this.GetValue(NoDataReconnectTimeProperty); }
            set { this.SetValue(NoDataReconnectTimeProperty, value); }
        }

        #region IWizardPageContent Members

        /// <summary>
        /// Part of IWizardContent; the setter lets the host wizard replace the localized title.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }
            set
            {
                m_WizardContentTitle = value;
            }
        }

        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            // An initiator that is null, not a BaseGPRS_DTU_Info, or without ComPara leaves every
            // field as it was; the method returns true in all cases, so entering the page is never
            // refused.
            if (initiator != null)
            {
                BaseGPRS_DTU_Info gprsDtuInfo = initiator as BaseGPRS_DTU_Info;
                if (gprsDtuInfo != null && gprsDtuInfo.ComPara != null)
                {
                    this.BaudRate = gprsDtuInfo.ComPara.Baudrate;
                    this.Databit = gprsDtuInfo.ComPara.Databit;
                    this.Parity = gprsDtuInfo.ComPara.Parity;
                    this.Stopbit = gprsDtuInfo.ComPara.Stopbit;
                    this.APNName = gprsDtuInfo.ComPara.APNName;
                    this.APNUserName = gprsDtuInfo.ComPara.APNUserName;
                    // The APN password has no dependency property; it lives only in the password
                    // box and is read back from there in ExitPage.
                    this.txtAPNPassword.Password = gprsDtuInfo.ComPara.APNPassword;
                    this.SIMPINCode = gprsDtuInfo.ComPara.SIMPINCode;
                    this.SIMPUKCode = gprsDtuInfo.ComPara.SIMPUKCode;
                    this.HeartbeatInterval = gprsDtuInfo.ComPara.HeartbeatInterval;
                    this.AutoOffLineTime = gprsDtuInfo.ComPara.AutoOffLineTime;
                    this.BreakConnectionTimes = gprsDtuInfo.ComPara.BreakConnectionTimes;
                    this.BreakConnectionInterval = gprsDtuInfo.ComPara.BreakConnectionInterval;
                    this.ForwardingProtocol = gprsDtuInfo.ComPara.ForwardingProtocol;
                    this.OnlineMode = gprsDtuInfo.ComPara.OnlineMode;
                    // Sets the wake-up check boxes from the stored flags; boxes already checked
                    // stay checked, because InitWakeupValue never unchecks.
                    InitWakeupValue(gprsDtuInfo.ComPara.WakeupOnlineConfiguration);
                    // Replaces the ten rows with the stored numbers; InitSpecificNumberItems pads
                    // short lists and drops entries past the tenth.
                    InitSpecificNumberItems(gprsDtuInfo.ComPara.SpecificNumberItems);
                    // Rebuilds the ten time rows from four-byte entries; a malformed entry leaves
                    // its row partly or wholly unset.
                    InitTimeOnlineItems(gprsDtuInfo.ComPara.TimeOnlineItems);
                    this.MaliciousSMSError = gprsDtuInfo.ComPara.MaliciousSMSError;
                    this.MaliciousSMSShieldingTime = gprsDtuInfo.ComPara.MaliciousSMSShieldingTime;
                    CommunicationMode = gprsDtuInfo.ComPara.CommunicationMode;
                    RegData = gprsDtuInfo.ComPara.RegData;
                    NoDataReconnectTime = gprsDtuInfo.ComPara.NoDataReconnectTime;
                }
            }
            return true;
        }


        /// <summary>
        /// Collects the numbers of the non-empty rows in row order, so gaps are closed: numbers in
        /// the first and fourth rows come back as entries 0 and 1 and reload into the first two
        /// rows on the next EnterPage. Returns an empty list, not null, when no row has a number.
        /// </summary>
        private List<string> GetSpecificNumbers()
        {
            List<string> SpecificNumbers = new List<string>();
            if (SpecificNumberItems != null && SpecificNumberItems.Count > 0)
            {
                foreach (var item in SpecificNumberItems)
                {
                    if (!item.IsEmpty())
                    {
                        SpecificNumbers.Add(item.Number);

                    }
                }
            }
            return SpecificNumbers;
        }

        /// <summary>
        /// Packs each non-empty time row into four bytes: begin hour, begin minute, end hour, end
        /// minute. For 08:30 to 17:45 the entry is 8, 30, 17, 45. Dates and seconds are dropped,
        /// and empty rows are skipped, so later rows move up.
        /// </summary>
        private List<List<byte>> GetTimeOnlineItems()
        {
            List<List<byte>> timeOnlineItems = new List<List<byte>>();
            if (TimeOnlineItems != null && TimeOnlineItems.Count > 0)
            {
                foreach (var item in TimeOnlineItems)
                {
                    // A row whose conversion throws is dropped silently rather than stopping the
                    // save; the remaining rows are still packed.
                    try
                    {
                        if (!item.IsEmpty())
                        {
                            List<byte> timeInfo = new List<byte>();
                            // HH gives the 24-hour hour, 0 to 23, and mm the minute, 0 to 59, so
                            // each value fits in a byte.
                            timeInfo.Add((byte)Convert.ToInt32(item.BeginTime.ToString("HH")));
                            timeInfo.Add((byte)Convert.ToInt32(item.BeginTime.ToString("mm")));
                            timeInfo.Add((byte)Convert.ToInt32(item.EndTime.ToString("HH")));
                            timeInfo.Add((byte)Convert.ToInt32(item.EndTime.ToString("mm")));

                            timeOnlineItems.Add(timeInfo);
                        }
                    }
                    catch { }
                }
            }
            return timeOnlineItems;
        }


        /// <summary>
        /// Validates the input in a fixed order and stops at the first failure, showing a localized
        /// message and returning false so the wizard stays on the page. Nothing is written to
        /// ComPara until every check has passed. A dataAccepter that is null, of another type, or
        /// without ComPara skips validation and returns true.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (dataAccepter != null)
            {
                BaseGPRS_DTU_Info gprsDtuInfo = dataAccepter as BaseGPRS_DTU_Info;
                if (gprsDtuInfo != null && gprsDtuInfo.ComPara != null)
                {


                    // Tests the raw text of the input box, since an empty box cannot show up in
                    // the int property that the range check below reads.
                    if (string.IsNullOrWhiteSpace(txtHeartbeatInterval.Value))
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.HeartbeatIntervalError", this));
                        return false;
                    }
                    if (this.HeartbeatInterval < 10 || this.HeartbeatInterval > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.HeartbeatIntervalError", this));
                        return false;
                    }


                    if (string.IsNullOrWhiteSpace(txtAutoOffLineTime.Value))
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.AutoOffLineTimeError", this));
                        return false;
                    }

                    if (this.AutoOffLineTime < 1 || this.AutoOffLineTime > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.AutoOffLineTimeError", this));
                        return false;
                    }


                    // Only the text check for NoDataReconnectTime sits here; its range check
                    // follows the two break-connection checks, and both use the same message.
                    if (string.IsNullOrWhiteSpace(txtNoDataReconnectTime.Value))
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.NoDataReconnectTimeError", this));
                        return false;
                    }

                    // The break-connection settings get no text-box check, only range checks: the
                    // count must be at least 1 while the interval may be 0.
                    if (this.BreakConnectionTimes < 1 || this.BreakConnectionTimes > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.BreakConnectionTimesError", this));
                        return false;
                    }

                    if (this.BreakConnectionInterval < 0 || this.BreakConnectionInterval > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.BreakConnectionIntervalError", this));
                        return false;
                    }


                    if (NoDataReconnectTime < 10 || NoDataReconnectTime > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.NoDataReconnectTimeError", this));
                        return false;
                    }

                    // One-byte limit: 0 to 255.
                    if (this.MaliciousSMSError < 0 || this.MaliciousSMSError > 255)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.MaliciousSMSErrorError", this));
                        return false;
                    }

                    if (this.MaliciousSMSShieldingTime < 0 || this.MaliciousSMSShieldingTime > 65535)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.MaliciousSMSShieldingTimeError", this));
                        return false;
                    }

                    // Each non-empty number must encode to at most 20 bytes in GBK. Digits and
                    // ASCII symbols take one byte each and Chinese characters two, so an 11-digit
                    // number (11 bytes) passes while 11 Chinese characters (22 bytes) fail. The
                    // message shows the offending number.
                    if (SpecificNumberItems != null && SpecificNumberItems.Count > 0)
                    {
                        foreach (var item in SpecificNumberItems)
                        {
                            if (!item.IsEmpty())
                            {
                                byte[] texByte = Encoding.GetEncoding("GBK").GetBytes(item.Number);
                                if (texByte != null && texByte.Length > 20)
                                {
                                    UiMessageBox.ShowDialog(string.Format(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.SpecificNumberError", this), item.Number));
                                    return false;
                                }
                            }
                        }
                    }

                    #region
                    // Reached only after every check passed; the row collections and wake-up boxes
                    // are converted by the Get… helpers before they are stored.
                    gprsDtuInfo.ComPara.Baudrate = this.BaudRate;
                    gprsDtuInfo.ComPara.Databit = this.Databit;
                    gprsDtuInfo.ComPara.Parity = this.Parity;
                    gprsDtuInfo.ComPara.Stopbit = this.Stopbit;
                    gprsDtuInfo.ComPara.APNName = this.APNName;
                    gprsDtuInfo.ComPara.APNUserName = this.APNUserName;
                    gprsDtuInfo.ComPara.APNPassword = this.txtAPNPassword.Password;
                    gprsDtuInfo.ComPara.SIMPINCode = this.SIMPINCode;
                    gprsDtuInfo.ComPara.SIMPUKCode = this.SIMPUKCode;
                    gprsDtuInfo.ComPara.HeartbeatInterval = this.HeartbeatInterval;
                    gprsDtuInfo.ComPara.AutoOffLineTime = this.AutoOffLineTime;
                    gprsDtuInfo.ComPara.BreakConnectionTimes = this.BreakConnectionTimes;
                    gprsDtuInfo.ComPara.BreakConnectionInterval = this.BreakConnectionInterval;
                    gprsDtuInfo.ComPara.ForwardingProtocol = this.ForwardingProtocol;
                    gprsDtuInfo.ComPara.OnlineMode = this.OnlineMode;
                    gprsDtuInfo.ComPara.WakeupOnlineConfiguration = GetWakeupValue();
                    gprsDtuInfo.ComPara.SpecificNumberItems = GetSpecificNumbers();
                    gprsDtuInfo.ComPara.TimeOnlineItems = GetTimeOnlineItems();
                    gprsDtuInfo.ComPara.MaliciousSMSError = this.MaliciousSMSError;
                    gprsDtuInfo.ComPara.MaliciousSMSShieldingTime = this.MaliciousSMSShieldingTime;
                    gprsDtuInfo.ComPara.CommunicationMode = this.CommunicationMode;
                    gprsDtuInfo.ComPara.RegData = this.RegData;
                    gprsDtuInfo.ComPara.NoDataReconnectTime = this.NoDataReconnectTime;
                    #endregion


                }
            }
            return true;
        }

        /// <summary>
        /// Builds the wake-up flags by ORing the integer Tag of each checked box; unchecked boxes
        /// add nothing, so with none checked the result is 0. The Tag values are set outside this
        /// class and must convert to int.
        /// </summary>
        private int GetWakeupValue()
        {
            int retValue = 0;

            // IsChecked is a nullable bool, and the cast throws if a box is ever in the
            // indeterminate state, so the boxes must stay two-state.
            if ((bool)cbWakeup1.IsChecked)
            {
                retValue |= (Convert.ToInt32(cbWakeup1.Tag));
            }
            if ((bool)cbWakeup2.IsChecked)
            {
                retValue |= (Convert.ToInt32(cbWakeup2.Tag));
            }
            if ((bool)cbWakeup4.IsChecked)
            {
                retValue |= (Convert.ToInt32(cbWakeup4.Tag));
            }


            return retValue;
        }


        /// <summary>
        /// The inverse of GetWakeupValue: checks a box when every bit of its Tag is set in value.
        /// Boxes are only ever set to checked, never cleared, so a box left checked from earlier
        /// stays checked even if its flag is now absent.
        /// </summary>
        private void InitWakeupValue(int value)
        {
            int checkTag1 = Convert.ToInt32(cbWakeup1.Tag);
            int checkTag2 = Convert.ToInt32(cbWakeup2.Tag);
            int checkTag4 = Convert.ToInt32(cbWakeup4.Tag);
            // Testing (value & tag) == tag rather than != 0 means a tag with several bits needs
            // all of them set; a tag of 0 would always match.
            if ((value & checkTag1) == checkTag1)
            {
                cbWakeup1.IsChecked = true;
            }
            if ((value & checkTag2) == checkTag2)
            {
                cbWakeup2.IsChecked = true;
            }
            if ((value & checkTag4) == checkTag4)
            {
                cbWakeup4.IsChecked = true;
            }
        }


        /// <summary>
        /// 初始化波特率列表
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitBaudrateList()
        {
            // Keys are positions 0 to 8, not rates; ComPara.Baudrate stores the key, so choosing
            // 115200 stores 8. An override that changes the keys changes which rate a stored value
            // selects.
            var baudrateList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,"1200"),
                new KeyValuePair<int, string>(1,"2400"),
                new KeyValuePair<int, string>(2,"4800"),
                new KeyValuePair<int, string>(3,"9600"),
                new KeyValuePair<int, string>(4,"19200"),
                new KeyValuePair<int, string>(5,"38400"),
                new KeyValuePair<int, string>(6,"56000"),
                new KeyValuePair<int, string>(7,"57600"),
                new KeyValuePair<int, string>(8,"115200")
            };
            return baudrateList;
        }

        /// <summary>
        /// 初始化数据位
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitDatabitList()
        {
            // Offers only key 3, labelled 8, which is also the Databit default; a stored value
            // other than 3 matches no entry.
            var databitList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(3,"8"),
            };

            return databitList;
        }

        /// <summary>
        /// 初始化校验列表
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitParityList()
        {
            // Keys 0 to 4 in order. The labels come from the shared Common resources, looked up
            // without the page as owner, unlike the page-specific lists below.
            var parityList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
                new KeyValuePair<int, string>(2,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(3,MultiLanguageHelper.GetMultiLanguage("Common.Spaces")),
                new KeyValuePair<int, string>(4,MultiLanguageHelper.GetMultiLanguage("Common.Mark")),
            };

            return parityList;
        }

        /// <summary>
        /// 初始化停止位列表
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitStopbitList()
        {
            // Keys 0 and 2 only; key 1 is not offered, so a stored 1 has no label.
            var stopbitList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,"1"),
                new KeyValuePair<int, string>(2,"2"),
            };

            return stopbitList;
        }

        private List<KeyValuePair<int, string>> InitForwardingProtocolList()
        {
            // Key 3 is listed before key 2, so the display order differs from key order; the
            // stored value is the key, whatever its position.
            var protocolList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol0",this)),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol1",this)),
                new KeyValuePair<int, string>(3,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol3",this)),
                new KeyValuePair<int, string>(2,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Protocol2",this)),
            };
            return protocolList;
        }

        private List<KeyValuePair<int, string>> InitOnlineModeList()
        {
            // Keys 0 to 2, labelled from this page's resources.
            var onlineModeList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode0",this)),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode1",this)),
                new KeyValuePair<int, string>(2,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.OnlineMode2",this)),

            };
            return onlineModeList;
        }

        /// <summary>
        /// Always leaves exactly ten rows: stored numbers fill rows from the top, the rest stay
        /// empty, and numbers past the tenth are dropped. With three numbers, rows 0 to 2 get them
        /// and rows 3 to 9 are blank. The Loaded handler calls it with no argument to create blank
        /// rows.
        /// </summary>
        private void InitSpecificNumberItems(List<string> specificNumbers = null)
        {
            // Clears rather than replaces the collection, so bindings to this collection object
            // see the change.
            this.SpecificNumberItems.Clear();
            for (int i = 0; i < 10; i++)
            {
                SpecificNumberItem item = new SpecificNumberItem();
                if (specificNumbers != null && specificNumbers.Count > i)
                {
                    item.Number = specificNumbers[i];
                }

                this.SpecificNumberItems.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds exactly ten time rows from four-byte entries in the layout GetTimeOnlineItems
        /// writes: begin hour, begin minute, end hour, end minute. Entries past the tenth are
        /// ignored, and a null or empty entry leaves its row as a new TimeOnlineItem.
        /// </summary>
        private void InitTimeOnlineItems(List<List<byte>> timeOnlineItems = null)
        {
            this.TimeOnlineItems.Clear();
            for (int i = 0; i < 10; i++)
            {
                TimeOnlineItem item = new TimeOnlineItem();


                // An entry with fewer than four bytes, an hour above 23 or a minute above 59 makes
                // the indexer or DateTime throw. The exception is swallowed and the row is still
                // added, with BeginTime possibly set while EndTime keeps the value of a new
                // TimeOnlineItem.
                try
                {
                    if (timeOnlineItems != null && timeOnlineItems.Count > i)
                    {
                        List<byte> timeInfo = timeOnlineItems[i];
                        if (timeInfo != null && timeInfo.Count > 0)
                        {
                            // Only hour and minute are stored, so today's date and the current
                            // second fill the rest; the entry 8, 30, 17, 45 gives 08:30 and 17:45
                            // today.
                            DateTime now = DateTime.Now;

                            item.BeginTime = new DateTime(
                                now.Year, now.Month, now.Day, Convert.ToInt32(timeInfo[0].ToString()),
                                Convert.ToInt32(timeInfo[1].ToString()), now.Second);

                            item.EndTime = new DateTime(
                                now.Year, now.Month, now.Day, Convert.ToInt32(timeInfo[2].ToString()),
                                Convert.ToInt32(timeInfo[3].ToString()), now.Second);
                        }
                    }

                }
                catch { }

                this.TimeOnlineItems.Add(item);

            }
        }

        /// <summary>
        /// Keys 0 and 1, labelled from this page's resources; CommunicationModeList stays null
        /// until Init assigns this list.
        /// </summary>
        private List<KeyValuePair<int, string>> InitCommunicationModeList()
        {
            var CommunicationMode = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.ClundServerModel",this)),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.DirectConnectModel",this)),

            };
            return CommunicationMode;
        }

        #endregion
    }
}

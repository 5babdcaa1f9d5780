/*
 * Shows a WPF wizard page for setting the serial-port and socket parameters of one device model.
 * The constructor stores the model id, and then each virtual Init* method fills the option lists
 * that are exposed as dependency properties. The work-mode list and two visibility flags come from
 * the device model's configuration, looked up by that id. Choosing a socket work type runs a
 * property-changed callback that derives the TCP and client flags from the chosen key. As an
 * IWizardContent, entering the page always succeeds, and leaving is refused when com parameters
 * exist but the interval timeout box is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Windows.Common;
using LanraBex.Entity;
using LanraBex.Windows.Controls.Editor;
using System.Net;
using System.Net.Sockets;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;


namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// DataDistributionBatchComSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataDistributionBatchComSettingPage : UserControl, IWizardContent
    {
        #region 字段
        /// <summary>
        /// Device model id passed to the constructor; InitWorkModeList reads it to fetch the
        /// model's configuration.
        /// </summary>
        private int m_ModelId;
        /// <summary>
        /// Localized once, when the page is constructed; the WizardContentTitle setter can
        /// overwrite it afterwards.
        /// </summary>
        private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("DataDistributionBatchComSettingPage.Title", typeof(DataDistributionBatchComSettingPage));
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="modelId">设备型号</param>
        public DataDistributionBatchComSettingPage(int modelId)
        {
            InitializeComponent();
            // Must be assigned before Init runs, because InitWorkModeList looks up the
            // configuration by this id; calling Init first would query the default id 0.
            m_ModelId = modelId;
            Init();
        }

        #region 方法
        private void Init()
        {
            // Each list goes through its dependency-property setter, so every page instance gets
            // its own list instead of the single default list registered in metadata. Because the
            // Init methods are virtual, a derived page can supply other options; InitWorkModeList
            // also sets the two visibility properties as a side effect.
            SocketWorkTypeList = InitSocketWorkTypeList();
            BaudrateList = InitBaudrateList();
            DatabitList = InitDatabitList();
            FlowCtrlList = InitFlowCtrlList();
            ParityList = InitParityList();
            StopbitList = InitStopbitList();
            WorkModeList = InitWorkModeList();
            CollectCycleItems = InitCollectCycleItems();
        }


        #endregion
        #region 字段
        /// <summary>
        /// Like the other wrappers below, this reads and writes only through GetValue/SetValue.
        /// Values set in code and values set by bindings therefore share one store and raise the
        /// same change notifications.
        /// </summary>
        public List<KeyValuePair<int, string>> SocketWorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(SocketWorkTypeListProperty); }
            set { SetValue(SocketWorkTypeListProperty, value); }
        }
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }
        public List<KeyValuePair<int, string>> WorkModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkModeListProperty); }
            set { SetValue(WorkModeListProperty, value); }
        }
        public List<KeyValuePair<int, string>> FlowCtrlList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowCtrlListProperty); }
            set { SetValue(FlowCtrlListProperty, value); }
        }
        /// <summary>
        /// Starts as the shared default ComParameters from the metadata unless assigned; ExitPage
        /// validates the timeout only while this is non-null.
        /// </summary>
        public ComParameters CurrentComInfo
        {
            get { return (ComParameters)GetValue(CurrentComInfoProperty); }
            set { SetValue(CurrentComInfoProperty, value); }
        }
        /// <summary>
        /// The local-IP button writes its result into PeerName on this object and does nothing when
        /// it is null.
        /// </summary>
        public SocketParameters CurrentSocketInfo
        {
            get { return (SocketParameters)GetValue(CurrentSocketInfoProperty); }
            set { SetValue(CurrentSocketInfoProperty, value); }
        }
        /// <summary>
        /// Every change of this value runs the callback registered below, which recomputes
        /// IsUseTCPWorkType and IsUseClientWorkType.
        /// </summary>
        public KeyValuePair<int, string> SocketWorkTypeSelectedItem
        {
            get { return (KeyValuePair<int, string>)GetValue(SocketWorkTypeSelectedItemProperty); }
            set { SetValue(SocketWorkTypeSelectedItemProperty, value); }
        }
        public bool IsUseTCPWorkType
        {
            get { return (bool)GetValue(IsUseTCPWorkTypeProperty); }
            set { SetValue(IsUseTCPWorkTypeProperty, value); }
        }
        public bool IsUseClientWorkType
        {
            get { return (bool)GetValue(IsUseClientWorkTypeProperty); }
            set { SetValue(IsUseClientWorkTypeProperty, value); }
        }
        public bool IsLocalPortIncrease
        {
            get { return (bool)GetValue(IsLocalPortIncreaseProperty); }
            set { SetValue(IsLocalPortIncreaseProperty, value); }
        }
        public bool IsPeerPortIncrease
        {
            get { return (bool)GetValue(IsPeerPortIncreaseProperty); }
            set { SetValue(IsPeerPortIncreaseProperty, value); }
        }
        /// <summary>
        /// Set from the model configuration in InitWorkModeList: Visible when the configuration
        /// flag is true, otherwise Collapsed.
        /// </summary>
        public Visibility ComWorkModeVisibility
        {
            get { return (Visibility)GetValue(ComWorkModeVisibilityProperty); }
            set { SetValue(ComWorkModeVisibilityProperty, value); }
        }
        public Visibility FlowCtrlVisibility
        {
            get { return (Visibility)GetValue(FlowCtrlVisibilityProperty); }
            set { SetValue(FlowCtrlVisibilityProperty, value); }
        }
        public bool IsUseSocket
        {
            get { return (bool)GetValue(IsUseSocketProperty); }
            set { SetValue(IsUseSocketProperty, value); }
        }
        public List<KeyValuePair<int, string>> CollectCycleItems
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(CollectCycleItemsProperty); }
            set { SetValue(CollectCycleItemsProperty, value); }
        }
        /// <summary>
        /// The default list in each of these registrations is created once and shared by every
        /// instance that has not set its own value; Init replaces it per instance.
        /// </summary>
        public static readonly DependencyProperty SocketWorkTypeListProperty = DependencyProperty.Register("SocketWorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty DatabitListProperty = DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty StopbitListProperty = DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty WorkModeListProperty = DependencyProperty.Register("WorkModeList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        public static readonly DependencyProperty FlowCtrlListProperty = DependencyProperty.Register("FlowCtrlList", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));
        /// <summary>
        /// The default ComParameters and SocketParameters are also single instances created at
        /// registration, so pages that never assign their own read the same object.
        /// </summary>
        public static readonly DependencyProperty CurrentComInfoProperty = DependencyProperty.Register("CurrentComInfo", typeof(ComParameters), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new ComParameters()));
        public static readonly DependencyProperty CurrentSocketInfoProperty = DependencyProperty.Register("CurrentSocketInfo", typeof(SocketParameters), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new SocketParameters()));
        /// <summary>
        /// The callback reads the new key from the page itself rather than from the event args. Any
        /// exception inside it is swallowed, so a failure leaves both flags unchanged.
        /// </summary>
        public static readonly DependencyProperty SocketWorkTypeSelectedItemProperty = DependencyProperty.Register("SocketWorkTypeSelectedItem", typeof(KeyValuePair<int, string>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(new KeyValuePair<int, string>(), (obj, arsg) =>
            {
                try
                {
                    var winComServicePage = obj as DataDistributionBatchComSettingPage;
                    if (winComServicePage != null)
                    {
                        int workTypeId = winComServicePage.SocketWorkTypeSelectedItem.Key;
                        // Keys follow InitSocketWorkTypeList: 0 and 1 are the TCP entries, 2 and 3
                        // the UDP entries. Key 3 (UDP_Normal) gives TCP false, and key 1 (TCP
                        // Server) gives TCP true.
                        if (workTypeId > 1)
                        {
                            winComServicePage.IsUseTCPWorkType = false;
                        }
                        else
                        {
                            winComServicePage.IsUseTCPWorkType = true;
                        }

                        // Keys 0 (TCP Client) and 2 (UDP_Appointed) count as client types. Key 1
                        // therefore gives TCP true and client false, and key 3 gives false for
                        // both.
                        if (workTypeId == 0 || workTypeId == 2)
                        {
                            winComServicePage.IsUseClientWorkType = true;
                        }
                        else
                        {
                            winComServicePage.IsUseClientWorkType = false;
                        }
                    }
                }
                catch
                { }
            }));
        /// <summary>
        /// Both defaults are true, which matches key 0 (TCP Client), the key of a default
        /// KeyValuePair. The flags are right before any selection change fires the callback.
        /// </summary>
        public static readonly DependencyProperty IsUseTCPWorkTypeProperty = DependencyProperty.Register("IsUseTCPWorkType", typeof(bool), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsUseClientWorkTypeProperty = DependencyProperty.Register("IsUseClientWorkType", typeof(bool), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsLocalPortIncreaseProperty = DependencyProperty.Register("IsLocalPortIncrease", typeof(bool), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsPeerPortIncreaseProperty = DependencyProperty.Register("IsPeerPortIncrease", typeof(bool), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ComWorkModeVisibilityProperty = DependencyProperty.Register("ComWorkModeVisibility", typeof(Visibility), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty FlowCtrlVisibilityProperty = DependencyProperty.Register("FlowCtrlVisibility", typeof(Visibility), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsUseSocketProperty = DependencyProperty.Register("IsUseSocket", typeof(bool), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(true));
        /// <summary>
        /// Unlike the other lists this defaults to null, so until Init assigns it a binding sees no
        /// items.
        /// </summary>
        public static readonly DependencyProperty CollectCycleItemsProperty =
            DependencyProperty.Register("CollectCycleItems", typeof(List<KeyValuePair<int, string>>), typeof(DataDistributionBatchComSettingPage), new UIPropertyMetadata(null));
        #endregion
       
        #region WizardWindow.IWizardContent 成员

        /// <summary>
        /// Returns whatever m_WizardContentTitle holds: the localized title unless a caller has set
        /// another string.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }
            set { m_WizardContentTitle = value; }
        }

        /// <summary>
        /// Ignores initiator and accepts entry unconditionally; no fields are loaded or reset here.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            return true;
        }

        /// <summary>
        /// Returns false after showing a localized message when com parameters are present and the
        /// interval timeout text is empty or only whitespace, since Trim reduces that to "".
        /// Otherwise returns true. dataAccepter is not used.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (CurrentComInfo != null)
            {
                if (txtIntervalTimeout.Value.Trim() == "")
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DataDistributionBatchComSettingPage.InputIntervalTimeout", this), null);
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// 初始化网口工作方式
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitSocketWorkTypeList()
        {
            // The keys 0 to 3 are exactly the values the SocketWorkTypeSelectedItem callback tests
            // (> 1 and 0 or 2); renumbering them here changes the derived flags.
            return new List<KeyValuePair<int, string>>() { 
                    new KeyValuePair<int, string>(0, "TCP Client"),
                    new KeyValuePair<int, string>(1, "TCP Server"),
                    new KeyValuePair<int, string>(2, "UDP_Appointed"),  
                    new KeyValuePair<int, string>(3, "UDP_Normal"),     
                };
        }

        /// <summary>
        ///初始化波特率
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitBaudrateList()
        {
            // Each key is the baud rate itself and the text is its decimal form, so the selected
            // key can be used as the rate without a lookup.
            return new List<KeyValuePair<int, string>>() { 
                    new KeyValuePair<int, string>(300, "300"),
                    new KeyValuePair<int, string>(600, "600"),
                    new KeyValuePair<int, string>(1200, "1200"),
                    new KeyValuePair<int, string>(2400, "2400"),    
                    new KeyValuePair<int, string>(4800, "4800"), 
                    new KeyValuePair<int, string>(9600, "9600"),
                    new KeyValuePair<int, string>(19200, "19200"),
                    new KeyValuePair<int, string>(28800, "28800"),
                    new KeyValuePair<int, string>(38400, "38400"), 
                    new KeyValuePair<int, string>(57600, "57600"),
                    new KeyValuePair<int, string>(115200, "115200"),     
                };
        }

        /// <summary>
        /// 初始化数据位
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitDatabitList()
        {
            // Data bits offered are 6, 7 and 8, with the key equal to the bit count.
            return new List<KeyValuePair<int, string>>() { 
                new KeyValuePair<int, string>(6, "6"),
                new KeyValuePair<int, string>(7, "7"),
                new KeyValuePair<int, string>(8, "8"),  
            };
        }

        /// <summary>
        /// 初始化校验
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitParityList()
        {
            // Parity keys run 0 to 4 (none, odd, even, mark, space); only the display text is
            // localized, so the keys stay the same in every language.
            return new List<KeyValuePair<int, string>>() { 
                    new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                    new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                    new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),  
                    new KeyValuePair<int, string>(3,MultiLanguageHelper.GetMultiLanguage("Common.Mark")),    
                    new KeyValuePair<int, string>(4, MultiLanguageHelper.GetMultiLanguage("Common.Spaces")), 
            };
        }

        /// <summary>
        /// 初始化停止位
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitStopbitList()
        {
            // Stop bits 1 and 2, with the key equal to the count; no 1.5 option is offered.
            return new List<KeyValuePair<int, string>>() { 
                new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "2"),  
            };
        }

        /// <summary>
        /// 串口工作方式
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitWorkModeList()
        {
            // The result depends on m_ModelId being set already. The returned list is
            // configInfo.ComWorkModeList itself rather than a new list.
            DeviceModelConfigInfo configInfo = DeviceModelManager.Singleton.GetModelConfig(m_ModelId);

            // The two visibility properties are set here rather than in Init, so a subclass that
            // overrides this method without calling the base keeps both at their Visible defaults.
            ComWorkModeVisibility = configInfo.WorkModeVisibility ? Visibility.Visible : Visibility.Collapsed;
            FlowCtrlVisibility = configInfo.FlowCtrlVisibility ? Visibility.Visible : Visibility.Collapsed;
            return configInfo.ComWorkModeList;
        }
        /// <summary>
        /// 串口流控方式
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<int, string>> InitFlowCtrlList()
        {
            // Flow control keys: 0 for none (localized text), 1 for RTS/CTS hardware handshaking,
            // 2 for XON/XOFF software handshaking.
            return new List<KeyValuePair<int, string>>() { 
                    new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.NoFlowCtrl")),
                    new KeyValuePair<int, string>(1, "RTS / CTS"),
                    new KeyValuePair<int, string>(2, "XON / XOFF"),  
            };
        }

        /// <summary>
        /// Collect cycle options: key 1 for the localized "slow" text and key 2 for "fast"; there
        /// is no key 0.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitCollectCycleItems()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(1,MultiLanguageHelper.GetMultiLanguage("Common.Slow")),
                new KeyValuePair<int,string>(2,MultiLanguageHelper.GetMultiLanguage("Common.Fast"))
            };
        }

        /// <summary>
        /// Click handler that writes the address found by GetLocalIP into the socket parameters'
        /// PeerName as a string; it does nothing if CurrentSocketInfo is null.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSocketInfo != null)
            {
                CurrentSocketInfo.PeerName = GetLocalIP().ToString();
            }
        }
        
        /// <summary>
        /// Resolves the host's own name through DNS and scans the returned addresses in order.
        /// </summary>
        private IPAddress GetLocalIP()
        {
            IPAddress[] addr = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // Fallback returned when no address passes the filter below, for example when only
            // IPv6 addresses are found.
            IPAddress isLocalIP = IPAddress.Parse("127.0.0.1");
            foreach (IPAddress ip in addr)
            {
                if (!ip.IsIPv6LinkLocal && ip.ToString().Length < 16 && !ip.ToString().Contains(":"))
                {
                    isLocalIP = ip;
                    break;
                }
            }

            return isLocalIP;
        }
    }
}

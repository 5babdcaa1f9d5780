/*
 * Edits the Wi-Fi settings of one device as a wizard page. The first time EnterPage runs, the page
 * copies the fields of the _660SubDeviceInfo it holds into dependency properties and the two
 * password boxes. ExitPage copies the edited values back into that same object, so the caller sees
 * the changes through the instance it passed in. Init fills the network type and channel lists
 * that the page offers for choice.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// WIFI660DeviceSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class WIFI660DeviceSettingPage : UserControl, IWizardContent
    {
        #region 成员变量
        /// <summary>
        /// Shared with the caller, and ExitPage writes into it directly. It must not be null by the
        /// time EnterPage runs.
        /// </summary>
        _660SubDeviceInfo m_DeviceInfo;
        /// <summary>
        /// Set on the first EnterPage. It guards both the loading and the writing back.
        /// </summary>
        bool m_IsLoadedData;
        #endregion

        #region 属性定义
        public static readonly DependencyProperty NetWorkTypeProperty =
            DependencyProperty.Register("NetWorkType", typeof(int), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(0));
        /// <summary>
        /// 网络类型
        /// </summary>
        public int NetWorkType
        {
            get { return (int)GetValue(NetWorkTypeProperty); }
            set { this.SetValue(NetWorkTypeProperty, value); }
        }

        /// <summary>
        /// Init fills this with the single pair (0, "AP"), which matches NetWorkType's default of
        /// 0.
        /// </summary>
        public static readonly DependencyProperty NetWorkTypeListProperty =
            DependencyProperty.Register("NetWorkTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(null));
        /// <summary>
        /// 网络类型列表
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> NetWorkTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(NetWorkTypeListProperty); }
            set { this.SetValue(NetWorkTypeListProperty, value); }
        }

        /// <summary>
        /// Defaults to 6, one of the 1 to 11 values that Init puts in APChannelList.
        /// </summary>
        public static readonly DependencyProperty APChannelProperty =
            DependencyProperty.Register("APChannel", typeof(int), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(6));
        /// <summary>
        /// AP信道
        /// </summary>
        public int APChannel
        {
            get { return (int)GetValue(APChannelProperty); }
            set { this.SetValue(APChannelProperty, value); }
        }

        public static readonly DependencyProperty APChannelListProperty =
            DependencyProperty.Register("APChannelList", typeof(List<int>), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(null));
        /// <summary>
        /// AP信道列表
        /// </summary>
        public List<int> APChannelList
        {
            get { return (List<int>)GetValue(APChannelListProperty); }
            set { this.SetValue(APChannelListProperty, value); }
        }

        public static readonly DependencyProperty APSSIDProperty =
            DependencyProperty.Register("APSSID", typeof(string), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(""));

        /// <summary>
        /// AP SSID
        /// </summary>
        public string APSSID
        {
            get { return (string)GetValue(APSSIDProperty); }
            set { this.SetValue(APSSIDProperty, value); }
        }

        public static readonly DependencyProperty STASSIDProperty =
            DependencyProperty.Register("STASSID", typeof(string), typeof(WIFI660DeviceSettingPage), new UIPropertyMetadata(""));

        /// <summary>
        /// STA SSID
        /// </summary>
        public string STASSID
        {
            get { return (string)GetValue(STASSIDProperty); }
            set { this.SetValue(STASSIDProperty, value); }
        }

        /// <summary>
        /// 向导页标题
        /// </summary>
        public string WizardContentTitle { get; set; }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public WIFI660DeviceSettingPage(NetDevice netDevice, _660SubDeviceInfo deviceInfo)
        {
            m_DeviceInfo = deviceInfo;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            ObservableCollection<KeyValuePair<int, string>> cmbDataSource = new ObservableCollection<KeyValuePair<int, string>>();
            cmbDataSource.Add(new KeyValuePair<int, string>(0, "AP"));
            NetWorkTypeList = cmbDataSource;

            List<int> apChannelList = new List<int>();
            // Produces channels 1 through 11, eleven entries in all.
            for (int i = 1; i <= 11; i++)
            {
                apChannelList.Add(i);
            }
            APChannelList = apChannelList;
        }

        /// <summary>
        /// 显示前初始化数据
        /// <param name="initiator">调用页面</param>
        /// </summary>
        public bool EnterPage(object initiator)
        {
            // Values load only on the first entry. Leaving the page and coming back keeps the
            // user's edits instead of resetting them to the stored values.
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;
                NetWorkType = m_DeviceInfo.NetWorkType;
                APChannel = m_DeviceInfo.APChannel;
                APSSID = m_DeviceInfo.APSSID;
                // PasswordBox.Password is not a dependency property, so both passwords are set on
                // the controls directly rather than through bound properties.
                txtAPPwd.Password = m_DeviceInfo.APPwd;
                STASSID = m_DeviceInfo.STASSID;
                txtSTAPwd.Password = m_DeviceInfo.STAPwd;
            }
            return true;
        }

        /// <summary>
        /// 退出界面
        /// </summary>
        /// <param name="dataAccepter">数据接收者</param>
        public bool ExitPage(object dataAccepter)
        {
            // If the page was never entered, nothing was loaded. Writing back would then copy the
            // defaults (type 0, channel 6, empty SSIDs and passwords) over the device's settings,
            // so returning early leaves them unchanged.
            if (!m_IsLoadedData)
            {
                return true;
            }
            // All six values are copied back on each exit, including ones the user did not touch.
            // The method always returns true.
            m_DeviceInfo.NetWorkType = NetWorkType;
            m_DeviceInfo.APChannel = APChannel;
            m_DeviceInfo.APSSID = APSSID;
            m_DeviceInfo.APPwd = txtAPPwd.Password;
            m_DeviceInfo.STASSID = STASSID;
            m_DeviceInfo.STAPwd = txtSTAPwd.Password;
            return true;
        }
    }
}

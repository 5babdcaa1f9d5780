using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Interaction logic for WIFIDeviceSettingPage.xaml
    /// </summary>
    public partial class WIFIDeviceSettingPage : UserControl, IWizardContent
    {
        NetDevice m_NetDevice = null;
        _452SubDeviceInfo m_DeviceInfo = null;

        /// <summary>
        /// The page edits deviceInfo in place. netDevice must not be null, because Init reads its
        /// ModelId, so both fields are set before Init runs.
        /// </summary>
        public WIFIDeviceSettingPage(NetDevice netDevice, _452SubDeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// The XAML sets the control itself as its DataContext, so its bindings resolve to the
        /// dependency properties below.
        /// </summary>
        private void Init()
        {
            //Network Type
            ObservableCollection<KeyValuePair<int, String>> netWorkTypeList = new ObservableCollection<KeyValuePair<int, String>>();
            netWorkTypeList.Add(new KeyValuePair<int, string>(0, "AP"));
            // Models 640 and 643 get only AP mode: STA is left out of the list and the STA fields
            // are hidden. EnterPage and ExitPage still copy the hidden STA values in and back out.
            if (m_NetDevice.ModelId == 640 || m_NetDevice.ModelId == 643)
            {
                this.STAParamVisible = Visibility.Collapsed;
            }
            else
            {
                netWorkTypeList.Add(new KeyValuePair<int, string>(1, "STA"));
            }
            NetWorkTypeList = netWorkTypeList;

            //AP Channel
            List<int> apChannelList = new List<int>();
            // Channels 1 to 11. The registered default of 6 applies only until EnterPage copies in
            // the device's channel.
            for (int i = 1; i <= 11; i++)
            {
                apChannelList.Add(i);
            }
            APChannelList = apChannelList;

        }

		// Using a DependencyProperty as the backing store for NetWorkType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NetWorkTypeProperty =
            DependencyProperty.Register("NetWorkType", typeof(int), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// Holds the Key of the selected NetWorkTypeList entry: 0 for AP, 1 for STA.
        /// </summary>
        public int NetWorkType
        {
            get { return (int)GetValue(NetWorkTypeProperty); }
            set { SetValue(NetWorkTypeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NetWorkTypeList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NetWorkTypeListProperty =
            DependencyProperty.Register("NetWorkTypeList", typeof(ObservableCollection<KeyValuePair<int, String>>), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(null));

        public ObservableCollection<KeyValuePair<int, String>> NetWorkTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, String>>)GetValue(NetWorkTypeListProperty); }
            set { SetValue(NetWorkTypeListProperty, value); }
        }

        // Using a DependencyProperty as the backing store for APChannel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty APChannelProperty =
            DependencyProperty.Register("APChannel", typeof(int), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(6));

        public int APChannel
        {
            get { return (int)GetValue(APChannelProperty); }
            set { SetValue(APChannelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for APChannelList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty APChannelListProperty =
            DependencyProperty.Register("APChannelList", typeof(List<int>), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(null));

        public List<int> APChannelList
        {
            get { return (List<int>)GetValue(APChannelListProperty); }
            set { SetValue(APChannelListProperty, value); }
        }

        // Using a DependencyProperty as the backing store for APSSID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty APSSIDProperty =
            DependencyProperty.Register("APSSID", typeof(string), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(""));

        public string APSSID
        {
            get { return (string)GetValue(APSSIDProperty); }
            set { SetValue(APSSIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for STASSID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty STASSIDProperty =
            DependencyProperty.Register("STASSID", typeof(string), typeof(WIFIDeviceSettingPage), new UIPropertyMetadata(""));

        public string STASSID
        {
            get { return (string)GetValue(STASSIDProperty); }
            set { SetValue(STASSIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for STAParamVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty STAParamVisibleProperty =
            DependencyProperty.Register("STAParamVisible", typeof(Visibility), typeof(WIFIDeviceSettingPage), new PropertyMetadata(Visibility.Visible));

        public Visibility STAParamVisible
        {
            get { return (Visibility)GetValue(STAParamVisibleProperty); }
            set { SetValue(STAParamVisibleProperty, value); }
        }
        
        /// <summary>
        /// Set on the first EnterPage. Because loading happens only once, the user's edits survive
        /// when the wizard comes back to this page.
        /// </summary>
        private bool m_IsLoadedData = false;
        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;

                this.NetWorkType = m_DeviceInfo.NetWorkType;
                this.APChannel = m_DeviceInfo.APChannel;
                this.APSSID = m_DeviceInfo.APSSID;
                // PasswordBox.Password is not a dependency property and cannot be bound. Both
                // passwords are therefore copied by hand, here and in ExitPage.
                this.txtAPPwd.Password = m_DeviceInfo.APPwd;
                this.STASSID = m_DeviceInfo.STASSID;
                this.txtSTAPwd.Password = m_DeviceInfo.STAPwd;
            }

            // Always true, so this page never blocks wizard navigation. ExitPage behaves the same.
            return true;
        }
        
        /// <summary>
        /// 退出页面
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            // If the page was never shown, the properties still hold their registered defaults
            // (channel 6, empty SSIDs). Copying them out would overwrite the device's stored
            // values.
            if (!m_IsLoadedData)
            {
                return true;
            }

            m_DeviceInfo.NetWorkType = this.NetWorkType;
            m_DeviceInfo.APChannel = this.APChannel;
            m_DeviceInfo.APSSID = this.APSSID;
            m_DeviceInfo.APPwd = this.txtAPPwd.Password;
            m_DeviceInfo.STASSID = this.STASSID;
            m_DeviceInfo.STAPwd = this.txtSTAPwd.Password;

            return true;
        }
        /// <summary>
        /// 标题
        /// </summary>
        public string WizardContentTitle
        {
            get;
            set;
        }
    }
}

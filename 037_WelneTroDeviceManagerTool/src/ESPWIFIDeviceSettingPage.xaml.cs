/*
 * Backs a wizard page that edits a sub-device's Wi-Fi settings: work mode (AP or STA), AP band and
 * channel, SSIDs, passwords, and static IP or DHCP. The constructor uses the device's ModelId to
 * decide which parameter groups are shown, then builds the option lists. The first time the page
 * is shown, EnterPage copies the device info into the bound properties, and ExitPage copies the
 * edited values back. Frequency and APChannel are linked through change callbacks and two private
 * fields, so switching band swaps the channel list and restores the channel last chosen in that
 * band.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using System.Collections.ObjectModel;

namespace WelneTro.DeviceManagerTool
{
    public partial class ESPWIFIDeviceSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Device whose ModelId decides which controls are shown; when it is null, the registered
        /// default visibilities stay.
        /// </summary>
        private NetDevice m_NetDevice;
        /// <summary>
        /// Settings record that EnterPage reads from and ExitPage writes into.
        /// </summary>
        private _468SubDeviceInfo m_DeviceInfo;

        /// <summary>
        /// Set by the first EnterPage. Later entries therefore don't reload over edits, and
        /// ExitPage doesn't write back values that were never loaded.
        /// </summary>
        private bool m_IsLoadedData;

        /// <summary>
        /// Selected work mode, matched against the NetWorkTypeList keys: 0 is AP, 1 is STA.
        /// </summary>
        public static readonly DependencyProperty NetWorkTypeProperty =
            DependencyProperty.Register("NetWorkType", typeof(int), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(0));

        public int NetWorkType
        {
            get { return (int)GetValue(NetWorkTypeProperty); }
            set { SetValue(NetWorkTypeProperty, value); }
        }

        public static readonly DependencyProperty NetWorkTypeListProperty =
            DependencyProperty.Register("NetWorkTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(null));

        public ObservableCollection<KeyValuePair<int, string>> NetWorkTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(NetWorkTypeListProperty); }
            set { SetValue(NetWorkTypeListProperty, value); }
        }

        /// <summary>
        /// Selected band: 0 for 2.4G and 1 for 5.8G, as built in Init. Each change rebuilds
        /// APChannelList through InitAPChannel; assigning the value it already has raises no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty FrequencyProperty =
            DependencyProperty.Register("Frequency", typeof(int), typeof(ESPWIFIDeviceSettingPage),
                new PropertyMetadata(0, new PropertyChangedCallback(
                    delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                    {
                        ESPWIFIDeviceSettingPage page = obj as ESPWIFIDeviceSettingPage;
                        if (page != null)
                        {
                            page.InitAPChannel();
                        }
                    })));

        public int Frequency
        {
            get { return (int)GetValue(FrequencyProperty); }
            set { SetValue(FrequencyProperty, value); }
        }

        /// <summary>
        /// Collapsed by default; the constructor shows it only for ModelId 656 to 659, the models
        /// that also get a FrequencyList.
        /// </summary>
        public static readonly DependencyProperty FrequencyVisibilityProperty =
            DependencyProperty.Register("FrequencyVisibility", typeof(Visibility), typeof(ESPWIFIDeviceSettingPage),
                new PropertyMetadata(Visibility.Collapsed));

        public Visibility FrequencyVisibility
        {
            get { return (Visibility)GetValue(FrequencyVisibilityProperty); }
            set { SetValue(FrequencyVisibilityProperty, value); }
        }

        public static readonly DependencyProperty FrequencyListProperty =
            DependencyProperty.Register("FrequencyList", typeof(List<KeyValuePair<int, string>>), typeof(ESPWIFIDeviceSettingPage),
                new PropertyMetadata(null));

        public List<KeyValuePair<int, string>> FrequencyList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FrequencyListProperty); }
            set { SetValue(FrequencyListProperty, value); }
        }

        /// <summary>
        /// Chosen AP channel, default 6. Each change is remembered in m_LastChannel1 or
        /// m_LastChannel2 according to the current Frequency, so switching back to a band can
        /// restore it. For example, picking 153 while Frequency is 1 sets m_LastChannel2 to 153.
        /// </summary>
        public static readonly DependencyProperty APChannelProperty =
            DependencyProperty.Register("APChannel", typeof(int), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(6, new PropertyChangedCallback(
                    delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                    {
                        ESPWIFIDeviceSettingPage page = obj as ESPWIFIDeviceSettingPage;
                        if (page != null)
                        {
                            if (page.Frequency == 0)
                            {
                                page.m_LastChannel1 = page.APChannel;
                            }
                            else
                            {
                                page.m_LastChannel2 = page.APChannel;
                            }
                        }
                    })));

        public int APChannel
        {
            get { return (int)GetValue(APChannelProperty); }
            set { SetValue(APChannelProperty, value); }
        }

        /// <summary>
        /// Last channel per band, read by InitAPChannel when the band changes; the starting values
        /// are 6 for 2.4G and 149 for 5.8G.
        /// </summary>
        private int m_LastChannel1 = 6;
        private int m_LastChannel2 = 149;
        /// <summary>
        /// Items for the channel selector; InitAPChannel replaces the whole list rather than
        /// editing it.
        /// </summary>
        public static readonly DependencyProperty APChannelListProperty =
            DependencyProperty.Register("APChannelList", typeof(List<int>), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(null));

        public List<int> APChannelList
        {
            get { return (List<int>)GetValue(APChannelListProperty); }
            set { SetValue(APChannelListProperty, value); }
        }

        public static readonly DependencyProperty APSSIDProperty =
            DependencyProperty.Register("APSSID", typeof(string), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(""));

        public string APSSID
        {
            get { return (string)GetValue(APSSIDProperty); }
            set { SetValue(APSSIDProperty, value); }
        }

        public static readonly DependencyProperty STASSIDProperty =
            DependencyProperty.Register("STASSID", typeof(string), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(""));

        public string STASSID
        {
            get { return (string)GetValue(STASSIDProperty); }
            set { SetValue(STASSIDProperty, value); }
        }

        public static readonly DependencyProperty WIFIIPProperty =
            DependencyProperty.Register("WIFIIP", typeof(string), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(""));
        public string WIFIIP
        {
            get { return (string)GetValue(WIFIIPProperty); }
            set { SetValue(WIFIIPProperty, value); }
        }

        public static readonly DependencyProperty WIFIMaskProperty =
            DependencyProperty.Register("WIFIMask", typeof(string), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(""));
        public string WIFIMask
        {
            get { return (string)GetValue(WIFIMaskProperty); }
            set { SetValue(WIFIMaskProperty, value); }
        }

        public static readonly DependencyProperty WIFIGateProperty =
            DependencyProperty.Register("WIFIGate", typeof(string), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(""));
        public string WIFIGate
        {
            get { return (string)GetValue(WIFIGateProperty); }
            set { SetValue(WIFIGateProperty, value); }
        }

        /// <summary>
        /// DHCP switch. The device info keeps it as a number, converted in EnterPage and ExitPage.
        /// </summary>
        public static readonly DependencyProperty WIFIDHCPProperty =
            DependencyProperty.Register("WIFIDHCP", typeof(bool), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(false));
        public bool WIFIDHCP
        {
            get { return (bool)GetValue(WIFIDHCPProperty); }
            set { SetValue(WIFIDHCPProperty, value); }
        }

        /// <summary>
        /// Visibility of the IP, mask and gateway fields; hidden for ModelId 623 to 627 and 656 to
        /// 659.
        /// </summary>
        public static readonly DependencyProperty WIFINetParamVisibleProperty =
            DependencyProperty.Register("WIFINetParamVisible", typeof(Visibility), typeof(ESPWIFIDeviceSettingPage),
                new UIPropertyMetadata(Visibility.Visible));
        public Visibility WIFINetParamVisible
        {
            get { return (Visibility)GetValue(WIFINetParamVisibleProperty); }
            set { SetValue(WIFINetParamVisibleProperty, value); }
        }

        public ESPWIFIDeviceSettingPage(NetDevice netDevice, _468SubDeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();
            if (netDevice != null)
            {
                if (netDevice.ModelId >= 623 && netDevice.ModelId <= 627)
                {
                    this.WIFINetParamVisible = Visibility.Collapsed;
                }
                else
                {
                    this.WIFINetParamVisible = Visibility.Visible;
                }
                // This check runs after the first one. Models 656 to 659 end with network
                // parameters hidden and the band selector shown. All other models, including 623
                // to 627, only have the band selector collapsed here.
                if (netDevice.ModelId >= 656 && netDevice.ModelId <= 659)
                {
                    this.WIFINetParamVisible = Visibility.Collapsed;
                    this.FrequencyVisibility = Visibility.Visible;
                }
                else
                {
                    this.FrequencyVisibility = Visibility.Collapsed;
                }
            }
            Init();
        }

        /// <summary>
        /// Builds the AP/STA list and, only for band-capable models, the 2.4G/5.8G list. Other
        /// models are held at Frequency 0, so they see channels 1 to 11 unless EnterPage loads a
        /// higher channel.
        /// </summary>
        private void Init()
        {
            ObservableCollection<KeyValuePair<int, string>> list = new ObservableCollection<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, "AP"));
            list.Add(new KeyValuePair<int, string>(1, "STA"));
            this.NetWorkTypeList = list;
            if (m_NetDevice != null && m_NetDevice.ModelId >= 656 && m_NetDevice.ModelId <= 659)
            {
                List<KeyValuePair<int, string>> fList = new List<KeyValuePair<int, string>>();
                fList.Add(new KeyValuePair<int, string>(0, "2.4G"));
                fList.Add(new KeyValuePair<int, string>(1, "5.8G"));
                this.FrequencyList = fList;
            }
            else
            {
                // Frequency already defaults to 0, so this usually fires no callback; that is why
                // InitAPChannel is called directly below.
                this.Frequency = 0;
            }

            this.InitAPChannel();
        }

        /// <summary>
        /// Fills APChannelList for the current band and selects the channel remembered for it. Band
        /// 0 gives channels 1 to 11 and m_LastChannel1; any other value gives the 24 listed 5.8G
        /// channels and m_LastChannel2. Selecting the channel fires the APChannel callback, which
        /// stores the same value back into that field.
        /// </summary>
        private void InitAPChannel()
        {
            if (Frequency == 0)
            {
                List<int> list = new List<int>();
                for (int i = 1; i <= 11; i++)
                {
                    list.Add(i);
                }
                this.APChannelList = list;
                APChannel = m_LastChannel1;
            }
            else
            {
                List<int> list = new List<int>()
                    {
                        36,40,44,48,52,56,60,64,
                        100,104,108,112,116,120,124,128,132,136,140,
                        149,153,157,161,165
                    };
                this.APChannelList = list;
                APChannel = m_LastChannel2;
            }
        }

        #region IWizardContent 成员

        /// <summary>
        /// Loads the device info only once and always returns true. The band comes from the stored
        /// channel: 11 or below means 2.4G, anything higher means 5.8G, whatever the model.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;

                this.NetWorkType = m_DeviceInfo.NetWorkType;
                if (m_DeviceInfo.APChannel <= 11)
                {
                    // Setting Frequency first may fire InitAPChannel, which selects the old
                    // remembered channel. The remembered field is then overwritten and APChannel
                    // is set explicitly, so the device's channel wins. Example: stored channel 44
                    // sets Frequency to 1, the callback loads the 5.8G list and selects 149, then
                    // m_LastChannel2 and APChannel both become 44.
                    Frequency = 0;
                    m_LastChannel1 = m_DeviceInfo.APChannel;
                }
                else
                {
                    Frequency = 1;
                    m_LastChannel2 = m_DeviceInfo.APChannel;
                }
                this.APChannel = m_DeviceInfo.APChannel;
                this.APSSID = m_DeviceInfo.APSSID;
                // Passwords go straight into the PasswordBox controls, because
                // PasswordBox.Password is not a dependency property and cannot be bound.
                this.txtAPPwd.Password = m_DeviceInfo.APPwd;
                this.STASSID = m_DeviceInfo.STASSID;
                this.txtSTAPwd.Password = m_DeviceInfo.STAPwd;

                // Any nonzero stored value reads as DHCP on.
                this.WIFIDHCP = Convert.ToBoolean(m_DeviceInfo.DHCP);
                this.WIFIIP = m_DeviceInfo.IP;
                this.WIFIMask = m_DeviceInfo.Mask;
                this.WIFIGate = m_DeviceInfo.Gate;
            }
            return true;
        }

        /// <summary>
        /// Copies the edited values into the device info and always returns true. Before the first
        /// EnterPage it writes nothing, leaving the device info as it was received.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (!m_IsLoadedData) return true;

            m_DeviceInfo.NetWorkType = this.NetWorkType;

            m_DeviceInfo.APChannel = this.APChannel;
            m_DeviceInfo.APSSID = this.APSSID;
            m_DeviceInfo.APPwd = this.txtAPPwd.Password;
            m_DeviceInfo.STASSID = this.STASSID;
            m_DeviceInfo.STAPwd = this.txtSTAPwd.Password;

            // Stored back as 1 for on and 0 for off.
            m_DeviceInfo.DHCP = Convert.ToUInt32(this.WIFIDHCP);
            m_DeviceInfo.IP = this.WIFIIP;
            m_DeviceInfo.Mask = this.WIFIMask;
            m_DeviceInfo.Gate = this.WIFIGate;
            return true;
        }

        /// <summary>
        /// Title shown by the wizard; it is only ever set from outside this class.
        /// </summary>
        public string WizardContentTitle
        {
            get;
            set;
        }

        #endregion
    }
}

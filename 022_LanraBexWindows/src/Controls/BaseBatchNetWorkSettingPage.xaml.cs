/*
 * Wizard page that collects network settings through dependency properties bound by its XAML: the
 * static-IP flag, address, mask, gateway, DNS server, a lower-device COM port and an optional
 * numeric verify password. The wizard calls EnterPage and ExitPage. ExitPage checks the entered
 * values with the page's editor controls, shows a localized message on the first failure, and
 * returns false to keep the wizard on this page. Changing UseStaticIP flips IPIsEnabled, and Init
 * fills the COM list offered for the lower device.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Message;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// BaseBatchNetWorkSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class BaseBatchNetWorkSettingPage : UserControl, IWizardContent
    {
        #region 属性

        /// <summary>
        /// The property-changed callback keeps IPIsEnabled the opposite of UseStaticIP: true
        /// disables the address fields and false enables them. WPF calls it only when the value
        /// actually changes, so the starting pair false/true comes from the metadata defaults, not
        /// from this callback.
        /// </summary>
        public static readonly DependencyProperty UseStaticIPProperty =
            DependencyProperty.Register("UseStaticIP", typeof(bool), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(false, delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj != null)
                    {
                        BaseBatchNetWorkSettingPage page = obj as BaseBatchNetWorkSettingPage;
                        if (page != null)
                        {
                            page.IPIsEnabled = !page.UseStaticIP;
                        }
                    }
                }));

        /// <summary>
        /// The CLR wrapper only forwards to GetValue/SetValue. WPF bindings set the dependency
        /// property directly, so reactions to changes must live in the registered callback, not in
        /// this setter.
        /// </summary>
        public bool UseStaticIP
        {
            get { return (bool)GetValue(UseStaticIPProperty); }
            set { SetValue(UseStaticIPProperty, value); }
        }

        public static readonly DependencyProperty IPAddrProperty
            = DependencyProperty.Register("IPAddr", typeof(string), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata("0.0.0.0"));

        public string IPAddr
        {
            get { return (string)GetValue(IPAddrProperty); }
            set { SetValue(IPAddrProperty, value); }
        }

        public static readonly DependencyProperty IPNetMaskProperty
            = DependencyProperty.Register("IPNetMask", typeof(string), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata("0.0.0.0"));

        public string IPNetMask
        {
            get { return (string)GetValue(IPNetMaskProperty); }
            set { SetValue(IPNetMaskProperty, value); }
        }

        public static readonly DependencyProperty IPGatewayProperty
            = DependencyProperty.Register("IPGateway", typeof(string), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata("0.0.0.0"));

        public string IPGateway
        {
            get
            {
                return (string)GetValue(IPGatewayProperty);
            }
            set
            {
                SetValue(IPGatewayProperty, value);
            }
        }

        public static readonly DependencyProperty IPDnsServerProperty
            = DependencyProperty.Register("IPDnsServer", typeof(string), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata("0.0.0.0"));

        public string IPDnsServer
        {
            get
            {
                return (string)GetValue(IPDnsServerProperty);
            }
            set
            {
                SetValue(IPDnsServerProperty, value);
            }
        }

        /// <summary>
        /// This is written by the UseStaticIP change callback and is meant to enable or disable the
        /// address inputs.
        /// </summary>
        public static readonly DependencyProperty IPIsEnabledProperty
            = DependencyProperty.Register("IPIsEnabled", typeof(bool), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(true));

        public bool IPIsEnabled
        {
            get { return (bool)GetValue(IPIsEnabledProperty); }
            set { SetValue(IPIsEnabledProperty, value); }
        }

        /// <summary>
        /// 下级设备连接com口
        /// </summary>
        public static readonly DependencyProperty LowerDeviceComProperty
            = DependencyProperty.Register("LowerDeviceCom", typeof(int), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 下级设备连接com口
        /// </summary>
        public int LowerDeviceCom
        {
            get { return (int)GetValue(LowerDeviceComProperty); }
            set { SetValue(LowerDeviceComProperty, value); }
        }

        /// <summary>
        /// 下级设备设置可见性
        /// </summary>
        public static readonly DependencyProperty LowerDeviceSettingVisibilityProperty
            = DependencyProperty.Register("LowerDeviceSettingVisibility", typeof(Visibility), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 下级设备设置可见性
        /// </summary>
        public Visibility LowerDeviceSettingVisibility
        {
            get { return (Visibility)GetValue(LowerDeviceSettingVisibilityProperty); }
            set { SetValue(LowerDeviceSettingVisibilityProperty, value); }
        }

        /// <summary>
        /// 下级设备连接Com的显示下拉列表
        /// </summary>
        public static readonly DependencyProperty LowerDeviceComListProperty
            = DependencyProperty.Register("LowerDeviceComList", typeof(List<KeyValuePair<int, String>>), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 下级设备连接Com的显示下拉列表
        /// </summary>
        public List<KeyValuePair<int, String>> LowerDeviceComList
        {
            get { return (List<KeyValuePair<int, String>>)GetValue(LowerDeviceComListProperty); }
            set { SetValue(LowerDeviceComListProperty, value); }
        }

        /// <summary>
        /// This defaults to Visible, unlike the lower-device and password sections, which start
        /// Collapsed.
        /// </summary>
        public static readonly DependencyProperty IsShowDNSSettingProperty =
           DependencyProperty.Register("IsShowDNSSetting", typeof(Visibility), typeof(BaseBatchNetWorkSettingPage),
            new UIPropertyMetadata(Visibility.Visible));

        public Visibility IsShowDNSSetting
        {
            get { return (Visibility)GetValue(IsShowDNSSettingProperty); }
            set { SetValue(IsShowDNSSettingProperty, value); }
        }


        #region C2000验证密码

        /// <summary>
        /// 验证密码
        /// </summary>
        public static readonly DependencyProperty VerifyPasswordVisibilityProperty
            = DependencyProperty.Register("VerifyPasswordVisibility", typeof(Visibility), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 验证密码
        /// </summary>
        public Visibility VerifyPasswordVisibility
        {
            get { return (Visibility)GetValue(VerifyPasswordVisibilityProperty); }
            set { SetValue(VerifyPasswordVisibilityProperty, value); }
        }

        /// <summary>
        /// 登录验证密码
        /// </summary>
        public static readonly DependencyProperty C2000VerifyPasswordProperty
            = DependencyProperty.Register("C2000VerifyPassword", typeof(int), typeof(BaseBatchNetWorkSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 登录验证密码
        /// </summary>
        public int C2000VerifyPassword
        {
            get { return (int)GetValue(C2000VerifyPasswordProperty); }
            set { SetValue(C2000VerifyPasswordProperty, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// 向导标题
        /// </summary>
        private String m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.Title", typeof(BaseBatchNetWorkSettingPage));
        /// <summary>
        /// The title is looked up once, when the page is constructed. Later language changes do not
        /// reach it unless the setter is called.
        /// </summary>
        public String WizardContentTitle
        {
            get { return m_WizardContentTitle; }
            set { m_WizardContentTitle = value; }
        }

        public BaseBatchNetWorkSettingPage()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            // The property default is null, so a list must be assigned before entries can be
            // added.
            LowerDeviceComList = new List<KeyValuePair<int, string>>();
            // The key is the value stored in LowerDeviceCom. Key 0 is shown as the localized COM
            // text plus "1" and key 1 plus "2", so the shown number is the key plus one.
            LowerDeviceComList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.Com") + "1"));
            LowerDeviceComList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.Com") + "2"));
        }

        #region IWizardContent 成员

        /// <summary>
        /// The wizard is always allowed to enter, and nothing is loaded or reset from the
        /// initiator.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: address and mask, then
        /// gateway, then DNS, then password. Returning false keeps the user on this page.
        /// dataAccepter is not used.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            // Address and mask are checked only when UseStaticIP is false, which is also when
            // IPIsEnabled makes those fields editable. Gateway and DNS are checked either way.
            if (!UseStaticIP)
            {
                if (!txtIPAddr.Verify(IPAddr))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.IPAddressError", this), null);
                    return false;
                }
                if (!txtIPNetMask.Verify(IPNetMask))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.IPNetMaskError", this), null);
                    return false;
                }
            }

            if (!txtIPGateway.Verify(IPGateway))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.IPGatewayError", this), null);
                return false;
            }

            if (!txtIPDnsServer.Verify(IPDnsServer))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.DNSServerError", this), null);
                return false;
            }

            // The password is read only while its section is shown. When the section is collapsed,
            // C2000VerifyPassword keeps its previous value.
            if (VerifyPasswordVisibility == Visibility.Visible)
            {
                Int32 value = 0;
                // Example: blank or whitespace input skips parsing and stores 0, and "1234" stores
                // 1234. "abc", or a number too large for Int32, fails TryParse and shows the
                // error.
                if (!String.IsNullOrWhiteSpace(txtPassword.Password) && !Int32.TryParse(txtPassword.Password, out value))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchNetWorkSettingPage.VerifyPasswordError", this), null);
                    return false;
                }
                // This runs only after parsing succeeds or the input is blank, so a rejected entry
                // leaves the property unchanged.
                C2000VerifyPassword = value;
            }

            // Reaching here means every check that applies has passed, and the wizard may leave
            // the page.
            return true;
        }

        #endregion
    }
}

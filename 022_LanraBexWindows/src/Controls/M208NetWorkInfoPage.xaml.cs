/*
 * A wizard page shows and edits a device's network settings through WPF dependency properties that
 * its XAML binds to. EnterPage copies a M208NetWorkParameters object into those properties.
 * ExitPage checks the typed addresses and password text, then writes the values back into the
 * object it is given. Two property-changed callbacks keep derived flags in step: UseStaticIP
 * drives IPIsEnabled, and WorkType drives IsUseClientWorkType. When constructed with isStatusView
 * true, the page hides the static-IP checkbox, disables the four address boxes and switches its
 * title, and ExitPage then accepts without checking or writing anything.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using LanraBex.Entity;
using LanraBex.Windows.Helper;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// M208NetWorkInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class M208NetWorkInfoPage : UserControl, IWizardContent
    {
        /// <summary>
        /// The callback sets IPIsEnabled to the inverse of UseStaticIP, so checking UseStaticIP
        /// makes IPIsEnabled false. WPF calls it only when the value actually changes, so the
        /// default false leaves IPIsEnabled at its own default of true.
        /// </summary>
        public static readonly DependencyProperty UseStaticIPProperty =
            DependencyProperty.Register("UseStaticIP", typeof(bool), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(false,
                (obj, args) =>
                {
                    if (obj != null)
                    {
                        M208NetWorkInfoPage page = obj as M208NetWorkInfoPage;
                        if (page != null)
                        {
                            page.IPIsEnabled = !page.UseStaticIP;
                        }
                    }
                }));

        public static readonly DependencyProperty StrNameProperty =
            DependencyProperty.Register("StrName", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        public static readonly DependencyProperty IPAddrProperty =
            DependencyProperty.Register("IPAddr", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        /// <summary>
        /// Port starts at 502 and keeps that value until EnterPage supplies one from the parameters
        /// object.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(uint), typeof(M208NetWorkInfoPage), new UIPropertyMetadata((uint)502));

        public static readonly DependencyProperty IPNetMaskProperty =
            DependencyProperty.Register("IPNetMask", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        public static readonly DependencyProperty IPGatewayProperty =
            DependencyProperty.Register("IPGateway", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        public static readonly DependencyProperty IPDnsServerProperty =
            DependencyProperty.Register("IPDnsServer", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        public static readonly DependencyProperty IPIsEnabledProperty =
            DependencyProperty.Register("IPIsEnabled", typeof(bool), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsShowDNSSettingProperty =
            DependencyProperty.Register("IsShowDNSSetting", typeof(Visibility), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Init fills this list with the two mode entries keyed 0 and 1. It stays null until the
        /// constructor calls Init.
        /// </summary>
        public static readonly DependencyProperty WorkTypeListProperty =
            DependencyProperty.Register("WorkTypeList", typeof(List<KeyValuePair<uint, string>>), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(null));

        /// <summary>
        /// The callback maps WorkType 1 to IsUseClientWorkType true and every other value to false,
        /// so 0 gives false and 5 also gives false. Any exception raised inside the callback is
        /// swallowed.
        /// </summary>
        public static readonly DependencyProperty WorkTypeProperty =
            DependencyProperty.Register("WorkType", typeof(uint), typeof(M208NetWorkInfoPage), new UIPropertyMetadata((uint)0,
                (obj, args) =>
                {
                    try
                    {
                        M208NetWorkInfoPage page = obj as M208NetWorkInfoPage;
                        if (page != null)
                        {
                            if (page.WorkType == 1)
                            {
                                page.IsUseClientWorkType = true;
                            }
                            else
                            {
                                page.IsUseClientWorkType = false;
                            }
                        }
                    }
                    catch
                    {
                    }
                }));

        public static readonly DependencyProperty IsAutoUploadProperty =
            DependencyProperty.Register("IsAutoUpload", typeof(bool), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ServerNameProperty =
            DependencyProperty.Register("ServerName", typeof(string), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(""));

        /// <summary>
        /// ServerPort starts at 9876 until EnterPage overwrites it.
        /// </summary>
        public static readonly DependencyProperty ServerPortProperty =
            DependencyProperty.Register("ServerPort", typeof(uint), typeof(M208NetWorkInfoPage), new UIPropertyMetadata((uint)9876));

        public static readonly DependencyProperty IsUseClientWorkTypeProperty =
            DependencyProperty.Register("IsUseClientWorkType", typeof(bool), typeof(M208NetWorkInfoPage), new UIPropertyMetadata(false));

        /// <summary>
        /// This flag is set once in the constructor. ExitPage reads it to skip all checks and the
        /// write-back.
        /// </summary>
        private bool m_IsStatusView = false;
        /// <summary>
        /// The title is looked up when the field is initialized, before the constructor body runs.
        /// The status-view branch in the constructor may replace it.
        /// </summary>
        private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.Title", typeof(M208NetWorkInfoPage));

        public bool UseStaticIP
        {
            get { return (bool)GetValue(UseStaticIPProperty); }
            set { SetValue(UseStaticIPProperty, value); }
        }


        public string StrName
        {
            get { return (string)GetValue(StrNameProperty); }
            set { SetValue(StrNameProperty, value); }
        }

        public string IPAddr
        {
            get { return (string)GetValue(IPAddrProperty); }
            set { SetValue(IPAddrProperty, value); }
        }

        public uint Port
        {
            get { return (uint)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        public string IPNetMask
        {
            get { return (string)GetValue(IPNetMaskProperty); }
            set { SetValue(IPNetMaskProperty, value); }
        }

        public string IPGateway
        {
            get { return (string)GetValue(IPGatewayProperty); }
            set { SetValue(IPGatewayProperty, value); }
        }

        public string IPDnsServer
        {
            get { return (string)GetValue(IPDnsServerProperty); }
            set { SetValue(IPDnsServerProperty, value); }
        }

        public bool IPIsEnabled
        {
            get { return (bool)GetValue(IPIsEnabledProperty); }
            set { SetValue(IPIsEnabledProperty, value); }
        }

        public Visibility IsShowDNSSetting
        {
            get { return (Visibility)GetValue(IsShowDNSSettingProperty); }
            set { SetValue(IsShowDNSSettingProperty, value); }
        }

        public List<KeyValuePair<uint, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<uint, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }

        public uint WorkType
        {
            get { return (uint)GetValue(WorkTypeProperty); }
            set { SetValue(WorkTypeProperty, value); }
        }

        public bool IsAutoUpload
        {
            get { return (bool)GetValue(IsAutoUploadProperty); }
            set { SetValue(IsAutoUploadProperty, value); }
        }

        public String ServerName
        {
            get { return (string)GetValue(ServerNameProperty); }
            set { SetValue(ServerNameProperty, value); }
        }

        public uint ServerPort
        {
            get { return (uint)GetValue(ServerPortProperty); }
            set { SetValue(ServerPortProperty, value); }
        }

        public bool IsUseClientWorkType
        {
            get { return (bool)GetValue(IsUseClientWorkTypeProperty); }
            set { SetValue(IsUseClientWorkTypeProperty, value); }
        }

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
        /// Passing isStatusView true turns the page into a read-only status display. It collapses
        /// the static-IP checkbox, sets IsEnabled false directly on the four address boxes, and
        /// loads the NetStatus title.
        /// </summary>
        public M208NetWorkInfoPage(bool isStatusView = false)
        {
            InitializeComponent();

            Init();
            m_IsStatusView = isStatusView;
            if (isStatusView)
            {
                this.cbStaticIP.Visibility = System.Windows.Visibility.Collapsed;
                this.txtIPAddr.IsEnabled = false;
                this.txtIPNetMask.IsEnabled = false;
                this.txtIPGateway.IsEnabled = false;
                this.txtIPDnsServer.IsEnabled = false;
                m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.NetStatus", this);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Keys 0 and 1 are the WorkType values, and 1 is the one the WorkType callback treats
            // as client mode. The display texts come from the language resources.
            List<KeyValuePair<uint, string>> workTypeList = new List<KeyValuePair<uint, string>>();
            workTypeList.Add(new KeyValuePair<uint, string>(0x00, MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.ServerMode", this)));
            workTypeList.Add(new KeyValuePair<uint, string>(0x01, MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.ClientMode", this)));
            WorkTypeList = workTypeList;
        }

        /// <summary>
        /// 将int类型IP转换成string型IP
        /// </summary>
        /// <param name="ipValue"></param>
        /// <returns></returns>
        private string IntToIPString(uint ipValue)
        {
            string s = "";
            return s;
        }

        /// <summary>
        /// 将字符型IP转换为int类型IP
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private uint IPStringToInt(string ip)
        {
            uint ipInt = 0;
            return ipInt;
        }

        #region 控件事件处理
        /// <summary>
        /// 自动获取本地IP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            // The detected local address goes into ServerName, not into IPAddr.
            ServerName = GetLocalIP().ToString();
        }

        /// <summary>
        /// 获取本地IP
        /// </summary>
        /// <returns></returns>
        private IPAddress GetLocalIP()
        {
            // A failed host lookup is not caught here, so it propagates out of the click handler.
            IPAddress[] addrs = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // Loopback is the fallback result when no address in the host's list passes the filter
            // below.
            IPAddress localIP = IPAddress.Parse("127.0.0.1");
            foreach (IPAddress addr in addrs)
            {
                if (!addr.IsIPv6LinkLocal && addr.ToString().Length < 16
                    && !addr.ToString().Contains(":"))
                {
                    localIP = addr;
                    break;
                }
            }
            return localIP;
        }
        #endregion

        #region IWizardContent 成员

        /// <summary>
        /// EnterPage always returns true. A null initiator, or one that is not
        /// M208NetWorkParameters, leaves every property unchanged.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                M208NetWorkParameters info = initiator as M208NetWorkParameters;
                if (info != null)
                {
                    StrName = info.StrName;
                    // A stored value of 1 maps to true, and any other value maps to false.
                    UseStaticIP = info.UseStaticIP == 1 ? true : false;
                    // Convert.ToBoolean turns any non-zero number into true. ExitPage writes the
                    // value back as 1 or 0.
                    IsAutoUpload = Convert.ToBoolean(info.BAutoSend);
                    ServerName = info.CServerName;
                    IPDnsServer = info.IPDnsServer;
                    IPGateway = info.IPGateway;
                    IPAddr = info.DwIP;
                    IPNetMask = info.IPNetMask;
                    Port = info.DwPort;
                    ServerPort = info.DwServerPort;
                    // WorkType is set last. Its callback updates IsUseClientWorkType only if the
                    // incoming mode differs from the current one.
                    WorkType = info.DwWorkMode;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: address, mask, gateway, DNS, then
        /// password. On a failure the method shows a localized message and returns false, and
        /// dataAccepter is left untouched. Status view returns true before any check.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (m_IsStatusView)
            {
                return true;
            }
            // The address and mask are verified only when UseStaticIP is false. The gateway and
            // DNS are verified in both cases.
            if (!UseStaticIP)
            {
                if (!txtIPAddr.Verify(IPAddr))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.IPAddressError", this));
                    return false;
                }

                if (!txtIPNetMask.Verify(IPNetMask))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.IPNetMaskError", this));
                    return false;
                }
            }
            if (!txtIPGateway.Verify(IPGateway))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.IPGatewayError", this));
                return false;
            }

            if (!txtIPDnsServer.Verify(IPDnsServer))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.DNSServerError", this));
                return false;
            }

            // An empty password field leaves the value at 0. Otherwise the text must parse as a
            // uint: "123" passes, while "12a", "-1" or anything above 4294967295 is rejected.
            uint password = 0;
            if (txtPassword.Password.Length > 0)
            {
                if (!uint.TryParse(txtPassword.Password, out password))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("M208NetWorkInfoPage.PasswordFormatError", this));
                    return false;
                }
            }

            // Past this point every check has passed. A null or wrongly typed dataAccepter gets
            // nothing written, but the method still returns true.
            if (dataAccepter != null)
            {
                M208NetWorkParameters info = dataAccepter as M208NetWorkParameters;
                if (info != null)
                {

                    info.StrName = StrName;
                    // This mirrors EnterPage: true is stored as 1 and false as 0. IsAutoUpload is
                    // stored the same way through Convert.ToUInt32.
                    info.UseStaticIP = UseStaticIP == true ? 1 : 0;
                    info.BAutoSend = Convert.ToUInt32(IsAutoUpload);
                    info.CServerName = ServerName;
                    info.IPDnsServer = IPDnsServer; //读取界面的IP
                    info.IPGateway = IPGateway; //读取界面的IP
                    info.DwIP = IPAddr;  //读取界面的IP
                    info.IPNetMask = IPNetMask; //读取界面的IP
                    // The password is the parsed value from above, or 0 when the field was empty.
                    // EnterPage never reads it back into the page.
                    info.DwPassword = password;
                    info.DwPort = Port;
                    info.DwServerPort = ServerPort;
                    info.DwWorkMode = WorkType;
                }
            }

            return true;
        }

        #endregion
    }
}

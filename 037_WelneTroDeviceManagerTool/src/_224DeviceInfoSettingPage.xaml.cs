/*
 * Wizard page that shows a device's identity and lets the user edit its network settings.
 * EnterPage fills the controls from the NetDevice and the _224DeviceInfo given to the constructor,
 * but only once, guarded by m_IsLoaded. ExitPage checks the inputs in a fixed order, shows a
 * message and returns false at the first failure. On success it writes every value back into the
 * same _224DeviceInfo instance, which whoever created the page still holds. The local-IP button
 * fills the server address with this machine's first IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 设备信息设置页面
    /// </summary>
    public partial class _224DeviceInfoSettingPage : UserControl,IWizardContent, IDeviceInfoSettingPage
    {
        /// <summary>
        /// Used here only to display version, sub-version, MAC and model.
        /// </summary>
        private NetDevice m_NetDevice;
        /// <summary>
        /// Shared settings object: it is read in EnterPage and overwritten in ExitPage, so edits
        /// reach whoever passed it in.
        /// </summary>
        private _224DeviceInfo m_DeviceInfo;

        /// <summary>
        /// Set after the first EnterPage, so later visits keep what the user has typed instead of
        /// reloading the stored values.
        /// </summary>
        private bool m_IsLoaded = false;
        public _224DeviceInfoSettingPage(NetDevice netDevice, _224DeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();
        }

     
        #region 系统所需数据
        /// <summary>
        /// 工作类型
        /// </summary>
        public static readonly DependencyProperty WorkTypeSelectedProperty =
            DependencyProperty.Register("WorkTypeSelected", typeof(int), typeof(_224DeviceInfoSettingPage), new PropertyMetadata(0));
        /// <summary>
        /// 工作类型
        /// </summary>
        public int WorkTypeSelected
        {
            // Selected work type value, 0 or 1 from WorkTypeList. ExitPage reads it to decide
            // which port is required and stores it as WorkMode.
            get { return (int)GetValue(WorkTypeSelectedProperty); }
            set { SetValue(WorkTypeSelectedProperty, value); }
        }

        /// <summary>
        /// 工作类型列表
        /// </summary>
        public static readonly DependencyProperty WorkTypeListProperty =
            DependencyProperty.Register("WorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_224DeviceInfoSettingPage), new PropertyMetadata(null));

        /// <summary>
        /// 工作类型列表
        /// </summary>
        public List<KeyValuePair<int, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }
        #endregion
        #region IDeviceInfoSettingPage 成员

        /// <summary>
        /// 设置字节数组
        /// </summary>
        /// <param name="bytes"></param>
        public void SetBytes(byte[] bytes)
        {
            
        }

        /// <summary>
        /// 获取字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            return null;
        }

        #endregion

        #region IWizardContent 成员
        /// <summary>
        /// 进入后的处理
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoaded)
            {
                // Work type values 0 and 1 are labelled server mode and client mode. ExitPage
                // relies on these two values to decide which port is mandatory.
                List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
                workTypeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ServerMode")));
                workTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ClientMode")));
                this.WorkTypeList = workTypeList;
                this.txtVersion.Text = m_NetDevice.MainVersion;
                this.txtSubVersion.Text = m_NetDevice.SubVersion;
                this.txtMAC.Text = m_NetDevice.MACAddress;
                this.txtDeviceModel.Text = m_NetDevice.Mode;

                this.txtIPAddress.Value = m_DeviceInfo.IP;
                this.txtListenPort.Value = m_DeviceInfo.Port.ToString();
                this.txtMask.Value = m_DeviceInfo.Mask;
                this.txtNetGateway.Value = m_DeviceInfo.Gate;

                this.cbAutoIP.IsChecked = m_DeviceInfo.AutoIP;
                this.txtServerAddress.Text = m_DeviceInfo.Server;
                this.txtServerPort.Value = m_DeviceInfo.ServerPort.ToString();
                this.txtDNS.Value = m_DeviceInfo.DNS;

                this.WorkTypeSelected = (int)m_DeviceInfo.WorkMode;

                this.txtDeviceId.Value = m_DeviceInfo.DeviceID.ToString();
                this.txtDeviceName.Text = m_DeviceInfo.DeviceName;
                m_IsLoaded= true;
            }

            return true;
        }

        /// <summary>
        /// 离开后的处理
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {           
            // The IP address uses the text box's own check, while mask, gateway and DNS only need
            // to convert through IPStringToBytes.
            if (!this.txtIPAddress.VerifyIPAddress(this.txtIPAddress.Value))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressInvalid"));
                return false;
            }

            if (GetIPAddressBytes(this.txtMask.Value) == null)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SubNetMaskInputInvalid"));
                return false;
            }

            if (GetIPAddressBytes(this.txtNetGateway.Value) == null)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DnsGatewayInvalid"));
                return false;
            }

            if (GetIPAddressBytes(this.txtDNS.Value) == null)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DnsServerInputInvalid"));
                return false;
            }

            // Ports and device id start at 0 and stay 0 when their fields are left empty and not
            // required; that 0 is what gets stored.
            uint listenPort = 0;
            uint serverPort = 0;
            UInt16 devId = 0;
            // In server mode (0) the listen port is mandatory; in client mode it may be empty.
            if (this.WorkTypeSelected == 0 && string.IsNullOrEmpty(this.txtListenPort.Value.Trim()))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseListenPort"));
                return false;
            }

            if (!string.IsNullOrEmpty(this.txtListenPort.Value.Trim()))
            {
                // Text that does not parse becomes 0, which the range check below rejects. "abc"
                // and "70000" both fail, while "8080" passes.
                if (!UInt32.TryParse(this.txtListenPort.Value.Trim(), out listenPort))
                    listenPort = 0; ;

                if (listenPort < 1 || listenPort > 65535)
                {
                    LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenPortInvalid"));
                    return false;
                }
            }

            // Matching rule for client mode (1): a server port is required.
            if (this.WorkTypeSelected == 1 && string.IsNullOrEmpty(this.txtServerPort.Value.Trim()))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputServerPor"));
                return false;
            }

            if (!string.IsNullOrEmpty(this.txtServerPort.Value.Trim()))
            {
                if (!UInt32.TryParse(this.txtServerPort.Value.Trim(), out serverPort))
                    serverPort = 0;
                // An out-of-range server port is an error only in client mode. In server mode,
                // where the server port is not required, it is replaced with 9876, so "0" or
                // "99999" become 9876.
                if (serverPort < 1 || serverPort > 65535)
                {
                    if (this.WorkTypeSelected == 0)
                        serverPort = 9876;
                    else
                    {
                        LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                        return false;
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.txtDeviceId.Text.Trim()))
            {
                // The id is parsed from the Text property as UInt16 but must not exceed 255, so
                // "300" is rejected. An empty field leaves devId at 0.
                if (!UInt16.TryParse(this.txtDeviceId.Text.Trim(), out devId) || devId < 0 || devId > 255)
                {
                    LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DeviceIDInvalid"));
                    return false;
                }
            }

            // EnterPage never fills the password box, so what is stored here is whatever the box
            // holds, empty if nothing was typed.
            this.m_DeviceInfo.Password = this.txtPassword.Password;
            this.m_DeviceInfo.IP = this.txtIPAddress.Value;
            this.m_DeviceInfo.Port = listenPort;
            this.m_DeviceInfo.Mask = this.txtMask.Value;
            this.m_DeviceInfo.Gate = this.txtNetGateway.Value;
            this.m_DeviceInfo.AutoIP = this.cbAutoIP.IsChecked.GetValueOrDefault();
            this.m_DeviceInfo.Server = this.txtServerAddress.Text;
            this.m_DeviceInfo.ServerPort = serverPort;
            this.m_DeviceInfo.DNS = this.txtDNS.Value;
            this.m_DeviceInfo.WorkMode = (uint)this.WorkTypeSelected;
            this.m_DeviceInfo.DeviceID = devId;
            this.m_DeviceInfo.DeviceName = this.txtDeviceName.Text;
            return true;
        }

        /// <summary>
        /// Returns null when IPStringToBytes throws, turning a conversion error into the null that
        /// ExitPage tests; any non-null result counts as valid.
        /// </summary>
        private byte[] GetIPAddressBytes(string ip)
        {
            byte[] ipBytes = null;
            try
            {
                ipBytes = DeviceDataParse.IPStringToBytes(ip);
            }
            catch
            {
                ipBytes = null;
            }
            return ipBytes;
        }

        /// <summary>
        /// 向导内容标题
        /// </summary>
        public string WizardContentTitle
        {
            get;
            set;
        }
        #endregion


        /// <summary>
        /// Picks the first IPv4 address among the host's addresses and skips IPv6 ones. Any lookup
        /// error is swallowed, and the server address stays as it was.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IPAddress[] hostAddress = Dns.GetHostAddresses(Dns.GetHostName());
                if (hostAddress != null && hostAddress.Length > 0)
                {
                    foreach (IPAddress address in hostAddress)
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.txtServerAddress.Text = address.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}

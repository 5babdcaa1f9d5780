/*
 * Shows and edits a device's network and server settings as one wizard step. The constructor keeps
 * three caller-supplied objects and builds the work-mode choices. EnterPage copies their values
 * into the controls on the first entry only. ExitPage checks the inputs in a fixed order, stops at
 * the first failure with a localized message, and otherwise writes the values back into the same
 * objects. The caller's objects hold the edited settings only after ExitPage returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 7/6/4DeviceInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _764DeviceInfoSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Items for the work-mode combo box, filled by Init with key 0 for server mode and key 1
        /// for client mode.
        /// </summary>
        public static readonly DependencyProperty WorkTypeListProperty =
            DependencyProperty.Register(
            "WorkTypeList",
            typeof(List<KeyValuePair<int, string>>),
            typeof(_764DeviceInfoSettingPage),
            new UIPropertyMetadata(null));

        public List<KeyValuePair<int, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }

        public string WizardContentTitle
        {
            get;
            set;
        }
        /// <summary>
        /// Set on the first EnterPage, so coming back to this page keeps what the user typed
        /// instead of reloading it from the device objects.
        /// </summary>
        bool m_IsLoaded = false;

        /// <summary>
        /// 当前设备信息
        /// </summary>
        NetDevice m_NetDevice;
        /// <summary>
        /// Base network settings: read by EnterPage and overwritten by ExitPage.
        /// </summary>
        _680DeviceInfo m_DeviceInfo;
        /// <summary>
        /// Extra settings (auto upload, DNS, work mode, server, port), handled the same way as the
        /// base settings.
        /// </summary>
        _764DeviceInfo m_DeviceInfoExt;

        public _764DeviceInfoSettingPage(NetDevice netDevice, _680DeviceInfo deviceInfo, _764DeviceInfo deviceInfoExt)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            m_DeviceInfoExt = deviceInfoExt;

            InitializeComponent();

            Init();
        }

        /// <summary>
        /// Builds a new list from localized strings on each call, replacing the previous list.
        /// </summary>
        public void Init()
        {
            List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
            typeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ServerMode")));
            typeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ClientMode")));
            WorkTypeList = typeList;
        }

        /// <summary>
        /// Always returns true, so entering never blocks the wizard; the field values come from the
        /// three objects given to the constructor.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoaded)
            {
                m_IsLoaded = true;
                this.txtDeviceName.Text = m_DeviceInfo.IPTCPName;
                this.txtDeviceModel.Text = m_NetDevice.Mode;
                this.txtVersion.Text = m_NetDevice.MainVersion;
                this.txtSubVersion.Text = m_NetDevice.SubVersion;
                this.txtMAC.Text = m_NetDevice.MACAddress;

                cbAutoIP.IsChecked = m_DeviceInfo.AutoIP;
                txtIPAddress.Value = m_DeviceInfo.IP;
                txtMask.Value = m_DeviceInfo.Mask;
                txtNetGateway.Value = m_DeviceInfo.Gate;

                cbAutoUpload.IsChecked = m_DeviceInfoExt.AutoUpload;
                txtDNS.Value = m_DeviceInfoExt.DNS;
                ((Selector)cmbWorkType).SelectedValue = m_DeviceInfoExt.WorkMode;
                txtServerAddress.Text = m_DeviceInfoExt.Server;
                txtServerPort.Value = m_DeviceInfoExt.ServerPort.ToString();
            }

            return true;
        }

        /// <summary>
        /// Returns false to keep the wizard on this page. Checks run in this order: name, IP (only
        /// when auto IP is off), mask, gateway, DNS, then port. The first failure shows its message
        /// and stops.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (string.IsNullOrEmpty(txtDeviceName.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDevName"), null);
                return false;
            }

            //判断IP地址输入是否正确
            if (!cbAutoIP.IsChecked.GetValueOrDefault())
            {
                if (!txtIPAddress.VerifyIPAddress(txtIPAddress.Value))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressInvalid"), null);
                    return false;
                }
            }

            // Mask, gateway and DNS are checked even with auto IP on, so they must still parse.
            if (GetIPAddressBytes(txtMask.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NetMaskInvalid"), null);
                return false;
            }

            if (GetIPAddressBytes(txtNetGateway.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GatewayInvalid"), null);
                return false;
            }

            if (GetIPAddressBytes(txtDNS.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DnsServerInputInvalid"), null);
                return false;
            }

            // Stays 0 when the port box is empty, which only gets past the next check in server
            // mode; that 0 is then saved.
            uint port = 0;
            // Client mode (value 1) requires a port.
            if (Convert.ToInt32(((Selector)cmbWorkType).SelectedValue) == 1 && string.IsNullOrEmpty(txtServerPort.Value.Trim()))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputServerPort"), null);
                return false;
            }

            if (!string.IsNullOrEmpty(txtServerPort.Value.Trim()))
            {
                //输入服务端端口检查
                if (!uint.TryParse(txtServerPort.Value.Trim(), out port))
                {
                    // Text that is not a number becomes 0, so it falls into the range check below.
                    port = 0;
                }

                // Example: "70000" parses but is out of range. In server mode it becomes 9876; in
                // client mode it is rejected.
                if (port < 1 || port > 65535)
                {
                    // 如果没有连接服务器，采用默认端口
                    if (Convert.ToInt32(((Selector)cmbWorkType).SelectedValue) == 0)
                    {
                        port = 9876;
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"), null);
                        return false;
                    }
                }
            }

            //验证通过以后，保存数据
            m_DeviceInfo.IPTCPName = txtDeviceName.Text;

            m_DeviceInfo.AutoIP = cbAutoIP.IsChecked.GetValueOrDefault();
            // With auto IP on, the typed address is ignored and the stored one is kept.
            m_DeviceInfo.IP = m_DeviceInfo.AutoIP ? m_DeviceInfo.IP : txtIPAddress.Value;
            m_DeviceInfo.Mask = txtMask.Value;
            m_DeviceInfo.Gate = txtNetGateway.Value;

            m_DeviceInfoExt.AutoUpload = cbAutoUpload.IsChecked.GetValueOrDefault();
            m_DeviceInfoExt.DNS = txtDNS.Value;
            m_DeviceInfoExt.WorkMode = Convert.ToUInt32(((Selector)cmbWorkType).SelectedValue);
            m_DeviceInfoExt.Server = txtServerAddress.Text;
            // Holds the parsed, defaulted or zero port worked out above.
            m_DeviceInfoExt.ServerPort = port;

            return true;
        }

        /// <summary>
        /// Returns null for any exception from the parser, so callers treat null as invalid input.
        /// </summary>
        private byte[] GetIPAddressBytes(string ip)
        {
            //检查IP地址格式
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
        /// Fills the server address with the first IPv4 address of this machine. Lookup errors are
        /// swallowed and leave the text unchanged.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var addList = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                if (addList != null && addList.Length > 0)
                {
                    foreach (var add in addList)
                    {
                        if (add.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            txtServerAddress.Text = add.ToString();
                            break;
                        }
                    }
                }
            }
            catch { }
        }
    }
}

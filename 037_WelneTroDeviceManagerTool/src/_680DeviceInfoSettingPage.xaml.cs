/*
 * Shows a network device's identity and network settings on a wizard page and writes the edited
 * values back to the shared _680DeviceInfo when the user leaves the page. The NetDevice supplies
 * the read-only model, version and MAC fields. The _680DeviceInfo supplies, and later receives,
 * the name, the automatic-IP flag, the IP, the mask and the gateway. EnterPage fills the controls
 * only on the first visit. ExitPage either blocks navigation or commits the values.
 */
using System;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;


namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// DeviceInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _680DeviceInfoSettingPage : System.Windows.Controls.UserControl, IWizardContent
    {
        /// <summary>
        /// Set on the first EnterPage call, so returning to the page keeps what the user typed
        /// instead of reloading from the model.
        /// </summary>
        private bool m_IsLoaded = false;
        private NetDevice m_NetDevice = null;
        private _680DeviceInfo m_DeviceInfo = null;

        public _680DeviceInfoSettingPage(NetDevice netDevice, _680DeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;

            InitializeComponent();
        }

        public bool EnterPage(object initiator)
        {
            if (m_IsLoaded == false)
            {
                m_IsLoaded = true;
                //基础信息
                txtDeviceName.Text = m_DeviceInfo.IPTCPName;
                txtDeviceModel.Text = m_NetDevice.Mode;
                txtVersion.Text = m_NetDevice.MainVersion;
                txtSubVersion.Text = m_NetDevice.SubVersion;
                txtMAC.Text = m_NetDevice.MACAddress;
                cbAutoIP.IsChecked = m_DeviceInfo.AutoIP;
                txtIPAddress.Value = m_DeviceInfo.IP;
                txtMask.Value = m_DeviceInfo.Mask;
                txtNetGateway.Value = m_DeviceInfo.Gate;
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // Returning false keeps the wizard on this page; nothing is written to m_DeviceInfo
            // until every check passes.
            if (String.IsNullOrEmpty(txtDeviceName.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDevName"));
                return false;
            }
            // The IP is checked only when automatic IP is off, while the mask and the gateway
            // below are checked either way.
            if (cbAutoIP.IsChecked != true && !txtIPAddress.VerifyIPAddress(txtIPAddress.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressInvalid"));
                return false;
            }
            if (GetIPAddressBytes(txtMask.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NetMaskInvalid"));
                return false;
            }

            if (GetIPAddressBytes(txtNetGateway.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GatewayInvalid"));
                return false;
            }

            m_DeviceInfo.IPTCPName = txtDeviceName.Text;
            m_DeviceInfo.AutoIP = cbAutoIP.IsChecked == true;
            // With automatic IP on, the stored IP is kept and the text box value is discarded.
            m_DeviceInfo.IP = m_DeviceInfo.AutoIP ? m_DeviceInfo.IP : txtIPAddress.Value;
            m_DeviceInfo.Mask = txtMask.Value;
            m_DeviceInfo.Gate = txtNetGateway.Value;
            return true;
        }

        public string WizardContentTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Any exception from the parse is turned into null, so callers only have to test for null.
        /// </summary>
        private byte[] GetIPAddressBytes(string ip)
        {
            byte[] bytes = null;
            try
            {
                bytes = LanraBex.Entity.DeviceDataParse.IPStringToBytes(ip);
            }
            catch
            {
                bytes = null;
            }
            return bytes;
        }
    }
}

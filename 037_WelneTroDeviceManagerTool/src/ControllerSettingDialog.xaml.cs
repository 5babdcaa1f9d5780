/*
 * Code-behind for a dialog that checks the controller network settings the user types in: an
 * optional numeric password, IP address, subnet mask, gateway, DNS and two port numbers. The
 * checks run in a fixed order, and the first one that fails shows a localized message and stops.
 * Cancel closes the window.
 */
using System.Windows;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ControllerSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ControllerSettingDialog : BaseWindow
    {
        public ControllerSettingDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty password box leaves pwdToSet at 0. Otherwise the text must parse as a uint,
            // so "123" passes, while "-1", "abc" or anything above 4294967295 is rejected.
            uint pwdToSet = 0;
            if (!string.IsNullOrEmpty(pbSettingPassword.Password))
            {
                if (!uint.TryParse(pbSettingPassword.Password, out pwdToSet))
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.SetPwdInputInvalid"));
                    return;
                }
            }

            // Address fields are checked in the order IP, mask, gateway, DNS, each by its own
            // control's Verify, so only the first invalid field is reported.
            if (!txtIP.Verify(txtIP.Value))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressInvalid"));
                return;
            }

            if (!txtMask.Verify(txtMask.Value))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.SubNetMaskError"));
                return;
            }

            if (!txtGetway.Verify(txtGetway.Value))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.GetewayError"));
                return;
            }

            if (!txtDNS.Verify(txtDNS.Value))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.DNSError"));
                return;
            }

            bool enableDhcp = this.rbEnableDHCP.IsChecked.Value;
            
            int serverPortNumber = 0;
            int localPortNumber = 0;
            // A port must parse as an int from 0 to 65535 inclusive. For example, "70000" parses
            // but fails the upper bound and shows the server port message.
            if (!int.TryParse(txtServerPort.Value, out serverPortNumber) || serverPortNumber < 0 || serverPortNumber > 65535)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortError"));
                return;
            }

            if (!int.TryParse(txtLocalPort.Value, out localPortNumber) || localPortNumber < 0 || localPortNumber > 65535)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.LocalError"));
                return;
            }

        }

        /// <summary>
        /// Closes without reading or checking any field.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Asks for a device password and checks it through DeviceAPI.C2000API against the device whose MAC
 * address was passed to the constructor. Success closes the dialog with OK, and failure shows a
 * localized message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanraBex.DataTest;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Common;
using LanraBex.Message;
using WelneTro.WindowsAPI;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// VerifyC2000PasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class VerifyC2000PasswordDialog : BasePopupDialog
    {
        private string m_MACAddress = "";

        public VerifyC2000PasswordDialog(string mac)
        {
            InitializeComponent();
            Header = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("VerifyC2000PasswordDialog.Header", this);
            m_MACAddress = mac;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            UInt32 dev_pass = 0;
            // An empty box sends 0 as the password. Any other text must parse as an unsigned
            // 32-bit number, so "-1", "12a" or "4294967296" stop with an error message.
            if (!string.IsNullOrEmpty(this.pbDevice.Password))
            {
                if (!UInt32.TryParse(this.pbDevice.Password, out dev_pass))
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("VerifyC2000PasswordDialog.PasswordError", this));
                    return;
                }
            }

            bool bRet = false;
            // The call runs under C2000API.s_C2000APILock, so it is serialized with any other code
            // that takes the same lock.
            lock (DeviceAPI.C2000API.s_C2000APILock)
            {
                // In C#'s default unchecked context the cast keeps the bit pattern, so 4294967295
                // is passed as -1.
                bRet = DeviceAPI.C2000API.VerifyC2000Password(m_MACAddress, (Int32)dev_pass, 500);
            }

            if (bRet)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // The last setting error is read straight after the failed call. If it is a
                // failure code, its text is appended to the reason message; otherwise a generic
                // failure message is shown.
                Common.SettingErrorCode error = (Common.SettingErrorCode)DeviceAPI.C2000API.GetLastSettingError();
                if (error.IsFailed())
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("VerifyC2000PasswordDialog.PasswordVerifyFailReason", this) + Services.GetText(error));
                }
                else
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("VerifyC2000PasswordDialog.PasswordVerifyFail", this));
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

/*
 * Dialog that changes a device password, addressing the device by the MAC passed to the
 * constructor. The OK handler checks that the new password matches its confirmation and that each
 * non-empty entry parses as an int. It then calls the device API under its static lock and shows
 * the success message or the failure reason in a message box. DialogResult becomes OK only in the
 * callback of the success message box.
 */
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;
using WelneTro.HelpManager;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// SettingC2000PasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingC2000PasswordDialog : BasePopupDialog
    {
        /// <summary>
        /// MAC of the target device, set once in the constructor and passed to the password call.
        /// </summary>
        private string m_Mac = "";
        public SettingC2000PasswordDialog(string mac)
        {
            InitializeComponent();
            Header = MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.Header", this);
            m_Mac = mac;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            UiMessageBox.OKAndCanelEvenTreatment m_ok = null;
            if (newPassword.Password != confirmNewPassword.Password)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.TwoPasswordError", this));
                return;
            }

            // Blank fields leave these at 0, so an empty old or new password is sent as 0; text
            // that is not a valid int stops with an error message.
            int old_password = 0;
            int new_password = 0;
            if (oldPassword.Password.Length > 0 && !int.TryParse(oldPassword.Password, out old_password))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.OldPasswordError", this));
                return;
            }
            if (newPassword.Password.Length > 0 && !int.TryParse(newPassword.Password, out new_password))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.OldPasswordError", this));
                return;
            }

            // Holding the API's shared static lock serializes this call with any other code that
            // takes the same lock; the message boxes are also shown while the lock is held.
            lock (C2000API.s_C2000APILock)
            {
                if (C2000API.SetC2000Password(m_Mac, old_password, new_password, 1000))
                {
                    string htmlStr = MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.SettingSuccess", this);

                    if (m_ok == null)
                    {
                        m_ok = (result) =>
                        {
                            this.DialogResult = LanraBex.Windows.DialogResult.OK;
                        };
                    }

                    UiMessageBox.ShowDialog(htmlStr, m_ok);
                }
                else
                {
                    // The last setting error decides the message: when it reports a failure, its
                    // text is appended to the reason prompt, otherwise a generic failure text is
                    // shown.
                    SettingErrorCode errcode = (SettingErrorCode)C2000API.GetLastSettingError();

                    if (errcode.IsFailed())
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.SettingFailedReason", this) + Services.GetText(errcode));
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SettingC2000PasswordDialog.SettingFailed", this));
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with Cancel without contacting the device.
            this.DialogResult = Windows.DialogResult.Cancel;
        }
    }
}

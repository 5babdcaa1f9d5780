/*
 * Lets the user clear the password of the device whose MAC is passed to the constructor, with an
 * optional numeric password. The OK handler asks C2000API for the reset. If that fails, it flips
 * the device's byte-order setting and tries once more. If the reset still fails, it shows the
 * API's last setting error, or a generic message when that code does not count as failed. A
 * success closes the dialog with OK only once the user dismisses the message box.
 */
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// ClearPasswrodDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ClearPasswrodDialog : BasePopupDialog
    {
        /// <summary>
        /// MAC of the target device, passed to every C2000API call in the OK handler.
        /// </summary>
        private string m_CurrentMAC ="";
        public ClearPasswrodDialog(string mac)
        {
            this.InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.Header", this);
            this.m_CurrentMAC = mac;
            this.Width = 300;
            this.Height = 160;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            uint pwd = 0;
            // An empty box leaves pwd at 0, so the reset is sent with zero; only non-empty text
            // that does not parse as an unsigned integer is rejected.
            if (txtPassword.Password != "" && !uint.TryParse(txtPassword.Password, out pwd))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.PasswordInputError", this));
                return;
            }

            bool bResult = C2000API.ResetC2000Password(m_CurrentMAC, pwd, 1000);
            if (bResult)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.ClearPasswordSuccess", this), new UiMessageBox.OKAndCanelEvenTreatment((dialogResult) =>
                {
                    this.DialogResult = DialogResult.OK;
                }));
            }
            else
            {
                // Despite its name, this holds whatever GetC2000LittleEndian returns; the value is
                // inverted (0 becomes 1, anything else becomes 0) and written back before one
                // retry. The toggled setting stays in place whether or not the retry succeeds.
                int bigEndian = 0;
                if (C2000API.GetC2000LittleEndian(m_CurrentMAC, ref bigEndian))
                {
                    if (bigEndian == 0)
                        bigEndian = 1;
                    else
                        bigEndian = 0;
                    C2000API.SetC2000LittleEndian(m_CurrentMAC, bigEndian);
                    bResult = C2000API.ResetC2000Password(m_CurrentMAC, pwd, 1000);
                    if (bResult)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.ClearPasswordSuccess", this), new UiMessageBox.OKAndCanelEvenTreatment((dialogResult) =>
                        {
                            this.DialogResult = DialogResult.OK;
                        }));
                        return;
                    }
                }
                // Reached when the first attempt fails and either the endianness query fails or
                // the retry fails.
                SettingErrorCode setCode = (SettingErrorCode)C2000API.GetLastSettingError();
                if (setCode.IsFailed())
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.ClearPasswordFailedReason", this) + Services.GetText(setCode));
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ClearPasswrodDialog.ClearPasswordFailed", this));
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

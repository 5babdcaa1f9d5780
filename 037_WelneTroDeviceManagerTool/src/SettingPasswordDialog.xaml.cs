/*
 * Validates an old, new and confirm numeric password entry and shows a localized message at the
 * first check that fails; Cancel closes the window. The old password is optional, the new one is
 * required, and both must parse as uint.
 */
using System.Windows;
using System.Windows.Controls;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SettingPasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPasswordDialog : BaseWindow
    {
        public SettingPasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            uint oldPassword = 0;
            uint newPassword = 0;
            // An empty old password is accepted and leaves `oldPassword` at 0; a non-empty one
            // must parse, so "abc" or "-5" stops here.
            if (!string.IsNullOrEmpty(pbOldPassword.Password))
            {
                if (!uint.TryParse(pbOldPassword.Password, out oldPassword))
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.OldPasswordError"));
                    return;
                }
            }
            if (string.IsNullOrEmpty(pbNewPassword.Password))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.NewPasswordCannotEmpty"));
                return;
            }
            // The new password must fit a uint, so "4294967296" is rejected even though it is all
            // digits.
            if (!uint.TryParse(pbNewPassword.Password, out newPassword))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.NewPasswordInputError"));
                return;
            }
            // Compares the raw strings, so "07" and "7" count as a mismatch here.
            if (pbNewPassword.Password != pbConfirmNewPassword.Password)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.NewPasswordUnSame"));
                return;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

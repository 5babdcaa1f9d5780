/*
 * Unlock prompt that checks the typed password against the LoginInfo.Value of every server
 * connection held by ServerCommunicationManager. A match closes the dialog with OK, a mismatch
 * shows a localized error and keeps the dialog open, and Cancel closes it with Cancel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Common;
using LanraBex.Message;
using LanraBex.Entity;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// UnLockDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UnLockDialog : BasePopupDialog
    {
        public UnLockDialog()
        {
            InitializeComponent();
            Header = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("UnLockDialog.Header", this);
            txtPassword.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<LanraBexServerTcpCommunication> listCommunications = ServerCommunicationManager.Singleton.GetServerCommunitions();
            // With no server connections there is nothing to compare against, so the dialog closes
            // with OK without checking the password.
            if (listCommunications.Count > 0)
            {
                bool isSuccess = false;
                foreach (var item in listCommunications)
                {
                    // This is a plain string comparison, and the first match ends the search.
                    if (item.LoginInfo.Value == txtPassword.Password)
                    {
                        isSuccess = true;
                        break;
                    }
                }

                if (isSuccess)
                {
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("UnLockDialog.PasswordError", this));
                }
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

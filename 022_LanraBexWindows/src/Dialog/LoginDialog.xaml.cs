/*
 * Handles the login dialog. It fills the server list from ServerInfoManager, preselects the first
 * entry, and on OK validates the selection and user name before asking ServerCommunicationManager
 * to log in with the entered password.
 */
using System.Windows;
using System.Windows.Controls;

using LanraBex.Message;
using LanraBex.Windows.Common;
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// LoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDialog : BasePopupDialog
    {
        public LoginDialog()
        {
            InitializeComponent();

            txtUserName.Focus();
            btnOK.IsDefault = true;

            cmbServerList.ItemsSource = ServerInfoManager.Singleton.GetServerInfoList();

            if (cmbServerList.Items.Count > 0)
            {
                cmbServerList.SelectedIndex = 0;
            }
            ServerCommunicationManager.Singleton.Logined += Singleton_Logined;
        }

        void Singleton_Logined(LanraBexServerTcpCommunication obj)
        {          
        }

        /// <summary>
        /// A missing server or an empty user name shows a localized message and keeps the dialog
        /// open; an empty password is allowed.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbServerList.SelectedItem == null)
            {
                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("LoginDialog.PlsSelectServer", this), null);
                return;
            }

            if (string.IsNullOrEmpty(this.txtUserName.Text))
            {
                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("LoginDialog.PlsInputUserName", this), null);
                return;
            }

            ServerInfo serverInfo = this.cmbServerList.SelectedItem as ServerInfo;
            if (serverInfo != null)
            {
                // Only a true result closes the dialog with OK; a false result shows the localized
                // failure text and leaves the dialog open for another attempt.
                bool isOK = ServerCommunicationManager.Singleton.StartLoginServer(serverInfo, this.txtUserName.Text, this.txtPassword.Password.ToString());
                if (isOK)
                {
                    this.DialogResult = LanraBex.Windows.DialogResult.OK;
                    return;
                }
                else
                {
                    //失败，提示失败信息
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("LoginDialog.ServerLogined", this), null);
                
                }
               
            }
        }

        /// <summary>
        /// Closes the dialog with Cancel without contacting any server.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
    }
}

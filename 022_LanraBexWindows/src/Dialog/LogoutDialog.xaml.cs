/*
 * Lets the user log out of one of the servers they are logged in to. The constructor fills the
 * server list from ServerCommunicationManager and preselects the first entry. The OK handler
 * checks the input, then asks the manager to log out with the given user name and password. The
 * callback either closes the dialog with DialogResult.OK or shows a localized error, and Cancel
 * closes it with DialogResult.Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Message;
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// LogoutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LogoutDialog : BasePopupDialog
    {
        /// <summary>
        /// 构造函数，初始化窗口
        /// </summary>
        public LogoutDialog()
        {
            InitializeComponent();
            txtUserName.Focus();
            // Making OK the default button means pressing Enter anywhere in the dialog runs
            // btnOK_Click.
            btnOK.IsDefault = true;
            cmbServer.ItemsSource = (ServerCommunicationManager.Singleton.GetLoginedServer());
            // With an empty list nothing is selected, so pressing OK shows the select-server
            // prompt instead of calling the manager.
            if (cmbServer.Items.Count > 0)
            {
                cmbServer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 登出服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbServer.SelectedItem == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(@"LogoutDialog.PlsSelectServer", this), null);
                return;
            }

            // Only an exactly empty string is rejected; a name made of spaces passes on to the
            // logout call.
            if (txtUserName.Text == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(@"LogoutDialog.PlsInputUserName", this), null);
                return;
            }

            // If the selected item is not a ServerInfo, the cast yields null and the click does
            // nothing, with no message.
            var selectServer = cmbServer.SelectedItem as ServerInfo;
            if (selectServer != null)
            {
                // The result comes back through the callback, so the dialog stays open until it
                // reports success or failure.
                ServerCommunicationManager.Singleton.LogoutServer(selectServer, txtUserName.Text, txtPassword.Password,
                                                                  (isSuccess, errorCode) =>
                                                                  {
                                                                      if (isSuccess)
                                                                      {
                                                                          this.DialogResult = DialogResult.OK;
                                                                      }
                                                                      else
                                                                      {
                                                                          // The message is the localized failure prefix
                                                                          // followed by the text that Services maps from
                                                                          // errorCode.
                                                                          UiMessageBox.ShowDialog( MultiLanguageHelper.GetMultiLanguage(@"LogoutDialog.LogoutFaile", this) + Services.GetText(errorCode), null);
                                                                      }
                                                                  });
            }
        }

        /// <summary>
        /// 取消，更改DialogResult，返回主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends the dialog with Cancel, so the caller can tell it apart
            // from a successful logout.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

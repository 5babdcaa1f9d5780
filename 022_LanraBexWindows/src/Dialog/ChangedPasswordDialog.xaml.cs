/*
 * Shows a dialog for changing a user's password on a server the client is already logged in to.
 * The constructor fills the server list. The OK handler checks the inputs and sends the user name,
 * old password and new password to the selected server's TCP connection. The response comes back
 * in a callback. On success, that callback shows a message whose handler sets the dialog result to
 * OK. It also updates the connection's stored login if the changed account is the one logged in
 * there.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// ChangedPasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ChangedPasswordDialog : BasePopupDialog
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ChangedPasswordDialog()
        {
            this.InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.Header", this);
            // Only logged-in servers are listed, because the request goes over the connection each
            // one already has.
            cmbServer.ItemsSource = ServerCommunicationManager.Singleton.GetLoginedServer();
            if (cmbServer.Items.Count > 0)
            {
                // The first server is preselected so OK works without a manual choice; with an
                // empty list nothing is selected and OK reports the missing server.
                cmbServer.SelectedIndex = 0;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and only the first failure is shown; the old password is never
            // checked, and an empty new password passes if the confirmation is also empty.
            if (this.cmbServer.SelectedItem == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.PlsSelectServer",this));
            }
            else if (this.txtUserName.Text == "")
            {
                // A name made only of spaces passes this check and is then sent as an empty string
                // after trimming.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.PlsInputUserName", this));
            }
            else if (this.txtNewPassword.Password != this.txtConfirmNewPassword.Password)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.PasswordNotSame", this));
            }
            else
            {
                // If the selection is not a ServerInfo, or its connection is not a
                // LanraBexServerTcpCommunication, nothing is sent and no message is shown.
                ServerInfo server = this.cmbServer.SelectedItem as ServerInfo;
                if (server != null)
                {
                    LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(server) as LanraBexServerTcpCommunication;
                    if (communication != null)
                    {
                        LanraBexMessageBag sendMessage = new LanraBexMessageBag(262147);
                        // The fields go in the order user name, old password, new password.
                        sendMessage.MessageData.Add(this.txtUserName.Text.Trim());
                        sendMessage.MessageData.Add(this.txtOldPassword.Password);
                        sendMessage.MessageData.Add(this.txtNewPassword.Password);
                        communication.SendMessageBag(sendMessage, (comm, rndMsg,sndMsg) =>
                        {
                            UiMessageBox.OKAndCanelEvenTreatment treatment =null;
                            if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                            {
                                string msgInfo = MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.UpdateSuccess", this);
                                if (treatment == null)
                                {
                                    treatment = delegate(DialogResult result)
                                    {
                                        this.DialogResult = Windows.DialogResult.OK;
                                    };
                                }
                                UiMessageBox.ShowDialog(msgInfo, treatment);
                                // The stored login pairs user name with password, so it is
                                // replaced only when the trimmed name matches the logged-in key.
                                if (communication.LoginInfo.Key == this.txtUserName.Text.Trim())
                                {
                                    communication.LoginInfo = new KeyValuePair<string, string>(this.txtUserName.Text.Trim(), this.txtNewPassword.Password);
                                }
                            }
                            else
                            {
                                // The text for the response's error code is appended to the
                                // failure message.
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ChangedPasswordDialog.UpdateFail", this) + Services.GetText(rndMsg.Head.ErrorCode));
                            }
                        },100 * 1000);
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the result; no request is sent.
            DialogResult = Windows.DialogResult.Cancel;
        }
    }
}

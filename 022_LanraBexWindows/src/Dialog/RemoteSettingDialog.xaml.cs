using System;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 远程设置界面，用于服务端打开远程设置界面
    /// </summary>
    public partial class RemoteSettingDialog : BasePopupDialog
    {
        public RemoteSettingDialog()
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("RemoteSettingDialog.Header", this);
        }
        /// <summary>
        /// 获取远程IP
        /// </summary>
        /// <returns>IP地址</returns>
        public string GetRemoteIP()
        {
            return txtIP.Value;
        }
        /// <summary>
        /// 获取远程端口
        /// </summary>
        /// <returns>端口号</returns>
        public int GetRemotePort()
        {
            // Convert.ToInt32 returns 0 for null and throws on non-numeric text, while btnOK only
            // checks that the port is not empty.
            return Convert.ToInt32(txtPort.Value);
        }
        /// <summary>
        /// 确认打开远程设置
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The address must pass the control's own check, and the port gets no range check
            // here.
            if (!txtIP.Verify(txtIP.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RemoteSettingDialog.RemoteIPFail", this));
                return;
            }
            if (string.IsNullOrEmpty(txtPort.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RemoteSettingDialog.RemotePortFail", this));
                return;
            }
            if (DeviceSettingManager.Singleton.OpenRemoteSetting(GetRemoteIP(), GetRemotePort()))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // On failure the dialog closes with Cancel once the message is dismissed.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RemoteSettingDialog.UnableGetDevice", this), (result) =>
                {
                    this.DialogResult = DialogResult.Cancel;
                });
            }
        }
        /// <summary>
        /// 取消打开远程设置
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

/*
 * Popup that edits the cloud server and upgrade server settings. The constructor loads the current
 * SettingInfo from SettingHelper.Single into the CurrentSettingInfo dependency property. OK
 * validates both addresses and ports before saving the object back, and Cancel ends with a Cancel
 * result. The dialog ends with OK only after a successful save; any failed check or save shows a
 * message and leaves it open.
 */
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using WelneTro.Communication;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    public partial class SettingDialog : BasePopupDialog
    {
        /// <summary>
        /// Registered with a null default; the constructor replaces it with the loaded settings.
        /// </summary>
        public static readonly DependencyProperty CurrentSettingInfoProperty =
            DependencyProperty.Register("CurrentSettingInfo", typeof(SettingInfo), typeof(SettingDialog),
            new UIPropertyMetadata(null));

        public SettingInfo CurrentSettingInfo
        {
            get
            {
                return (SettingInfo)GetValue(CurrentSettingInfoProperty);
            }
            set
            {
                SetValue(CurrentSettingInfoProperty, value);
            }
        }

        public SettingDialog()
        {
            this.InitializeComponent();

            this.CurrentSettingInfo = SettingHelper.Single.GetSettingInfo();
            this.Header = "设置";
            this.Width = 400;
            this.Height = 320;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!this.txtServerIP.Verify(this.txtServerIP.Value))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("云服务器IP地址输入不正确!");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtServerPort.Text))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("云服务器端口号不能为空!");
                return;
            }

            // Checks run in a fixed order and stop at the first failure. The blank check reads the
            // text box, while the range check reads the settings object: 0 and 65536 are rejected,
            // 1 and 65535 pass.
            if (this.CurrentSettingInfo.ServerPort < 1 || this.CurrentSettingInfo.ServerPort > 65535)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("云服务器端口号输入不正确，范围：1～65535");
                return;
            }

            // The upgrade address is checked with txtServerIP's Verify method, passed the upgrade
            // box's value.
            if (!this.txtServerIP.Verify(this.txtUpgradeServerIP.Value))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("升级服务器IP地址输入不正确!");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtUpgradePort.Text))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("升级服务器端口号不能为空!");
                return;
            }

            if (this.CurrentSettingInfo.UpgradePort < 1 || this.CurrentSettingInfo.UpgradePort > 65535)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("升级服务器端口号输入不正确，范围：1～65535");
                return;
            }

            // Save's result decides whether the dialog ends. On false the edited values stay in
            // the dialog.
            if (SettingHelper.Single.Save(this.CurrentSettingInfo))
            {
                this.DialogResult = LanraBex.Windows.DialogResult.OK;
            }
            else
            {
                LanraBex.Windows.UiMessageBox.ShowDialog("保存失败!");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
    }
}

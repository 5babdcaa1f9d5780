/*
 * Popup dialog that changes a device's web password. On OK it requires the new and confirm boxes
 * to match, then reads the current password from the device and writes the new one along with it,
 * each device call holding the shared C2000API lock. If that fails and remote setting is switched
 * on, it opens RemoteSettingDialog and, when that closes with OK, tries once more and then closes
 * the remote setting. The dialog closes with OK only when the success message is dismissed.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// WebPasswordSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WebPasswordSettingDialog : BasePopupDialog
    {
        private BaseDeviceObject m_Device;

        public WebPasswordSettingDialog(BaseDeviceObject device)
        {
            InitializeComponent();
            #region Ui多语言翻译
            //title
            Header = MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.Header", this);
            #endregion

            m_Device = device;

            InitC2000EnableWeb();
        }
        #region 生成C2000启用web数据
        private void InitC2000EnableWeb()
        {
        }
        #endregion

        #region 保存操作
        /// <summary>
        /// 确认按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            UiMessageBox.OKAndCanelEvenTreatment MessageBoxEven = null;
            


            // A null callback is passed here, so dismissing the message leaves the dialog open for
            // another try.
            if (pbNewPassword.Password != pbConfirmNewPassword.Password)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.PasswordDifferent",this), MessageBoxEven);
                return;
            }

            // With no device nothing is sent and the dialog stays open.
            if (m_Device != null)
            {
                if (Setting())
                {
                    // DialogResult is set only when the success message is closed, not when it
                    // appears.
                    MessageBoxEven = result =>
                    {
                        DialogResult = DialogResult.OK;
                    };
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.SettingSuccess", this), MessageBoxEven);
                }
                else
                {
                    // Without this static flag a failure just reports SettingFail and the dialog
                    // stays open.
                    if (SystemSettingDialog.s_IsOpenRemoteSetting)
                    {
                        RemoteSettingDialog remoteSettingDialog = new RemoteSettingDialog();
                        // The callback runs after the remote dialog closes; a result other than OK
                        // skips the retry and CloseRemoteSetting.
                        remoteSettingDialog.ShowDialog((sender1, args) =>
                        {
                            if (remoteSettingDialog.DialogResult == DialogResult.OK)
                            {
                                if (Setting())
                                {
                                    // CloseRemoteSetting follows the retry on both the success and
                                    // the failure path.
                                    DeviceSettingManager.Singleton.CloseRemoteSetting();
                                    MessageBoxEven = result =>
                                    {
                                        DialogResult = DialogResult.OK;
                                    };
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.SettingSuccess", this), MessageBoxEven);
                                }
                                else
                                {
                                    DeviceSettingManager.Singleton.CloseRemoteSetting();
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.SettingFail", this));
                                }
                            }
                        }, false, false);
                    }
                    else
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WebPasswordSettingDialog.SettingFail", this));
                    return;
                }
            }
            
        }

        /// <summary>
        /// Nonzero results count as success here. The read fills oldPassword, which is passed back
        /// as the old password for the write; a zero from the read skips the write.
        /// </summary>
        private bool Setting()
        {
            StringBuilder oldPassword = new StringBuilder();
            int res = GetWebPassword(oldPassword);
            if (res != 0)
            {
                res = SetWebPassword(oldPassword);
                if (res != 0)
                {
                    return true;
                }
            }
            return false;
        }


        private int GetWebPassword(StringBuilder str)
        {
            int iRet = 0;
            // Taking s_C2000APILock keeps this call from overlapping other C2000API calls that
            // take the same lock.
            lock (C2000API.s_C2000APILock)
            {
                iRet = C2000API.GetWebPassword(m_Device.MAC, str
                    , 20, 500);
            }
            return iRet;
        }

        private int SetWebPassword(StringBuilder oldPassword)
        {
            int iRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                // The new password is taken from the box when Setting runs, so a retry after
                // remote setting sends what the box holds then.
                iRet = C2000API.SetWebPassword(m_Device.MAC, oldPassword, new StringBuilder(this.pbNewPassword.Password), 500);
            }
            return iRet;
        }


        private UInt32 ConvertIP(string ip)
        {
            if (!string.IsNullOrEmpty(ip))
            {
                byte[] b = new byte[4];
                string[] arrAddr = ip.Split(new char[] { '.' });
                for (int index = 0; index < arrAddr.Length; ++index)
                {
                    if (index < 4)
                    {
                        b[index] = (byte)Convert.ToInt32(arrAddr[index]);
                    }
                }
                return BitConverter.ToUInt32(b, 0);
            }
            else
            {
                return uint.MaxValue;
            }
        }


        #endregion

        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without sending anything to the device.
            DialogResult = DialogResult.Cancel;
        }
    }
}

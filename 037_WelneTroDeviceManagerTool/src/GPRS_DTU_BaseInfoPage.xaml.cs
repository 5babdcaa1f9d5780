/*
 * Wizard page that shows a DTU's model, serial number, version and name and lets the user edit the
 * name and a verify password. EnterPage copies values from a BaseGPRS_DTU_Info into the controls
 * and dependency properties. ExitPage checks the input and writes the name and password back into
 * the same kind of object, returning false to keep the user on the page. Model names are looked up
 * in GPRSDTUDeviceConfigHelper, with DeviceType's own text as the fallback.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// GPRS_DTU_BaseInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_BaseInfoPage : UserControl, IWizardContent
    {
        /// <summary>
        /// 向导页标题
        /// </summary>
        private string m_WizardContentTitle = Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.Title", typeof(GPRS_DTU_BaseInfoPage));


        /// <summary>
        /// 构造函数
        /// </summary>
        public GPRS_DTU_BaseInfoPage(bool isStatusView =false)
        {
            // In status view the name box is disabled, so the name shown by EnterPage cannot be
            // edited.
            InitializeComponent();
            if (isStatusView)
            {
                txtName.IsEnabled = false;
            }
        }

        /// <summary>
        /// Defaults to Visible; nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty VerifyPasswordVisibilityProperty = DependencyProperty.Register("VerifyPasswordVisibility", typeof(Visibility), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// 校验密码是否可见
        /// </summary>
        public Visibility VerifyPasswordVisibility
        {
            get { return (Visibility)GetValue(VerifyPasswordVisibilityProperty); }
            set { SetValue(VerifyPasswordVisibilityProperty, value); }
        }


        /// <summary>
        /// Holds the device's raw version number, unformatted.
        /// </summary>
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(int), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata(0));
        /// <summary>
        /// 版本
        /// </summary>
        public int Version
        {
            get { return (int)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }


        public static readonly DependencyProperty DeviceSerialNumberProperty = DependencyProperty.Register("DeviceSerialNumber", typeof(ulong), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata(0ul));
        /// <summary>
        /// 设备序列号
        /// </summary>
        public ulong DeviceSerialNumber
        {
            get { return (ulong)GetValue(DeviceSerialNumberProperty); }
            set { SetValue(DeviceSerialNumberProperty, value); }
        }

        /// <summary>
        /// 向导页标题
        /// </summary>
        public string WizardContentTitle
        {
            get { return m_WizardContentTitle; }
            set { m_WizardContentTitle = value; }
        }

        /// <summary>
        /// 进入页面
        /// </summary>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            // Controls are filled only when initiator is a BaseGPRS_DTU_Info with both
            // DeviceObject and BaseInfo set. In every case the page accepts entry by returning
            // true.
            if (initiator != null)
            {
                BaseGPRS_DTU_Info deviceObject = initiator as BaseGPRS_DTU_Info;
                if (deviceObject != null)
                {
                    if (deviceObject.DeviceObject != null && deviceObject.BaseInfo != null)
                    {
                        // Shows the configured model name, or DeviceType's own text when the id is
                        // not in the configuration.
                        GPRSDTUDeviceConfig categoryConfig = GPRSDTUDeviceConfigHelper.Single.GetGPRSDTUDeviceConfig(deviceObject.DeviceObject.DeviceType);
                        if (categoryConfig != null)
                        {
                            txtModel.Text = categoryConfig.DeviceModelName;
                        }
                        else
                        {
                            txtModel.Text = deviceObject.DeviceObject.DeviceType.ToString();
                        }
                        DeviceSerialNumber = deviceObject.DeviceObject.DeviceSerialNumber;
                        Version = deviceObject.DeviceObject.Version;
                        txtName.Text = deviceObject.BaseInfo.DeviceName;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 离开页面
        /// </summary>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            // If dataAccepter is null or not a BaseGPRS_DTU_Info, nothing is checked or saved and
            // the page is left with true.
            if (dataAccepter != null)
            {
                BaseGPRS_DTU_Info deviceObject = dataAccepter as BaseGPRS_DTU_Info;
                if (deviceObject != null)
                {
                    if (string.IsNullOrEmpty(txtName.Text.Trim()))
                    {
                        UiMessageBox.ShowDialog(Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.DeviceNameError", this));
                        return false;
                    }
                    // The name length is measured in GBK bytes, where a Chinese character takes
                    // two bytes and an ASCII character takes one. Ten Chinese characters (20
                    // bytes) pass, and eleven (22 bytes) bring up the confirmation.
                    byte[] bytes = System.Text.Encoding.GetEncoding("GBK").GetBytes(txtName.Text.Trim());
                    if (bytes != null && bytes.Length > 20)
                    {
                        bool isSetting = false;
                        bool isReturn = false;
                        // Only OK sets isSetting. Any answer sets isReturn, the flag passed by
                        // reference to MakeUIAlive below.
                        UiMessageBox.ShowDialog(Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NameLengthTip"), Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), LanraBex.Windows.UiMessageButtons.OKAndCancel, (dialogResult) =>
                        {
                            if (dialogResult == DialogResult.OK)
                            {
                                isSetting = true;
                                isReturn = true;
                            }
                            isReturn = true;
                        });
                        ThreadRunHelper.MakeUIAlive(ref isReturn, -1);
                        // Any answer but OK keeps the user on the page. OK keeps the long name and
                        // continues.
                        if (isSetting == false)
                        {
                            return false;
                        }
                    }
                    // An empty password is allowed. A non-empty one must parse as a uint, so
                    // "123456" passes while "12ab" or a value above 4294967295 is rejected.
                    if (txtPassword.Password.Length > 0)
                    {
                        uint verifyPassword = 0;

                        if (uint.TryParse(txtPassword.Password, out verifyPassword) == false)
                        {
                            UiMessageBox.ShowDialog(Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.VerifyPasswordInputError", this));
                            return false;
                        }
                    }
                    deviceObject.BaseInfo.DeviceName = txtName.Text.Trim();
                    // The password is stored as the entered text, not as the parsed number.
                    deviceObject.BaseInfo.Password = txtPassword.Password;
                }
            }
            return true;
        }
    }
}

/*
 * Wizard page for a device's basic information. EnterPage fills the model, serial number, version
 * and name from a BaseGPRS_DTU_Info. ExitPage checks the name and optional numeric password, then
 * writes both back into the passed object. Both methods return true when given null or an object
 * of another type, leaving the fields untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;


namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_BaseInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_BaseInfoPage : UserControl, IWizardContent
    {
        //是否设置密码
        public static readonly DependencyProperty VerifyPasswordVisibilityProperty = DependencyProperty.Register("VerifyPasswordVisibility", typeof(Visibility), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Backed by a dependency property whose default is Visible; nothing in this class changes
        /// it.
        /// </summary>
        public Visibility VerifyPasswordVisibility
        {
            get { return (Visibility)GetValue(VerifyPasswordVisibilityProperty); }
            set { SetValue(VerifyPasswordVisibilityProperty, value); }
        }

        //当前版本
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(Int32), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata(0));

        public Int32 Version
        {
            get { return (Int32)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }


        /// <summary>
        /// The default is cast to UInt64 because WPF rejects property metadata whose default type
        /// differs from the registered type; a plain 0 would be Int32.
        /// </summary>
        public static readonly DependencyProperty DeviceSerialNumberProperty = DependencyProperty.Register("DeviceSerialNumber", typeof(UInt64), typeof(GPRS_DTU_BaseInfoPage), new UIPropertyMetadata((UInt64)0));

        public UInt64 DeviceSerialNumber
        {
            get { return (UInt64)GetValue(DeviceSerialNumberProperty); }

            set { SetValue(DeviceSerialNumberProperty, value); }
        }


        /// <summary>
        /// The title is looked up from the language resource once per instance; the setter can
        /// replace it afterwards.
        /// </summary>
        private String m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.Title", typeof(GPRS_DTU_BaseInfoPage));  //标题

        public GPRS_DTU_BaseInfoPage(Boolean isStatusView = false)
        {
            this.InitializeComponent();

            // A status view disables the name box, so the name is shown but cannot be edited.
            if(isStatusView)
                this.txtName.IsEnabled = false;
        }

        /// <summary>
        /// Wizard内容页标题
        /// </summary>
        public String WizardContentTitle
        {
            get { return m_WizardContentTitle; }
            set { m_WizardContentTitle = value; }
        }


        /// <summary>
        /// 进入该页面
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns>进入该页面是否成功</returns>
        public Boolean EnterPage(Object initiator)
        {
            if (initiator != null)
            {
                BaseGPRS_DTU_Info itemConfig = initiator as BaseGPRS_DTU_Info;
                if (itemConfig != null && itemConfig.DeviceObject != null && itemConfig.BaseInfo != null)
                {
                    // The configured model name for the device type is used when a config exists;
                    // otherwise the box shows the raw DeviceType text.
                    GPRSDTUDeviceConfig config = GPRSDTUDeviceConfigHelper.Single.GetGPRSDTUDeviceConfig(itemConfig.DeviceObject.DeviceType);
                    if (config != null)
                        this.txtModel.Text = config.DeviceModelName;
                    else
                        this.txtModel.Text = itemConfig.DeviceObject.DeviceType.ToString();

                    //版本
                    this.DeviceSerialNumber = itemConfig.DeviceObject.DeviceSerialNumber;
                    this.Version = itemConfig.DeviceObject.Version;
                    
                    //data bind
                    this.txtName.Text = itemConfig.BaseInfo.DeviceName;
                }
            }
            // Entering never fails, even when the initiator is null, of another type, or missing
            // DeviceObject or BaseInfo.
            return true;
        }

        /// <summary>
        /// 离开该页面
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns>离开该页面是否成功</returns>
        public Boolean ExitPage(Object dataAccepter)
        {
            if (dataAccepter != null)
            {
                //data accept
                BaseGPRS_DTU_Info itemConfig = dataAccepter as BaseGPRS_DTU_Info;
                if (itemConfig != null)
                {
                    // The name is required after trimming, so input of only spaces is rejected and
                    // the page is not left.
                    if (String.IsNullOrEmpty(this.txtName.Text.Trim()))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.DeviceNameError", this));
                        return false;
                    }
                    Int32 pwd = 0;
                    // The password is optional, but a non-empty one must parse with
                    // Int32.TryParse. "1234" and "-5" pass; "12a4" and "3000000000" (overflow)
                    // fail. The parsed number is not kept.
                    if (this.txtPassword.Password.Length > 0 && !Int32.TryParse(this.txtPassword.Password, out pwd))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.VerifyPasswordInputError", this));
                        return false;
                    }

                    itemConfig.BaseInfo.DeviceName = this.txtName.Text.Trim();
                    // The name is stored trimmed, while the password is stored exactly as typed.
                    itemConfig.BaseInfo.Password = this.txtPassword.Password;
                }
            }
            return true;
        }



    }
}

/*
 * Wizard page that shows a device's model, MAC, version and name and collects a new name and a
 * verify password. The constructor fixes the mode: a status view disables the name box and hides
 * the password, and the model's PasswordType chooses a text password (type 1, up to 20 characters)
 * or a numeric one. EnterPage copies the device fields into the controls and, outside the status
 * view, shows the password box only when IsVerifyC2000Password says the model and version need it.
 * ExitPage writes the name and password back and returns false to keep the wizard on the page when
 * a numeric password does not parse.
 */
using System;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Controls;
using System.Windows;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// BaseDeviceInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class BaseDeviceInfoPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Set once in the constructor; true means display only, with no password written back.
        /// </summary>
        private bool m_IsStatusView = false;
        /// <summary>
        /// 1 means a text password; any other value, including the default 0, means an unsigned
        /// number.
        /// </summary>
        private int m_PasswordType = 0;

        private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.Title", typeof(BaseDeviceInfoPage));

        public BaseDeviceInfoPage(BaseDeviceObject obj,bool isStatusView=false)
        {
            this.InitializeComponent();
            m_IsStatusView = isStatusView;
            if (isStatusView)
            {
                this.txtName.IsEnabled = false;
                VerifyPasswordVisibility = Visibility.Collapsed;
            }
            if (obj != null)
            {
                // A null object or a model without config keeps the numeric password type.
                DeviceModelConfigInfo config = Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                if (config != null)
                {
                    m_PasswordType = config.PasswordType;
                }
            }

            if (m_PasswordType == 1)
            {
                // Only text passwords get a length cap; numeric ones are limited by parsing in
                // ExitPage.
                txtPassword.MaxLength = 20;
            }
        }

        /// <summary>
        /// Identifies the <see cref="VerifyPasswordVisibility" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerifyPasswordVisibilityProperty = DependencyProperty.Register("VerifyPasswordVisibility", typeof (Visibility), typeof (BaseDeviceInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 获取或设置 VerifyPasswordVisibility 属性值.
        /// </summary>
        public Visibility VerifyPasswordVisibility
        {
            get
            {
                return (Visibility)GetValue(VerifyPasswordVisibilityProperty);
            }
            set
            {
                SetValue(VerifyPasswordVisibilityProperty, value);
            }
        }


     

        #region IWizardContent 成员

        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }
            set
            {
                m_WizardContentTitle = value;
            }
        }



        /// <summary>
        /// Initiators that are not a BaseDeviceObject leave the controls untouched; the page always
        /// allows entry.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                BaseDeviceObject dataobj = initiator as BaseDeviceObject;
                if (dataobj != null)
                {
                    txtModel.Text = dataobj.Model;
                    txtMac.Text = dataobj.MAC;
                    txtVersion.Text = dataobj.Version;
                    txtName.Text = dataobj.Name;
                    if (!m_IsStatusView)
                    {
                        // In the status view the box stays collapsed as the constructor set it.
                        if (Common.DeviceModelManager.Singleton.IsVerifyC2000Password((int)dataobj.ModelId, dataobj.Version))
                        {
                            VerifyPasswordVisibility = Visibility.Visible;
                        }
                        else
                        {
                            VerifyPasswordVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            if (dataAccepter != null)
            {
                BaseDeviceObject dataobj = dataAccepter as BaseDeviceObject;
                if (dataobj != null)
                {
                    if (m_IsStatusView)
                    {
                        // The status view leaves the stored password as it is.
                    }
                    else if (m_PasswordType == 1)
                    {
                       
                        // The text password is stored as typed, into StrVerifyPassword rather than
                        // VerifyPassword.
                        dataobj.StrVerifyPassword = this.txtPassword.Password;
                    }
                    else
                    {
                        // An empty box leaves p at 0, so VerifyPassword becomes 0; "1234" stores
                        // 1234, while "abc" shows the error and returns false before anything is
                        // written, and under the default unchecked cast a value such as 4294967295
                        // is stored as -1.
                        uint p = 0;
                        if (txtPassword.Password.Length > 0 && !uint.TryParse(txtPassword.Password, out p))
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseDeviceInfoPage.VerifyPasswordInputError", this), (UiMessageBox.OKAndCanelEvenTreatment)null);
                            return false;
                        }
                        dataobj.VerifyPassword = (int)p;
                    }
                    // The trimmed name is written in every mode, but only once the password check
                    // has passed.
                    dataobj.Name = txtName.Text.Trim();
                }

            }

            return true;
        }

        #endregion
    }
}

/*
 * Popup for entering an old password and, optionally, a new password typed twice. Setting
 * IsVerifyPassword to true hides both new-password rows and shrinks the window for a check-only
 * use. OK compares the two new-password boxes and, if they match, raises PageFinished; subscribers
 * then read OldPassword and NewPassword. Cancel sets DialogResult.Cancel.
 */
using System;
using System.Windows;
using LanraBex.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_PasswordPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_PasswordPage : BasePopupDialog
    {
        /// <summary>
        /// The default title is looked up once, when the class is loaded, and shared by every
        /// instance until a caller sets OldPasswordTitle.
        /// </summary>
        public static readonly DependencyProperty OldPasswordTitleProperty =
            DependencyProperty.Register("OldPasswordTitle", typeof(string), typeof(GPRS_DTU_PasswordPage), new UIPropertyMetadata(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.OldPasswordTitle", typeof(GPRS_DTU_PasswordPage))));

        public GPRS_DTU_PasswordPage()
        {
            InitializeComponent();
        }

        public string OldPasswordTitle
        {
            get { return (string)this.GetValue(OldPasswordTitleProperty); }
            set { this.SetValue(OldPasswordTitleProperty, value); }
        }

        /// <summary>
        /// Write-only: true collapses both new-password rows and sets height 200, false shows them
        /// at height 240.
        /// </summary>
        public bool IsVerifyPassword
        {
            set
            {
                if (value)
                {
                    this.spNewPsd1.Visibility = Visibility.Collapsed;
                    this.spNewPsd2.Visibility = Visibility.Collapsed;
                    this.Height = 200;
                }
                else
                {
                    this.spNewPsd1.Visibility = Visibility.Visible;
                    this.spNewPsd2.Visibility = Visibility.Visible;
                    this.Height = 240;
                }
            }
        }

        public string OldPassword
        {
            get { return this.txtoldPassword.Password; }
        }

        public string NewPassword
        {
            get { return this.txtnewPassword1.Password; }
        }

        public event EventHandler<EventArgs> PageFinished;

        private void OnPageFinished()
        {
            // With no subscribers, finishing does nothing visible.
            if (null != this.PageFinished)
            {
                this.PageFinished(this, new EventArgs());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // In verify mode the hidden boxes are normally both empty, so they compare equal and
            // the check passes.
            if (txtnewPassword1.Password != this.txtnewPassword2.Password)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.PasswordError", this));
                return;
            }

            // OK does not set DialogResult; closing is left to whoever handles PageFinished.
            this.OnPageFinished();
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

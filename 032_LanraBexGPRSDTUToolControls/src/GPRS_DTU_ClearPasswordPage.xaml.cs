/*
 * Code-behind for a popup that asks for a clear password. OK checks that the entered text is
 * non-empty and parses as an unsigned 32-bit number, stores it in ClearPassword and raises
 * PageFinished. Cancel ends the dialog with a Cancel result. OK does not set DialogResult itself,
 * so a PageFinished handler must end the dialog.
 */
using System;
using System.Windows;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.GPRSDTUTool.Controls
{
    public partial class GPRS_DTU_ClearPasswordPage : BasePopupDialog
    {
        /// <summary>
        /// Holds the last accepted password and stays 0 until OK succeeds.
        /// </summary>
        private int m_ClearPassword;

        public GPRS_DTU_ClearPasswordPage()
        {
            InitializeComponent();
        }

        public int ClearPassword
        {
            get
            {
                return m_ClearPassword;
            }
            private set
            {
                m_ClearPassword = value;
            }
        }

        /// <summary>
        /// 界面关闭时触发的事件
        /// </summary>
        public event EventHandler<EventArgs> PageFinished;

        private void OnPageFinished()
        {
            if (PageFinished != null)
            {
                PageFinished(this, new EventArgs());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (txtClearPassword.Password == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("清除密码不能为空!", this));
                return;
            }
            uint k_password = 0;
            // "123" passes, but "-1", "12a" or "4294967296" show the error and leave ClearPassword
            // unchanged.
            if (!uint.TryParse(txtClearPassword.Password, out k_password))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("输入的清除密码不正确!", this));
                return;
            }
            this.m_ClearPassword = (int)k_password;
            OnPageFinished();
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

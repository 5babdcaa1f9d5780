/*
 * Collects a start port and an end port for a batch port change in a popup dialog; both are
 * dependency properties that start at 0. The OK handler validates before it closes: each port must
 * lie in 1–65535 and the end must be greater than the start. On any failure it shows a localized
 * message and returns, leaving the dialog open. Cancel closes without any checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using LanraBex.Windows;
using WelneTro;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// 批量修改端口号
    /// </summary>
    public partial class GPRS_DTU_BatchPortPage : BasePopupDialog
    {
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(GPRS_DTU_BatchPortPage),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty EndPortProperty = DependencyProperty.Register("EndPort", typeof(int), typeof(GPRS_DTU_BatchPortPage),
            new UIPropertyMetadata(0));


        public int Port
        {
            get { return (int)this.GetValue(PortProperty); }
            set { this.SetValue(PortProperty, value); }
        }
        public int EndPort
        {
            get { return (int)this.GetValue(EndPortProperty); }
            set { this.SetValue(EndPortProperty, value); }
        }

        public GPRS_DTU_BatchPortPage()
        {
            InitializeComponent();
        }

        #region 
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.Port < 1 || this.Port > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.PortError", this));
                return;
            }
            if (this.EndPort < 1 || this.EndPort > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.EndPortError", this));
                return;
            }

            // Equal ports are rejected as well, so Port 5000 with EndPort 5000 fails, and 5000 to
            // 5001 is the smallest range accepted.
            if (this.EndPort <= this.Port)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.PortConflict", this));
                return;
            }

            // This line is reached only after all three checks pass, so an OK result always
            // carries ports in range with EndPort above Port.
            this.DialogResult = LanraBex.Windows.DialogResult.OK;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        #endregion
    }
}

/*
 * Collects a TCP port number in a popup dialog, checks it against the valid port range, and
 * announces acceptance through the PageFinished event. The subscriber, not this page, does the
 * work and closes the page by setting DialogResult. For several devices TotalDeviceCount widens
 * the check so that the whole block of consecutive ports must fit.
 */
using System;
using System.Windows;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_PortPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_PortPage : BasePopupDialog
    {
        /// <summary>
        /// The default caption is looked up through the multi-language helper once, when the
        /// property is registered, so a caller that wants another caption must set PortTitle.
        /// </summary>
        public static readonly DependencyProperty PortTitleProperty =
              DependencyProperty.Register("PortTitle", typeof(string), typeof(GPRS_DTU_PortPage), new UIPropertyMetadata(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.Port", typeof(GPRS_DTU_PortPage))));

        public static readonly DependencyProperty PortProperty =
               DependencyProperty.Register("Port", typeof(int), typeof(GPRS_DTU_PortPage), new UIPropertyMetadata(0));

        public GPRS_DTU_PortPage()
        {
            InitializeComponent();
        }
        public string PortTitle
        {
            get { return (string)GetValue(PortTitleProperty); }
            set { SetValue(PortTitleProperty, value); }
        }
        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }
        /// <summary>
        /// Number of consecutive ports that will be taken starting at Port; left at 0 it adds no
        /// constraint beyond the first range check.
        /// </summary>
        public int TotalDeviceCount{ get; set; }

        public event EventHandler<EventArgs> PageFinished;//在名称前面加上event关键字定义事件


        //自定义事件触发函数
        private void OnPageFinished()
        {
            if (PageFinished != null)
            {
                PageFinished(this, new EventArgs());
            }
        }

        /// <summary>
        /// Confirming does not close the page; it only raises PageFinished once both checks pass.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Rejects ports outside 1..65535 with a localized error and keeps the page open.
            if (Port <= 0 || Port > 65535)
            {
                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.PortError", this));
                return;
            }
            // The last port in the block is Port + TotalDeviceCount - 1; for example Port 65530
            // with 10 devices gives 65539, which is refused.
            if (Port + TotalDeviceCount - 1 > 65535)
            {
                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.PortOutofRang", this));
                return;
            }
            OnPageFinished();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.No;
        }
    }
}

/*
 * Popup page that collects an AT command string through the bindable ATCode dependency property
 * and hands it to its owner. OK rejects blank text with a localized error and otherwise raises
 * PageFinished. Cancel sets the dialog result instead of raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRS_DTU_ATPage.xaml 的交互逻辑
    /// </summary>
    public partial class GPRS_DTU_ATPage : LanraBex.Windows.BasePopupDialog
    {
        public GPRS_DTU_ATPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backed by ATCodeProperty, which defaults to an empty string, so a fresh page fails the
        /// OK check until text is entered.
        /// </summary>
        public string ATCode
        {
            get { return (string)GetValue(ATCodeProperty); }
            set { SetValue(ATCodeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ATCode.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ATCodeProperty =
            DependencyProperty.Register("ATCode", typeof(string), typeof(GPRS_DTU_ATPage), new UIPropertyMetadata(""));
        /// <summary>
        /// Raised only after a non-blank ATCode is confirmed; OK does not set a dialog result, so
        /// closing the page is left to the subscriber.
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
              // Whitespace-only input counts as blank; the error text comes from a localization
              // key, and the page stays open.
              if (string.IsNullOrWhiteSpace(this.ATCode))
              {
                  LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.ATCodeError", this));
                  return;
              }

              OnPageFinished();
           }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

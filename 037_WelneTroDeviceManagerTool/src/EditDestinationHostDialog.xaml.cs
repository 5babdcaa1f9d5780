/*
 * A popup dialog for adding or editing one destination host, made of an IP address, a port, a
 * minimum and maximum ID and an ID offset. Each value is a dependency property so it can take part
 * in WPF binding. The constructor fills the properties from an optional existing
 * DestinationHostInfo and picks the header text. The OK handler runs a fixed chain of checks and
 * stops at the first failure with a localized message. Only when every check passes does it set
 * the OK result, and the edited values stay on the dialog's properties.
 */
using System.Windows;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public partial class EditDestinationHostDialog : BasePopupDialog
    {
        /// <summary>
        /// Defaults to an empty string, so a dialog opened in add mode starts with no address.
        /// </summary>
        public static readonly DependencyProperty DestinationHostIPAddrProperty = DependencyProperty.Register("DestinationHostIPAddr", typeof(string), typeof(EditDestinationHostDialog), new UIPropertyMetadata(""));
        public string DestinationHostIPAddr
        {
            get { return (string)GetValue(DestinationHostIPAddrProperty); }
            set { SetValue(DestinationHostIPAddrProperty, value); }
        }

        /// <summary>
        /// Defaults to 0, which the OK check rejects, so in add mode the user must enter a port
        /// before the dialog can succeed.
        /// </summary>
        public static readonly DependencyProperty DestinationHostPortProperty = DependencyProperty.Register("DestinationHostPort", typeof(int), typeof(EditDestinationHostDialog), new UIPropertyMetadata(0));
        public int DestinationHostPort
        {
            get { return (int)GetValue(DestinationHostPortProperty); }
            set { SetValue(DestinationHostPortProperty, value); }
        }

        /// <summary>
        /// The ID defaults of 0 pass every range check (0 ≤ 254 and max 0 ≥ min 0), so these fields
        /// can be accepted unchanged.
        /// </summary>
        public static readonly DependencyProperty DestinationHostMinIdProperty = DependencyProperty.Register("DestinationHostMinId", typeof(int), typeof(EditDestinationHostDialog), new UIPropertyMetadata(0));
        public int DestinationHostMinId
        {
            get { return (int)GetValue(DestinationHostMinIdProperty); }
            set { SetValue(DestinationHostMinIdProperty, value); }
        }

        public static readonly DependencyProperty DestinationHostMaxIdProperty = DependencyProperty.Register("DestinationHostMaxId", typeof(int), typeof(EditDestinationHostDialog), new UIPropertyMetadata(0));
        public int DestinationHostMaxId
        {
            get { return (int)GetValue(DestinationHostMaxIdProperty); }
            set { SetValue(DestinationHostMaxIdProperty, value); }
        }

        /// <summary>
        /// The offset is checked only against its upper bound of 254 when OK is pressed.
        /// </summary>
        public static readonly DependencyProperty DestinationHostIdOffSetProperty = DependencyProperty.Register("DestinationHostIdOffSet", typeof(int), typeof(EditDestinationHostDialog), new UIPropertyMetadata(0));
        public int DestinationHostIdOffSet
        {
            get { return (int)GetValue(DestinationHostIdOffSetProperty); }
            set { SetValue(DestinationHostIdOffSetProperty, value); }
        }

        /// <summary>
        /// A null info means add mode, with every property at its registered default. Otherwise the
        /// five values are copied and the edit header is used. Width and height are set after
        /// InitializeComponent, so they override any size set there.
        /// </summary>
        public EditDestinationHostDialog(DestinationHostInfo info = null)
        {
            InitializeComponent();
            this.Width = 400;
            this.Height = 350;
            if (null != info)
            {
                this.DestinationHostIPAddr = info.DestinationHostIPAddr;
                this.DestinationHostPort = info.DestinationHostPort;
                this.DestinationHostMinId = info.DestinationHostMinId;
                this.DestinationHostMaxId = info.DestinationHostMaxId;
                this.DestinationHostIdOffSet = info.DestinationHostIdOffSet;
                this.Header = MultiLanguageHelper.GetMultiLanguage("Common.EditTargetHost");
            }
            else
            {
                this.Header = MultiLanguageHelper.GetMultiLanguage("Common.AddTargetHost");
            }
        }

        /// <summary>
        /// Each failed check shows one localized message and returns without setting DialogResult,
        /// so only the first problem found is reported.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Address validation is handed to the txtIP control's Verify method, which is given
            // the bound address.
            if (!this.txtIP.Verify(this.DestinationHostIPAddr))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostIPError"));
                return;
            }
            // Emptiness is read from the control's raw text because the int property itself cannot
            // hold an empty value.
            if (string.IsNullOrWhiteSpace(this.txtPort.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostPortCannotEmpty"));
                return;
            }
            // Accepts 1 to 65535 inclusive. For example, the default 0 and 70000 are both
            // rejected.
            if (this.DestinationHostPort < 1 || this.DestinationHostPort > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostPortErrorTip"));
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtMinId.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostMinIDCannotEmpty"));
                return;
            }
            // Only the upper bound is enforced here: 254 passes and 255 is rejected.
            if (this.DestinationHostMinId > 254)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostMinIDErrorTip"));
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtMaxId.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostMaxIDCannotEmpty"));
                return;
            }
            if (this.DestinationHostMaxId > 254)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostMaxIDErrorTip"));
                return;
            }
            // Equal bounds are allowed, so min 10 and max 10 accepts a single ID. Min 20 with max
            // 10 is rejected.
            if (this.DestinationHostMaxId < this.DestinationHostMinId)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostMaxIDCannotLessthanMinID"));
                return;
            }
            if (this.DestinationHostIdOffSet > 254)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostIDOffsetErrorTip"));
                return;
            }

            // This line is reached only after every check above has passed.
            this.DialogResult = LanraBex.Windows.DialogResult.OK;
        }

        /// <summary>
        /// Cancel skips all validation. The properties keep whatever the user typed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
    }
}

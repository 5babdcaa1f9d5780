/*
 * Asks for one channel device's type and address. After ShowDialog returns true, the caller reads
 * DeviceType and DeviceAddress.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// AddChannelDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddChannelDeviceDialog : BaseWindow
    {
        public static readonly DependencyProperty DeviceTypeProperty =
            DependencyProperty.Register("DeviceType", typeof(uint),
                typeof(AddChannelDeviceDialog));

        public static readonly DependencyProperty DeviceAddressProperty =
            DependencyProperty.Register("DeviceAddress", typeof(uint),
                typeof(AddChannelDeviceDialog));

        public uint DeviceType
        {
            get { return (uint)GetValue(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }

        public uint DeviceAddress
        {
            get { return (uint)GetValue(DeviceAddressProperty); }
            set { SetValue(DeviceAddressProperty, value); }
        }

        public AddChannelDeviceDialog()
        {
            InitializeComponent();

            // Both values start at 0 each time a dialog is created.
            DeviceType = 0;
            DeviceAddress = 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only boxes are rejected before the address range is checked.
            if (string.IsNullOrWhiteSpace(((TextBox)txtDeviceType).Text))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDeviceType"));
                return;
            }

            if (string.IsNullOrWhiteSpace(((TextBox)txtDeviceAddress).Text))
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDeviceAddress"));
                return;
            }

            // Addresses run from 0 to 31. For example, 32 is refused and the dialog stays open for
            // correction.
            if (DeviceAddress > 31)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.DeviceAddressErrorTip"));
                return;
            }

            // Setting DialogResult closes the modal dialog and makes ShowDialog return this value.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, so the caller adds nothing.
            DialogResult = false;
        }
    }
}

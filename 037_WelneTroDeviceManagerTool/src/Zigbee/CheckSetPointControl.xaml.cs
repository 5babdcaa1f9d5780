/*
 * Check-box variant of the point-setting control: ticking or clearing the box stores 1 or 0 in
 * Value and then raises SettingPointValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// CheckSetPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class CheckSetPointControl : BaseSetPointControl
    {
        public CheckSetPointControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher, so it runs after the current event finishes. Value is set
            // before the event is raised so handlers read the new number; Convert.ToInt32 maps
            // true to 1 and false to 0.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Value = Convert.ToInt32(cbCheck.IsChecked.Value);
                OnSettingPointValue();
            }));
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as the checked path, giving 0 when the box is cleared.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Value = Convert.ToInt32(cbCheck.IsChecked.Value);
                OnSettingPointValue();
            }));
        }
    }
}

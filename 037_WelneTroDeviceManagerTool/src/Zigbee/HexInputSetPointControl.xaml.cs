/*
 * A WPF set-point control that shows a device point's numeric value as uppercase hexadecimal text
 * and raises HexSettingPointValue when its button is clicked, leaving the write to subscribers.
 * BindingDevicePoint attaches a point. Unless the binding is write-only, the control listens for
 * that point's value changes. These arrive off the UI thread and are marshalled to the dispatcher
 * before StringValue is updated.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// HexInputSetPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class HexInputSetPointControl : BaseSetPointControl
    {
        public static readonly DependencyProperty StringValueProperty = DependencyProperty.Register("StringValue", typeof(string), typeof(HexInputSetPointControl), new PropertyMetadata(""));
        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        public HexInputSetPointControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnHexSettingPointValue();
        }

        public event EventHandler<EventArgs> HexSettingPointValue;
        private void OnHexSettingPointValue()
        {
            if (this.HexSettingPointValue != null)
            {
                this.HexSettingPointValue(this, new EventArgs());
            }
        }

        public override void BindingDevicePoint(DevicePointModel devicePoint, bool isWriteOnly)
        {
            // Unhooks the previous point first so a replaced point no longer updates this control;
            // a null devicePoint only detaches and keeps the old CurrentDevicePoint.
            if (this.CurrentDevicePoint != null)
            {
                this.CurrentDevicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
            }
            if (devicePoint != null)
            {
                this.CurrentDevicePoint = devicePoint;
                if (!isWriteOnly)
                {//需要绑定值变更事件
                    // Removing before adding keeps a single subscription when the same point is
                    // bound twice.
                    devicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
                    devicePoint.PropertyChanged += M_CurrentDevicePoint_PropertyChanged;
                }
            }
        }

        private void M_CurrentDevicePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {//PropertyChanged事件在非UI线程中触发
            var dp = sender as DevicePointModel;
            if (dp != null && e.PropertyName == "DevicePointValue" && dp == this.CurrentDevicePoint)
            {
                ulong ulValue = 0;
                // Values that are not non-negative integers, such as "-5" or "1.5", are ignored
                // and leave StringValue unchanged; 255 shows as FF.
                if (ulong.TryParse(dp.DevicePointValue, out ulValue))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.StringValue = ulValue.ToString("X");
                    }));
                }
            }
        }
    }
}

/*
 * A WPF setpoint control that shows a device point's value as a string and sends button clicks to
 * the base class's set routine. BindingDevicePoint detaches the handler from the previous point,
 * stores the new one and, unless the point is write-only, subscribes to its PropertyChanged so
 * that changes to DevicePointValue are copied into Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// StringSetPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class StringSetPointControl : BaseSetPointControl
    {
        public static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(string), typeof(StringSetPointControl), new PropertyMetadata(""));

        /// <summary>
        /// 设置值
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public StringSetPointControl()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.OnSettingPointValue();
        }
        /// <summary>
        /// 绑定设备点
        /// </summary>
        public override void BindingDevicePoint(DevicePointModel devicePoint, bool isWriteOnly)
        {

            // A null devicePoint still unsubscribes the old point but leaves CurrentDevicePoint
            // unchanged.
            if (this.CurrentDevicePoint != null)
            {
                this.CurrentDevicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
            }
            if (devicePoint != null)
            {
                this.CurrentDevicePoint = devicePoint;
                if (!isWriteOnly)
                {

                    // Removing before adding keeps a point that is bound twice down to one
                    // handler.
                    devicePoint.PropertyChanged -= M_CurrentDevicePoint_PropertyChanged;
                    devicePoint.PropertyChanged += M_CurrentDevicePoint_PropertyChanged;
                }
            }
        }

        void M_CurrentDevicePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DevicePointModel obj = sender as DevicePointModel;
            // The identity check ignores events from a point that is no longer current.
            if (obj != null && e.PropertyName == "DevicePointValue" && obj == this.CurrentDevicePoint)
            {
                this.Value = obj.DevicePointValue;
            }
        }

    }
}

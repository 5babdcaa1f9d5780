/*
 * Shows a device point's description as read-only text and has no value of its own. The
 * constructor subscribes to Loaded. The first Loaded event unsubscribes the handler and copies
 * DevicePointDescription into the text block, so the description is set once after layout and
 * later Loaded events do not reset it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// Text显示点控件
    /// </summary>
    public partial class TextBlockDevicePointControl : BaseDevicePointControl
    {
        public TextBlockDevicePointControl(DevicePointModel devicePoint) : base(devicePoint)
        {
            InitializeComponent();
            this.Loaded += DefaultDevicePointControl_Loaded;
        }

        void DefaultDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means a control that is unloaded and reloaded keeps its text and
            // does not run setup again.
            this.Loaded -= DefaultDevicePointControl_Loaded;
            SetDevicePointControlParam();
        }

        /// <summary>
        /// 获取设备点的值（Text控件无实际点值，故直接返回null）
        /// </summary>
        /// <returns>返回当前点值</returns>
        public override object GetDevicePointValue()
        {
            return null;
        }

        /// <summary>
        /// 将当前设备点的描述显示到文本控件
        /// </summary>
        private void SetDevicePointControlParam()
        {
            // With no device point, the text block keeps whatever the XAML gave it.
            if (this.CurrentDevicePoint != null)
            {
                txtDevicePointValue.Text = this.CurrentDevicePoint.DevicePointDescription;
            }
        }
    }
}

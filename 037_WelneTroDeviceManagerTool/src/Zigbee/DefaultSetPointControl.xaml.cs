using System.Windows;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// 数值设置点控件（绑定、绑定状态、校时等）：Value 为点的当前值，也是按“设置”时写给设备的值
    /// </summary>
    public partial class DefaultSetPointControl : BaseSetPointControl
    {
        public DefaultSetPointControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.OnSettingPointValue();
        }
    }
}

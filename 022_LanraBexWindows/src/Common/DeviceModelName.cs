namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 需按型号单独处理的设备型号ID
    /// </summary>
    public enum DeviceModelName : uint
    {
        /// <summary>
        /// M208(有单独的设置界面BaseM208SettingWindow，不参与批量设置)
        /// </summary>
        C2000_M208 = 599,
    }
}

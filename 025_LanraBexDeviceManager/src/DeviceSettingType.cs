namespace LanraBex.DeviceManager
{
    /// <summary>
    /// 型号配置(DeviceConfig.xml)中的设置类型 SettingType：0为串口设置，1为数据分发，1000以上为自定义格式
    /// </summary>
    public enum DeviceSettingType
    {
        /// <summary>
        /// 只有串口和端口设置，没有状态查看
        /// </summary>
        ComAndPort_NoStatus = 2,
    }
}

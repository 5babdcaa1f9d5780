namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 串口服务器的参数格式(设备型号配置DeviceConfig.xml的SettingType)，决定网络页显示注册包/心跳包哪些参数。
    /// K161、Q161_RX与BaseSettingHandler的1001(注册包+心跳包)、1005(注册包，无心跳包)格式对应；
    /// 只有心跳包的几种格式在本程序的型号配置中没有对应的SettingType，取各自不同的值。
    /// </summary>
    public enum CommonCommandType
    {
        SETTING_K161 = 1001,
        SETTING_Q161_RX = 1005,
        SETTING_U161 = 1101,
        SETTING_D161 = 1102,
        SETTING_RX530 = 1103,
        SETTING_MX531_OWND = 1104,
    }

    /// <summary>
    /// 带注册包类型的参数格式：与BaseSettingHandler的1004格式(注册包类型+长度+内容，心跳包)对应
    /// </summary>
    public enum SetTingCommandType
    {
        SETTING_K161_RX = 1004,
    }
}

namespace WelneTro.DeviceManagerTool.Common
{
    /// <summary>
    /// IO点类型（联动配置）：输出点类型在设备数据中为 0=DO、1=AO，读出时加1，即 DO=1、AO=2；
    /// 条件点为 DI、AI
    /// </summary>
    public enum IOPointTypeEnum
    {
        DO = 1,
        AO = 2,
        DI = 3,
        AI = 4,
    }
}

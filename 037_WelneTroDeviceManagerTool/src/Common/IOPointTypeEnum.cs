namespace WelneTro.DeviceManagerTool.Common
{
    /// <summary>
    /// IO点类型（联动配置）：输出点类型在设备数据中为 0=DO、1=AO，读出时加1，即 DO=1、AO=2；
    /// 条件点为 DI、AI。点类型按 int 保存（IOLinkagePoint.PointType），故为整型常量
    /// </summary>
    public static class IOPointTypeEnum
    {
        public const int DO = 1;
        public const int AO = 2;
        public const int DI = 3;
        public const int AI = 4;
    }

    /// <summary>
    /// 联动条件（IOLinkageConditionInfo.Condition），取值与 LinkageConditionHelper 的条件列表相同
    /// </summary>
    public static class LinkageCondition
    {
        public const int EqualTo = 3;             //等于
    }
}

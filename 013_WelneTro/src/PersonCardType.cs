namespace WelneTro
{
    /// <summary>
    /// 人员卡类型
    /// </summary>
    public enum PersonCardType
    {
        /// <summary>
        /// 常驻卡
        /// </summary>
        [Type(typeof(string))]
        MainCard,
        /// <summary>
        /// 压力卡
        /// </summary>
        [Type(typeof(string))]
        StressCard,//压力卡

        /// <summary>
        /// 附属卡
        /// </summary>
        [Type(typeof(string))]
        AdditionalCard,//附属卡
    }
}

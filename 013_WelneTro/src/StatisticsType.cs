namespace WelneTro
{
    /// <summary>
    /// 统计口径类型
    /// </summary>
    public enum StatisticsType
    {
        /// <summary>
        /// Declaration order differs from numeric order; each member is defined by its explicit
        /// value, not by its position.
        /// </summary>
        StatPersonCountByGender = 6,//按性别统计

        StatPersonCountByAge = 7,//按年龄统计

        StatPersonCountByPersonType = 8,//按人员类型统计

        StatPersonCountByProvince = 9,//按省份统计

        StatPersonCountByPersonGroup = 1,//按人员组统计

        StatPersonCountByAreaGroup = 2,//按区域组统计

        StatPersonGroupCount = 3,//人员组总数

        StatPersonGroupByPersonGroupOrAreaGroup = 4,//按人员组或区域组统计人数

        StatAreaGroupCount = 5,//区域组总数
    }
}

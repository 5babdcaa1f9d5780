namespace WelneTro
{
    #region 个人分类
    /// <summary>
    /// 个人分类
    /// 注: 从2010年1月1日才开始实施
    /// </summary>
    public enum PersonCategory
    {
        #region 未明确指出
        /// <summary>
        /// 未明确指出
        /// </summary>
        [Type(typeof(int))]
        [EnumMap("-1", "暂无")]
        Undeclared = -1,
        #endregion

        #region 有户籍人员
        /// <summary>
        /// 有户籍人员
        /// </summary>
        [Type(typeof(int))]
        [EnumMap("1", "户籍人员")]
        HouseholdPerson = 1,
        #endregion

        #region 有户籍未登记人口
        /// <summary>
        /// 有户籍未登记居住证人口
        /// </summary>
        [Type(typeof(int))]
        [EnumMap("2", "无户无证")]
        HouseholdNoPerson = 2,
        #endregion

        #region 持《上海市居住证》人口
        /// <summary>
        /// 持《上海市居住证》人口
        /// </summary>
        [Type(typeof(int))]
        [EnumMap("3", "持《上海市居住证》人口")]
        ComeShangHaiPerson = 3,
        #endregion

        #region 无户籍未登记人口
        /// <summary>
        /// 无户籍未登记人口
        /// </summary>
        [Type(typeof(int))]
        [EnumMap("4", "无户有证")]
        PersonNoHousehold = 4,
        #endregion
    }
    #endregion 
}

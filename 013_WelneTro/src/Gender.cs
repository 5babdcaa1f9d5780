namespace WelneTro
{
    /// <summary>
    /// 性别
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// 男
        /// </summary>
        [EnumMap("男")]
        Male,
        /// <summary>
        /// 女
        /// </summary>
        [EnumMap("女")]
        Female,
        /// <summary>
        /// 未知
        /// </summary>
        [EnumMap("未知")]
        UnKnown,
        /// <summary>
        /// 无需填写
        /// </summary>
        [EnumMap("无需填写")]
        UnNotify,
    }

}

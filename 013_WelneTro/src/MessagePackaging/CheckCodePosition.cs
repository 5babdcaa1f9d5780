namespace WelneTro.MessagePackaging
{
    /// <summary>
    /// 校验码位置
    /// </summary>
    public enum CheckCodePosition
    {
        /// <summary>
        /// 在起始位置
        /// </summary>
        Begin,

        /// <summary>
        /// 在结尾位置
        /// </summary>
        End,
    }
}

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

        /// <summary>
        /// 无校验码
        /// </summary>
        None,

        /// <summary>
        /// 在消息头所指示的消息体之后(同End), 如包装消息的校验和
        /// </summary>
        BackwardOfHead = End,

        /// <summary>
        /// 在消息尾部(同End)
        /// </summary>
        Tail = End,

        /// <summary>
        /// 在消息体之后(同End)
        /// </summary>
        AfterBody = End,
    }
}

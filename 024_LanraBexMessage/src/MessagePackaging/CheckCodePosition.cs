namespace LanraBex.Message.MessagePackaging
{
    /// <summary>
    /// 校验码在消息体中的位置
    /// </summary>
    public enum CheckCodePosition
    {
        /// <summary>
        /// 在起始处
        /// </summary>
        Start,

        /// <summary>
        /// 在结尾处
        /// </summary>
        End,
    }
}

namespace WelneTro.Communication
{
    /// <summary>
    /// 通讯取消令牌, 按顺序发送消息包时, 由调用者置为取消以停止发送后续消息包
    /// </summary>
    public class ComCancelToken
    {
        /// <summary>
        /// 是否己取消
        /// </summary>
        public bool IsCancel { get; set; }
    }
}

namespace Tool.Framework
{
    /// <summary>
    /// 收发器：由IController的发送操作驱动
    /// </summary>
    public interface ITransceiver
    {
        /// <summary>
        /// 当前能否发送，不能时notReason为原因
        /// </summary>
        bool CanSend(out string notReason);

        /// <summary>
        /// 发送数据
        /// </summary>
        bool Send(byte[] data, out string error);

        /// <summary>
        /// 程序（窗口）退出
        /// </summary>
        void AppExit();
    }
}

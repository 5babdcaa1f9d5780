namespace LanraBex.DeviceManager
{
    /// <summary>
    /// 服务器数据转发状态（DataForwardManager 读取和设置的转发状态值）
    /// </summary>
    public enum ServerTransferStatus
    {
        /// <summary>
        /// 没有转发
        /// </summary>
        NotDataForward = 0,

        /// <summary>
        /// 正在转发
        /// </summary>
        IsDataForward = 1,
    }
}

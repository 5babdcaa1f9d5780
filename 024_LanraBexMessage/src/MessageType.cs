namespace LanraBex.Message
{
    /// <summary>
    /// 客户端发往LanraBex服务器的请求命令号（与LanraBex.MessageID中的命令号一致）
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 获得串口信息
        /// </summary>
        GetClientSerialPortInfo = 0x00000004,

        /// <summary>
        /// 读串口参数
        /// </summary>
        VSP_GetPortInfo = 0x00000007,

        /// <summary>
        /// 设置串口某个IO数据的延迟补偿
        /// </summary>
        SetDelayCompensation = 0x00000008,

        /// <summary>
        /// 读某个串口的所有延迟补偿
        /// </summary>
        GetDelayCompensation = 0x00000009,

        /// <summary>
        /// 设置NetRelay超时时间
        /// </summary>
        SettingNetRalyTimeout = 0x0000000B,

        /// <summary>
        /// 获得NetRelay超时时间
        /// </summary>
        FetchNetRelayTimeout = 0x0000000C,

        /// <summary>
        /// 批量设置虚拟串口映射（重新绑定串口关系：是否映射到同一串口、虚拟串口号）
        /// </summary>
        VSP_BulkSettingMessageType = 0x00010003,

        /// <summary>
        /// 设置C2000监听端口
        /// </summary>
        SetListenC2000Port = 0x00020003,

        /// <summary>
        /// 获取C2000监听端口
        /// </summary>
        GetListenC2000Port = 0x00020004,

        /// <summary>
        /// 登录
        /// </summary>
        LoginHostRequested = 0x00040001,

        /// <summary>
        /// 退出
        /// </summary>
        LogoutHostRequested = 0x00040002,

        /// <summary>
        /// 解除与服务器的绑定（停止监听服务器虚拟串口分配）
        /// </summary>
        UnboundRequested = 0x00040007,

        /// <summary>
        /// 上传配置文件
        /// </summary>
        UploadResourceFileRequested = 0x00050001,

        /// <summary>
        /// 设置客户端（工作站）监听端口
        /// </summary>
        SetListenWorkstationPort = 0x00060001,

        /// <summary>
        /// 获取客户端（工作站）监听端口
        /// </summary>
        GetListenWorkstationPort = 0x00060002,
    }
}

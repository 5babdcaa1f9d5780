namespace LanraBex.Message
{
    /// <summary>
    /// 客户端请求的命令号常量（与LanraBex.MessageID中的命令号一致）
    /// </summary>
    public static class MessageId
    {
        /// <summary>
        /// 获得串口信息（端口号及其状态）
        /// </summary>
        public const int QueryDeviceVirtualCOM_4 = 0x00000004;

        /// <summary>
        /// 获得所有串口（与QueryDeviceVirtualCOM_4同一命令）
        /// </summary>
        public const int GetAllSerialPort = 0x00000004;

        /// <summary>
        /// 设置串口某个IO数据的延迟补偿
        /// </summary>
        public const int SetDelayCompensation = 0x00000008;

        /// <summary>
        /// 读某个串口的所有延迟补偿
        /// </summary>
        public const int GetDelayCompensation = 0x00000009;

        /// <summary>
        /// 设置NetRelay超时时间
        /// </summary>
        public const int SetNetRelayTimeout_11 = 0x0000000B;

        /// <summary>
        /// 设置C2000作为服务端
        /// </summary>
        public const int SetC2000Server = 0x00020002;

        /// <summary>
        /// 上传配置文件
        /// </summary>
        public const int DeviceFileUpload = 0x00050001;

        /// <summary>
        /// 下载配置文件
        /// </summary>
        public const int DeviceFileDownload = 0x00050002;
    }
}

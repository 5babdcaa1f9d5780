namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU命令字（与 DTUMessageID 中同值的消息ID）
    /// </summary>
    public static class DTUCommandWords
    {
        /// <summary>
        /// DTU应答搜索，带设备信息
        /// </summary>
        public const int FF02 = DTUMessageID.DTUM_0x0000FF02;

        /// <summary>
        /// DTU注册，带设备信息
        /// </summary>
        public const int FF03 = DTUMessageID.DTUM_0x0000FF03;

        /// <summary>
        /// 注册应答
        /// </summary>
        public const int FF04 = DTUMessageID.DTUM_0x0000FF04;

        /// <summary>
        /// 写参数应答
        /// </summary>
        public const int FF0E = DTUMessageID.DTUM_0x0000FF0E;

        /// <summary>
        /// 虚拟串口数据发给DTU
        /// </summary>
        public const int FF0F = DTUMessageID.DTUM_0x0000FF0F;

        /// <summary>
        /// 读取日志
        /// </summary>
        public const int FF13 = DTUMessageID.DTUM_0x0000FF13;

        /// <summary>
        /// 读取日志应答
        /// </summary>
        public const int FF14 = DTUMessageID.DTUM_0x0000FF14;

        /// <summary>
        /// DTU上传日志
        /// </summary>
        public const int FF15 = DTUMessageID.DTUM_0x0000FF15;
    }
}

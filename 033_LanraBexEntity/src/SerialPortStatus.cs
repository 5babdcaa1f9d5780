namespace LanraBex.Entity
{
    /// <summary>
    /// 虚拟串口状态（服务器“获得串口信息”应答中每个串口号对应的状态值）
    /// </summary>
    public enum SerialPortStatus
    {
        /// <summary>
        /// 空闲，不列入可选串口（同LANRABEXServerSettingDialog中过滤的255）
        /// </summary>
        Free = 255,
    }
}

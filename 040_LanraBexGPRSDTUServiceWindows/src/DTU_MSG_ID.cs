namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 服务处理的DTU消息ID
    /// </summary>
    public enum DTU_MSG_ID
    {
        /// <summary>
        /// 不等DTU应答、服务即时回复的固件升级请求。本仓库没有给出它的值：工具的升级命令0xFF89由DTU以0xFF8A应答，
        /// 工具按这个应答报告成败，所以它照常转发；这里取0，没有DTU消息用它
        /// </summary>
        MSG_DTU_FIRM_UPDATE_REQ = 0,
    }
}

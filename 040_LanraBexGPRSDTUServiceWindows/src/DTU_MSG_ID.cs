using LanraBex.GPRSDTUService.DTUCommunication;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 服务处理的DTU消息ID
    /// </summary>
    public enum DTU_MSG_ID
    {
        /// <summary>
        /// DTU固件升级请求（升级服务器地址，端口，升级文件名，升级类型），DTU以0xFF8A应答
        /// </summary>
        MSG_DTU_FIRM_UPDATE_REQ = DTUMessageID.DTUM_0x0000FF89,
    }
}

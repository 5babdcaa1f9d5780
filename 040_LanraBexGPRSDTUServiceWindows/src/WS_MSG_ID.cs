using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 工具（WS客户端）与服务之间的消息ID，应答ID为请求ID | 0x10000
    /// </summary>
    public enum WS_MSG_ID
    {
        /// <summary>
        /// 转发命令给DTU（序列号，DTU消息）
        /// </summary>
        DTU_DATA_REQ = WSMessageID.WSM_0x00000001,
        /// <summary>
        /// DTU的应答或上报（序列号，DTU消息）
        /// </summary>
        DTU_DATA_RES = WSMessageID.WSM_0x00001001,
        /// <summary>
        /// 查询在线DTU
        /// </summary>
        DTU_ONLINE_REQ = WSMessageID.WSM_0x00000002,
        DTU_ONLINE_RES = WSMessageID.WSM_0x00001002,
        /// <summary>
        /// 查询序列号与虚拟串口端口的映射
        /// </summary>
        DTU_MAPPING_REQ = WSMessageID.WSM_0x00000003,
        DTU_MAPPING_RES = WSMessageID.WSM_0x00001003,
        /// <summary>
        /// 设置序列号与虚拟串口端口的映射
        /// </summary>
        DTU_SET_MAPPING_REQ = WSMessageID.WSM_0x00000004,
        DTU_SET_MAPPING_RES = WSMessageID.WSM_0x00001004,
        /// <summary>
        /// 查询DTU日志（序列号，开始时间，结束时间）
        /// </summary>
        DTU_LOG_REQ = WSMessageID.WSM_0x00000005,
        DTU_LOG_RES = WSMessageID.WSM_0x00001005,
        /// <summary>
        /// 查询升级文件名
        /// </summary>
        UPGRADE_DTU_FILES_REQ = WSMessageID.WSM_0x00000006,
        UPGRADE_DTU_FILES_RES = WSMessageID.WSM_0x00001006,
    }
}

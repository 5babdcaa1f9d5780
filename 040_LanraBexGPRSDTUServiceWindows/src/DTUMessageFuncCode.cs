using LanraBex.GPRSDTUService.DTUCommunication;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 虚拟串口转发用的DTU功能码
    /// </summary>
    public static class DTUMessageFuncCode
    {
        /// <summary>
        /// 虚拟串口数据发给DTU（原始字节）
        /// </summary>
        public const int COM_DTU_Trans = DTUMessageID.DTUM_0x0000FF0F;

        /// <summary>
        /// DTU串口数据发给虚拟串口（命令号，原始字节）
        /// </summary>
        public const int DTU_COM_Trans = DTUMessageID.DTUM_0x0000FF10;

        /// <summary>
        /// 通知DTU开启串口转发
        /// </summary>
        public const int DTU_COM_On = DTUMessageID.DTUM_0x0000FF07;
    }
}

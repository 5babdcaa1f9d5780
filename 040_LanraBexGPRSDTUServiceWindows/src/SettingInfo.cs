namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// 服务的设置信息（Config/SettingInfo.xml）
    /// </summary>
    public class SettingInfo
    {
        /// <summary>
        /// 监听的IP地址
        /// </summary>
        public string ListenIP { get; set; }

        /// <summary>
        /// GPRS DTU 工具（WS客户端）连接的端口
        /// </summary>
        public int WSPort { get; set; }

        /// <summary>
        /// DTU设备连接的端口
        /// </summary>
        public int DTUPort { get; set; }

        /// <summary>
        /// Http升级服务的端口
        /// </summary>
        public int UpgradePort { get; set; }

        /// <summary>
        /// 升级文件目录（相对路径按程序目录算）
        /// </summary>
        public string UpgradeFilePath { get; set; }

        public SettingInfo()
        {
            ListenIP = "127.0.0.1";
            WSPort = 30350;
            DTUPort = 30351;
            UpgradePort = 30352;
            UpgradeFilePath = "Upgrade";
        }
    }
}

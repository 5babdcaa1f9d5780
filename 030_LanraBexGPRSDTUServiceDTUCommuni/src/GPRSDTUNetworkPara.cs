namespace WelneTro
{
    /// <summary>
    /// GPRS DTU 网络参数
    /// </summary>
    public class GPRSDTUNetworkPara
    {
        /// <summary>
        /// 服务器地址
        /// </summary>
        public string ServerIP { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public int ServerPort { get; set; }

        /// <summary>
        /// 备用服务器地址
        /// </summary>
        public string SpareServerIP { get; set; }

        /// <summary>
        /// 备用服务器端口
        /// </summary>
        public int SpareServerPort { get; set; }

        /// <summary>
        /// DNS
        /// </summary>
        public string DNS { get; set; }

        /// <summary>
        /// 备用DNS
        /// </summary>
        public string SpareDNS { get; set; }
    }
}

namespace WelneTro
{
    /// <summary>
    /// GPRS DTU 基本参数
    /// </summary>
    public class GPRSDTUBasePara
    {
        /// <summary>
        /// 设备密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
    }
}

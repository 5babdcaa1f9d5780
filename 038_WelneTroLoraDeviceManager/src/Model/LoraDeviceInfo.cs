namespace WelneTro.LoraDeviceManager.Model
{
    /// <summary>
    /// 串口搜索到的Lora设备
    /// </summary>
    public class LoraDeviceInfo
    {
        /// <summary>
        /// 设备地址(485地址)
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// 设备类型(寄存器40964的值)
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// 型号ID
        /// </summary>
        public int ModelId { get; set; }
    }
}

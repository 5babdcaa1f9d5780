namespace LanraBex.Entity
{
    /// <summary>
    /// 心跳包、注册包内容的格式(BaseDeviceObject.KeepliveToBytes的keepPackType)
    /// </summary>
    public enum eKeeplivePackType
    {
        /// <summary>
        /// 十六进制文本，如"0A 1B"
        /// </summary>
        HEX = 0,
    }
}

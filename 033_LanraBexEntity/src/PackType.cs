namespace LanraBex.Entity
{
    /// <summary>
    /// 数据包类型，ascii，hex，mac
    /// </summary>
    public enum PackType
    {
        /// <summary>
        /// Being 0, HEX is the default of an unset PackType.
        /// </summary>
        HEX = 0,

        ASCII = 1,

        /// <summary>
        /// mac 关联协议
        /// </summary>
        MAC = 2
    }
}

namespace WelneTro.WindowsAPI
{
    /// <summary>
    /// BitBlt 的光栅操作码(WinGDI.h)
    /// </summary>
    public enum TernaryRasterOperations : uint
    {
        /// <summary>
        /// 直接拷贝源矩形到目标矩形
        /// </summary>
        SRCCOPY = 0x00CC0020,
        /// <summary>
        /// 包含覆盖在窗口上的分层窗口
        /// </summary>
        CAPTUREBLT = 0x40000000,
    }
}

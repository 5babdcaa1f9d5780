namespace Tool.Framework
{
    /// <summary>
    /// 水平滚动方向
    /// </summary>
    public enum ScrollDirection
    {
        Left,
        Right
    }
}

namespace LanraBex.DataTest
{
    /// <summary>
    /// 数据显示的编码方式
    /// </summary>
    public enum CodingType
    {
        ASCII,
        Unicode,
        UTF8
    }
}

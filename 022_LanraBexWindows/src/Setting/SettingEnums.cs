namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// 串口校验位(设备上的取值)
    /// </summary>
    public enum ComParityEnum
    {
        None = 0,
        Odd = 1,
        Even = 2,
    }

    /// <summary>
    /// 串口停止位(设备上的取值)
    /// </summary>
    public enum ComStopBitEnum
    {
        N1 = 1,
        N1_5 = 2,
        N2 = 3,
    }

    /// <summary>
    /// 串口数据位
    /// </summary>
    public enum DataInterval
    {
        Eight = 8,
    }

    /// <summary>
    /// 构造函数中不直接写型号ID的处理类所用的型号ID(按同系列相邻型号的ID推定)
    /// </summary>
    public enum ModelTypeEnum : uint
    {
        A1TMM1111HF6 = 661,
        B1THE0101BB6 = 642,
        B2UJE0401CB1 = 0x1107,
        B2UJE1601CB6 = 0x1111,
        B1SHE0401Q1 = 0x1117,
    }
}

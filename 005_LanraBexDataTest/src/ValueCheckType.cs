namespace LanraBex.DataTest
{
    /// <summary>
    /// 验证准则类型
    /// </summary>
    public enum ValueCheckType
    {
        IP = 0,
        MAC = 1,
        None = 2,
        Numeric = 3,
        Decimal = 4,
        MachineCode = 5,
        Double = 6,
        Time = 7
    }
}

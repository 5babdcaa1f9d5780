/*
 * Six conversion choices with no explicit values, so LowRegister is 0 and Revert is 5.
 */
namespace LanraBex.Windows.Common
{
    public enum DataConversionType
    {
        LowRegister,
        HighRegister,
        LowBits,
        HighBits,
        // 点位配置 IsReverse=false/true
        None,
        Revert
    }
}

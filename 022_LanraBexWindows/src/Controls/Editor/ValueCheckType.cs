using System;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows.Controls.Editor
{
    /// <summary>
    /// 验证准则类型
    /// </summary>
    public enum ValueCheckType
    {
        /// <summary>
        /// The explicit values keep each rule's number fixed if the members are reordered.
        /// </summary>
        IP = 0,
        MAC = 1,
        None = 2,
        Numeric = 3,
        Decimal = 4,
        MachineCode = 5,
        Double = 6,
        Time = 7,
        // Other spelling callers use for the member above
        PosInteger = Numeric

    }
}

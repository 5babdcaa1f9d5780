using System.Windows.Controls;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// 界面统一样式用的下拉框；行为与ComboBox相同（034、037的XAML使用）
    /// </summary>
    public class MXComboBox : ComboBox
    {
    }
}

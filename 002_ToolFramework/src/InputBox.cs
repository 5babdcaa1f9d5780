using System.Windows.Controls;

namespace Tool.Framework
{
    /// <summary>
    /// 多行输入框（发送区、十六进制输入）
    /// </summary>
    public class InputBox : TextBox
    {
        public InputBox()
        {
            AcceptsReturn = true;
            TextWrapping = System.Windows.TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}

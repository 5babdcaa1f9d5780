using System;
using System.Windows.Controls;

namespace Tool.Framework
{
    /// <summary>
    /// 只读文本框形式的收发记录区（纯文本，不显示颜色），追加后滚到末尾
    /// </summary>
    public class TextBoxRecorder : TextBox, IRecorder
    {
        public TextBoxRecorder()
        {
            IsReadOnly = true;
            TextWrapping = System.Windows.TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// 记录区是否为空
        /// </summary>
        public bool IsEmpty
        {
            get { return Text.Length == 0; }
        }

        public void AddLog(string info)
        {
            AppendLine(info);
        }

        public void AddRecord(string title, string info, string data, object brush)
        {
            AppendLine(title + "  " + info + Environment.NewLine + data);
        }

        public void AddRecord(string data, string separator)
        {
            AppendText(separator + data);
            ScrollToEnd();
        }

        private void AppendLine(string text)
        {
            AppendText(IsEmpty ? text : Environment.NewLine + text);
            ScrollToEnd();
        }
    }
}

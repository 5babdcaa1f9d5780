using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Tool.Framework
{
    /// <summary>
    /// 富文本形式的记录区：每条记录一个段落，按给定画刷着色；可显示超链接
    /// </summary>
    public class RichTextBoxRecorder : RichTextBox, IRecorder
    {
        public RichTextBoxRecorder()
        {
            IsReadOnly = true;
            IsDocumentEnabled = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// 清除全部内容
        /// </summary>
        public void Clear()
        {
            Document.Blocks.Clear();
        }

        public void AddLog(string info)
        {
            Document.Blocks.Add(new Paragraph(new Run(info)));
            ScrollToEnd();
        }

        public void AddRecord(string title, string info, string data, object brush)
        {
            Paragraph p = new Paragraph();
            p.Inlines.Add(new Run(title + "  " + info));
            p.Inlines.Add(new LineBreak());
            Run run = new Run(data);
            if (brush is Brush)
            {
                run.Foreground = (Brush)brush;
            }
            p.Inlines.Add(run);
            Document.Blocks.Add(p);
            ScrollToEnd();
        }

        public void AddRecord(string data, string separator)
        {
            Paragraph p = Document.Blocks.LastBlock as Paragraph;
            if (p == null)
            {
                p = new Paragraph();
                Document.Blocks.Add(p);
            }
            // 接在上一段数据后面，沿用它的颜色
            Brush brush = p.Inlines.LastInline != null ? p.Inlines.LastInline.Foreground : null;
            if (separator == System.Environment.NewLine)
            {
                p.Inlines.Add(new LineBreak());
                separator = "";
            }
            Run run = new Run(separator + data);
            if (brush != null)
            {
                run.Foreground = brush;
            }
            p.Inlines.Add(run);
            ScrollToEnd();
        }
    }
}

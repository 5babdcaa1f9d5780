using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     把节点层级换算为行首缩进(Themes/Generic.xaml 中的行模板使用)。
    public class LevelToIndentConverter : IValueConverter
    {
        //
        // 摘要:
        //     每一层缩进的宽度。
        public double IndentSize { get; set; } = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int level = value is int ? (int)value : 0;
            return new Thickness(level * IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

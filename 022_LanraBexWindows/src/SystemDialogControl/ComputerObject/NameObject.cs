using System.Windows;
using System.Windows.Media;

namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    /// <summary>
    /// 文件对话框中显示的对象（电脑、盘符、目录、文件）的基类
    /// </summary>
    public abstract class NameObject : DependencyObject
    {
        public static readonly DependencyProperty ShortNameProperty = DependencyProperty.Register(
            "ShortName", typeof(string), typeof(NameObject), new UIPropertyMetadata(""));
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path", typeof(string), typeof(NameObject), new UIPropertyMetadata(""));
        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(
            "LargeIcon", typeof(ImageSource), typeof(NameObject), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SmallIconProperty = DependencyProperty.Register(
            "SmallIcon", typeof(ImageSource), typeof(NameObject), new UIPropertyMetadata(null));
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            "Level", typeof(int), typeof(NameObject), new UIPropertyMetadata(0));

        /// <summary>
        /// 显示名称
        /// </summary>
        public string ShortName
        {
            get { return (string)GetValue(ShortNameProperty); }
            set { SetValue(ShortNameProperty, value); }
        }

        /// <summary>
        /// 完整路径（电脑节点为空）
        /// </summary>
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// 大图标
        /// </summary>
        public ImageSource LargeIcon
        {
            get { return (ImageSource)GetValue(LargeIconProperty); }
            set { SetValue(LargeIconProperty, value); }
        }

        /// <summary>
        /// 小图标
        /// </summary>
        public ImageSource SmallIcon
        {
            get { return (ImageSource)GetValue(SmallIconProperty); }
            set { SetValue(SmallIconProperty, value); }
        }

        /// <summary>
        /// 在下拉列表中的层级（用于缩进）
        /// </summary>
        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// 对象类型
        /// </summary>
        public NameObjectType NameObjectType
        {
            get { return GetNameObjectType(); }
        }

        protected abstract NameObjectType GetNameObjectType();

        /// <summary>
        /// 路径（调用方把对象的字符串当作路径使用）
        /// </summary>
        public override string ToString()
        {
            return Path;
        }
    }
}

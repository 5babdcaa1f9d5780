/*
 * A UserControl base for content shown as a tab. It carries a bindable WindowTitle (empty by
 * default), a close-button visibility and a tab icon that subclasses may override. It also has a
 * RemoveTabWindow hook that does nothing here; NetTestTabWindow overrides it to close its hosted
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LanraBex.Windows
{
    public class BaseTabWindow : UserControl,ITabWindow
    {
        /// <summary>
        /// As a dependency property, WindowTitle notifies XAML bindings whenever it is set; the
        /// registered default is the empty string.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty =
            DependencyProperty.Register("WindowTitle", typeof(string), typeof(BaseTabWindow),
            new UIPropertyMetadata(
            ""));

        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        /// <summary>
        /// 关闭按钮是否显示(不设置默认显示，如果主界面为主窗口不显示，错误提示框不显示，其他窗口显示)
        /// </summary>
        public virtual Visibility CloseButtonVisibility
        {
            // When never set, this auto-property holds default(Visibility), which is Visible, so
            // the close button shows unless a caller hides it.
            get;
            set;
        }

        /// <summary>
        /// TableWindow标题栏图标
        /// </summary>
        public virtual BitmapImage ItemImage
        {
            get;
            set;
        }

        /// <summary>
        /// 关闭TabControl中的Item时，释放占用资源
        /// </summary>
        public virtual void RemoveTabWindow()
        {

        }
       
    }
}

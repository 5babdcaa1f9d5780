/*
 * Extends TabControl with a HeaderVisibility dependency property that defaults to Hidden and can
 * be set from styles or bindings. The class itself only stores the value and applies it to
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.DataTest
{
    /// <summary>
    /// 测试网络相关界面使用
    /// </summary>
    public class NetTestTabControl : TabControl
    {
        public static readonly DependencyProperty HeaderVisibilityProperty =
              DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(NetTestTabControl),
              new UIPropertyMetadata(Visibility.Hidden));

        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }
    }
}

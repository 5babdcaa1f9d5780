/*
 * Base for the tool's popup windows. It loads a shared resource dictionary, applies a window style
 * from it, and makes the application's main window its owner. The title-bar parts of the control
 * template (title label, minimize and close buttons, logo) are wired up once on the first Loaded
 * event, after the template has been applied. WindowTitle and the two button visibilities are
 * copied into those parts at that moment, so they must be set before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelneTro.DeviceManagerTool
{
    public class BaseWindow : Window
    {
        public static readonly DependencyProperty WindowTitleProperty
            = DependencyProperty.Register("WindowTitle",
            typeof(String), typeof(BaseWindow), new UIPropertyMetadata(""));

        public static readonly DependencyProperty MinButtonVisibilityProperty =
            DependencyProperty.Register("MinButtonVisibility",
            typeof(Visibility), typeof(BaseWindow),
            new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility",
            typeof(Visibility), typeof(BaseWindow),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The theme must be merged before the style is read, because InitializeStyle looks the
        /// style up through this window's Resources, which include the merged dictionary.
        /// </summary>
        public BaseWindow()
        {
            InitializeTheme();
            InitializeStyle();

            // Every instance is owned by the main window; ShowInTaskbar is turned off later, in
            // InitializeEvent.
            Owner = System.Windows.Application.Current.MainWindow;

            Loaded += BaseWindow_Loaded;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps InitializeEvent from running again and adding duplicate click
            // handlers if Loaded fires a second time.
            Loaded -= BaseWindow_Loaded;

            InitializeEvent();
        }

        #region 属性定义
        /// <summary>
        /// 控件标题
        /// </summary>
        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        /// <summary>
        /// 最小化按钮
        /// </summary>
        public Visibility MinButtonVisibility
        {
            get { return (Visibility)GetValue(MinButtonVisibilityProperty); }
            set { SetValue(MinButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }
        #endregion

        private void InitializeStyle()
        {
            this.Style = (Style)this.Resources["BaseWindowStyle"];
        }

        private void InitializeTheme()
        {
            this.Resources.MergedDictionaries.Add(Application.LoadComponent(
                new Uri(@"/WelneTro.DeviceManagerTool;component/WindowBaseStyle.xaml",
                    UriKind.Relative)) as ResourceDictionary);
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitializeEvent()
        {
            // FindName is called with this window as the templated parent, so it finds the parts
            // only when this template is the one applied to the window. Only the logo is
            // null-checked; the other three parts must exist, or the handler hookups and
            // assignments below throw.
            ControlTemplate parentControlTemplate = (ControlTemplate)Resources["BaseWindowControlTemplate"];

            Label lblWindowTitle = (Label)parentControlTemplate.FindName("lblWindowTitle", this);
            Button btnCloseWindow = (Button)parentControlTemplate.FindName("btnCloseWindow", this);
            Button btnMinWindow = (Button)parentControlTemplate.FindName("btnMinWindow", this);
            System.Windows.Controls.Image imgLogo = (Image)parentControlTemplate.FindName("imgLogo", this);
            if (imgLogo != null)
            {
                imgLogo.Source = MainWindow.S_Logo;
            }

            btnMinWindow.Click += (object sender, RoutedEventArgs e) =>
            {
                this.WindowState = WindowState.Minimized;
            };
            btnCloseWindow.Click += (object sender, RoutedEventArgs e) =>
            {
                this.Close();
            };

            // These are one-time copies, not bindings: changing the properties after load does not
            // update the title bar.
            lblWindowTitle.Content = WindowTitle;
            btnCloseWindow.Visibility = CloseButtonVisibility;
            btnMinWindow.Visibility = MinButtonVisibility;

            ShowInTaskbar = false;
            this.SnapsToDevicePixels = true;

            // Any left press that reaches the window starts a drag.
            MouseLeftButtonDown += BaseWindow_MouseLeftButtonDown;
        }

        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

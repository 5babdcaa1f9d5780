/*
 * Base class for setup windows. It centres the window, applies the baseSetupWindowStyle resource,
 * loads setup.ico when present, and lets the user drag the window by its top band. A static
 * CloseWindow command is bound in each instance to the overridable Close_Window. Header is a
 * string dependency property that defaults to empty.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装程序窗体基类
    /// </summary>
    public class BaseSetupWindow : Window
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(BaseSetupWindow), new PropertyMetadata(""));

        public BaseSetupWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // If the resource is missing, the cast yields null and the window keeps its default
            // style.
            this.Style = Application.Current.Resources["baseSetupWindowStyle"] as Style;
            // Any element in the window that issues CloseWindow reaches Close_Window, which
            // subclasses may override.
            this.CommandBindings.Add(new CommandBinding(CloseWindow, Close_Window));
            this.PreviewMouseDown += Window_PreviewMouseDown;
            try
            {
                string path = System.IO.Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory, "Resource", "ApplicationFile", "Images", "setup.ico" });
                if (System.IO.File.Exists(path))
                {
                    // Errors while loading the icon are swallowed, leaving the default icon.
                    this.Icon = new BitmapImage(new Uri(path));
                }
            }
            catch (Exception)
            {
            }
        }

        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        public static RoutedUICommand CloseWindow { get; private set; }

        static BaseSetupWindow()
        {
            CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(BaseSetupWindow));
        }

        protected virtual void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // Dragging works only in the top 80 pixels. A left click at (200, 40) drags; one at
            // (200, 90) does not.
            if (e.LeftButton == MouseButtonState.Pressed && (pos.Y <= 80 && pos.Y >= 0.0))
            {
                //右上角红色的x按钮,有圆角，特殊处理，按正方形处理
                if (pos.X >= this.ActualWidth - 30 && pos.Y <= 25)
                {
                    // Skipping the top-right corner, 30 wide and 25 high, lets the close button
                    // receive its click instead of starting a drag. In a 500-wide window that is X
                    // from 470 on.
                    return;
                }
                // DragMove requires the left button to be down, which the check above ensures.
                this.DragMove();
            }
        }
    }
}

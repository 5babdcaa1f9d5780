/*
 * Common base for the setup windows. It centers the window, applies the shared
 * baseSetupWindowStyle and routes the CloseWindow command to an overridable Close_Window. It also
 * lets the top strip drag the window and loads an optional icon. Derived windows such as
 * KMessageBox change close behavior by overriding Close_Window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SyvoRo.Uninstall
{
    public class BaseSetupWindow : Window
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(BaseSetupWindow), new PropertyMetadata(""));

        public static RoutedUICommand CloseWindow { get; private set; }

        static BaseSetupWindow()
        {
            CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(BaseSetupWindow));
        }

        public BaseSetupWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The as-cast yields null if the resource is missing or is not a Style, which leaves
            // the default look.
            Style = Application.Current.Resources["baseSetupWindowStyle"] as Style;

            this.CommandBindings.Add(new CommandBinding(CloseWindow, Close_Window));
            this.PreviewMouseDown += new MouseButtonEventHandler(Window_PreviewMouseDown);

            try
            {
                var iconPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Resource\ApplicationFile", @"Images\setup.ico");
                if (File.Exists(iconPath))
                {
                    this.Icon = new BitmapImage(new Uri(iconPath));
                }
            }
            catch { }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        protected virtual void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);

            // Dragging starts only for a left-button press in the top 80 pixels, excluding the
            // 30×25 area at the top-right corner. For example, with width 400 a press at (380, 10)
            // does not drag, while a press at (100, 50) does.
            if (e.LeftButton == MouseButtonState.Pressed && (p.Y <= 80) && (p.Y >= 0))
            {
                //窗口拖动
                if (!(p.X >= this.ActualWidth - 30 && p.Y <= 25d))
                {
                    this.DragMove();
                }
            }
        }
    }
}

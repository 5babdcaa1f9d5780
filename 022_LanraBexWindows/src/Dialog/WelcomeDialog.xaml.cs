/*
 * A WPF welcome window that fades in from transparent, runs a "showStoryboard" resource and closes
 * itself when that storyboard completes. A static factory builds the window, or a named subclass
 * from this namespace, on its own STA background thread. It hands the window back through a
 * callback and pumps that thread's dispatcher until the window closes. Two checkbox handlers
 * record whether the window should appear next time. They write an IsShowWelcome element into
 * Config\SystemConfig.xml under a lock shared with SystemSettingDialog and mirror the choice in
 * its static flag.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace LanraBex.Windows.Dialog
{
    public partial class WelcomeDialog : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WelcomeDialog()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Default image from the Image folder under the application base directory; if the
            // file is absent WelcomeImage stays null.
            string path = AppDomain.CurrentDomain.BaseDirectory + "Image\\welcome.jpg";
            if (File.Exists(path))
            {
                this.WelcomeImage = new BitmapImage(new Uri(path));
            }            
            // The window starts invisible, and closing follows storyboard completion, so the
            // storyboard's length sets how long the welcome stays on screen.
            this.Opacity = 0;
            Storyboard showStoryboard = this.FindResource("showStoryboard") as Storyboard;
            if (showStoryboard!=null)
            {
                showStoryboard.Completed += new EventHandler(showStoryboard_Completed);
                showStoryboard.Begin();
            }
        }

        void showStoryboard_Completed(object sender, EventArgs e)
        {
            // Closing also raises the Closed handlers added in CreateWelcomeDialog, which end the
            // dialog thread's message loop.
            this.Close();
        }

        #region DependencyProperty

        /// <summary>
        /// Default is null, so XAML bound to WelcomeImage sees null when no image file was found.
        /// </summary>
        public static readonly DependencyProperty WelcomeImageProperty =
            DependencyProperty.Register("WelcomeImage", typeof(ImageSource), typeof(WelcomeDialog),
            new UIPropertyMetadata(null));
        public ImageSource WelcomeImage
        {
            get { return (ImageSource)GetValue(WelcomeImageProperty); }
            set { SetValue(WelcomeImageProperty, value); }
        }

        public static readonly DependencyProperty InitStatusTextProperty =
            DependencyProperty.Register("InitStatusText", typeof(string), typeof(WelcomeDialog),
            new UIPropertyMetadata(null));
        /// <summary>
        /// 欢迎界面上显示的加载状态文字
        /// </summary>
        public string InitStatusText
        {
            get { return (string)GetValue(InitStatusTextProperty); }
            set { SetValue(InitStatusTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// 在独立的界面线程中创建并显示欢迎界面，创建后通过action返回（之后须经其Dispatcher访问）
        /// </summary>
        /// <param name="action">返回创建的欢迎界面</param>
        /// <param name="title">标题</param>
        /// <param name="imagePath">图片路径，文件不存在时使用默认图片</param>
        /// <param name="dialogTypeName">欢迎界面类名（本命名空间中WelcomeDialog或其子类）</param>
        /// <param name="closedHandler">欢迎界面关闭时的处理</param>
        public static void CreateWelcomeDialog(Action<WelcomeDialog> action, string title, string imagePath, string dialogTypeName, EventHandler closedHandler)
        {
            // A dedicated UI thread lets the welcome keep animating while the caller's own UI
            // thread is busy loading.
            Thread thread = new Thread(() =>
            {
                WelcomeDialog dialog = null;
                try
                {
                    Type dialogType = typeof(WelcomeDialog);
                    if (!string.IsNullOrEmpty(dialogTypeName))
                    {
                        // The name is resolved inside this assembly, e.g. "MyWelcome" becomes
                        // "LanraBex.Windows.Dialog.MyWelcome"; an unknown name falls back to
                        // WelcomeDialog itself.
                        dialogType = typeof(WelcomeDialog).Assembly.GetType(typeof(WelcomeDialog).Namespace + "." + dialogTypeName) ?? dialogType;
                    }
                    // A type that is not a WelcomeDialog makes this cast throw, which the catch
                    // below turns into a null dialog.
                    dialog = (WelcomeDialog)Activator.CreateInstance(dialogType);
                    dialog.Title = title;
                    if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                    {
                        dialog.WelcomeImage = new BitmapImage(new Uri(imagePath));
                    }
                    // 窗口关闭后结束该线程的消息循环
                    dialog.Closed += (sender, e) => dialog.Dispatcher.InvokeShutdown();
                    if (closedHandler != null)
                    {
                        dialog.Closed += closedHandler;
                    }
                    dialog.Show();
                }
                catch
                {
                    // On any failure the callback receives null and no message loop is started, so
                    // the thread simply ends.
                    dialog = null;
                }
                if (action != null)
                {
                    // The callback runs on the new thread; the caller must go through
                    // dialog.Dispatcher to touch the window afterwards.
                    action(dialog);
                }
                if (dialog != null)
                {
                    // Blocks here pumping messages until the Closed handler calls InvokeShutdown.
                    System.Windows.Threading.Dispatcher.Run();
                }
            });
            // WPF windows require an STA thread; as a background thread it will not keep the
            // process alive on exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked means "do not show again", so false is stored both in the file and in the
            // shared flag.
            this.SaveConfig(false);
            SystemSettingDialog.s_IsShowWelcomeDialog = false;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SaveConfig(true);
            SystemSettingDialog.s_IsShowWelcomeDialog = true;
        }

        private void SaveConfig(bool isShow)
        {
            try
            {
                // Shared lock so this write and the settings dialog's own access to the config
                // file do not interleave within the process.
                lock (SystemSettingDialog.s_SystemSettingConfigLock)
                {
                    //加载配置文件
                    string absFileName = AppDomain.CurrentDomain.BaseDirectory + "Config\\SystemConfig.xml";
                    XElement config = null;
                    bool load = false;
                    if (File.Exists(absFileName))
                    {
                        try
                        {
                            // An unparsable file leaves load false, so the code below replaces it
                            // with a new document holding only this element.
                            config = XElement.Load(absFileName);
                            load = true;
                        }
                        catch
                        {
                            load = false;
                        }
                        if (load)
                        {
                            XElement element = config.Element("IsShowWelcome");
                            if (element != null)
                            {
                                // bool.ToString writes "True" or "False".
                                element.Value = isShow.ToString();
                            }
                            else
                            {
                                element = new XElement("IsShowWelcome", isShow);
                                config.Add(element);
                            }
                            config.Save(absFileName);
                        }
                    }
                    // Reached when the file is missing or failed to load; the existing content, if
                    // any, is overwritten.
                    if (!load)
                    {
                        XDocument file = new XDocument();
                        file.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                        config = new XElement("Config");
                        file.Add(config);
                        XElement contextElement = new XElement("IsShowWelcome", isShow);
                        config.Add(contextElement);
                        file.Save(absFileName);
                    }
                }
            }
            catch
            {
            }
        }
    }
}

/*
 * Shows the about dialog: a logo chosen by the current UI language, and a title built from the
 * localized app title plus the main window's version string. Either of two buttons closes it, and
 * pressing the left mouse button anywhere drags the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : BasePopupDialog
    {
        public AboutWindow()
        {
            InitializeComponent();

            string lanStr = WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage;
            try
            {
                //設置Logo
                string fileLogoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\AboutLogo_CN.png");
                // en-US and zh-TW each get their own image; every other language keeps the _CN
                // image.
                if (lanStr == "en-US")
                {
                    fileLogoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\AboutLogo_US.png");
                }
                else if (lanStr == "zh-TW")
                {
                    fileLogoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\AboutLogo_TW.png");
                }
                // A missing file leaves the image empty instead of failing. Other errors in this
                // block are logged, and the title is still set below.
                if (File.Exists(fileLogoPath))
                {
                    imgLogo.Source = new BitmapImage(new Uri(fileLogoPath, UriKind.Absolute));
                }
                else
                {
                    imgLogo.Source = null;
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }

            txtTitle.Text = MultiLanguageHelper.GetMultiLanguage("Common.Title") + " " + MainWindow.s_Version;
        }

        private void WMButton_Click_4(object sender, RoutedEventArgs e)
        {
            ((Window)this).Close();
        }

        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Window)this).DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ((Window)this).Close();
        }
    }
}

/*
 * An about dialog that shows a logo loaded from the application's base directory. Once loaded, it
 * appends a localized "current version" line, with the version read from an INI file, to its text
 * box. The logo goes through a dependency property so the XAML can bind to it. The Loaded handler
 * unsubscribes itself, so the version line is added only once even if the dialog is loaded again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : BasePopupDialog
    {
        /// <summary>
        /// Win32 INI reader: copies the key's value into retVal, or the given default when the
        /// file, section or key is missing, writing at most size characters including the
        /// terminating null.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 构造AboutDialogxaml控件
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AboutDialog_Loaded);

            AboutImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(System.AppDomain.CurrentDomain.BaseDirectory + @"Image\AboutDialog\C2000Logo.png"));
        }

        /// <summary>
        /// 加载Config目录下Version.ini文件中版本号信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AboutDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= AboutDialog_Loaded;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
          
            GetPrivateProfileString("VersionInfo", "Version", "V10.0.0.0", sb, 100, System.AppDomain.CurrentDomain.BaseDirectory + @"\Config\Version.ini");

            string version = sb.ToString();

            // The two line breaks put the version line on its own paragraph after whatever text
            // the box already holds.
            textBox.AppendText("\r\n\r\n" + MultiLanguageHelper.GetMultiLanguage("AboutDialog.CurrentVersion", this) + version);
        }

        /// <summary>
        /// 关于对话框图片
        /// </summary>
        public System.Windows.Media.ImageSource AboutImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(AboutImageSourceProperty); }
            set { SetValue(AboutImageSourceProperty, value); }
        }

        /// <summary>
        /// Registers a dependency property as backing store for the AboutImageSource property
        /// </summary>
        public static readonly DependencyProperty AboutImageSourceProperty =
            DependencyProperty.Register("AboutImageSource", typeof(System.Windows.Media.ImageSource), typeof(AboutDialog),
            new UIPropertyMetadata(null));
    }
}

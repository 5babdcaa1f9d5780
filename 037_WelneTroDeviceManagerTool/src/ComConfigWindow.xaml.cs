using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneTro.Utility.MultiLanguage;
using Tool.Framework;
using WelneTro.Communication;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ComConfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ComConfigWindow : BaseWindow
    {
        public ComConfigWindow()
        {
            InitializeComponent();
            // Setup runs on Loaded rather than in the constructor, after InitializeComponent has
            // created the named combo boxes.
            this.Loaded += new RoutedEventHandler(ComConfigWindow_Loaded);
        }

        void ComConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitComConfig();
        }

        private void InitComConfig()
        {

        }

        private void WMButton_Click_4(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so it belongs only in this
            // handler.
            this.DragMove();
        }

        private void MXButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnConfigCom_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Closes without applying settings.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Modal message box used in place of the system one. The static ShowDialog builds an instance,
 * fills in the message and header, and shows only the buttons that match the requested
 * MessageBoxButton. It then blocks until the window closes and returns MBResult. Every button
 * handler and the close command assign MBResult, whose setter stores the value and closes the
 * window, so one assignment both decides the result and ends the dialog.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using WelneTro.Utility.MultiLanguage;

namespace SyvoRo.Uninstall
{
    /// <summary>
    /// KMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class KMessageBox : BaseSetupWindow
    {
        //提示框内容
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(KMessageBox), new PropertyMetadata(""));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public KMessageBox()
        {
            this.InitializeComponent();
            // Runs after the base constructor, so an icon found under Images replaces the one the
            // base class may have loaded from Resource\ApplicationFile.
            this.Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            try
            {
                var iconPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Images", "setup.ico");
                if (File.Exists(iconPath))
                {
                    this.Icon = new BitmapImage(new System.Uri(iconPath));
                }
            }
            catch { }
        }

        private MessageBoxButton m_mbButtons;
        private MessageBoxResult m_mbResult;
        /// <summary>
        /// Stays at its default, None, if the window closes without going through a button or the
        /// CloseWindow command.
        /// </summary>
        public MessageBoxResult MBResult
        {
            get
            {
                return m_mbResult;
            }
            private set
            {
                m_mbResult = value;
                this.Close();
            }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing through the command counts as the negative choice of the current button set:
            // OK for OK only, Cancel for OKCancel, No for YesNo, and Cancel for any other set such
            // as YesNoCancel.
            if (this.m_mbButtons == MessageBoxButton.OK)
            {
                this.MBResult = MessageBoxResult.OK;
            }
            else if (this.m_mbButtons == MessageBoxButton.OKCancel)
            {
                this.MBResult = MessageBoxResult.Cancel;
            }
            else if (this.m_mbButtons == MessageBoxButton.YesNo)
            {
                this.MBResult = MessageBoxResult.No;
            }
            else
            {
                this.MBResult = MessageBoxResult.Cancel;
            }
        }

        //点击确认按钮
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.MBResult = MessageBoxResult.OK;
        }

        //点击取消按钮
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.MBResult = MessageBoxResult.Cancel;
        }

        //点击“是”按钮
        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            this.MBResult = MessageBoxResult.Yes;
        }

        //点击“否”按钮
        private void BtnNO_Click(object sender, RoutedEventArgs e)
        {
            this.MBResult = MessageBoxResult.No;
        }

        /// <summary>
        /// 显示弹框
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="title">标题</param>
        /// <param name="messageBoxButton">按钮</param>
        public static MessageBoxResult ShowDialog(string message, string title = "", MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            var msgBox = new KMessageBox();

            msgBox.Message = message;
            // A blank or whitespace-only title falls back to the localized application title.
            msgBox.Header = string.IsNullOrWhiteSpace(title) ? MultiLanguageHelper.GetMultiLanguage("Common.AppTitle") : title;
            // Stored so Close_Window can pick the result that matches the buttons shown.
            msgBox.m_mbButtons = messageBoxButton;
            if (messageBoxButton == MessageBoxButton.OK)
            {
                msgBox.btnOK.Visibility = Visibility.Visible;
                msgBox.btnCancel.Visibility = Visibility.Collapsed;
                msgBox.btnYes.Visibility = Visibility.Collapsed;
                msgBox.btnNO.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (messageBoxButton == MessageBoxButton.OKCancel)
                {
                    msgBox.btnOK.Visibility = Visibility.Visible;
                    msgBox.btnCancel.Visibility = Visibility.Visible;
                    msgBox.btnYes.Visibility = Visibility.Collapsed;
                    msgBox.btnNO.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (messageBoxButton == MessageBoxButton.YesNo)
                    {
                        msgBox.btnOK.Visibility = Visibility.Collapsed;
                        msgBox.btnCancel.Visibility = Visibility.Collapsed;
                        msgBox.btnYes.Visibility = Visibility.Visible;
                        msgBox.btnNO.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Any remaining set, such as YesNoCancel, shows Yes, No and Cancel.
                        msgBox.btnOK.Visibility = Visibility.Collapsed;
                        msgBox.btnCancel.Visibility = Visibility.Visible;
                        msgBox.btnYes.Visibility = Visibility.Visible;
                        msgBox.btnNO.Visibility = Visibility.Visible;
                    }
                }
            }

            // Resolves to Window's parameterless instance ShowDialog, which blocks until a handler
            // or the close command closes the window by setting MBResult.
            msgBox.ShowDialog();

            return msgBox.MBResult;
        }
    }
}

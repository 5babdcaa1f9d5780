/*
 * Shows a message dialog built on BasePopupDialog with an icon, a text, a title and one of several
 * button sets. Every static ShowDialog overload fills in defaults and forwards to the
 * five-argument overload. That overload creates the box, calls the base ShowDialog, and only then
 * assigns the icon, visible buttons, callback, title, text and focus. Each button click, and
 * closing the window, goes through MessageBoxClose. MessageBoxClose stores the DialogResult and
 * passes it to m_EvenTreatment if one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WelneTro.WindowsAPI;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// UI库信息提示对话框
    /// </summary>
    public partial class UiMessageBox : BasePopupDialog
    {
        /// <summary>
        /// Callback type that receives the result chosen when the box closes.
        /// </summary>
        public delegate void OKAndCanelEvenTreatment(DialogResult dialog);
        /// <summary>
        /// Assigned by the static ShowDialog from its handler argument. When it is null, closing
        /// notifies no one.
        /// </summary>
        public OKAndCanelEvenTreatment m_EvenTreatment;
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UiMessageBox));
        /// <summary>
        /// Registered under the name "IconUri". Its default path to NULL.png is built once from the
        /// base directory when the type is initialised.
        /// </summary>
        public static readonly DependencyProperty ImageIconProperty = DependencyProperty.Register("IconUri", typeof(Uri), typeof(UiMessageBox), new UIPropertyMetadata(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\UiMessageIcon\NULL.png"))));
        /// <summary>
        /// Registered with no metadata, so the default is Visibility.Visible, the enum's zero
        /// value. The constructor collapses it.
        /// </summary>
        public static readonly DependencyProperty OKButtonProperty = DependencyProperty.Register("OKButton", typeof(Visibility), typeof(UiMessageBox));
        public static readonly DependencyProperty CancelButtonProperty = DependencyProperty.Register("CancelButton", typeof(Visibility), typeof(UiMessageBox));
        public static readonly DependencyProperty OKColumnPeoperty = DependencyProperty.Register("OKColumn", typeof(int), typeof(UiMessageBox));
        public static readonly DependencyProperty CancelColumnPeoperty = DependencyProperty.Register("CancelColumn", typeof(int), typeof(UiMessageBox));
        public static readonly DependencyProperty ColumnWidthPeoperty = DependencyProperty.Register("ColumnWidth", typeof(GridLength), typeof(UiMessageBox));
        /// <summary>
        /// Yes and NO start collapsed through their metadata and are shown only for the YesNO and
        /// YesNOCancel button sets.
        /// </summary>
        private static readonly DependencyProperty YesVisibilityProperty = DependencyProperty.Register("YesVisibility", typeof(Visibility), typeof(UiMessageBox), new UIPropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty NOVisibilityProperty = DependencyProperty.Register("NOVisibility", typeof(Visibility), typeof(UiMessageBox), new UIPropertyMetadata(Visibility.Collapsed));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            // Bindings that write the dependency property directly skip this setter, and therefore
            // skip the extra OnPropertyChanged call.
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public Uri IconUri
        {
            get { return (Uri)GetValue(ImageIconProperty); }
            set
            {
                SetValue(ImageIconProperty, value);
            }
        }
        #region 私有属性
        /// <summary>
        /// 确定是否显示确定按钮列
        /// </summary>
        private int OKColumn
        {
            set { SetValue(OKColumnPeoperty, value); }
        }
        /// <summary>
        /// 取消是否显示确定按钮列
        /// </summary>
        private int CancelColumn
        {
            set { SetValue(CancelColumnPeoperty, value); }
        }

        /// <summary>
        /// 第二列的宽度
        /// </summary>
        private GridLength ColumnWidth
        {
            set { SetValue(ColumnWidthPeoperty, value); }
        }
        /// <summary>
        /// 滑动显示的按钮类型
        /// </summary>
        private UiMessageButtons ShowingButton { get; set; }


        private Visibility CancelButton
        {
            get
            {
                return (Visibility)GetValue(CancelButtonProperty);
            }

            set
            {
                SetValue(CancelButtonProperty, value);
            }
        }

        private Visibility OKButton
        {
            get
            {
                return (Visibility)GetValue(OKButtonProperty);
            }

            set
            {
                SetValue(OKButtonProperty, value);
            }
        }

        private Visibility YesVisibility
        {
            get { return (Visibility)GetValue(YesVisibilityProperty); }
            set { SetValue(YesVisibilityProperty, value); }
        }

        private Visibility NOVisibility
        {
            get { return (Visibility)GetValue(NOVisibilityProperty); }
            set { SetValue(NOVisibilityProperty, value); }
        }
        #endregion

        #region 构造函数
        public UiMessageBox()
        {
            // OK and Cancel default to Visible, so both are hidden here. The static ShowDialog
            // then makes only the chosen set visible.
            this.OKButton = Visibility.Collapsed;
            this.CancelButton = Visibility.Collapsed;
            this.MinimizeButtonVisibility = Visibility.Collapsed;
            InitializeComponent();
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 加载样式
        /// </summary>
        protected override void LoadResources()
        {
            // In the designer the application-level style lookup is skipped, and the window keeps
            // its own style.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                Style = StyleManager.GetStyle("DefaultBaseWindow2");
            }
        }
        /// <summary>
        /// 确定按钮关闭消息窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.OK);
        }
        /// <summary>
        /// 取消按钮关闭消息窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.Cancel);
        }

        /// <summary>
        /// 点击了Yes按钮（关闭窗口处理）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.Yes);
        }

        /// <summary>
        /// 点击了NO按钮（关闭窗口处理）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNO_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.NO);
        }
        #endregion
        /// <summary>
        /// 手动关闭信息栏
        /// </summary>
        protected override void OnCloseWindowClick()
        {
            // Closing the window counts as the dismissive answer. YesNO gives NO, sets with a
            // Cancel button give Cancel, and OK-only or Null give OK. Any other value keeps
            // Cancel.
            var result = DialogResult.Cancel;
            switch (ShowingButton)
            {
                case UiMessageButtons.OKButton:
                    result = DialogResult.OK; break;
                case UiMessageButtons.OKAndCancelButton:
                    result = DialogResult.Cancel; break;
                case UiMessageButtons.YesNO:
                    result = DialogResult.NO; break;
                case UiMessageButtons.YesNOCancel:
                    result = DialogResult.Cancel; break;
                case UiMessageButtons.Null:
                    result = DialogResult.OK; break;
            }
            MessageBoxClose(result);
        }
        
        /// <summary>
        /// 关闭窗口事件封装
        /// </summary>
        /// <param name="dialogResult"></param>
        private void MessageBoxClose(DialogResult dialogResult)
        {
            // The result is stored before the callback, so the callback receives the same value
            // that DialogResult holds.
            DialogResult = dialogResult;
            if (m_EvenTreatment != null)
            {
                m_EvenTreatment(DialogResult);
            }
        }

        #region 静态显示方法
        /// <summary>
        /// 弹出信息栏（默认标题，默认按钮）
        /// </summary>
        /// <param name="text">提示内容</param>
        /// <param name="title">标题内容</param>
        public static void ShowDialog(string text, string title, OKAndCanelEvenTreatment handler = null)
        {
            // With the Null icon and Null buttons, this shows the tips icon and a single OK
            // button.
            ShowDialog(text, title, UiMessageIcons.Null, UiMessageButtons.Null, handler);
        }

        /// <summary>
        /// 弹出信息栏（默认标题）
        /// </summary>
        /// <param name="text">提示内容</param>
        /// <param name="title">标题内容</param>
        /// <param name="button">控制底部按钮显示</param>
        public static void ShowDialog(string text, string title, UiMessageButtons button, OKAndCanelEvenTreatment handler = null)
        {
            ShowDialog(text, title, UiMessageIcons.Null, button, handler);
        }
        /// <summary>
        /// 弹出信息栏（默认标题，默认按钮）
        /// </summary>
        /// <param name="text">提示内容</param>
        /// <param name="title">标题内容</param>
        /// <param name="icon">标题栏图片</param>
        public static void ShowDialog(string text, string title, UiMessageIcons icon, OKAndCanelEvenTreatment handler = null)
        {
            ShowDialog(text, title, icon, UiMessageButtons.Null, handler);
        }

        /// <summary>
        /// 弹出信息栏
        /// </summary>
        /// <param name="text">提示内容</param>        
        public static void ShowDialog(string text, OKAndCanelEvenTreatment handler = null)
        {
            // A null title is replaced later by the localized application title.
            ShowDialog(text, null, UiMessageIcons.Null, UiMessageButtons.Null, handler);
        }

        /// <summary>
        /// 弹出信息栏
        /// </summary>
        /// <param name="text">提示内容</param>
        /// <param name="title">标题内容</param>
        /// <param name="button">控制底部按钮显示</param>
        /// <param name="icon">标题栏图片</param>
        public static void ShowDialog(string text, string title, UiMessageIcons icon, UiMessageButtons button, OKAndCanelEvenTreatment handler = null)
        {
            // When no application exists or its dispatcher is shutting down, nothing is shown and
            // the handler is never called.
            if (Application.Current == null || Application.Current.Dispatcher.HasShutdownStarted || Application.Current.Dispatcher.HasShutdownFinished)
            {
                return;
            }
            var msgBox = new UiMessageBox();
            msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            msgBox.ShowingButton = button;
            // The base ShowDialog is called before the icon, buttons, handler, title and text
            // below are assigned.
            msgBox.ShowDialog(null, false, false);
            // Every branch assigns IconUri, so the NULL.png default never appears on this path.
            // Warning uses error.ico, and Null or any unlisted value uses tips.ico.
            switch (icon)
            {
                case UiMessageIcons.Help:
                    msgBox.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images/UiMessageIcon/help.ico"));
                    break;
                case UiMessageIcons.Tips:
                    msgBox.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images/UiMessageIcon/tips.ico"));
                    break;
                case UiMessageIcons.Warning:
                    msgBox.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images/UiMessageIcon/error.ico"));
                    break;
                default:
                    msgBox.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images/UiMessageIcon/tips.ico"));
                    break;
            }

            #region 按钮显示
            // Null and any unlisted value show OK alone, the same as OKButton.
            switch (msgBox.ShowingButton)
            {
                case UiMessageButtons.OKButton:
                    msgBox.OKButton = Visibility.Visible;
                    break;
                case UiMessageButtons.YesNO:
                    msgBox.YesVisibility = Visibility.Visible;
                    msgBox.NOVisibility = Visibility.Visible;
                    break;
                case UiMessageButtons.OKAndCancelButton:
                    msgBox.OKButton = Visibility.Visible;
                    msgBox.CancelButton = Visibility.Visible;
                    break;
                case UiMessageButtons.YesNOCancel:
                    msgBox.YesVisibility = Visibility.Visible;
                    msgBox.NOVisibility = Visibility.Visible;
                    msgBox.CancelButton = Visibility.Visible;
                    break;
                default:
                    msgBox.OKButton = Visibility.Visible;
                    break;
            }
            #endregion

            #region   按钮响应事件
            msgBox.m_EvenTreatment = handler;
            #endregion
            // Both null and empty titles fall back to the value for the "Common.AppTitle" key.
            if (string.IsNullOrEmpty(title))
            {
                title = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
            }
            msgBox.Header = title;
            msgBox.Text = text;
            // Focus goes to OK if it is visible, otherwise to Cancel. YesNO therefore sets no
            // explicit focus, and YesNOCancel focuses Cancel.
            if (msgBox.OKButton == Visibility.Visible)
            {
                msgBox.btnOK.Focus();
                return;
            }

            if (msgBox.CancelButton == Visibility.Visible)
            {
                msgBox.btnCancel.Focus();
                return;
            }
        }
        #endregion

    }
}

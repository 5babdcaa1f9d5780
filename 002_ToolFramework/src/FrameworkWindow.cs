/*
 * Hosts a template-driven main window. The static constructor registers the header, corner, image
 * and button-visibility dependency properties and the four routed commands. The instance
 * constructor binds those commands, loads the icon, logo and background images, and sets the 900
 * by 650 size. OnApplyTemplate then finds the main menu resource and the MainMenuBtn, ToolBtn and
 * SettingBtn parts that the command and click handlers rely on. Resizing clips the native window
 * to a rounded rectangle unless AllowsTransparency is set, and the tool button builds a language
 * menu whose choice is written to LanguageConfig.xml.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LanraBex.Windows;
using System.Xml;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Interop;
using WelneTro;
using RECT = WelneTro.WindowsAPI.RECT;

namespace Tool.Framework
{
    /// <summary>
    /// 框架窗体
    /// </summary>
    public partial class FrameworkWindow : BasePopupDialog
    {
        /// <summary>
        /// Win32 imports used by Window_SizeChanged to clip the native window to a rounded
        /// rectangle: CreateRoundRectRgn returns a region handle, which SetWindowRgn either accepts
        /// or DeleteObject frees.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(
            int nLeftRect, // x-coordinate of upper-left corner
            int nTopRect,
            int nRightRect, // x-coordinate of lower-right corner
            int nBottomRect, // y-coordinate of lower-right corner
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
         );
        [DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn(
            IntPtr hWnd,    // handle to window
            IntPtr hObj,    // handle to region
            bool bRedraw    // window redraw option
         );

        [DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
        static extern bool DeleteObject(IntPtr hObj);

        /// <summary>
        /// Fills the window's outer bounds in screen coordinates; only the width (right minus left)
        /// and height (bottom minus top) are used below.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]

        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Set in OnApplyTemplate when the visual tree contains MainMenuBtn. MainMenuCommand_Click
        /// uses it as the main menu's placement target, so it stays null if no such element exists.
        /// </summary>
        private Button m_mainMenuBtn;
        public FrameworkWindow()
        {
            InitializeComponent();
            try
            {

                // Only the icon is guarded by File.Exists. The logo and background below are
                // loaded unconditionally, and if either load throws, the rest of this try block,
                // including the size and background, is skipped and the exception is only logged.
                String strPath = AppDomain.CurrentDomain.BaseDirectory + "Images\\syvoro.ico";
                if (File.Exists(strPath))
                {
                    this.Icon = new BitmapImage(new Uri(strPath));
                }
                // Commands are bound before any image is loaded, so close, maximize, minimize and
                // main menu still work even if a later image load fails.
                InitCommand();
                BitmapImage bi = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Images\\AboutLogo_CN.png"));
                WindowImage = bi;
                // Minimum and initial size are both 900 by 650, so the window opens at its
                // smallest allowed size.
                this.MinHeight = 650;
                this.MinWidth = 900;
                this.Height = 650;
                this.Width = 900;
                bi = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Images\\TreeBackGround.jpg"));
                System.Windows.Media.ImageBrush background = new System.Windows.Media.ImageBrush(bi);
                background.Stretch = Stretch.Fill;
                this.Background = background;
                // The same brush instance that became Background is kept, so CanResize can later
                // change its Viewbox and Stretch and the window background changes with it.
                m_BackgroundImageBrush = background;
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
            this.Closing += FrameworkWindow_Closing;
        }

        void FrameworkWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// 初始化静态
        /// </summary>
        static FrameworkWindow()
        {
            // Defaults: header height 35, a corner ellipse of 8 used for both width and height of
            // the rounded region, no window image and all four visibilities Visible.
            HeaderHeightProperty = DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FrameworkWindow), new UIPropertyMetadata(35d));
            RadianProperty = DependencyProperty.Register("Radian", typeof(int), typeof(FrameworkWindow), new UIPropertyMetadata(8));
            WindowImageProperty = DependencyProperty.Register("WindowImage", typeof(ImageSource), typeof(FrameworkWindow), new UIPropertyMetadata(null));
            MinSysBtnVisibilityProperty = DependencyProperty.Register("MinSysBtnVisibility", typeof(Visibility), typeof(FrameworkWindow), new UIPropertyMetadata(Visibility.Visible));
            MaxSysBtnVisibilityProperty = DependencyProperty.Register("MaxSysBtnVisibility", typeof(Visibility), typeof(FrameworkWindow), new UIPropertyMetadata(Visibility.Visible));
            ToolSysBtnVisibilityProperty = DependencyProperty.Register("ToolSysBtnVisibility", typeof(Visibility), typeof(FrameworkWindow), new UIPropertyMetadata(Visibility.Visible));
            LogoVisibilityProperty = DependencyProperty.Register("LogoVisibility", typeof(Visibility), typeof(FrameworkWindow), new UIPropertyMetadata(Visibility.Visible));
            // Command texts are looked up once, when the type is first used, so they reflect the
            // language active at that moment and do not change afterwards.
            CloseWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Close"), "CloseWindow", typeof(FrameworkWindow));
            MaxWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Max"), "MaxWindow", typeof(FrameworkWindow));
            MinWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Min"), "MinWindow", typeof(FrameworkWindow));
            MainMenuCommand = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.MainMenu"), "MainMenuCommand", typeof(FrameworkWindow));
            // Needs Application.Current to exist before FrameworkWindow is first used, otherwise
            // the type initializer fails; as a static constructor it subscribes only once per
            // process.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Only logs; e.Handled is left as it is, so the dispatcher's default handling of the
            // exception still follows.
            TestHelper.OutputMsg(e.Exception, true);
        }

        /// <summary>
        /// 更改系统菜单默认的控制按钮
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindResource throws if no resource keyed mainMenu is reachable, unlike the button
            // lookups below, which tolerate missing parts.
            m_AppMainMenu = this.FindResource("mainMenu") as ContextMenu;
            // MainMenuBtn is searched by walking the visual tree from the window, while ToolBtn
            // and SettingBtn are looked up by name in the template; a missing button just leaves
            // its handler unhooked or m_mainMenuBtn unchanged.
            Button tempMenuBtn = this.GetChildByName("MainMenuBtn", this) as Button;
            if (tempMenuBtn != null)
            {
                m_mainMenuBtn = tempMenuBtn;

            }
            Button toolBtn = this.Template.FindName("ToolBtn", this) as Button;
            if (toolBtn != null)
            {
                toolBtn.Click += OnToolSysBtnClick;
            }
            Button settingBtn = this.Template.FindName("SettingBtn", this) as Button;
            if (settingBtn != null)
            {
                settingBtn.Click += OnSettingBtnClick;
            }
        }

        /// <summary>
        /// Depth-first search that tries FindName in the parent's name scope first, then recurses
        /// into each visual child in order and returns the first hit or null. A child that is not a
        /// FrameworkElement becomes null through the cast and ends that branch, so elements below
        /// such a visual are never found.
        /// </summary>
        private FrameworkElement GetChildByName(string name, FrameworkElement parent)
        {
            FrameworkElement result = null;
            if (parent != null)
            {
                result = parent.FindName(name) as FrameworkElement;
            }
            if (result == null && parent != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    // Search on children
                    result = GetChildByName(name, VisualTreeHelper.GetChild(parent, i) as FrameworkElement);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 初始化命令
        /// </summary>
        void InitCommand()
        {
            // The bindings sit on this window, so each command executes when raised from the
            // window or any element inside it.
            this.CommandBindings.Add(new CommandBinding(CloseWindow, Close_Window));
            this.CommandBindings.Add(new CommandBinding(MaxWindow, Max_Window));
            this.CommandBindings.Add(new CommandBinding(MinWindow, Min_Window));
            this.CommandBindings.Add(new CommandBinding(MainMenuCommand, MainMenuCommand_Click));
            WindowBehaviorHelper t_Helper = new WindowBehaviorHelper(this);
            t_Helper.RepairBehavior();
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 最大化窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max_Window(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles: any state other than Maximized, including Minimized, goes to Maximized, and
            // Maximized goes back to Normal.
            if (this.WindowState != LanraBex.Windows.UiWindowState.Maximized)
                this.WindowState = LanraBex.Windows.UiWindowState.Maximized;
            else
            {
                this.WindowState = LanraBex.Windows.UiWindowState.Normal;
            }
        }
        /// <summary>
        /// 最小化窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Min_Window(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = LanraBex.Windows.UiWindowState.Minimized;
        }

        #region 系统菜单
        /// <summary>
        /// Assigned in OnApplyTemplate and dereferenced by MainMenuCommand_Click, so the command
        /// must not run before the template has been applied.
        /// </summary>
        ContextMenu m_AppMainMenu = null;
        /// <summary>
        /// MainMenu命令点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainMenuCommand_Click(object sender, ExecutedRoutedEventArgs e)
        {

            // Opens the shared context menu directly below the main menu button found in the
            // template.
            m_AppMainMenu.PlacementTarget = m_mainMenuBtn;
            m_AppMainMenu.Placement = PlacementMode.Bottom;
            m_AppMainMenu.IsOpen = true;
        }

        #endregion

        /// <summary>
        /// 设置模态窗体显示的控件
        /// </summary>
        /// <param name="ctrl"></param>
        public  void SetContent(Control ctrl)
        {
            // Replaces whatever control topBorder held before; passing null empties it.
            topBorder.Child = ctrl;
        }
        /// <summary>
        /// 加载皮肤
        /// </summary>
        public static void LoadStyle()
        {
            // Reads only the top level of the Style folder next to the executable; if the folder
            // is missing, nothing happens. Every file whose extension is .xaml in any letter case
            // is parsed and merged in the order GetFiles returns them, and when several files
            // define a key, the later merged dictionary wins. If a file's root is not a
            // ResourceDictionary, the cast throws and nothing here catches it: earlier files stay
            // merged and later ones are not loaded.
            string str = AppDomain.CurrentDomain.BaseDirectory + "Style";
            if (Directory.Exists(str))
            {
                string[] objArray = System.IO.Directory.GetFiles(str);
                for (int i = 0; i < objArray.Length; i++)
                {
                    string str2 = objArray[i];
                    FileInfo info = new FileInfo(str2);
                    if (info.Extension.ToLower() == ".xaml")
                    {
                        ResourceDictionary Source = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(XmlReader.Create(str2));
                        Application.Current.Resources.MergedDictionaries.Add(Source);
                    }
                }
            }
        }
        /// <summary>
        /// 关闭窗体路由命令
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }
        /// <summary>
        /// 最小化窗体路由命令
        /// </summary>
        public static RoutedUICommand MinWindow { get; private set; }
        /// <summary>
        /// 最大化窗体路由命令
        /// </summary>
        public static RoutedUICommand MaxWindow { get; private set; }
        /// <summary>
        /// MainMenu路由命令
        /// </summary>
        public static RoutedCommand MainMenuCommand { get; private set; }

        /// <summary>
        /// 窗体头部高度依赖属性
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty;

        /// <summary>
        /// 窗体头部高度属性
        /// </summary>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        /// <summary>
        /// 窗体圆弧
        /// </summary>
        public static readonly DependencyProperty RadianProperty;

        /// <summary>
        /// 窗体圆弧属性
        /// </summary>
        public int Radian
        {
            // Used as both ellipse width and height in Window_SizeChanged and read only there, so
            // a new value takes effect at the next size change.
            get { return (int)GetValue(RadianProperty); }
            set { SetValue(RadianProperty, value); }
        }

        /// <summary>
        /// 窗体图片
        /// </summary>
        public static readonly DependencyProperty WindowImageProperty;

        /// <summary>
        /// 窗体图片属性
        /// </summary>
        public ImageSource WindowImage
        {
            get { return (ImageSource)GetValue(WindowImageProperty); }
            set { SetValue(WindowImageProperty, value); }
        }

        /// <summary>
        /// 最小化按钮显示依赖属性
        /// </summary>
        public static readonly DependencyProperty MinSysBtnVisibilityProperty;

        /// <summary>
        /// 最小化按钮显示属性
        /// </summary>
        public Visibility MinSysBtnVisibility
        {
            get { return (Visibility)GetValue(MinSysBtnVisibilityProperty); }
            set { SetValue(MinSysBtnVisibilityProperty, value); }
        }

        /// <summary>
        /// 最大化按钮显示依赖属性
        /// </summary>
        public static readonly DependencyProperty MaxSysBtnVisibilityProperty;

        /// <summary>
        /// 最大化按钮显示属性
        /// </summary>
        public Visibility MaxSysBtnVisibility
        {
            get { return (Visibility)GetValue(MaxSysBtnVisibilityProperty); }
            set { SetValue(MaxSysBtnVisibilityProperty, value); }
        }

        /// <summary>
        /// 项目菜单按钮显示依赖属性
        /// </summary>
        public static readonly DependencyProperty ToolSysBtnVisibilityProperty;

        /// <summary>
        /// 项目菜单按钮显示属性
        /// </summary>
        public Visibility ToolSysBtnVisibility
        {
            get { return (Visibility)GetValue(ToolSysBtnVisibilityProperty); }
            set { SetValue(ToolSysBtnVisibilityProperty, value); }
        }
        public static readonly DependencyProperty LogoVisibilityProperty;
        public Visibility LogoVisibility
        {
            get { return (Visibility)GetValue(LogoVisibilityProperty); }
            set { SetValue(LogoVisibilityProperty, value); }
        }
        /// <summary>
        /// The default true matches the state the constructor leaves: both buttons visible,
        /// resizable and full background. Assigning this field alone does not run the setter's side
        /// effects.
        /// </summary>
        private bool m_CanResize = true;
        public bool CanResize
        {
            get
            {
                return m_CanResize;
            }
            set
            {
                // True shows the min and max buttons, allows resizing and restores the whole image
                // stretched over the window. False hides both buttons, blocks resizing and shows
                // only the upper half of the background image (relative Viewbox height 0.5),
                // leaving Stretch as it was. Both branches expect m_BackgroundImageBrush to have
                // been created by the constructor.
                m_CanResize = value;
                if (m_CanResize)
                {
                    MinSysBtnVisibility = Visibility.Visible;
                    MaxSysBtnVisibility = Visibility.Visible;
                    ResizeMode =  ResizeMode.CanResize;
                    m_BackgroundImageBrush.Stretch = Stretch.Fill;
                    m_BackgroundImageBrush.Viewbox = new Rect(0, 0, 1, 1);
                }
                else
                {
                    MinSysBtnVisibility = Visibility.Collapsed;
                    MaxSysBtnVisibility = Visibility.Collapsed;
                    ResizeMode = ResizeMode.NoResize;
                    m_BackgroundImageBrush.Viewbox = new Rect(0, 0, 1, 0.5);
                }
            }
        }
        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When resizing is off, a double-click never changes the window state, in line with
            // the hidden max button.
            if (!CanResize)
            {
                return;
            }
            Point P = e.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only double-clicks in the top band, 0 to 35 units from the window's top
                // inclusive, toggle between Maximized and Normal: Y = 20 toggles, Y = 36 is
                // ignored. The band is this fixed number, not HeaderHeight.
                if (P.Y <= 35 && P.Y >= 0)
                {
                    if (WindowState != LanraBex.Windows.UiWindowState.Maximized)
                        WindowState = LanraBex.Windows.UiWindowState.Maximized;
                    else
                    {
                        WindowState = LanraBex.Windows.UiWindowState.Normal;
                    }
                }
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point P = e.GetPosition(this);
            // Only presses whose routed Source is the window itself start a drag; presses whose
            // Source is another element inside it do not move the window.
            if (e.LeftButton == MouseButtonState.Pressed && e.Source is FrameworkWindow)
            {
                this.DragMove();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clips only when AllowsTransparency is false. The +1 on each extent is needed because
            // CreateRoundRectRgn leaves out the right and bottom edges. For example, a 900 by 650
            // window gives a region from (0,0) to (901,651) with 8 by 8 corner ellipses at the
            // default Radian.
            if (!AllowsTransparency)
            {
                HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                RECT rect = new RECT();
                GetWindowRect(hwndSource.Handle, out rect);
                IntPtr hRgn = CreateRoundRectRgn(0, 0, rect.right - rect.left + 1, rect.bottom - rect.top + 1, Radian, Radian);
                // SetWindowRgn takes ownership of a region it accepts, so this handle is only
                // deleted here when the call fails.
                if (SetWindowRgn(hwndSource.Handle, hRgn, true) == 0)
                {
                    DeleteObject(hRgn);
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Created only by the constructor; it stays null if the constructor fails before the
        /// background brush is built.
        /// </summary>
        ImageBrush m_BackgroundImageBrush = null;
        /// <summary>
        /// 项目菜单，指语言设置，系统信息等
        /// </summary>
        public event RoutedEventHandler ToolSysBtnClick;

        /// <summary>
        /// 设置按钮（模板中的SettingBtn）点击
        /// </summary>
        public event EventHandler<EventArgs> SettingClick;

        /// <summary>
        /// Raised with this window as sender and empty args, unlike ToolSysBtnClick, which forwards
        /// the button's own sender and args.
        /// </summary>
        private void OnSettingBtnClick(object sender, RoutedEventArgs e)
        {
            if (SettingClick != null)
            {
                SettingClick(this, EventArgs.Empty);
            }
        }

        private void OnToolSysBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToolSysBtnClick subscribers run first, then the menu is rebuilt from scratch on
                // every click so its entries follow the current language. Any exception is logged,
                // and the menu may then stay unopened.
                Button toolBtn = sender as Button;
                if (ToolSysBtnClick != null)
                {
                    ToolSysBtnClick(sender, e);
                }
                if (toolBtn != null)
                {
                    toolBtn.ContextMenu = null;

                    ContextMenu t_ContextMenu = new ContextMenu();
                    MenuItem languageMenuItem = new MenuItem();
                    languageMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Language");
                    t_ContextMenu.Items.Add(languageMenuItem);
                    // The Language item lists only languages other than the current one: with
                    // en-US current it gets the two Chinese entries, and with a code outside these
                    // three all three appear. Each literal header goes through GetMultiLanguage as
                    // a key, and each Tag holds the code that languageMenuItem_Click writes out.
                    if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "zh-CN")
                    {
                        MenuItem menuItemCN = new MenuItem();
                        menuItemCN.Header = MultiLanguageHelper.GetMultiLanguage("简体中文");
                        menuItemCN.Tag = "zh-CN";
                        menuItemCN.Click += new RoutedEventHandler(languageMenuItem_Click);
                        languageMenuItem.Items.Add(menuItemCN);
                    }
                    if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "zh-TW")
                    {
                        MenuItem menuItemTW = new MenuItem();
                        menuItemTW.Header = MultiLanguageHelper.GetMultiLanguage("繁體中文");
                        menuItemTW.Tag = "zh-TW";
                        menuItemTW.Click += new RoutedEventHandler(languageMenuItem_Click);
                        languageMenuItem.Items.Add(menuItemTW);
                    }
                    if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "en-US")
                    {
                        MenuItem menuItemEn = new MenuItem();
                        menuItemEn.Header = MultiLanguageHelper.GetMultiLanguage("English");
                        menuItemEn.Tag = "en-US";
                        menuItemEn.Click += new RoutedEventHandler(languageMenuItem_Click);
                        languageMenuItem.Items.Add(menuItemEn);
                    }
                    // Assigned and opened here, so the menu appears on a left click instead of
                    // waiting for a right click.
                    toolBtn.ContextMenu = t_ContextMenu;
                    toolBtn.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }

        void languageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                try
                {
                    // Saves the chosen code as an attribute of the languages element in
                    // Language/LanguageConfig.xml and shows a tip; the running UI is not switched
                    // here. A missing file does nothing and shows no tip. A missing languages
                    // element throws on SetAttributeValue and, like a load or save failure, is
                    // only logged.
                    string config = menuItem.Tag.ToString();
                    string __language_path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "LanguageConfig.xml");
                    if (File.Exists(__language_path))
                    {
                        System.Xml.Linq.XElement element = System.Xml.Linq.XElement.Load(__language_path);
                        System.Xml.Linq.XElement __language_node = element.Element("languages");
                        __language_node.SetAttributeValue("currentLangauge", config);
                        element.Save(__language_path);
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ChangeLanguageTip"));
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("切换语言出错：" + ex.ToString(), true);
                }
            }
        }


    }
}

/*
 * The main WPF shell window of the program: it carries the tab area, the main-menu popup, the
 * title-bar buttons and the login/logout/lock tools, and it implements IFrameworkManager so other
 * code can add, fetch and remove tabs. The constructor loads styles, binds the routed commands to
 * handlers and subscribes to Loaded, which opens the login dialog once. The private m_IsLock flag
 * is shared state: while it is set, the main menu, login and logout commands do nothing, and only
 * the lock command still runs to offer unlocking. Menu handlers that talk to a server go through
 * GetCommunication, which uses the first logged-in server. Window resizes reshape the native
 * window into a rounded rectangle through Win32 region calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanraBex.Windows;
using System.IO;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Dialog;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Message;
using LanraBex.Entity;
using LanraBex.MessageID;
using RECT = WelneTro.WindowsAPI.RECT;

namespace LanraBex.Framework
{
    /// <summary>
    /// FrameworkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FrameworkWindow : Window, LanraBex.Windows.IFrameworkManager
    {
        /// <summary>
        /// Popup main menu taken from the "mainMenu" resource in OnApplyTemplate;
        /// MainMenuCommand_Click uses it, so it must be set before that command runs.
        /// </summary>
        ContextMenu m_AppMainMenu = null;
        /// <summary>
        /// Button named "MainMenuBtn" found in the applied template; it anchors the main menu and
        /// the first-login tooltip, and stays null if the template has no such button.
        /// </summary>
        Button m_mainMenuBtn = null;
        /// <summary>
        /// True while the UI is locked; checked by the main menu, login and logout handlers, and
        /// toggled only by QuickLocked_Click after user confirmation.
        /// </summary>
        private bool m_IsLock = false;
        /// <summary>
        /// Starts true and is cleared after the first login dialog closes, so the menu tooltip
        /// dialog can appear at most once per window instance.
        /// </summary>
        private bool m_IsFirstLogin = true;//是否首次登陆 

        /// <summary>
        /// Header strip height, default 35.0; the mouse handlers below use the literal 35.0 rather
        /// than reading this property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FrameworkWindow), new UIPropertyMetadata(35.0));

        /// <summary>
        /// Corner ellipse size passed to CreateRoundRectRgn as both width and height; default 12.
        /// </summary>
        public static readonly DependencyProperty RadianProperty = DependencyProperty.Register("Radian", typeof(int), typeof(FrameworkWindow), new UIPropertyMetadata(12));

        #region 添加窗口的圆角的API函数
        /// <summary>
        /// Win32 call that builds a rounded-rectangle region from window-relative corners; the
        /// returned handle must be freed with DeleteObject unless the system takes ownership.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn
       (
        int nLeftRect, //   x-coordinate of upper-left corner   
        int nTopRect, //   y-coordinate of upper-left corner   
        int nRightRect, //   x-coordinate of lower-right corner   
        int nBottomRect, //   y-coordinate of lower-right corner   
        int nWidthEllipse, //   height of ellipse   
        int nHeightEllipse //   width of ellipse   
       );
        /// <summary>
        /// Win32 call that clips the native window to the given region; returns 0 on failure, which
        /// Window_SizeChanged uses to decide whether to free the region.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn
        (
        IntPtr hWnd,  //窗体句柄
        IntPtr hObj,  //CreateRoundRectRgn创建的返回值
        bool bRedraw //重画标志符
        );

        /// <summary>
        /// Frees a GDI region handle; used only when SetWindowRgn fails.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObj);

        /// <summary>
        /// Reads the window's screen rectangle; the region size is derived from its right-left and
        /// bottom-top differences.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        #endregion
         
        /// <summary>
        /// Construction order matters: the window registers itself with FrameworkWindowHolder and
        /// loads styles before applying "FrameworkWindowStyle", then binds commands, loads device
        /// models, hooks Loaded for the automatic login prompt and starts the backup manager.
        /// </summary>
        public FrameworkWindow()
        {
            InitializeComponent();

            // The three tooltip texts are localized once here; they are dependency properties, so
            // anything bound to them picks up these values.
            LoginToolTip = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.LoginToolTip", this);
            LogOutToolTip = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.LogOutToolTip", this);
            LockToolTip = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.LockToolTip", this);

            // The window icon is taken from the Image folder under the application base directory;
            // if the file is missing the default icon is kept.
            string iconFile = AppDomain.CurrentDomain.BaseDirectory + "Image\\syvoro.ico";
            if (File.Exists(iconFile))
            {
                Icon = new BitmapImage(new Uri(iconFile));
            }

            Title = MultiLanguageHelper.GetMultiLanguage("Common.ApplicationTitle");
            
            Closed += new EventHandler(FrameworkWindow_Closed);

            // Publishes this instance through the static holder so code elsewhere can reach the
            // running shell.
            FrameworkWindowHolder.FrameworkWindow = this;
            StyleManager.LoadStyle();
            // The chrome with MainMenuBtn and the command buttons comes from the theme (Style\FrameworkWindow.xaml).
            Style = StyleManager.GetStyle("FrameworkWindowStyle");
            InitCommand();

            // Device models are loaded during construction, before the login prompt opens from the
            // Loaded handler.
            DeviceModelManager.Singleton.LoadAllModel();

            //加载完后自动登陆
            Loaded += FrameworkWindow_Loaded;

            ServerCommunicationManager.Singleton.LostConnected += Singleton_LostConnected;

            //启动备份管理
            BackupManager.Singleton.Start();
        }

        void Singleton_LostConnected(ServerInfo serverInfo, LanraBexServerTcpCommunication obj)
        { 
        }

        /// <summary>
        /// Unsubscribes itself first so the automatic login prompt appears only on the first Loaded
        /// event, even if Loaded is raised again.
        /// </summary>
        void FrameworkWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //只触发一次
            this.Loaded -= FrameworkWindow_Loaded;
            // Passes null sender and args; QuickLogin_Click uses neither, so it behaves exactly as
            // the toolbar command would.
            QuickLogin_Click(null, null);
        }

        #region 命令的静态初始化

        /// <summary>
        /// Creates the shared routed commands once per process; their display texts are read from
        /// the language resources at that moment and are not refreshed afterwards by this class.
        /// </summary>
        static FrameworkWindow()
        {
            CloseWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Close"), "CloseWindow", typeof(FrameworkWindow));
            MaxWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Max"), "MaxWindow", typeof(FrameworkWindow));
            MinWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Min"), "MinWindow", typeof(FrameworkWindow));

            QuickLoginTool = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Login"), "QuickLoginTool", typeof(FrameworkWindow));
            QuickScreenTool = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Logout"), "QuickScreenTool", typeof(FrameworkWindow));
            QuickLockTool = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.LockOrUnLock"), "QuickLockTool", typeof(FrameworkWindow));
            MainMenuCommand = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.MainMenu"), "MainMenuCommand", typeof(FrameworkWindow));
        }

        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public static RoutedUICommand CloseWindow
        {
            get;
            private set;
        }

        /// <summary>
        /// 最小化窗口命令
        /// </summary>
        public static RoutedUICommand MinWindow
        {
            get;
            private set;
        }

        /// <summary>
        /// 最大化窗口命令
        /// </summary>
        public static RoutedUICommand MaxWindow
        {
            get;
            private set;
        }

        /// <summary>
        /// 登陆
        /// </summary>
        public static RoutedCommand QuickLoginTool
        {
            get;
            private set;
        }

        /// <summary>
        /// 退出
        /// </summary>
        public static RoutedCommand QuickScreenTool
        {
            get;
            private set;
        }

        /// <summary>
        /// 锁定
        /// </summary>
        public static RoutedCommand QuickLockTool
        {
            get;
            private set;
        }

        /// <summary>
        /// 主菜单
        /// </summary>
        public static RoutedCommand MainMenuCommand
        {
            get;
            private set;
        }

        #endregion

        #region 设置顶部工具栏提示文本

        /// <summary>
        /// 登陆按钮提示
        /// </summary>
        public string LoginToolTip
        {
            get { return (string)GetValue(LoginToolTipProperty); }
            set { SetValue(LoginToolTipProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string until the constructor assigns the localized text.
        /// </summary>
        public static readonly DependencyProperty LoginToolTipProperty = DependencyProperty.Register(
                                                 "LoginToolTip", typeof(string), typeof(FrameworkWindow),
                                                 new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// 退出登陆按钮提示
        /// </summary>
        public string LogOutToolTip
        {
            get { return (string)GetValue(LogOutToolTipProperty); }
            set { SetValue(LogOutToolTipProperty, value); }
        }

        /// <summary>
        /// Same pattern as LoginToolTipProperty: empty by default, filled in the constructor.
        /// </summary>
        public static readonly DependencyProperty LogOutToolTipProperty = DependencyProperty.Register(
                                                 "LogOutToolTip", typeof(string), typeof(FrameworkWindow),
                                                 new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// 锁定按钮提示
        /// </summary>
        public string LockToolTip
        {
            get { return (string)GetValue(LockToolTipProperty); }
            set { SetValue(LockToolTipProperty, value); }
        }

        /// <summary>
        /// Same pattern as LoginToolTipProperty: empty by default, filled in the constructor.
        /// </summary>
        public static readonly DependencyProperty LockToolTipProperty = DependencyProperty.Register(
                                                 "LockToolTip", typeof(string), typeof(FrameworkWindow),
                                                 new UIPropertyMetadata(string.Empty));

        #endregion

        /// <summary>
        /// 初始化命令处理
        /// </summary>
        private void InitCommand()
        {
            //关闭当前窗
            this.CommandBindings.Add(new CommandBinding(CloseWindow, this.Close_Window));

            //窗口最大化
            this.CommandBindings.Add(new CommandBinding(MaxWindow, this.Max_Window));

            //窗口最小化
            this.CommandBindings.Add(new CommandBinding(MinWindow, this.Min_Window));
            // Login, logout and lock commands from the header toolbar are routed here; the first
            // two are ignored while the window is locked.
            this.CommandBindings.Add(new CommandBinding(QuickLoginTool, this.QuickLogin_Click));
            this.CommandBindings.Add(new CommandBinding(QuickScreenTool, this.QuickScreen_Click));
            this.CommandBindings.Add(new CommandBinding(QuickLockTool, this.QuickLocked_Click));

            // The main menu command opens m_AppMainMenu under the template's menu button.
            this.CommandBindings.Add(new CommandBinding(MainMenuCommand, this.MainMenuCommand_Click));
      
            //窗口行为检查修正,解决非模式窗口可以访问模式窗口的问题
            WindowBehaviorHelper windowBehaviorHelper = new WindowBehaviorHelper(this);
            windowBehaviorHelper.RepairBehavior();
        }

        /// <summary>
        /// Runs after the style's template is applied, which is the earliest point where the
        /// template's MainMenuBtn exists; it also loads the menu icons.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindResource searches this window and its ancestors; the as-cast yields null only
            // when the resource exists but is not a ContextMenu.
            m_AppMainMenu = this.FindResource("mainMenu") as ContextMenu;
            Button top = GetChildByName("MainMenuBtn", this) as Button;

            if (top != null)
            {
                this.m_mainMenuBtn = top;
            }

            if (m_AppMainMenu != null)
            {
                SetMenuItemImage(m_AppMainMenu.Items);
            }
        }

        /// <summary>
        /// Walks the menu tree depth-first and sets a 32x32 image on each Office2007MenuItem whose
        /// IconName names an existing file; entries of other types are skipped together with their
        /// children.
        /// </summary>
        private void SetMenuItemImage(ItemCollection items)
        {
            foreach (object itemObj in items)
            {
                Office2007MenuItem item = itemObj as Office2007MenuItem;

                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.IconName))
                    {
                        // Icon path is BaseDirectory plus Image\MainMenu\ plus IconName, e.g.
                        // "install.ico" resolves to <base>\Image\MainMenu\install.ico; a missing
                        // file leaves the item's icon unchanged.
                        string iconFile = AppDomain.CurrentDomain.BaseDirectory + @"Image\MainMenu\" + item.IconName;

                        if (File.Exists(iconFile))
                        {
                            Image image = new Image();
                            image.Width = 32;
                            image.Height = 32;

                            BitmapImage bitimage = new BitmapImage(new Uri(iconFile));
                            image.Source = bitimage;

                            item.Icon = image;
                        }
                    }

                    // Recurses into submenus even when this item had no icon, so nested items
                    // still get theirs.
                    SetMenuItemImage(item.Items);
                }
            }

        }

        /// <summary>
        /// 获取控件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private FrameworkElement GetChildByName(string name, FrameworkElement parent)
        {
            // Looks up the name in the element's name scope first, then searches the visual tree
            // depth-first, returning the first element found or null.
            FrameworkElement obj = null;

            if (parent != null)
            {
                obj = parent.FindName(name) as FrameworkElement;
            }

            if (obj == null)
            {
                // Each child is searched recursively; the loop stops at the first non-null result,
                // so an earlier sibling subtree wins over later ones.
                int count = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < count; i++)
                {
                    FrameworkElement child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;

                    obj = GetChildByName(name, child);

                    if (obj != null)
                    {
                        break;
                    }
                }
            }

            return obj;
        }
         
        #region 窗口命令事件

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max_Window(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles between Maximized and Normal; from Minimized it also goes to Maximized.
            if (this.WindowState != WindowState.Maximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Min_Window(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 主菜单
        /// </summary>
        private void MainMenuCommand_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Does nothing while locked; otherwise opens the menu directly below the main menu
            // button.
            if (!this.m_IsLock)
            {
                this.m_AppMainMenu.PlacementTarget = this.m_mainMenuBtn;
                this.m_AppMainMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                this.m_AppMainMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 快捷登陆
        /// </summary>
        private void QuickLogin_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Login is allowed only when unlocked and no server is logged in yet, so through this
            // path at most one server session exists at a time.
            if (!this.m_IsLock)
            {
                if (ServerCommunicationManager.Singleton.GetLoginedServer().Count == 0)
                {
                    LoginDialog dialog = new LoginDialog();
                    // The callback runs when the login dialog finishes, whatever the login result.
                    dialog.ShowDialog((obj, args) =>
                    {
                        //首次登陆，弹出工具提示框
                        if (this.m_IsFirstLogin && SystemSettingDialog.s_IsShowMenuToolTip)
                        {
                            // The tooltip dialog is shown only on the first login and only when
                            // the system setting s_IsShowMenuToolTip is on, centred on the main
                            // menu button.
                            ToolTipDialog toolDialog = new ToolTipDialog();
                            toolDialog.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                            toolDialog.PlacementTarget = this.m_mainMenuBtn;
                            toolDialog.IsOpen = true;
                        }
                        // Cleared after the first dialog regardless of the setting, so turning the
                        // setting on later does not bring the tooltip back for this window.
                        if (this.m_IsFirstLogin)
                        {
                            this.m_IsFirstLogin = false;
                        }
                    });
                }
                else
                {
                    // Shown when a server is already logged in; the user must log out first.
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.CannotLoginMoreServer", this));
                }
            }
        }     

        /// <summary>
        /// 快捷退出
        /// </summary>
        private void QuickScreen_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.m_IsLock)
            {
                // The logout dialog opens only when at least one server is logged in; otherwise a
                // "not logged in" message is shown.
                if (ServerCommunicationManager.Singleton.GetLoginedServer().Count > 0)
                {
                    LogoutDialog dialog = new LogoutDialog();
                    dialog.ShowDialog();
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.NoLogin", this));
                }
            }
        }

        /// <summary>
        /// 快捷锁定
        /// </summary>
        private void QuickLocked_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // When locked, unlocking requires the UnLockDialog to return OK; a cancelled dialog
            // leaves the lock, the status text and the overlay unchanged.
            if (this.m_IsLock)
            {
                //解锁
                UnLockDialog dialog = new UnLockDialog();
                dialog.ShowDialog((obj, args) =>
                {
                    if (dialog.DialogResult == LanraBex.Windows.DialogResult.OK)
                    {
                        this.m_IsLock = false;
                        // lockStatusItem and lockPanel are named elements of this window;
                        // collapsing lockPanel removes the lock overlay.
                        this.lockStatusItem.Content = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.UnLock", this);
                        this.lockPanel.Visibility = Visibility.Collapsed;
                    }
                });

            }
            else
            {
                string message = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.IsLock", this); ;
                string title = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
                UiMessageButtons message_button = UiMessageButtons.YesNo;

                // Locking needs a Yes in the confirmation box; any other answer leaves m_IsLock
                // false.
                UiMessageBox.ShowDialog(message, title, message_button, (result) =>
                {
                    if (result == LanraBex.Windows.DialogResult.Yes)
                    {
                        this.m_IsLock = true;
                        this.lockStatusItem.Content = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.Lock", this);
                        this.lockPanel.Visibility = Visibility.Visible;
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Closing the shell ends the whole application, so closing via CloseWindow also shuts it
        /// down.
        /// </summary>
        private void FrameworkWindow_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 鼠标左键双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click only toggles maximize when it falls inside the top 35 units and at X
            // 390 or more; e.g. a click at (500, 20) toggles, while (200, 20) and (500, 40) do
            // nothing.
            Point p = e.GetPosition(this);

            //菜单按钮区域不执行双击
            if (p.X < 390)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed
                    && p.Y <= 35.0 && p.Y >= 0.0)
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                }
            }
        }

        /// <summary>
        /// 鼠标左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left-button presses inside the top 35 units start a window drag; presses below that
            // height pass through without moving the window.
            Point p = e.GetPosition(this);

            if (e.LeftButton == MouseButtonState.Pressed
                      && p.Y <= 35.0 && p.Y >= 0.0)
            {
                //设置窗体拖动
                this.DragMove();
            }
        }

        /// <summary>
        /// 窗体背景样式启用圆角
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Applied only when AllowsTransparency is false; with transparency on, the window
            // region is left unchanged.
            if (!this.AllowsTransparency)
            {
                HwndSource hs = PresentationSource.FromVisual(this) as HwndSource;

                RECT rc = new RECT();
                GetWindowRect(hs.Handle, out rc);
                // Size is taken from the native rectangle plus one on each axis; e.g. left 100 and
                // right 900 give a region width of 801. Radian sets the corner ellipse, 12 by
                // default.
                IntPtr hRGN = CreateRoundRectRgn(0, 0, rc.right - rc.left + 1, rc.bottom - rc.top + 1, this.Radian, this.Radian);
                // After a successful SetWindowRgn the system owns the region. Our handle is only
                // deleted when the call fails, so nothing leaks on each resize.
                if (SetWindowRgn(hs.Handle, hRGN, true) == 0)
                {
                    DeleteObject(hRGN);
                }
            }
        }

        /// <summary>
        /// CLR wrapper for HeaderHeightProperty.
        /// </summary>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
 
        /// <summary>
        /// CLR wrapper for RadianProperty; a new value takes effect on the next SizeChanged, when
        /// the region is rebuilt.
        /// </summary>
        public int Radian
        {
            get { return (int)GetValue(RadianProperty); }
            set { SetValue(RadianProperty, value); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region IFrameworkManager 成员

        /// <summary>
        /// Always returns the global server manager instance rather than one owned by this window.
        /// </summary>
        public SyvoRo.Data.ServerManager ServerManager
        {
            get { return SyvoRo.Data.ServerManager.GlobalServerManager; }
        }

        /// <summary>
        /// Wraps the tab window in a BaseMainTabItem, styles it, adds it at the end of m_TabCtrl
        /// and selects it; the close button is hidden unless the caller asks for it.
        /// </summary>
        public void AddTabWindow(ITabWindow window, Visibility closeButtonVisibility = Visibility.Collapsed)
        {
            BaseMainTabItem tabItem = new BaseMainTabItem();
            tabItem.ItemImage = window.ItemImage;
            tabItem.Style = StyleManager.GetStyle("BaseTabItemStyle");

            // The header is bound to the window's WindowTitle property, so it shows the title
            // through data binding rather than a copied string.
            Binding bind = new Binding("WindowTitle");
            bind.Source = window;
            tabItem.SetBinding(HeaderedContentControl.HeaderProperty, bind);

            tabItem.Content = window;

            tabItem.CloseButtonVisibility = closeButtonVisibility;
            this.m_TabCtrl.Items.Add(tabItem);
            this.m_TabCtrl.SelectedItem = tabItem;
        }

        /// <summary>
        /// 删除指定TabWindow
        /// </summary>
        /// <param name="tabItem"></param>
        public void DeleteTabWindow(TabItem tabItem)
        {
            // When the s_IsShowTip setting is on, removal waits for a Yes in the confirmation box;
            // No leaves the tab in place. With the setting off, the tab is removed at once.
            if (SystemSettingDialog.s_IsShowTip)
            {
                string message = MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.CloseTabTip", this);
                string title = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
                UiMessageButtons message_button = UiMessageButtons.YesNo;

                UiMessageBox.ShowDialog(message, title, message_button, (result) =>
                {
                    if (result == LanraBex.Windows.DialogResult.Yes)
                    {
                        // Only BaseTabWindow content gets RemoveTabWindow called before the tab
                        // leaves the TabControl; other content is just removed.
                        if (tabItem.Content != null && tabItem.Content is BaseTabWindow)
                        {
                            BaseTabWindow window = tabItem.Content as BaseTabWindow;

                            if (window != null)
                            {
                                //调用内部清理方法
                                window.RemoveTabWindow();
                            }
                        }
                        //从TabControl中移除
                        this.m_TabCtrl.Items.Remove(tabItem);
                    }
                });
            }
            else
            {
                // Same cleanup-then-remove order as the confirmed branch, without asking.
                if (tabItem.Content != null && tabItem.Content is BaseTabWindow)
                {
                    BaseTabWindow window = tabItem.Content as BaseTabWindow;

                    if (window != null)
                    {
                        //调用内部清理方法
                        window.RemoveTabWindow();
                    }
                }

                //从TabControl中移除
                this.m_TabCtrl.Items.Remove(tabItem);
            }
        }

        public ITabWindow GetTabWindow(int index)
        {
            // Returns null when index is beyond the last tab, e.g. index 3 with three tabs, and
            // also when that tab is not a BaseMainTabItem or its content is not an ITabWindow.
            if (m_TabCtrl.Items.Count > index)
            {
                BaseMainTabItem item = m_TabCtrl.Items[index] as BaseMainTabItem;

                if (item != null && item.Content != null)
                {
                    ITabWindow tabWindow = item.Content as ITabWindow;
                    return tabWindow; 
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// 获取一个服务器连接对象,如果有多个则选第一个
        /// </summary>
        /// <returns></returns>
        private LanraBexServerTcpCommunication GetCommunication()
        {
            // With no logged-in server, the user is told to log in and null is returned; every
            // caller checks for null before sending.
            List<ServerInfo> serverInfoList = ServerCommunicationManager.Singleton.GetLoginedServer();

            if (serverInfoList.Count == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.PlsLoginServer", this));
                return null;
            }

            // Uses the first logged-in server in the list returned by GetLoginedServer.
            LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(serverInfoList[0]);

            return communication;
        }

        #region "菜单命令"

        /// <summary>
        /// 安装驱动
        /// </summary>
        private void menuInstallDriver_Click(object sender, RoutedEventArgs e)
        {
            // Runs two commands in sequence: InitDriver is sent only after InstallDriver reports
            // success, each with 100000 as the final SendMessageBag argument.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                //发送驱动安装命令
                LanraBexMessageBag sendMsg = new LanraBexMessageBag(LanraBexMsgID.InstallDriver);

                communication.SendMessageBag(sendMsg, ((comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        // Reuses the sendMsg variable for the second message; the inner handler
                        // reads the first reply through the captured rndMsg.
                        sendMsg = new LanraBexMessageBag(LanraBexMsgID.InitDriver);

                        communication.SendMessageBag(sendMsg, (comm1, rndMsg1, sndMsg1) =>
                        {
                            if (rndMsg1.Head.ErrorCode == ResponseResult.Success)
                            {
                                // The 0x8000 bit of StatusID selects the message: the install
                                // reply is checked first, then the init reply, and only when
                                // neither has it is the plain success text shown.
                                if ((rndMsg.Head.StatusID & 0x8000) != 0)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.InstallDriverSuccessReset", this));
                                }
                                else if ((rndMsg1.Head.StatusID & 0x8000) != 0)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.InitDriverSuccessReset", this));
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.InstallDriverSuccess", this));
                                }
                            }
                            else
                            {
                                // Failure texts append Services.GetText for the reply's error code
                                // to the localized prefix.
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.InitDriverFailReason", this) + Services.GetText(rndMsg1.Head.ErrorCode));
                            }
                        }, 100000);

                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.InstallDriverFailReason", this) + Services.GetText(rndMsg.Head.ErrorCode));
                    }
                }), 100000);
            }
        }

        /// <summary>
        /// 卸载驱动
        /// </summary>
        private void menuUninstallDriver_Click(object sender, RoutedEventArgs e)
        {
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                //发送驱动安卸载命令
                LanraBexMessageBag sendMsg = new LanraBexMessageBag(LanraBexMsgID.UnloadingDriver);

                // A single UnloadingDriver command; on success the 0x8000 bit of StatusID adds the
                // reset message, which is then followed by the success message.
                communication.SendMessageBag(sendMsg, (comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        if ((rndMsg.Head.StatusID & 0x8000) != 0)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.UnloadingDriverSuccessReset", this));
                        }

                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.UnloadingDriverSuccess", this));
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.UnloadingDriverFailReason", this) + Services.GetText(rndMsg.Head.ErrorCode));
                    }

                }, 100000);

            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        private void menuChangedPassword_Click(object sender, RoutedEventArgs e)
        {
            ChangedPasswordDialog dialog = new ChangedPasswordDialog();
            dialog.ShowDialog();
        }

        /// <summary>
        /// 设置C2000服务器参数
        /// </summary>
        private void menuSettingC2000Server_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the communication of the first logged-in server and is not
            // opened when none exists.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                SetC2000ServerDialog setDialog = new SetC2000ServerDialog(communication);
                setDialog.ShowDialog();
            }
        }

        /// <summary>
        /// 设置服务器侦听端口
        /// </summary>
        private void menuServerListenToC2000_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the C2000 setting: requires a logged-in server and passes its
            // communication to the dialog.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                SetServerListenPortDialog setDialog = new SetServerListenPortDialog(communication);
                setDialog.ShowDialog();
            }
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down directly without calling Close on the window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 服务器管理
        /// </summary>
        private void menuServerManager_Click(object sender, RoutedEventArgs e)
        {
            ServerManagerDialog managerDialog = new ServerManagerDialog();
            managerDialog.ShowDialog();
        }

        /// <summary>
        /// 串口通讯调试工具
        /// </summary>
        private void menuComDataTest_Click(object sender, RoutedEventArgs e)
        {
            // Tool tabs are added with a visible close button, unlike the default used by
            // AddTabWindow.
            this.AddTabWindow(new SerialPortTestTabWindow(), Visibility.Visible);
        }

        /// <summary>
        /// 网络通讯调试工具
        /// </summary>
        private void menuNetDataTest_Click(object sender, RoutedEventArgs e)
        {
            this.AddTabWindow(new NetTestTabWindow(), Visibility.Visible);
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        private void menuSystemSetting_Click(object sender, RoutedEventArgs e)
        {
            SystemSettingDialog setDialog = new SystemSettingDialog();
            setDialog.ShowDialog();
        }

        /// <summary>
        /// 设置通讯延迟补偿
        /// </summary>
        private void menuSetDelayCompensation_Click(object sender, RoutedEventArgs e)
        {
            // Requires a logged-in server; the dialog gets that server's communication.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                SetDelayCompensationDialog setDialog = new SetDelayCompensationDialog(communication);
                setDialog.ShowDialog();
            }
        }

        /// <summary>
        /// 恢复出厂配置
        /// </summary>
        private void menuRecoveryConfig_Click(object sender, RoutedEventArgs e)
        {
            // Requires a logged-in server; the dialog gets that server's communication.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                RecoveryConfigDialog setDialog = new RecoveryConfigDialog(communication);
                setDialog.ShowDialog();
            }
        }

        /// <summary>
        /// 关于
        /// </summary>
        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog about = new AboutDialog();
            about.ShowDialog();
        }

        /// <summary>
        /// 远程设置
        /// </summary>
        private void menuRemoteSetting_Click(object sender, RoutedEventArgs e)
        {

            // After an OK result the device detail object is fetched, marked for remote setting
            // and given the IP and port from the dialog before a settings window opens.
            RemoteSettingDialog dialog = new RemoteSettingDialog();
            dialog.ShowDialog((obj, args) =>
               {
                   if (dialog.DialogResult == LanraBex.Windows.DialogResult.OK)
                   {
                       BaseDeviceObject curDevj = DeviceSettingManager.Singleton.GetDeviceDetailInfo("");

                       //设置远程属性
                       if (curDevj != null)
                       {
                           curDevj.IsRemoteSetting = true;
                           curDevj.RemoteIP = dialog.GetRemoteIP();
                           curDevj.RemotePort = dialog.GetRemotePort();

                           // Model id 599 opens the BaseM208SettingWindow; every other model opens
                           // BaseComSettingWindow, both with the same device object.
                           if (curDevj.ModelId == 599)
                           {
                               //打开M208设置窗
                               BaseM208SettingWindow m208Setting = new BaseM208SettingWindow(curDevj);
                               m208Setting.ShowDialog();
                           }
                           else
                           {
                               //打开通用设置窗
                               BaseComSettingWindow comSetting = new BaseComSettingWindow(curDevj);
                               comSetting.ShowDialog();
                           }
                      }
                       else
                       {
                           // Shown when no device detail object is available, so no settings
                           // window opens.
                           UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("FrameworkWindow.CannotGetDeviceParameters", this));
                       }
                   }
               });
        }        

        /// <summary>
        /// 通讯超时设置
        /// </summary>
        private void menuSetNetRelayTimeout_Click(object sender, RoutedEventArgs e)
        {
            // Requires a logged-in server; the timeout dialog gets that server's communication.
            LanraBexServerTcpCommunication communication = this.GetCommunication();

            if (communication != null)
            {
                SetNetRelayTimeoutDialog setDialog = new SetNetRelayTimeoutDialog(communication);
                setDialog.ShowDialog();
            }
        }

        #endregion
    }
}

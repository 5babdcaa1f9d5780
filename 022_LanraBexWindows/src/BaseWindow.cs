/*
 * Provides a borderless WPF window base class that clips itself to a rounded region, drags from a
 * caption band and handles close, maximize and minimize through routed commands. It tracks its own
 * UiWindowState, which adds a Closed value on top of the WPF states, and raises WindowStateChanged
 * whenever that value changes. Showing goes through ShowContent, which for modal use disables the
 * owner window and installs one thread-wide mouse hook. That hook flashes the topmost window when
 * another window of the application is clicked, and it is removed once the window under the
 * closing dialog is the main window. DoFullScreen and RestoreNormalScreen stretch a top window
 * over the primary screen and collapse every element not on the logical path to a chosen element,
 * then put it all back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using LanraBex.Windows;
using System.Windows.Media.Imaging;
using WelneTro.WindowsAPI;
using System.Windows.Media;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace LanraBex.Windows
{
    /// <summary>
    /// Implements INotifyPropertyChanged beside its dependency properties, and its WindowState and
    /// DialogResult members replace the base members of the same names with UiWindowState and
    /// DialogResult types.
    /// </summary>
    public class BaseWindow : Window, INotifyPropertyChanged
    {
        //=============================================================================
        //			                                宣告
        //=============================================================================
        #region API Define

        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        /// <summary>
        /// Once SetWindowRgn succeeds, the system owns the region handle, so the caller must not
        /// delete it after that point.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hObj, bool bRedraw);

        /// <summary>
        /// Used by the mouse hook to skip its work when the topmost application window no longer
        /// has a live native handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "IsWindow")]
        public static extern bool IsWindow(IntPtr hWnd);

        #endregion

        #region 字段/事件

        /// <summary>
        /// Only created when the constructor finds a resizable ResizeMode.
        /// </summary>
        private WindowBehaviorHelper m_WindowBehaviorHelper;

        /// <summary>
        /// Corner ellipse width and height in pixels, with a default of 15, passed to
        /// CreateRoundRectRgn; the region is rebuilt only on Loaded and SizeChanged, not from the
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty RadianProperty =
            DependencyProperty.Register("Radian", typeof(int), typeof(BaseWindow), new FrameworkPropertyMetadata(15, new PropertyChangedCallback(Radian_PropertyChanged)));

        /// <summary>
        /// The default is 30, and CaptionHeight_Coerce keeps it at 30 or more while the window is
        /// loaded and the caption is not collapsed.
        /// </summary>
        public static readonly DependencyProperty CaptionHeightProperty =
            DependencyProperty.Register("CaptionHeight", typeof(double), typeof(BaseWindow), new FrameworkPropertyMetadata(30.0, new PropertyChangedCallback(CaptionHeight_PropertyChanged), new CoerceValueCallback(CaptionHeight_Coerce)));

        public static readonly DependencyProperty CaptionVisibilityProperty =
            DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(BaseWindow), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty HeaderIconProperty =
            DependencyProperty.Register("HeaderIcon", typeof(ImageSource), typeof(BaseWindow), new UIPropertyMetadata());

        /// <summary>
        /// Read by the mouse handler to turn off caption dragging while full screen; it is changed
        /// only through the IsFullScreen setter.
        /// </summary>
        protected bool m_IsFullScreen = false;                    // 是否全屏

        /// <summary>
        /// The window whose geometry full screen changes: this window by default, or the window
        /// found above the element passed to DoFullScreen.
        /// </summary>
        protected Window m_TopWindow;                  // 当期程序界面的父窗口

        private WindowState m_WindowState;

        private Visibility m_captionVisibility;

        private WindowStyle m_Stytle = WindowStyle.SingleBorderWindow;

        private ResizeMode m_ResizeMode = ResizeMode.CanResize;

        /// <summary>
        /// This field, with the state, style and resize fields above it and m_captionVisibility,
        /// holds the snapshot that the IsFullScreen setter restores on leaving full screen.
        /// </summary>
        private Rect m_WindowRect = Rect.Empty;

        /// <summary>
        /// Caption height saved on entering full screen, because the caption is forced to 0 while
        /// full screen is on.
        /// </summary>
        private double m_dOldHeight;

        #endregion

        //=============================================================================
        //                    类成员
        //=============================================================================
        
        #region 窗口行为

        public BaseWindow()
        {
            // With transparency off, the rounded look comes from a native window region instead of
            // alpha blending, which is why the region code checks AllowsTransparency.
            AllowsTransparency = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;

            // Size changes rebuild the region, because a region is fixed in pixels and does not
            // follow the window's size.
            this.Loaded += new RoutedEventHandler(BaseWindow_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(BaseWindow_SizeChanged);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(BaseWindow_MouseLeftButtonDown);

            // These three commands let template buttons close, maximize or minimize the window
            // without code-behind; each goes through the UiWindowState property, so
            // WindowStateChanged is raised.
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.CloseWindow, new ExecutedRoutedEventHandler(Close_Window)));
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.MaxWindow, new ExecutedRoutedEventHandler(Max_Window)));
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.MinWindow, new ExecutedRoutedEventHandler(Min_Window)));

            if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                m_WindowBehaviorHelper = new WindowBehaviorHelper(this);
                m_WindowBehaviorHelper.RepairBehavior();
            }

            // Keeps UiWindowState in step when WPF itself changes the state, for example when the
            // user double-clicks or uses the system menu.
            StateChanged += new EventHandler(BaseWindow_StateChanged);
        }

        ~BaseWindow()
        {
        }

        /// <summary>
        /// Maps each WPF state onto the same-named UiWindowState; the setter ignores a value equal
        /// to the current one, so a state that is already in step raises no event.
        /// </summary>
        private void BaseWindow_StateChanged(object sender, EventArgs e)
        {
            switch (base.WindowState)
            {
                case System.Windows.WindowState.Maximized:
                    this.WindowState = UiWindowState.Maximized;
                    break;

                case System.Windows.WindowState.Minimized:
                    this.WindowState = UiWindowState.Minimized;
                    break;

                case System.Windows.WindowState.Normal:
                    this.WindowState = UiWindowState.Normal;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the rounded region for the new size, only when the window is not transparent.
        /// </summary>
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.AllowsTransparency)
            {
                this.CreateRoundRectRgn();
            }
        }

        private void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            OnCloseWindowClick();
        }

        /// <summary>
        /// Virtual so subclasses can confirm or veto closing; the base just calls Close, and Closed
        /// then moves the state to Closed.
        /// </summary>
        protected virtual void OnCloseWindowClick()
        {
            Close();
        }

        /// <summary>
        /// Toggles between Normal and Maximized; when Minimized or Closed, the command does
        /// nothing.
        /// </summary>
        private void Max_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (WindowState == LanraBex.Windows.UiWindowState.Normal)
            {
                this.WindowState = UiWindowState.Maximized;
            }
            else if (this.WindowState == UiWindowState.Maximized)
            {
                WindowState = UiWindowState.Normal;
            }
        }

        /// <summary>
        /// Minimizing is refused once the window is in the Closed state.
        /// </summary>
        private void Min_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.WindowState != LanraBex.Windows.UiWindowState.Closed)
            {
                WindowState = UiWindowState.Minimized;
            }
        }

        public int Radian
        {
            get { return (int)GetValue(RadianProperty); }
            set { SetValue(RadianProperty, value); }
        }

        /// <summary>
        /// The callback does nothing, so a new Radian shows only after the next resize rebuilds the
        /// region.
        /// </summary>
        private static void Radian_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }


        public double CaptionHeight
        {
            get { return (double)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        private static void CaptionHeight_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clamps the requested caption height. For example, 20 becomes 30 on a loaded window with
        /// a visible caption, while before Loaded, or with the caption collapsed, 20 and even 0
        /// pass through unchanged.
        /// </summary>
        private static object CaptionHeight_Coerce(DependencyObject d, object baseValue)
        {
            var height = (double)baseValue;
            var w = d as BaseWindow;
            // Coercion runs only when CaptionHeight is set, not when CaptionVisibility changes, so
            // callers must set visibility first to get the clamp they expect.
            if (w != null && w.IsLoaded && w.CaptionVisibility != Visibility.Collapsed)
            {
                height = Math.Max(height, 30);
            }
            return height;
        }

        public Visibility CaptionVisibility
        {
            get { return (Visibility)GetValue(CaptionVisibilityProperty); }
            set { SetValue(CaptionVisibilityProperty, value); }
        }

        public ImageSource HeaderIcon
        {
            get { return (ImageSource)GetValue(HeaderIconProperty); }
            set { SetValue(HeaderIconProperty, value); }
        }

        /// <summary>
        /// Starts a native drag move only for presses inside the caption band, and never in full
        /// screen.
        /// </summary>
        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.m_IsFullScreen)
            {
                // With CaptionHeight 30, a press at Y = 12 drags the window and a press at Y = 40
                // does not; Y is measured from the window's top edge.
                if (e.GetPosition(this).Y < CaptionHeight)
                {
                    DragMove();
                }
            }
        }

        /// <summary>
        /// Both hit-test overrides return the base result unchanged.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return base.HitTestCore(hitTestParameters);
        }

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return base.HitTestCore(hitTestParameters);
        }

        #endregion

        #region 窗口加载
        /// <summary>
        /// Runs once per window: the handler unsubscribes itself, so reloading does not repeat
        /// resource loading or add the Closed and key handlers a second time.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(BaseWindow_Loaded);

            LoadResources();

            this.Closed += new EventHandler(BaseWindow_Closed);
            this.KeyDown += new KeyEventHandler(BaseWindow_KeyDown);
            this.KeyUp += new KeyEventHandler(BaseWindow_KeyUp);

            // The native handle exists by Loaded, so the first region can be applied here before
            // any size change.
            if (!this.AllowsTransparency)
            {
                this.CreateRoundRectRgn();
            }

            // Takes the first full-screen snapshot from this window, so IsFullScreen always has a
            // target even if DoFullScreen never finds another window.
            InitFullScreenAboutVariable();
        }

        /// <summary>
        /// Clips the native window to a rounded rectangle as big as the whole window, frame
        /// included, using Radian for the corner ellipse.
        /// </summary>
        private void CreateRoundRectRgn()
        {
            if (!this.AllowsTransparency)
            {
                var hwnd = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

                RECT rcClient = new RECT();

                // GetWindowRect returns screen coordinates, so only the differences are used; the
                // region itself is given relative to the window's top-left corner.
                WindowsFunction.GetWindowRect(hwnd.Handle, out rcClient);

                // The right and bottom edges are exclusive in CreateRoundRectRgn, so 1 is added.
                // For a 400 by 300 window this gives the box (0, 0, 401, 301) with 15 by 15
                // corners at the default Radian.
                IntPtr winRgn = CreateRoundRectRgn(0, 0, rcClient.right - rcClient.left + 1, rcClient.bottom - rcClient.top + 1, Radian, Radian);

                // A zero return means the window did not take the region, so it is still ours and
                // is deleted here; on success it is left alone.
                if (SetWindowRgn(hwnd.Handle, winRgn, true) == 0)
                {
                    WindowsFunction.DeleteObject(winRgn);
                }
            }
        }

        private void BaseWindow_KeyUp(object sender, KeyEventArgs e)
        {
            this.OnAfterKeyUp(e);
        }
        private void BaseWindow_KeyDown(object sender, KeyEventArgs e)
        {
            OnAfterKeyDown(e);
        }
        #endregion

        #region Methods of DoFullScreen
        /// <summary>
        /// 初始化变量
        /// </summary>
        private void InitFullScreenAboutVariable()
        {
            // Since this is always a Window, the snapshot below always comes from this window at
            // load time.
            this.m_TopWindow = this as Window;

            if (m_TopWindow != null)
            {
                m_WindowState = this.m_TopWindow.WindowState;
                m_Stytle = m_TopWindow.WindowStyle;
                m_ResizeMode = m_TopWindow.ResizeMode;
                // Left and Top are screen coordinates; this rectangle is what full-screen exit
                // puts back unless a later entry overwrites it.
                m_WindowRect = new Rect(m_TopWindow.Left, m_TopWindow.Top, m_TopWindow.Width, m_TopWindow.Height);
                m_captionVisibility = CaptionVisibility;
            }
        }

        /// <summary>
        /// 列表，用于保存控件的父元素的列表
        /// </summary>
        private HashSet<UIElement> m_originalCollapsedElements = new HashSet<UIElement>();
        /// <summary>
        /// Children that were Hidden before full screen; they are collapsed while full screen is on
        /// and set back to Hidden on restore. The set above holds children that were already
        /// Collapsed, which are never touched.
        /// </summary>
        private HashSet<UIElement> m_originalHiddenElements = new HashSet<UIElement>();
        /// <summary>
        /// Logical ancestors of the full-screen element, from its direct parent at index 0 up to
        /// the window at the end.
        /// </summary>
        private List<UIElement> m_fatherElements = new List<UIElement>();

        /// <summary>
        /// Fills the screen with one element by collapsing every sibling along its logical ancestor
        /// path; with null it only switches the window into full screen.
        /// </summary>
        public void DoFullScreen(UIElement uiElement = null)
        {
            if (uiElement != null)
            {
                // Ancestors are added as they are found, so the list ends up ordered from the
                // direct parent upward. For Window > Grid > StackPanel > target, it is
                // [StackPanel, Grid, Window].
                DependencyObject obj = LogicalTreeHelper.GetParent(uiElement);

                if (obj is UIElement)
                {
                    m_fatherElements.Add(obj as UIElement);
                }

                // The walk stops at the first Window, which becomes the target of the geometry
                // change; an element with no window above it leaves m_TopWindow as it was.
                while (obj != null)
                {
                    if (obj is Window)
                    {
                        this.m_TopWindow = obj as Window;
                        break;
                    }

                    obj = LogicalTreeHelper.GetParent(obj);

                    if (obj is UIElement)
                    {
                        m_fatherElements.Add(obj as UIElement);
                    }
                }

                // Walks from the window down. At each ancestor, the child to keep is the next
                // ancestor below it, or the element itself at index 0; in the example, the Window
                // keeps Grid, Grid keeps StackPanel and StackPanel keeps the target.
                for (int i = m_fatherElements.Count - 1; i >= 0; i--)
                {
                    obj = m_fatherElements[i];

                    var childCollection = LogicalTreeHelper.GetChildren(obj);

                    foreach (object item in childCollection)
                    {
                        UIElement p = item as UIElement;

                        if (p != null)
                        {
                            UIElement other;

                            // Child index i - 1 is the ancestor that lies on the path inside
                            // m_fatherElements[i].
                            if (i > 0)
                            {
                                other = m_fatherElements[i - 1];
                            }
                            else
                            {
                                other = uiElement;
                            }

                            // Every other UIElement child is collapsed so it gives its space away;
                            // Collapsed children are only recorded, so restore leaves them
                            // collapsed.
                            if (p != other)
                            {
                                switch (p.Visibility)
                                {
                                    case Visibility.Collapsed:

                                        m_originalCollapsedElements.Add(p);

                                        break;

                                    // A Hidden child would still take layout space, so it is
                                    // collapsed too and recorded so its Hidden state can come
                                    // back.
                                    case Visibility.Hidden:

                                        m_originalHiddenElements.Add(p);

                                        p.Visibility = Visibility.Collapsed;

                                        break;

                                    // Visible children are not recorded, because restore makes
                                    // every unrecorded child Visible again.
                                    case Visibility.Visible:

                                        p.Visibility = Visibility.Collapsed;

                                        break;

                                    default:

                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // The window geometry and caption change last, after the tree has been trimmed.
            this.IsFullScreen = true;
        }

        /// <summary>
        /// Leaves full screen first, then undoes the sibling changes, but only when DoFullScreen
        /// recorded an ancestor path.
        /// </summary>
        public void RestoreNormalScreen()
        {
            // Restores the window snapshot and caption before the element visibility is put back.
            IsFullScreen = false;
           
            if (m_fatherElements.Count > 0)
            {
                for (int i = m_fatherElements.Count - 1; i >= 0; i--)
                {
                    DependencyObject obj = m_fatherElements[i];

                    var childCollection = LogicalTreeHelper.GetChildren(obj);

                    foreach (object item in childCollection)
                    {
                        UIElement p = item as UIElement;

                        // Anything not recorded as originally Hidden or Collapsed is made Visible,
                        // and that includes the children on the path, which were never changed.
                        if (p != null && !m_originalHiddenElements.Contains(p) && !m_originalCollapsedElements.Contains(p))
                        {
                            p.Visibility = Visibility.Visible;
                        }
                    }
                }

                // Originally Hidden children go back to Hidden; originally Collapsed ones stay as
                // they are. All three lists are then cleared for the next DoFullScreen call.
                foreach (UIElement p in m_originalHiddenElements)
                {
                    p.Visibility = Visibility.Hidden;
                }

                m_fatherElements.Clear();
                m_originalHiddenElements.Clear();
                m_originalCollapsedElements.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Makes sure that closing by any route, such as the system menu or Alt+F4, ends in the
        /// Closed state and raises WindowStateChanged once; a DialogResult close has already set
        /// it.
        /// </summary>
        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            if (WindowState != UiWindowState.Closed)
            {
                WindowState = UiWindowState.Closed;
            }
        }

        /// <summary>
        /// Loads the caption icon, decoded to dWidth by dHeight pixels to save memory; strImage
        /// must be an absolute URI, and any failure leaves HeaderIcon unchanged.
        /// </summary>
        public void SetHeardImage(string strImage, int dWidth, int dHeight)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage objImage = new System.Windows.Media.Imaging.BitmapImage();
                objImage.BeginInit();
                objImage.DecodePixelWidth = dWidth;
                objImage.DecodePixelHeight = dHeight;
                // new Uri(string) accepts only absolute URIs, so a relative path throws and lands
                // in the catch below.
                objImage.UriSource = new Uri(strImage);
                objImage.EndInit();

                HeaderIcon = objImage;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised by the WindowState setter with the new and old values; ShowContent subscribes
        /// here for its modal cleanup and to add the caller's handler.
        /// </summary>
        public event EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged;
        private void OnWindowStateChanged(UiWindowStateChangedEventArgs e)
        {
            if (this.WindowStateChanged != null)
            {
                this.WindowStateChanged(this, e);
            }
        }

        /// <summary>
        /// AfterKeyUp and AfterKeyDown pass on the window's own key events, which are wired in
        /// BaseWindow_Loaded, so nothing is raised before the window has loaded.
        /// </summary>
        public event EventHandler<KeyEventArgs> AfterKeyUp;
        private void OnAfterKeyUp(KeyEventArgs e)
        {
            if (AfterKeyUp != null)
            {
                AfterKeyUp(this, e);
            }
        }

        public event EventHandler<KeyEventArgs> AfterKeyDown;
        private void OnAfterKeyDown(KeyEventArgs e)
        {
            if (AfterKeyDown != null)
            {
                AfterKeyDown(this, e);
            }
        }

        /// <summary>
        /// ShowHelp is raised only when a subclass calls OnShowHelp.
        /// </summary>
        public event EventHandler<EventArgs> ShowHelp;

        protected void OnShowHelp(EventArgs e)
        {
            if (ShowHelp != null)
            {
                ShowHelp(this, e);
            }
        }

        #region 界面操作
        /// <summary>
        /// These chrome properties only hold values, with no callbacks: the close button and
        /// resizing are on by default, and maximize, minimize and the header icon start collapsed.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty =
           DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(BaseWindow), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty MaximizeButtonVisibilityProperty =
           DependencyProperty.Register("MaximizeButtonVisibility", typeof(Visibility), typeof(BaseWindow), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty MinimizeButtonVisibilityProperty =
           DependencyProperty.Register("MinimizeButtonVisibility", typeof(Visibility), typeof(BaseWindow), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty HeaderIconVisibilityProperty =
           DependencyProperty.Register("HeaderIconVisibility", typeof(Visibility), typeof(BaseWindow), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty IsResizableProperty =
           DependencyProperty.Register("IsResizable", typeof(bool), typeof(BaseWindow), new UIPropertyMetadata(true));

        public static readonly DependencyProperty HeaderProperty =
           DependencyProperty.Register("Header", typeof(string), typeof(BaseWindow), new UIPropertyMetadata(""));

        public static readonly DependencyProperty HeaderFontSizeProperty =
           DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(BaseWindow), new UIPropertyMetadata(12.0));

        public static readonly DependencyProperty HeaderIconTemplateProperty =
          DependencyProperty.Register("HeaderIconTemplate", typeof(DataTemplate), typeof(BaseWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// The default text is looked up once when the type's static fields are set up, so a later
        /// change of language does not change the default.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
             DependencyProperty.Register("Description",
                                          typeof(String),
                                          typeof(BaseWindow),
                                          new FrameworkPropertyMetadata(MultiLanguageHelper.GetMultiLanguage("BaseWindow.UnableSetDescription", typeof(BaseWindow))));

        /// <summary>
        /// Handle of the single mouse hook shared by every BaseWindow on the thread; IntPtr.Zero
        /// means no hook is installed.
        /// </summary>
        private static IntPtr s_flashHookHandle = IntPtr.Zero;

        /// <summary>
        /// Holds the hook delegate in a static field, because native code keeps only a function
        /// pointer and the garbage collector would otherwise be free to collect the delegate.
        /// </summary>
        private static MouseProc s_myMouseProc = null;

        /// <summary>
        /// 关闭按钮的显示状态
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }

            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// 最大化按钮的显示状态
        /// </summary>
        public Visibility MaximizeButtonVisibility
        {
            get { return (Visibility)GetValue(MaximizeButtonVisibilityProperty); }

            set { SetValue(MaximizeButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// 最小化按钮的显示状态
        /// </summary>
        public Visibility MinimizeButtonVisibility
        {
            get { return (Visibility)GetValue(MinimizeButtonVisibilityProperty); }

            set { SetValue(MinimizeButtonVisibilityProperty, value); }
        }

        public Visibility HeaderIconVisibility
        {
            get { return (Visibility)GetValue(HeaderIconVisibilityProperty); }

            set { SetValue(HeaderIconVisibilityProperty, value); }
        }

        public bool IsResizable
        {
            get { return (bool)GetValue(IsResizableProperty); }

            set { SetValue(IsResizableProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }

            set { SetValue(HeaderProperty, value); }
        }

        public double HeaderFontSize
        {
            get { return (double)GetValue(HeaderFontSizeProperty); }

            set { SetValue(HeaderFontSizeProperty, value); }
        }

        public DataTemplate HeaderIconTemplate
        {
            get { return (DataTemplate)GetValue(HeaderIconTemplateProperty); }

            set { SetValue(HeaderIconTemplateProperty, value); }
        }

        public String Description
        {
            get
            {
                return (String)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        /// <summary>
        /// 是否modal
        /// </summary>
        private bool m_isModal = false;


        /// <summary>
        /// Shared path behind Show and ShowDialog. isModal turns on owner disabling and the mouse
        /// hook, isModalWindow picks the blocking base.ShowDialog over base.Show, and the handler
        /// parameter hides the event of the same name.
        /// </summary>
        private void ShowContent(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null, bool isModal = true, bool isModalWindow = false)
        {
            m_isModal = isModal;

            // Stored per window, so other windows' ShowContent and the hook can see whether this
            // window was shown modally.
            if (isModal)
            {
                MouseProc mouseProc = null;

                // With no Application object there is no window list to work on, so a modal show
                // returns without ever showing the window.
                if (Application.Current == null)
                {
                    return;
                }

                var windows = Application.Current.Windows;

                // Application.Current.Windows is read with the newest window last. If the one
                // before it is a modal, still-open window of exactly the same BaseWindow-derived
                // type, this second copy closes itself instead of stacking a duplicate dialog.
                if (windows.Count >= 3 && windows[windows.Count - 2].GetType().IsSubclassOf(typeof(BaseWindow)))
                {
                    if (windows[windows.Count - 2].GetType() == windows[windows.Count - 1].GetType())
                    {
                        if (((BaseWindow)windows[windows.Count - 2]).m_isModal && ((BaseWindow)windows[windows.Count - 2]).WindowState != UiWindowState.Closed)
                        {
                            this.Close();

                            return;
                        }
                    }
                }

                // The last window in the list is treated as the one being shown.
                var winCount = windows.Count;

                var thisWindow = windows[winCount - 1];

                if (windows.Count >= 2)
                {
                    for (int i = winCount - 2; i >= 0; i--)
                    {
                        if (windows[i].Visibility == Visibility.Visible)
                        {
                            // Picks the nearest visible window below it that is a BaseWindow or
                            // has the main window's type as the owner; an owner that matches
                            // neither is skipped.
                            if (windows[i] is BaseWindow || windows[i].GetType() == Application.Current.MainWindow.GetType())
                            {
                                thisWindow.Owner = windows[i];
                                // The owner stops taking clicks while the dialog is open; the
                                // Closed handler below turns it back on.
                                thisWindow.Owner.IsHitTestVisible = false;

                                break;
                            }
                        }
                    }
                }

                // 设置一个全局鼠标事件时钩子，当在弹出窗体随机点击时，弹出框闪烁
                if (s_flashHookHandle == IntPtr.Zero)
                {
                    // The hook is installed only if no BaseWindow has one yet, and it is bound to
                    // this instance, so its m_isModal check reads the window that installed it.
                    if (mouseProc == null)
                    {
                        mouseProc = new MouseProc(this.MouseHookProcedure);
                    }

                    // The hook is thread-local to the UI thread (WH_MOUSE with the current thread
                    // id), so it sees mouse messages meant for this application's windows only.
                    s_myMouseProc = mouseProc;
                    s_flashHookHandle = WindowsFunction.SetWindowsHookEx(HookTypeId.WH_MOUSE, s_myMouseProc, IntPtr.Zero, WindowsFunction.GetCurrentThreadId());
                }
            }

            // Whatever the show mode, closing gives hit testing back to the owner that ShowContent
            // disabled.
            Closed += (sender, e) =>
            {
                BaseWindow bw = sender as BaseWindow;

                if (bw != null && bw.Owner != null)
                {
                    bw.Owner.IsHitTestVisible = true;
                }
            };

            // On the move to Closed, looks for the window that should take over, and for modal
            // shows may remove the shared hook.
            this.WindowStateChanged += (sender, e) =>
            {
                if (e.NewWindowState == UiWindowState.Closed)
                {
                    if (isModal)
                    {
                        if (Application.Current == null)
                        {
                            return;
                        }

                        var windows = Application.Current.Windows;

                        // 关闭弹窗
                        BaseWindow bw = null;

                        if (windows != null)
                        {
                            // Scans from the newest window down, skipping this window and
                            // BaseWindows already in the Closed state.
                            for (int i = windows.Count - 1; i >= 0; i--)
                            {
                                bw = windows[i] as BaseWindow;

                                if (bw != null)
                                {
                                    // Reaching another open BaseWindow stops the scan, leaving the
                                    // hook in place for that dialog.
                                    if (bw.WindowState == UiWindowState.Closed || bw == this)
                                    {
                                        continue;
                                    }

                                    break;
                                }

                                // Reaching the main window means no dialog remains above it, so it
                                // is re-enabled and the shared hook is unhooked and forgotten,
                                // which lets the next modal show install it again.
                                if (windows[i] == Application.Current.MainWindow)
                                {
                                    Application.Current.MainWindow.IsHitTestVisible = true;

                                    if (s_flashHookHandle != IntPtr.Zero)
                                    {
                                        WindowsFunction.UnhookWindowsHookEx(s_flashHookHandle);

                                        s_flashHookHandle = IntPtr.Zero;
                                        s_myMouseProc = null;
                                    }

                                    break;
                                }
                            }
                        }

                        // The first window in the application's list is brought to the front if it
                        // is not already active.
                        if (windows.Count > 0 && !windows[0].IsActive)
                        {
                            windows[0].Activate();
                        }
                    }

                    // Owner activation is queued on the dispatcher so it runs after the current
                    // close processing, by which time the closing window can no longer take
                    // activation back.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // 发送到窗体激活
                        if (Owner != null && !Owner.IsActive)
                        {
                            Owner.Activate();
                        }
                    }));
                }
            };

            // This adds the caller's handler after the internal cleanup handler, so the caller
            // runs after the hook and owner logic.
            if (WindowStateChanged != null)
            {
                this.WindowStateChanged += WindowStateChanged;
            }

            // Showing is skipped when the window reached Closed during setup, for example after
            // the duplicate check closed it.
            if (isModalWindow)
            {
                if (WindowState != UiWindowState.Closed)
                {
                    base.ShowDialog();
                }
            }
            else
            {
                if (WindowState != UiWindowState.Closed)
                {
                    base.Show();
                }
            }
        }

        /// <summary>
        /// Always passes modal setup; IsModalWindow adds native blocking, and isShowTask first
        /// sizes the window to the work area, which is the screen minus the taskbar, at the origin.
        /// </summary>
        public virtual void ShowDialog(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null, bool IsModalWindow = false, bool isShowTask = false)
        {
            if (isShowTask)
            {
                // On a 1920 by 1080 screen with a 40-pixel bottom taskbar, this gives 1920 by 1040
                // at (0, 0).
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                Left = 0;
                Top = 0;
            }

            this.ShowContent(WindowStateChanged, true, IsModalWindow);
        }

        /// <summary>
        /// A non-modal show with no owner lookup and no hook; only the Closed and
        /// WindowStateChanged handlers are attached.
        /// </summary>
        public void Show(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null)
        {
            this.ShowContent(WindowStateChanged, false, false);
        }

        /// <summary>
        /// Applies the style found under the key DefaultBaseWindow at load time, and skips it in
        /// the designer; subclasses can override to load other resources.
        /// </summary>
        protected virtual void LoadResources()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Style = StyleManager.GetStyle("DefaultBaseWindow");
            }
        }

        /// <summary>
        /// The setter applies or undoes the full-screen layout on m_TopWindow and does nothing when
        /// the value is unchanged; with no target it only flips the flag.
        /// </summary>
        private bool IsFullScreen
        {
            get
            {
                return m_IsFullScreen;
            }
            set
            {
                if (m_IsFullScreen != value)
                {
                    if (this.m_TopWindow != null)
                    {
                        if (value)
                        {
                            // The caption is collapsed before its height is set to 0, because
                            // CaptionHeight_Coerce would raise 0 to 30 while the caption is still
                            // visible.
                            this.m_captionVisibility = CaptionVisibility;

                            this.CaptionVisibility = Visibility.Collapsed;

                            this.m_dOldHeight = CaptionHeight;

                            this.CaptionHeight = 0;

                            this.m_WindowState = this.m_TopWindow.WindowState;
                            this.m_Stytle = this.m_TopWindow.WindowStyle;
                            this.m_ResizeMode = this.m_TopWindow.ResizeMode;
                            this.m_WindowRect = new Rect(this.m_TopWindow.Left, this.m_TopWindow.Top, this.m_TopWindow.Width, this.m_TopWindow.Height);

                            // These assignments use the WPF Window.WindowState, because
                            // m_TopWindow is typed Window. Normal comes first so the explicit
                            // position and size below take effect; when the target is this window,
                            // StateChanged keeps UiWindowState in step.
                            this.m_TopWindow.WindowState = System.Windows.WindowState.Normal;
                            this.m_TopWindow.WindowStyle = WindowStyle.None;
                            this.m_TopWindow.ResizeMode = ResizeMode.NoResize;
                            this.m_TopWindow.Topmost = true;
                            // A 2-pixel overhang on every side pushes any edge pixels off screen;
                            // a 1920 by 1080 primary screen gives a 1924 by 1084 window at (-2,
                            // -2).
                            this.m_TopWindow.Left = -2;
                            this.m_TopWindow.Top = -2;
                            this.m_TopWindow.Width = System.Windows.SystemParameters.PrimaryScreenWidth + 4;
                            this.m_TopWindow.Height = System.Windows.SystemParameters.PrimaryScreenHeight + 4;
                        }
                        else
                        {
                            // Puts back the state, style, resize mode and bounds captured on
                            // entry, and drops Topmost.
                            this.m_TopWindow.WindowState = m_WindowState;
                            this.m_TopWindow.WindowStyle = m_Stytle;
                            this.m_TopWindow.ResizeMode = m_ResizeMode;
                            this.m_TopWindow.Topmost = false;
                            this.m_TopWindow.Left = m_WindowRect.Left;    // 其中横坐标屏幕坐标
                            this.m_TopWindow.Top = m_WindowRect.Top;  // 其中纵坐标是屏幕坐标
                            this.m_TopWindow.Width = m_WindowRect.Width;
                            this.m_TopWindow.Height = m_WindowRect.Height;

                            // Visibility is restored before height, so a visible caption gets the
                            // clamp to at least 30 on its saved height.
                            this.CaptionVisibility = m_captionVisibility;
                            this.CaptionHeight = m_dOldHeight;
                        }
                    }

                    m_IsFullScreen = value;
                }
            }
        }
        #endregion
        
        #region 对话框属性

        private DialogResult m_dialogResult = DialogResult.Cancel;
        /// <summary>
        /// Replaces the nullable-bool DialogResult with the DialogResult enum, which starts as
        /// Cancel.
        /// </summary>
        public DialogResult DialogResult
        {
            get { return m_dialogResult; }
            // Setting a result hides the window, stores the value, moves to Closed (running the
            // modal cleanup through WindowStateChanged) and then closes the window.
            set
            {
                Hide();
                m_dialogResult = value;
                this.WindowState = UiWindowState.Closed;
                Close();
            }
        }

        /// <summary>
        /// The window's own state, including Closed, which WPF does not have; every change raises
        /// WindowStateChanged with the new and old values.
        /// </summary>
        public UiWindowState WindowState
        {
            get
            {
                return m_windowState;
            }
            set
            {
                if (m_windowState != value)
                {
                    // The cast maps by numeric value, so UiWindowState's Normal, Minimized and
                    // Maximized must match WindowState's values; Closed is never passed to WPF.
                    if (value != UiWindowState.Closed)
                    {
                        base.WindowState = (WindowState)value;
                    }

                    // The old value is read after the WPF assignment, so if StateChanged has
                    // already updated the field, the reported old state is the new one.
                    UiWindowState uiOldWindowState = m_windowState;

                    m_windowState = value;

                    UiWindowStateChangedEventArgs windowStateChangedEventArgs = new UiWindowStateChangedEventArgs(value, uiOldWindowState);

                    OnWindowStateChanged(windowStateChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Starts at the enum's default value, which WPF casting reads as Normal.
        /// </summary>
        private UiWindowState m_windowState;

        private bool m_IsRememberInfo = false;

        /// <summary>
        /// 是否屏记窗口大小位置及最大化状态
        /// </summary>
        public bool IsRememberInfo
        {
            get
            {
                return this.m_IsRememberInfo;
            }
            set
            {
                this.m_IsRememberInfo = value;
            }
        }

        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for a named property; none of the setters in this class call it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion



        /// <summary>
        /// 鼠标钩子执行
        /// </summary>
        /// <param name="nCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private IntPtr MouseHookProcedure(int nCode, WindowsMessageId wParam, ref MOUSEHOOKSTRUCT lParam)
        {
            // Hook callback for every mouse message on the UI thread; it always chains to the next
            // hook except when it swallows a button-up for a modal dialog.
            bool bInclude = false;

            WindowCollection windowsCollection = Application.Current.Windows;

            // The hook does nothing while only one application window exists.
            if (windowsCollection != null && windowsCollection.Count > 1)
            {
                Window window = windowsCollection[windowsCollection.Count - 1];

                IntPtr hTopWindow = new System.Windows.Interop.WindowInteropHelper(window).Handle;

                // If the topmost window has no live native handle, the message passes on
                // untouched.
                if (!IsWindow(hTopWindow))
                {
                    return WindowsFunction.CallNextHookEx(IntPtr.Zero, nCode, (IntPtr)wParam, ref lParam);
                }

                // 确定鼠标点击对象是否在弹出窗口的子窗口上
                foreach (Window w in windowsCollection)
                {
                    // Compares the clicked window handle with each application window's top-level
                    // handle, so bInclude means the click hit one of this application's windows.
                    if (lParam.hwnd == new System.Windows.Interop.WindowInteropHelper(w).Handle)
                    {
                        bInclude = true;
                        break;
                    }
                }

                // Acts only on clicks in an application window other than the topmost one, and
                // only when nCode is non-negative, since hooks must pass negative codes on without
                // processing them.
                if (bInclude && lParam.hwnd != hTopWindow && nCode >= 0)
                {
                    switch (wParam)
                    {
                        // A press outside the dialog flashes it instead of activating the clicked
                        // window.
                        case WindowsMessageId.WM_LBUTTONDOWN:

                            FLASHWINFO fiData = new FLASHWINFO();

                            fiData.SetSize();
                            // Flashes both caption and taskbar button 5 times at 100 ms each.
                            fiData.dwFlags = FlashWindowFlag.FLASHW_ALL | FlashWindowFlag.FLASHW_TIMER;
                            // 设置闪烁频率
                            fiData.dwTimeout = 100;
                            // 设置闪烁次数
                            fiData.uCount = 5;
                            fiData.hwnd = hTopWindow;

                            // UInt32.MaxValue asks MessageBeep for the simple speaker beep.
                            WindowsFunction.MessageBeep(UInt32.MaxValue);
                            // 闪烁弹出窗体
                            WindowsFunction.FlashWindowEx(ref fiData);

                            // Also plays the flashPopuDialog storyboard on the template part named
                            // HeaderArea, if both can be found.
                            if (window.Template != null)
                            {
                                var storyboard = StyleManager.GetStoryboard("flashPopuDialog");

                                var flashContainer = window.Template.FindName("HeaderArea", window) as FrameworkElement;

                                if (storyboard != null && flashContainer != null)
                                {
                                    storyboard.Begin(flashContainer);
                                }
                            }

                            break;

                        // For a modal dialog, the button-up is reposted to the clicked window and
                        // the original is swallowed.
                        case WindowsMessageId.WM_LBUTTONUP:

                            if (m_isModal)
                            {
                                IntPtr lParam1;

                               // 设置鼠标坐标
                                lParam1 = (IntPtr)((Int32)(lParam.pt.y << 16) | lParam.pt.x);

                                // The position is packed into one value with y in the high word
                                // and x in the low word: x = 100, y = 50 gives 0x00320064.
                                int postmsg = WindowsFunction.PostMessage(lParam.hwnd, (uint)WindowsMessageId.WM_LBUTTONUP, IntPtr.Zero, lParam1);

                                if (postmsg == 0)
                                {
                                    WindowsFunction.GetLastError();
                                }

                                // A non-zero return from a WH_MOUSE hook stops the system from
                                // delivering the original message to its window.
                                return new IntPtr(1);
                            }

                            break;

                    }
                }
            }

            // Every other message goes on to the next hook in the chain.
            return WindowsFunction.CallNextHookEx(IntPtr.Zero, nCode, (IntPtr)wParam, ref lParam);
        }
    }
}

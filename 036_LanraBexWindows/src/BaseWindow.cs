/*
 * Provides a borderless, transparent WPF window base with a custom caption, title-bar commands and
 * its own window state, which adds a Closed value to the WPF states. ShowDialog and Show both go
 * through ShowContent. For modal use, ShowContent picks an owner from Application.Current.Windows,
 * turns off hit testing on it and installs one shared thread mouse hook that flashes and beeps at
 * the newest window when a covered modal or main window is clicked. Closing a modal window runs
 * OnUiWindowStateChanged through the WindowStateChanged event; that method re-enables the main
 * window and removes the hook once a backward scan reaches it before any other open modal
 * BaseWindow. DoFullScreen and RestoreNormalScreen work as a pair: the first collapses everything
 * beside one element's ancestor chain and saves the window's placement, and the second puts both
 * back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using WelneTro.WindowsAPI;
using LanraBex.Framework;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

namespace LanraBex.Windows
{
    /// <summary>
    /// Most settable values live in dependency properties registered in the static constructor. The
    /// window state, the modal flag and the full-screen snapshot live in plain fields that the
    /// show, hook and full-screen code share.
    /// </summary>
    public class BaseWindow : Window, INotifyPropertyChanged
    {

        #region Variables Area

        // This controls the rounded corners. 
        [DllImport("Gdi32.dll")]
        public static extern IntPtr CreateRoundRectRgn      // return the handle to the created Rgn
        (
            int nLeftRect,      // x-coordinate of upper-left corner
            int nTopRect,       // y-coordinate of upper-left corner
            int nRightRect,      // x-coordinate of lower-right corner
            int nBottomRect,      // y-coordinate of lower-right corner
            int nWidthEllipse,  // width of ellipse for rounded corners
            int nHeightEllipse  // height of ellipse for rounded corners
        );

        [DllImport("User32.dll")]
        public static extern int SetWindowRgn
        (
            IntPtr hWnd, // Handle to the window
            IntPtr hObj, // handle to a region
            bool bRedraw // redraw switch
        );

        /// <summary>
        /// Used by the mouse hook to check that the newest window's handle still refers to a live
        /// window before handles are compared against it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        public static readonly DependencyProperty RadianProperty;
        /// <summary>
        /// Corner ellipse size in pixels, default 15, used for both the width and the height of the
        /// rounded region. It is read only when the region is rebuilt on load or resize, so
        /// changing it alone does not reshape the window.
        /// </summary>
        public int Radian
        {
            get { return (int)GetValue(RadianProperty); }
            set { SetValue(RadianProperty, value); }
        }

        private static void Radian_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }
              
        // Dependency property is the caption height.
        public static readonly DependencyProperty CaptionHeightProperty;
        /// <summary>
        /// Height in device-independent units of the top strip where a press starts a window drag.
        /// Default 30; every value passes through CaptionHeight_Coerce.
        /// </summary>
        public double CaptionHeight
        {
            get { return (double)GetValue(CaptionHeightProperty); }
            set { SetValue(CaptionHeightProperty, value); }
        }

        private static void CaptionHeight_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enforces a minimum of 30 only after load and only while the caption is not collapsed. On
        /// a loaded window with a visible caption, 12 becomes 30; before load, or with the caption
        /// collapsed, 0 survives, which is what lets full-screen mode zero the height.
        /// CaptionVisibility registers no callback, so changing the visibility later does not
        /// re-run this coercion on the current height.
        /// </summary>
        private static object CaptionHeight_Coerce(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;
            BaseWindow window = d as BaseWindow;
            if ((window != null)
                && (window.IsLoaded)
                && (window.CaptionVisibility != Visibility.Collapsed)
                )
            {
                value = Math.Max(value, 30);
            }

            return value;
        }

        // Dependency property is the caption visibility.
        public static readonly DependencyProperty CaptionVisibilityProperty;

        /// <summary>
        /// Whether the caption area is shown. Full-screen mode collapses it and later writes back
        /// the value saved beforehand.
        /// </summary>
        public Visibility CaptionVisibility
        {
            get { return (Visibility)GetValue(CaptionVisibilityProperty); }
            set { SetValue(CaptionVisibilityProperty, value); }
        }

        /// <summary>
        /// Caption visibility saved on load and again when full screen starts, and written back
        /// when full screen ends.
        /// </summary>
        private Visibility m_captionVisibility;

        public static readonly DependencyProperty HeaderIconProperty;

        /// <summary>
        /// Image shown in the header; SetHeardImage can fill it from a URI string.
        /// </summary>
        public ImageSource HeaderIcon
        {
            get { return (ImageSource)GetValue(HeaderIconProperty); }
            set { SetValue(HeaderIconProperty, value); }
        }
        /// <summary>
        /// Defaults to true. When false, ShowContent skips the owner search and leaves Owner as the
        /// caller set it.
        /// </summary>
        public static readonly DependencyProperty IsAutoSetOwnerProperty;

        /// <summary>
        /// Gets or sets if you want to auto setting the owner.You can stop you own setting.
        /// </summary>
        /// <value>
        /// True Auto setting ownerwindow; false you want to setting ownerwindow.
        /// </value>
        public bool IsAutoSetOwner
        {
            get { return (bool)GetValue(IsAutoSetOwnerProperty); }
            set { SetValue(IsAutoSetOwnerProperty, value); }
        }

        /// <summary>
        /// WPF state of m_TopWindow, saved before full screen and reapplied when it ends. It is
        /// separate from m_windowState below, which backs the public UiWindowState.
        /// </summary>
        private WindowState m_WindowState;
        /// <summary>
        /// Gets the current state of the windows state.
        /// </summary>
        /// <value>
        /// The state of the panel window.
        /// </value>
        private UiWindowState m_windowState;

        // 信息提示框刷新相关
        private static IntPtr s_flashHookHandle = IntPtr.Zero;
        /// <summary>
        /// Keeps the hook delegate referenced so the garbage collector cannot reclaim it while
        /// native code still calls it. It is cleared together with the hook handle when the hook is
        /// removed.
        /// </summary>
        private static MouseProc s_myMouseProc = null;

        // Full Screen About
        protected bool m_IsFullScreen = false;
        /// <summary>
        /// Style, resize mode and bounds of m_TopWindow captured before full screen; m_WindowRect
        /// stays Rect.Empty until the first snapshot is taken.
        /// </summary>
        private WindowStyle m_Stytle = WindowStyle.SingleBorderWindow;
        private ResizeMode m_ResizeMode = ResizeMode.CanResize;
        private Rect m_WindowRect = Rect.Empty;
        /// <summary>
        /// Window that full-screen mode reshapes. It is set to this window on load, or to the first
        /// Window found above the element passed to DoFullScreen.
        /// </summary>
        protected Window m_TopWindow = null;

        /// <summary>
        /// Children that were already Collapsed or Hidden before DoFullScreen. RestoreNormalScreen
        /// leaves the first set collapsed and returns the second set to Hidden.
        /// </summary>
        private HashSet<UIElement> m_originalCollapsedElements = new HashSet<UIElement>();
        private HashSet<UIElement> m_originalHiddenElements = new HashSet<UIElement>();
        /// <summary>
        /// Logical ancestors of the full-screen element, nearest first, ending with the Window
        /// itself.
        /// </summary>
        private List<UIElement> m_fatherElements = new List<UIElement>();

        #endregion

        #region Constructor Area

        /// <summary>
        /// Registers every dependency property before any instance exists; the fields are declared
        /// throughout the class, but all of them are assigned here. Defaults include a caption
        /// height of 30 with coercion, a header font size of 12, a visible close button, and
        /// collapsed maximize, minimize and header-icon parts.
        /// </summary>
        static BaseWindow()
        {
            RadianProperty = DependencyProperty.Register("Radian", typeof(int), typeof(BaseWindow),
                new FrameworkPropertyMetadata(15, new PropertyChangedCallback(Radian_PropertyChanged)));
            CaptionHeightProperty = DependencyProperty.Register("CaptionHeight", typeof(double), typeof(BaseWindow),
                new FrameworkPropertyMetadata(30d, new PropertyChangedCallback(CaptionHeight_PropertyChanged), new CoerceValueCallback(CaptionHeight_Coerce)));
            CaptionVisibilityProperty = DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(BaseWindow),
                new UIPropertyMetadata(Visibility.Visible));
            HeaderIconProperty = DependencyProperty.Register("HeaderIcon", typeof(ImageSource), typeof(BaseWindow),
                new UIPropertyMetadata());
            IsAutoSetOwnerProperty = DependencyProperty.Register("IsAutoSetOwner", typeof(bool), typeof(BaseWindow),
                new UIPropertyMetadata(true));
            CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(BaseWindow),
                new UIPropertyMetadata(Visibility.Visible));
            MaximizeButtonVisibilityProperty = DependencyProperty.Register("MaximizeButtonVisibility", typeof(Visibility), typeof(BaseWindow),
                new UIPropertyMetadata(Visibility.Collapsed));
            MinimizeButtonVisibilityProperty = DependencyProperty.Register("MinimizeButtonVisibility", typeof(Visibility), typeof(BaseWindow),
                new UIPropertyMetadata(Visibility.Collapsed));
            HeaderIconVisibilityProperty = DependencyProperty.Register("HeaderIconVisibility", typeof(Visibility), typeof(BaseWindow),
                new UIPropertyMetadata(Visibility.Collapsed));
            IsResizableProperty = DependencyProperty.Register("IsResizable", typeof(bool), typeof(BaseWindow),
                new UIPropertyMetadata(true));
            HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(BaseWindow),
                new UIPropertyMetadata(""));
            HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(BaseWindow),
                new UIPropertyMetadata(12d));
            HeaderIconTemplateProperty = DependencyProperty.Register("HeaderIconTemplate", typeof(DataTemplate), typeof(BaseWindow),
                new UIPropertyMetadata((PropertyChangedCallback)null));
            DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(BaseWindow),
                new FrameworkPropertyMetadata("BaseWindow.UnableSetDescription"));
        }

        /// <summary>
        /// Sets up the chrome-less window before any native handle exists. WPF accepts
        /// AllowsTransparency only with WindowStyle.None, so both are set together. The size, drag
        /// and state handlers and the three BaseWindowCommands bindings are attached here; the
        /// Closed and key handlers wait until Loaded.
        /// </summary>
        public BaseWindow()
            : base()
        {
            this.AllowsTransparency = true;
            // Centers on the owner, which ShowContent may assign only just before the window is
            // shown.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            base.WindowStyle = WindowStyle.None;
            base.ShowInTaskbar = false;
            base.ResizeMode = ResizeMode.NoResize;

            // 注册事件
            Loaded += BaseWindow_Loaded;
            SizeChanged += BaseWindow_SizeChanged;
            MouseLeftButtonDown += BaseWindow_MouseLeftButtonDown;

            // Command Bindings
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.CloseWindow, Close_Window));
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.MaxWindow, Max_Window));
            this.CommandBindings.Add(new CommandBinding(BaseWindowCommands.MinWindow, Min_Window));

            if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                m_WindowBehaviorHelper = new WindowBehaviorHelper(this);
                m_WindowBehaviorHelper.RepairBehavior();
            }

            // Keeps the UiWindowState in step whenever the WPF state changes by a route other than
            // this class's own setter.
            this.StateChanged += BaseWindow_StateChanged;
        }

        ~BaseWindow()
        {
        }
        #endregion
        /// <summary>
        /// Maps each WPF state to the matching UiWindowState. The setter ignores equal values, so
        /// when the change came from that setter this call does nothing and no second event is
        /// raised.
        /// </summary>
        private void BaseWindow_StateChanged(object sender, EventArgs e)
        {
            switch (base.WindowState)
            {
                case System.Windows.WindowState.Maximized:
                    WindowState = UiWindowState.Maximized;
                    break;
                case System.Windows.WindowState.Minimized:
                    WindowState = UiWindowState.Minimized;

                    break;
                case System.Windows.WindowState.Normal:
                    WindowState = UiWindowState.Normal;
                    break;
            }
        }

        /// <summary>
        /// The region is sized in pixels from the current window rectangle, so it is rebuilt after
        /// every size change, but only when AllowsTransparency is false.
        /// </summary>
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.AllowsTransparency)
            {
                CreateRoundRectRgn();
            }

        }

        #region Command

        private void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            OnCloseWindowClick();
        }

        /// <summary>
        /// Virtual entry point for the CloseWindow command. The base behavior closes the window,
        /// and for a loaded window that then sets the state to Closed through BaseWindow_Closed.
        /// </summary>
        protected virtual void OnCloseWindowClick()
        {
            this.Close();
        }

        /// <summary>
        /// Toggles only between Normal and Maximized; from Minimized or Closed the command has no
        /// effect.
        /// </summary>
        private void Max_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (WindowState == UiWindowState.Normal)
            {
                WindowState = UiWindowState.Maximized;
            }
            else if (WindowState == UiWindowState.Maximized)
            {
                WindowState = UiWindowState.Normal;
            }
        }

        /// <summary>
        /// Any state except Closed becomes Minimized. For a window already Minimized, the setter
        /// sees no change and raises nothing.
        /// </summary>
        private void Min_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (WindowState != UiWindowState.Closed)
            {
                WindowState = UiWindowState.Minimized;
            }
        }
        #endregion

        #region Event Process Area

        /// <summary>
        /// Starts a window drag when the left button goes down within the top CaptionHeight units
        /// of the window. With the default of 30, a press at Y 25 drags and one at Y 40 does not.
        /// In full screen no drag starts at all.
        /// </summary>
        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_IsFullScreen)
            {
                if (e.GetPosition(this).Y < CaptionHeight)
                {
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// Both HitTestCore overloads return the base result unchanged.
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

        #region Dependency Property Section

        /// <summary>
        /// The element's description
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty;

        /// <summary>
        /// The CloseButton property to retrieve or set the visibility of it
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty;

        /// <summary>
        /// The MaximizeButton property to retrieve or set the visibility of it
        /// </summary>
        public static readonly DependencyProperty MaximizeButtonVisibilityProperty;

        /// <summary>
        /// The MinimizeButton property to retrieve or set the visibility of it
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty;

        /// <summary>
        /// Gets or sets the header icon visibility.
        /// </summary>
        /// <value>
        /// The header icon visibility.
        /// </value>
        public static readonly DependencyProperty HeaderIconVisibilityProperty;

        /// <summary>
        /// the element's resizable property
        /// </summary>
        public static readonly DependencyProperty IsResizableProperty;

        /// <summary>
        /// The element's header name
        /// </summary>
        public static readonly DependencyProperty HeaderProperty;

        /// <summary>
        /// The element's header font size
        /// </summary>
        public static readonly DependencyProperty HeaderFontSizeProperty;
        public static readonly DependencyProperty HeaderIconTemplateProperty;
        #endregion

        #region Properties Section

        /// <summary>
        /// Gets or sets the close button visibility
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the max button visibility
        /// </summary>
        public Visibility MaximizeButtonVisibility
        {
            get { return (Visibility)GetValue(MaximizeButtonVisibilityProperty); }
            set { SetValue(MaximizeButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minButton visibility
        /// </summary>
        public Visibility MinimizeButtonVisibility
        {
            get { return (Visibility)GetValue(MinimizeButtonVisibilityProperty); }
            set { SetValue(MinimizeButtonVisibilityProperty, value); }
        }

        private bool m_isModal = false;

        public Visibility HeaderIconVisibility
        {
            get { return (Visibility)GetValue(HeaderIconVisibilityProperty); }
            set { SetValue(HeaderIconVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the resizable property.
        /// </summary>
        public bool IsResizable
        {
            get { return (bool)GetValue(IsResizableProperty); }
            set { SetValue(IsResizableProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header name of the element.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the element's header font size.
        /// </summary>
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

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        #endregion
         #region Event Arguments
        /// <summary>
        /// Raised by the WindowState setter. ShowContent attaches OnUiWindowStateChanged here, so
        /// closing a modal window runs its owner and hook cleanup through this event.
        /// </summary>
        public event System.EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged;
        private void OnWindowStateChanged(UiWindowStateChangedEventArgs e)
        {
            if (WindowStateChanged != null)
            {
                WindowStateChanged(this, e);
            }
        }

        /// <summary>
        /// Occurs after the key up.
        /// </summary>
        public event EventHandler<KeyEventArgs> AfterKeyUp;

        /// <summary>
        /// Handles the <see cref="E:AfterKeyUp" /> event.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void OnAfterKeyUp(KeyEventArgs e)
        {
            if (AfterKeyUp != null)
            {
                AfterKeyUp(this, e);
            }
        }

        /// <summary>
        /// Occurs after key down event.
        /// </summary>
        public event EventHandler<KeyEventArgs> AfterKeyDown;

        /// <summary>
        /// Handles the <see cref="E:AfterKeyDown" /> event.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void OnAfterKeyDown(KeyEventArgs e)
        {
            if (AfterKeyDown != null)
            {
                AfterKeyDown(this, e);
            }
        }

        /// <summary>
        /// Occurs the event that request for HELP.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ShowHelp;
        /// <summary>
        /// ShowHelp can only be raised through this protected method.
        /// </summary>
        protected void OnShowHelp(System.EventArgs e)
        {
            if (ShowHelp != null)
            {
                ShowHelp(this, e);
            }
        }
        #endregion
        #region Event Processing

        /// <summary>
        /// Handles the Loaded event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the setup below runs only on the first Loaded even if the
            // window is loaded again.
            this.Loaded -= this.BaseWindow_Loaded;

            // LoadResources is virtual and runs before the Closed and key handlers are attached.
            LoadResources();

            // Closed, KeyDown and KeyUp are attached only from here on, so BaseWindow_Closed
            // switches the state to Closed only for windows that were loaded.
            Closed += BaseWindow_Closed;
            this.KeyDown += BaseWindow_KeyDown;
            this.KeyUp += BaseWindow_KeyUp;
            if (!this.AllowsTransparency)
            {
                CreateRoundRectRgn();
            }

            // Captures the initial state, style and bounds, so full screen has values to restore
            // even when DoFullScreen gets no element.
            InitFullScreenAboutVariable();

        }

        //creates the corners to be rounded with the Radian value
        private void CreateRoundRectRgn()
        {
            // Only for the non-Allow Transparency situation.
            if (!this.AllowsTransparency)
            {
                // PresentationSource yields the HwndSource only after the window has a native
                // handle, which is why this runs from Loaded and SizeChanged.
                HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                WelneTro.WindowsAPI.RECT rect = new WelneTro.WindowsAPI.RECT();
                WelneTro.WindowsAPI.WindowsFunction.GetWindowRect(hwndSource.Handle, out rect);

                // For a 400 by 300 pixel window with Radian 15, the region spans (0,0) to
                // (401,301) with a 15 by 15 corner ellipse, in coordinates relative to the
                // window's own top-left corner.
                IntPtr hRgn = CreateRoundRectRgn(
                    0,				// x-coordinate of upper-left corner
                    0,				// y-coordinate of upper-left corner
                    (rect.right - rect.left) + 1,		// x-coordinate of lower-right corner
                    (rect.bottom - rect.top) + 1,		// y-coordinate of lower-right corner
                    this.Radian,           // width of ellipse for rounded corners
                    this.Radian            // height of ellipse for rounded corners
                );

                // After a successful SetWindowRgn the system owns the region, so it is only
                // deleted when the call fails.
                if (SetWindowRgn(hwndSource.Handle, hRgn, true) == 0)
                {
                    WelneTro.WindowsAPI.WindowsFunction.DeleteObject(hRgn);
                }
            }
        }

        /// <summary>
        /// Handles the KeyUp event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void BaseWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            OnAfterKeyUp(e);
        }

        /// <summary>
        /// Handles the KeyDown event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void BaseWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            OnAfterKeyDown(e);
        }

        #endregion

        #region Method Define Section

        /// <summary>
        /// Snapshots this window's state, style, resize mode, bounds and caption visibility, and
        /// makes this window the full-screen target until DoFullScreen finds another.
        /// </summary>
        private void InitFullScreenAboutVariable()
        {
            m_TopWindow = this;
            if (m_TopWindow != null)
            {
                m_WindowState = m_TopWindow.WindowState;
                m_Stytle = m_TopWindow.WindowStyle;
                m_ResizeMode = m_TopWindow.ResizeMode;
                m_WindowRect = new Rect(m_TopWindow.Left,
                    m_TopWindow.Top,
                    m_TopWindow.Width,
                    m_TopWindow.Height);
                m_captionVisibility = this.CaptionVisibility;
            }
        }

        /// <summary>
        /// Without an element, only the window goes full screen. With one, the method records the
        /// element's logical ancestors up to and including the first Window, which also becomes
        /// m_TopWindow. It then collapses every sibling along that chain, so only the path to the
        /// element stays visible. For Window &gt; Grid &gt; Border &gt; element, the list is
        /// Border, Grid, Window, and the loop hides the Window's children other than Grid, the
        /// Grid's children other than Border and the Border's children other than the element.
        /// </summary>
        public void DoFullScreen(UIElement uiElement = null)
        {
            if (uiElement != null)
            {
                DependencyObject current = LogicalTreeHelper.GetParent(uiElement);
                if (current is UIElement)
                {
                    m_fatherElements.Add(current as UIElement);
                }
                while (current != null)
                {

                    // The Window is already in the list at this point, because a Window is also a
                    // UIElement and was added when it was reached.
                    if (current is Window)
                    {
                        m_TopWindow = current as Window;
                        break;
                    }
                    current = LogicalTreeHelper.GetParent(current);
                    if (current is UIElement)
                    {
                        m_fatherElements.Add(current as UIElement);
                    }
                }

                UIElement original = null;
                UIElement current1 = null;
                // Walks from the outermost ancestor inward. At index i, the child that must stay
                // visible is the next ancestor down, or the element itself at index 0.
                for (int i = m_fatherElements.Count - 1; i >= 0; --i)
                {
                    current = m_fatherElements[i];
                    foreach (var child in LogicalTreeHelper.GetChildren(current))
                    {
                        original = child as UIElement;
                        if (original != null)
                        {
                            if (i > 0)
                            {
                                current1 = m_fatherElements[i - 1];
                            }
                            else
                            {
                                current1 = uiElement;
                            }
                            if (original != current1)
                            {
                                // Children that were already collapsed are only recorded, so
                                // restoring leaves them collapsed.
                                if (original.Visibility == Visibility.Collapsed)
                                {
                                    m_originalCollapsedElements.Add(original);
                                    continue;
                                }
                                else if (original.Visibility == Visibility.Hidden)
                                {
                                    // Hidden children are recorded and then collapsed so they give
                                    // up their layout space; restore sets them back to Hidden.
                                    m_originalHiddenElements.Add(original);
                                    original.Visibility = Visibility.Collapsed;
                                    continue;
                                }
                                else
                                {
                                    // Visible children are collapsed without being recorded,
                                    // because restore makes every unrecorded child Visible again.
                                    if (original.Visibility == Visibility.Visible)
                                    {
                                        original.Visibility = Visibility.Collapsed;
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            // Switches the caption and the window bounds after the tree has changed.
            this.IsFullScreen = true;

        }

        /// <summary>
        /// Reverses DoFullScreen. It first restores the window through IsFullScreen, then sets
        /// every child of each recorded ancestor to Visible unless that child was already Collapsed
        /// or Hidden, and finally returns the Hidden ones. With no recorded ancestors, only the
        /// window is restored. The lists are cleared, so a second call leaves the tree as it is.
        /// </summary>
        public void RestoreNormalScreen()
        {
            this.IsFullScreen = false;
            if (m_fatherElements.Count > 0)
            {
                for (int i = m_fatherElements.Count - 1; i >= 0; --i)
                {
                    foreach (var child in LogicalTreeHelper.GetChildren(m_fatherElements[i] as DependencyObject))
                    {
                        var ui = child as UIElement;
                        if (ui != null)
                        {
                            if (!m_originalHiddenElements.Contains(ui) && !m_originalCollapsedElements.Contains(ui))
                            {
                                // This also makes the kept path elements Visible, whatever their
                                // visibility was before.
                                ui.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                // Hidden children come back last; the pass above left them untouched.
                foreach (var ui in m_originalHiddenElements)
                {
                    ui.Visibility = Visibility.Hidden;
                }
                m_fatherElements.Clear();
                m_originalHiddenElements.Clear();
                m_originalCollapsedElements.Clear();
            }
        }

        #endregion

        #region BaseWindow Event Process

        /// <summary>
        /// Handles the Closed event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void BaseWindow_Closed(object sender, EventArgs e)
        {
            // Records the final state when WPF closes the window by any route. When DialogResult
            // has already set Closed, this check and the setter's own equality test keep
            // WindowStateChanged from firing twice.
            if (WindowState != UiWindowState.Closed)
            {
                WindowState = UiWindowState.Closed;
            }
        }

        /// <summary>
        /// Decodes the image at the given pixel width and height and assigns it to HeaderIcon. The
        /// string must parse as an absolute URI. Any exception thrown while building the image here
        /// is swallowed, and HeaderIcon then keeps its previous value.
        /// </summary>
        public void SetHeardImage(string strImage, int dWidth, int dHeight)
        {
            try
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                logo.DecodePixelWidth = dWidth;
                logo.DecodePixelHeight = dHeight;
                Uri ss = new Uri(strImage);
                logo.UriSource = ss;
                logo.EndInit();

                HeaderIcon = logo;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Methods about showing window. Showdialog

        /// <summary>
        /// Shared by ShowDialog and Show. isModal turns on the duplicate check, the owner search
        /// and the mouse hook. isModalWindow only chooses base.ShowDialog, which blocks, over
        /// base.Show, which returns at once. The handler passed in is added after
        /// OnUiWindowStateChanged, so on close it runs after the modal cleanup.
        /// </summary>
        private void ShowContent(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null, bool isModal = true, bool isModalWindow = false)
        {
            // Read by later windows, by the hook and by the close cleanup to tell logically modal
            // windows apart.
            m_isModal = isModal;
            if (isModal)
            {
                // Without a running Application there is no window list, so a modal window is not
                // shown at all.
                if (Application.Current == null)
                {
                    return;
                }

                WindowCollection windows = Application.Current.Windows;

                // Refuses a second copy of a modal dialog. With at least three windows open, if
                // the second-newest is a modal, not yet closed window of a type derived from
                // BaseWindow, and the newest has exactly the same type, this window closes without
                // being shown. A window of exactly type BaseWindow never matches, because
                // IsSubclassOf excludes the type itself.
                if (windows.Count >= 3 && windows[windows.Count - 2].GetType().IsSubclassOf(typeof(BaseWindow)) &&
                    windows[windows.Count - 2].GetType() == windows[windows.Count - 1].GetType()
                    && ((BaseWindow)windows[windows.Count - 2]).m_isModal
                    && ((BaseWindow)windows[windows.Count - 2]).WindowState != UiWindowState.Closed)
                {
                    Close();
                    return;
                }
                else
                {
                    int dCount = windows.Count;

                    // The newest window in Application.Current.Windows is the one whose owner is
                    // set below.
                    Window win = windows[dCount - 1];

                    if (this.IsAutoSetOwner)
                    {
                        // 倒数第二个打开的窗体为父窗体,判断其是否已经关闭
                        if (windows.Count >= 2)
                        {
                            // Searches back from the second-newest window for the first visible
                            // candidate. A candidate is either a modal BaseWindow that has no
                            // owner, is owned by a window of the main window's type, or is owned
                            // by another modal BaseWindow; or a non-BaseWindow of the main
                            // window's exact type. The match becomes the owner and stops receiving
                            // hit tests until the owned window closes; if nothing matches, the
                            // owner stays unset.
                            for (int i = dCount - 2; i >= 0; i--)
                            {
                                if (windows[i].Visibility == Visibility.Visible)
                                {
                                    if (windows[i] is BaseWindow)
                                    {
                                        if (((BaseWindow)windows[i]).m_isModal &&
                                            (windows[i].Owner == null || (windows[i].Owner.GetType() == Application.Current.MainWindow.GetType() || (windows[i].Owner is BaseWindow && ((BaseWindow)windows[i].Owner).m_isModal))))
                                        {
                                            win.Owner = windows[i];
                                            win.Owner.IsHitTestVisible = false;

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (windows[i].GetType() == Application.Current.MainWindow.GetType())
                                        {
                                            win.Owner = windows[i];
                                            win.Owner.IsHitTestVisible = false;

                                            break;
                                        }
                                    }
                                }
                            }//end for loop
                        }//end if windows.count >=2
                    }//end if is auto set owner
                    else
                    {
                        if (this.Owner != null)
                        {
                            win = this.Owner;
                        }
                    }

                    // A single hook is shared by all instances. It is installed on the first modal
                    // show while the static handle is zero, and removed in OnUiWindowStateChanged.
                    // The lambda captures the window that installed it.
                    if (s_flashHookHandle == IntPtr.Zero)
                    {
                        s_myMouseProc = new MouseProc((int nCode, WindowsMessageId wParam, ref MOUSEHOOKSTRUCT lParam) =>
                        {
                            // Once the installing window is Closed, the hook returns zero without
                            // calling the next hook.
                            if (this.WindowState == UiWindowState.Closed)
                            {
                                return IntPtr.Zero;
                            }

                            bool bFind = false;
                            WindowCollection wnds = Application.Current.Windows;
                            // With only one window there is nothing to guard, so the event is
                            // passed on.
                            if (wnds != null && wnds.Count > 1)
                            {
                                // The newest window is treated as the active dialog. If its handle
                                // is not a live window, the event is passed on untouched.
                                var topRootWindow = wnds[wnds.Count - 1];

                                IntPtr topWindowHandle = new WindowInteropHelper(topRootWindow).Handle;
                                if (!IsWindow(topWindowHandle))
                                {
                                    return WelneTro.WindowsAPI.WindowsFunction.CallNextHookEx(IntPtr.Zero, nCode, (IntPtr)(int)wParam, ref lParam);
                                }

                                // Marks the event as aimed at a guarded window when its target
                                // handle belongs to a modal BaseWindow or to the main window.
                                foreach (Window current in wnds)
                                {
                                    bool bModal2 = false;
                                    if (current is BaseWindow)
                                    {
                                        BaseWindow baseCurrent = current as BaseWindow;
                                        if (baseCurrent != null)
                                        {
                                            bModal2 = baseCurrent.m_isModal;
                                        }
                                    }

                                    if (lParam.hwnd == new WindowInteropHelper(current).Handle)
                                    {
                                        if (bModal2 || current == Application.Current.MainWindow)
                                        {
                                            bFind = true;
                                            break;
                                        }
                                    }
                                }

                                // Acts only on guarded windows other than the newest one, and only
                                // when nCode is non-negative, as the Win32 hook rules require
                                // before a hook may process a message.
                                if (bFind && lParam.hwnd != topWindowHandle && nCode >= 0)
                                {
                                    // When the installing window is modal, mouse moves over a
                                    // covered window are swallowed: a button-up is posted to that
                                    // window, and the hook returns 1 so the move is not delivered.
                                    if (wParam == WelneTro.WindowsAPI.WindowsMessageId.MouseMove)
                                    {
                                        if (this.m_isModal)
                                        {
                                            // Packs the point with y in the high word and x in the
                                            // low word: x 100 and y 50 give 50 * 65536 + 100 =
                                            // 3276900.
                                            IntPtr lParm2 = (IntPtr)((lParam.pt.y << 16) | lParam.pt.x);

                                            if (WelneTro.WindowsAPI.WindowsFunction.PostMessage(lParam.hwnd,
                              (uint)WelneTro.WindowsAPI.WindowsMessageId.LButtonUp, IntPtr.Zero, lParm2) == 0)
                                            {
                                                WelneTro.WindowsAPI.WindowsFunction.GetLastError();
                                            }

                                            return (IntPtr)1;
                                        }
                                    }
                                    else if (wParam == WelneTro.WindowsAPI.WindowsMessageId.LButtonDown)
                                    {
                                        // A click on a covered window beeps and flashes the newest
                                        // window's caption and taskbar button five times at 100 ms
                                        // intervals. The click itself is still passed to the next
                                        // hook.
                                        FLASHWINFO myFlashInfo = new FLASHWINFO();
                                        myFlashInfo.SetSize();
                                        myFlashInfo.dwFlags = FlashWindowFlag.ALL;
                                        myFlashInfo.dwTimeout = 100;
                                        myFlashInfo.uCount = (uint)5;
                                        myFlashInfo.hwnd = topWindowHandle;
                                        //播放声音
                                        WindowsFunction.MessageBeep(0xFFFFFFFF);
                                        WindowsFunction.FlashWindowEx(ref myFlashInfo);

                                        // Also plays the flashPopuDialog storyboard on the
                                        // HeaderArea part of the newest window's template, when
                                        // both the storyboard and that part exist.
                                        Storyboard storyboard = StyleManager.GetStoryboard("flashPopuDialog") as Storyboard;

                                        if (topRootWindow.Template != null)
                                        {
                                            FrameworkElement element = topRootWindow.Template.FindName("HeaderArea", topRootWindow) as FrameworkElement;
                                            if (storyboard != null && element != null)
                                            {
                                                storyboard.Begin(element);
                                            }
                                        }
                                    }
                                }
                            }

                            // Every path that does not swallow the event or return early passes it
                            // on.
                            return WelneTro.WindowsAPI.WindowsFunction.CallNextHookEx(IntPtr.Zero, nCode, (IntPtr)(int)wParam, ref lParam);
                        });

                        // WH_MOUSE with a null module and the current thread id hooks only the
                        // mouse messages of this UI thread.
                        s_flashHookHandle = WelneTro.WindowsAPI.WindowsFunction.SetWindowsHookEx(
                            WelneTro.WindowsAPI.HookTypeId.WH_MOUSE,
                            s_myMouseProc,
                            IntPtr.Zero,
                            WelneTro.WindowsAPI.WindowsFunction.GetCurrentThreadId());
                    }
                }
            }

            // Each shown window re-enables hit testing on its owner when it closes, undoing the
            // owner search above; this also runs for non-modal windows whose owner was set by the
            // caller.
            Closed += (sender, e) =>
            {
                BaseWindow baseWindow = sender as BaseWindow;
                if (baseWindow != null && baseWindow.Owner != null)
                {
                    baseWindow.Owner.IsHitTestVisible = true;
                }
            };

            // Captures isModal, so the close cleanup knows how this window was shown.
            this.WindowStateChanged += (sender, e) => this.OnUiWindowStateChanged(e, isModal);
            if (WindowStateChanged != null)
            {
                this.WindowStateChanged += WindowStateChanged;
            }

            // A window whose state is already Closed is not shown by either branch.
            if (isModalWindow)
            {
                if (this.WindowState != UiWindowState.Closed)
                {
                    base.ShowDialog();
                }
            }
            else
            {
                if (this.WindowState != UiWindowState.Closed)
                {
                    base.Show();
                }
            }
        }

        /// <summary>
        /// Acts only on the transition to Closed. For a modal window it scans back from the newest
        /// window. It skips closed BaseWindows, non-modal BaseWindows and this window itself.
        /// Another open modal BaseWindow ends the scan and leaves everything in place. Reaching the
        /// main window, when that window is not a BaseWindow, re-enables its hit testing and
        /// removes the shared hook. After the scan, the first window in the list is activated if it
        /// is not active.
        /// </summary>
        private void OnUiWindowStateChanged(UiWindowStateChangedEventArgs e, bool isModal)
        {
            if (e.NewWindowState == UiWindowState.Closed)
            {
                if (isModal)
                {
                    if (Application.Current == null)
                    {
                        return;
                    }
                    WindowCollection wnds = Application.Current.Windows;
                    BaseWindow bwindow = null;
                    if (wnds != null)
                    {
                        for (int i = wnds.Count - 1; i >= 0; i--)
                        {
                            bwindow = wnds[i] as BaseWindow;
                            if (bwindow != null)
                            {
                                if (bwindow.WindowState == UiWindowState.Closed || bwindow == this || !bwindow.m_isModal)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Only the main window ends the scan in this branch; other plain
                                // windows are passed over.
                                if (wnds[i] == Application.Current.MainWindow)
                                {
                                    Application.Current.MainWindow.IsHitTestVisible = true;
                                    if (s_flashHookHandle != IntPtr.Zero)
                                    {
                                        WelneTro.WindowsAPI.WindowsFunction.UnhookWindowsHookEx(s_flashHookHandle);
                                        s_flashHookHandle = IntPtr.Zero;
                                        s_myMouseProc = null;
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    //如果打开的弹出对话框都关闭了，则Activite 主窗体
                    if (wnds.Count > 0 && !wnds[0].IsActive)
                    {
                        wnds[0].Activate();
                    }
                }

                // Owner activation is queued on the dispatcher, so it runs after the current close
                // processing returns; this happens for modal and non-modal windows alike.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (this.Owner != null && !this.Owner.IsActive)
                    {
                        this.Owner.Activate();
                    }
                }));
            }
        }

        /// <summary>
        /// Shows the window as a modal popup.
        /// </summary>
        /// <param name="isShowTask">把窗口拉伸到全屏</param>
        public virtual void ShowDialog(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null, bool IsModalWindow = false, bool isShowTask = false)
        {
            // isShowTask sizes the window to the primary screen's work area, which leaves out the
            // taskbar, and places it at the origin before it is shown.
            if (isShowTask)
            {
                this.Height = System.Windows.SystemParameters.WorkArea.Height;
                this.Width = System.Windows.SystemParameters.WorkArea.Width;
                this.Left = 0;
                this.Top = 0;
            }

            // Always shown as logically modal; IsModalWindow only decides whether the call blocks.
            ShowContent(WindowStateChanged, true, IsModalWindow);
        }

        /// <summary>
        /// Shows the window without making it modal.
        /// </summary>
        public void Show(EventHandler<UiWindowStateChangedEventArgs> WindowStateChanged = null)
        {
            // No duplicate check, owner search or hook; the window is shown without blocking.
            ShowContent(WindowStateChanged, false, false);
        }

        #endregion

        #region Load Style

        /// <summary>
        /// Skipped in the designer. At run time, the DefaultBaseWindow style from StyleManager
        /// replaces any Style set before Loaded, including one set in XAML.
        /// </summary>
        protected virtual void LoadResources()
        {
            // 设计状态下不加载背景资源
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Style = StyleManager.GetStyle("DefaultBaseWindow");
            }
        }
        #endregion

        #region IsFullScreen

        /// <summary>
        /// Does something only on a real change. Entering saves the caption and m_TopWindow's
        /// placement, then turns that window into a topmost, borderless, non-resizable rectangle
        /// over the screen. Leaving writes the saved values back. With m_TopWindow null, only the
        /// flag changes.
        /// </summary>
        private bool IsFullScreen
        {
            get
            {
                return this.m_IsFullScreen;
            }
            set
            {
                if (this.m_IsFullScreen != value)
                {
                    if (m_TopWindow != null)
                    {
                        if (value)
                        {
                            m_captionVisibility = this.CaptionVisibility;

                            // The caption is collapsed before its height is zeroed; otherwise
                            // CaptionHeight_Coerce would raise 0 back to 30 on a loaded window.
                            this.CaptionVisibility = System.Windows.Visibility.Collapsed;

                            m_dOldHeight = this.CaptionHeight;
                            this.CaptionHeight = 0;

                            m_WindowState = m_TopWindow.WindowState;
                            m_Stytle = m_TopWindow.WindowStyle;
                            m_ResizeMode = m_TopWindow.ResizeMode;
                            m_WindowRect = new Rect(m_TopWindow.Left,
                                m_TopWindow.Top,
                                m_TopWindow.Width,
                                m_TopWindow.Height);

                            // Normal is set first because a maximized window does not take on the
                            // Left, Top, Width and Height set below.
                            m_TopWindow.WindowState = System.Windows.WindowState.Normal;

                            m_TopWindow.WindowStyle = WindowStyle.None;
                            m_TopWindow.ResizeMode = ResizeMode.NoResize;
                            m_TopWindow.Topmost = true;
                            //尽量遮屏，掩盖即可，无需确认边框准确位置
                            m_TopWindow.Left = -2;
                            m_TopWindow.Top = -2;
                            // Overhangs each edge by 2 units: at 1920 by 1080, the window spans -2
                            // to 1922 across and -2 to 1082 down.
                            m_TopWindow.Width = SystemParameters.PrimaryScreenWidth + 4;
                            m_TopWindow.Height = SystemParameters.PrimaryScreenHeight + 4;
                        }
                        else
                        {
                            // Restores the saved WPF state first and the bounds after it. Topmost
                            // is always cleared, whatever it was before.
                            m_TopWindow.WindowState = m_WindowState;
                            m_TopWindow.WindowStyle = m_Stytle;
                            m_TopWindow.ResizeMode = m_ResizeMode;
                            m_TopWindow.Topmost = false;
                            m_TopWindow.Left = m_WindowRect.Left;
                            m_TopWindow.Top = m_WindowRect.Top;
                            m_TopWindow.Width = m_WindowRect.Width;
                            m_TopWindow.Height = m_WindowRect.Height;

                            // Visibility is restored before height, so on a loaded window with a
                            // visible caption the coercion lifts the saved height to at least 30.
                            this.CaptionVisibility = m_captionVisibility;
                            this.CaptionHeight = m_dOldHeight;
                        }
                    }
                    this.m_IsFullScreen = value;
                }
            }
        }
        #endregion

        #region DialogResult Area

        /// <summary>
        /// Shadows Window.DialogResult with this library's DialogResult type, default Cancel.
        /// Setting it hides the window, stores the value, moves the state to Closed so the
        /// WindowStateChanged subscribers and the modal cleanup run, and then closes the window.
        /// Reading it after a blocking ShowDialog returns the stored value.
        /// </summary>
        public DialogResult DialogResult
        {
            get
            {
                return m_dialogResult;
            }
            set
            {
                // Hiding first takes the window out of view before the state-change subscribers
                // run.
                this.Hide();
                m_dialogResult = value;
                WindowState = UiWindowState.Closed;

                Close();
            }
        }
        #region Data Member
        private DialogResult m_dialogResult = DialogResult.Cancel;
        #endregion
        #endregion

        #region WindowState Area

        /// <summary>
        /// Gets or sets the state of the window.
        /// </summary>
        /// <value>
        /// The state of the window.
        /// </value>
        public UiWindowState WindowState
        {
            // Shadows Window.WindowState with UiWindowState. Equal values are ignored. Values
            // other than Closed are cast by number onto the WPF state, so those members must keep
            // the same numbers as System.Windows.WindowState. Closed only updates the field and
            // raises WindowStateChanged.
            get
            {
                return m_windowState;
            }

            set
            {
                if (m_windowState != value)
                {
                    if (value != UiWindowState.Closed)
                    {
                        base.WindowState = (WindowState)value;
                    }

                    m_windowState = value;
                    UiWindowStateChangedEventArgs e = new UiWindowStateChangedEventArgs(value, m_windowState);
                    // Subscribers already see m_windowState set to the new value.
                    OnWindowStateChanged(e);
                }
            }
        }
        #endregion

        #region CCBaseWindow  variables
        /// <summary>
        /// Caption height saved when full screen starts and put back when it ends.
        /// </summary>
        private double m_dOldHeight;
        private WindowBehaviorHelper m_WindowBehaviorHelper;
        private bool m_IsRememberInfo;
        #endregion
        #region CCBaseWindow  Properties
        /// <summary>
        /// Plain CLR property backed by a field, with no change notification.
        /// </summary>
        public bool IsRememberInfo { get { return m_IsRememberInfo; } set { m_IsRememberInfo = value; } }
        #endregion

        #region INotifyPropertyChanged Area

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

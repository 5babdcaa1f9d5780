/*
 * Shows a help entry as a title, a parenthesised description and an image, and plays a timed
 * entrance animation followed by a fade-in of an optional arrow that points to the next entry. The
 * caller first hands in a HelpInfo value and optionally a HelpLine through the two setters. When
 * the control loads, it locates its named child elements and copies the HelpInfo strings into
 * them. It then hides itself until ShowItem builds and starts one storyboard for the item, its
 * image, its title and the arrow. When that storyboard ends, the stored completion handler
 * receives this item.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace WelneTro.HelpManager
{
    /// <summary>
    /// HelpItem.xaml 的交互逻辑
    /// </summary>
    public partial class HelpItem: UserControl
    {
        /// <summary>
        /// The subscriber is set only through ShowItem's handler argument and is raised from
        /// sb_Completed.
        /// </summary>
        private event EventHandler<ShowCompleEventArgs> ShowCompleted;
        /// <summary>
        /// Keeps the last path that loaded without error, so a failed assignment to ImagePath
        /// leaves the previous value readable.
        /// </summary>
        private string m_strImagePath = string.Empty;
        /// <summary>
        /// Arrow whose opacity ShowItem animates last. When it is null, the arrow step is left out
        /// and the storyboard ends earlier.
        /// </summary>
        private HelpLine m_NextLine;
        private TextBlock m_TxtTitle;
        private TextBlock m_TxtDescribe;
        /// <summary>
        /// Border whose OpacityMask takes the loaded bitmap, so the border's own fill shows through
        /// in the shape of the image's opaque pixels.
        /// </summary>
        private Border m_Image;
        /// <summary>
        /// Copied by value from SetHelpInfo and read only in HelpItem_Loaded. A struct that was
        /// never set has null strings, which HelpItem_Loaded still passes on.
        /// </summary>
        private HelpInfo m_HelpInfo;
        /// <summary>
        /// Child elements are looked up only once the control has loaded, so the text properties
        /// and ShowItem are no-ops until then.
        /// </summary>
        public HelpItem()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(HelpItem_Loaded);
        }
        /// <summary>
        /// Must be called before ShowItem for the arrow to take part. HelpLine starts at opacity 0,
        /// so an arrow that is never linked stays hidden.
        /// </summary>
        public void SetNextLine(HelpLine helpLine)
        {
            m_NextLine = helpLine;
        }
        /// <summary>
        /// Must be called before the Loaded event fires, because that is the only place the fields
        /// are copied into the visible elements. A later call has no effect until the control loads
        /// again.
        /// </summary>
        public void SetHelpInfo(HelpInfo info)
        {
            m_HelpInfo = info;
        }

        private string helpXmlPath;
        public string HelpXmlPath
        {
            get { return helpXmlPath; }
            set { helpXmlPath = value; }
        }

        /// <summary>
        /// Before load, the getter returns an empty string and the setter drops the value.
        /// </summary>
        public string Title
        {
            get
            {
                if (null == m_TxtTitle)
                {
                    return "";
                }
                return m_TxtTitle.Text;
            }
            set
            {
                if (null != m_TxtTitle)
                {
                    m_TxtTitle.Text = value;
                }
            }
        }
        /// <summary>
        /// The setter wraps the value in parentheses and the getter returns the wrapped text. A
        /// round trip therefore adds a pair: setting "abc" then assigning the result back gives
        /// "((abc))".
        /// </summary>
        public string Decription
        {
            get
            {
                if (null == m_TxtDescribe)
                {
                    return "";
                }
                return m_TxtDescribe.Text;
            }
            set
            {
                if (null != m_TxtDescribe)
                {
                    m_TxtDescribe.Text = "(" + value + ")";
                }
            }
        }
        public string OpenFile
        {
            get;
            set;
        }

        /// <summary>
        /// The value must parse as an absolute URI, because no UriKind is given. Any failure,
        /// including a null value or an m_Image not yet found before load, is swallowed, and both
        /// the mask and the stored path stay as they were.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return m_strImagePath;
            }
            set
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(value);
                    image.EndInit();
                    m_Image.OpacityMask = new ImageBrush(image);
                    // Stored only after the mask is applied, so ImagePath never names an image
                    // that failed to load.
                    m_strImagePath = value;
                }
                catch
                {

                }

            }
        }
        /// <summary>
        /// Depth-first search that returns the first FrameworkElement with the given name, or null
        /// if none is found. A name-scope lookup on each node is tried before walking that node's
        /// visual children.
        /// </summary>
        private FrameworkElement GetChildByName(string name, FrameworkElement parent)
        {
            FrameworkElement control = null;
            if (null != parent)
            {
                // FindName searches the name scope that the node belongs to, so elements named in
                // XAML are usually found here without any tree walk.
                control = parent.FindName(name) as FrameworkElement;
            }
            if (null == control)
            {
                // Only children that are FrameworkElements are searched further. Other visuals
                // arrive in the recursive call as null.
                int nCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < nCount; ++i)
                {
                    control = GetChildByName(name, VisualTreeHelper.GetChild(parent, i) as FrameworkElement);
                    if (null != control)
                    {
                        break;
                    }
                }
            }
            return control;

        }

        /// <summary>
        /// Needs the control to have loaded, since it animates the title and image found there.
        /// Returns false on every path; completion is reported only through the handler and
        /// sb_Completed.
        /// </summary>
        public bool ShowItem(ShowEffect showEffect, EventHandler<ShowCompleEventArgs> ShowCompletedHandler = null)
        {
            // Before HelpItem_Loaded has run, these are null and nothing is animated or
            // registered.
            if (null == m_TxtTitle || null == m_Image)
            {
                return false;
            }
            switch (showEffect)
            {
                case ShowEffect.ShowEffect_Fadeout:
                    Storyboard sb = new Storyboard();
                    // Fades the whole item from 0 to 1 over the first 400 ms. This is the fade
                    // that ReStart prepares by setting the opacity to 0.
                    DoubleAnimation xAnimation = new DoubleAnimation();
                    xAnimation.From = 0;
                    xAnimation.To = 1;
                    xAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(400));
                    Storyboard.SetTarget(xAnimation, this);
                    Storyboard.SetTargetProperty(xAnimation, new PropertyPath(FrameworkElement.OpacityProperty));
                    long time = 0;
                    // The image slide is built only when the item sits directly in a StackPanel,
                    // and that panel's FlowDirection chooses which side the image enters from.
                    StackPanel panel = Parent as StackPanel;
                    if (null != panel)
                    {
                        ThicknessAnimationUsingKeyFrames showImageAnimation = new ThicknessAnimationUsingKeyFrames();
                        if (panel.FlowDirection == FlowDirection.LeftToRight)
                        {
                            // Key frames for left-to-right: left margin -150 at 0 ms, 5 at 300 ms
                            // and 0 at 450 ms. The image slides in, passes its place by 5 and
                            // settles. The right-to-left branch mirrors this on the right margin.
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(-150, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 300;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(5, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 150;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        }
                        else
                        {
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, -150, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 300;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 5, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 150;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        }


                        // SetTargetName resolves through the name scope of the object passed to
                        // Begin, which is this control, so the image's name is registered there
                        // first.
                        RegisterName(m_Image.Name, m_Image);
                        Storyboard.SetTargetName(showImageAnimation, m_Image.Name);
                        Storyboard.SetTargetProperty(showImageAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                        sb.Children.Add(showImageAnimation);
                    }

                    // Bottom-margin key frames for the title: held at 50 until 400 ms, when the
                    // fade-in ends, then -5 at 550 ms and 0 at 650 ms. The title moves only after
                    // the item is visible.
                    ThicknessAnimationUsingKeyFrames showTitleAnimation = new ThicknessAnimationUsingKeyFrames();
                    time = 0;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 50),
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 400;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 50),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 150;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, -5),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 100;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    RegisterName(m_TxtTitle.Name, m_TxtTitle);
                    Storyboard.SetTargetName(showTitleAnimation, m_TxtTitle.Name);
                    Storyboard.SetTargetProperty(showTitleAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                    if (null != m_NextLine)
                    {
                        // The arrow stays at opacity 0 until 800 ms and reaches 1 at 1100 ms,
                        // after the title has settled.
                        DoubleAnimationUsingKeyFrames showNextFlagAnimation = new DoubleAnimationUsingKeyFrames();
                        time = 0;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(0,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        // The storyboard lasts as long as its longest child. That is 1100 ms with
                        // an arrow, or 650 ms without one, set by the title; the image ends at 450
                        // ms and the fade at 400 ms. Completed fires at that point.
                        time += 800;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(0,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        time += 300;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(1,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        Storyboard.SetTarget(showNextFlagAnimation, m_NextLine);
                        Storyboard.SetTargetProperty(showNextFlagAnimation, new PropertyPath(FrameworkElement.OpacityProperty));
                        sb.Children.Add(showNextFlagAnimation);
                    }


                    sb.Children.Add(xAnimation);
                    sb.Children.Add(showTitleAnimation);
                    sb.Completed += new EventHandler(sb_Completed);
                    // Each call with a handler replaces the previous subscriber, so only the
                    // latest handler runs when later storyboards complete.
                    if (null != ShowCompletedHandler)
                    {
                        this.ShowCompleted = ShowCompletedHandler;
                    }
                    // Begin is called with this control as the containing object and
                    // isControllable set to true. Each call starts a new storyboard with its own
                    // Completed subscription.
                    sb.Begin(this, true);
                    break;
                default:
                    break;
            }

            // Returned even when the storyboard started, and also for any ShowEffect value other
            // than the single one handled.
            return false;
        }
        /// <summary>
        /// Same animation as ShowItem, except the handler argument is ignored. Only the handler
        /// set by the latest ShowItem call with one is notified.
        /// </summary>
        public bool ShowItemV2(ShowEffect showEffect, EventHandler<ShowCompleEventArgs> ShowCompletedHandler = null)
        {
            if (null == m_TxtTitle || null == m_Image)
            {
                return false;
            }
            switch (showEffect)
            {
                case ShowEffect.ShowEffect_Fadeout:
                    Storyboard sb = new Storyboard();
                    DoubleAnimation xAnimation = new DoubleAnimation();
                    xAnimation.From = 0;
                    xAnimation.To = 1;
                    xAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(400));
                    Storyboard.SetTarget(xAnimation, this);
                    Storyboard.SetTargetProperty(xAnimation, new PropertyPath(FrameworkElement.OpacityProperty));
                    long time = 0;
                    StackPanel panel = Parent as StackPanel;
                    if (null != panel)
                    {
                        ThicknessAnimationUsingKeyFrames showImageAnimation = new ThicknessAnimationUsingKeyFrames();
                        if (panel.FlowDirection == FlowDirection.LeftToRight)
                        {
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(-150, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 300;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(5, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 150;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        }
                        else
                        {
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, -150, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 300;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 5, 0),
                                    KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                            time += 150;
                            showImageAnimation.KeyFrames.Add(
                                new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        }


                        RegisterName(m_Image.Name, m_Image);
                        Storyboard.SetTargetName(showImageAnimation, m_Image.Name);
                        Storyboard.SetTargetProperty(showImageAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                        sb.Children.Add(showImageAnimation);
                    }

                    ThicknessAnimationUsingKeyFrames showTitleAnimation = new ThicknessAnimationUsingKeyFrames();
                    time = 0;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 50),
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 400;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 50),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 150;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, -5),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    time += 100;
                    showTitleAnimation.KeyFrames.Add(
                        new LinearThicknessKeyFrame(new Thickness(0, 0, 0, 0),
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                    RegisterName(m_TxtTitle.Name, m_TxtTitle);
                    Storyboard.SetTargetName(showTitleAnimation, m_TxtTitle.Name);
                    Storyboard.SetTargetProperty(showTitleAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                    if (null != m_NextLine)
                    {
                        DoubleAnimationUsingKeyFrames showNextFlagAnimation = new DoubleAnimationUsingKeyFrames();
                        time = 0;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(0,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        time += 800;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(0,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        time += 300;
                        showNextFlagAnimation.KeyFrames.Add(
                            new LinearDoubleKeyFrame(1,
                            KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time))));
                        Storyboard.SetTarget(showNextFlagAnimation, m_NextLine);
                        Storyboard.SetTargetProperty(showNextFlagAnimation, new PropertyPath(FrameworkElement.OpacityProperty));
                        sb.Children.Add(showNextFlagAnimation);
                    }


                    sb.Children.Add(xAnimation);
                    sb.Children.Add(showTitleAnimation);
                    sb.Completed += new EventHandler(sb_Completed);
                    sb.Begin(this, true);
                    break;
                default:
                    break;
            }

            return false;
        }
        /// <summary>
        /// Hides the item so that the storyboard's opacity animation from 0 to 1 is the first thing
        /// shown.
        /// </summary>
        private void ReStart()
        {
            Opacity = 0;
        }
        /// <summary>
        /// Loaded can fire again when the control re-enters the tree. Each time, this handler
        /// reloads the fields from the stored HelpInfo and hides the item again.
        /// </summary>
        void HelpItem_Loaded(object sender, RoutedEventArgs e)
        {
            m_TxtTitle = GetChildByName("mTxtTitle", this) as TextBlock;
            m_Image = GetChildByName("mImage", this) as Border;
            m_TxtDescribe = GetChildByName("mTxtDescribe", this) as TextBlock;
            // Needs a TextBlock named mTxtDescribe in the content, because it is used here without
            // a null check. The description always reads left to right, even when an ancestor sets
            // the opposite direction.
            m_TxtDescribe.FlowDirection = FlowDirection.LeftToRight;
            OpenFile = m_HelpInfo.m_strOpenFile;
            Decription = m_HelpInfo.m_strDescribe;
            // For a HelpInfo that was never set, this path is null. The ImagePath setter then
            // swallows the failure and shows no image.
            ImagePath = m_HelpInfo.m_strImagePath;
            Title = m_HelpInfo.m_strTitle;
            ReStart();
        }

        /// <summary>
        /// Runs for the storyboard from either show method and reports this item, not the
        /// storyboard, to the subscriber.
        /// </summary>
        void sb_Completed(object sender, EventArgs e)
        {
            // The field is copied into a local before the null check, so the check and the call
            // use the same delegate.
            EventHandler<ShowCompleEventArgs> handler = this.ShowCompleted;
            if (null != handler)
                handler(this, new ShowCompleEventArgs(this));
        }
    }

    /// <summary>
    /// Arrow image that links one help item to the next. It starts invisible, and HelpItem's
    /// storyboard fades it in.
    /// </summary>
    public class HelpLine : System.Windows.Controls.Image
    {
        private Direction m_direction;
        /// <summary>
        /// These are read only in the constructor, so changing them affects only arrows created
        /// afterwards.
        /// </summary>
        public static double DefaultWidth { get; set; }
        public static double DefaultHeight { get; set; }
        static HelpLine()
        {
            DefaultWidth = 50;
            DefaultHeight = 50;
        }
        public HelpLine():base()
        {
            Opacity = 0;
            MaxWidth = DefaultWidth;
            MaxHeight = DefaultHeight;
            // m_direction starts at None, so assigning Right differs from it and makes the setter
            // load the right-arrow image during construction.
            ArrowsDirection = Direction.Right;
        }
        public Direction ArrowsDirection
        {
            get
            {
                return m_direction;
            }
            set
            {
                // Assigning the current direction again does nothing, so the image is not
                // reloaded.
                if (value != m_direction)
                {
                    string image_url = string.Empty;

                    // Each named direction maps to an arrow file, given as a relative URI. None
                    // matches no case, so no file name is chosen.
                    switch (value)
                    {
                        case Direction.Left:
                            image_url = "Arrows_Left.png";
                            break;
                        case Direction.Right:
                            image_url = "Arrows_Right.png";
                            break;
                        case Direction.Bottom:
                            image_url = "Arrows_Bottom.png";
                            break;
                        default:
                            break;
                    }
                    try
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(image_url, UriKind.Relative);
                        image.EndInit();
                        Source = image;
                        // Set only after the image is assigned. If loading throws, the exception
                        // is swallowed and ArrowsDirection keeps reporting the arrow still on
                        // screen.
                        m_direction = value;
                    }
                    catch
                    {

                    }
                }
            }
        }
        public enum Direction
        {
            None,
            Left,
            Right,
            Bottom
        }

    }



    /// <summary>
    /// Plain carrier of the four strings that HelpItem_Loaded copies into the control. Because it
    /// is a struct, SetHelpInfo stores a copy, and later edits to the caller's value are not seen.
    /// </summary>
    public struct HelpInfo
    {
        public string m_strImagePath;
        public string m_strDescribe;
        public string m_strOpenFile;
        public string m_strTitle;
    };


    /// <summary>
    /// ShowItem and ShowItemV2 animate only this member. Any other value reaches their default
    /// branch, which starts nothing.
    /// </summary>
    public enum ShowEffect
    {
        ShowEffect_Fadeout = 0
    }
}

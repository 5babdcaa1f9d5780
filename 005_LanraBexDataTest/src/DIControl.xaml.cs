/*
 * A WPF user control that shows one digital input as a switch picture, either DI1.png or DI0.png
 * from the Image/Switch folder under the application base directory. When DIValue changes, its
 * callback passes the value through ValueConvert, which inverts it if the control was built with
 * isRebel set, and stores the chosen bitmap in DIImage. A dependency-property callback only runs
 * when the value really changes, so the constructors set the picture themselves. This way a
 * control whose DIValue never changes still shows one. PortNum and Index are stored, but nothing
 * in this class reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace LanraBex.DataTest
{
    /// <summary>
    /// DIControl.xaml 的交互逻辑
    /// </summary>
    public partial class DIControl : UserControl
    {
        /// <summary>
        /// 端口号
        /// </summary>
        public static readonly DependencyProperty PortNumProperty =
              DependencyProperty.Register("PortNum", typeof(int), typeof(DIControl),
              new UIPropertyMetadata(0));

        /// <summary>
        /// 端口号
        /// </summary>
        public int PortNum
        {
            get { return (int)GetValue(PortNumProperty); }
            set { SetValue(PortNumProperty, value); }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public static readonly DependencyProperty IndexProperty =
              DependencyProperty.Register("Index", typeof(int), typeof(DIControl),
              new UIPropertyMetadata(1));

        /// <summary>
        /// 序号
        /// </summary>
        public int Index
        {
            get { return (int)GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
        }

        /// <summary>
        /// DIvalue
        /// </summary>
        public static readonly DependencyProperty DIValueProperty =
              DependencyProperty.Register("DIValue", typeof(bool), typeof(DIControl),
              new UIPropertyMetadata(false, 
                  (obj, args) =>
                  {
                      // The as-cast gives null for any object that is not a DIControl, and that
                      // case is ignored.
                      DIControl ctrl = obj as DIControl;
                      if (ctrl != null)
                      {
                          string fileName = "DI0.png";
                          // For example, DIValue true with m_IsRebel false gives DI1.png, and
                          // DIValue true with m_IsRebel true gives DI0.png.
                          if (ValueConvert(ctrl.DIValue, ctrl.m_IsRebel))
                          {
                              fileName = "DI1.png";
                          }
                          else
                          {
                              fileName = "DI0.png";
                          }
                          // Combining from AppDomain.CurrentDomain.BaseDirectory gives an absolute
                          // path, which the Uri constructor accepts as a file URI.
                          BitmapImage bmImg = new BitmapImage(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image", "Switch", fileName)));
                          ctrl.DIImage = bmImg;
                      }
                  }));

        /// <summary>
        /// DIValue
        /// </summary>
        public bool DIValue
        {
            get { return (bool)GetValue(DIValueProperty); }
            set 
            {
                // Setting the value it already has does not run the change callback, so the
                // picture is only rebuilt on a real change.
                SetValue(DIValueProperty, value);
              
            }
        }

        /// <summary>
        /// DIImage
        /// </summary>
        public static readonly DependencyProperty DIImageProperty =
              DependencyProperty.Register("DIImage", typeof(BitmapImage), typeof(DIControl),
              new UIPropertyMetadata(null));

        /// <summary>
        /// DIImage
        /// </summary>
        public BitmapImage DIImage
        {
            get { return (BitmapImage)GetValue(DIImageProperty); }
            set { SetValue(DIImageProperty, value); }
        }

        /// <summary>
        /// When true, a true input is drawn as off and a false input as on. Only the three-argument
        /// constructor sets it, and it is private, so it cannot change from outside after
        /// construction.
        /// </summary>
        private bool m_IsRebel = false;

        /// <summary>
        /// 值转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isRebel"></param>
        /// <returns></returns>
        private static bool ValueConvert(bool value, bool isRebel)
        {
            // This works out to value XOR isRebel.
            if (isRebel)
            {
                return !value;
            }
            return value;
        }

        public DIControl()
        {
            InitializeComponent();
            // The default DIValue of false never triggers the change callback, so the off picture
            // is set here directly.
            string fileName = "DI0.png";
            BitmapImage bmImg = new BitmapImage(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image", "Switch", fileName)));
            this.DIImage = bmImg;
        }

        public DIControl(int portNum, int index)
            : this()
        {
            this.Index = index;
            this.PortNum = portNum;
        }

        public DIControl(int portNum, int index, bool isRebel)
            : this(portNum, index)
        {
            // This is set after the chained constructors have run, so the image already set
            // is chosen again here to match the inversion.
            this.m_IsRebel = isRebel;
            // With DIValue still at its default of false and isRebel true, this picks DI1.png.
            string fileName = ValueConvert(this.DIValue, this.m_IsRebel) ? "DI1.png" : "DI0.png";
            this.DIImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image", "Switch", fileName)));
        }

    }
}

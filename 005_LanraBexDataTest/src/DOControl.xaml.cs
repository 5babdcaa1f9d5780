/*
 * Shows one switch output as an image button and toggles it over a socket connection. Each
 * instance holds a connection id, a port number and an inversion flag, while DOValue holds the raw
 * value read from the device. Every change to DOValue runs a callback that maps the value through
 * ValueConvert to a display state and loads off.png, on.png or unknown.png from the Image/Switch
 * folder under the application base directory. A click flips the display state, writes the
 * matching device value through SocketAPI, then reads the port back so that DOValue, and with it
 * the image, follows what the device reports.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using LanraBex.Message;
using SocketLib;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.DataTest
{
    /// <summary>
    /// DOControl.xaml 的交互逻辑
    /// </summary>
    public partial class DOControl : UserControl
    {
        /// <summary>
        /// Connection handle passed to every SocketAPI call; only the parameterized constructors
        /// set it, so a control built with the parameterless constructor uses 0.
        /// </summary>
        private int m_CurrentConntedId;
        /// <summary>
        /// When true, the device's 0 and 1 are swapped for display and swapped back before writing,
        /// so device 0 shows as on.
        /// </summary>
        private bool m_IsRebel;

        public DOControl()
        {
            InitializeComponent();
            // The DOValue default of 3 does not raise the change callback, so the starting unknown
            // image has to be loaded here.
            string _fileName = "unknown.png";
            BitmapImage _Image = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image", "Switch", _fileName)));
            this.DOImage = _Image;
        }

        public DOControl(int connectId,int portNum,int index)
            : this()
        {
            this.Index = index;
            this.PortNum = portNum;
            this.m_CurrentConntedId = connectId;
        }

        /// <summary>
        /// DOValue is not assigned here, so the image stays unknown until the owner first sets
        /// DOValue.
        /// </summary>
        public DOControl(int connectId, int portNum, int index,bool isRebel)
            : this(connectId, portNum, index)
        {
            this.m_IsRebel = isRebel;
        }

        public int PortNum
        {
            set
            {
                SetValue(PortNumProperty, value);
            }
            get
            {
                return (int)GetValue(PortNumProperty);
            }
        }

        public int Index
        {
            get
            {
                return (int)GetValue(IndexProperty);
            }
            set
            {
                SetValue(IndexProperty, value);
            }
        }

        public int DOValue
        {
            set
            {
                SetValue(DOValueProperty, value);
            }
            get
            {
                return (int)GetValue(DOValueProperty);
            }
        }

        public BitmapImage DOImage
        {
            set { SetValue(DOImageProperty, value); }
            get { return (BitmapImage)GetValue(DOImageProperty); }
        }

        public static readonly DependencyProperty PortNumProperty =
            DependencyProperty.Register("PortNum", typeof(int), typeof(DOControl), new UIPropertyMetadata(0));

        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.Register("Index", typeof(int), typeof(DOControl), new UIPropertyMetadata(1));

        /// <summary>
        /// The callback runs only when the value actually changes, so a read-back equal to the
        /// current value does not reload the image.
        /// </summary>
        public static readonly DependencyProperty DOValueProperty =
            DependencyProperty.Register("DOValue", typeof(int), typeof(DOControl), new UIPropertyMetadata(3, (obj, args) =>
            {

                DOControl _CurrentDOControl = obj as DOControl;
                if (_CurrentDOControl != null)
                {
                    string _fileName = "unknown.png";
                    // DOValue holds the device value; it is converted here to the display state.
                    switch (ValueConvert(_CurrentDOControl.DOValue, _CurrentDOControl.m_IsRebel))
                    {
                        // Display states other than 0 and 1, such as the default 3, keep
                        // unknown.png.
                        case 0:
                            _fileName = "off.png";
                            break;
                        case 1:
                            _fileName = "on.png";
                            break;
                    }
                    BitmapImage _Image = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image", "Switch", _fileName)));
                    _CurrentDOControl.DOImage = _Image;
                }
            }));

        public static readonly DependencyProperty DOImageProperty =
            DependencyProperty.Register("DOImage", typeof(BitmapImage), typeof(DOControl), new UIPropertyMetadata(null)); 

        /// <summary>
        /// Swaps 0 and 1 when isRebel is set and passes every other value through unchanged, so it
        /// is its own inverse: it turns device values into display states and display states back
        /// into device values. Example with isRebel true: 0 gives 1, 1 gives 0, 3 stays 3.
        /// </summary>
        private static int ValueConvert(int value,bool isRebel)
        {
            switch (value)
            {
                case 0:
                    return isRebel ? 1 : 0;
                case 1:
                    return isRebel ? 0 : 1;
                default:
                    return value;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int _nextValue = 0;
            // Only a display state of exactly 1 turns off; 0 or an unknown state such as 3 turns
            // on.
            if (ValueConvert(DOValue,m_IsRebel) == 1)
            {
                _nextValue = 0;
            }
            else
            {
                _nextValue = 1;
            }
            // The display state is converted back to a device value before sending. Example with
            // isRebel true: DOValue 1 shows as 0, the next state is 1, and ValueConvert(1, true)
            // sends 0.
            bool isSuccess = SocketAPI.SetSwitchValue(m_CurrentConntedId, PortNum, ValueConvert(_nextValue, m_IsRebel));
            if (isSuccess)
            {
                // The port is read back rather than trusting _nextValue, so the image shows what
                // the device reports after the write.
                int _value = SocketAPI.GetSwitchValue(m_CurrentConntedId, PortNum);
                this.DOValue = _value;
            }
            else
            {
                // On failure DOValue is left unchanged, so the image keeps its previous state.
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("NetTestControl.ControlFail", typeof(NetTestControl)));
            }
        }

    }
}

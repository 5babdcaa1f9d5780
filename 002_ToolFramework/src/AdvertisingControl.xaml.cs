/*
 * Shows a horizontally scrolling strip of advertised products, loaded from an encrypted data file
 * next to the executable, and opens a product's web page when it is chosen. The constructor loads
 * the items, hooks the mouse wheel and creates a two-second timer. The timer starts only once the
 * list has loaded and its ScrollViewer part named _scroll has been looked up. Wheel turns, the
 * forward and back buttons and timer ticks all end in HorizontalScroll, which moves that
 * ScrollViewer by one product width. Auto-scrolling bounces between the two ends, pauses while the
 * mouse is over the list and resumes when it leaves.
 */
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Shapes;
using System.Linq;
using WelneTro.Utility.MultiLanguage;
using WelneTro;


namespace Tool.Framework
{
    /// <summary>
    /// AdvertisingControl.xaml 的交互逻辑
    /// </summary>
    public partial class AdvertisingControl : UserControl
    {
        #region Property

        /// <summary>
        /// Item whose Url the logo opens. Nothing in this class assigns it, so a binding or a
        /// caller must, and clicks do nothing while it is null.
        /// </summary>
        public static readonly DependencyProperty TMallLogoProperty =
            DependencyProperty.Register("TMallLogo", typeof(ProductViewModel), typeof(AdvertisingControl),
                new UIPropertyMetadata(null));

        public ProductViewModel TMallLogo
        {
            get { return (ProductViewModel)GetValue(TMallLogoProperty); }
            set { SetValue(TMallLogoProperty, value); }
        }

        /// <summary>
        /// Left null when the data file is missing, or when loading fails before the first record
        /// completes, because LoadImages assigns only a non-empty list.
        /// </summary>
        public static readonly DependencyProperty ProductListProperty =
            DependencyProperty.Register("ProductList", typeof(ObservableCollection<ProductViewModel>), typeof(AdvertisingControl),
                new UIPropertyMetadata(null));

        public ObservableCollection<ProductViewModel> ProductList
        {
            get { return (ObservableCollection<ProductViewModel>)GetValue(ProductListProperty); }
            set { SetValue(ProductListProperty, value); }
        }
      
        #endregion

        #region Constructor

        public AdvertisingControl()
        {
            InitializeComponent();
           
            LoadImages();
            // Registered with handledEventsToo set to true, so this handler still runs after the
            // list's own scrolling has marked the wheel event handled.
            _list.AddHandler(UIElement.MouseWheelEvent,
                new MouseWheelEventHandler(ListBox_MouseWheel), true);
            m_AutoScrollTimer = new System.Windows.Threading.DispatcherTimer();
            // Two seconds between auto-scroll steps; the timer is not started here but by the
            // AutoScroll setter.
            m_AutoScrollTimer.Interval = new TimeSpan(0, 0, 2);
            m_AutoScrollTimer.Tick += new EventHandler(m_AutoScrollTimer_Tick);      
        }
        /// <summary>
        /// Reads records until the stream position reaches its length. Each record is nine
        /// length-prefixed encrypted fields: three sets of name, URL and image, in that order. The
        /// read order must match the file exactly, or every later field is misread. Any exception
        /// ends the loop, and records added before it are kept.
        /// </summary>
        private void LoadImages()
        {
            string langType = WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage;
            ObservableCollection<ProductViewModel> imagesList = new ObservableCollection<ProductViewModel>();
            string dalaPath = System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, @"data.adf");
            if (System.IO.File.Exists(dalaPath))
            {
                using (System.IO.FileStream br = File.Open(dalaPath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        while (br.Length != br.Position)
                        {
                            ProductViewModel item = new ProductViewModel();
                            item.Name = ToString(ReadBytes(br));
                            item.Url = ToString(ReadBytes(br));
                            item.Image = ToImage(ReadBytes(br));

                            item.Name1 = ToString(ReadBytes(br));
                            item.Url1 = ToString(ReadBytes(br));
                            item.Image1 = ToImage(ReadBytes(br));

                            item.Name2 = ToString(ReadBytes(br));
                            item.Url2 = ToString(ReadBytes(br));
                            item.Image2 = ToImage(ReadBytes(br));

                            // The first set stays displayed for any other language. For zh-TW the
                            // second set, and for en-US the third set, replaces it as Name, Url
                            // and Image.
                            if (langType == "zh-TW")
                            {
                                item.Name = item.Name1;
                                item.Url = item.Url1;
                                item.Image = item.Image1;
                            }
                            else if (langType == "en-US")
                            {
                                item.Name = item.Name2;
                                item.Url = item.Url2;
                                item.Image = item.Image2; ;
                            }
                            imagesList.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        TestHelper.OutputMsg(e, true);
                    }
                }                    
            }
            else
            {
                TestHelper.OutputMsg("未找到广告数据文件！", true);
            }

            if(imagesList.Count>0)
            {
                ProductList = imagesList;
            }
            
        }
        #endregion

        #region 通用代码
        /// <summary>
        /// Reads a 4-byte length in the machine's byte order, then that many bytes, and decrypts
        /// them. A zero length, or a null stream, leaves an empty array that AESDecrypt rejects
        /// with an exception; LoadImages catches it and stops loading.
        /// </summary>
        private byte[] ReadBytes(Stream stream)
        {
            byte[] bytes = new byte[0];
            if (stream != null)
            {
                byte[] preLenBuff = new byte[4];
                stream.Read(preLenBuff, 0, preLenBuff.Length);
                int len = BitConverter.ToInt32(preLenBuff, 0);
                bytes = new byte[len];
                stream.Read(bytes, 0, bytes.Length);
            }
            bytes = AESDecrypt(bytes);
            return bytes;
        }

        /// <summary>
        /// Returns an empty string for null or empty input instead of decoding it.
        /// </summary>
        private string ToString(byte[] bytes)
        {
            string result = "";
            if (bytes != null && bytes.Length > 0)
            {
                result = Encoding.UTF8.GetString(bytes);
            }
            return result;
        }

        /// <summary>
        /// Returns null for empty input or when decoding throws; the error is logged and not
        /// rethrown.
        /// </summary>
        private BitmapImage ToImage(byte[] bytes)
        {
            BitmapImage image = null;
            try
            {
                if (bytes != null && bytes.Length > 0)
                {
                    MemoryStream ms = new MemoryStream(bytes);
                    ms.Seek(0, SeekOrigin.Begin);//注意这两句
                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(e.ToString(), true);
            }
            return image;
        }

        	// Decrypt a byte array into a byte array using a key and an IV 
		public static byte[] AESDecrypt(byte[] DecryptByte) {
            // The key is derived from this string and the salt below by PasswordDeriveBytes. The
            // file must have been encrypted with the same string, salt and IV, or decryption fails
            // with a CryptographicException that reaches the caller.
            string key = "AES_KEY_PLACEHOLDER";
			// Check arguments. 
			if (DecryptByte.Length == 0)
				throw new Exception("密文不得为空");
			if (string.IsNullOrEmpty(key))
				throw new Exception("密钥不得为空");

			// Declare the stream used to decrypt to an in memory 
			// array of bytes and the byte array to return. 
			byte[] outBytes = null;

			// Create a key from the password and salt
			byte[] IV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");
			byte[] SALT = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");

			// Create an Rijndael object 
			// with the specified key and IV.

			Rijndael alg = Rijndael.Create();

			// Ciphertext is written through a CryptoStream in write mode into a MemoryStream.
			// FlushFinalBlock processes the last block and strips padding, and only then does
			// ToArray return the plain bytes. The 32 derived bytes give a 256-bit key, used with
			// the algorithm's defaults of CBC mode and PKCS7 padding.
			try {

				//实例化一个内存流对象
				MemoryStream ms = new MemoryStream();

				//使用密钥初始化 rijndael 对象  
				PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, SALT);

				//使用生成的密钥创建解密对象。 
				ICryptoTransform ict = alg.CreateDecryptor(pdb.GetBytes(32), IV);

				//把内存流对象包装成加密流对象  
				CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);

				//把字节流解密写入加密流 
				cs.Write(DecryptByte, 0, DecryptByte.Length);

				//清空流
				cs.FlushFinalBlock();

				//获得解密后byte类型的数据
				outBytes = ms.ToArray();

				//加密流、内存流关闭、释放
				ms.Close();
				ms.Dispose();

				cs.Close();
				cs.Dispose();

			} catch (IOException) {
				// Every catch rethrows unchanged, so every failure reaches the caller; the finally
				// block still clears the algorithm object.
				throw ;
			} catch (CryptographicException) {
				throw ;
			} catch (ArgumentException) {
				throw ;
			} catch (Exception) {
				throw ;
			} finally {
				// Clear the Rijndael.
				alg.Clear();
			}

			// Return the unencrypted byte array.
			return outBytes;
        }
        #endregion

        #region Event
        /// <summary>
        /// A negative Delta (wheel down) scrolls right by one product width, and a positive Delta
        /// scrolls left, however far the wheel turned; a zero Delta does nothing. The ScrollViewer
        /// found in the visual tree is only tested for existence; the scroll itself uses
        /// m_ScrollViewer.
        /// </summary>
        private void ListBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var lb = (ItemsControl)sender;

            var scrollViewer = FindVisualChild<ScrollViewer>(lb);
            if (scrollViewer != null)
            {
                int wheelVal = e.Delta;
                if (wheelVal < 0)
                {
                    HorizontalScroll(ScrollDirection.Right);
                }
                else if (wheelVal > 0)
                {
                    HorizontalScroll(ScrollDirection.Left);
                }
            } 
        }

        /// <summary>
        /// Both edge checks return false while m_ScrollViewer is null.
        /// </summary>
        private bool IsAtLeft()
        {
            bool result = false;
            if (m_ScrollViewer != null)
            {
                result = (m_ScrollViewer.ContentHorizontalOffset == 0);
            }
            return result;
        }

        /// <summary>
        /// Uses exact equality. This holds because ScrollToHorizontalOffset limits the offset to
        /// the scrollable range, so repeated steps land exactly on 0 or ScrollableWidth.
        /// </summary>
        private bool IsAtRight()
        {
            bool result = false;
            if (m_ScrollViewer != null)
            {
                result = (m_ScrollViewer.ContentHorizontalOffset == m_ScrollViewer.ScrollableWidth);
            }
            return result;
        }

        /// <summary>
        /// True when dir points at the edge the view already touches, meaning another step that way
        /// cannot move it.
        /// </summary>
        private bool IsNeedChangeDir(ScrollDirection dir)
        {
            return (dir == ScrollDirection.Left && IsAtLeft())
                || (dir == ScrollDirection.Right && IsAtRight());
        }

        /// <summary>
        /// Steps m_ProdWidth from the current offset; the ScrollViewer limits the result to its
        /// range, so stepping left from 50 lands on 0.
        /// </summary>
        private void HorizontalScroll(ScrollDirection dir)
        {
            if (m_ScrollViewer != null)
            {
                switch (dir)
                {
                    case ScrollDirection.Right:
                        {
                            m_ScrollViewer.ScrollToHorizontalOffset(m_ScrollViewer.ContentHorizontalOffset + m_ProdWidth);
                            break;
                        }
                    case ScrollDirection.Left:
                        {
                            m_ScrollViewer.ScrollToHorizontalOffset(m_ScrollViewer.ContentHorizontalOffset - m_ProdWidth);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, visiting children in
        /// index order and testing each child before that child's own descendants. Returns null for
        /// a null start or when nothing matches; the start object itself is never tested.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj)
            where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    else
                    {
                        T childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            return null;
        }

        #region 按钮鼠标事件 响应 以及 转换到按钮滚动事件响应

        //前滚按钮
        private void btnForwards_Click(object sender, RoutedEventArgs e)
        {
            // A made-up wheel event with Delta 1 and timestamp 0, which ListBox_MouseWheel turns
            // into one step to the left.
            ListBox_MouseWheel(_list, new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, 1));
        }

        // 后滚按钮
        private void btnBackwards_Click(object sender, RoutedEventArgs e)
        {
            // Delta -1 becomes one step to the right.
            ListBox_MouseWheel(_list, new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, -1));
        }
        #endregion


        //自动
        private void _list_MouseEnter(object sender, MouseEventArgs e)
        {
            // Stops the timer while the pointer is over the list; _list_MouseLeave restarts it.
            AutoScroll = false;
        }

        //自动
        private void _list_MouseLeave(object sender, MouseEventArgs e)
        {
            AutoScroll = true;
        }
        #endregion

        #region Property
        private ScrollViewer m_ScrollViewer = null;
        /// <summary>
        /// Step size in device-independent units for every scroll: one product width.
        /// </summary>
        private int m_ProdWidth = 110;
        /// <summary>
        /// The setter acts only on a real change, starting the timer on true and stopping it on
        /// false. The field starts false, so the first true assignment in _list_Loaded starts the
        /// timer.
        /// </summary>
        public bool AutoScroll
        {
            get
            {
                return m_AutoScroll;
            }
            set
            {
                if (m_AutoScroll != value)
                {
                    m_AutoScroll = value;
                    if (m_AutoScroll)
                    {
                        m_AutoScrollTimer.Start();
                    }
                    else
                    {
                        m_AutoScrollTimer.Stop();
                    }
                }
            }
        }

        private System.Windows.Threading.DispatcherTimer m_AutoScrollTimer = null;
        private bool m_AutoScroll = false;

        /// <summary>
        /// Current auto-scroll direction, starting rightward.
        /// </summary>
        private ScrollDirection m_AutoScrollDir = ScrollDirection.Right;

        /// <summary>
        /// Scrolls first, then reverses when that step reached the edge. With ScrollableWidth 220
        /// and offset 0, two ticks reach 110 and 220. IsAtRight is then true, so the direction
        /// turns left and the strip bounces between the ends. When nothing can scroll, both edges
        /// hold, and the direction flips on every tick.
        /// </summary>
        private void m_AutoScrollTimer_Tick(object sender, EventArgs e)
        {
            HorizontalScroll(m_AutoScrollDir);
            if (IsNeedChangeDir(m_AutoScrollDir))
            {
                switch (m_AutoScrollDir)
                {
                    case ScrollDirection.Right:
                        {
                            m_AutoScrollDir = ScrollDirection.Left;
                            break;
                        }
                    case ScrollDirection.Left:
                        {
                            m_AutoScrollDir = ScrollDirection.Right;
                            break;
                        }
                }
            }
        }
        #endregion

        //listbox 加载成功
        private void _list_Loaded(object sender, RoutedEventArgs e)
        {
            // Looks up the ScrollViewer by its template name. If the template has no such part,
            // m_ScrollViewer stays null and every scroll and edge check does nothing, while the
            // timer still starts.
            object obj = _list.Template.FindName("_scroll", _list);
            this.m_ScrollViewer = obj as ScrollViewer;

            this.AutoScroll = true;
        }

        private void TMallLogo_Click(object sender, MouseButtonEventArgs e)
        {
            if (TMallLogo != null)
            {
                GoToURL(TMallLogo.Url);
            }
        }

        /// <summary>
        /// Uses only the first newly selected item, opening its Url.
        /// </summary>
        private void _list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                ProductViewModel item = e.AddedItems[0] as ProductViewModel;
                if (item != null)
                {
                    GoToURL(item.Url);
                }
            }
        }

        /// <summary>
        /// Opens the link only when it parses as an absolute http or https URI; null, relative
        /// paths and other schemes are ignored. Process.Start passes the URI to the system's
        /// default handler.
        /// </summary>
        private void GoToURL(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
    }
}

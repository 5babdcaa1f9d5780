/*
 * A popup dialog that shows the file passed to its constructor. An existing .txt file appears as
 * plain text whose font Ctrl+mouse wheel resizes. Any other file goes into a Flash control with
 * play, pause, stop and a seek slider, and falls back to a web browser control if loading throws.
 * Fields carry state between events: m_isloadFileSuccess gates the buttons, the slider and Play(),
 * m_IsPlay holds a Play() request made before loading, and m_IsKeyDown tells the wheel handler
 * whether Ctrl is down. Key and wheel handlers are attached in the constructor and removed on
 * Closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using WelneTro.FlashControl;
using WelneTro.Utility.MultiLanguage;
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// FlashPlayer 播放控件
    /// </summary>
    public partial class FlashPlayer : BasePopupDialog
    {
        /// <summary>
        /// Set only from LoadFile's return value; it stays false for text files, missing paths and
        /// loads that throw, which makes the play, pause, stop and seek handlers do nothing.
        /// </summary>
        bool m_isloadFileSuccess = false;

        bool m_IsPlay;
        /// <summary>
        /// True from a Ctrl key-down until the next key-up of any key, since the key-up handler
        /// does not check which key was released.
        /// </summary>
        bool m_IsKeyDown;

        string m_filePath = string.Empty;

        /// <summary>
        /// 初始化FlashPlayer 
        /// </summary>
        public FlashPlayer(string filePath)
        {
            InitializeComponent();

           
            // Only stored here; the file is read in FlashPlayer_Loaded, after layout has given the
            // border its size.
            m_filePath = filePath;
            this.Loaded += FlashPlayer_Loaded;
            this.Closing += FlashPlayer_Closing;         
            this.m_txtPlanText.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(m_txtPlanText_PreviewMouseWheel);
            
            // Hooked on the dialog's tunnelling key events, so Ctrl is seen whichever child has
            // keyboard focus.
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(local_PreviewKeyDown);
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(local_PreviewKeyUp);

            this.m_txtPlanText.ToolTip = MultiLanguageHelper.GetMultiLanguage("FlashPlayer.ToolTip", this);           
        }

        private void local_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.m_IsKeyDown = false;
        }

        private void local_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl
              || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                this.m_IsKeyDown = true;
            }
        }

        /// <summary>
        /// 记事本显示，可Ctrl + 鼠标滚轮调整字体大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_txtPlanText_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Without Ctrl the handler leaves the event unhandled, so the text box scrolls as
            // usual.
            if (!this.m_IsKeyDown) return;

            //向前滚动
            if (e.Delta > 0)
            {
                // The font changes by one point per wheel event within 12 to 100. For example, at
                // 100 a forward turn does nothing, and at 12 a backward turn does nothing. A Delta
                // of zero takes the shrinking branch.
                if (this.m_txtPlanText.FontSize < 100)
                {                   
                    this.m_txtPlanText.FontSize += 1;
                }               
            }
            else
            {             
                if (this.m_txtPlanText.FontSize > 12)
                {                   
                    this.m_txtPlanText.FontSize -= 1;
                }
            }
        }

        /// <summary>
        /// 播放控件关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FlashPlayer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing a freshly created delegate still works because delegates compare equal by
            // target and method, so these undo the constructor's subscriptions.
            m_txtPlanText.PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(m_txtPlanText_PreviewMouseWheel);
            this.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(local_PreviewKeyDown);
            this.PreviewKeyUp -= new System.Windows.Input.KeyEventHandler(local_PreviewKeyUp);
        }

        /// <summary>
        /// 控件加载后，显示文本/播放flsh动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FlashPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means a later Loaded event will not reload the file or subscribe
            // to progress again.
            this.Loaded -= FlashPlayer_Loaded;
           
            //判断文件类型，如果是TXT文本，则显示普通文本
            if (IsTxtFile(m_filePath))
            {
                GetFileText(m_filePath);
                m_flashControl.Visibility = Visibility.Collapsed;
                m_txtPlanText.Visibility = Visibility.Visible;
              
            }
            else
            {
                // ActualHeight and ActualWidth are valid only after layout. For example, a 600×400
                // border gives the Flash control 580×350.
                m_flashControl.Height = m_ScreenBorder.ActualHeight - 50;           
             
                this.m_flashControl.Width = m_ScreenBorder.ActualWidth - 20;
                //订阅进度条事件          
                m_flashControl.PlayOnProgressChanged += new UiFlashControl.ProgressChanges(m_flashControl_PlayOnProgressChanged);

                // When the file is missing, neither LoadFile nor the browser fallback runs, and
                // m_isloadFileSuccess stays false.
                if (System.IO.File.Exists(m_filePath))
                {
                    try
                    {
                        //加载Flash文件
                        m_isloadFileSuccess = m_flashControl.LoadFile(m_filePath);
                       
                    }
                    catch
                    {
                        //加载失败则用HTML网页的方式浏览
                        m_flashControl.Visibility = Visibility.Collapsed;
                        // The browser shows the file by URI and the playback bar is hidden;
                        // m_isloadFileSuccess stays false, so the playback handlers do nothing.
                        m_webFlashControl.Visibility = Visibility.Visible;
                        playBorder.Visibility = Visibility.Collapsed;
                        this.m_webFlashControl.Source = new Uri(m_filePath);
                    }
                }
                //播放
                if (m_IsPlay)
                {
                    // Carries out a Play() call that arrived before this handler ran.
                    this.m_flashControl.PlayFlash();
                }               
            }
        }

        /// <summary>
        /// 判断文件是否为文本类型
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        bool IsTxtFile(string filePath)
        {
            bool isTxtFile = false;
            if (System.IO.File.Exists(filePath))
            {                
                System.IO.FileInfo FI = new System.IO.FileInfo(filePath);
                // FileInfo.Extension includes the leading dot, and lowering it makes ".TXT" match
                // too.
                if (FI.Extension.ToLower() == ".txt")
                {
                    isTxtFile = true;
                }
                FI = null;
            }
            return isTxtFile;
        }

        /// <summary>
        /// 读取一般文本（非XML）
        /// </summary>
        /// <param name="filePath"></param>
        void GetFileText(string filePath)
        {
            // Any read error is swallowed, leaving the text box unchanged.
            try
            {
                if (System.IO.File.Exists(filePath))
                {                                       
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath, System.Text.Encoding.Default))
                    {
                        this.m_txtPlanText.Text = sr.ReadToEnd();
                    }                    
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Uses the part after the last backslash as the header. For example, C:\Demo\a.swf gives
        /// a.swf; with no backslash, LastIndexOf returns -1 and the whole string is used.
        /// </summary>
        void SetHeader(string filePath)
        {
            if (filePath != string.Empty && filePath != null)
            {
                int index = filePath.LastIndexOf("\\");
                string title = filePath.Substring(index + 1);
                this.Header = title;
            }
        }

        /// <summary>
        /// Flash动画触发事件 改变进度条的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="percentDone"></param>
        void m_flashControl_PlayOnProgressChanged(object obj, int percentDone)
        {
            try
            {
                Action updateSlider = () =>
                    {
                        // The percentage is scaled to a fraction, for example 45 becomes 0.45;
                        // sliderTime_PreviewMouseUp passes the slider's value back on this same
                        // scale.
                        this.sliderTime.Value = Convert.ToDouble(percentDone) / 100;
                    };
                // Invoke runs the update on the dialog's UI thread and blocks the caller until it
                // finishes; any exception is discarded.
                this.Dispatcher.Invoke(updateSlider);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (m_isloadFileSuccess)
            {
                m_flashControl.PlayFlash();
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        public void Play()
        {
            // Before a successful load the request is only recorded in m_IsPlay, and
            // FlashPlayer_Loaded starts playback after loading.
            if (this.m_isloadFileSuccess)
            {
                this.m_flashControl.PlayFlash();
            }
            else
            {
                this.m_IsPlay = true;
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (m_isloadFileSuccess)
            {
                m_flashControl.PauseFlash();
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isloadFileSuccess)
                {
                    // Stop is done by jumping to frame 0 and then pausing; errors from the control
                    // are ignored.
                    m_flashControl.SetFrame(0);
                    m_flashControl.PauseFlash();
                }
            }
            catch
            { }
        }

        private void sliderTime_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (m_isloadFileSuccess)
                {
                    // Seeks once, on mouse release, using the slider's current value rather than
                    // following every value change.
                    m_flashControl.SetFrame(sliderTime.Value);
                }
            }
            catch
            { }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Uninstall
{
    /// <summary>
    /// UninstallProgressControl.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallProgressControl : UserControl
    {
        public UninstallProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound to the progress bar's Value in XAML; it starts at 0.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
             DependencyProperty.Register("ProgressValue", typeof(Int32), typeof(UninstallProgressControl), new UIPropertyMetadata(0));

        /// <summary>
        /// 进度条值
        /// </summary>
        public Int32 ProgressValue
        {
            get { return (Int32)GetValue(ProgressValueProperty); }

            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// 更新进度条的值
        /// </summary>
        /// <param name="_vlaue">进度条的值</param>
        /// <param name="filePath">拷贝或删除的文件路径</param>
        public void SetProgressValue(int _vlaue, string filePath)
        {
            // Adds only while below Maximum, so extra steps leave the bar full. The text is
            // updated every time.
            if (ProgressValue < pbSetup.Maximum)
            {
                ProgressValue += _vlaue;
            }

            txtCopyFileInfo.Text = filePath;
        }

        /// <summary>
        /// 设置进度条的大小
        /// </summary>
        /// <param name="minmun">设置最小值是0</param>
        /// <param name="maxnum">文件的大小</param>
        public void SetProgressNumber(int minmun, int maxnum)
        {
            // Must run before SetProgressValue, which compares against Maximum.
            pbSetup.Minimum = minmun;
            pbSetup.Maximum = maxnum;
        }
    }
}

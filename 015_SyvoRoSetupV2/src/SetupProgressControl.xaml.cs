using System.Windows;
using System.Windows.Controls;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装向导第三页: 安装进度 (SetProgressNumber 设置范围, SetProgressValue 步进并显示当前文件)
    /// </summary>
    public partial class SetupProgressControl : UserControl
    {
        public SetupProgressControl()
        {
            InitializeComponent();
        }

        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(SetupProgressControl), new UIPropertyMetadata(0));

        public void SetProgressValue(int _vlaue, string filePath)
        {
            if (this.ProgressValue < this.pbSetup.Maximum)
            {
                this.ProgressValue += _vlaue;
            }

            this.txtCopyFileInfo.Text = filePath;
        }

        public void SetProgressNumber(int minmun, int maxnum)
        {
            this.pbSetup.Minimum = minmun;
            this.pbSetup.Maximum = maxnum;
        }
    }
}

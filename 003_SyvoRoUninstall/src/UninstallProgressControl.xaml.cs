/*
 * Progress display for the uninstall: SetProgressNumber sets the bar's range, and SetProgressValue
 * adds a step and shows the current file path.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyvoRo.Uninstall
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

        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(UninstallProgressControl), new UIPropertyMetadata(0));

        public void SetProgressValue(int _vlaue, string filePath)
        {
            // The step is added only while the value is below the maximum, so the last step can
            // pass it. With maximum 100 and value 95, adding 10 gives 105, and later steps are
            // ignored.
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

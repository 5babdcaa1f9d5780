using System.Windows.Controls;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装向导第一页: 欢迎
    /// </summary>
    public partial class WelcomeControl : UserControl
    {
        public WelcomeControl()
        {
            InitializeComponent();
        }
    }
}

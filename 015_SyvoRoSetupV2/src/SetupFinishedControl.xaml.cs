using System.Windows.Controls;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装向导最后一页: 安装完成
    /// </summary>
    public partial class SetupFinishedControl : UserControl
    {
        public SetupFinishedControl()
        {
            InitializeComponent();
        }
    }
}

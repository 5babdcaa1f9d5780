using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Shared base for setting dialogs: BaseWizardWindow plus a top layer over its content.
    /// </summary>
    public class BaseSettingDialog : BaseWizardWindow
    {
        public BaseSettingDialog()
        {

        }

        /// <summary>
        /// 在向导页与按钮之上加一层控件（如加载中遮罩），覆盖整个窗口内容
        /// </summary>
        public void AddTopContentControl(UIElement control)
        {
            Grid grid = this.Content as Grid;
            if (grid != null && control != null)
            {
                Grid.SetRowSpan(control, System.Math.Max(1, grid.RowDefinitions.Count));
                grid.Children.Add(control);
            }
        }
    }
}

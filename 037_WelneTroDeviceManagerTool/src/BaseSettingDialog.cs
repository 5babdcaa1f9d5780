using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Shared base for setting dialogs; it adds nothing to BaseWizardWindow.
    /// </summary>
    public class BaseSettingDialog : BaseWizardWindow
    {
        public BaseSettingDialog()
        {

        }
    }
}

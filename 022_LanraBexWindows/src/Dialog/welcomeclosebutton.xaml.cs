/*
 * WPF user control code-behind whose only logic is loading its markup-defined content on
 * construction.
 */
using System.Windows.Controls;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// WelcomeCloseButton.xaml 的交互逻辑
    /// </summary>
    public partial class WelcomeCloseButton : UserControl
    {
        public WelcomeCloseButton()
        {
            // Builds the child elements from the paired markup; skipping this call leaves the
            // control empty.
            InitializeComponent();
        }
    }
}

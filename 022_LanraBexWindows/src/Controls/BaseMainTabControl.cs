/*
 * A TabControl subclass that adds nothing beyond an empty constructor.
 */
using System.Windows;

namespace LanraBex.Windows.Controls
{
    public class BaseMainTabControl:System.Windows.Controls.TabControl
    {
        public BaseMainTabControl()
        {
        }
    }
}

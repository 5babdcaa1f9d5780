/*
 * Gives ScrollBar a subclass whose default style is looked up by this type instead of ScrollBar's.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace WelneTro.DeviceManagerTool
{
    public class MXScrollBar : ScrollBar
    {
        static MXScrollBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MXScrollBar), new FrameworkPropertyMetadata(typeof(MXScrollBar)));
        }
    }
}

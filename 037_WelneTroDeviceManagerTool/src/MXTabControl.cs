/*
 * Gives TabControl a subclass whose default style is looked up by this type instead of
 * TabControl's.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool
{
    public class MXTabControl : TabControl
    {
        static MXTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MXTabControl), new FrameworkPropertyMetadata(typeof(MXTabControl)));
        }
    }
}

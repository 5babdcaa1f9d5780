/*
 * ToggleButton subclass with no added members, usable as a separate style target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;

namespace Tool.Framework
{
    public class DropdownButton : ToggleButton
    {
       
    }
}

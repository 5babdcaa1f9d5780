/*
 * Button subclass with no added members, usable as a separate style target.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.Framework
{
    public class ImageButton : Button
    {
       
    }
}

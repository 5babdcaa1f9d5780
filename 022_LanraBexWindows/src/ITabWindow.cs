/*
 * Contract for tab windows: a settable title and a settable item image.
 */
using System.Windows.Media.Imaging;

namespace LanraBex.Windows
{
    public interface ITabWindow
    {
        string WindowTitle { set; get; }

        BitmapImage ItemImage { set; get; }
    }
}

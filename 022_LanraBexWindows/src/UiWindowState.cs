/*
 * Window states numbered from zero: normal, minimized, maximized and closed.
 */
namespace LanraBex.Windows
{
    public enum UiWindowState
    {
        Normal=0,
        Minimized,
        Maximized,
        Closed
    }
}

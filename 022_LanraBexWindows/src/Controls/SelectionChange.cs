/*
 * A delegate that takes the previous and new selection indices and returns a bool.
 */
namespace LanraBex.Windows.Controls
{
    public delegate bool SelectionChangedHandler (int lastIndex, int newIndex);
}

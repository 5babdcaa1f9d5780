/*
 * Walks up a WPF element tree to the nearest ancestor of a requested type, either along the visual
 * tree or along the logical Parent chain, and returns null when none is found.
 */
namespace LanraBex.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class UIHelpers
    {
        // Returns first ancestor of specified type
        public static T FindVisualAncestorByType<T>(DependencyObject element)
            where T : FrameworkElement
        {
            // The search starts at the parent, so the element itself is never returned even when
            // it is already of type T.
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// Return the Logical Parent
        /// </summary>
        /// <example>
        /// var parent=UIHelpers.FindLogicalAncestorByType<TreeListView>(cmb);
        /// </example>
        public static T FindLogicalAncestorByType<T>(DependencyObject element)
            where T : FrameworkElement
        {
            // Unlike the visual search, this one tests the starting element itself first.
            while (element != null)
            {
                if (element is T)
                    return (T)element;

                if (element is FrameworkElement)
                    element = ((FrameworkElement)element).Parent;
                else
                    element = null;
            }
            return default(T);
        }
    }
}

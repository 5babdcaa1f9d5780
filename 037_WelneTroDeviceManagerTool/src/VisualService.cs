/*
 * Extension helpers for WPF visuals: a DPI scale factor, and depth-first searches up and down the
 * visual tree for the first element of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace WelneTro.DeviceManagerTool
{
    public static class VisualService
    {
        public static double GetDpiFactor(this Visual target)
        {
            var source = PresentationSource.FromVisual(target);
            if (source != null)
            {
                // M11 is the horizontal device scale, so at 144 DPI (scale 1.5) this returns about
                // 0.667. A visual with no presentation source gets 1.0.
                return 1d / source.CompositionTarget.TransformToDevice.M11;
            }
            else
            {
                return 1.0;
            }
        }
        /// <summary>
        /// 在元素的可视化树中向上查找指定类型的父项。
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject target)
             where T : DependencyObject
        {
            // The search starts at the parent, so the target itself is never returned even when it
            // is a T. Recursion ends with null at the tree root.
            var source = VisualTreeHelper.GetParent(target);
            if (source is T)
                return (T)source;
            else
            {
                return source != null ? source.GetAncestor<T>() : null;
            }
        }

        /// <summary>
        /// 检索后代元素的可视化树。
        /// </summary>
        public static T GetDesendentChild<T>(this DependencyObject target)
            where T : DependencyObject
        {
            // Depth-first: each child is tested and then its whole subtree before the next
            // sibling, so a matching grandchild under the first child wins over a matching second
            // child. A leaf returns null at once.
            var conut = VisualTreeHelper.GetChildrenCount(target);
            if (conut == 0)
                return null;

            for (int i = 0; i < conut; i++)
            {
                var child = VisualTreeHelper.GetChild(target, i);

                if (child is T)
                    return (T)child;

                var grandChild = child.GetDesendentChild<T>();
                if (grandChild != null)
                    return grandChild;
            }

            return null;
        }
    }
}

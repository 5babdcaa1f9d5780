/*
 * Draws a see-through copy of a dragged element next to the mouse pointer over a parent element.
 * It also walks up the visual tree to find the nearest ancestor of a given type. The adorner
 * records the dragged element's size once, when it is built. On each render it converts the screen
 * cursor position into parent coordinates, puts that size back if it has changed, and paints a
 * highlight rectangle and a visual snapshot of the element at that spot.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LanraBex.Windows.Common
{
    public class DragDropAdorner : Adorner
    {
        /// <summary>
        /// The adorner is attached to parent, not to the dragged element. Hit testing is off so the
        /// drawn copy does not take mouse input from the elements under the pointer. elem must be a
        /// FrameworkElement, or the cast yields null and reading ActualWidth throws. The size comes
        /// from the laid-out ActualWidth and ActualHeight when they are positive, and from Width
        /// and Height otherwise.
        /// </summary>
        public DragDropAdorner(UIElement elem, UIElement parent)
            : base(parent)
        {
            this.IsHitTestVisible = false;
            this.mDraggedElement = elem as FrameworkElement;
            m_parentElement = parent as FrameworkElement;

            if (mDraggedElement.ActualWidth > 0)
            {
                m_width = mDraggedElement.ActualWidth;
            }
            else
            {
                m_width = mDraggedElement.Width;
            }
            if (mDraggedElement.ActualHeight > 0)
            {
                m_height = mDraggedElement.ActualHeight;
            }
            else
            {
                m_height = mDraggedElement.Height;
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {

            base.OnRender(drawingContext);

            if (mDraggedElement != null)
            {
                Win32.POINT cursorPos = default(Win32.POINT);
                // Nothing is drawn on a render where the cursor position cannot be read.
                if (Win32.GetCursorPos(ref cursorPos))
                {
                    Point position = m_parentElement.PointFromScreen(new Point(cursorPos.X, cursorPos.Y));

                    // If layout has changed the element's size since construction, setting Width
                    // and Height explicitly pins it back to the recorded size.
                    if (mDraggedElement.ActualWidth != m_width || mDraggedElement.ActualHeight != m_height)
                    {
                        mDraggedElement.Width = m_width;
                        mDraggedElement.Height = m_height;
                    }

                    // The rectangle's top-left corner sits 10 units left of and 5 units above the
                    // pointer. For example, a pointer at (200,100) gives a rectangle starting at
                    // (190,95).
                    Rect adornerRect = new Rect(position.X - 10, position.Y - 5, mDraggedElement.ActualWidth, mDraggedElement.ActualHeight);

                    // Both rectangles are drawn at 90% opacity, and Pop ends that opacity so later
                    // drawing is unaffected.
                    drawingContext.PushOpacity(0.9);
                    // The highlight fill is drawn only when the system highlight brush resolves;
                    // otherwise only the snapshot appears.
                    var b = this.mDraggedElement.TryFindResource(SystemColors.HighlightBrushKey) as Brush;
                    if (b != null)
                    {
                        drawingContext.DrawRectangle(b, new Pen(Brushes.Transparent, 0), adornerRect);
                    }
                    drawingContext.DrawRectangle(new VisualBrush(this.mDraggedElement), new Pen(Brushes.Transparent, 0), adornerRect);
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// The adorner's desired size is the dragged element's size measured against the same
        /// constraint.
        /// </summary>
        protected override Size MeasureOverride(Size finalSize)
        {
            mDraggedElement.Measure(finalSize);
            return mDraggedElement.DesiredSize;
        }

        private double m_width;
        private double m_height;

        private FrameworkElement mDraggedElement;
        private FrameworkElement m_parentElement;
    }

    /// <summary>
    /// 可视树辅助方法
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Generic method that Finds an ancestor of a specified type 
        /// from a DependencyObject in the Visual Tree.
        /// </summary>
        /// <typeparam name="T">
        /// Type to search for.
        /// </typeparam>
        /// <param name="obj">
        /// Source DependencyObject in which to look in.
        /// </param>
        public static T FindVisualParent<T>(DependencyObject obj)
            where T : class
        {
            // The search starts with obj itself, so obj is returned when it already is a T. The
            // result is null for a null obj or when the root is passed without a match.
            while (obj != null)
            {
                if (obj is T)
                {
                    return obj as T;
                }

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

    }
}

/*
 * Serves as a header border for a data grid column and exposes hover, press, clickable, sort and
 * separator state as dependency properties. Two change callbacks act on an assumed layout: Child
 * is a DockPanel whose first child is a Grid holding the ascending arrow Path at index 0 and the
 * descending one at index 1. When that layout is not found, the callbacks return without effect.
 * DataGridView and DataGridColumn find the owning UiDataGridView and the column by walking up the
 * visual tree on every access. The SortDirection callback relies on both of them.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace LanraBex.Windows.UiDataGridViewControl
{
    /// <summary>
    /// 表头
    /// </summary>
    public class UiDataGridHeaderBorder : Border
    {
        /// <summary>
        /// Reacts to hover changes by tinting or clearing the background of the child DockPanel.
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register("IsHovered", typeof(bool), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(false, new PropertyChangedCallback((sender, e) =>
            {
                UiDataGridHeaderBorder element = sender as UiDataGridHeaderBorder;
                if (element != null && e.Property.Name == "IsHovered")
                {
                    DockPanel dockPanel = element.Child as DockPanel;
                    if (dockPanel == null)
                    {
                        return;
                    }
                    if ((bool)e.NewValue)
                    {
                        // Alpha 30 out of 255 gives pure blue at about 12% opacity over whatever
                        // lies beneath.
                        dockPanel.Background = new SolidColorBrush(Color.FromArgb(30, 0, 0, 255));
                    }
                    else
                    {
                        dockPanel.Background = Brushes.Transparent;
                    }
                }
            })));
        public bool IsHovered
        {
            get
            {
                return (bool)GetValue(IsHoveredProperty);
            }
            set
            {
                SetValue(IsHoveredProperty, value);
            }
        }

        /// <summary>
        /// Has no change callback, so setting it only stores the value.
        /// </summary>
        public static readonly DependencyProperty IsClickableProperty = DependencyProperty.Register("IsClickable", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        public bool IsClickable
        {
            get
            {
                return (bool)GetValue(IsClickableProperty);
            }
            set
            {
                SetValue(IsClickableProperty, value);
            }
        }

        /// <summary>
        /// Also only stores its value, with no callback.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        public bool IsPressed
        {
            get
            {
                return (bool)GetValue(IsPressedProperty);
            }
            set
            {
                SetValue(IsPressedProperty, value);
            }
        }
        /// <summary>
        /// The callback shows at most one of the two arrow paths to match the sort state. It runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(null, new PropertyChangedCallback((sender, e) =>
            {
                UiDataGridHeaderBorder element = sender as UiDataGridHeaderBorder;
                if (element != null && e.Property.Name == "SortDirection")
                {
                    // Returns early while the header is not inside a UiDataGridView, for example
                    // before it joins the visual tree.
                    UiDataGridView dataGridView = element.DataGridView;
                    if (dataGridView == null)
                    {
                        return;
                    }
                    ListSortDirection? direction = null;
                    // In multi-sort mode the arrow follows the grid's stored sort description for
                    // this column's SortMemberPath, not the value just set. With no column or no
                    // description, both arrows are hidden.
                    if (dataGridView.CanMultiSort)
                    {
                        var col = element.DataGridColumn;
                        if (col != null)
                        {
                            var sortDes = dataGridView.GetUiSortDescription(col.SortMemberPath);
                            if (sortDes != null)
                            {
                                direction = sortDes.Direction;
                            }
                        }
                    }
                    else
                    {
                        // In single-sort mode the new property value decides the arrow directly.
                        direction = (ListSortDirection?)e.NewValue;
                    }
                    var sortBorder = element.Child as DockPanel;
                    if (sortBorder == null || sortBorder.Children == null || sortBorder.Children.Count == 0)
                    {
                        return;
                    }
                    var grid = sortBorder.Children[0] as Grid;
                    if (grid == null || grid.Children == null || grid.Children.Count < 2)
                    {
                        return;
                    }
                    Path asc = grid.Children[0] as Path;
                    Path desc = grid.Children[1] as Path;
                    if (asc != null && desc != null)
                    {
                        // null means unsorted, so both arrows are collapsed.
                        if (!direction.HasValue)
                        {
                            asc.Visibility = Visibility.Collapsed;
                            desc.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // Any value other than Ascending shows the descending arrow.
                            if (direction == ListSortDirection.Ascending)
                            {
                                asc.Visibility = Visibility.Visible;
                                desc.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                asc.Visibility = Visibility.Collapsed;
                                desc.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            })));
        public ListSortDirection? SortDirection
        {
            get
            {
                return (ListSortDirection?)GetValue(SortDirectionProperty);
            }
            set
            {
                SetValue(SortDirectionProperty, value);
            }
        }

        public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(null));
        public Brush SeparatorBrush
        {
            get
            {
                return (Brush)GetValue(SeparatorBrushProperty);
            }
            set
            {
                SetValue(SeparatorBrushProperty, value);
            }
        }
        /// <summary>
        /// Defaults to Visible, so the separator shows unless it is set otherwise.
        /// </summary>
        public static readonly DependencyProperty SeparatorVisibilityProperty = DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(Visibility.Visible));
        public Visibility SeparatorVisibility
        {
            get
            {
                return (Visibility)GetValue(SeparatorVisibilityProperty);
            }
            set
            {
                SetValue(SeparatorVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Walks each visual parent up to the nearest UiDataGridView and returns null if there is
        /// none. The result is not cached.
        /// </summary>
        public UiDataGridView DataGridView
        {
            get
            {
                UiDataGridView dataGridView = null;
                for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent is UiDataGridView)
                    {
                        dataGridView = parent as UiDataGridView;
                        break;
                    }
                }
                return dataGridView;
            }
        }

        /// <summary>
        /// Returns the Column of the nearest DataGridColumnHeader ancestor, or null outside a
        /// header.
        /// </summary>
        public DataGridColumn DataGridColumn
        {
            get
            {
                DataGridColumn column = null;
                for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent is DataGridColumnHeader)
                    {
                        column = (parent as DataGridColumnHeader).Column;
                        break;
                    }
                }
                return column;
            }
        }

    }
}

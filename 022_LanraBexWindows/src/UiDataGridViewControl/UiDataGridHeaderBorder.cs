/*
 * Draws the header chrome of a UiDataGridView column as a Border whose Child is expected to be a
 * DockPanel. Setting IsHovered tints that panel, and setting SortDirection shows one of two arrow
 * Paths held in the panel's first Grid. In multi-sort grids the arrow ignores the new value and
 * follows the grid's UiSortDescription for the column, reached by walking up the visual tree to
 * the enclosing UiDataGridView and DataGridColumnHeader. The other properties have no change
 * handling in this class.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class UiDataGridHeaderBorder : Border
    {
        public UiDataGridHeaderBorder ()
        {
        }
        /// <summary>
        /// Static field initializers run in text order, so this callback must stay above
        /// IsHoveredProperty; moved below, the metadata would receive a null callback and hovering
        /// would stop tinting.
        /// </summary>
        private static PropertyChangedCallback OnIsHoveredChanged = (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
            {
                UiDataGridHeaderBorder sdh = sender as UiDataGridHeaderBorder;
                if (sdh != null && e.Property.Name == "IsHovered")
                {
                    DockPanel dpl = sdh.Child as DockPanel;
                    if (dpl == null)
                        return;
                    bool nval = (bool)e.NewValue;
                    if (nval)
                    {
                        // Hover shows blue at alpha 30 of 255, a faint tint; leaving sets
                        // Transparent rather than null.
                        dpl.Background = new SolidColorBrush(Color.FromArgb(30, 0, 0, 255));
                    }
                    else
                    {
                        dpl.Background = Brushes.Transparent;
                    }
                }
            };
        public static readonly DependencyProperty IsHoveredProperty =
            DependencyProperty.Register("IsHovered", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false, OnIsHoveredChanged));
        public bool IsHovered
        {
            get { return (bool)GetValue(IsHoveredProperty); }
            set { SetValue(IsHoveredProperty, value); }
        }
        /// <summary>
        /// IsClickable and IsPressed register no change callback, so setting them changes nothing
        /// in this class directly.
        /// </summary>
        public static readonly DependencyProperty IsClickableProperty =
            DependencyProperty.Register("IsClickable", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        public bool IsClickable
        {
            get { return (bool)GetValue(IsClickableProperty); }
            set { SetValue(IsClickableProperty, value); }
        }
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }
        /// <summary>
        /// Same ordering rule as OnIsHoveredChanged: this field must be initialized before
        /// SortDirectionProperty registers it. WPF calls it only when the effective value changes,
        /// so setting the same direction again does not refresh the arrows, even in multi-sort
        /// mode.
        /// </summary>
        private static PropertyChangedCallback OnSortDirectionChanged = (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
        {
            UiDataGridHeaderBorder sdh = sender as UiDataGridHeaderBorder;
            if (sdh != null && e.Property.Name == "SortDirection")
            {
                UiDataGridView dv = sdh.DataGridView;
                if (dv == null)
                    return;
                ListSortDirection? ls_direction = null;
                // With multi-sort the arrow comes from the grid's sort description for the
                // column's SortMemberPath, and is hidden when no column header is found or no
                // description exists.
                if (dv.CanMultiSort)
                {
                    DataGridColumn dgc = sdh.DataGridColumn;
                    if (dgc != null)
                    {
                        UiSortDescription sortDes = dv.GetUiSortDescription(dgc.SortMemberPath);
                        if (sortDes != null)
                        {
                            ls_direction = sortDes.Direction;
                        }
                    }
                }
                else
                {
                    ls_direction = (ListSortDirection?)e.NewValue;
                }
                // UpArrow DownArrow
                DockPanel dpl = sdh.Child as DockPanel;
                if (dpl == null || dpl.Children == null || dpl.Children.Count == 0)
                    return;
                Grid sortGrid = dpl.Children[0] as Grid;
                if (sortGrid == null || sortGrid.Children == null || sortGrid.Children.Count < 2)
                    return;
                Path upArrow = sortGrid.Children[0] as Path;
                Path downArrow = sortGrid.Children[1] as Path;
                if (upArrow != null && downArrow != null)
                {
                    // No direction hides both arrows; Ascending shows only the up arrow and
                    // Descending only the down arrow.
                    if (!ls_direction.HasValue)
                    {
                        upArrow.Visibility = Visibility.Collapsed;
                        downArrow.Visibility = Visibility.Collapsed;
                    }
                    else if (ls_direction.Value == ListSortDirection.Ascending)
                    {
                        upArrow.Visibility = Visibility.Visible;
                        downArrow.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        upArrow.Visibility = Visibility.Collapsed;
                        downArrow.Visibility = Visibility.Visible;
                    }
                }
            }
        };
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(null, OnSortDirectionChanged));
        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
        /// <summary>
        /// Walks the visual tree on every read, so it returns null until the border is placed
        /// inside a UiDataGridView.
        /// </summary>
        public UiDataGridView DataGridView
        {
            get
            {
                UiDataGridView uiDgv = null;
                DependencyObject dobj = VisualTreeHelper.GetParent(this);
                while (dobj != null)
                {
                    if (dobj is UiDataGridView)
                    {
                        uiDgv = dobj as UiDataGridView;
                        break;
                    }
                    dobj = VisualTreeHelper.GetParent(dobj);
                }
                return uiDgv;
            }
        }
        /// <summary>
        /// Takes the Column of the nearest DataGridColumnHeader above this border, or null when
        /// none is found.
        /// </summary>
        public DataGridColumn DataGridColumn
        {
            get
            {
                DataGridColumn dgc = null;
                DependencyObject dobj = VisualTreeHelper.GetParent(this);
                while (dobj != null)
                {
                    if (dobj is DataGridColumnHeader)
                    {
                        DataGridColumnHeader uiDgv = dobj as DataGridColumnHeader;
                        dgc = uiDgv.Column;
                        break;
                    }
                    dobj = VisualTreeHelper.GetParent(dobj);
                }
                return dgc;
            }
        }
        /// <summary>
        /// SeparatorBrush defaults to null and SeparatorVisibility to Visible; neither has a change
        /// callback here.
        /// </summary>
        public static readonly DependencyProperty SeparatorBrushProperty =
    DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(null));
        public Brush SeparatorBrush
        {
            get { return (Brush)GetValue(SeparatorBrushProperty); }
            set { SetValue(SeparatorBrushProperty, value); }
        }
        public static readonly DependencyProperty SeparatorVisibilityProperty =
            DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(Visibility.Visible));
        public Visibility SeparatorVisibility
        {
            get { return (Visibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }
    }
}

/*
 * Header border whose hover and sort state are shown by restyling its child DockPanel. Two
 * dependency properties carry change callbacks: IsHovered tints the panel background, and
 * SortDirection shows one of two arrow paths held in the panel's first child Grid. Both callbacks
 * depend on the layout GenerateVisualChild builds: a DockPanel whose first child is a Grid with
 * the ascending arrow at index 0 and the descending arrow at index 1. Any other child makes them
 * return without change, and the remaining properties have no callback and only store values.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace Tool.Framework 
{
    // DataGrid 表头边框
    public class UiDataGridHeaderBorder : Border
    {
        // 标识 IsHovered 依赖项属性。
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register("IsHovered", typeof(bool), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(false, new PropertyChangedCallback((sender, e) =>
            {
                var header = sender as UiDataGridHeaderBorder;
                // The callback is registered only for IsHovered; the name check is an extra guard.
                if (header != null && e.Property.Name == "IsHovered")
                {
                    // If Child is not a DockPanel, hover changes are ignored.
                    var dockPanel = header.Child as DockPanel;
                    if (dockPanel == null)
                        return;


                    var bHover = (bool)(e.NewValue);
                    if (bHover)
                    {
                        // Alpha is (byte)(0.12 * 255) = (byte)30.6 = 30, so this is pure blue at
                        // about 12% opacity.
                        dockPanel.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(0.12 * 255), (byte)(0), (byte)(0), (byte)(255)));
                    }
                    else
                    {
                        // Transparent rather than null keeps the panel hit-testable after the
                        // hover ends.
                        dockPanel.Background = Brushes.Transparent;
                    }
                }
            })));

        // 标识 IsClickable 依赖项属性
        public static readonly DependencyProperty IsClickableProperty = DependencyProperty.Register("IsClickable", typeof(bool), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(false));

        // 标识 IsPressed 依赖项属性。
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(false));

        // 标识 SortDirection 依赖项属性
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(null, new PropertyChangedCallback((sender, e) =>
            {
                var header = sender as UiDataGridHeaderBorder;
                if (header != null && e.Property.Name == "SortDirection")
                {
                    // A null NewValue gives HasValue false, which hides both arrows below.
                    var sortDirection = (ListSortDirection?)e.NewValue;
                    var dockPanel = header.Child as DockPanel;
                    if (dockPanel == null || dockPanel.Children == null || dockPanel.Children.Count == 0)
                        return;

                    // Index 0 must be the icon Grid, as GenerateVisualChild adds it first.
                    Grid iconGrid = dockPanel.Children[0] as Grid;
                    // Fewer than two children means the arrows are missing, so nothing is changed.
                    if (iconGrid == null || iconGrid.Children == null || iconGrid.Children.Count < 2)
                        return;

                    var ascPath = iconGrid.Children[0] as Path;
                    var dscPath = iconGrid.Children[1] as Path;

                    if (ascPath != null && dscPath != null)
                    {
                        // Null hides both arrows, Ascending shows only index 0, and Descending
                        // shows only index 1.
                        if (!sortDirection.HasValue)
                        {
                            ascPath.Visibility = Visibility.Hidden;
                            dscPath.Visibility = Visibility.Hidden;
                        }
                        else if (sortDirection == ListSortDirection.Ascending)
                        {
                            ascPath.Visibility = Visibility.Visible;
                            dscPath.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            ascPath.Visibility = Visibility.Hidden;
                            dscPath.Visibility = Visibility.Visible;
                        }
                    }
                }
            })));

        // 标识 SeparatorBrush 依赖项属性
        public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(null));

        // 标识 SeparatorVisibility 依赖项属性。
        public static readonly DependencyProperty SeparatorVisibilityProperty = DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(UiDataGridHeaderBorder),
            new UIPropertyMetadata(Visibility.Visible));

        #region 依赖属性

        /// <summary>
        /// CLR wrappers over the registered properties; setting through them or through a binding
        /// runs the same change callbacks.
        /// </summary>
        public bool IsHovered
        {
            get { return (bool)GetValue(IsHoveredProperty); }
            set { SetValue(IsHoveredProperty, value); }
        }

        /// <summary>
        /// IsClickable, IsPressed, SeparatorBrush and SeparatorVisibility have no callback, so they
        /// affect nothing unless something reads them.
        /// </summary>
        public bool IsClickable
        {
            get { return (bool)GetValue(IsClickableProperty); }
            set { SetValue(IsClickableProperty, value); }
        }

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        public Brush SeparatorBrush
        {
            get { return (Brush)GetValue(SeparatorBrushProperty); }
            set { SetValue(SeparatorBrushProperty, value); }
        }

        public Visibility SeparatorVisibility
        {
            get { return (Visibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        #endregion
        public UiDataGridHeaderBorder()
        {

            // The handler removes itself on the first Loaded, so it runs once; removal works
            // because a new delegate for the same instance and method compares equal.
            this.Loaded += new RoutedEventHandler(UiDataGridHeaderBorder_Loaded);
        }

        void UiDataGridHeaderBorder_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(UiDataGridHeaderBorder_Loaded);
        }

        /// <summary>
        /// Builds the DockPanel layout that both callbacks index into; the order of children added
        /// here is what they rely on.
        /// </summary>
        private DockPanel GenerateVisualChild()
        {
            DockPanel dockPanel = new DockPanel();

            Grid iconGrid = new Grid();
            iconGrid.Margin = new Thickness(0, 0, 4, 0);

            // With Stretch.Fill the raw geometry near (360, 191) is scaled into this 10 by 8.5
            // box, so only its shape matters: 15.958 by 13.82 units become 10 by 8.5.
            var ascPath = new Path();
            ascPath.Width = 10;
            ascPath.Height = 8.5;
            ascPath.Stretch = Stretch.Fill;
            ascPath.StrokeLineJoin = PenLineJoin.Round;
            // A transparent stroke leaves only the white fill visible.
            ascPath.Stroke = Brushes.Transparent;
            ascPath.Fill = Brushes.White;
            StreamGeometry streamGeometry = new StreamGeometry();
            streamGeometry.FillRule = FillRule.Nonzero;
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                // Apex on top at y 191 with the base at y 204.82, so this triangle points up; the
                // figure is filled and closed, and its segments are unstroked.
                streamGeometryContext.BeginFigure(new System.Windows.Point(360, 191), true, true);
                streamGeometryContext.LineTo(new System.Windows.Point(352.021, 204.82), false, false);
                streamGeometryContext.LineTo(new System.Windows.Point(367.979, 204.82), false, false);
                streamGeometryContext.LineTo(new System.Windows.Point(360, 191), false, false);
                streamGeometryContext.Close();
            }
            ascPath.Data = streamGeometry;
            // Hidden rather than Collapsed keeps the icon's space, so the header width does not
            // shift when sorting toggles; it starts hidden to match the null SortDirection
            // default.
            ascPath.Visibility = Visibility.Hidden;

            var dscPath = new Path();
            dscPath.Width = 10;
            dscPath.Height = 8.5;
            dscPath.Stretch = Stretch.Fill;
            dscPath.StrokeLineJoin = PenLineJoin.Round;
            dscPath.Stroke = Brushes.Transparent;
            dscPath.Fill = Brushes.White;
            streamGeometry = new StreamGeometry();
            streamGeometry.FillRule = FillRule.Nonzero;
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                // Apex at the bottom and base at the top, so this triangle points down.
                streamGeometryContext.BeginFigure(new Point(360, 204.82), true, true);
                streamGeometryContext.LineTo(new Point(367.979, 191), false, false);
                streamGeometryContext.LineTo(new Point(352.021, 191), false, false);
                streamGeometryContext.LineTo(new Point(360, 204.82), false, false);
                streamGeometryContext.Close();
            }
            dscPath.Data = streamGeometry;
            dscPath.Visibility = Visibility.Hidden;

            // Add order fixes index 0 as ascending and index 1 as descending for the SortDirection
            // callback.
            iconGrid.Children.Add(ascPath);
            iconGrid.Children.Add(dscPath);
            dockPanel.Children.Add(iconGrid);
            // Docks the arrows against the panel's right edge, inset by the Grid's 4-pixel right
            // margin.
            DockPanel.SetDock(iconGrid, Dock.Right);

            return dockPanel;
        }
    }
}

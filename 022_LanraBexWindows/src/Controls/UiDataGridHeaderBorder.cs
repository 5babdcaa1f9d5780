/*
 * A WPF Border for data-grid column headers that keeps header state (hover, clickable, pressed,
 * sort direction, separator brush and visibility) as dependency properties and shows two of them
 * on its child. Only IsHovered and SortDirection have change callbacks: hovering tints the Child
 * when it is a DockPanel, and a sort change toggles two arrow Paths found at Child, then its first
 * Grid, then that Grid's children 0 and 1. GenerateVisualChild builds exactly that
 * DockPanel/Grid/two-Path tree with both arrows collapsed, so the sort callback reaches its
 * targets only when Child has that shape. With any other Child, both callbacks return without
 * effect. The remaining properties only store values.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LanraBex.Windows.Controls
{
    public class UiDataGridHeaderBorder : Border
    {
        /// <summary>
        /// 鼠标悬停
        /// </summary>
        public bool IsHovered
        {
            get { return (bool)GetValue(IsHoveredProperty); }
            set { SetValue(IsHoveredProperty, value); }
        }

        /// <summary>
        /// Default false. The callback sets the Background of a DockPanel Child to a translucent
        /// blue (alpha 0x1E, blue 0xFF) when true and to Transparent when false. If Child is not a
        /// DockPanel, nothing changes, and because the callback fires only on a change, the tint
        /// will not appear until the value changes again after such a child is set.
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty =
            DependencyProperty.Register("IsHovered", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false, (sender, e) =>
            {
                UiDataGridHeaderBorder border = sender as UiDataGridHeaderBorder;
                if (border != null)
                {
                    if (e.Property.Name == "IsHovered")
                    {
                        DockPanel sortPath = border.Child as DockPanel;
                        if (sortPath == null)
                        {
                            return;
                        }
                        bool isHovered = (bool)e.NewValue;
                        if (isHovered)
                        {
                            sortPath.Background = new SolidColorBrush(Color.FromArgb(0x1E, 0x00, 0x00, 0xFF));
                        }
                        else
                        {
                            sortPath.Background = Brushes.Transparent;
                        }
                    }
                }
            }));

        /// <summary>
        /// 可被点击
        /// </summary>
        public bool IsClickable
        {
            get { return (bool)GetValue(IsClickableProperty); }
            set { SetValue(IsClickableProperty, value); }
        }

        /// <summary>
        /// Default false, with no callback, so setting it changes no visuals in this class.
        /// </summary>
        public static readonly DependencyProperty IsClickableProperty =
            DependencyProperty.Register("IsClickable", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        /// <summary>
        /// 已被按下
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Like IsClickable: default false, stored without a callback.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(false));
        /// <summary>
        /// 排序方向
        /// </summary>
        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        /// <summary>
        /// Default null, meaning no sort. The callback walks Child as a DockPanel, its first child
        /// as a Grid, and that Grid's first two children as Paths. It returns silently at any step
        /// that does not match, for example a Grid with fewer than two children or a first child
        /// that is not a Path.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty .Register("SortDirection", typeof(ListSortDirection?), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(null, (sender, e) =>
           {
               UiDataGridHeaderBorder border = sender as UiDataGridHeaderBorder;
               if (border != null)
               {
                   if (e.Property.Name =="SortDirection")
                   {
                       ListSortDirection? sortValue = (ListSortDirection?)e.NewValue;


                       DockPanel sortPath = border.Child as DockPanel;
                       if (sortPath == null || sortPath.Children == null || sortPath.Children.Count == 0)
                       {
                           return;
                       }
                       Grid grid =sortPath .Children [0] as Grid;
                       if (grid==null || grid.Children == null || grid.Children.Count <2)
                       {
                           return;
                       }
                       // Index 0 is the upward arrow and index 1 the downward one, the order in
                       // which GenerateVisualChild adds them; swapping that order would invert the
                       // direction shown.
                       Path pathUp = grid.Children[0] as Path;
                       Path pathDown = grid.Children[1] as Path;
                       if (pathUp != null && pathDown != null)
                       {
                           // Null hides both arrows, Ascending shows only the up arrow, and the
                           // other value, Descending, shows only the down arrow. Example:
                           // Descending gives pathUp Collapsed and pathDown Visible.
                           if (!sortValue.HasValue)
                           {
                               pathUp.Visibility = Visibility.Collapsed;
                               pathDown.Visibility = Visibility.Collapsed;
                           }
                           else
                           {
                               if (sortValue == ListSortDirection.Ascending)
                               {
                                   pathUp.Visibility = Visibility.Visible;
                                   pathDown.Visibility = Visibility.Collapsed;
                               }
                               else
                               {
                                   pathUp.Visibility = Visibility.Collapsed;
                                   pathDown.Visibility = Visibility.Visible;
                               }
                           }
                       }
                   }
               }
           }));

        /// <summary>
        /// 分割线颜色
        /// </summary>
        public Brush SeparatorBrush
        {
            get { return (Brush)GetValue(SeparatorBrushProperty); }
            set { SetValue(SeparatorBrushProperty, value); }
        }

        /// <summary>
        /// Default null; stored only, with no callback.
        /// </summary>
        public static readonly DependencyProperty SeparatorBrushProperty =
            DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(null));

        /// <summary>
        /// 分割线可见性
        /// </summary>
        public Visibility SeparatorVisibility
        {
            get { return (Visibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        /// <summary>
        /// Default Visible; stored only, with no callback.
        /// </summary>
        public static readonly DependencyProperty SeparatorVisibilityProperty =
            DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(UiDataGridHeaderBorder), new UIPropertyMetadata(Visibility.Visible));

        public UiDataGridHeaderBorder()
            : base()
        {
            // The handler subscribed here removes itself on its first run, so it fires once per
            // instance.
            this.Loaded += new RoutedEventHandler(UiDataGridHeaderBorder_Loaded);
        }
        void UiDataGridHeaderBorder_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method, not by instance.
            this.Loaded -= new RoutedEventHandler(UiDataGridHeaderBorder_Loaded);
        }
        /// <summary>
        /// 排序箭头
        /// </summary>
        private DockPanel GenerateVisualChild()
        {
            // Builds the tree the SortDirection callback expects: a DockPanel holding a Grid
            // (docked right, 4 px right margin) with the up Path at index 0 and the down Path at
            // index 1, both White-filled and Collapsed.
            DockPanel dp = new DockPanel();
            Grid panel = new Grid();
            panel.Margin=new Thickness (0,0,4,0);
            Path path1 = new Path();
            path1.Width =10;
            path1.Height =8.5;
            // Stretch.Fill scales the geometry into the fixed 10 × 8.5 box, so absolute
            // coordinates such as 360,191 set only the triangle's shape, not its position.
            path1.Stretch= Stretch.Fill;
            path1.StrokeLineJoin= PenLineJoin.Round;
            path1.Stroke = Brushes.Transparent;
            path1.Fill =Brushes.White;
            Path path2;

            StreamGeometry data = new StreamGeometry();
            data.FillRule = FillRule.Nonzero;
            // Open a new StreamGeometryContext that can be used to describe this StreamGeometry 
            // object's contents. 
            using (StreamGeometryContext ctx = data.Open())
            {
                // The apex at y 191 sits above the base at y 204.82, so this triangle points up;
                // the last LineTo returns to the start point, and no segment is stroked, only
                // filled.
                ctx.BeginFigure(new Point(360, 191), true /* is filled */, true /* is closed */);

                ctx.LineTo(new Point(352.021, 204.82), false /* is stroked */,false /* is smooth join */);

                ctx.LineTo(new Point(367.979, 204.82), false /* is stroked */,false /* is smooth join */);

                ctx.LineTo(new Point(360, 191), false /* is stroked */, false /* is smooth join */);

            }
            path1.Data =data;
            path1.Visibility = Visibility.Collapsed;


            
            
            path2 = new Path();
            path2.Width = 10;
            path2.Height = 8.5;
            path2.Stretch = Stretch.Fill;
            path2.StrokeLineJoin = PenLineJoin.Round;
            path2.Stroke = Brushes.Transparent;
            path2.Fill = Brushes.White;

            data = new StreamGeometry();
            data.FillRule = FillRule.Nonzero;
            // Open a new StreamGeometryContext that can be used to describe this StreamGeometry 
            // object's contents. 
            using (StreamGeometryContext ctx = data.Open())
            {
                // Mirror of the first triangle: the apex at y 204.82 lies below the base at y 191,
                // so this one points down.
                ctx.BeginFigure(new Point(360, 204.82), true /* is filled */, true /* is closed */);

                ctx.LineTo(new Point(367.979, 191), false /* is stroked */, false /* is smooth join */);

                ctx.LineTo(new Point(352.021, 191), false /* is stroked */, false /* is smooth join */);

                ctx.LineTo(new Point(360, 204.82), false /* is stroked */, false /* is smooth join */);

            }
            path2.Data = data;
            path2.Visibility = Visibility.Collapsed;
            panel.Children.Add(path1);
            panel.Children.Add(path2);
            // Dock.Right keeps the arrow Grid at the right edge of the DockPanel.
            DockPanel.SetDock(panel, Dock.Right);
            dp.Children.Add(panel);
           
            return dp;
        }


    }
}

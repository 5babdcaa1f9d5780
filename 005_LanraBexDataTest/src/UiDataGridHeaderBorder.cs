/*
 * A Border used as a DataGrid column header that shows header state through its child. IsHovered
 * and SortDirection have change callbacks that reach into Child: they expect a DockPanel whose
 * first child is a Grid holding an up arrow Path at index 0 and a down arrow Path at index 1.
 * GenerateVisualChild builds exactly that layout. Each callback returns without doing anything
 * when the child tree has a different shape. IsClickable, IsPressed, SeparatorBrush and
 * SeparatorVisibility have no callbacks. They only store values for bindings, styles or templates
 * to read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace LanraBex.DataTest
{
    public class UiDataGridHeaderBorder : Border
    {
        /// <summary>
        /// The Loaded handler is attached here and removes itself on its first run.
        /// </summary>
        public UiDataGridHeaderBorder()
        {
            this.Loaded += new RoutedEventHandler(UiDataGridHeaderBorder_Loaded);
        }

        /// <summary>
        /// Detaching on the first Loaded means later reloads of the same instance, for example
        /// after it is moved in the visual tree, do not run this handler again.
        /// </summary>
        private void UiDataGridHeaderBorder_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= UiDataGridHeaderBorder_Loaded;
        }

        /// <summary>
        /// 表示是否悬停在列头
        /// </summary>
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register(
       "IsHovered",
       typeof(bool),
       typeof(UiDataGridHeaderBorder),
       new PropertyMetadata(false, (sender, e) =>
           {
               // The callback belongs to IsHoveredProperty, so it only ever runs for changes to
               // IsHovered.
               UiDataGridHeaderBorder _this = sender as UiDataGridHeaderBorder;
               if (_this != null && e.Property.Name == "IsHovered")
               {
                   // Only a DockPanel child is tinted. Any other child, or no child, leaves the
                   // header as it is.
                   DockPanel _container = _this.Child as DockPanel;
                   if (_container == null)
                   {
                       return;
                   }
                   bool _value = (bool)e.NewValue;
                   if (_value)
                   {
                        // A new brush is created on each hover: alpha 30 of 255 over pure blue, a
                        // faint translucent blue tint.
                        _container.Background = new SolidColorBrush(Color.FromArgb(30, 0, 0, 255));
                   }
                   else
                   {
                       // Leaving hover sets a transparent brush, which replaces any background the
                       // panel was given before.
                       _container.Background = Brushes.Transparent;
                   }
               }
           })
       );

        /// <summary>
        /// 表示是否可点击
        /// </summary>
        public static readonly DependencyProperty IsClickableProperty = DependencyProperty.Register(
        "IsClickable",
        typeof(bool),
        typeof(UiDataGridHeaderBorder),
        new PropertyMetadata(false)
        );

        /// <summary>
        /// 表示是否按下左键
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
        "IsPressed",
        typeof(bool),
        typeof(UiDataGridHeaderBorder),
        new PropertyMetadata(false)
        );

        /// <summary>
        /// 列排列方向
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
        "SortDirection",
        typeof(ListSortDirection?),
        typeof(UiDataGridHeaderBorder),
        new PropertyMetadata(null, (sender, e) =>
            {
                // The default SortDirection of null does not raise this callback, so the arrows
                // start in the state GenerateVisualChild gives them, which is both hidden.
                UiDataGridHeaderBorder _this = sender as UiDataGridHeaderBorder;
                if (_this != null && e.Property.Name == "SortDirection")
                {
                    ListSortDirection? _value = (ListSortDirection?)e.NewValue;
                       
                    DockPanel _container = _this.Child as DockPanel;
                    // The DockPanel must have at least one child, because its first child is the
                    // sort Grid.
                    if (_container == null||_container.Children==null||_container.Children.Count==0)
                    {
                        return;
                    }

                    Grid _sortGrid = _container.Children[0] as Grid;
                    // At least two children are needed, because indexes 0 and 1 are read as the up
                    // and down arrows.
                    if (_sortGrid == null || _sortGrid.Children == null || _sortGrid.Children.Count < 2)
                    {
                        return;
                    }

                    // The order matters: index 0 is taken as the up arrow and index 1 as the down
                    // arrow, matching the Add order in GenerateVisualChild.
                    Path _upPath = _sortGrid.Children[0] as Path;
                    Path _downPath = _sortGrid.Children[1] as Path;
                    if (_upPath != null && _downPath != null)
                    {
                        // No sort direction hides both arrows, so neither up nor down appears.
                        if (!_value.HasValue)
                        {
                            _upPath.Visibility = Visibility.Hidden;
                            _downPath.Visibility = Visibility.Hidden;
                            return;
                        }

                        // Ascending shows only the up arrow. Every other non-null value, which for
                        // ListSortDirection means Descending, shows only the down arrow.
                        if (_value == ListSortDirection.Ascending)
                        {
                            _upPath.Visibility = Visibility.Visible;
                            _downPath.Visibility = Visibility.Hidden;

                        }
                        else
                        {
                            // Hidden rather than Collapsed keeps the arrow's space reserved, so
                            // the header layout does not shift when the direction changes.
                            _upPath.Visibility = Visibility.Hidden;
                            _downPath.Visibility = Visibility.Visible;
                        }

                    }
                }
            })
      );

        /// <summary>
        /// 分隔线
        /// </summary>
        public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register(
        "SeparatorBrush",
       typeof(Brush),
       typeof(UiDataGridHeaderBorder),
       new PropertyMetadata(null)
       );

        /// <summary>
        /// 分隔线显示状态
        /// </summary>
        public static readonly DependencyProperty SeparatorVisibilityProperty = DependencyProperty.Register(
        "SeparatorVisibility",
        typeof(Visibility),
        typeof(UiDataGridHeaderBorder),
        new PropertyMetadata(Visibility.Visible)
        );

        /// <summary>
        /// 是否悬停在列头
        /// </summary>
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
        /// 是否可点击
        /// </summary>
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
        /// 是否按下左键
        /// </summary>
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
        /// 列排列方向
        /// </summary>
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

        /// <summary>
        /// 分割线
        /// </summary>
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
        /// 分割线显示状态
        /// </summary>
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
        /// Builds the child layout that the IsHovered and SortDirection callbacks expect: a
        /// DockPanel holding one Grid with the up arrow added first and the down arrow second.
        /// </summary>
        private DockPanel GenerateVisualChild()
        {
            DockPanel container = new DockPanel();

            Grid _sortGrid = new Grid();
            // The 4-unit right margin keeps the arrows off the header's right edge.
            _sortGrid.Margin = new Thickness(0, 0, 4, 0);

            Path _upPath = new Path();
            _upPath.Width = 10;
            _upPath.Height = 8.5;
            // Stretch.Fill scales the geometry to the 10 by 8.5 box, so the raw coordinates below
            // only set the triangle's shape, not its size or position.
            _upPath.Stretch = Stretch.Fill;
            _upPath.StrokeLineJoin = PenLineJoin.Round;
            _upPath.Stroke = Brushes.Transparent;
            // The arrows are filled white with a transparent stroke, so only the fill is visible.
            _upPath.Fill = Brushes.White;
            _upPath.Data = new PathGeometry()
            {
                FillRule = FillRule.Nonzero,
                Figures = new PathFigureCollection()
                {
                    new PathFigure()
                    {
                        // A closed, filled triangle with its apex at (360,191) and its base at y
                        // 204.82, running from x 352.021 to 367.979: about 15.96 wide and 13.82
                        // tall, pointing up.
                        IsClosed=true,
                        StartPoint=new Point(360,191),
                        IsFilled=true,
                        Segments=new PathSegmentCollection()
                        {
                            new LineSegment()
                            {
                                // IsStroked false on every segment means no outline is drawn even
                                // if Stroke is changed later.
                                Point=new Point(352.021,204.82),
                                IsStroked=false
                            },
                            new LineSegment()
                            {
                                Point=new Point(367.979,204.82),
                                IsStroked=false
                            },
                            new LineSegment()
                            {
                                Point=new Point(360,191),
                                IsStroked=false
                            }
                        }
                    }
                }
            };
            // Starts hidden to match the default null SortDirection.
            _upPath.Visibility = Visibility.Hidden;

            // The down arrow uses the same size and brushes as the up arrow, so the two overlap in
            // the same Grid cell.
            Path _downPath = new Path();
            _downPath.Width = 10;
            _downPath.Height = 8.5;
            _downPath.Stretch = Stretch.Fill;
            _downPath.StrokeLineJoin = PenLineJoin.Round;
            _downPath.Stroke = Brushes.Transparent;
            _downPath.Fill = Brushes.White;
            _downPath.Data = new PathGeometry()
            {
                FillRule = FillRule.Nonzero,
                Figures = new PathFigureCollection()
                {
                    new PathFigure()
                    {
                        // The up triangle flipped vertically: the apex moves to y 204.82 and the
                        // base to y 191, so it points down.
                        IsClosed=true,
                        StartPoint=new Point(360,204.82),
                        IsFilled=true,
                        Segments=new PathSegmentCollection()
                        {
                            new LineSegment()
                            {
                                Point=new Point(367.979,191),
                                IsStroked=false
                            },
                            new LineSegment()
                            {
                                Point=new Point(352.021,191),
                                IsStroked=false
                            },
                            new LineSegment()
                            {
                                Point=new Point(360,204.82),
                                IsStroked=false
                            }
                        }
                    }
                }
            };
            // Also starts hidden, so a new header shows no sort arrow until SortDirection is set.
            _downPath.Visibility = Visibility.Hidden;

            // The up arrow must be added first, because the SortDirection callback reads index 0
            // as up and index 1 as down.
            _sortGrid.Children.Add(_upPath);
            _sortGrid.Children.Add(_downPath);

            // The sort Grid must be the panel's first child, because the callback reads
            // Children[0].
            container.Children.Add(_sortGrid);

            // As the DockPanel's only child, the Grid still takes the remaining space, since
            // LastChildFill is true by default. The right dock takes effect once other children
            // are added after it.
            DockPanel.SetDock(_sortGrid, Dock.Right);

            return container;
        }

    }
}

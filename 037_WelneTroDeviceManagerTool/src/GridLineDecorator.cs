using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 给内部的 ListView（GridView 视图）画表格线：每行底边一条横线，每列右边一条竖线，画在列表之上。
    /// 滚动、尺寸变化时自动重画；窗口最大化/还原后由 MainWindow 调用 DrawGridLines 重画。
    /// </summary>
    public class GridLineDecorator : Decorator
    {
        private readonly DrawingVisual m_Lines = new DrawingVisual();

        public static readonly DependencyProperty GridLineBrushProperty =
            DependencyProperty.Register("GridLineBrush", typeof(Brush), typeof(GridLineDecorator), new UIPropertyMetadata(Brushes.LightGray));

        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetValue(GridLineBrushProperty, value); }
        }

        public GridLineDecorator()
        {
            AddVisualChild(m_Lines);
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => DrawGridLines()));
            SizeChanged += (s, e) => DrawGridLines();
            Loaded += (s, e) => DrawGridLines();
        }

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < base.VisualChildrenCount)
            {
                return base.GetVisualChild(index);
            }
            return m_Lines;
        }

        /// <summary>
        /// 按当前显示的行与列重画表格线
        /// </summary>
        public void DrawGridLines()
        {
            using (DrawingContext dc = m_Lines.RenderOpen())
            {
                ListView list = Child as ListView;
                if (list == null || !list.IsVisible || list.Items.Count == 0)
                {
                    return;
                }
                Pen pen = new Pen(GridLineBrush, 1);
                pen.Freeze();
                double top = double.NaN, bottom = double.NaN, left = 0;
                foreach (object item in list.Items)
                {
                    FrameworkElement row = list.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (row == null || !row.IsVisible)
                    {
                        continue;
                    }
                    Point p = row.TranslatePoint(new Point(0, row.ActualHeight), this);
                    if (p.Y < 0 || p.Y > ActualHeight)
                    {
                        continue;
                    }
                    if (double.IsNaN(top))
                    {
                        top = p.Y - row.ActualHeight;
                        left = p.X;
                    }
                    bottom = p.Y;
                    dc.DrawLine(pen, new Point(0, p.Y), new Point(ActualWidth, p.Y));
                }
                GridView view = list.View as GridView;
                if (view != null && !double.IsNaN(top))
                {
                    double x = left;
                    foreach (GridViewColumn column in view.Columns)
                    {
                        x += column.ActualWidth;
                        if (x > ActualWidth)
                        {
                            break;
                        }
                        dc.DrawLine(pen, new Point(x, System.Math.Max(0, top)), new Point(x, bottom));
                    }
                }
            }
        }
    }
}

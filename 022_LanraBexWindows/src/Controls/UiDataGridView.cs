/*
 * Extends DataGrid to track which items sit in the viewport and to show a one-based row number in
 * any DataGridOrderColumn cell. After the template is applied it looks up a ScrollViewer by the
 * name DG_ScrollViewer, collapses the Button found in its first Grid child and listens for
 * scrolling; scrolls that change the first visible item or the viewport height, and changes to the
 * items source's default collection view, raise RowsInViewChanged. Rows renumber themselves on
 * each layout update, and RefreshOrder renumbers the visible rows with a few timed retries. Row
 * lookup by screen point, grid-relative point or cursor position builds on GetRowsInView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Data;
using System.Collections.Specialized;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// Two 32-bit ints in the order X then Y, the layout GetCursorPos fills through P/Invoke.
    /// </summary>
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }


    public class UiDataGridView : DataGrid
    {
        /// <summary>
        /// Stays -1 until the first ScrollChanged records a viewport snapshot.
        /// </summary>
        int m_firstItemIndexInView = -1;
        object m_firstItemInView;
        /// <summary>
        /// -1 marks that no snapshot has been taken; together with a null m_firstItemInView it
        /// makes ScrollChanged record values without raising RowsInViewChanged.
        /// </summary>
        double m_itemCountInView = -1;

        /// <summary>
        /// Written by SetOrder: true when the last row it examined had an order column cell, false
        /// when the row had cells but none in that column.
        /// </summary>
        bool m_shouldSetOrder = false;

        Popup m_pageRemainCountTipPanel;
        TextBlock m_pageRemainTip;

        public static readonly DependencyProperty ShouldShowOrderProperty
            = DependencyProperty.Register("ShouldShowOrder", typeof(bool), typeof(UiDataGridView), new UIPropertyMetadata(false));


        public bool ShouldShowOrder
        {
            get { return (bool)GetValue(ShouldShowOrderProperty); }
            set { SetValue(ShouldShowOrderProperty, value); }
        }
        /// <summary>
        /// Holds the pending RefreshOrder retry; a new timer replaces any earlier one after
        /// stopping it, so only one retry from here is waiting at a time.
        /// </summary>
        System.Windows.Threading.DispatcherTimer m_setOrderTimer;
        /// <summary>
        /// Remembers the LayoutUpdated handler given to each row container. LoadingRow fires again
        /// when a container is reused for another item, and this lookup keeps the row from being
        /// subscribed twice; the weak keys do not keep discarded rows alive.
        /// </summary>
        ConditionalWeakTable<DataGridRow, EventHandler> m_rowLayoutHandlers = new ConditionalWeakTable<DataGridRow, EventHandler>();

        public UiDataGridView()
        {
            // Columns must be declared explicitly, for example a DataGridOrderColumn for row
            // numbers.
            AutoGenerateColumns = false;
            this.Loaded += new RoutedEventHandler(UiDataGridView_Loaded);
            LoadingRow += new EventHandler<DataGridRowEventArgs>(UiDataGridView_LoadingRow);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(UiDataGridView_PreviewMouseLeftButtonUp);
        }

        void UiDataGridView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideRemainPageCountTip();
        }

        /// <summary>
        /// Runs each time a row container is prepared for an item, including reuse under
        /// virtualization.
        /// </summary>
        void UiDataGridView_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            EventHandler existingHandler;
            if (m_rowLayoutHandlers.TryGetValue(e.Row, out existingHandler))
                return;
            e.Row.Loaded += new RoutedEventHandler(Row_Loaded);
            // The handler captures this row, so the row rewrites its own number on every layout
            // pass; that keeps the number right after the container is moved to a different item.
            EventHandler layoutHandler = new EventHandler((obj, args) =>
            {
                SetOrder(e.Row);
            });
            m_rowLayoutHandlers.Add(e.Row, layoutHandler);
            e.Row.LayoutUpdated += layoutHandler;
        }

        void Row_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Looks for the row's first cell in a DataGridOrderColumn and writes GetIndex() + 1 into
        /// its orderHolder TextBlock, so the item at index 0 shows 1 and index 9 shows 10. If the
        /// row or its cell list is null, m_shouldSetOrder is left unchanged.
        /// </summary>
        private void SetOrder(DataGridRow dataGridRow)
        {
            bool? shouldSetOrder = null;
            if (dataGridRow != null)
            {
                List<DataGridCell> DataGridCells = dataGridRow.GetDataGridCells();
                if (DataGridCells != null)
                {
                    shouldSetOrder = false;
                    foreach (DataGridCell dataGridCell in DataGridCells)
                    {
                        if (dataGridCell.Column is DataGridOrderColumn)
                        {
                            var presenter = dataGridCell.Content as ContentPresenter;
                            // The cell content is not a ContentPresenter yet, so the search ends
                            // with shouldSetOrder false; a later layout pass calls this again.
                            if (presenter == null)
                                break;
                            // FindName needs the presenter as the templated parent to look up the
                            // named element inside its generated template instance.
                            var tb = presenter.ContentTemplate.FindName("orderHolder", presenter) as TextBlock;
                            if (tb != null)
                            {
                                tb.Text = Convert.ToString(dataGridRow.GetIndex() + 1);
                            }
                            shouldSetOrder = true;
                            break;
                        }
                    }
                }
            }
            if (shouldSetOrder != null)
                m_shouldSetOrder = shouldSetOrder.Value;
        }

        void UiDataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(UiDataGridView_Loaded);
        }

        /// <summary>
        /// Init walks the template's visual tree, so it must run after base.OnApplyTemplate has
        /// built that tree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        #region 数据改变相关事件

        /// <summary>
        /// Subscribers are told when different rows may be on screen: after a scroll that changes
        /// the first visible item or the viewport height, and after any change to the items
        /// source's default collection view.
        /// </summary>
        public event EventHandler<EventArgs> RowsInViewChanged;
        private void OnRowsInViewChanged(EventArgs e)
        {
            if (RowsInViewChanged != null)
                RowsInViewChanged(this, e);
        }

        /// <summary>
        /// Without a DG_ScrollViewer in the template nothing is hooked up, and RowsInViewChanged
        /// then fires only for collection changes.
        /// </summary>
        private void Init()
        {
            ScrollViewer scrollViewer = GetItemScrollViewer();
            Button scrollButton = null;

            if (scrollViewer != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(scrollViewer);

                for (int i = 0; i < count; i++)
                {
                    var obj = VisualTreeHelper.GetChild(scrollViewer, i);

                    if (obj is Grid)
                    {
                        Grid topLeftCornerGrid = obj as Grid;
                        int gridCount = VisualTreeHelper.GetChildrenCount(topLeftCornerGrid);
                        // The loop keeps overwriting scrollButton, so the last Button among the
                        // Grid's direct children is the one collapsed.
                        for (int j = 0; j < gridCount; j++)
                        {
                            DependencyObject gridChild = VisualTreeHelper.GetChild(topLeftCornerGrid, j);
                            if (gridChild is Button)
                            {
                                scrollButton = gridChild as Button;
                            }
                        }
                        // Only the first Grid child is examined, even if it holds no Button.
                        break;
                    }

                }

                if (scrollButton != null)
                {
                    scrollButton.Visibility = Visibility.Collapsed;
                }

                scrollViewer.ScrollChanged += new ScrollChangedEventHandler(scrollViewer_ScrollChanged);
            }
        }


        /// <summary>
        /// Moves the CollectionChanged subscription from the old source's view to the new one, so a
        /// replaced collection stops raising RowsInViewChanged. GetDefaultView returns the same
        /// view for the same collection, and a new delegate for the same method on this instance
        /// compares equal, which is why the -= removes the handler added earlier.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            //换新的ItemsSource 的时候，使用CollectionViewSource注册集合改变事件
            if (oldValue != null)
            {
                ICollectionView icv = CollectionViewSource.GetDefaultView(oldValue);
                if (icv != null)
                {
                    icv.CollectionChanged -= new NotifyCollectionChangedEventHandler(icv_CollectionChanged);
                }
            }

            if (newValue != null)
            {
                ICollectionView icv = CollectionViewSource.GetDefaultView(newValue);
                if (icv != null)
                {
                    icv.CollectionChanged += new NotifyCollectionChangedEventHandler(icv_CollectionChanged);
                }
            }
        }

        void icv_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRowsInViewChanged(new EventArgs());
        }

        private ScrollViewer GetItemScrollViewer()
        {
            // The whole visual tree is searched on every call; GetRowsInView and the row lookups
            // pay this cost each time.
            ScrollViewer sv = this.GetDesignatedElement<ScrollViewer>(this, (t) =>
                {
                    return t.Name ==  "DG_ScrollViewer";
                });

            return sv;
        }

        /// <summary>
        /// 在Visual Tree中获取指定条件的第一个元素
        /// </summary>
        private T GetDesignatedElement<T>(DependencyObject parent, Predicate<T> predicate) where T : DependencyObject
        {
            // Direct children are checked first. Children of type T are tested with the predicate
            // (a null predicate takes the first one) and are not descended into; other children
            // are queued for a depth-first search in child order.
            T find = null;
            if (parent != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                List<DependencyObject> list = new List<DependencyObject>();

                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T)
                    {
                        find = child as T;

                        if (find == null)
                            continue;
                        if (predicate == null)
                            break;
                        if (predicate(find))
                            break;
                        continue;
                    }
                    list.Add(child);
                }

                // The recursion runs only when no child of type T was met at this level.
                if (find == null)
                {
                    foreach (DependencyObject child in list)
                    {
                        find = GetDesignatedElement<T>(child, predicate);
                        if (find != null)
                            break;
                    }
                }
            }

            return find;
        }

        /// <summary>
        /// VerticalOffset is used as the index of the first visible item and ViewportHeight as the
        /// number of items that fit, as under item-based scrolling. For example, offset 12 and
        /// height 8.5 make Items[12] the first item. Changing only the horizontal offset leaves
        /// both values equal, so no event is raised.
        /// </summary>
        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                double firstIndexInView = scrollViewer.VerticalOffset;
                double itemCntInView = scrollViewer.ViewportHeight;

                object itemAtFirstIndex = null;
                // Out-of-range offsets, such as any offset on an empty grid, leave the first item
                // null; the snapshot then stays null and the next scroll goes through the
                // recording branch again without raising the event.
                if (firstIndexInView >= 0 && firstIndexInView < Items.Count)
                    itemAtFirstIndex = Items[(int)firstIndexInView];


                if ((m_firstItemInView == null) || (m_itemCountInView == -1))
                {
                    m_firstItemIndexInView = (int)firstIndexInView;
                    m_firstItemInView = itemAtFirstIndex;
                    m_itemCountInView = itemCntInView;
                }
                else
                {
                    // != on object compares references, so a different item object at the same
                    // index also counts as a change.
                    if ((m_firstItemInView != itemAtFirstIndex) || (m_itemCountInView != itemCntInView))
                    {
                        m_firstItemIndexInView = (int)firstIndexInView;
                        m_firstItemInView = itemAtFirstIndex;
                        m_itemCountInView = itemCntInView;

                        OnRowsInViewChanged(new EventArgs());
                    }
                }
            }

            #region 提示剩余页数
            ShowRemainPageCountTip();
            #endregion
        }

        private void ShowRemainPageCountTip()
        {
        }

        /// <summary>
        /// Called on every left mouse button release over the grid.
        /// </summary>
        private void HideRemainPageCountTip()
        {
            if (m_pageRemainCountTipPanel != null)
            {
                m_pageRemainCountTipPanel.IsOpen = false;
            }
        }

        #endregion

        #region 排序相关方法
        /// <summary>
        /// Renumbers each realized row in the viewport and checks that their indexes run
        /// consecutively, such as 12, 13, 14. A gap or repeat, such as 12 then 14, means containers
        /// are not yet matched to their items, so another pass is scheduled 100 ms later.
        /// m_nTryTime counts these delayed passes across calls and nothing in this class resets it,
        /// so after five of them a gap no longer schedules another.
        /// </summary>
        public void RefreshOrder()
        {
            if (Items != null)
            {
                bool hasOrderRows = false;
                DataGridRow dataGridRow = null;
                bool allOrderNeedRefresh = true;
                int lastOrder = -1;
                foreach (var rowObj in GetRowsInView())
                {
                    // Items whose rows are not generated (virtualized away) have no container and
                    // are skipped.
                    dataGridRow = ItemContainerGenerator.ContainerFromItem(rowObj) as DataGridRow;
                    if (dataGridRow == null)
                        continue;
                    hasOrderRows = true;
                    SetOrder(dataGridRow);
                    // lastOrder is -1 only before the first realized row, which has nothing to
                    // compare with.
                    if (lastOrder != -1)
                        allOrderNeedRefresh = allOrderNeedRefresh && (lastOrder + 1 == dataGridRow.GetIndex());
                    lastOrder = dataGridRow.GetIndex();
                }

                if (hasOrderRows && !allOrderNeedRefresh && m_nTryTime < 5)
                {
                    if (m_setOrderTimer != null)
                        m_setOrderTimer.Stop();
                    m_setOrderTimer = new System.Windows.Threading.DispatcherTimer();
                    m_setOrderTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    m_setOrderTimer.Tick += new EventHandler(
                        (senderX, eX) =>
                        {
                            // Stopping first makes each timer tick only once; the nested
                            // RefreshOrder call may start a new timer.
                            m_setOrderTimer.Stop();
                            m_nTryTime++;
                            RefreshOrder();
                        });
                    m_setOrderTimer.Start();
                }
            }
        }
        private int m_nTryTime = 0;

        protected override void OnColumnDisplayIndexChanged(DataGridColumnEventArgs e)
        {
            base.OnColumnDisplayIndexChanged(e);
        }

        /// <summary>
        /// Turns the viewport into an index range: offset 12 and height 8.5 give beginIndex 12 and
        /// an end of (int)(12 + 8.5) = 20, and the loop takes indexes 12 through 20, one past the
        /// end so a partly visible last row is included. Indexes outside 0 to Items.Count - 1 are
        /// dropped, so an empty grid or a missing scroll viewer gives an empty list.
        /// </summary>
        public List<object> GetRowsInView()
        {
            List<object> result = new List<object>();
            ScrollViewer viewer = GetItemScrollViewer();
            if (viewer == null)
                return result;
            int beginIndex = (int)viewer.VerticalOffset;
            int viewportItemCount = (int)(beginIndex + viewer.ViewportHeight);
            int itemCount = Items.Count;
            for (int i = beginIndex; i < viewportItemCount + 1; i++)
            {
                if (i >= 0 && i < itemCount)
                    result.Add(Items[i]);
            }
            return result;
        }

        /// <summary>
        /// 根据屏幕坐标获取对应DataGridRow
        /// </summary>
        public DataGridRow RowFromPosition(Point screenPoint)
        {
            // Rows are tried in viewport order and the first one whose bounds contain the point
            // wins; null means the point is over no visible row.
            DataGridRow result = null;
            List<object> rows = GetRowsInView();
            if ((rows != null) && (rows.Count > 0))
            {
                foreach (object curitem in rows)
                {
                    DataGridRow dgRow = ItemContainerGenerator.ContainerFromItem(curitem) as DataGridRow;
                    // PointFromScreen throws for a visual that is not connected to a
                    // PresentationSource, so such rows are skipped.
                    if ((dgRow != null) && (PresentationSource.FromVisual(dgRow) != null))
                    {
                        Point curPoint = dgRow.PointFromScreen(screenPoint);
                        // The bounds are in the row's own coordinates, the same space curPoint was
                        // converted into.
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(dgRow);
                        bounds.Width -= 30; // 拖拽区域不包括操作列
                        if (dgRow != null && bounds.Contains(curPoint))
                        {
                            result = dgRow;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 根据相对于当前dataGridView的坐标获取对应DataGridRow
        /// </summary>
        /// <param name="dataGridViewPoint">相针对于当前dataGridView的坐标</param>
        public DataGridRow RowFromRelativePosition(Point dataGridViewPoint)
        {
            // Converts to screen coordinates so the same per-row PointFromScreen test in
            // RowFromPosition can be reused.
            Point ptMouse = this.PointToScreen(dataGridViewPoint);
            DataGridRow row = RowFromPosition(ptMouse);
            return row;
        }

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        public DataGridRow RowFromMousePos()
        {
            DataGridRow row = null;
            POINT p;
            // GetCursorPos reports screen pixels, the space PointFromScreen expects, so no DPI
            // conversion is applied; if the call fails the result is null.
            if (GetCursorPos(out p))
            {
                Point pt = new Point(p.X, p.Y);
                row = RowFromPosition(pt);
            }
            return row;
        }

        #endregion

        #region 数据更新相关的方法

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }
        #endregion
    }

    /// <summary>
    /// Ignores its input: Convert yields false, and ConvertBack yields
    /// DependencyProperty.UnsetValue, which a binding takes as no value to write back.
    /// </summary>
    public class ValueConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }

        #endregion
    }
    
    /// <summary>
    /// The cell template has no binding; the number shown comes only from UiDataGridView.SetOrder
    /// writing into the orderHolder TextBlock.
    /// </summary>
    public class DataGridOrderColumn : DataGridTemplateColumn
    {
        public DataGridOrderColumn()
            : base()
        {
            CellTemplate = CreateDefaultTemplate();
            
        }

        /// <summary>
        /// The x:Name orderHolder must match the name SetOrder passes to FindName; renaming it in
        /// one place only leaves the cells blank. Each column instance parses its own copy of the
        /// template.
        /// </summary>
        private DataTemplate CreateDefaultTemplate()
        {
            // The two xmlns declarations are needed for XamlReader.Parse to resolve the WPF
            // elements and x:Name.
            string template = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">" +
                "<Grid HorizontalAlignment=\"Center\" Margin=\"0,0,15,0\">" +
                    "<Grid.ColumnDefinitions>" +
                       "<ColumnDefinition/>" +
                       "<ColumnDefinition Width=\"Auto\"/>" +
                    "</Grid.ColumnDefinitions>" +
                    "<TextBlock Grid.Column=\"0\" x:Name=\"orderHolder\"" +
                           "                           HorizontalAlignment=\"Center\"" +
                           "                           VerticalAlignment=\"Center\"/>" +
                "</Grid>" + 
            "</DataTemplate>";
            DataTemplate datatlp = System.Windows.Markup.XamlReader.Parse(template) as DataTemplate;

            return datatlp;
        }
    }

    public static class DataGridRowHelper
    {
        /// <summary>
        /// The private overload returns cells last to first; reversing gives visual-tree order, so
        /// children [c0, c1, c2] are collected as [c2, c1, c0] and returned as [c0, c1, c2]. The
        /// result is null when the row is null or no cell is found.
        /// </summary>
        public static List<DataGridCell> GetDataGridCells(this DataGridRow dataGridRow)
        {
            List<DataGridCell> DataGridCells = null;
            if (dataGridRow != null)
            {
                DependencyObject parent = dataGridRow as DependencyObject;
                DataGridCells = GetDataGridCells(parent);
                if (DataGridCells != null)
                    DataGridCells.Reverse();
            }
            return DataGridCells;
        }

        /// <summary>
        /// Walks children from last to first. At the first level that has a DataGridCell, it takes
        /// that child and every earlier sibling in descending index order. Otherwise it recurses
        /// into each child, last first, and stops at the first subtree that yields cells.
        /// </summary>
        private static List<DataGridCell> GetDataGridCells(DependencyObject parent)
        {
            List<DataGridCell> DataGridCells = null;
            if (parent != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = count - 1; i >= 0; i--)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child is DataGridCell)
                    {
                        DataGridCells = new List<DataGridCell>();
                        for (int j = i; j >= 0; j--)
                        {
                            child = VisualTreeHelper.GetChild(parent, j);
                            DataGridCells.Add(child as DataGridCell);
                        }
                        break;
                    }
                    DataGridCells = GetDataGridCells(child);
                    if (DataGridCells != null)
                        break;
                }
            }

            return DataGridCells;
        }
    }
}

/*
 * Extends the WPF DataGrid with multi-column sorting, row numbering and viewport queries. With
 * CanMultiSort on, the Sorting handler intercepts each header click and UpdateSortDescription
 * records it in a dictionary and a list that share the same UiSortDescription objects. It then
 * announces the change through SortDescriptionChanged, and the grid's own handler installs or
 * removes a MultiColumnSortCompare as the view's CustomSort before the view is refreshed. Loading
 * rows get LayoutUpdated handlers, and SetOrder writes each row's one-based index into a
 * DataGridOrderColumn cell. Scroll and collection changes raise RowsInViewChanged, and a new
 * ItemsSource clears all sort rules.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq;
using LanraBex.Windows.Helper;
using System.Windows.Input;
using System.Windows.Data;
using WelneTro;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class UiDataGridView : DataGrid
    {
        #region	Public Properties

        /// <summary>
        /// Exists only while CanMultiSort is true. It is rebuilt each time the property becomes
        /// true, and it is dropped, after its TestControl is cleared, each time the property
        /// becomes false.
        /// </summary>
        private ToolTipHelper ToolTipHelper;

        /// <summary>
        /// Compared by reference in scrollViewer_ScrollChanged; together with m_itemCountInView it
        /// decides whether RowsInViewChanged is raised.
        /// </summary>
        private object m_firstItemInView;//收集第一个呈现在视图中的项。

        /// <summary>
        /// Returns the live list, not a copy. Its order is the order in which columns were last
        /// clicked, because re-clicking a listed column moves it to the end. Changing the list
        /// directly bypasses m_sortDescriptionDic, which has to stay in step with it.
        /// </summary>
        public List<UiSortDescription> SortDescriptionList
        {
            get
            {
                return m_sortDescriptionList;
            }
        }

        /// <summary>
        /// Defaults to false. The Sorting handler reads it on every header click, so a change
        /// affects the next click; the change callback itself only builds or removes the header
        /// tooltip.
        /// </summary>
        public static readonly DependencyProperty CanMultiSortProperty =
            DependencyProperty.Register("CanMultiSort", typeof(bool), typeof(UiDataGridView),
            new UIPropertyMetadata(false, onCanMultiSortChanged));

        public bool CanMultiSort
        {
            get
            {
                return (bool)GetValue(CanMultiSortProperty);
            }

            set
            {
                SetValue(CanMultiSortProperty, value);
            }
        }

        /// <summary>
        /// Acts only when d is a UiDataGridView. Turning the property on replaces any previous
        /// helper with a new one whose content is a UiDataGridViewToolTip tied to this grid.
        /// Turning it off only detaches the helper and leaves the collected sort rules untouched.
        /// </summary>
        static void onCanMultiSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UiDataGridView dataGridView = d as UiDataGridView;
            if (dataGridView != null)
            {
                if (dataGridView.CanMultiSort)
                {
                    dataGridView.ToolTipHelper = new ToolTipHelper();
                    dataGridView.ToolTipHelper.TestControl = dataGridView;
                    UiDataGridViewToolTip dataGridViewToolTip = new UiDataGridViewToolTip();
                    dataGridViewToolTip.DataGridView = dataGridView;
                    dataGridView.ToolTipHelper.ToolTipContent = dataGridViewToolTip;
                    // Decides, for a pointer position relative to the grid, whether the tooltip
                    // may show.
                    dataGridView.ToolTipHelper.ShouldShowToolTipFunc = new Func<Point, Boolean>((point) =>
                    {
                        bool isHitsHeader = false;

                        // The filter lets the hit test descend into every element, and the result
                        // callback stops at the first UiDataGridHeaderBorder it meets.
                        VisualTreeHelper.HitTest(dataGridView, new HitTestFilterCallback(dependencyObject =>
                        {
                            return HitTestFilterBehavior.Continue;

                        }), new HitTestResultCallback((hitTestResult) =>
                        {
                            if (hitTestResult.VisualHit is UiDataGridHeaderBorder)
                            {
                                isHitsHeader = true;
                                return HitTestResultBehavior.Stop;
                            }

                            return HitTestResultBehavior.Continue;
                        }), new PointHitTestParameters(point));

                        // Example: over a header while two rules are recorded the result is true;
                        // over a header with no rules, or over a cell, it is false.
                        if (isHitsHeader)
                        {
                            if (dataGridView.SortDescriptionList.Count > 0)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    });
                }
                else
                {
                    if (dataGridView.ToolTipHelper != null)
                    {
                        dataGridView.ToolTipHelper.TestControl = null;
                    }
                    dataGridView.ToolTipHelper = null;
                }
            }
        }
        #endregion

        #region Private Member
        /// <summary>
        /// Single-shot retry timer for RefreshOrder; each retry makes a new one after stopping the
        /// previous one.
        /// </summary>
        private DispatcherTimer m_setOrderTimer;//设置Order定时器。
        /// <summary>
        /// True after SetOrder finds an order column among a row's cells, and false when the cells
        /// were read but none belongs to one. It is left unchanged when no cells could be read.
        /// </summary>
        private bool m_shouldSetOrder;//根据此值设置Order顺序。
        private Popup m_pageRemainCountTipPanel;
        private TextBlock m_pageRemainTip;
        /// <summary>
        /// Counts the delayed retries RefreshOrder has run; no retry is scheduled once it reaches
        /// 5.
        /// </summary>
        private int m_nTryTime;
        /// <summary>
        /// The -1 values mean that no scroll change has been recorded yet, so the first
        /// ScrollChanged only records a baseline.
        /// </summary>
        private int m_firstItemIndexInView = -1;
        private double m_itemCountInView = -1d;
        #endregion

        #region Constructor
        /// <summary>
        /// UiDataGridView Construcotr,初始化模板。
        /// </summary>
        public UiDataGridView()
        {
            // Looks up a style stored under this type's key in the application resources; when
            // none is found, the default DataGrid style stays.
            Style newStyle = Application.Current.Resources[typeof(UiDataGridView)] as Style;

            if (newStyle != null)
            {
                Style = newStyle;
                // Applying the template here can run OnApplyTemplate, and so Init, during
                // construction, which hooks the scroll viewer before the grid is loaded.
                ApplyTemplate();
            }
            // Columns must be declared, because none are generated from the item properties.
            this.AutoGenerateColumns = false;
            Loaded += UiDataGridView_Loaded;
            LoadingRow += UiDataGridView_LoadingRow;
            PreviewMouseLeftButtonUp += UiDataGridView_PreviewMouseLeftButtonUp;
            // Both collections are created before the sort handlers are attached, because every
            // handler path reads them.
            m_sortDescriptionDic = new Dictionary<string, UiSortDescription>();
            m_sortDescriptionList = new List<UiSortDescription>();
            Sorting += UiDataGridView_Sorting;
            // Attached in the constructor, so this handler runs before any subscriber added later,
            // and the comparer is already in place when those subscribers are told of a change.
            SortDescriptionChanged += DataPresenter_SortDescriptionChanged;
        }

        /// <summary>
        /// Keeps the tooltip and the view in step with the rules. The tooltip gets the same list
        /// instance, an empty list removes the custom comparer, and a non-empty list makes sure one
        /// is installed.
        /// </summary>
        private void DataPresenter_SortDescriptionChanged(object sender, EventArgs e)
        {
            if (ToolTipHelper != null && ToolTipHelper.ToolTipContent != null)
            {
                (ToolTipHelper.ToolTipContent as UiDataGridViewToolTip).SortDescriptionList = SortDescriptionList;
            }

            if (SortDescriptionList.Count == 0)
            {
                RemoveMultiSort();
            }
            else
            {
                TryApplyMultiSort();
            }
        }

        /// <summary>
        /// Without CanMultiSort the event is left alone and the DataGrid sorts by one column as
        /// usual. With it, the finally block always sets Handled, which suppresses the built-in
        /// sort even when updating the rules throws; such failures are only logged through
        /// TestHelper.
        /// </summary>
        private void UiDataGridView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (CanMultiSort)
            {
                try
                {
                    try
                    {
                        if (ItemsSource != null)
                        {
                            ICollectionView icv = CollectionViewSource.GetDefaultView(ItemsSource);
                            if (icv != null)
                            {
                                // Order matters here: updating the rules raises
                                // SortDescriptionChanged, which installs the comparer, and only
                                // then does Refresh re-sort the view with it.
                                UpdateSortDescription(e.Column);
                                icv.Refresh();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(String.Format("更新排序规则失败, 原因: {0}", ex.Message), true);
                    }

                }
                finally
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Debounces refreshes by discarding any pending timer on each call. Calls at 0, 100 and
        /// 150 ms therefore produce a single refresh 200 ms after the last call, near 350 ms.
        /// </summary>
        private void StartRefreshSort()
        {
            StopRefreshSort();
            m_dispatcherTimerRefreshSort = new DispatcherTimer();
            m_dispatcherTimerRefreshSort.Interval = TimeSpan.FromMilliseconds(200);
            m_dispatcherTimerRefreshSort.Tick += m_dispatcherTimerRefreshSort_Tick;
            m_dispatcherTimerRefreshSort.Start();
        }

        /// <summary>
        /// Stopping first makes the timer fire only once per StartRefreshSort call.
        /// </summary>
        private void m_dispatcherTimerRefreshSort_Tick(object sender, EventArgs e)
        {
            StopRefreshSort();
            RefreshSortCore();
        }

        /// <summary>
        /// Unsubscribes before dropping the reference, so a stopped timer no longer calls back into
        /// the grid.
        /// </summary>
        private void StopRefreshSort()
        {
            if (null != m_dispatcherTimerRefreshSort)
            {
                m_dispatcherTimerRefreshSort.Tick -= m_dispatcherTimerRefreshSort_Tick;
                m_dispatcherTimerRefreshSort.Stop();
                m_dispatcherTimerRefreshSort = null;
            }
        }

        /// <summary>
        /// Deferred variant of RefreshSortCore; does nothing unless multi-sort is on and at least
        /// one rule exists.
        /// </summary>
        public void RefreshSort()
        {
            if (CanMultiSort && SortDescriptionList.Count > 0)
            {
                StartRefreshSort();
            }
        }

        /// <summary>
        /// Re-sorts at once by refreshing the default view, which reapplies the comparer already
        /// installed. Errors are logged, not thrown.
        /// </summary>
        public void RefreshSortCore()
        {
            if (CanMultiSort && SortDescriptionList.Count > 0)
            {
                try
                {
                    if (ItemsSource != null)
                    {
                        ICollectionView icv = CollectionViewSource.GetDefaultView(ItemsSource);
                        if (icv != null)
                        {
                            icv.Refresh();
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(String.Format("更新排序规则失败, 原因: {0}", ex.Message), true);
                }
            }
        }

        /// <summary>
        /// Only in multi-sort mode, clears every rule and every column arrow; the event this raises
        /// then removes the custom comparer.
        /// </summary>
        public void ClearMultiSort()
        {
            if (CanMultiSort)
            {
                ClearSortDescription();
            }
        }

        /// <summary>
        /// Matches by PathName rather than by reference, so any description with the right path
        /// works, and the stored instance is what gets removed from both collections. Only the
        /// first column whose SortMemberPath equals that path loses its arrow. The change event is
        /// raised only when a rule was actually found.
        /// </summary>
        public void RemoveMultiSort(UiSortDescription uiSortDescription)
        {
            UiSortDescription uiSortDescriptionTmp;
            if (m_sortDescriptionDic != null && uiSortDescription != null && !String.IsNullOrEmpty(uiSortDescription.PathName) && m_sortDescriptionDic.TryGetValue(uiSortDescription.PathName, out uiSortDescriptionTmp))
            {
                m_sortDescriptionDic.Remove(uiSortDescriptionTmp.PathName);
                m_sortDescriptionList.Remove(uiSortDescriptionTmp);

                foreach (DataGridColumn dataGridColumn in Columns)
                {
                    if (dataGridColumn.SortMemberPath == uiSortDescriptionTmp.PathName)
                    {
                        dataGridColumn.SortDirection = ListSortDirection.Ascending;//使GUI Refresh;
                        dataGridColumn.SortDirection = null;
                        break;
                    }
                }
                OnSortDescriptionChanged(new EventArgs());
            }
        }

        /// <summary>
        /// Adds or toggles the rule for the clicked column. Example: clicking Name gives [Name
        /// ascending], then clicking Age gives [Name, Age], then clicking Name again flips it to
        /// descending and moves it last, giving [Age, Name]. Columns without a SortMemberPath are
        /// ignored, and the header text is captured only when a rule is first created.
        /// </summary>
        private void UpdateSortDescription(DataGridColumn dataGridColumn)
        {
            if (dataGridColumn != null && m_sortDescriptionDic != null && m_sortDescriptionList != null && ItemsSource != null)
            {
                string sortMemberPath = dataGridColumn.SortMemberPath;
                if (!String.IsNullOrEmpty(sortMemberPath))
                {
                    UiSortDescription uiSortDescription;
                    ListSortDirection listSortDirection = ListSortDirection.Ascending;
                    if (m_sortDescriptionDic.TryGetValue(sortMemberPath, out uiSortDescription))
                    {
                        // A new rule starts ascending, and an existing one flips between the two
                        // directions.
                        switch (uiSortDescription.Direction)
                        {
                            case ListSortDirection.Ascending:
                                {
                                    listSortDirection = ListSortDirection.Descending;
                                }
                                break;
                            case ListSortDirection.Descending:
                                {
                                    listSortDirection = ListSortDirection.Ascending;
                                }
                                break;
                        }
                        uiSortDescription.Direction = listSortDirection;
                        // Removing and then adding moves the rule to the end of the list.
                        m_sortDescriptionList.Remove(uiSortDescription);
                        m_sortDescriptionList.Add(uiSortDescription);
                    }
                    else
                    {
                        uiSortDescription = new UiSortDescription(sortMemberPath, listSortDirection);
                        if (dataGridColumn.Header != null)
                        {
                            uiSortDescription.Header = dataGridColumn.Header.ToString();
                        }
                        m_sortDescriptionDic.Add(sortMemberPath, uiSortDescription);
                        m_sortDescriptionList.Add(uiSortDescription);
                    }

                    if (uiSortDescription != null)
                    {
                        // Only the clicked column's arrow is set here; the other columns keep the
                        // arrows they already show.
                        dataGridColumn.SortDirection = uiSortDescription.Direction;
                    }

                    OnSortDescriptionChanged(new EventArgs());

                }
            }
        }

        /// <summary>
        /// Returns null for an empty path or for a path with no recorded rule.
        /// </summary>
        public UiSortDescription GetUiSortDescription(string pathName)
        {
            UiSortDescription uiSortDescription = null;
            if (!String.IsNullOrEmpty(pathName) && m_sortDescriptionDic != null)
            {
                m_sortDescriptionDic.TryGetValue(pathName, out uiSortDescription);
            }
            return uiSortDescription;
        }

        /// <summary>
        /// Any left-button release inside the grid closes the remaining-page popup, if one has been
        /// created.
        /// </summary>
        private void UiDataGridView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideRemainPageCountTip();
        }

        /// <summary>
        /// 处理当加载行时，订阅行排列完成事件和行的unloaded事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UiDataGridView_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Declared before assignment so that each lambda can refer to the others.
            RoutedEventHandler rowUnloaded = null;
            EventHandler layoutUpdated = null;
            RoutedEventHandler rowLoaded = null;

            rowUnloaded = new RoutedEventHandler((obj, args) =>
            {
                DataGridRow dataGridRow = e.Row;
                if (dataGridRow != null)
                {
                    if (rowUnloaded != null)
                    {
                        dataGridRow.Unloaded -= rowUnloaded;
                    }

                    if (layoutUpdated != null)
                    {
                        dataGridRow.LayoutUpdated -= layoutUpdated;
                    }

                    if (rowLoaded != null)
                    {
                        // Removing before adding keeps Loaded subscribed only once, even if
                        // Unloaded fires several times.
                        dataGridRow.Loaded -= rowLoaded;
                        dataGridRow.Loaded += rowLoaded;
                    }
                }
            });

            layoutUpdated = new EventHandler((obj, args) =>
            {
                DataGridRow dataGridRow = e.Row;
                if (dataGridRow != null)
                {
                    SetOrder(dataGridRow);
                }
            });

            rowLoaded = new RoutedEventHandler((obj, args) =>
            {
                e.Row.Loaded -= rowLoaded;
                e.Row.LayoutUpdated -= layoutUpdated;
                e.Row.LayoutUpdated += layoutUpdated;
                e.Row.Unloaded -= rowUnloaded;
                e.Row.Unloaded += rowUnloaded;
            });

            // Initial wiring; Loaded is attached only later, by the Unloaded handler.
            e.Row.LayoutUpdated -= layoutUpdated;
            e.Row.LayoutUpdated += layoutUpdated;
            e.Row.Unloaded -= rowUnloaded;
            e.Row.Unloaded += rowUnloaded;
        }

        /// <summary>
        /// 设置Order-列的行。
        /// </summary>
        /// <param name="dataGridRow"></param>
        private void SetOrder(DataGridRow dataGridRow)
        {
            List<DataGridCell> dataGridCellList;
            Nullable<bool> shouldSetOrder = default(Nullable<bool>);

            if (dataGridRow != null)
            {
                dataGridCellList = DataGridRowHelper.GetDataGridCells(dataGridRow);

                if (dataGridCellList != null)
                {
                    shouldSetOrder = false;

                    //查询order列。
                    foreach (DataGridCell dataGridCell in dataGridCellList)
                    {
                        if (dataGridCell.Column is DataGridOrderColumn)
                        {
                            ContentPresenter cp = dataGridCell.Content as ContentPresenter;
                            if (cp == null || cp.ContentTemplate == null)
                            {
                                break;
                            }

                            TextBlock orderHolder;

                            try
                            {
                                // FindName can throw when the template has not been applied to
                                // this presenter. That case is treated like a missing TextBlock,
                                // and the row still counts as having an order column.
                                orderHolder = cp.ContentTemplate.FindName("orderHolder", cp) as TextBlock;
                            }
                            catch
                            {
                                orderHolder = null;
                            }

                            if (orderHolder != null)
                            {
                                orderHolder.Text = Convert.ToString(dataGridRow.GetIndex() + 1);
                            }

                            shouldSetOrder = true;
                            break;
                        }
                    }
                }
            }

            // Null here means the row or its cell list was missing, in which case m_shouldSetOrder
            // keeps its previous value.
            if (shouldSetOrder != null)
            {
                m_shouldSetOrder = shouldSetOrder.Value;
            }
        }

        private void UiDataGridView_RowsInViewChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs once: it detaches itself on the first load and does nothing else.
        /// </summary>
        void UiDataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= UiDataGridView_Loaded;
        }

        /// <summary>
        /// Init runs every time a template is applied, including the ApplyTemplate call in the
        /// constructor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        /// <summary>
        /// 行在视图中发生改变的事件。
        /// </summary>
        public event EventHandler<EventArgs> RowsInViewChanged;

        private void OnRowsInViewChanged(EventArgs e)
        {
            if (RowsInViewChanged != null)
            {
                RowsInViewChanged(this, e);
            }
        }

        public static readonly DependencyProperty ShouldShowOrderProperty =
            DependencyProperty.Register("ShouldShowOrder", typeof(bool), typeof(UiDataGridView), new UIPropertyMetadata(false));

        public bool ShouldShowOrder
        {
            get
            {
                return (bool)GetValue(ShouldShowOrderProperty);
            }

            set
            {
                SetValue(ShouldShowOrderProperty, value);
            }
        }

        /// <summary>
        /// Finds the template's scroll viewer, hides the last Button directly inside its first Grid
        /// child, and subscribes to scrolling. Nothing happens when the template has no scroll
        /// viewer named DG_ScrollViewer.
        /// </summary>
        private void Init()
        {
            ScrollViewer scrollViewer = GetItemScrollViewer();

            Button button = null;
            if (scrollViewer != null)
            {
                #region GetButton

                DependencyObject obj;
                Grid grid;
                int childrenCount;

                childrenCount = VisualTreeHelper.GetChildrenCount(scrollViewer);
                for (int i = 0; i < childrenCount; i++)
                {
                    obj = VisualTreeHelper.GetChild(scrollViewer, i);
                    // Only the first Grid child is examined, because the loop ends after it.
                    if (obj is Grid)
                    {
                        grid = obj as Grid;
                        childrenCount = VisualTreeHelper.GetChildrenCount(grid);

                        for (int j = 0; j < childrenCount; j++)
                        {
                            obj = VisualTreeHelper.GetChild(grid, j);
                            if (obj is Button)
                            {
                                button = obj as Button;
                            }
                        }

                        break;
                    }
                }

                #endregion

                if (button != null)
                {
                    button.Visibility = System.Windows.Visibility.Collapsed;
                }

                scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
            }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old source's default view to the new
        /// one, then drops all sort rules, since they and the column arrows describe the previous
        /// data. The clear raises SortDescriptionChanged, and with an empty list the custom
        /// comparer is removed from the new source's view.
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            ICollectionView icv = null;
            if (oldValue != null)
            {
                icv = CollectionViewSource.GetDefaultView(oldValue);
                if (icv != null)
                {
                    icv.CollectionChanged -= icv_CollectionChanged;
                }
            }

            if (newValue != null)
            {
                icv = CollectionViewSource.GetDefaultView(newValue);
                if (icv != null)
                {
                    icv.CollectionChanged += icv_CollectionChanged;
                }
            }

            ClearSortDescription();

        }

        /// <summary>
        /// Only a ListCollectionView exposes CustomSort, so other view types get no multi-column
        /// sorting. The comparer, given this grid, is created once and kept while rules exist, and
        /// later rule changes rely on a Refresh to reuse it. Setting CustomSort clears any
        /// SortDescriptions the view had.
        /// </summary>
        private void TryApplyMultiSort()
        {
            if (SortDescriptionList.Count > 0 && ItemsSource != null)
            {
                ICollectionView icv = CollectionViewSource.GetDefaultView(ItemsSource);
                ListCollectionView lcv = icv as ListCollectionView;
                if (lcv != null)
                {
                    if (CanMultiSort)
                    {
                        if (lcv.CustomSort == null)
                        {
                            lcv.CustomSort = new MultiColumnSortCompare(this);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Setting CustomSort to null on the current view drops the multi-column order; views that
        /// are not a ListCollectionView are left as they are.
        /// </summary>
        private void RemoveMultiSort()
        {
            if (ItemsSource != null)
            {
                ICollectionView icv = CollectionViewSource.GetDefaultView(ItemsSource);
                ListCollectionView lcv = icv as ListCollectionView;
                if (lcv != null)
                {
                    if (lcv.CustomSort != null)
                    {
                        lcv.CustomSort = null;
                    }
                }
            }
        }

        /// <summary>
        /// Any add, remove, move or reset in the view may shift which items are visible, so it is
        /// reported as a change of rows in view.
        /// </summary>
        void icv_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnRowsInViewChanged(new EventArgs());
        }

        /// <summary>
        /// Resets every column's arrow and raises SortDescriptionChanged even when there were no
        /// rules, so listeners always resync.
        /// </summary>
        private void ClearSortDescription()
        {
            if (m_sortDescriptionDic != null)
            {
                m_sortDescriptionDic.Clear();
            }

            if (m_sortDescriptionList != null)
            {
                m_sortDescriptionList.Clear();
            }

            foreach (DataGridColumn dataGridColumn in Columns)
            {
                dataGridColumn.SortDirection = ListSortDirection.Ascending;//使GUI Refresh;
                dataGridColumn.SortDirection = null;
            }

            OnSortDescriptionChanged(new EventArgs());
        }

        /// <summary>
        /// Searches the visual tree under the grid on every call, and returns null before the
        /// template is applied.
        /// </summary>
        private ScrollViewer GetItemScrollViewer()
        {
            ScrollViewer scrollViewer = null;

            scrollViewer = GetDesignatedElement<ScrollViewer>(this, sv => sv.Name == "DG_ScrollViewer");

            return scrollViewer;
        }

        /// <summary>
        /// Checks all direct children first, and only then descends, in order, into the children
        /// that are not T. A T child that fails the predicate is skipped along with its subtree, so
        /// a matching ScrollViewer nested inside a non-matching one is never reached. Returns
        /// default(T) when parent is null or nothing matches.
        /// </summary>
        private T GetDesignatedElement<T>(DependencyObject parent, Predicate<T> predicate) where T : DependencyObject
        {
            T element = default(T);

            if (parent != null)
            {
                DependencyObject child;
                int childrenCount;
                List<DependencyObject> otherChildren = new List<DependencyObject>();

                childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T)
                    {
                        element = child as T;
                        if (element == null)
                        {
                            continue;
                        }

                        if (predicate == null || predicate(element))
                        {
                            break;
                        }

                        element = default(T);
                        continue;
                    }

                    otherChildren.Add(child);
                }

                if (element == null)
                {
                    foreach (DependencyObject otherChild in otherChildren)
                    {
                        element = GetDesignatedElement<T>(otherChild, predicate);
                        if (element != null)
                        {
                            break;
                        }
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// Treats VerticalOffset and ViewportHeight as item counts, which they are when
        /// CanContentScroll is on: offset 12.0 with height 8.5 means item 12 is at the top and
        /// about eight and a half rows fit. RowsInViewChanged is raised only when the top item
        /// (compared by reference) or the visible row count changes. The first call just records
        /// the baseline.
        /// </summary>
        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer;
            double firstItemIndex, itemCount;
            object firstItemInView = null;
            scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                firstItemIndex = scrollViewer.VerticalOffset;
                itemCount = scrollViewer.ViewportHeight;
                // The cast truncates, so an offset of 12.7 picks item 12; an offset past the end
                // leaves the top item null.
                if (firstItemIndex >= 0 && firstItemIndex < Items.Count)
                {
                    firstItemInView = Items[(int)firstItemIndex];
                }

                if (m_firstItemInView == null || m_itemCountInView == -1)
                {
                    m_firstItemIndexInView = (int)firstItemIndex;
                    m_firstItemInView = firstItemInView;
                    m_itemCountInView = itemCount;
                }
                else if (m_firstItemInView != firstItemInView || m_itemCountInView != itemCount)
                {
                    m_firstItemIndexInView = (int)firstItemIndex;
                    m_firstItemInView = firstItemInView;
                    m_itemCountInView = itemCount;
                    OnRowsInViewChanged(new EventArgs());
                }
            }

            ShowRemainPageCountTip();

        }

        private void ShowRemainPageCountTip()
        {
        }

        private void HideRemainPageCountTip()
        {
            if(m_pageRemainCountTipPanel!=null)
            {
                m_pageRemainCountTipPanel.IsOpen = false;
            }
        }

        /// <summary>
        /// Renumbers each realized row in view and checks that the row indices are consecutive;
        /// firstDataGridRow holds each row in turn. Rows without a container are skipped, so rows
        /// 10, 11 and 13 with no container for 12 count as inconsistent, and another pass is then
        /// scheduled 100 ms later.
        /// </summary>
        public void RefreshOrder()
        {
            bool foundRow = false;
            DataGridRow firstDataGridRow = null;
            bool consistent = true;
            int lastRow = -1;
            if (Items != null)
            {
                foreach (var item in GetRowsInView())
                {
                    firstDataGridRow = ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (firstDataGridRow == null)
                    {
                        continue;
                    }
                    foundRow = true;
                    SetOrder(firstDataGridRow);
                    if (lastRow != -1)
                    {
                        consistent = consistent && (lastRow + 1 == firstDataGridRow.GetIndex());
                    }
                    lastRow = firstDataGridRow.GetIndex();
                }

                // Retries only when at least one row was found and fewer than five retries have
                // run.
                if (foundRow && !consistent && m_nTryTime < 5)
                {
                    if (m_setOrderTimer != null)
                    {
                        m_setOrderTimer.Stop();
                    }
                    m_setOrderTimer = new DispatcherTimer();
                    m_setOrderTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    m_setOrderTimer.Tick += new EventHandler((senderX, eX) =>
                    {
                        m_setOrderTimer.Stop();
                        m_nTryTime++;
                        RefreshOrder();
                    });
                    m_setOrderTimer.Start();
                }
            }
        }

        protected override void OnColumnDisplayIndexChanged(DataGridColumnEventArgs e)
        {
            base.OnColumnDisplayIndexChanged(e);
        }

        /// <summary>
        /// Returns items, not containers, and an empty list when there is no scroll viewer or no
        /// item. With item scrolling the range comes from the offset: offset 12.4 and height 8.5
        /// give a first row of 12 and an end of (int)20.5 + 1 = 21, so items 12 to 20, clamped to
        /// the item count. With pixel scrolling it returns the first unbroken run of indices that
        /// have generated row containers, which the viewport does not limit.
        /// </summary>
        public List<object> GetRowsInView()
        {
            List<object> rowsInView = new List<object>();
            ScrollViewer scrollViewer = GetItemScrollViewer();
            int firstRow, lastRow, childrenCount;
            bool foundRow = false;
            DataGridRow rowContainer;
            childrenCount = Items.Count;
            firstRow = 0;
            lastRow = childrenCount - 1;

            if (scrollViewer == null || lastRow == -1)
            {
                return rowsInView;
            }

            #region [0] 启用虚拟之后

            if (scrollViewer.CanContentScroll)
            {
                firstRow = (int)scrollViewer.VerticalOffset;
                lastRow = (int)(firstRow + scrollViewer.ViewportHeight) + 1;
                for (int i = firstRow; i < lastRow; i++)
                {
                    if (i >= 0 && i < childrenCount)
                    {
                        rowsInView.Add(Items[i]);
                    }
                }
            }

            #endregion

            #region [1] 禁用虚拟之后
            else
            {
                // The run starts at the first index with a container and ends at the next index
                // without one.
                for (int i = firstRow; i <= lastRow; i++)
                {
                    rowContainer = ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                    if (rowContainer == null)
                    {
                        if (foundRow)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    foundRow = true;
                    rowsInView.Add(Items[i]);
                }
            }
            #endregion

            return rowsInView;
        }

        /// <summary>
        /// screenPoint is in screen coordinates. Each row in view is tested against its descendant
        /// bounds in its own coordinates, with 30 units cut from the right edge, so a point in that
        /// strip matches no row. The first row containing the point wins, and the result is null
        /// when none does.
        /// </summary>
        public DataGridRow RowFromPosition(Point screenPoint)
        {
            DataGridRow row = null;
            List<object> rowsInView = GetRowsInView();

            if (rowsInView != null && rowsInView.Count > 0)
            {
                foreach (object rowObject in rowsInView)
                {
                    DataGridRow rowInView = ItemContainerGenerator.ContainerFromItem(rowObject) as DataGridRow;
                    if (rowInView != null)
                    {
                        // PointFromScreen throws for a visual that is not connected to a
                        // presentation source, so such rows are skipped.
                        if (PresentationSource.FromVisual(rowInView) != null)//没有这句黑屏
                        {
                            Point pointRelativeRow = rowInView.PointFromScreen(screenPoint);
                            Rect rowBounds = VisualTreeHelper.GetDescendantBounds(rowInView);
                            rowBounds.Width -= 30;
                            if (rowBounds.Contains(pointRelativeRow))
                            {
                                row = rowInView;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Converts a point relative to this grid to screen coordinates and delegates to
        /// RowFromPosition.
        /// </summary>
        public DataGridRow RowFromRelativePosition(Point dataGridViewPoint)
        {
            DataGridRow row;
            Point screenPoint = this.PointToScreen(dataGridViewPoint);
            row = RowFromPosition(screenPoint);
            return row;
        }

        /// <summary>
        /// Finds the row first, then returns the first column whose realized cell contains the
        /// point. The test is strict, so a point exactly on a cell edge matches no column, and
        /// columns whose cell content is not realized are skipped. Returns null when the point is
        /// over no row.
        /// </summary>
        public DataGridColumn ColumnFromRelativePosition(Point dataGridViewPoint)
        {
            DataGridRow row;
            row = RowFromRelativePosition(dataGridViewPoint);

            if (row == null)
            {
                return null;
            }

            Point screenPoint;
            screenPoint = this.PointToScreen(dataGridViewPoint);
            DataGridCell dataGridCell = null;
            DataGridColumn dataGridColumn = null;

            if (Columns != null && Columns.Count > 0)
            {
                foreach (DataGridColumn dgc in Columns)
                {
                    FrameworkElement dgcActualElement = dgc.GetCellContent(row);

                    if (dgcActualElement != null)
                    {
                        dataGridCell = dgcActualElement.Parent as DataGridCell;
                        if (dataGridCell != null)
                        {
                            Point dataGridCellPoint = dataGridCell.PointFromScreen(screenPoint);
                            if (0 < dataGridCellPoint.X &&
                                dataGridCellPoint.X < dataGridCell.ActualWidth &&
                                0 < dataGridCellPoint.Y &&
                                dataGridCellPoint.Y < dataGridCell.ActualHeight)
                            {
                                dataGridColumn = dgc;
                                break;
                            }
                        }
                    }
                }
            }

            return dataGridColumn;
        }

        /// <summary>
        /// Uses the screen position from WinAPIWrapper.GetScreenPoint, and returns null when that
        /// call returns false.
        /// </summary>
        public DataGridRow RowFromMousePos()
        {
            Point screenPoint;
            DataGridRow row = null;
            if (WinAPIWrapper.GetScreenPoint(out screenPoint))
            {
                row = RowFromPosition(screenPoint);
            }

            return row;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// These two hold the same UiSortDescription objects, and every add or remove in this class
        /// touches both: the dictionary, keyed by SortMemberPath, serves lookups, and the list
        /// keeps the order.
        /// </summary>
        List<UiSortDescription> m_sortDescriptionList;
        Dictionary<string, UiSortDescription> m_sortDescriptionDic;

        /// <summary>
        /// Holds the pending deferred refresh, or null when none is scheduled.
        /// </summary>
        DispatcherTimer m_dispatcherTimerRefreshSort;

        /// <summary>
        /// Raised after a header click updates the rules, after a rule is removed, and after all
        /// rules are cleared, which includes every ItemsSource change.
        /// </summary>
        public event EventHandler<EventArgs> SortDescriptionChanged;
        private void OnSortDescriptionChanged(EventArgs e)
        {
            if (SortDescriptionChanged != null)
            {
                SortDescriptionChanged(this, e);
            }
        }
        #endregion

    }
}

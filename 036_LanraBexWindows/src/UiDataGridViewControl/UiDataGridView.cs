/*
 * Extends the WPF DataGrid with header-click multi-column sorting, a row-number column, and
 * helpers that find the visible rows and the row under a point. While CanMultiSort is true, each
 * header click updates an ordered key list and a path-keyed dictionary of UiSortDescription
 * objects, then raises SortDescriptionChanged. The grid handles that event itself by installing or
 * removing a MultiColumnSortCompare as CustomSort on the default ListCollectionView, and the view
 * is then refreshed. The comparer reads the grid's live key list, newest key first, and compares
 * item properties through reflection. Separately, rows write their 1-based index into a
 * DataGridOrderColumn cell on each layout pass, and scroll or collection changes raise
 * RowsInViewChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using LanraBex.Windows.Helper;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Resources;
using System.Windows.Data;

namespace LanraBex.Windows.UiDataGridViewControl
{
    #region UiSortDescription
    /// <summary>
    /// Description for UiSortDescription.
    /// </summary>
    public class UiSortDescription
    {
        /// <summary>
        /// Header is left null here; UpdateSortDescription fills it from the column header only
        /// when it creates the entry.
        /// </summary>
        public UiSortDescription(string pathName, ListSortDirection listSortDirection)
        {
            // PathName is both the grid's dictionary key and the name MultiColumnSortCompare
            // passes to Type.GetProperty, so it must be a single public property name of the item
            // type; a dotted path finds no property and the comparer throws.
            PathName = pathName;
            Direction = listSortDirection;
        }

        /// <summary>
        /// get/set Direction
        /// </summary>
        public ListSortDirection Direction
        {
            get;
            set;
        }


        /// <summary>
        /// get/set PathName
        /// </summary>
        public string PathName
        {
            get;
            set;
        }


        /// <summary>
        /// Text copied from the column header through ToString; it stays null when the column has
        /// no header.
        /// </summary>
        public string Header
        {
            get;
            set;
        }

    }
    #endregion

    #region UiDataGridView
    /// <summary>
    /// A DataGrid whose Sorting event, while CanMultiSort is true, is handled here instead of by
    /// the base class, so clicks build up a list of keys rather than replacing a single sort.
    /// </summary>
    public class UiDataGridView : DataGrid
    {
        /// <summary>
        /// Exists only while CanMultiSort is true and is null otherwise, so every use checks for
        /// null first.
        /// </summary>
        private ToolTipHelper ToolTipHelper = null;
        /// <summary>
        /// Last top item seen by scrollViewer_ScrollChanged; the next scroll compares against it by
        /// reference to decide whether RowsInViewChanged fires.
        /// </summary>
        private object m_firstItemInView = null;
        private bool m_shouldSetOrder = false;
        /// <summary>
        /// Retry timer for RefreshOrder; the previous one is stopped before a new one replaces it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_setOrderTimer = null;
        private System.Windows.Controls.Primitives.Popup m_pageRemainCountTipPanel = null;
        private System.Windows.Controls.TextBlock m_pageRemainTip = null;
        /// <summary>
        /// Counts RefreshOrder retries; no further retry is scheduled once it reaches 5.
        /// </summary>
        private int m_nTryTime = 0;

        /// <summary>
        /// Holds the same UiSortDescription objects as m_sortDescriptionList, keyed by PathName;
        /// every add, remove and clear updates both so they keep identical contents.
        /// </summary>
        private Dictionary<string, UiSortDescription> m_sortDescriptionDic;
        /// <summary>
        /// Order is sort priority: the last entry is the primary key, because
        /// MultiColumnSortCompare walks the list from the end.
        /// </summary>
        private List<UiSortDescription> m_sortDescriptionList;

        /// <summary>
        /// Returns the live list, not a copy, so callers see later changes and any edit they make
        /// changes the sort order directly.
        /// </summary>
        public List<UiSortDescription> SortDescriptionList
        {
            get
            {
                return m_sortDescriptionList;
            }
        }

        #region CanMultiSort
        /// <summary>
        /// Turning this on builds the header tooltip and makes UiDataGridView_Sorting take over
        /// header clicks; turning it off lets the base DataGrid sort again.
        /// </summary>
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
        /// The DependencyProperty for the CanMultiSort property.
        /// Flags:              None      
        /// Default Value:      false     
        /// </summary>
        public static readonly DependencyProperty CanMultiSortProperty =
                DependencyProperty.Register("CanMultiSort", typeof(bool), typeof(UiDataGridView), new UIPropertyMetadata(false, onCanMultiSortChanged));


        /// <summary>
        /// On true, creates a ToolTipHelper aimed at this grid with UiDataGridViewToolTip content
        /// and a show predicate; on false, detaches the helper from the grid and drops it.
        /// </summary>
        private static void onCanMultiSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UiDataGridView uiDataGridView = d as UiDataGridView;
            if (uiDataGridView != null)
            {
                if (uiDataGridView.CanMultiSort)
                {
                    uiDataGridView.ToolTipHelper = new ToolTipHelper();
                    uiDataGridView.ToolTipHelper.TestControl = uiDataGridView;
                    UiDataGridViewToolTip uiDataGridViewToolTip = new UiDataGridViewToolTip();
                    uiDataGridViewToolTip.DataGridView = uiDataGridView;
                    uiDataGridView.ToolTipHelper.ToolTipContent = uiDataGridViewToolTip;

                    // The tooltip shows only when the point is over a UiDataGridHeaderBorder and
                    // at least one sort key exists; over a header with no keys it stays hidden.
                    uiDataGridView.ToolTipHelper.ShouldShowToolTipFunc = (point) =>
                        {
                            bool bShouldShowToolTip = false; // is on header border
                            // The filter visits every visual under the point; the result callback
                            // stops at the first header border and records the hit in the captured
                            // flag, since HitTest itself returns nothing.
                            VisualTreeHelper.HitTest(uiDataGridView,
                                new HitTestFilterCallback((dependencyObject) =>
                                {
                                    return HitTestFilterBehavior.Continue;
                                }),
                                new HitTestResultCallback((resultCallback) =>
                                {
                                    if (resultCallback.VisualHit is UiDataGridHeaderBorder)
                                    {
                                        bShouldShowToolTip = true;
                                        return HitTestResultBehavior.Stop;
                                    }
                                    else
                                    {
                                        return HitTestResultBehavior.Continue;
                                    }
                                }),
                                new PointHitTestParameters(point));
                            if (bShouldShowToolTip)
                            {
                                if (uiDataGridView.SortDescriptionList.Count > 0)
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
                        };
                }
                else
                {
                    if (uiDataGridView.ToolTipHelper != null)
                    {
                        uiDataGridView.ToolTipHelper.TestControl = null;
                    }
                    uiDataGridView.ToolTipHelper = null;
                }
            }
        }
        #endregion

        #region ShouldShowOrder
        /// <summary>
        /// A plain dependency property with no change callback; this class only stores it.
        /// </summary>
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
        /// The DependencyProperty for the ShouldShowOrder property.
        /// Flags:              None      
        /// Default Value:      false     
        /// </summary>
        public static readonly DependencyProperty ShouldShowOrderProperty =
                DependencyProperty.Register("ShouldShowOrder", typeof(bool), typeof(UiDataGridView), new UIPropertyMetadata(false));

        #endregion

        /// <summary>
        /// Applies the application-level style for UiDataGridView explicitly and calls
        /// ApplyTemplate at once, so OnApplyTemplate, and with it Init, can run during construction
        /// rather than waiting for load.
        /// </summary>
        public UiDataGridView()
        {
            Style style = Application.Current.Resources[typeof(UiDataGridView)] as Style;
            if (style != null)
            {
                Style = style;
                ApplyTemplate();
            }

            // Columns have to be declared, because automatic column generation is switched off.
            AutoGenerateColumns = false;
            Loaded += UiDataGridView_Loaded;
            LoadingRow += UiDataGridView_LoadingRow;
            this.PreviewMouseLeftButtonUp += UiDataGridView_PreviewMouseLeftButtonUp;
            m_sortDescriptionDic = new Dictionary<string, UiSortDescription>();
            m_sortDescriptionList = new List<UiSortDescription>();
            // The grid subscribes to its own SortDescriptionChanged first, so multicast order
            // makes its handler run before any external subscriber sees the change.
            Sorting += UiDataGridView_Sorting;
            SortDescriptionChanged += DataPresenter_SortDescriptionChanged;
        }

        /// <summary>
        /// Runs after every change to the key list. It first hands the same list object to the
        /// tooltip content. With no keys left it removes the custom comparer; otherwise it installs
        /// one if the view has none.
        /// </summary>
        private void DataPresenter_SortDescriptionChanged(object sender, EventArgs e)
        {
            if (ToolTipHelper != null)
            {
                if (ToolTipHelper.ToolTipContent != null)
                {
                    ((ToolTipHelper.ToolTipContent as UiDataGridViewToolTip).SortDescriptionList) = SortDescriptionList;
                }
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
        /// With CanMultiSort off, nothing is done and the base DataGrid sorts normally. With it on,
        /// the clicked column's key is updated and the default view refreshed. Handled is set in
        /// finally, so the base single-column sort never runs, even when the update or refresh
        /// throws and the exception is swallowed.
        /// </summary>
        private void UiDataGridView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (CanMultiSort)
            {
                try
                {
                    if (this.ItemsSource != null)
                    {
                        ICollectionView iCollectionView = CollectionViewSource.GetDefaultView(this.ItemsSource);
                        if (iCollectionView != null)
                        {
                            // If the comparer was already installed, the event raised here changes
                            // nothing on the view, so the Refresh that follows is what re-sorts by
                            // the new key order.
                            UpdateSortDescription(e.Column);
                            iCollectionView.Refresh();
                        }
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Debounce timer for RefreshSort; it is null whenever no refresh is pending.
        /// </summary>
        DispatcherTimer m_dispatcherTimerRefreshSort = null;
        /// <summary>
        /// Cancels any pending refresh and starts a fresh 200 ms one, so a burst of calls produces
        /// a single refresh. Example: calls at 0, 100 and 150 ms give one RefreshSortCore at about
        /// 350 ms.
        /// </summary>
        void StartRefreshSort()
        {
            StopRefreshSort();

            m_dispatcherTimerRefreshSort = new DispatcherTimer();
            m_dispatcherTimerRefreshSort.Interval = TimeSpan.FromMilliseconds(200);
            m_dispatcherTimerRefreshSort.Tick += m_dispatcherTimerRefreshSort_Tick;
            m_dispatcherTimerRefreshSort.Start();
        }

        /// <summary>
        /// One-shot tick: the timer is stopped and cleared before refreshing, so it fires once per
        /// StartRefreshSort.
        /// </summary>
        void m_dispatcherTimerRefreshSort_Tick(object sender, EventArgs e)
        {
            StopRefreshSort();
            RefreshSortCore();
        }

        /// <summary>
        /// Tick is unhooked before the reference is dropped, so a stopped timer cannot call back
        /// into the grid.
        /// </summary>
        void StopRefreshSort()
        {
            if (m_dispatcherTimerRefreshSort != null)
            {
                m_dispatcherTimerRefreshSort.Tick -= m_dispatcherTimerRefreshSort_Tick;
                m_dispatcherTimerRefreshSort.Stop();
                m_dispatcherTimerRefreshSort = null;
            }
        }

        /// <summary>
        /// Debounced way to re-sort after item values change; it does nothing unless multi-sort is
        /// on and at least one key exists.
        /// </summary>
        public void RefreshSort()
        {
            if (CanMultiSort && SortDescriptionList.Count > 0)
            {
                StartRefreshSort();
            }
        }

        /// <summary>
        /// Immediate form of RefreshSort with the same guard; any exception from the refresh is
        /// swallowed.
        /// </summary>
        public void RefreshSortCore()
        {
            if (CanMultiSort && SortDescriptionList.Count > 0)
            {
                try
                {
                    if (this.ItemsSource != null)
                    {
                        ICollectionView iCollectionView = CollectionViewSource.GetDefaultView(this.ItemsSource);
                        if (iCollectionView != null)
                        {
                            iCollectionView.Refresh();
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Does nothing while CanMultiSort is off. Otherwise it empties the keys and resets every
        /// column arrow, and the resulting change event removes the comparer.
        /// </summary>
        public void ClearMultiSort()
        {
            if (CanMultiSort)
            {
                ClearSortDescription();
            }
        }

        /// <summary>
        /// Looks the entry up by PathName, so any object with the same path removes the stored one.
        /// It resets that column's arrow and raises SortDescriptionChanged; if no keys remain, the
        /// handler removes CustomSort. A null argument, an empty path or an unknown path does
        /// nothing.
        /// </summary>
        public void RemoveMultiSort(UiSortDescription uiSortDescription)
        {
            if (m_sortDescriptionDic != null && uiSortDescription != null && !string.IsNullOrEmpty(uiSortDescription.PathName))
            {
                UiSortDescription uiSortDescriptionTemp;
                if (m_sortDescriptionDic.TryGetValue(uiSortDescription.PathName, out uiSortDescriptionTemp))
                {
                    m_sortDescriptionDic.Remove(uiSortDescriptionTemp.PathName);
                    m_sortDescriptionList.Remove(uiSortDescriptionTemp);

                    foreach (DataGridColumn dataGridColumn in this.Columns)
                    {
                        if (dataGridColumn.SortMemberPath == uiSortDescriptionTemp.PathName)
                        {
                            // A dependency property notifies only when its value differs, so
                            // setting a value and then null makes the column register a change
                            // even if SortDirection was already null.
                            dataGridColumn.SortDirection = ListSortDirection.Ascending;
                            dataGridColumn.SortDirection = null;
                            break;
                        }
                    }
                    OnSortDescriptionChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// The first click on a column appends an Ascending key. Later clicks flip its direction
        /// and move it to the end, which makes it the primary key. Example: clicking Name, Age,
        /// then Name gives [Age Asc, Name Desc], so rows sort by Name descending and then by Age
        /// ascending. Columns with an empty SortMemberPath, or a grid with no ItemsSource, are
        /// ignored.
        /// </summary>
        private void UpdateSortDescription(DataGridColumn dataGridColumn)
        {
            if (dataGridColumn != null
                && m_sortDescriptionDic != null
                && m_sortDescriptionList != null
                && this.ItemsSource != null)
            {
                UiSortDescription uiSortDescriptionTemp = null;

                ListSortDirection nextListSortDirection = ListSortDirection.Ascending;
                string sortMemberPath = dataGridColumn.SortMemberPath;
                if (!string.IsNullOrEmpty(sortMemberPath))
                {
                    if (m_sortDescriptionDic.TryGetValue(sortMemberPath, out uiSortDescriptionTemp))
                    {
                        // Flips Ascending and Descending; any other value keeps the Ascending
                        // default set above.
                        switch (uiSortDescriptionTemp.Direction)
                        {
                            case ListSortDirection.Ascending:
                                nextListSortDirection = ListSortDirection.Descending;
                                break;
                            case ListSortDirection.Descending:
                                nextListSortDirection = ListSortDirection.Ascending;
                                break;
                            default:
                                break;
                        }
                        uiSortDescriptionTemp.Direction = nextListSortDirection;
                        // Removing and re-adding moves the existing entry to the end of the list,
                        // the highest-priority position.
                        m_sortDescriptionList.Remove(uiSortDescriptionTemp);
                        m_sortDescriptionList.Add(uiSortDescriptionTemp);
                    }
                    else
                    {
                        uiSortDescriptionTemp = new UiSortDescription(sortMemberPath, nextListSortDirection);
                        if (dataGridColumn.Header != null)
                        {
                            uiSortDescriptionTemp.Header = dataGridColumn.Header.ToString();
                        }
                        m_sortDescriptionDic.Add(sortMemberPath, uiSortDescriptionTemp);
                        m_sortDescriptionList.Add(uiSortDescriptionTemp);
                    }
                    if (uiSortDescriptionTemp != null)
                    {
                        // Only this column's arrow is set here; other keyed columns keep the
                        // arrows they already have.
                        dataGridColumn.SortDirection = uiSortDescriptionTemp.Direction;
                    }
                    OnSortDescriptionChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the stored key for a column path, or null for an empty path or a path that has
        /// no key.
        /// </summary>
        public UiSortDescription GetUiSortDescription(string pathName)
        {
            UiSortDescription uiSortDescriptionTemp = null;

            if (!string.IsNullOrEmpty(pathName) && m_sortDescriptionDic != null)
            {
                m_sortDescriptionDic.TryGetValue(pathName, out uiSortDescriptionTemp);
            }

            return uiSortDescriptionTemp;
        }

        /// <summary>
        /// Any left-button release over the grid closes the remaining-count popup if it exists.
        /// </summary>
        private void UiDataGridView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideRemainPageCountTip();
        }

        /// <summary>
        /// Wires handlers to each new row container. LayoutUpdated calls SetOrder so the row number
        /// follows the row's index. On Unloaded the row drops LayoutUpdated and Unloaded and gets a
        /// Loaded handler; when the row loads again, that handler re-attaches both and removes
        /// itself. This keeps numbering working for rows that are unloaded and shown again.
        /// </summary>
        private void UiDataGridView_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            EventHandler layoutUpdatedHandler = null;
            RoutedEventHandler rowUnloadedHandler = null;
            RoutedEventHandler rowLoadedHandler = null;

            // The three delegates are declared as null first, so each lambda can name the others
            // and itself.
            rowUnloadedHandler = (obj, args) =>
            {
                // Uses the row captured from the event args rather than the sender.
                DataGridRow row = e.Row;

                if (row != null)
                {
                    if (rowUnloadedHandler != null)
                    {
                        row.Unloaded -= rowUnloadedHandler;
                    }

                    if (layoutUpdatedHandler != null)
                    {
                        row.LayoutUpdated -= layoutUpdatedHandler;
                    }

                    // Removing before adding keeps this Loaded delegate attached at most once,
                    // even if Unloaded fires repeatedly.
                    if (rowLoadedHandler != null)
                    {
                        row.Loaded -= rowLoadedHandler;
                        row.Loaded += rowLoadedHandler;
                    }
                }
            };

            layoutUpdatedHandler = (obj, args) =>
            {
                DataGridRow row = e.Row;

                if (row != null)
                {
                    SetOrder(row);
                }
            };

            rowLoadedHandler = (obj, args) =>
            {
                e.Row.Loaded -= rowLoadedHandler;
                e.Row.LayoutUpdated -= layoutUpdatedHandler;
                e.Row.LayoutUpdated += layoutUpdatedHandler;
                e.Row.Unloaded -= rowUnloadedHandler;
                e.Row.Unloaded += rowUnloadedHandler;
            };

            // Each -= before += keeps these particular delegates from being attached twice to the
            // same row.
            e.Row.LayoutUpdated -= layoutUpdatedHandler;
            e.Row.LayoutUpdated += layoutUpdatedHandler;
            e.Row.Unloaded -= rowUnloadedHandler;
            e.Row.Unloaded += rowUnloadedHandler;
        }

        /// <summary>
        /// Finds the first cell whose column is a DataGridOrderColumn and writes GetIndex() + 1
        /// into its template's orderHolder TextBlock. Example: the row at index 0 shows 1, and
        /// index 9 shows 10. If that cell has no ContentPresenter or template yet, the search stops
        /// without writing anything.
        /// </summary>
        private void SetOrder(DataGridRow dataGridRow)
        {
            bool? shouldGetOrder = null;
            if (dataGridRow != null)
            {
                List<DataGridCell> dataGridCellList = dataGridRow.GetDataGridCells();
                if (dataGridCellList != null)
                {
                    shouldGetOrder = false;

                    foreach (DataGridCell dataGridCell in dataGridCellList)
                    {
                        if (dataGridCell.Column is DataGridOrderColumn)
                        {
                            ContentPresenter cp = dataGridCell.Content as ContentPresenter;
                            if (cp == null || cp.ContentTemplate == null)
                            {
                                break;
                            }

                            TextBlock tb;
                            try
                            {
                                // The name is looked up in the template applied to the presenter;
                                // any exception, such as the template not being applied yet,
                                // counts as not found.
                                tb = cp.ContentTemplate.FindName("orderHolder", cp) as TextBlock;
                            }
                            catch
                            {
                                tb = null;
                            }

                            if (tb != null)
                            {
                                tb.Text = Convert.ToString((dataGridRow.GetIndex() + 1));
                            }

                            shouldGetOrder = true;
                            break;
                        }
                    }
                }
            }
            if (shouldGetOrder != null)
            {
                m_shouldSetOrder = (bool)shouldGetOrder;
            }
        }

        private void UiDataGridView_RowsInViewChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Detaches itself on the first Loaded, so it runs only once.
        /// </summary>
        void UiDataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= UiDataGridView_Loaded;
        }

        /// <summary>
        /// Init runs after each template application, so the scroll handlers attach to the
        /// template's current scroll viewer.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        /// <summary>
        /// Raised on every collection change of the default view, and on scrolls that change the
        /// top item or the viewport height.
        /// </summary>
        public event EventHandler<EventArgs> RowsInViewChanged;
        private void OnRowsInViewChanged(EventArgs e)
        {
            if (RowsInViewChanged != null)
            {
                RowsInViewChanged(this, e);
            }
        }

        /// <summary>
        /// Finds the ScrollViewer named DG_ScrollViewer. Inside the first Grid among its direct
        /// children, it hides the last direct Button child; Hidden keeps the button's layout space.
        /// It then subscribes to ScrollChanged. If no such scroll viewer exists, nothing is hooked.
        /// </summary>
        private void Init()
        {
            ScrollViewer scrollViewer = GetItemScrollViewer();
            if (scrollViewer != null)
            {
                Button button = null;
                DependencyObject toFindElement = null;
                int childCount = VisualTreeHelper.GetChildrenCount(scrollViewer);
                for (int i = 0; i < childCount; i++)
                {
                    toFindElement = VisualTreeHelper.GetChild(scrollViewer, i);
                    if (toFindElement is Grid)
                    {
                        Grid grid = toFindElement as Grid;
                        int gridChildCount = VisualTreeHelper.GetChildrenCount(grid);
                        for (int j = 0; j < gridChildCount; j++)
                        {
                            toFindElement = VisualTreeHelper.GetChild(grid, j);
                            if (toFindElement is Button)
                            {
                                button = toFindElement as Button;
                            }
                        }
                        // Only the first Grid child is searched; later children are skipped.
                        break;
                    }
                }

                if (button != null)
                {
                    button.Visibility = Visibility.Hidden;
                }

                scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
            }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old default view to the new one, then
        /// clears all keys and column arrows. The resulting empty-list event removes any CustomSort
        /// from the new view.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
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
        /// Only a ListCollectionView gets the comparer; other view types are left as they are. An
        /// existing CustomSort is kept, because one comparer reads the live key list and never
        /// needs replacing. Setting CustomSort makes the view re-sort with it.
        /// </summary>
        private void TryApplyMultiSort()
        {
            if (SortDescriptionList.Count > 0)
            {
                if (this.ItemsSource != null)
                {
                    ListCollectionView listCollectionView = CollectionViewSource.GetDefaultView(this.ItemsSource) as ListCollectionView;
                    if (listCollectionView != null && CanMultiSort && listCollectionView.CustomSort == null)
                    {
                        listCollectionView.CustomSort = new MultiColumnSortCompare(this);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the custom comparer from the default view if one is set; a missing ItemsSource
        /// or a non-list view means nothing is changed.
        /// </summary>
        private void RemoveMultiSort()
        {
            if (this.ItemsSource != null)
            {
                ListCollectionView listCollectionView = CollectionViewSource.GetDefaultView(this.ItemsSource) as ListCollectionView;
                if (listCollectionView != null && listCollectionView.CustomSort != null)
                {
                    listCollectionView.CustomSort = null;
                }
            }
        }


        /// <summary>
        /// Adds, removes and resets in the default view all surface as RowsInViewChanged.
        /// </summary>
        void icv_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnRowsInViewChanged(new EventArgs());
        }

        /// <summary>
        /// Empties both key collections and resets every column arrow, then raises
        /// SortDescriptionChanged even if there were no keys.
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

            foreach (DataGridColumn dataGridColumn in this.Columns)
            {
                dataGridColumn.SortDirection = ListSortDirection.Ascending;
                dataGridColumn.SortDirection = null;
            }
            OnSortDescriptionChanged(new EventArgs());
        }

        /// <summary>
        /// Searches the visual tree on each call; it returns null when the current template has no
        /// ScrollViewer of that name.
        /// </summary>
        private ScrollViewer GetItemScrollViewer()
        {
            return GetDesignatedElement<ScrollViewer>(this, sv => sv.Name == "DG_ScrollViewer");
        }

        /// <summary>
        /// Searches breadth-first one level at a time. All direct children are checked before any
        /// grandchild, and children that are T are not descended into. Non-T children are searched
        /// recursively, in order, only when this level produced nothing.
        /// </summary>
        private T GetDesignatedElement<T>(DependencyObject parent, Predicate<T> predicate) where T : DependencyObject
        {
            T ret = null;

            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                DependencyObject child = null;
                List<DependencyObject> leftList = new List<DependencyObject>();

                for (int eachChildIndex = 0; eachChildIndex < childrenCount; eachChildIndex++)
                {
                    child = VisualTreeHelper.GetChild(parent, eachChildIndex);

                    if (child is T)
                    {
                        ret = child as T;

                        if (ret == null)
                        {
                            continue;
                        }

                        if (predicate == null)
                        {
                            break;
                        }

                        if (!predicate(ret))
                        {
                            continue;
                        }

                        break;
                    }
                    else
                    {
                        leftList.Add(child);
                    }
                }

                if (ret == null)
                {
                    foreach (DependencyObject each in leftList)
                    {
                        ret = GetDesignatedElement<T>(each, predicate);
                        if (ret != null)
                        {
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// With item-based scrolling, VerticalOffset counts items and ViewportHeight counts visible
        /// items, so the truncated offset indexes the top item. Example: offset 12.0 and viewport
        /// 20.0 give Items[12] as the top item and a count of 20. RowsInViewChanged is raised only
        /// when either value differs from the recorded one.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                double offset = scrollViewer.VerticalOffset;

                double itemCountInView = scrollViewer.ViewportHeight;

                object firstItemInView = null;
                if (offset >= 0 && offset < this.Items.Count)
                {
                    firstItemInView = this.Items[(int)offset];
                }

                // The -1 and null sentinels mean nothing is recorded yet; the first scroll only
                // primes the state and raises no event.
                if (m_firstItemInView == null || m_itemCountInView == -1)
                {
                    m_firstItemIndexInView = (int)offset;
                    m_firstItemInView = firstItemInView;
                    m_itemCountInView = itemCountInView;
                }
                else if (m_firstItemInView != firstItemInView || m_itemCountInView != itemCountInView)
                {
                    m_firstItemIndexInView = (int)offset;
                    m_firstItemInView = firstItemInView;
                    m_itemCountInView = itemCountInView;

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
            if (m_pageRemainCountTipPanel != null)
            {
                m_pageRemainCountTipPanel.IsOpen = false;
            }
        }

        /// <summary>
        /// Raised after every change to the key list, including clears triggered by an ItemsSource
        /// change.
        /// </summary>
        public event EventHandler<EventArgs> SortDescriptionChanged;
        private void OnSortDescriptionChanged(EventArgs e)
        {
            if (SortDescriptionChanged != null)
            {
                SortDescriptionChanged(this, e);
            }
        }

        /// <summary>
        /// -1 sentinels meaning no scroll state is recorded yet; scrollViewer_ScrollChanged checks
        /// m_itemCountInView for this.
        /// </summary>
        int m_firstItemIndexInView = -1;
        double m_itemCountInView = -1;

        /// <summary>
        /// Re-numbers the realized rows in view and checks that their indexes run consecutively.
        /// Example: indexes 10, 11, 13 break the run, because 11 + 1 is not 13. On a break it
        /// retries after 100 ms, up to 5 retries in all. Items without a realized container are
        /// skipped, and if none is realized no retry is scheduled.
        /// </summary>
        public void RefreshOrder()
        {
            if (this.Items != null)
            {

                bool bIsStart = false;
                DataGridRow dataGridRow = null;
                bool bIsOrder = true;
                int preTargetOrderRowIndex = -1;
                foreach (object obj in GetRowsInView())
                {
                    dataGridRow = this.ItemContainerGenerator.ContainerFromItem(obj) as DataGridRow;

                    if (dataGridRow == null)
                    {
                        continue;
                    }

                    bIsStart = true;
                    SetOrder(dataGridRow);
                    if (preTargetOrderRowIndex != -1)
                    {
                        // Once a gap is seen, the flag stays false for the rest of the pass.
                        bIsOrder = bIsOrder && (preTargetOrderRowIndex + 1 == dataGridRow.GetIndex());
                    }
                    preTargetOrderRowIndex = dataGridRow.GetIndex();
                }
                if (bIsStart && !bIsOrder && m_nTryTime < 5)
                {
                    if (m_setOrderTimer != null)
                    {
                        m_setOrderTimer.Stop();
                    }
                    m_setOrderTimer = new System.Windows.Threading.DispatcherTimer();
                    m_setOrderTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    // The retry is one-shot: it stops its timer, then counts the attempt and runs
                    // RefreshOrder again.
                    m_setOrderTimer.Tick += new EventHandler((object senderX, EventArgs eX) =>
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
        /// Returns data items, not containers, and an empty list when there is no scroll viewer or
        /// no items. With item scrolling, it takes indexes from the truncated offset up to offset +
        /// viewport, clipped to the item count. Example: offset 5, viewport 10 and 12 items give
        /// indexes 5 to 11. Otherwise it scans every index and keeps the first contiguous run of
        /// realized DataGridRow containers.
        /// </summary>
        public List<object> GetRowsInView()
        {
            List<object> rowAndHeaderList = new List<object>();

            ScrollViewer scroll = GetItemScrollViewer();
            int firstVisibleItemIndex, lastVisibleItemIndex;
            bool moreRows = false;

            int rowCount = this.Items.Count;
            firstVisibleItemIndex = 0;
            lastVisibleItemIndex = rowCount - 1;

            if (scroll == null || lastVisibleItemIndex == -1)
            {
                return rowAndHeaderList;
            }

            if (scroll.CanContentScroll)
            {
                firstVisibleItemIndex = (int)scroll.VerticalOffset;
                // The + 1 lets the loop include a partly visible row below the viewport.
                lastVisibleItemIndex = firstVisibleItemIndex + (int)scroll.ViewportHeight + 1;

                for (int i = firstVisibleItemIndex; i < lastVisibleItemIndex; i++)
                {
                    if (i >= 0 && i < rowCount)
                    {
                        rowAndHeaderList.Add(this.Items[i]);
                    }
                }

                return rowAndHeaderList;
            }

            for (int i = firstVisibleItemIndex; i <= lastVisibleItemIndex; i++)
            {
                if (!(this.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow))
                {
                    // Unrealized rows before the run are skipped; the first gap after the run ends
                    // the scan.
                    if (!moreRows)
                    {
                        continue;
                    }

                    break;
                }

                moreRows = true;
                rowAndHeaderList.Add(this.Items[i]);
            }

            return rowAndHeaderList;
        }

        /// <summary>
        /// Tests the realized rows from GetRowsInView in order and returns the first whose bounds
        /// contain the point, or null. A row not connected to a PresentationSource is skipped,
        /// because PointFromScreen needs one. The width is reduced by 30, so the right-most 30
        /// units of a row never match.
        /// </summary>
        public DataGridRow RowFromPosition(Point screenPoint)
        {
            var dataGridRow = default(DataGridRow);

            List<object> dataGridRowList = GetRowsInView();
            if (dataGridRowList != null && dataGridRowList.Count > 0)
            {
                foreach (object obj in dataGridRowList)
                {
                    var element = this.ItemContainerGenerator.ContainerFromItem(obj) as DataGridRow;
                    if (element != null && PresentationSource.FromVisual(element) != null)
                    {
                        Point point = element.PointFromScreen(screenPoint);
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(element);
                        bounds.Width = bounds.Width - 30;
                        if (bounds.Contains(point))
                        {
                            dataGridRow = element;
                            break;
                        }
                    }
                }
            }

            return dataGridRow;
        }

        /// <summary>
        /// Converts a grid-relative point to screen coordinates before hit testing, so the grid
        /// itself must be connected to a presentation source.
        /// </summary>
        public DataGridRow RowFromRelativePosition(Point dataGridViewPoint)
        {
            DataGridRow dataGridRow = null;
            Point screenPoint = this.PointToScreen(dataGridViewPoint);
            dataGridRow = RowFromPosition(screenPoint);
            return dataGridRow;
        }

        /// <summary>
        /// Uses the screen point from WinAPIWrapper.GetScreenPoint, and returns null when that call
        /// returns false or no row lies under the point.
        /// </summary>
        public DataGridRow RowFromMousePos()
        {
            Point screenPoint;
            DataGridRow dataGridRow = null;
            if (WinAPIWrapper.GetScreenPoint(out screenPoint))
            {
                dataGridRow = RowFromPosition(screenPoint);
            }
            return dataGridRow;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }
    }
    #endregion

    #region commonclass
    /// <summary>
    /// Convert yields false for every input, and ConvertBack yields UnsetValue, so no value is
    /// written back to the source.
    /// </summary>
    public class ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// A template column whose cells hold only an unbound TextBlock named orderHolder. SetOrder
    /// looks that name up, so the row number comes only from SetOrder and renaming the element
    /// stops numbering.
    /// </summary>
    public class DataGridOrderColumn : DataGridTemplateColumn
    {
        public DataGridOrderColumn()
        {
            this.CellTemplate = CreateDefaultTemplate();
        }

        /// <summary>
        /// Builds the cell template by parsing XAML at run time, one parse per column instance. The
        /// cell is right-aligned with a 15-unit right margin.
        /// </summary>
        private DataTemplate CreateDefaultTemplate()
        {
            string xaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">";
            xaml += "<Grid HorizontalAlignment=\"Right\" Margin=\"0,0,15,0\">";
            xaml += "<Grid.ColumnDefinitions>";
            xaml += "<ColumnDefinition/>";
            xaml += "<ColumnDefinition Width=\"Auto\"/>";
            xaml += "</Grid.ColumnDefinitions>";

            xaml += "<TextBlock Grid.Column=\"0\" x:Name=\"orderHolder\" " +
                    "HorizontalAlignment=\"Right\" " +
                    "VerticalAlignment=\"Center\"/>";

            xaml += "</Grid>";
            xaml += "</DataTemplate>";

            return XamlReader.Parse(xaml) as DataTemplate;
        }
    }

    /// <summary>
    /// Copies the binding set on this column's ComboBox.ItemsSource onto every generated display
    /// and editing element, so it is evaluated against each cell element rather than the column.
    /// </summary>
    public class DataGridComboBoxColumnWithBindingHack : DataGridComboBoxColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement editingElement = base.GenerateEditingElement(cell, dataItem);
            CopyItemsSource(editingElement);
            return editingElement;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            CopyItemsSource(element);
            return element;
        }

        /// <summary>
        /// Requires that binding to exist on the column: with none, GetBinding returns null and
        /// SetBinding throws ArgumentNullException.
        /// </summary>
        private void CopyItemsSource(FrameworkElement element)
        {
            BindingOperations.SetBinding(element, ComboBox.ItemsSourceProperty,
                                BindingOperations.GetBinding(this, ComboBox.ItemsSourceProperty));
        }
    }

    public static class DataGridRowHelper
    {
        /// <summary>
        /// The private search returns cells from last to first; Reverse turns them into visual
        /// child order. The result is null for a null row or when no cell is found.
        /// </summary>
        public static List<DataGridCell> GetDataGridCells(this DataGridRow dataGridRow)
        {
            List<DataGridCell> dataGridCitList = null;
            if (dataGridRow != null)
            {
                dataGridCitList = GetDataGridCells(dataGridRow as DependencyObject);
                if (dataGridCitList != null)
                {
                    dataGridCitList.Reverse();
                }
            }

            return dataGridCitList;
        }

        /// <summary>
        /// Walks children from the last to the first. At the first DataGridCell found, which is the
        /// highest-index one, it adds that child and every earlier sibling down to index 0.
        /// Otherwise it recurses into each child and stops at the first subtree with cells.
        /// Example: presenter children c0, c1, c2 yield [c2, c1, c0].
        /// </summary>
        private static List<DataGridCell> GetDataGridCells(DependencyObject parent)
        {
            List<DataGridCell> ret = null;

            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                DependencyObject child = null;
                DependencyObject elementToFind = null;

                for (int eachChildIndex = childrenCount - 1; eachChildIndex >= 0; eachChildIndex--)
                {
                    child = VisualTreeHelper.GetChild(parent, eachChildIndex);

                    if (child is DataGridCell)
                    {
                        ret = new List<DataGridCell>();
                        for (int elementLeftIndex = eachChildIndex; elementLeftIndex >= 0; elementLeftIndex--)
                        {
                            elementToFind = VisualTreeHelper.GetChild(parent, elementLeftIndex);
                            ret.Add(elementToFind as DataGridCell);
                        }
                        break;
                    }
                    else
                    {
                        ret = GetDataGridCells(child);
                        if (ret != null)
                        {
                            break;
                        }
                    }
                }
            }

            return ret;
        }
    }
    #endregion

    #region multisort
    /// <summary>
    /// Installed as CustomSort by the grid. Because it reads the grid's key list on every call,
    /// changing the keys only needs a view refresh, not a new comparer.
    /// </summary>
    public class MultiColumnSortCompare : System.Collections.IComparer
    {
        public UiDataGridView DataGridView
        {
            get;
            private set;
        }

        public MultiColumnSortCompare(UiDataGridView dataGridView)
        {
            DataGridView = dataGridView;
        }

        /// <summary>
        /// Null items sort before non-null ones regardless of direction. Keys are tried from the
        /// last to the first, and the first non-zero result decides. With an empty key list, the
        /// items themselves are compared when both are IComparable, and otherwise count as equal.
        /// Example: with keys [Age Asc, Name Desc], names B and A give -1, so B comes first; equal
        /// names fall through to Age.
        /// </summary>
        public int Compare(object x, object y)
        {
            int ret = 0;

            UiDataGridView uiDataGridView = this.DataGridView;
            if (uiDataGridView == null || uiDataGridView.ItemsSource == null || (x == null && y == null))
            {
                return ret;
            }

            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            List<UiSortDescription> uiSortDescriptionList = uiDataGridView.SortDescriptionList;
            if (uiSortDescriptionList == null)
            {
                return ret;
            }

            if (uiSortDescriptionList.Count > 0)
            {
                UiSortDescription uiSortDescription = null;
                for (int eachIndex = uiSortDescriptionList.Count - 1; eachIndex >= 0; eachIndex--)
                {
                    uiSortDescription = uiSortDescriptionList[eachIndex];

                    ret = Compare(x, y, uiSortDescription);
                    if (ret != 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                if (x is IComparable && y is IComparable)
                {
                    ret = (x as IComparable).CompareTo(y);
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the named property from each item's runtime type; both lookups must resolve to the
        /// same declared property, checked by module and metadata token. A null value sorts first
        /// when Ascending and last when Descending. Other values must be IComparable.
        /// </summary>
        private int Compare(object x, object y, UiSortDescription uiSortDescription)
        {
            int ret = 0;

            if (x != null && y != null && uiSortDescription != null)
            {
                string pathName = uiSortDescription.PathName;
                if (!string.IsNullOrEmpty(pathName))
                {
                    Type leftType = x.GetType();
                    Type rightType = y.GetType();

                    System.Reflection.PropertyInfo leftPropertyInfo = leftType.GetProperty(pathName);
                    System.Reflection.PropertyInfo rightPropertyInfo = rightType.GetProperty(pathName);
                    // Items of different types that share an inherited property pass this check,
                    // because the inherited property keeps its declaring metadata token.
                    if (leftPropertyInfo != null && rightPropertyInfo != null
                        && leftPropertyInfo.Module == rightPropertyInfo.Module
                        && leftPropertyInfo.MetadataToken == rightPropertyInfo.MetadataToken)
                    {
                        object leftValue = leftPropertyInfo.GetValue(x, null);
                        object rightValue = rightPropertyInfo.GetValue(y, null);
                        if (leftValue == null && rightValue == null)
                        {
                            ret = 0;
                        }
                        else
                        {
                            if (leftValue == null)
                            {
                                ret = (uiSortDescription.Direction == ListSortDirection.Ascending) ? -1 : 1;
                            }
                            else if (rightValue == null)
                            {
                                ret = (uiSortDescription.Direction == ListSortDirection.Ascending) ? 1 : -1;
                            }
                            else if (leftValue is IComparable && rightValue is IComparable)
                            {
                                // The same reference counts as equal without calling CompareTo.
                                if (leftValue == rightValue)
                                {
                                    ret = 0;
                                }
                                else
                                {
                                    // CompareTo of the left value's type receives the right value;
                                    // values of different types, such as int and long, can throw
                                    // here.
                                    ret = (leftValue as IComparable).CompareTo(rightValue);
                                    // Descending reverses the sign, so 1 becomes -1 and -1 becomes
                                    // 1.
                                    if (uiSortDescription.Direction == ListSortDirection.Descending)
                                    {
                                        ret = ret * (-1);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when either value lacks IComparable; the exception
                                // leaves the sort, and the Sorting handler and RefreshSortCore
                                // swallow it.
                                throw new Exception("属性值没有实现IComparable");
                            }
                        }
                    }
                    else
                    {
                        // Reached when either item lacks the property or the two lookups resolve
                        // to different declarations.
                        throw new Exception("不同类型的属性不可以比较");
                    }
                }
            }

            return ret;
        }
    }
    #endregion
}

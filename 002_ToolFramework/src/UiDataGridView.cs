/*
 * DataGrid subclass that numbers rows, tracks the items in view and maps screen points to rows.
 * Each row container gets one LayoutUpdated handler that calls SetOrder to write its 1-based index
 * into a DataGridOrderColumn cell. RefreshOrder repeats this for visible rows and retries on a
 * timer when their indexes are not consecutive. After the template is applied, Init hooks the
 * DG_ScrollViewer, whose offset and viewport height are read as item counts, as under item-based
 * scrolling. Scroll changes and collection changes raise RowsInViewChanged, and GetRowsInView
 * supplies the items the row lookups test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Tool.Framework
{
	/// <summary>
	/// Two ints in sequential order, matching the Win32 POINT that GetCursorPos fills with screen
	/// coordinates.
	/// </summary>
	public struct POINT
	{
		public POINT(int x,int y)
		{
			X = x;
			Y = y;
		}
		public int X;
		public int Y;
	} 
	public partial class UiDataGridView : DataGrid
	{
		#region Fileds
		/// <summary>
		/// Snapshot of the view from the last scroll event; -1 and null mean none has been
		/// recorded.
		/// </summary>
		private int m_firstItemIndexInView = -1;
		private object m_firstItemInView = null;
		private double m_itemCountInView = -1;
		/// <summary>
		/// Returns false when the cursor position cannot be read; RowFromMousePos then returns
		/// null.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetCursorPos")]
		public static extern bool GetCursorPos(out POINT lpPoint);

		/// <summary>
		/// Retry state for RefreshOrder: the pending timer and the number of retries already made.
		/// </summary>
		private DispatcherTimer m_setOrderTimer = null;
		private bool m_shouldSetOrder = false;
		private int m_nTryTime = 0;
		/// <summary>
		/// Keys rows weakly, so a dropped row container is not kept alive by this table, while a
		/// recycled container keeps its single handler.
		/// </summary>
		private ConditionalWeakTable<DataGridRow, EventHandler> m_rowLayoutHandlers = new ConditionalWeakTable<DataGridRow, EventHandler>();

		private System.Windows.Controls.Primitives.Popup m_pageRemainCountTipPanel;
		private TextBlock m_pageRemainTip;
		#endregion

		#region Construct
		public UiDataGridView()
			: base()
		{
			AutoGenerateColumns = false;
			this.Loaded += new RoutedEventHandler(UiDataGridView_Loaded);
			this.LoadingRow += new EventHandler<DataGridRowEventArgs>(UiDataGridView_LoadingRow);
			// Preview (tunnelling) event, so the tip popup closes on any left-button release even
			// if a child handles the click.
			this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(UiDataGridView_PreviewMouseLeftButtonUp);
		}

		void UiDataGridView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			HideRemainPageCountTip();
		}

		void UiDataGridView_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			EventHandler existingHandler;
			// LoadingRow fires again when a container is reused; returning here keeps one
			// LayoutUpdated handler per row.
			if (m_rowLayoutHandlers.TryGetValue(e.Row, out existingHandler))
				return;
			e.Row.Loaded += new RoutedEventHandler(Row_Loaded);
			// LayoutUpdated is raised after every layout pass, not just this row's, so the number
			// is rewritten whenever the row's index may have changed.
			EventHandler layoutHandler = new EventHandler((obj, args)=>
			{
				this.SetOrder(e.Row);
			});
			m_rowLayoutHandlers.Add(e.Row, layoutHandler);
			e.Row.LayoutUpdated += layoutHandler;
		}

		void Row_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Finds the first cell of a DataGridOrderColumn, looks up the TextBlock named orderHolder
		/// in its template and writes the 1-based index: row index 0 shows 1.
		/// </summary>
		void SetOrder(DataGridRow dataGridRow)
		{
			// Null when the row or its cells are missing, false when no order cell has a
			// ContentPresenter, true when one does, even if orderHolder is absent.
			bool? bSuccessSetRow = default(bool?);
			if (dataGridRow != null)
			{
				List<DataGridCell> dataGridCells = dataGridRow.GetDataGridCells();
				if (dataGridCells != null)
				{
					bSuccessSetRow = false;
					foreach (DataGridCell dataGridCell in dataGridCells)
					{
						if (dataGridCell.Column is DataGridOrderColumn)
						{
							ContentPresenter contentPresenter = dataGridCell.Content as ContentPresenter;
							if (contentPresenter != null)
							{
								TextBlock tbOrder = contentPresenter.ContentTemplate.FindName("orderHolder", contentPresenter) as TextBlock;
								if (tbOrder != null)
								{
									tbOrder.Text = Convert.ToString(dataGridRow.GetIndex() + 1);
								}
								bSuccessSetRow = true;
							}
							break;
						}
					}
				}
			}
			if (bSuccessSetRow != null)
				m_shouldSetOrder = bSuccessSetRow.Value;
		}

		void UiDataGridView_Loaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= new RoutedEventHandler(UiDataGridView_Loaded);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Init runs after the base call so the template's ScrollViewer exists to be found.
			Init();
		}

		public event EventHandler<EventArgs> RowsInViewChanged;
		private void OnRowsInViewChanged(EventArgs e)
		{
			if(RowsInViewChanged != null)
			{
				RowsInViewChanged(this, e);
			}
		}
		#endregion

		#region 依赖属性
		/// <summary>
		/// 指示是否要显示序列号
		/// </summary>
		public static readonly DependencyProperty ShouldShowOrderProperty = DependencyProperty.Register("ShouldShowOrder", typeof(bool), typeof(UiDataGridView),
			new UIPropertyMetadata(false));
		public bool ShouldShowOrder
		{
			get { return (bool)GetValue(ShouldShowOrderProperty); }
			set { SetValue(ShouldShowOrderProperty, value); }
		}
		#endregion
		#region 信息复制
		/// <summary>
		/// Hides the last Button among the direct children of the ScrollViewer's first Grid child,
		/// then listens for scroll changes.
		/// </summary>
		private void Init()
		{
			ScrollViewer scrollViewer = GetItemScrollViewer();
			if(scrollViewer != null)
			{
				Button itemDownBtn = null;
				int downCount = VisualTreeHelper.GetChildrenCount(scrollViewer);
				for(int x = 0; x < downCount; x++)
				{
					DependencyObject parent = VisualTreeHelper.GetChild(scrollViewer, x);
					if(parent is Grid)
					{
						var itemUpPanel = parent as Grid;
						int panelChildCount = VisualTreeHelper.GetChildrenCount(itemUpPanel);
						for(int y = 0; y < panelChildCount; y++)
						{
							DependencyObject disChild = VisualTreeHelper.GetChild(itemUpPanel, y);
							if(disChild is Button)
							{
								itemDownBtn = disChild as Button;
							}
						}
						// Only the first Grid is examined, whether or not it held a Button.
						break;
					}
				}
				if (itemDownBtn != null)
				{
					itemDownBtn.Visibility = Visibility.Hidden;
				}

				//设置滚动条滚动相关事件
				scrollViewer.ScrollChanged += new ScrollChangedEventHandler(scrollViewer_ScrollChanged);
			}
		}

		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			//修改当数据源改变的时候重新绑定相应的数据
			base.OnItemsSourceChanged(oldValue, newValue);

			// Moves the CollectionChanged subscription from the old source's default view to the
			// new one; GetDefaultView returns the same view for the same source, so removal
			// matches the earlier add.
			if (oldValue != null)
			{
				var npc = CollectionViewSource.GetDefaultView(oldValue);
				if (npc != null)
				{
					npc.CollectionChanged -= new NotifyCollectionChangedEventHandler(icv_CollectionChanged);
				}
			}
			if (newValue != null)
			{
				var npc = CollectionViewSource.GetDefaultView(newValue);
				if (npc != null)
				{
					npc.CollectionChanged += new NotifyCollectionChangedEventHandler(icv_CollectionChanged);
				}
			}
		}

		/// <summary>
		/// Adds, removes and resets raise RowsInViewChanged even without scrolling.
		/// </summary>
		private void icv_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnRowsInViewChanged(new EventArgs());
		}
		#endregion

		#region 方法函数集
		/// <summary>
		/// Returns null if the template has no ScrollViewer named DG_ScrollViewer; Init then does
		/// nothing and GetRowsInView returns an empty list.
		/// </summary>
		private ScrollViewer GetItemScrollViewer()
		{
			ScrollViewer scrollViewer = GetDesignatedElement<ScrollViewer>(this,
				(sv) => { return sv.Name == "DG_ScrollViewer"; });
			return scrollViewer;
		}

		/// <summary>
		/// Checks all direct children before any deeper level, then recurses in order into children
		/// that are not T; a T child is never searched inside.
		/// </summary>
		private T GetDesignatedElement<T>(DependencyObject parent, Predicate<T> predicate) where T : DependencyObject
		{
			T target = default(T);
			if (parent != null)
			{
				var others = new List<DependencyObject>();
				int count = VisualTreeHelper.GetChildrenCount(parent);
				for (int x = 0; x < count; ++x)
				{
					DependencyObject child = VisualTreeHelper.GetChild(parent, x);
					if (child is T)
					{
						target = (child as T);
						if (target != null && (predicate == null || predicate((target))))
						{
							break;
						}
					}
					else
					{
						others.Add(child);
					}
				}
				if (target == null)
				{
					foreach (var other in others)
					{
						target = GetDesignatedElement<T>(other, predicate);
						if (target != null)
							break;
					}
				}
			}
			return target;
		}

		private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			if(scrollViewer != null)
			{
				// Truncated to an item index: an offset of 12.6 selects Items[12].
				var firstIndex = scrollViewer.VerticalOffset;
				var firstItemHeight = scrollViewer.ViewportHeight;
				object firstItemI = null;
				if (firstIndex >= 0 && firstIndex < this.Items.Count)
				{
					firstItemI = this.Items[(int)firstIndex];
				}

				// The first event only records the snapshot; later ones raise RowsInViewChanged
				// when the first item or the viewport height differs.
				if (m_firstItemInView == null || m_itemCountInView == -1)
				{
					m_firstItemIndexInView = (int)firstIndex;
					m_firstItemInView = firstItemI;
					m_itemCountInView = firstItemHeight;
				}
				else
				{
					if (m_firstItemInView != firstItemI || (m_itemCountInView != firstItemHeight))
					{
						m_firstItemIndexInView = (int)firstIndex;
						m_firstItemInView = firstItemI;
						m_itemCountInView = firstItemHeight;
						OnRowsInViewChanged(new EventArgs());
					}
				}
			}

			this.ShowRemainPageCountTip();
		}

		private void HideRemainPageCountTip()
		{
			if (m_pageRemainCountTipPanel != null)
			{
				m_pageRemainCountTipPanel.IsOpen = false;
			}
		}
		//根据当前行数重新设置序号
		public void RefreshOrder()
		{
			// Renumbers realized rows in view and checks that their indexes are consecutive: 4, 5,
			// 7 fails, so a retry is scheduled 100 ms later, until m_nTryTime reaches 5.
			if(this.Items != null)
			{
				bool bOrderHasSet = false;
				bool bOk = true;
				int i = -1;
				foreach (var item in this.GetRowsInView())
				{
					var aRow = this.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
					if (aRow == null)
					{
						if (bOrderHasSet == true)
							continue;
					}
					else
					{
						bOrderHasSet = true;
						this.SetOrder(aRow);
					
						if (i != -1)
						{
							bOk = bOk && (i + 1 == aRow.GetIndex());
						}
						i = aRow.GetIndex();
					}
				}
				if (bOrderHasSet && bOk == false && m_nTryTime < 5)
				{
					// Stopping the old timer leaves at most one retry pending.
					if(m_setOrderTimer != null)
					{
						m_setOrderTimer.Stop();
					}
					m_setOrderTimer = new DispatcherTimer();
					m_setOrderTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
					m_setOrderTimer.Tick += new EventHandler((senderX, eX) =>
						{
							// Stopped inside its own tick, so each timer fires once.
							m_setOrderTimer.Stop();
							m_nTryTime++;
							RefreshOrder();
						});
					m_setOrderTimer.Start();
				}
			}
		}
		#endregion
		protected override void OnColumnDisplayIndexChanged(DataGridColumnEventArgs e)
		{
			//列左右拖动
			base.OnColumnDisplayIndexChanged(e);
		}
		public List<object> GetRowsInView()
		{
			List<object> ret = new List<object>();
			ScrollViewer scrollViewer = GetItemScrollViewer();

			if (scrollViewer == null) return ret;
			// Item indexes run from the truncated offset to the truncated bottom edge inclusive,
			// covering a partly visible row: offset 3.4 and viewport 10 give items 3 to 13.
			int viewBegin = (int)scrollViewer.VerticalOffset;
			int viewEnd = (int)(viewBegin + scrollViewer.ViewportHeight);
			viewEnd++;
			int nItems = this.Items.Count;
			for (int x = viewBegin; x < viewEnd; x++)
			{
				if (x >= 0 && x < nItems) ret.Add(this.Items[x]);
			}
			return ret;
		}
		public DataGridRow RowFromPosition(System.Windows.Point screenPoint)
		{
			DataGridRow ret = null;

			var rows = this.GetRowsInView();
			if (rows != null && rows.Count > 0)
			{
				foreach (var item in rows)
				{
					var aRow = this.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;

					// Rows not realized or not connected to a PresentationSource are skipped,
					// since PointFromScreen needs that connection.
					if (aRow == null || PresentationSource.FromVisual(aRow) == null)
					{
						continue;
					}
					Point p = aRow.PointFromScreen(screenPoint);
					Rect r = VisualTreeHelper.GetDescendantBounds(aRow);
					// The 30 units at the right edge are excluded: with bounds 500 wide starting
					// at 0, points with x above 470 match no row.
					r.Width -= 30;
					if (r.Contains(p))
					{
						ret = aRow;
						break;
					}
				}
			}

			return ret;
		}
		public DataGridRow RowFromRelativePosition(System.Windows.Point dataGridViewPoint)//基于datagridview坐标
		{
			DataGridRow ret = null;

			// Converts the grid-relative point to screen coordinates so RowFromPosition can
			// convert it back for each row.
			Point zero = this.PointToScreen(dataGridViewPoint);
			ret = this.RowFromPosition(zero);

			return ret;
		}
		public DataGridRow RowFromMousePos()
		{
			DataGridRow row = null;
			POINT realMousePos;
			if(GetCursorPos(out realMousePos))
			{
				Point mousePos = new Point(realMousePos.X, realMousePos.Y);
				row = this.RowFromPosition(mousePos);
			}
			return row;
		}

		protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
		}
	}
}

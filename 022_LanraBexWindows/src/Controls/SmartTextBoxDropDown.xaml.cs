/*
 * Popup that keeps a sorted list of items and a most-recently-used list of up to five selections.
 * Add places each item by comparing ToString() values with a binary search, while AddRange appends
 * items as given. Setting SelectedItem to a non-null value runs AddRecentItem through the
 * property's change callback, which reorders the recent list when IsUseRecentItems is true;
 * picking an entry from the recent list sets SelectedItem again. The recent list is static, so
 * every instance shares and shows the same entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// UI_13_Controls_4011
    /// </summary>
    public partial class SmartTextBoxDropDown : Popup
    {
        public static readonly DependencyProperty ItemsProperty
             = DependencyProperty.Register("Items", typeof(ObservableCollection<object>), typeof(SmartTextBoxDropDown), new UIPropertyMetadata(null));

        /// <summary>
        /// The change callback feeds the recent list; a dependency property callback fires only
        /// when the value changes, so re-selecting the current item does not reorder it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty
            = DependencyProperty.Register("SelectedItem", typeof(object), typeof(SmartTextBoxDropDown), new UIPropertyMetadata(null,
                (s, e) => { if (s is SmartTextBoxDropDown && (s as SmartTextBoxDropDown).SelectedItem != null) ((SmartTextBoxDropDown)s).AddRecentItem((s as SmartTextBoxDropDown).SelectedItem); }));

        private bool m_IsUseRecentItems;
        /// <summary>
        /// Static, so every drop-down instance reads and writes the same recent list.
        /// </summary>
        private static ObservableCollection<object> m_RecentItems = new ObservableCollection<object>();

        private ObservableCollection<object> Items
        {
            get { return (ObservableCollection<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsUseRecentItems
        {
            get { return m_IsUseRecentItems; }
            set { m_IsUseRecentItems = value; }
        }

        public SmartTextBoxDropDown()
        {
            InitializeComponent();
            // populate list
            this.Items = new ObservableCollection<object>();

            this.lbRecentItems.ItemsSource = m_RecentItems;

            // IsUseRecentItems still holds its default false during construction, so the recent
            // panel starts collapsed here; AddRecentItem makes it visible later.
            if (m_RecentItems.Count > 0 && m_IsUseRecentItems)
            {
                this.spRecent.Visibility = Visibility.Visible;
            }
            else
            {
                this.spRecent.Visibility = Visibility.Collapsed;
            }
        }

        public void Clear()
        {
            // Items belongs to the UI thread, so calls from other threads are queued to the
            // dispatcher instead of clearing directly.
            if (this.Dispatcher.CheckAccess())
            {
                Items.Clear();
                return;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Items.Clear();
            }), null);
        }

        /// <summary>
        /// Returns the insert index that keeps Items in ToString() order. A value equal to the
        /// first item gives 1, one below it gives 0, and one at or above the last gives Count.
        /// Otherwise a binary search runs: for Items b, d, f and item c, m=1 (d) moves u to 1, then
        /// m=0 (b) moves l to 1, so 1 is returned and c lands between b and d.
        /// </summary>
        private int GetPosition(object item)
        {
            int l, u, m;
            int cmp;

            l = 0;
            u = this.Items.Count - 1;
            m = 0;
            if (this.Items.Count > 0)
            {
                cmp = item.ToString().CompareTo(this.Items[0].ToString());
                if (cmp == 0)
                {
                    return 1;
                }
                else if (cmp < 0)
                {
                    return 0;
                }

                cmp = item.ToString().CompareTo(this.Items[u].ToString());
                if (cmp < 0)
                {
                    while (l < u)
                    {
                        m = (l + u) >> 1;
                        cmp = item.ToString().CompareTo(this.Items[m].ToString());
                        if (cmp == 0)
                        {
                            return m;
                        }
                        else if (cmp > 0)
                        {
                            // Adding or subtracting one when m equals a bound makes the range
                            // shrink on every pass, so the loop always ends.
                            l = m + (m == l ? 1 : 0);
                        }
                        else
                        {
                            u = m - (m == u ? 1 : 0);
                        }
                    }

                    return l;
                }
                else
                {
                    return u + 1;
                }
            }
            else
            {
                return 0;
            }
        }

        public void Add(object item)
        {
            int pos = GetPosition(item);
            if (pos >= this.Items.Count)
            {
                this.Items.Add(item);
            }
            else
            {
                this.Items.Insert(pos, item);
            }
        }

        /// <summary>
        /// Appends in enumeration order without GetPosition, so sorted placement applies only to
        /// items added through Add.
        /// </summary>
        public void AddRange(IEnumerable<object> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        public void Remove(object item)
        {
            this.Items.Remove(item);
        }
        /// <summary>
        /// The setter applies one template to both lists so recent entries render like normal ones;
        /// the getter reads only the main list's template.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get
            {
                return this.lbItems.ItemTemplate;
            }
            set
            {
                this.lbItems.ItemTemplate = value;
                this.lbRecentItems.ItemTemplate = value;
            }
        }

        /// <summary>
        /// Keeps at most five entries, newest first: a known item moves to the front, and a new
        /// item added when five are present pushes out the last, so A,B,C,D,E plus F gives
        /// F,A,B,C,D. Contains relies on the items' equality.
        /// </summary>
        private void AddRecentItem(Object item)
        {
            if (!IsUseRecentItems)
            {
                return;
            }
            if (m_RecentItems.Contains(item))
            {
                //移动
                int position = m_RecentItems.IndexOf(item);
                m_RecentItems.Move(position, 0);
            }
            else
            {
                if (m_RecentItems.Count >= 5)
                {
                    //移除最后一个
                    m_RecentItems.RemoveAt(m_RecentItems.Count - 1);
                }
                //添加新元素
                m_RecentItems.Insert(0, item);
            }

            this.spRecent.Visibility = Visibility.Visible;
        }

        private void lbRecentItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbRecentItems.SelectedItem != null)
            {
                SelectedItem = this.lbRecentItems.SelectedItem;
                // Clearing the selection lets the same entry be picked again; the SelectionChanged
                // this raises has a null selection and is ignored by the check above.
                this.lbRecentItems.SelectedItem = null;
            }
        }
    }
}

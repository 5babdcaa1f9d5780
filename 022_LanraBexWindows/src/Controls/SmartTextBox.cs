/*
 * A WPF text box that keeps a sorted list of arbitrary items and offers them in two popups: one
 * with the items whose text contains the typed text, and one with every item, opened by
 * double-click. Each text change filters the list on a thread-pool thread, and the matches are
 * applied on the UI thread only if no newer change has started. SelectedItem is bound two-way to
 * both popups, and choosing an item writes its text back into the box. m_ItemsLock guards the item
 * list because the pool thread reads it while the UI thread adds or removes items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;

namespace LanraBex.Windows.Controls
{
    public class SmartTextBox : TextBox
    {
        /// <summary>
        /// While false, a text change keeps the current SelectedItem selected instead of the
        /// search's exact match; it starts false, and the SelectedItem callback leaves it true.
        /// </summary>
        private bool m_IsNeedSereachedItem;
        /// <summary>
        /// Bumped on each text change so that results from an older search can be recognised and
        /// dropped.
        /// </summary>
        private int m_GenNo;
        /// <summary>
        /// Applies to the match popup only; the all-items popup keeps its own template.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get { return m_Pop.DataTemplate; }
            set { m_Pop.DataTemplate = value; }
        }

        /// <summary>
        /// Raised on the UI thread each time a search result is applied, with the current
        /// SelectedItem, even when that item did not change.
        /// </summary>
        public event Action<Object> SelectedItemChanged;

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(object),
                typeof(SmartTextBox),
                new UIPropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    SmartTextBox sb = s as SmartTextBox;
                    // Assigning Text raises TextChanged at once, and that handler reads both flags
                    // before returning, so clearing them just for the assignment stops the match
                    // popup from opening and keeps this item selected; a null selection leaves the
                    // text as it is.
                    if (sb != null && sb.SelectedItem != null)
                    {
                        sb.IsShowDropDown = false;
                        sb.m_IsNeedSereachedItem = false;
                        sb.Text = sb.SelectedItem.ToString();
                        sb.IsShowDropDown = true;
                        sb.m_IsNeedSereachedItem = true;
                    }
                }));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen",
                typeof(bool),
                typeof(SmartTextBox),
                new UIPropertyMetadata(false, delegate(DependencyObject sender, DependencyPropertyChangedEventArgs args)
                {
                    SmartTextBox stb = sender as SmartTextBox;
                    // Opening the all-items popup, by double-click or through the binding, moves
                    // keyboard focus to the box.
                    if (stb != null && stb.IsDropDownOpen)
                    {
                        stb.Focus();
                    }
                }));

        public object SelectedItem
        {
            get
            {
                return (object)GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        public bool IsDropDownOpen
        {
            get
            {
                return (bool)GetValue(IsDropDownOpenProperty);
            }
            set
            {
                SetValue(IsDropDownOpenProperty, value);
            }
        }
        /// <summary>
        /// Kept sorted ascending by ToString through GetPosition; read and written only under
        /// m_ItemsLock.
        /// </summary>
        private List<object> m_Items = new List<object>();
        private Object m_ItemsLock = new object();
        private SmartTextBoxDropDown m_Pop = new SmartTextBoxDropDown();
        /// <summary>
        /// Shows the whole item list, but is refilled only by the refresh that follows AddItem or
        /// AddItems.
        /// </summary>
        private SmartTextBoxDropDown m_PopAllSelections = new SmartTextBoxDropDown();
        private bool m_IsSearchSelectedItem = true;
        public SmartTextBox()
        {
            m_Pop.StaysOpen = false;
            m_Pop.PlacementTarget = this;

            m_PopAllSelections.Focusable = true;
            m_PopAllSelections.StaysOpen = false;
            m_PopAllSelections.PlacementTarget = this;

            // Both popups follow the box's Width property.
            Binding bBinding = new Binding("Width");
            bBinding.Source = this;
            m_Pop.SetBinding(Popup.WidthProperty, bBinding);
            m_PopAllSelections.SetBinding(Popup.WidthProperty, bBinding);

            this.TextChanged += new TextChangedEventHandler(SmartTextBox_TextChanged);
            this.MouseDoubleClick += new MouseButtonEventHandler(SmartTextBox_MouseDoubleClick);
            this.LostFocus += new RoutedEventHandler(SmartTextBox_LostFocus);

            // Two-way bindings let a choice in either popup set the box's SelectedItem, and keep
            // IsDropDownOpen equal to whether the all-items popup is open.
            Binding binding = new Binding("SelectedItem");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            m_Pop.SetBinding(SmartTextBoxDropDown.SelectedItemProperty, binding);
            Binding binding2 = new Binding("SelectedItem");
            binding2.Source = this;
            binding2.Mode = BindingMode.TwoWay;
            m_PopAllSelections.SetBinding(SmartTextBoxDropDown.SelectedItemProperty, binding2);

            Binding binding3 = new Binding("IsDropDownOpen");
            binding3.Source = this;
            binding3.Mode = BindingMode.TwoWay;
            m_PopAllSelections.SetBinding(SmartTextBoxDropDown.IsOpenProperty, binding3);
        }

        /// <summary>
        /// Also called directly with a null sender after items are added; the null sender is what
        /// triggers refilling the all-items popup from a copy of the list taken under the lock.
        /// </summary>
        private void SmartTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_Pop.Clear();
            if (sender == null)
            {
                m_PopAllSelections.Clear();
                lock (m_ItemsLock)
                {
                    m_PopAllSelections.AddRange(new List<object>(m_Items));
                }
            }
            m_PopAllSelections.IsOpen = false;

            // These values are captured now because the result is applied later on the UI thread,
            // when the text and the flags may already differ.
            string text = this.Text;
            bool isShow = this.m_IsShowDropDown;
            object preSelectedItem = null;
            if (!m_IsNeedSereachedItem)
            {
                preSelectedItem = this.SelectedItem;
            }


            // Example: typing "a" then "ab" quickly gives searches 1 and 2; if the result of
            // search 1 arrives after m_GenNo became 2, it fails the check and is discarded.
            m_GenNo++;
            int genNo = m_GenNo;//to resolve the EXCEPTION while delete the character fastly
            GenSelection(text, delegate(List<object> selectionItems, object selectedItem)
            {
                // The search callback runs on a pool thread, so the popup is updated through the
                // dispatcher.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    if (genNo == m_GenNo)
                    {
                        m_Pop.AddRange(selectionItems);

                        // selectedItem is null when no item's text equals the typed text exactly,
                        // which then clears the popup's selection.
                        if (preSelectedItem == null)
                        {
                            m_Pop.SelectedItem = selectedItem;
                        }
                        else
                        {
                            m_Pop.SelectedItem = preSelectedItem;
                        }
                        // Refreshes started by item changes clear IsShowDropDown, so the match
                        // list updates without popping open.
                        m_Pop.IsOpen = isShow;

                        if (SelectedItemChanged != null)
                            SelectedItemChanged(this.SelectedItem);
                    }
                }));
            });
        }

        private void SmartTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_PopAllSelections.IsOpen = true;
        }

        private void SmartTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            m_Pop.IsOpen = false;
            m_PopAllSelections.IsOpen = false;
        }

        /// <summary>
        /// True when some item's ToString equals text exactly (case-sensitive); an empty sequence
        /// gives false.
        /// </summary>
        private bool IsValid(string text, IEnumerable<Object> items)
        {
            foreach (Object item in items)
            {
                if (item.ToString() == text)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the sorted list under the lock, so matches keep that order, and picks the first
        /// item whose text equals the search text exactly as the selection. Example: with items
        /// "Apple" and "apple" and text "apple", both match but only "apple" is selected. The
        /// callback is invoked on the pool thread.
        /// </summary>
        private void GenSelection(string text, Action<List<Object>, Object> callBack)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                List<Object> items = new List<Object>(10);
                Object selectedItem = null;
                lock (m_ItemsLock)
                {
                    foreach (Object item in m_Items)
                    {
                        if (IsMatching(text, item))
                        {
                            items.Add(item);
                            if (selectedItem == null && item.ToString() == text)
                            {
                                selectedItem = item;
                            }
                        }
                    }
                }
                callBack(items, selectedItem);
            });
        }

        private bool IsMatching(string text, Object matchObject)
        {
            // Case-insensitive containment; empty text matches every item.
            return matchObject.ToString().ToLower().Contains(text.ToLower());
        }

        /// <summary>
        /// Returns the index at which item keeps m_Items sorted, using a binary search. An empty
        /// list gives 0, text below the first item gives 0, text equal to the first gives 1, and
        /// text at or above the last appends. Example: in ["b","d","f"], "c" starts with left 0 and
        /// right 2; "c" is below "d", so right becomes 1; "c" is above "b", so left becomes 1, and
        /// 1 is returned. Callers here already hold m_ItemsLock, which the same thread can enter
        /// again.
        /// </summary>
        private int GetPosition(Object item)
        {
            int left = 0, right = m_Items.Count - 1, middle = 0, compareResult;
            if (m_Items.Count > 0)
            {
                compareResult = item.ToString().CompareTo(m_Items[0].ToString());
                if (compareResult == 0) return 1;
                if (compareResult < 0) return 0;
                compareResult = item.ToString().CompareTo(m_Items[right].ToString());
                if (compareResult >= 0) return right + 1;
            }
            else return 0;

            lock (m_ItemsLock)
            {
                while (left < right)
                {
                    middle = (left + right) >> 1;
                    compareResult = item.ToString().CompareTo(m_Items[middle].ToString());
                    if (compareResult == 0)
                        return middle;
                    if (compareResult > 0)
                        left = middle + (middle == left ? 1 : 0);
                    else
                        right = middle - (middle == right ? 1 : 0);
                }
                return left;
            }
        }

        #region Items
        /// <summary>
        /// Inserts every item before running a single refresh, which also refills the all-items
        /// popup.
        /// </summary>
        public void AddItems(IEnumerable<Object> items)
        {
            foreach (Object i in items)
            {
                AddItem(i, false);
            }
            this.IsShowDropDown = false;
            this.SmartTextBox_TextChanged(null, null);
            this.IsShowDropDown = true;
        }

        public void AddItem(Object item)
        {
            AddItem(item, true);
        }

        /// <summary>
        /// Read at the start of each refresh to decide whether the match popup opens.
        /// </summary>
        bool m_IsShowDropDown = true;
        public bool IsShowDropDown
        {
            get { return m_IsShowDropDown; }
            set { m_IsShowDropDown = value; }
        }

        private void AddItem(Object item, bool isGenSelection)
        {
            int position;
            lock (m_ItemsLock)
            {
                position = GetPosition(item);
                // A position equal to Count means the item belongs at the end.
                if (position >= m_Items.Count)
                {
                    m_Items.Add(item);
                }
                else
                {
                    m_Items.Insert(position, item);
                }
                // The refresh runs while the lock is held; it only queues the search, and the pool
                // thread waits for the lock to be released.
                if (isGenSelection)
                {
                    this.IsShowDropDown = false;
                    this.SmartTextBox_TextChanged(null, null);
                    this.IsShowDropDown = true;
                }
            }
        }

        /// <summary>
        /// Removing and then reinserting moves an item whose text has changed to its new sorted
        /// place; Remove drops the first equal entry, and an item not in the list is simply added.
        /// AddItem then refreshes both popups.
        /// </summary>
        public void ModifyItem(Object item)
        {
            lock (m_ItemsLock)
            {
                m_Items.Remove(item);
                AddItem(item);
            }
        }

        /// <summary>
        /// Each item is removed separately; no search is rerun.
        /// </summary>
        public void RemoveItems(IEnumerable<Object> items)
        {
            foreach (Object i in items)
            {
                RemoveItem(i);
            }
        }

        /// <summary>
        /// Updates the popups directly instead of searching again; the match popup is changed only
        /// if the item matches the current text, and an item not in the list changes nothing.
        /// </summary>
        public void RemoveItem(Object item)
        {
            lock (m_ItemsLock)
            {
                if (m_Items.Contains(item))
                {
                    if (IsMatching(this.Text, item))
                    {
                        m_Pop.Remove(item);
                    }
                    m_PopAllSelections.Remove(item);
                    m_Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Clears the list under the lock, then empties both popups.
        /// </summary>
        public void ClearItems()
        {
            lock (m_ItemsLock)
            {
                m_Items.Clear();
            }
            m_Pop.Clear();
            m_PopAllSelections.Clear();
        }

        #endregion
    }
}

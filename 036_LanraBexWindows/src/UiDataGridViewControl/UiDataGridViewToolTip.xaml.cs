/*
 * Lists a grid's sort descriptions in reverse order. Each entry's close button removes it from the
 * list, then from the grid before the grid re-sorts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows.UiDataGridViewControl
{
    /// <summary>
    /// UiDataGridViewToolTip.xaml 的交互逻辑
    /// </summary>
    public partial class UiDataGridViewToolTip : UserControl
    {
        private UiDataGridView m_dataGridView;
        public UiDataGridView DataGridView
        {
            get { return m_dataGridView; }
            set
            {
                m_dataGridView = value;
                if (value != null)
                {
                    // The grid's descriptions are copied into the local collection at assignment,
                    // so later changes in the grid show only if DataGridView is set again.
                    SortDescriptionList = value.SortDescriptionList;
                }
            }
        }
        System.Collections.ObjectModel.ObservableCollection<UiSortDescription> lst = new System.Collections.ObjectModel.ObservableCollection<UiSortDescription>();
        public UiDataGridViewToolTip()
        {
            InitializeComponent();
            ListItem.ItemsSource = lst;
        }

        public List<UiSortDescription> SortDescriptionList
        {
            get
            {
                // The getter returns a fresh List in displayed order, which is the reverse of the
                // order that was set.
                return this.lst.ToList();
            }
            set
            {
                lst.Clear();
                if (value != null)
                    foreach (var item in value)
                    {
                        // Inserting at index 0 reverses the order, so [a, b, c] displays as c, b,
                        // a.
                        lst.Insert(0, item);
                    }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag must hold the UiSortDescription it removes.
            UiSortDescription sd = (sender as Button).Tag as UiSortDescription;
            lst.Remove(sd);
            // The entry leaves the local list even when no grid is attached.
            if(DataGridView != null)
            {
                DataGridView.RemoveMultiSort(sd);
                DataGridView.RefreshSort();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using LanraBex.Windows.Controls;
using WelneTro.UiObject;

namespace LanraBex.Windows
{
    /// <summary>
    /// A list of objects with a tick box per row, shown in a grid: AddField adds a column bound
    /// under "DataItem.", SetItem adds an object. The ticked rows are SelectedItems; each tick
    /// raises SelectedItemsChanged. With IsMultiChecked false the boxes are radio buttons, so one
    /// row at most is ticked (OptionSelectorStyleSelector picks the template).
    /// </summary>
    public class ListBoxWithCheckBox : UserControl
    {
        private const string TemplateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
            + "<{0} HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" IsChecked=\"{{Binding IsChecked, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}}\" {1}/>"
            + "</DataTemplate>";

        private readonly ObservableCollection<NameObjectItemViewModel> m_items = new ObservableCollection<NameObjectItemViewModel>();

        public UiDataGridView m_uiDataGridView;

        public event EventHandler<EventArgs> SelectedItemsChanged;

        public ListBoxWithCheckBox()
        {
            Resources["checkBoxCellTemplate"] = XamlReader.Parse(string.Format(TemplateXaml, "CheckBox", ""));
            Resources["radioButtonCellTemplate"] = XamlReader.Parse(string.Format(TemplateXaml, "RadioButton", "GroupName=\"" + GetHashCode() + "\""));
            IsMultiChecked = true;
            m_uiDataGridView = new UiDataGridView();
            m_uiDataGridView.CanUserAddRows = false;
            m_uiDataGridView.SelectionMode = DataGridSelectionMode.Single;
            m_uiDataGridView.Columns.Add(new DataGridTemplateColumn { CellTemplateSelector = new OptionSelectorStyleSelector(), Width = 30 });
            m_uiDataGridView.ItemsSource = m_items;
            Content = m_uiDataGridView;
        }

        /// <summary>
        /// True: any number of rows can be ticked; false: ticking one row clears the others.
        /// </summary>
        public bool IsMultiChecked { get; set; }

        /// <summary>
        /// Text colour of the rows.
        /// </summary>
        public Brush SelectTextColor
        {
            get { return m_uiDataGridView.Foreground; }
            set { m_uiDataGridView.Foreground = value; }
        }

        public void AddField(string header, string bindingPath, double width)
        {
            m_uiDataGridView.Columns.Add(new DataGridTextColumn { Header = header, Binding = new Binding(bindingPath), Width = new DataGridLength(width, DataGridLengthUnitType.Star), IsReadOnly = true });
        }

        /// <summary>
        /// Adds the object as a row, or only sets its tick when it is already listed.
        /// </summary>
        public void SetItem(object dataItem, bool isChecked)
        {
            NameObjectItemViewModel item = m_items.FirstOrDefault(i => Equals(i.DataItem, dataItem));
            if (item == null)
            {
                item = new NameObjectItemViewModel(dataItem, false);
                item.PropertyChanged += Item_PropertyChanged;
                m_items.Add(item);
            }
            item.IsChecked = isChecked;
        }

        public void DeleteItem(object dataItem)
        {
            NameObjectItemViewModel item = m_items.FirstOrDefault(i => Equals(i.DataItem, dataItem));
            if (item != null)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                m_items.Remove(item);
                if (item.IsChecked)
                {
                    OnSelectedItemsChanged();
                }
            }
        }

        public void Clear()
        {
            bool hadSelection = m_items.Any(i => i.IsChecked);
            foreach (NameObjectItemViewModel item in m_items)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            m_items.Clear();
            if (hadSelection)
            {
                OnSelectedItemsChanged();
            }
        }

        /// <summary>
        /// Every listed object, in list order.
        /// </summary>
        public List<object> DataItems
        {
            get { return m_items.Select(i => i.DataItem).ToList(); }
        }

        /// <summary>
        /// The ticked rows.
        /// </summary>
        public List<NameObjectItemViewModel> SelectedItems
        {
            get { return m_items.Where(i => i.IsChecked).ToList(); }
        }

        /// <summary>
        /// The objects of the ticked rows.
        /// </summary>
        public List<object> SelectedDataItem
        {
            get { return SelectedItems.Select(i => i.DataItem).ToList(); }
        }

        /// <summary>
        /// The ticked objects that are named objects.
        /// </summary>
        public List<UiNameObject> SelectedNameObject
        {
            get { return SelectedItems.Select(i => i.DataItem).OfType<UiNameObject>().ToList(); }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NameObjectItemViewModel item = (NameObjectItemViewModel)sender;
            if (!IsMultiChecked && item.IsChecked)
            {
                foreach (NameObjectItemViewModel other in m_items.Where(i => i != item && i.IsChecked).ToList())
                {
                    other.PropertyChanged -= Item_PropertyChanged;
                    other.IsChecked = false;
                    other.PropertyChanged += Item_PropertyChanged;
                }
            }
            OnSelectedItemsChanged();
        }

        private void OnSelectedItemsChanged()
        {
            if (SelectedItemsChanged != null)
            {
                SelectedItemsChanged(this, EventArgs.Empty);
            }
        }
    }
}

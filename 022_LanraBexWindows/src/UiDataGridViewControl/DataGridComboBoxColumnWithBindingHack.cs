/*
 * Makes each combo box cell take its items from the binding set on the column's own ItemsSource.
 * After the base class builds a display or editing element, CopyItemsSource copies the column's
 * binding onto that element, so each cell uses the same binding as the column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class DataGridComboBoxColumnWithBindingHack : DataGridComboBoxColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);

            CopyItemsSource(element);

            return element;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);

            CopyItemsSource(element);

            return element;
        }

        private void CopyItemsSource(FrameworkElement element)
        {
            BindingOperations.SetBinding(element, ItemsControl.ItemsSourceProperty, BindingOperations.GetBinding(this, ItemsControl.ItemsSourceProperty));
        }
    }
}

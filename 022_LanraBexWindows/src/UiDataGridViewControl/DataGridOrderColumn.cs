/*
 * Defines a row-number column whose constructor installs a cell template parsed from inline XAML:
 * a right-aligned grid holding a TextBlock named orderHolder. The template binds nothing, and
 * UiDataGridView.SetOrder writes each row's one-based index into it.
 */
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class DataGridOrderColumn : DataGridTemplateColumn
    {
        public DataGridOrderColumn()
        {
            this.CellTemplate = CreateDefaultTemplate();
        }

        DataTemplate CreateDefaultTemplate()
        {
            // The name orderHolder must match the FindName lookup in UiDataGridView.SetOrder.
            DataTemplate dataTemplate = XamlReader.Parse(@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""><Grid HorizontalAlignment=""Right"" Margin=""0,0,15,0""><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width=""Auto""/></Grid.ColumnDefinitions><TextBlock Grid.Column=""0"" x:Name=""orderHolder""
                           HorizontalAlignment=""Right""
                           VerticalAlignment=""Center""/></Grid></DataTemplate>") as DataTemplate;
            return dataTemplate;
        }
    }
}

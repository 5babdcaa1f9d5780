/*
 * Marker column type; UiDataGridView writes row numbers into its cells.
 */
using System.Windows.Controls;
using System.Windows;

namespace Tool.Framework
{
	public class DataGridOrderColumn : DataGridTemplateColumn
	{
	}
}

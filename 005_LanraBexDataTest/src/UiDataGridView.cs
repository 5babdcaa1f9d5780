using System.Windows.Controls;

namespace LanraBex.DataTest
{
    /// <summary>
    /// 连接列表使用的表格，行为与DataGrid相同
    /// </summary>
    public class UiDataGridView : DataGrid
    {
    }
}

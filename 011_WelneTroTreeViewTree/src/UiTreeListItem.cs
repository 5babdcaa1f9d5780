using System.Windows.Controls;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     WelneTro.TreeView.Tree.UiTreeListView 中显示一个节点的行。
    public class UiTreeListItem : ListViewItem
    {
        //
        // 摘要:
        //     获取或设置此行显示的节点。
        //
        // 返回结果:
        //     一个 WelneTro.TreeView.Tree.UiTreeListNode 对象。
        public UiTreeListNode Node { get; set; }
    }
}

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     提供 WelneTro.TreeView.Tree.UiTreeListView.NodeExpansionChanged 事件的数据。
    //     Node 为展开状态发生变化的节点。
    public class NodeExpansionChangedEventArgs : NodeEventArgs
    {
    }
}

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     提供 WelneTro.TreeView.Tree.UiTreeListView.ActiveNodeChanged 事件的数据。
    public class ActiveNodeChangedEventArgs : CancellableEventArgs
    {
        //
        // 摘要:
        //     将变成活动节点的节点。
        //
        // 返回结果:
        //     一个 WelneTro.TreeView.Tree.UiTreeListNode 对象，该对象表示将变得成为活动节点的节点。
        public UiTreeListNode NewActiveTreeNode { get; protected internal set; }
        //
        // 摘要:
        //     原活动节点。
        //
        // 返回结果:
        //     一个 WelneTro.TreeView.Tree.UiTreeListNode，该对象表示原先的活动节点。
        public UiTreeListNode OriginalActiveTreeNode { get; protected internal set; }

    }
}

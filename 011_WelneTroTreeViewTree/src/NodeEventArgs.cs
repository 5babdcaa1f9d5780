using System;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     提供节点的相关事件所需的数据。
    public class NodeEventArgs : EventArgs
    {
        //
        // 摘要:
        //     获取或设置发生该事件的树状列表节点。
        //
        // 返回结果:
        //     一个发生事件的 WelneTro.TreeView.Tree.UiTreeListNode 对象。
        public UiTreeListNode Node { get; protected internal set; }
    }
}

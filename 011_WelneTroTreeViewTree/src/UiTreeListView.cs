/*
 * Flattens a tree of UiTreeListNode objects into the ListView's flat Items list. Each shown node
 * sits after its parent, or after its previous sibling's visible rows, and a node's descendants
 * leave the list when it collapses. m_dicTreeListNodeIndex maps every shown node to its position
 * in Items; after each insert or removal the entries past the change point are renumbered, because
 * later placements read positions from it. One shared handler watches the root list and every
 * shown node's child list, and IsExpanded changes drive insertion and removal. IsActive changes
 * and the ActiveNode dependency property keep one active node, keep SelectedItem in step with it
 * and raise ActiveNodeChanged, while two flags stop these two paths from re-entering each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     显示一个或多个文本列，其中每一行都是可折叠节点的树形控件，该节点可包含其他节点。
    public class UiTreeListView : ListView
    {
        //
        // 摘要:
        //     标识 WelneTro.TreeView.Tree.UiTreeListView.ActiveNode 依赖属性。
        //
        // 返回结果:
        //     ActiveNode 依赖属性的标识符。
        public static readonly DependencyProperty ActiveNodeProperty;

        //
        // 摘要:
        //     存储节点索引的字典。
        private Dictionary<UiTreeListNode, int> m_dicTreeListNodeIndex;
        //
        // 摘要:
        //     存储展开或折叠后发生变化的数节点
        private HashSet<UiTreeListNode> m_expandedChangedTreelistNodeSet;

        //
        // 摘要:
        //     内部时钟, 用于定时刷新以优化UI性能
        private DispatcherTimer m_expandedChangedTreelistNodeTimer;

        //
        // 摘要:
        //     是否执行ActiveNodeChanged事件
        private bool m_shouldDoActiveNodeChangedEvent = true;

        //
        // 摘要:
        //     是否执行IsActiveChanged事件
        private bool m_shouldDoIsActiveChangedEvent = true;

        //
        // 摘要:
        //     获取此树视图的所有根节点。
        public ObservableList<UiTreeListNode> Nodes { get; private set; }
        //
        // 摘要:
        //     获取或设置活动节点。
        public UiTreeListNode ActiveNode
        {
            get { return (UiTreeListNode)GetValue(ActiveNodeProperty); }
            set { SetValue(ActiveNodeProperty, value); }
        }

        /// <summary>
        /// Registers ActiveNode with a change callback and points the default style key at this
        /// type, so the control takes a style keyed by UiTreeListView rather than the ListView
        /// style.
        /// </summary>
        static UiTreeListView()
        {
            // The callback runs only when ActiveNode really changes value. Example: A is active
            // and code sets ActiveNode to B, whose IsActive is false. B.IsActive becomes true,
            // A.IsActive becomes false, SelectedItem becomes B, and ActiveNodeChanged is raised
            // with New=B, Original=A. When the change comes from the IsActive handler, that
            // handler has already cleared m_shouldDoActiveNodeChangedEvent, so this block is
            // skipped.
            UiTreeListView.ActiveNodeProperty = DependencyProperty.Register("ActiveNode", typeof(UiTreeListNode), typeof(UiTreeListView), new PropertyMetadata(null, (sender, e) =>
            {
                UiTreeListView uiTreeListView = sender as UiTreeListView;
                if(uiTreeListView != null)
                {
                    if (uiTreeListView.m_shouldDoActiveNodeChangedEvent)
                    {
                        // With this flag false, the IsActive handler ignores the two IsActive
                        // assignments below. They therefore cannot set ActiveNode again or raise a
                        // second ActiveNodeChanged. The flag is restored after the event.
                        uiTreeListView.m_shouldDoIsActiveChangedEvent = false;
                        var newActiveNode = e.NewValue as UiTreeListNode;
                        var originalActiveNode = e.OldValue as UiTreeListNode;
                        // doAction becomes true only when at least one IsActive flag actually has
                        // to flip. If both flags already match, as when a node's IsActive was set
                        // before ActiveNode, nothing is selected or raised here.
                        bool doAction = false;
                        if ((newActiveNode != null) && (!newActiveNode.IsActive)) {
                            doAction = true;
                            newActiveNode.IsActive = true;
                        }
                        if ((originalActiveNode != null) && (originalActiveNode.IsActive)) {
                            doAction = true;
                            originalActiveNode.IsActive = false;
                        }
                        if (doAction) {
                            // A null new value clears the ListView selection.
                            uiTreeListView.SelectedItem = newActiveNode;
                            ActiveNodeChangedEventArgs eventArgs = new ActiveNodeChangedEventArgs();
                            eventArgs.NewActiveTreeNode = newActiveNode;
                            eventArgs.OriginalActiveTreeNode = originalActiveNode;
                            uiTreeListView.OnActiveNodeChanged(eventArgs);
                        }
                        uiTreeListView.m_shouldDoIsActiveChangedEvent = true;
                    }
                }
            }));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(UiTreeListView), new FrameworkPropertyMetadata(typeof(UiTreeListView)));
        }

        //
        // 摘要:
        //     将指定的节点显示到视图中。
        //
        // 参数:
        //   treeListNode:
        //     节点
        public void BringNodeIntoView(UiTreeListNode treeListNode)
        {
            // Acts only on nodes that this view has placed in its list, since removal sets
            // TreeListView back to null. If no container exists for the node, for example because
            // it is virtualized, the list scrolls to the item directly.
            if (treeListNode != null && treeListNode.TreeListView == this)
            {
                var treeListItem = ItemContainerGenerator.ContainerFromItem(treeListNode) as UiTreeListItem;
                if (treeListItem == null)
                {
                    ScrollIntoView(treeListNode);
                    return;
                }

                // Compares the content bounds of the view and of the row, as VisualTreeHelper
                // reports them, and scrolls only when the row's rectangle is not inside the view's
                // rectangle.
                Rect rectView = VisualTreeHelper.GetContentBounds(this);
                Rect rectItemContainer = VisualTreeHelper.GetContentBounds(treeListItem);
                if (!rectView.Contains(rectItemContainer))
                {
                    ScrollIntoView(treeListNode);
                    return;
                }
            }
        }

        /// <summary>
        /// Recurses up to the nearest expanded ancestor before setting any flag, so ancestors are
        /// expanded top-down. Example: root R and its child C are both collapsed, and G is C's
        /// child. A call for G recurses to C and then to R. R is expanded if it has a container,
        /// then C is expanded. Each IsExpanded change inserts that node's children right away, and
        /// a parent must already be shown for its children to be placed under it.
        /// </summary>
        private void ExpandParentUntilExpanded(UiTreeListNode treeListNode)
        {
            if (treeListNode.ParentListNode != null)
            {
                if (!treeListNode.ParentListNode.IsExpanded)
                {
                    ExpandParentUntilExpanded(treeListNode.ParentListNode);
                    treeListNode.ParentListNode.IsExpanded = true;
                }
            }
            else
            {
                var treeListItem = ItemContainerGenerator.ContainerFromItem(treeListNode) as UiTreeListItem;
                if (treeListItem != null)
                {
                    if (!treeListNode.IsExpanded)
                    {
                        treeListNode.IsExpanded = true;
                    }
                }
            }
        }

        private void UiTreeListView_ActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Creates the index, the expansion queue and its 50 ms timer. The root list is given this
        /// view as its owner, so the batch insert sees no parent node for roots and numbers them
        /// from position 0.
        /// </summary>
        public UiTreeListView()
            : base()
        {
            m_dicTreeListNodeIndex = new Dictionary<UiTreeListNode, int>();
            m_expandedChangedTreelistNodeSet = new HashSet<UiTreeListNode>();
            m_expandedChangedTreelistNodeTimer = new System.Windows.Threading.DispatcherTimer();
            // The 50 ms timer polls the expansion queue; it runs while the control is loaded.
            m_expandedChangedTreelistNodeTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            m_expandedChangedTreelistNodeTimer.Tick += m_expandedChangedTreelistNodeTimer_Tick;
            this.Loaded += (s, e) => m_expandedChangedTreelistNodeTimer.Start();
            this.Unloaded += (s, e) => m_expandedChangedTreelistNodeTimer.Stop();
            this.m_shouldDoActiveNodeChangedEvent = true;
            this.m_shouldDoIsActiveChangedEvent = true;
            // Nodes
            this.Nodes = new ObservableList<UiTreeListNode>(this);
            // Root additions and removals go through the same Nodes_CollectionChanged handler that
            // child lists use. Adding a node to Nodes is therefore what puts it into Items.
            this.Nodes.PropertyChanged += this.Nodes_PropertyChanged;
            this.Nodes.CollectionChanged += this.Nodes_CollectionChanged;
        }

        #region Events
        //
        // 摘要:
        //     活动节点发生变化时发生。
        public event EventHandler<ActiveNodeChangedEventArgs> ActiveNodeChanged;

        //
        // 摘要:
        //     引发 ActiveNodeChanged 事件。
        protected void OnActiveNodeChanged(ActiveNodeChangedEventArgs e)
        {
            // Handlers receive the same args instance. The Cancel flag inherited from
            // CancellableEventArgs is not read anywhere in this class after raising.
            if (ActiveNodeChanged != null)
            {
                ActiveNodeChanged(this, e);
            }
        }

        //
        // 摘要:
        //     节点展开状态发生变化时发生。
        public event EventHandler<NodeExpansionChangedEventArgs> NodeExpansionChanged;

        //
        // 摘要:
        //     引发 NodeExpansionChanged 事件。
        protected void OnNodeExpansionChanged(NodeExpansionChangedEventArgs e)
        {
            if (NodeExpansionChanged != null)
            {
                NodeExpansionChanged(this, e);
            }
        }
        #endregion

        #region Public Methods
        //
        // 摘要:
        //     创建树节点
        // 参数:
        //   obj:
        //     节点绑定的数据对象
        public virtual UiTreeListNode CreateTreeNode(LanraBex.Entity.BaseNameObject obj)
        {
            // Copies ObjectClassID to TreeNodeType, Name to NodeName and keeps obj as Data. A null
            // obj throws here. The node shows up only once a caller adds it to Nodes or to a
            // parent's Nodes.
            return new UiTreeListNode() { TreeNodeType = obj.ObjectClassID, NodeName = obj.Name, Data = obj };
        }

        //
        // 摘要:
        //     增加树节点
        // 参数:
        //   parentNode:
        //     父节点
        //   obj:
        //     节点绑定的数据对象
        //  isNew:
        //     是否新增对象
        public virtual UiTreeListNode AddTreeNode(UiTreeListNode parentNode, LanraBex.Entity.BaseNameObject obj, bool isNew = false)
        {
            return null;
        }

        //
        // 摘要:
        //     修改树节点
        // 参数:
        //   node:
        //     节点
        //   obj:
        //     节点绑定的数据对象
        public virtual void UpdateTreeNode(UiTreeListNode node, LanraBex.Entity.BaseNameObject obj)
        {
        }

        //
        // 摘要:
        //     删除树节点
        // 参数:
        //   node:
        //     节点
        public virtual void DeleteTreeNode(UiTreeListNode node)
        {
        }

        //
        // 摘要:
        //     移动树节点
        // 参数:
        //   sourceNode:
        //     原始节点
        //   parentNode:
        //     目标父节点
        public virtual void MoveTreeNode(UiTreeListNode sourceNode, UiTreeListNode parentNode)
        {
        }
        #endregion

        #region Override
        //
        // 摘要:
        //     创建或识别用于显示指定项的元素。
        //
        // 返回结果:
        //     用于显示指定项的元素。 在此情况下，为 WelneTro.TreeView.UiTreeListItem。
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated row is a UiTreeListItem. PrepareContainerForItemOverride,
            // BringNodeIntoView and the Reset branch cast containers to this type.
            return new UiTreeListItem();
        }

        //
        // 摘要:
        //     确定指定的项是否是其自身的容器。
        //
        // 参数:
        //   item:
        //     要检查的项。
        //
        // 返回结果:
        //     如果项是其自身的容器，则为 true；否则为 false。
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a UiTreeListItem is used as its own row, without a generated
            // wrapper.
            return item is UiTreeListItem;
        }

        //
        // 摘要:
        //     准备指定为要显示指定项的容器的元素。
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Links the row and the node both ways: item.Node and node.Control. If the row being
            // prepared belongs to the active node, the selection is set again, so the active row
            // shows as selected whenever its container is created.
            UiTreeListItem treeListItem = element as UiTreeListItem;
            UiTreeListNode treeListNode = item as UiTreeListNode;
            if (treeListItem != null && item != null)
            {
                treeListItem.Node = treeListNode;
                treeListNode.Control = treeListItem;
                if(ActiveNode != null && treeListNode == ActiveNode)
                {
                    SelectedItem = ActiveNode;
                }
                base.PrepareContainerForItemOverride(treeListItem, treeListNode);
            }
        }

        /// <summary>
        /// ProcessMouseUp runs before the base handling. By then the click has normally already
        /// changed SelectedItem, so the clicked row is promoted to the active node.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            ProcessMouseUp();
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Acts only when a non-null selection differs from ActiveNode. Example: A is active and
        /// the user clicks B, whose IsActive is false. raisedByCallback is true, so the event
        /// raised by the ActiveNode callback is the only one. If B.IsActive was already true and no
        /// node was active, the callback raises nothing, and this method raises the event with
        /// New=B, Original=null.
        /// </summary>
        private void ProcessMouseUp()
        {
            var selectedNode = SelectedItem as UiTreeListNode;
            if (this.ActiveNode != selectedNode && selectedNode != null)
            {
                var originalActiveNode = ActiveNode;
                // Setting ActiveNode fires the property callback, which may already raise
                // ActiveNodeChanged; this method raises it only when the callback did not.
                bool raisedByCallback = !selectedNode.IsActive || (originalActiveNode != null && originalActiveNode.IsActive);
                ActiveNode = selectedNode;

                // The args are built either way but are raised only on the branch where the
                // callback stayed silent.
                var eventArgs = new ActiveNodeChangedEventArgs();
                eventArgs.NewActiveTreeNode = selectedNode;
                eventArgs.OriginalActiveTreeNode = originalActiveNode;
                if (!raisedByCallback)
                {
                    OnActiveNodeChanged(eventArgs);
                }
            }
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// 获取TreeListNode的子孙节点总数
        /// </summary>
        /// <param name="treeListNode"></param>
        /// <returns></returns>
        private int GetDescendantsCount(UiTreeListNode treeListNode)
        {
            // Counts all descendants whether or not they are expanded. Example: a node with 2
            // children that each have 3 children gives 2 + 3 + 3 = 8.
            int count = 0;
            if (treeListNode == null) { return 0; }
            count += treeListNode.Nodes.Count;
            foreach (var item in treeListNode.Nodes)
            {
                count += GetDescendantsCount(item);
            }

            return count;
        }
        /// <summary>
        /// 获取TreeListNode的展开的子孙节点总数
        /// </summary>
        /// <param name="treeListNode"></param>
        /// <returns></returns>
        private int GetExpandedDescendantsCount(UiTreeListNode treeListNode)
        {
            // Gives the number of rows a node's subtree occupies directly below it in Items. A
            // collapsed node gives 0 even if it has children. An expanded node counts all its
            // direct children plus their own expanded descendants. Example: expanded P has child X
            // (expanded, 2 children) and child Y (collapsed, 5 children). The result is 2 + 2 + 0
            // = 4, so P's next sibling's row is P's row + 1 + 4.
            int count = 0;
            if (treeListNode == null) { return 0; }
            if (!treeListNode.IsExpanded) { return 0; }
            count += treeListNode.Nodes.Count;
            foreach (var item in treeListNode.Nodes)
            {
                count += GetExpandedDescendantsCount(item);
            }
            return count;
        }

        /// <summary>
        /// Places one node at its flat position, and its visible subtree with it. The node is
        /// skipped when its parent is collapsed or when it is already indexed, so a duplicate
        /// insert is ignored. indexInNodes must be a valid position of the node within nodes, so
        /// the node has to be in the collection already.
        /// </summary>
        private void InsertTreeListNode(int indexInNodes, ObservableList<UiTreeListNode> nodes, UiTreeListNode treeListNode)
        {
            if (nodes == null || treeListNode == null) { return; }
            if (treeListNode.ParentListNode != null)
            {
                if (!treeListNode.ParentListNode.IsExpanded){return;}
            }
            if (m_dicTreeListNodeIndex.ContainsKey(treeListNode)) { return; }
            if (!(indexInNodes >= 0 && indexInNodes < nodes.Count)) { return; }

            treeListNode.TreeListView = this;
            var parentTreeListNode = treeListNode.ParentListNode;
            if (parentTreeListNode == null)
            {
                // Level drives indentation and is also what the Reset branch compares to find a
                // node's former descendants.
                treeListNode.Level = 0;
            }
            else
            {
                treeListNode.Level = parentTreeListNode.Level + 1;
            }

            // The first child goes just after its parent's row, and the first root goes at 0. Any
            // other node goes after its previous sibling and that sibling's visible rows. Example:
            // the previous sibling is at row 4 with 3 visible descendants, giving 4 + 1 + 3 = 8.
            // If a lookup key is missing, TryGetValue leaves 0 and the position is counted from 0.
            int itemIndexInList = 0;

            if (indexInNodes == 0)
            {
                if (parentTreeListNode == null) { itemIndexInList = indexInNodes; }
                else { m_dicTreeListNodeIndex.TryGetValue(parentTreeListNode, out itemIndexInList); itemIndexInList++; }
            }
            else
            {
                var previousNode = nodes[indexInNodes - 1];
                m_dicTreeListNodeIndex.TryGetValue(previousNode, out itemIndexInList);
                itemIndexInList++;
                itemIndexInList += GetExpandedDescendantsCount(previousNode);
            }
            this.Items.Insert(itemIndexInList, treeListNode);

            // Removing each handler before adding it keeps exactly one subscription per handler,
            // even when the node was wired earlier. Without this, each notification would be
            // handled twice.
            treeListNode.Nodes.CollectionChanged -= Nodes_CollectionChanged;
            treeListNode.Nodes.PropertyChanged -= Nodes_PropertyChanged;
            treeListNode.PropertyChanged -= treeListNode_PropertyChanged;
            treeListNode.Nodes.CollectionChanged += Nodes_CollectionChanged;
            treeListNode.Nodes.PropertyChanged += Nodes_PropertyChanged;
            treeListNode.PropertyChanged += treeListNode_PropertyChanged;

            if (!m_dicTreeListNodeIndex.ContainsKey(treeListNode))
            {
                m_dicTreeListNodeIndex.Add(treeListNode, itemIndexInList);
            }
            else
            {
                m_dicTreeListNodeIndex[treeListNode] = itemIndexInList;
            }

            // Children are inserted only after this node's own index is stored, because
            // InsertTreeListNodeAndChildren looks that index up to place the first child.
            InsertTreeListNodeAndChildren(treeListNode);
            // Renumbers every row after the node. This covers the descendants just inserted and
            // all rows pushed down by the insertion, so later position lookups read current
            // indexes.
            int count = this.Items.Count;
            UiTreeListNode node;
            for (int i = itemIndexInList + 1; i < count; i++)
            {
                node = this.Items[i] as UiTreeListNode;
                if(m_dicTreeListNodeIndex.ContainsKey(node))
                {
                    m_dicTreeListNodeIndex[node] = i;
                }
            }

        }

        /// <summary>
        /// Inserts the visible subtree below an expanded node that is already indexed, depth first.
        /// An expanded child's own children go in before its next sibling is placed, so that
        /// sibling's position, taken from the previous sibling plus its visible rows, already
        /// includes them. Rows after the whole subtree are not renumbered here; InsertTreeListNode
        /// and InsertTreeListNodeByBatch do that afterwards.
        /// </summary>
        private void InsertTreeListNodeAndChildren(UiTreeListNode treeListNode)
        {
            if (treeListNode == null) { return; }
            if (!treeListNode.IsExpanded) { return; }
            if (!(m_dicTreeListNodeIndex.TryGetValue(treeListNode, out int index)))
            { return; }
            ObservableList<UiTreeListNode> nodes = treeListNode.Nodes;
            if (nodes == null) { return; }
            if (nodes.Count == 0) { return; }
            var count = nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                int itemIndexInList = index + i + 1;
                var node = nodes[i];
                node.TreeListView = this;
                // Levels are set from the parent as each node is inserted, so every level below
                // the parent stays consistent with it.
                node.Level = treeListNode.Level + 1;
                
                if (i == 0)
                {
                    itemIndexInList = index + 1;
                }
                else
                {
                    UiTreeListNode previousNode = nodes[i - 1];
                    m_dicTreeListNodeIndex.TryGetValue(previousNode, out itemIndexInList);
                    itemIndexInList++;
                    itemIndexInList += GetExpandedDescendantsCount(previousNode);
                }
                this.Items.Insert(itemIndexInList, node);

                node.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                node.Nodes.PropertyChanged -= Nodes_PropertyChanged;
                node.PropertyChanged -= treeListNode_PropertyChanged;
                node.Nodes.CollectionChanged += Nodes_CollectionChanged;
                node.Nodes.PropertyChanged += Nodes_PropertyChanged;
                node.PropertyChanged += treeListNode_PropertyChanged;

                if (!m_dicTreeListNodeIndex.ContainsKey(node))
                {
                    m_dicTreeListNodeIndex.Add(node, itemIndexInList);
                }
                else
                {
                    m_dicTreeListNodeIndex[node] = itemIndexInList;
                }
                if (node.IsExpanded)
                {
                    InsertTreeListNodeAndChildren(node);
                }
            }
        }

        /// <summary>
        /// Inserts a run of nodes that sit next to each other in nodes, starting at
        /// startIndexInNodes. This matches an Add notification's NewItems and NewStartingIndex, and
        /// also a whole child list on expansion, where DoExpansionAction passes 0 and the list
        /// itself. The parent comes from the list's Owner. For the root list the owner is the view,
        /// so parentNode is null and the expansion check is skipped.
        /// </summary>
        private void InsertTreeListNodeByBatch(int startIndexInNodes, ObservableList<UiTreeListNode> nodes, IEnumerable<UiTreeListNode> treeListNodeList)
        {

            UiTreeListNode parentNode = null;

            if (nodes != null)
            {
                parentNode = nodes.Owner as UiTreeListNode;
            }

            if (nodes == null) { return; }
            if (parentNode != null)
            {
                if (!parentNode.IsExpanded)
                {
                    return;
                }
            }
            if (treeListNodeList == null || treeListNodeList.Count() == 0) { return; }
            if (!(startIndexInNodes >= 0 && startIndexInNodes < nodes.Count)) { return; }

            // Records the last row used by the batch. It is set only in the iteration for the
            // final element, and only if that element was not skipped as already indexed;
            // otherwise it stays int.MinValue and the renumbering below does not run.
            int maxItemIndexInList = int.MinValue;
            for (int i = 0; i < treeListNodeList.Count(); i++)
            {
                int itemIndexInList = 0;
                var treeListNode = treeListNodeList.ElementAt(i);
                if (m_dicTreeListNodeIndex.ContainsKey(treeListNode)) { continue; }
                treeListNode.TreeListView = this;
                var parentTreeListNode = treeListNode.ParentListNode;
                if (parentTreeListNode == null)
                {
                    treeListNode.Level = 0;
                }
                else
                {
                    treeListNode.Level = parentTreeListNode.Level + 1;
                }
                // Later nodes are placed after nodes[startIndexInNodes + i - 1]. That entry may be
                // a node inserted earlier in this same batch, because the collection already holds
                // the whole batch. Example: three nodes added at root position 2 go after
                // nodes[1], then after nodes[2], then after nodes[3].
                if (startIndexInNodes == 0 && i == 0)
                {
                    if (parentTreeListNode == null) { itemIndexInList = startIndexInNodes; }
                    else { m_dicTreeListNodeIndex.TryGetValue(parentTreeListNode, out itemIndexInList); itemIndexInList++; }
                }
                else
                {
                    var previousNode = nodes[startIndexInNodes + i - 1];
                    m_dicTreeListNodeIndex.TryGetValue(previousNode, out itemIndexInList);
                    itemIndexInList++;
                    itemIndexInList += GetExpandedDescendantsCount(previousNode);
                }
                this.Items.Insert(itemIndexInList, treeListNode);

                treeListNode.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                treeListNode.Nodes.PropertyChanged -= Nodes_PropertyChanged;
                treeListNode.PropertyChanged -= treeListNode_PropertyChanged;
                treeListNode.Nodes.CollectionChanged += Nodes_CollectionChanged;
                treeListNode.Nodes.PropertyChanged += Nodes_PropertyChanged;
                treeListNode.PropertyChanged += treeListNode_PropertyChanged;

                if (!m_dicTreeListNodeIndex.ContainsKey(treeListNode))
                {
                    m_dicTreeListNodeIndex.Add(treeListNode, itemIndexInList);
                }
                else
                {
                    m_dicTreeListNodeIndex[treeListNode] = itemIndexInList;
                }
                InsertTreeListNodeAndChildren(treeListNode);

                if (i == treeListNodeList.Count() - 1)
                {
                    // Example: the last node lands at row 10 with 2 visible descendants, so the
                    // value is 12 and renumbering starts at 13. Rows above that were indexed as
                    // they were inserted.
                    maxItemIndexInList = itemIndexInList + GetExpandedDescendantsCount(treeListNode);
                }

            }
            #region 重新计算原列表中的节点Index值
            if (maxItemIndexInList != int.MinValue)
            {
                int count = this.Items.Count;
                UiTreeListNode node;
                for (int i = maxItemIndexInList + 1; i < count; i++)
                {
                    if (i >= 0)
                    {
                        node = this.Items[i] as UiTreeListNode;
                        if (m_dicTreeListNodeIndex.ContainsKey(node))
                        {
                            m_dicTreeListNodeIndex[node] = i;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Shared handler for the PropertyChanged events of every shown node. An IsExpanded change
        /// immediately inserts or removes the node's children and then raises NodeExpansionChanged.
        /// An IsActive change, unless the ActiveNode callback is currently running, moves
        /// ActiveNode and SelectedItem to match.
        /// </summary>
        private void treeListNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var treeListNode = sender as UiTreeListNode;
            if (treeListNode != null)
            {
                switch (e.PropertyName)
                {
                    case "IsExpanded":
                        {
                            DoExpansionAction(treeListNode);
                            var eventArgs = new NodeExpansionChangedEventArgs();
                            eventArgs.Node = treeListNode;
                            OnNodeExpansionChanged(eventArgs);
                            return;
                        }
                    case "IsActive":
                        {
                            if (m_shouldDoIsActiveChangedEvent)
                            {
                                // Clearing this flag makes the ActiveNode callback return without
                                // acting. Setting ActiveNode below therefore neither flips
                                // IsActive flags nor raises a second event.
                                m_shouldDoActiveNodeChangedEvent = false;
                                if (treeListNode.IsActive)
                                {
                                    if (ActiveNode != treeListNode)
                                    {
                                        var newActiveTreeNode = treeListNode;
                                        var originalActiveTreeNode = ActiveNode;
                                        this.ActiveNode = newActiveTreeNode;
                                        if (originalActiveTreeNode != null)
                                        {
                                            // This re-enters the handler for the old node, because
                                            // m_shouldDoIsActiveChangedEvent is still true.
                                            // Example: A is active and B.IsActive is set true.
                                            // ActiveNode becomes B, then A.IsActive becomes false.
                                            // The nested call sees that ActiveNode (B) is not A,
                                            // so it only reselects B. The outer call then raises
                                            // New=B, Original=A.
                                            originalActiveTreeNode.IsActive = false;
                                        }
                                        var eventArgs = new ActiveNodeChangedEventArgs();
                                        eventArgs.NewActiveTreeNode = newActiveTreeNode;
                                        eventArgs.OriginalActiveTreeNode = originalActiveTreeNode;
                                        OnActiveNodeChanged(eventArgs);
                                    }
                                }
                                else
                                {
                                    // Deactivating the current active node clears ActiveNode and
                                    // raises the event with a null new node. Deactivating any
                                    // other node changes nothing.
                                    if (ActiveNode == treeListNode)
                                    {
                                        UiTreeListNode newActiveTreeNode = null;
                                        var originalActiveTreeNode = ActiveNode;
                                        this.ActiveNode = newActiveTreeNode;
                                        var eventArgs = new ActiveNodeChangedEventArgs();
                                        eventArgs.NewActiveTreeNode = newActiveTreeNode;
                                        eventArgs.OriginalActiveTreeNode = originalActiveTreeNode;
                                        OnActiveNodeChanged(eventArgs);
                                    }
                                }
                                // After any handled IsActive change, the selection follows
                                // ActiveNode, including to null.
                                SelectedItem = ActiveNode;
                                m_shouldDoActiveNodeChangedEvent = true;
                            }
                            return;
                        }
                    default:
                        {
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Drains the expansion queue, handling each queued node once per tick. Walking down from
        /// Count-1 keeps each index in range as the set shrinks by one each step.
        /// </summary>
        private void m_expandedChangedTreelistNodeTimer_Tick(object sender, EventArgs e)
        {
            if (m_expandedChangedTreelistNodeSet != null)
            {
                UiTreeListNode treeListNode;
                for (int index = m_expandedChangedTreelistNodeSet.Count - 1; index >= 0; index--)
                {
                    treeListNode = m_expandedChangedTreelistNodeSet.ElementAt(index);
                    DoExpansionAction(treeListNode);
                    m_expandedChangedTreelistNodeSet.Remove(treeListNode);
                }
            }
        }

        /// <summary>
        /// An expanded node has its whole child list inserted from position 0; the list's Owner is
        /// the node, which is how the batch insert finds the parent. A collapsed node has all its
        /// children removed, together with their shown descendants. An empty child list does
        /// nothing either way.
        /// </summary>
        private void DoExpansionAction(UiTreeListNode treeListNode)
        {
            if (treeListNode != null)
            {
                if (treeListNode.IsExpanded)
                {
                    InsertTreeListNodeByBatch(0, treeListNode.Nodes, treeListNode.Nodes);
                }
                else
                {
                    RemoveTreeListNodeByBatch(treeListNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Acts only on indexed nodes. Renumbering starts at the node's former row, because the
        /// next remaining row moves into it.
        /// </summary>
        private void RemoveTreeListNode(UiTreeListNode treeListNode)
        {
            if (treeListNode == null) { return; }
            if (!(m_dicTreeListNodeIndex.TryGetValue(treeListNode, out int indexInItems))) { return; }
            RemoveTreeListNodeAndChildren(treeListNode);
            var count = this.Items.Count;
            UiTreeListNode node;
            for (int i = indexInItems; i < count; i++)
            {
                node = this.Items[i] as UiTreeListNode;
                if(m_dicTreeListNodeIndex.ContainsKey(node))
                {
                    m_dicTreeListNodeIndex[node] = i;
                }
            }

        }
        /// <summary>
        /// Removes children before their parent, last child first. It descends through every child
        /// whether or not it is expanded, but only indexed nodes are taken out of Items. Unhooking
        /// the handlers means a removed node's later changes no longer reach this view until it is
        /// inserted again and rewired. TreeListView is set to null, so BringNodeIntoView ignores
        /// the node.
        /// </summary>
        private void RemoveTreeListNodeAndChildren(UiTreeListNode treeListNode)
        {
            if (treeListNode != null)
            {
                UiTreeListNode childNode;
                for (int i = treeListNode.Nodes.Count - 1; i >= 0; i--)
                {
                    childNode = treeListNode.Nodes[i];
                    RemoveTreeListNodeAndChildren(childNode);
                }

                if (m_dicTreeListNodeIndex.ContainsKey(treeListNode))
                {
                    this.Items.Remove(treeListNode);
                    m_dicTreeListNodeIndex.Remove(treeListNode);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        treeListNode.TreeListView = null;
                        treeListNode.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                        treeListNode.Nodes.PropertyChanged -= Nodes_PropertyChanged;
                        treeListNode.PropertyChanged -= treeListNode_PropertyChanged;
                    }));
                }
            }
        }

        /// <summary>
        /// Renumbering starts at the smallest former row among the removed nodes, because rows
        /// above it keep their positions. Example: nodes at rows 3 and 7 are removed, so rows are
        /// renumbered from 3. If none of the nodes was indexed, the start stays int.MaxValue and
        /// the loop does not run.
        /// </summary>
        private void RemoveTreeListNodeByBatch(IEnumerable<UiTreeListNode> nodes)
        {
            if (nodes != null && nodes.Count() > 0)
            {
                var itemIndex2Remove = int.MaxValue;
                int count = nodes.Count();
                for (int i = 0; i < count; i++)
                {
                    var node = nodes.ElementAt(i);
                    if (m_dicTreeListNodeIndex.TryGetValue(node, out int itemIndexInList))
                    {
                        itemIndex2Remove = Math.Min(itemIndex2Remove, itemIndexInList);
                        RemoveTreeListNodeAndChildren(node);


                    }

                }
                count = this.Items.Count;
                UiTreeListNode treeListNode;
                for (int i = itemIndex2Remove; i < count; i++)
                {
                    treeListNode = this.Items[i] as UiTreeListNode;
                    if (m_dicTreeListNodeIndex.ContainsKey(treeListNode))
                    {
                        m_dicTreeListNodeIndex[treeListNode] = i;
                    }
                }
            }
        }

        //
        // 摘要:
        //     刷新当前树
        public void Refresh()
        {
            // Removes the roots from last to first, each with its visible subtree, then inserts
            // them again in order. The order matters because root i is placed after root i-1,
            // which must already be indexed. The count is read before reinsertion starts.
            for (int i = this.Nodes.Count - 1; i >= 0; i--)
            {
                RemoveTreeListNode(this.Nodes[i]);
            }
            var itemCount = this.Nodes.Count;
            this.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < itemCount; i++)
                {
                    InsertTreeListNode(i, this.Nodes, this.Nodes[i]);
                }
            }));

        }

        //
        // 摘要:
        //     刷新当前树
        //
        // 参数:
        //  uiTreeListNode:
        //      树节点
        public void Refresh(UiTreeListNode uiTreeListNode)
        {
            // Rebuilds one shown node's rows at its current sibling position, picking up changes
            // to its children or its expansion. The argument must not be null, because
            // ParentListNode is read first. Nodes that are not indexed or not in their list are
            // left alone.
            int itemIndex;
            ObservableList<UiTreeListNode> nodeList = null;
            if (uiTreeListNode.ParentListNode == null)
            {
                nodeList = Nodes;
            }
            else
            {
                nodeList = uiTreeListNode.ParentListNode.Nodes;
            }
            if (nodeList != null)
            {
                itemIndex = nodeList.IndexOf(uiTreeListNode);
                if (m_dicTreeListNodeIndex.ContainsKey(uiTreeListNode)
                    && itemIndex >= 0)
                {
                    RemoveTreeListNode(uiTreeListNode);
                    InsertTreeListNode(itemIndex, nodeList, uiTreeListNode);
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Shared handler for the root list and for every wired child list; the sender tells which
        /// list changed. Add inserts the new nodes at NewStartingIndex, and nothing is inserted if
        /// the owning node is collapsed. Remove takes out the removed nodes' rows.
        /// </summary>
        private void Nodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IList newItems = e.NewItems;
            IList oldItems = e.OldItems;
            IEnumerable<UiTreeListNode> items = null;
            IEnumerable<UiTreeListNode> oldTreeNodeList = null;
            if (newItems != null) { items = newItems.Cast<UiTreeListNode>(); }
            if (oldItems != null) { oldTreeNodeList = oldItems.Cast<UiTreeListNode>(); }
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
          
                        if (items == null) {  return;  }
                        
                        InsertTreeListNodeByBatch(e.NewStartingIndex, sender as ObservableList<UiTreeListNode>, items);
                        return;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {

                        if (oldTreeNodeList == null) { return; }

                        RemoveTreeListNodeByBatch(oldTreeNodeList);

                        // If a removed node was active, ActiveNode is cleared. The callback then
                        // sets that node's IsActive to false, clears the selection and raises
                        // ActiveNodeChanged with a null new node. Only the directly removed nodes
                        // are compared here.
                        if (ActiveNode == null) { return; }
                        foreach (var node in oldTreeNodeList)
                        {
                            if (ActiveNode == node)
                            {
                                ActiveNode = null;
                                break;
                            }
                        }
                        return;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        // A reset of the root list clears Items and the index. A reset of an
                        // expanded node's list removes the contiguous rows below the node whose
                        // Level is deeper, then renumbers what follows. Example: the node is at
                        // row 2 with level 1, rows 3 to 5 are deeper and row 6 has level 1. Rows 3
                        // to 5 go, and row 6 becomes row 3.
                        var notifyObject = sender as ObservableList<UiTreeListNode>;
                        if (notifyObject != null)
                        {
                            if (notifyObject == this.Nodes)
                            {
                                this.Items.Clear();
                                this.m_dicTreeListNodeIndex.Clear();
                            }
                            else if(notifyObject.Owner is UiTreeListNode)
                            {
                                var uiTreeListNode = notifyObject.Owner as UiTreeListNode;
                                
                                if (uiTreeListNode.IsExpanded)
                                {
                                    var treeListItem = ItemContainerGenerator.ContainerFromItem(uiTreeListNode) as UiTreeListItem;
                                    // The row position comes from the container generator when a
                                    // container exists, and from Items.IndexOf otherwise.
                                    var itemIndex = treeListItem != null ? ItemContainerGenerator.IndexFromContainer(treeListItem) : Items.IndexOf(uiTreeListNode);
                                    if (itemIndex >= 0)
                                    {
                                        for (int i = itemIndex + 1; i < Items.Count; )
                                        {
                                            var node = Items[i] as UiTreeListNode;
                                            if (node.Level > uiTreeListNode.Level)
                                            {
                                                Items.RemoveAt(i);
                                                this.m_dicTreeListNodeIndex.Remove(node);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }

                                        var count = Items.Count;
                                        for (int i = itemIndex + 1; i < count; i++)
                                        {
                                            uiTreeListNode = Items[i] as UiTreeListNode;
                                            if (uiTreeListNode != null && m_dicTreeListNodeIndex.ContainsKey(uiTreeListNode))
                                            {
                                                m_dicTreeListNodeIndex[uiTreeListNode] = i;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }
                // Replace and Move notifications leave Items and the index unchanged.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move :
                default:
                    {
                        break;
                    }
            }
        }

        private void Nodes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}

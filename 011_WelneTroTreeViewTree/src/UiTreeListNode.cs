using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LanraBex.Entity;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     表示 WelneTro.TreeView.Tree.UiTreeListView 的一个节点。
    public class UiTreeListNode : INotifyPropertyChanged
    {
        //
        // 摘要:
        //     新建节点使用的图标大小(由树控件在创建节点前设置)。
        public static int s_IconSize = 24;

        private UiTreeListNode m_parentListNode;
        private ClassID m_treeNodeType;
        private string m_nodeName;
        private object m_data;
        private object m_tag;
        private int m_level;
        private bool m_isExpanded;
        private bool m_isActive;
        private bool m_isOnline;
        private int m_iconSize;

        //
        // 摘要:
        //     初始化 WelneTro.TreeView.Tree.UiTreeListNode 类的新实例。
        public UiTreeListNode()
        {
            m_iconSize = s_IconSize;
            Nodes = new ObservableList<UiTreeListNode>(this);
            // 先于树控件注册, 子节点加入时树控件读到的 ParentListNode 已经是本节点
            Nodes.CollectionChanged += Nodes_CollectionChanged;
        }

        #region Properties
        //
        // 摘要:
        //     获取此节点的子节点。
        public ObservableList<UiTreeListNode> Nodes { get; private set; }

        //
        // 摘要:
        //     获取父节点, 根节点为 null。
        public UiTreeListNode ParentListNode
        {
            get { return m_parentListNode; }
            private set { m_parentListNode = value; OnPropertyChanged("ParentListNode"); }
        }

        //
        // 摘要:
        //     获取或设置节点类型。
        public ClassID TreeNodeType
        {
            get { return m_treeNodeType; }
            set { m_treeNodeType = value; OnPropertyChanged("TreeNodeType"); }
        }

        //
        // 摘要:
        //     获取或设置节点名称。
        public string NodeName
        {
            get { return m_nodeName; }
            set { m_nodeName = value; OnPropertyChanged("NodeName"); }
        }

        //
        // 摘要:
        //     获取或设置节点绑定的数据对象。
        public object Data
        {
            get { return m_data; }
            set { m_data = value; OnPropertyChanged("Data"); }
        }

        //
        // 摘要:
        //     获取或设置节点的附加数据。
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; OnPropertyChanged("Tag"); }
        }

        //
        // 摘要:
        //     获取或设置节点的层级, 根节点为 0。
        public int Level
        {
            get { return m_level; }
            set
            {
                if (m_level != value)
                {
                    m_level = value;
                    OnPropertyChanged("Level");
                }
            }
        }

        //
        // 摘要:
        //     获取或设置节点是否展开; 值变化时树控件插入或移除子节点行。
        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        //
        // 摘要:
        //     获取或设置节点是否为活动节点; 值变化时树控件更新 ActiveNode。
        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        //
        // 摘要:
        //     获取或设置节点对应的服务器或设备是否在线。
        public bool IsOnline
        {
            get { return m_isOnline; }
            set
            {
                if (m_isOnline != value)
                {
                    m_isOnline = value;
                    OnPropertyChanged("IsOnline");
                }
            }
        }

        //
        // 摘要:
        //     获取节点的图标大小。
        public int IconSize
        {
            get { return m_iconSize; }
        }

        //
        // 摘要:
        //     获取或设置节点所属的服务器节点(服务器节点指向自身)。
        public UiTreeListNode ServerNode { get; set; }

        //
        // 摘要:
        //     获取或设置显示此节点的树控件。
        public UiTreeListView TreeListView { get; set; }

        //
        // 摘要:
        //     获取或设置显示此节点的行。
        public UiTreeListItem Control { get; set; }

        //
        // 摘要:
        //     获取下一个同级节点, 没有则为 null。
        public UiTreeListNode NextSiblingNode
        {
            get
            {
                ObservableList<UiTreeListNode> siblings = GetSiblings();
                if (siblings == null) { return null; }
                int index = siblings.IndexOf(this);
                if (index < 0 || index + 1 >= siblings.Count) { return null; }
                return siblings[index + 1];
            }
        }

        //
        // 摘要:
        //     获取上一个同级节点, 没有则为 null。
        public UiTreeListNode PreviousSiblingNode
        {
            get
            {
                ObservableList<UiTreeListNode> siblings = GetSiblings();
                if (siblings == null) { return null; }
                int index = siblings.IndexOf(this);
                if (index <= 0) { return null; }
                return siblings[index - 1];
            }
        }

        //
        // 摘要:
        //     获取此节点是否为树控件可见区域中的第一行。
        public bool IsFirstNodeInView
        {
            get
            {
                if (TreeListView == null) { return false; }
                int index = TreeListView.Items.IndexOf(this);
                if (index < 0) { return false; }
                ScrollViewer scrollViewer = FindScrollViewer(TreeListView);
                if (scrollViewer == null) { return index == 0; }
                if (ScrollViewer.GetCanContentScroll(TreeListView) || scrollViewer.CanContentScroll)
                {
                    // 按项滚动时 VerticalOffset 即第一可见行的索引
                    return index == (int)scrollViewer.VerticalOffset;
                }
                // 按像素滚动时比较行与可见区域的上边界
                if (Control == null || !Control.IsVisible) { return false; }
                FrameworkElement presenter = scrollViewer.Template != null ? scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer) as FrameworkElement : null;
                Visual relativeTo = presenter ?? (Visual)scrollViewer;
                double top = Control.TransformToAncestor(relativeTo).Transform(new Point(0, 0)).Y;
                return top <= 0 && top + Control.ActualHeight > 0;
            }
        }
        #endregion

        #region Methods
        //
        // 摘要:
        //     图标大小改变; 之后新建的节点也使用此大小。
        //
        // 参数:
        //   iconSize:
        //     图标大小
        public void IconSizeChanged(int iconSize)
        {
            s_IconSize = iconSize;
            if (m_iconSize != iconSize)
            {
                m_iconSize = iconSize;
                OnPropertyChanged("IconSize");
            }
        }

        private ObservableList<UiTreeListNode> GetSiblings()
        {
            if (ParentListNode != null) { return ParentListNode.Nodes; }
            if (TreeListView != null) { return TreeListView.Nodes; }
            return null;
        }

        private static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                ScrollViewer scrollViewer = child as ScrollViewer;
                if (scrollViewer != null) { return scrollViewer; }
                scrollViewer = FindScrollViewer(child);
                if (scrollViewer != null) { return scrollViewer; }
            }
            return null;
        }

        //
        // 摘要:
        //     子节点加入时指向本节点, 移出时断开。
        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (UiTreeListNode node in e.OldItems)
                {
                    if (node.ParentListNode == this)
                    {
                        node.ParentListNode = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (UiTreeListNode node in e.NewItems)
                {
                    node.ParentListNode = this;
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        //
        // 摘要:
        //     属性值更改时发生。
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}

using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MAXControls
{
    /// <summary>
    /// TreeList 中的一个节点：Tag 为模型中的数据项，子节点在第一次展开时由模型取得
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList m_tree;
        private readonly ObservableCollection<TreeNode> m_nodes = new ObservableCollection<TreeNode>();
        private bool m_isExpanded;
        private bool m_childrenLoaded;
        private INotifyCollectionChanged m_childSource;

        public event PropertyChangedEventHandler PropertyChanged;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            m_tree = tree;
            Parent = parent;
            Tag = tag;
            Level = parent == null ? -1 : parent.Level + 1;
        }

        /// <summary>
        /// 模型中的数据项（根节点为 null）
        /// </summary>
        public object Tag { get; private set; }

        /// <summary>
        /// 父节点（根节点为 null）
        /// </summary>
        public TreeNode Parent { get; private set; }

        /// <summary>
        /// 层级，第一层为 0
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// 在列表中的行号（未显示时为 -1），行的奇偶着色按它
        /// </summary>
        public int Index
        {
            get { return m_tree.Items.IndexOf(this); }
        }

        /// <summary>
        /// 子节点
        /// </summary>
        public ObservableCollection<TreeNode> Nodes
        {
            get
            {
                LoadChildren();
                return m_nodes;
            }
        }

        /// <summary>
        /// 模型是否报告有子项（决定是否显示展开按钮）
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                if (m_childrenLoaded)
                {
                    return m_nodes.Count > 0;
                }
                return m_tree.Model != null && m_tree.Model.HasChildren(Tag);
            }
        }

        /// <summary>
        /// 是否展开；展开时子节点显示在它下面，收起时连同其后代一起隐藏
        /// </summary>
        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (m_isExpanded != value)
                {
                    if (value)
                    {
                        LoadChildren();
                    }
                    m_isExpanded = value;
                    if (value)
                    {
                        m_tree.ShowChildren(this);
                    }
                    else
                    {
                        m_tree.HideChildren(this);
                    }
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// 节点本身是否显示在列表中（根节点不显示，其余节点在所有祖先都展开时显示）
        /// </summary>
        internal bool IsVisible
        {
            get
            {
                for (TreeNode node = Parent; node != null; node = node.Parent)
                {
                    if (node.Parent != null && !node.IsExpanded)
                    {
                        return false;
                    }
                }
                return Parent != null;
            }
        }

        /// <summary>
        /// 向模型取子项，只取一次；子项集合可通知时，之后的增删同步到子节点
        /// </summary>
        private void LoadChildren()
        {
            if (m_childrenLoaded || m_tree.Model == null)
            {
                return;
            }
            m_childrenLoaded = true;
            IEnumerable children = m_tree.Model.GetChildren(Tag);
            if (children != null)
            {
                foreach (object child in children)
                {
                    m_nodes.Add(new TreeNode(m_tree, this, child));
                }
                m_childSource = children as INotifyCollectionChanged;
                if (m_childSource != null)
                {
                    m_childSource.CollectionChanged += ChildSource_CollectionChanged;
                }
            }
            OnPropertyChanged("IsExpandable");
        }

        private void ChildSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // 根节点的子节点总是显示
            bool shown = Parent == null || (IsExpanded && IsVisible);
            if (shown)
            {
                m_tree.HideChildren(this);
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                int index = e.NewStartingIndex < 0 ? m_nodes.Count : e.NewStartingIndex;
                foreach (object child in e.NewItems)
                {
                    m_nodes.Insert(index++, new TreeNode(m_tree, this, child));
                }
            }
            else
            {
                m_nodes.Clear();
                foreach (object child in (IEnumerable)sender)
                {
                    m_nodes.Add(new TreeNode(m_tree, this, child));
                }
            }
            if (shown)
            {
                m_tree.ShowChildren(this);
            }
            OnPropertyChanged("IsExpandable");
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            return Tag == null ? "" : Tag.ToString();
        }
    }
}

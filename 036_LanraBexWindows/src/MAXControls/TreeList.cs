using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace MAXControls
{
    /// <summary>
    /// 树形列表：以 ITreeModel 为数据源，把展开的节点按层次排成一列显示；
    /// 列表项（Items）是当前可见的 TreeNode，节点的数据项在 TreeNode.Tag 中
    /// </summary>
    public class TreeList : ListView
    {
        private ITreeModel m_model;
        private TreeNode m_root;
        private readonly ObservableCollection<TreeNode> m_rows = new ObservableCollection<TreeNode>();

        public TreeList()
        {
            ItemsSource = m_rows;
            ItemTemplate = (DataTemplate)XamlReader.Parse(
                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                + "<StackPanel Orientation=\"Horizontal\">"
                + "<ToggleButton Width=\"16\" Height=\"16\" Focusable=\"False\" IsChecked=\"{Binding IsExpanded, Mode=TwoWay}\" Content=\"{Binding IsExpanded, Converter={x:Static MAXControls:TreeList.ExpanderTextConverter}}\" "
                + "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:MAXControls=\"clr-namespace:MAXControls;assembly=" + typeof(TreeList).Assembly.GetName().Name + "\" "
                + "Visibility=\"{Binding IsExpandable, Converter={x:Static MAXControls:TreeList.ExpandableVisibilityConverter}}\" />"
                + "<ContentPresenter Margin=\"4,0,0,0\" Content=\"{Binding Tag}\" />"
                + "</StackPanel></DataTemplate>");
        }

        /// <summary>
        /// 数据模型；设置后重建整棵树，第一层节点立即显示
        /// </summary>
        public ITreeModel Model
        {
            get { return m_model; }
            set
            {
                m_model = value;
                m_rows.Clear();
                m_root = new TreeNode(this, null, null);
                if (m_model != null)
                {
                    foreach (TreeNode node in m_root.Nodes)
                    {
                        m_rows.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// 第一层节点
        /// </summary>
        public ObservableCollection<TreeNode> Nodes
        {
            get
            {
                if (m_root == null)
                {
                    m_root = new TreeNode(this, null, null);
                }
                return m_root.Nodes;
            }
        }

        /// <summary>
        /// 选中的节点
        /// </summary>
        public TreeNode SelectedNode
        {
            get { return SelectedItem as TreeNode; }
        }

        /// <summary>
        /// 把展开节点的可见后代插到它后面
        /// </summary>
        internal void ShowChildren(TreeNode node)
        {
            int index = node.Parent == null ? 0 : m_rows.IndexOf(node) + 1;
            if (node.Parent != null && index == 0)
            {
                // 节点本身不可见时（祖先收起），展开只记状态
                return;
            }
            List<TreeNode> visible = new List<TreeNode>();
            CollectVisible(node, visible);
            foreach (TreeNode child in visible)
            {
                m_rows.Insert(index++, child);
            }
        }

        /// <summary>
        /// 从列表中移去节点的所有后代
        /// </summary>
        internal void HideChildren(TreeNode node)
        {
            int index = node.Parent == null ? 0 : m_rows.IndexOf(node) + 1;
            if (node.Parent != null && index == 0)
            {
                return;
            }
            while (index < m_rows.Count && IsDescendant(m_rows[index], node))
            {
                m_rows.RemoveAt(index);
            }
        }

        private static void CollectVisible(TreeNode node, List<TreeNode> list)
        {
            foreach (TreeNode child in node.Nodes)
            {
                list.Add(child);
                if (child.IsExpanded)
                {
                    CollectVisible(child, list);
                }
            }
        }

        private static bool IsDescendant(TreeNode node, TreeNode ancestor)
        {
            for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeNode node = item as TreeNode;
            Control container = element as Control;
            if (node != null && container != null)
            {
                // 按层级缩进
                container.Padding = new Thickness(node.Level * 16 + 2, 1, 2, 1);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            TreeNode node = SelectedNode;
            if (node != null)
            {
                if (e.Key == Key.Right && node.IsExpandable && !node.IsExpanded)
                {
                    node.IsExpanded = true;
                    e.Handled = true;
                }
                else if (e.Key == Key.Left && node.IsExpanded)
                {
                    node.IsExpanded = false;
                    e.Handled = true;
                }
            }
            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TreeNode node = SelectedNode;
            if (node != null && node.IsExpandable)
            {
                node.IsExpanded = !node.IsExpanded;
            }
        }

        /// <summary>
        /// 展开按钮的文字：展开为 "-"，收起为 "+"
        /// </summary>
        public static readonly IValueConverter ExpanderTextConverter = new BoolTextConverter();

        /// <summary>
        /// 有子项时显示展开按钮，否则占位隐藏
        /// </summary>
        public static readonly IValueConverter ExpandableVisibilityConverter = new BoolVisibilityConverter();

        private class BoolTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value is bool && (bool)value) ? "-" : "+";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        private class BoolVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Hidden;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}

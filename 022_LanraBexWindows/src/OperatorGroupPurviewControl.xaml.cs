/*
 * Shows a privilege tree for an operator group and expands the branches that lead to each object
 * listed in the privilege and lock maps. The caller fills PrivilegeObject, PrivilegeLock and
 * Communication; the Loaded handler, or ResetUI later, then reads the top server ID, merges the
 * lock entries into the object map, resolves each packed key to a tree data node and walks the
 * visual tree to expand the path to it. Two combo-box handlers open SecurityObjectAndLockSetDialog
 * to add a new privilege object or lock to the list. Init gives the row brushes their defaults,
 * and a converter returns Collapsed for operator-group nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.ObjectModel;

using MAXControls;
using WelneTro.Tree;
using WelneTro.UiObject;
using WelneTro.UiMessage;
using System.Linq;
using SyvoRo.Data;

namespace LanraBex.Windows
{
    public partial class OperatorGroupPurviewControl : UserControl
    {
        #region c字段
        /// <summary>
        /// Tree data nodes resolved from the merged privilege map, which Expand walks one by one;
        /// entries are added on every InitNodesCollection call and are not removed anywhere in this
        /// class.
        /// </summary>
        private ObservableCollection<UiTreeDataNode> m_PrivilegeBaseNodes = new ObservableCollection<UiTreeDataNode>();

        /// <summary>
        /// Top-level server node ID taken from Communication; it stays 0 until GetTopServerID runs
        /// with a non-null Communication.
        /// </summary>
        private int m_topServerId;
        private UiServerTcpCommunication m_communication;
        private UiServerNO m_topServerNO;
        private UiServerNO m_serverNo = new UiServerNO();
        /// <summary>
        /// Per server, maps a packed 64-bit key (class ID in the high 32 bits, object ID in the low
        /// 32 bits) to an int value; InitNodesCollection also merges PrivilegeLock into it.
        /// </summary>
        private Dictionary<UiServerNO, Dictionary<long, int>> m_privilegeObject = new Dictionary<UiServerNO, Dictionary<long, int>>();
        /// <summary>
        /// Same shape as m_privilegeObject; here it is only read, as a source of extra entries to
        /// merge into the object map.
        /// </summary>
        private Dictionary<UiServerNO, Dictionary<long, int>> m_privilegeLock = new Dictionary<UiServerNO, Dictionary<long, int>>();
        #endregion 字段

        #region 属性
        public UiServerTcpCommunication Communication
        {
            get { return m_communication; }
            set { m_communication = value; }
        }

        public UiServerNO topServerNO
        {
            get { return m_topServerNO; }
            set { m_topServerNO = value; }
        }

        public UiServerNO ServerNO
        {
            get { return m_serverNo; }
            set { m_serverNo = value; }
        }

        public Dictionary<UiServerNO, Dictionary<long, int>> PrivilegeObject
        {
            get { return m_privilegeObject; }
            set { m_privilegeObject = value; }
        }

        public Dictionary<UiServerNO, Dictionary<long, int>> PrivilegeLock
        {
            get { return m_privilegeLock; }
            set { m_privilegeLock = value; }
        }
        #endregion 属性

        /// <summary>
        /// Init runs after InitializeComponent, so its brushes replace any local values the markup
        /// set; the tree work waits for Loaded so that properties assigned after construction are
        /// in place when the tree is expanded.
        /// </summary>
        public OperatorGroupPurviewControl()
        {
            InitializeComponent();
            Init();
            Loaded += new RoutedEventHandler(OperatorGroupPurviewControl_Loaded);
        }


        void OperatorGroupPurviewControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribes itself so these steps run only on the first Loaded; later refreshes go
            // through ResetUI.
            Loaded -= new RoutedEventHandler(OperatorGroupPurviewControl_Loaded);

            if (_tree.Nodes[0] != null)
            {
                _tree.Nodes[0].IsExpanded = true;
            }

            // Order matters: the top server ID must be read before InitNodesCollection looks nodes
            // up with it, and the node list must be filled before Expand walks it.
            GetTopServerID();

            InitNodesCollection();

            Expand();

        }

        /// <summary>
        /// Repeats the Loaded steps for a later refresh; nodes resolved earlier stay in
        /// m_PrivilegeBaseNodes because the list is not cleared here.
        /// </summary>
        public void ResetUI()
        {
            if (_tree.Nodes[0] != null)
            {
                _tree.Nodes[0].IsExpanded = true;
            }

            GetTopServerID();

            InitNodesCollection();

            Expand();
        }

        /// <summary>
        /// 获取TopServerID
        /// </summary>
        private void GetTopServerID()
        {
            // With no Communication the previous ID, initially 0, is kept.
            if (m_communication != null)
            {
                m_topServerId = m_communication.TopLevelServerNodeID;
            }
        }

        private void InitNodesCollection()
        {
            // Merges locks into the object map: for a server already present, only keys missing
            // from its object dictionary are copied, so the existing value wins on a duplicate
            // key; for a new server the lock's inner dictionary instance itself is added, so both
            // maps then share it.
            foreach (var dic in m_privilegeLock)
            {
                if (m_privilegeObject.ContainsKey(dic.Key))
                {
                    foreach (var dic2 in m_privilegeLock[dic.Key])
                    {
                        if (!m_privilegeObject[dic.Key].ContainsKey(dic2.Key))
                        {
                            m_privilegeObject[dic.Key].Add(dic2.Key, dic2.Value);
                        }
                    }
                }
                else
                {
                    m_privilegeObject.Add(dic.Key, dic.Value);
                }
            }

            foreach (var dic in m_privilegeObject)
            {
                foreach (var dic2 in m_privilegeObject[dic.Key])
                {
                    //Int64与long等价

                    UiClassID classID = (UiClassID)(dic2.Key >> 32);
                    // The shift above gives the class ID from the high 32 bits and this cast keeps
                    // the low 32 bits; for example key 0x0000000500000007 gives class 5 and object
                    // 7.
                    int objectID = (int)(dic2.Key);
                    // Keys with no matching node under the top server are skipped without notice.
                    UiTreeDataNode node = ServerManager.GlobalServerManager.TreeData.GetNode(m_topServerId, classID, objectID);

                    if (node != null)
                    {
                        m_PrivilegeBaseNodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// For every resolved node, expands the chain of tree nodes from the root collection down
        /// toward it.
        /// </summary>
        private void Expand()
        {
            foreach (UiTreeDataNode nameObjectNode in m_PrivilegeBaseNodes)
            {
                ExpandOneNode(_tree.Nodes, nameObjectNode);
            }
        }

        private void ExpandOneNode(ObservableCollection<TreeNode> treeNodes, UiTreeDataNode nameObjectNode)
        {
            // Works one level at a time: the level just below the collection's first node selects
            // which ancestor of the target to look for, the matching tree node is expanded, and
            // the search recurses into its children; it stops on an empty collection or when
            // nothing matches.
            if (treeNodes.Count > 0)
            {
                var level = treeNodes[0].Level + 1;
                UiTreeDataNode currentNode = nameObjectNode.GetLevelParentNode(level);
                if (currentNode != null)
                {
                    // Every tag in the collection must be a PurviewRecord, since the direct cast
                    // throws otherwise; a node matches when both its class ID and its ID equal the
                    // ancestor's.
                    TreeNode var = treeNodes.FirstOrDefault(obj =>
                                               ((PurviewRecord)obj.Tag).TreeNodeClassID == currentNode.ObjectInfo.ObjectClassId &&
                                               ((PurviewRecord)obj.Tag).TreeNodeId == currentNode.ObjectInfo.Id);

                    if (var != null)
                    {
                        var.IsExpanded = true;
                        if (var.Nodes.Count > 0)
                        {
                            ExpandOneNode(var.Nodes, nameObjectNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands each tree node whose data node is an ancestor or parent of any resolved node,
        /// then recurses into its children; the IsExpanded check means a node leading to several
        /// targets is expanded and descended into only once.
        /// </summary>
        private void ExpandTreeListNode(ObservableCollection<TreeNode> TreeNodeList)
        {
            foreach (TreeNode node in TreeNodeList)
            {
                // Nodes without a PurviewRecord tag, or whose data node is not found, are skipped.
                PurviewRecord record = node.Tag as PurviewRecord;
                if (record != null)
                {
                    UiTreeDataNode node1 = ServerManager.GlobalServerManager.TreeData.GetNode(record.TopLevelServerID, record.TreeNodeClassID, record.TreeNodeId);
                    if (node1 != null)
                    {
                        foreach (UiTreeDataNode node2 in m_PrivilegeBaseNodes)
                        {
                            if (node1.IsAncestorOf(node2) || node1.IsParentOf(node2))
                            {
                                if (!node.IsExpanded)
                                {
                                    node.IsExpanded = true;
                                    ExpandTreeListNode(node.Nodes);
                                }
                            }
                        }
                    }
                }
            }
        }
        #region 变更背景色
        /// <summary>
        /// Brushes for odd and even rows at the main and sub levels and for mouse-over, registered
        /// as dependency properties so markup can bind to them.
        /// </summary>
        public static readonly DependencyProperty MainOddBackgroundProperty = DependencyProperty.Register(
            "MainOddBackground",
            typeof(Brush),
            typeof(OperatorGroupPurviewControl));
        public static readonly DependencyProperty MainEvenBackgroundProperty = DependencyProperty.Register(
            "MainEvenBackground",
            typeof(Brush),
            typeof(OperatorGroupPurviewControl));
        public static readonly DependencyProperty SubOddBackgroundProperty = DependencyProperty.Register(
            "SubOddBackground",
            typeof(Brush),
            typeof(OperatorGroupPurviewControl));
        public static readonly DependencyProperty SubEvenBackgroundProperty = DependencyProperty.Register(
            "SubEvenBackground",
            typeof(Brush),
            typeof(OperatorGroupPurviewControl));
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register(
            "MouseOverBackground",
            typeof(Brush),
            typeof(OperatorGroupPurviewControl));
        /// <summary>
        /// Main odd and even rows share one color while sub rows use two different ones; the
        /// mouse-over brush runs vertically from white at the top to mouseOverColor at the bottom,
        /// since both gradient points sit at x 0.5.
        /// </summary>
        private void Init()
        {
            MainOddBackground = new SolidColorBrush(Color.FromArgb(255, 239, 239, 239));
            SubOddBackground = new SolidColorBrush(Color.FromArgb(255, (byte)119, (byte)187, (byte)255));
            MainEvenBackground = new SolidColorBrush(Color.FromArgb(255, 239, 239, 239));
            SubEvenBackground = new SolidColorBrush(Color.FromArgb(255, (byte)193, (byte)224, (byte)255));
            Color mouseOverColor = Color.FromArgb(255, 249, 158, 6);
            LinearGradientBrush mouseOverBackground = new LinearGradientBrush();
            mouseOverBackground.StartPoint = new Point(0.5, 0);
            mouseOverBackground.EndPoint = new Point(0.5, 1);
            mouseOverBackground.GradientStops.Add(new GradientStop(Colors.White, 0.0));
            mouseOverBackground.GradientStops.Add(new GradientStop(mouseOverColor, 1.0));
            MouseOverBackground = mouseOverBackground;
        }
        public Brush MainOddBackground
        {
            get { return (Brush)GetValue(MainOddBackgroundProperty); }
            set { SetValue(MainOddBackgroundProperty, value); }
        }
        public Brush MainEvenBackground
        {
            get { return (Brush)GetValue(MainEvenBackgroundProperty); }
            set { SetValue(MainEvenBackgroundProperty, value); }
        }
        public Brush SubOddBackground
        {
            get { return (Brush)GetValue(SubOddBackgroundProperty); }
            set { SetValue(SubOddBackgroundProperty, value); }
        }
        public Brush SubEvenBackground
        {
            get { return (Brush)GetValue(SubEvenBackgroundProperty); }
            set { SetValue(SubEvenBackgroundProperty, value); }
        }
        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }
        #endregion

        /// <summary>
        /// Choosing the item whose Id is -1000 puts the previous selection back and opens
        /// SecurityObjectAndLockSetDialog, with false and the server number, to create a new
        /// privilege object; this happens only if something was selected before.
        /// </summary>
        private void cmbPrivilege_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception, including a failed cast of the added item to UiNameObject, is caught
            // and discarded.
            try
            {
                if (e.AddedItems.Count > 0 && ((UiNameObject)e.AddedItems[0]).Id == -1000)
                {
                    // The handler is detached before the selection is set back so that assignment
                    // does not re-enter it; it is reattached after ShowDialog returns, whether or
                    // not the dialog was opened.
                    ComboBox cmb = sender as ComboBox;

                    //在弹出窗体之前暂时屏蔽所有事件
                    cmb.SelectionChanged -= cmbPrivilege_SelectionChanged;

                    //选项框选项恢复
                    if (e.RemovedItems.Count > 0)
                    {
                        cmb.SelectedItem = e.RemovedItems[0];
                        SecurityObjectAndLockSetDialog frmSecurityObject = new SecurityObjectAndLockSetDialog(false, m_communication, m_serverNo);
                        frmSecurityObject.ShowDialog((sender2, e2) =>
                        {
                            if (e2.NewWindowState == UiWindowState.Closed)
                            {
                                
                                // On OK with a non-null result, the new object is inserted at
                                // index 1 and selected; SelectedValue and SelectedIndex both point
                                // at that same item, since it was just inserted there.
                                if (frmSecurityObject.DialogResult == DialogResult.OK)
                                {
                                    if (cmb.ItemsSource as ObservableCollection<UiPrivilegeObject> != null && frmSecurityObject.PrivilegeObject != null)
                                    {
                                        (cmb.ItemsSource as ObservableCollection<UiPrivilegeObject>).Insert(1, frmSecurityObject.PrivilegeObject);

                                        cmb.SelectedValue = frmSecurityObject.PrivilegeObject.Id;
                                        cmb.SelectedIndex = 1;
                                    }
                                }
                            }
                        
                        }, false, false);
                    }
                  

                    //操作完毕后重新关连事件 
                    cmb.SelectionChanged += cmbPrivilege_SelectionChanged;
                }
            }
            catch (Exception c) { c.ToString(); }
        }

        /// <summary>
        /// Same flow as cmbPrivilege_SelectionChanged, but the dialog is opened with true and the
        /// top server number, and its PrivilegeLock result goes into a UiPrivilegeLock list.
        /// </summary>
        private void cmbPrivilegeLock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0 && ((UiNameObject)e.AddedItems[0]).Id == -1000)
                {
                    ComboBox cmb = sender as ComboBox;

                    //在弹出窗体之前暂时屏蔽所有事件
                    cmb.SelectionChanged -= cmbPrivilegeLock_SelectionChanged;

                    //选项框选项恢复
                    if (e.RemovedItems.Count > 0)
                    {
                        cmb.SelectedItem = e.RemovedItems[0];

                        SecurityObjectAndLockSetDialog frmSecurityObject = new SecurityObjectAndLockSetDialog(true, m_communication, m_topServerNO);
                        frmSecurityObject.ShowDialog((sender2, e2) =>
                        {
                            if (e2.NewWindowState == UiWindowState.Closed)
                            {
                                if (frmSecurityObject.DialogResult == DialogResult.OK)
                                {
                                    if ((cmb.ItemsSource as ObservableCollection<UiPrivilegeLock>) != null && frmSecurityObject.PrivilegeLock != null)
                                    {
                                        (cmb.ItemsSource as ObservableCollection<UiPrivilegeLock>).Insert(1, frmSecurityObject.PrivilegeLock);

                                        cmb.SelectedValue = frmSecurityObject.PrivilegeLock.Id;
                                        cmb.SelectedIndex = 1;
                                    }
                                }
                            }
                        }, false, false);
                    }

                    //操作完毕后重新关连事件 
                    cmb.SelectionChanged += cmbPrivilegeLock_SelectionChanged;
                }
            }
            catch (Exception c) { c.ToString(); }
        }


    }

    /// <summary>
    /// Maps a bound TreeNode to Collapsed when its PurviewRecord tag has class CID_OperatorGroup;
    /// null values, values that are not TreeNode and any other tag all give Visible.
    /// </summary>
    public class TreeViewVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility textBoxVisibility = Visibility.Visible;
            if (value != null)
            {
                TreeNode node = value as TreeNode;
                if (node != null)
                {
                    PurviewRecord record = node.Tag as PurviewRecord;
                    if (record != null && record.TreeNodeClassID == UiClassID.CID_OperatorGroup)
                    {
                        textBoxVisibility = Visibility.Collapsed;
                    }
                }
            }
            return textBoxVisibility;
        }

        /// <summary>
        /// Only one-way bindings are supported, because converting back throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

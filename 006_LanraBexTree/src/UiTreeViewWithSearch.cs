/*
 * Tree list control whose rows can be dragged and dropped, with every change to its nodes mirrored
 * into a data.xml file in the application base directory. Mouse moves start a drag of a node with
 * an adorner, drag-over chooses the allowed effect and scrolls near the edges, and drop either
 * moves a node or opens AddDeviceDialog for a device object. Add, update, delete and move change
 * the in-memory nodes, then edit data.xml, or rebuild it from the owning server's subtree when the
 * file is missing. Each change then asks ServerCommunicationManager to upload the config for the
 * node's server. The static s_IsSort picks sorted (InsertNode) or type-only (AddNode) placement of
 * children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LanraBex.Windows;
using WelneTro.TreeView.Tree;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.Windows.Dialog;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Helper;
using System.Xml.Linq;
using LanraBex.Message;


namespace LanraBex.Tree
{
    /// <summary>
    ///  设备列表
    /// </summary>
    public class UiTreeViewWithSearch : UiTreeListView
    {
        /// <summary>
        /// 是否对节点排序
        /// </summary>
        public static bool s_IsSort = true;

        /// <summary>
        /// Set after the first drag attempt during one left-button press and cleared when the
        /// button is seen released or a drop happens, so holding the button and moving again does
        /// not start a second drag.
        /// </summary>
        private bool m_IsDrag;
        /// <summary>
        /// Holds the adorner layer only while DoDragDrop is running; it is null at other times,
        /// which is what PreviewQueryContinueDrag checks before refreshing it.
        /// </summary>
        private AdornerLayer mAdornerLayer;
        /// <summary>
        /// Last node handed to ScrollIntoView during a drag, so repeated DragOver events over the
        /// same spot do not scroll again.
        /// </summary>
        private UiTreeListNode m_LastScrollNode = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiTreeViewWithSearch"/> class.
        /// </summary>
        public UiTreeViewWithSearch()
        {
            // Only one row can be selected at a time.
            SelectionMode = System.Windows.Controls.SelectionMode.Single;
            // Needed so the control receives the drop-related events hooked up below.
            AllowDrop = true;
            // MouseMove starts drags; the three Preview handlers validate targets, perform the
            // drop and keep the adorner drawn.
            this.MouseMove += new MouseEventHandler(UiTreeViewWithSearch_MouseMove);
            this.PreviewDrop += new DragEventHandler(UiTreeViewWithSearch_PreviewDrop);
            this.PreviewDragOver += new DragEventHandler(UiTreeViewWithSearch_PreviewDragOver);
            this.PreviewQueryContinueDrag += new QueryContinueDragEventHandler(UiTreeViewWithSearch_PreviewQueryContinueDrag);
        }

        /// <summary>
        /// Handles the MouseMove event of the UiTreeViewWithSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void UiTreeViewWithSearch_MouseMove(object sender, MouseEventArgs e)
        {
            // With the left button up, the drag flag is reset so the next press can start a new
            // drag.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                m_IsDrag = false;
                return;
            }

            // Once a drag has been attempted during this press, further moves are ignored until
            // the button is released.
            if (m_IsDrag)
                return;

            // Any exception from hit testing, the adorner or the drag is swallowed, leaving
            // m_IsDrag as it was at that point.
            try
            {
                // Position is taken relative to this control so it can be hit tested against its
                // own visual tree.
                Point currentPosition = e.GetPosition(this);
                // The hit test can return null when the point lands on nothing, for example empty
                // space.
                HitTestResult hitTestResults = VisualTreeHelper.HitTest(this, currentPosition);
                if (hitTestResults == null)
                    return;

                // Walks up from the hit visual to the row container, which
                // GetContainerForItemOverride makes a UiTreeWithSearchItem.
                UiTreeWithSearchItem item = Utils.FindVisualParent<UiTreeWithSearchItem>(hitTestResults.VisualHit);
                // Root, Server and UnknownDevice nodes cannot be picked up; any other node type
                // starts a drag.
                if (item != null && item.Node != null &&
                    item.Node.TreeNodeType != ClassID.Root &&
                    item.Node.TreeNodeType != ClassID.Server &&
                    item.Node.TreeNodeType != ClassID.UnknownDevice)
                {
                    //Make the Adorner                 
                    DragDropAdorner adorner = new DragDropAdorner(item, this);
                    // The layer is stored in the field so PreviewQueryContinueDrag can refresh it
                    // while the drag runs.
                    mAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                    mAdornerLayer.Add(adorner);

                    //Create the DataObject 
                    DataObject dragData = new DataObject(item.Node);

                    //Initialize the drag &amp; drop operation 
                    DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);

                    //When the DoDragDrop ends, everything will resume from here. 
                    if (mAdornerLayer != null)
                    {
                        // Clearing the field after removing the adorner stops
                        // PreviewQueryContinueDrag from updating a layer that no longer shows it.
                        mAdornerLayer.Remove(adorner);
                        mAdornerLayer = null;
                    }
                }
                // Set even when the row under the pointer was not draggable, so one press on such
                // a row does not hit test again on every move.
                m_IsDrag = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the PreviewQueryContinueDrag event of the UiTreeViewWithSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="QueryContinueDragEventArgs"/> instance containing the event data.</param>
        private void UiTreeViewWithSearch_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Forces the adorner layer to re-render on each continue-drag query while a drag
            // started here is active.
            if (mAdornerLayer != null)
            {
                mAdornerLayer.Update();
            }
        }

        /// <summary>
        /// Handles the PreviewDragOver event of the UiTreeViewWithSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void UiTreeViewWithSearch_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Two payloads are understood: a UiTreeListNode dragged from this tree, or a
            // BaseDeviceObject dropped from elsewhere; anything else ends at the None effect at
            // the bottom.
            UiTreeListNode itemSource = e.Data.GetData(typeof(UiTreeListNode)) as UiTreeListNode;
            if (itemSource != null)
            {
                Point currentPosition = e.GetPosition(this);

                HitTestResult hitTestResults = VisualTreeHelper.HitTest(this, currentPosition);
                UiTreeWithSearchItem item = Utils.FindVisualParent<UiTreeWithSearchItem>(hitTestResults.VisualHit);
                if (item != null && item.Node != null)
                {
                    // Scrolls the view when the pointer hovers an item near the visible edge.
                    ScrollIntoNode(item.Node);

                    //拖动的是服务器，目的目录不能为设备
                    if (itemSource.TreeNodeType == ClassID.Server)
                    {
                        if (!itemSource.IsExpanded)
                            itemSource.IsExpanded = true;

                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }


                    // 拖动的目录名是本级目录的父目录名
                    if (IsCurrentNodeChild(itemSource, item.Node))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }

                    // 拖动的是目录
                    if (itemSource.TreeNodeType == ClassID.Directory)
                    {
                        if (!itemSource.IsExpanded)
                            itemSource.IsExpanded = true;

                        // 目的目录是服务器或者目录
                        if (item.Node.TreeNodeType == ClassID.Directory ||
                            item.Node.TreeNodeType == ClassID.Server)
                        {
                            e.Effects = DragDropEffects.Move;
                            return;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        // Any other dragged node type, such as a device, is only accepted on a
                        // directory.
                        if (item.Node.TreeNodeType == ClassID.Directory)
                        {
                            e.Effects = DragDropEffects.Move;
                            return;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
            else
            {
                // For an external device object the hovered node is expanded, and only a Directory
                // target is accepted.
                BaseDeviceObject deviceSource = e.Data.GetData(typeof(BaseDeviceObject)) as BaseDeviceObject;
                if (deviceSource != null)
                {
                    Point currentPosition = e.GetPosition(this);

                    HitTestResult hitTestResults = VisualTreeHelper.HitTest(this, currentPosition);
                    UiTreeWithSearchItem item = Utils.FindVisualParent<UiTreeWithSearchItem>(hitTestResults.VisualHit);
                    if (item != null && item.Node != null)
                    {
                        ScrollIntoNode(item.Node);

                        if (!item.Node.IsExpanded)
                            item.Node.IsExpanded = true;

                        if (item.Node.TreeNodeType != ClassID.Directory)
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                    }

                    // Move is also reported when the pointer is not over any row, because the item
                    // check above is then skipped.
                    e.Effects = DragDropEffects.Move;
                    return;
                }
            }

            // Reached when neither payload type is present, or a tree node is dragged but the
            // pointer is not over a row.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// 放开鼠标左键
        /// Handles the PreviewDrop event of the UiTreeViewWithSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void UiTreeViewWithSearch_PreviewDrop(object sender, DragEventArgs e)
        {
            // The drag flag is cleared here so the next mouse press can start a new drag.
            m_IsDrag = false;

            Point currentPosition = e.GetPosition(this);

            HitTestResult hitTestResults = VisualTreeHelper.HitTest(this, currentPosition);
            UiTreeWithSearchItem item = Utils.FindVisualParent<UiTreeWithSearchItem>(hitTestResults.VisualHit);
            if (item != null && item.Node != null)
            {
                // A tree-node payload is only handled when its parent exists and carries data;
                // otherwise the device-object path below is tried.
                UiTreeListNode itemSource = e.Data.GetData(typeof(UiTreeListNode)) as UiTreeListNode;
                if (itemSource != null && itemSource.ParentListNode != null && itemSource.ParentListNode.Data != null)
                {
                    BaseNameObject parentDevice = itemSource.ParentListNode.Data as BaseNameObject;
                    // A node sitting under an UnknownDevice parent is not moved; AddDeviceDialog
                    // is opened for the target with that device, and the method returns even when
                    // the data is not a device.
                    if (parentDevice != null && parentDevice.ObjectClassID == ClassID.UnknownDevice)
                    {
                        BaseDeviceObject dev = itemSource.Data as BaseDeviceObject;
                        if (dev != null)
                        {
                            AddDeviceDialog dlg = new AddDeviceDialog(item.Node, dev);
                            dlg.ShowDialog();
                        }
                        return;
                    }
                    else if (IsAllowDrop(item.Node, itemSource) && itemSource.ParentListNode != null && item.Node != itemSource && itemSource.ParentListNode != item.Node)
                    {
                        MoveTreeNode(itemSource, item.Node);
                        return;
                    }
                }
                else
                {
                    // External device objects are accepted only on a Directory row.
                    BaseDeviceObject dev = e.Data.GetData(typeof(BaseDeviceObject)) as BaseDeviceObject;
                    if (dev != null && item.Node.TreeNodeType == ClassID.Directory)
                    {
                        /// 在树中查找设备，如果设备已经添加到文件，则提示添加重复设备
                        UiTreeListNode devNode = null;
                        // Searches under each top-level node for a node with the same class ID and
                        // key, stopping once a top-level subtree yields a hit.
                        foreach (UiTreeListNode node in Nodes)
                        {
                            GetTreeListNode(node, dev.ObjectClassID, dev.Key, ref devNode);
                            if (devNode != null)
                                break;
                        }

                        // Not found anywhere in the tree: the add dialog is shown for the target
                        // directory.
                        if (devNode == null)
                        {
                            AddDeviceDialog dlg = new AddDeviceDialog(item.Node, dev);
                            dlg.ShowDialog();
                        }
                        else
                        {
                            // Found under a parent that is not UnknownDevice: the device is
                            // already placed, so only a message is shown; found under an
                            // UnknownDevice node or with no parent, the add dialog is shown
                            // instead.
                            if (devNode.ParentListNode != null && devNode.ParentListNode.TreeNodeType != ClassID.UnknownDevice)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("UiTreeViewWithSearch.DeviceAdded", this));
                            }
                            else
                            {
                                AddDeviceDialog dlg = new AddDeviceDialog(item.Node, dev);
                                dlg.ShowDialog();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether [is allow drop] [the specified parents node].
        /// 对于设备对象，父目录只能是目录
        /// 对于目录对象，父目录只能是目录或者服务器
        /// </summary>
        /// <param name="parentNode">The parents node.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private bool IsAllowDrop(UiTreeListNode parentNode, UiTreeListNode node)
        {
            // Targets of type Root, BaseDevice or UnknownDevice, and null arguments, always give
            // false.
            if (parentNode != null && node != null &&
                parentNode.TreeNodeType != ClassID.Root &&
                parentNode.TreeNodeType != ClassID.BaseDevice &&
                parentNode.TreeNodeType != ClassID.UnknownDevice)
            {
                // A directory may go under a Server or a Directory.
                if (node.TreeNodeType == ClassID.Directory)
                {
                    if (parentNode.TreeNodeType == ClassID.Server ||
                        parentNode.TreeNodeType == ClassID.Directory)
                        return true;
                }
                else if (node.TreeNodeType == ClassID.BaseDevice && parentNode.TreeNodeType == ClassID.Directory)
                {
                    // A node of exactly the BaseDevice type may go only under a Directory; any
                    // other node type returns false.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the tree list node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="classId">The class id.</param>
        /// <param name="key">The key.</param>
        /// <param name="returnNode">The return node.</param>
        public void GetTreeListNode(UiTreeListNode node, ClassID classId, string key, ref UiTreeListNode returnNode)
        {
            // Depth-first search of the descendants of node, not node itself, matching on
            // TreeNodeType and the Key of the BaseNameObject data.
            foreach (UiTreeListNode child in node.Nodes)
            {
                if (child.TreeNodeType == classId && child.Data != null)
                {
                    var dev = child.Data as BaseNameObject;
                    if (dev != null && dev.Key == key)
                    {
                        // On a match the node is written to returnNode and this level stops;
                        // returnNode is left untouched when nothing matches, so callers start it
                        // at null.
                        returnNode = child;
                        return;
                    }
                }

                // Descends into every child, including ones that did not match.
                GetTreeListNode(child, classId, key, ref returnNode);
            }
        }

        /// <summary>
        /// Determines whether [is current node child] [the specified current node].
        /// </summary>
        /// <param name="currentNode">The current node.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <returns>
        ///   <c>true</c> if [is current node child] [the specified current node]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsCurrentNodeChild(UiTreeListNode currentNode, UiTreeListNode parentNode)
        {
            // Climbs from parentNode through ParentListNode to the top; for example source A and
            // target A/B/C checks C, B, then A and returns true.
            for (UiTreeListNode node = parentNode; node != null; node = node.ParentListNode)
            {
                if (node == currentNode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scrolls the into node.
        /// </summary>
        /// <param name="node">The node.</param>
        private void ScrollIntoNode(UiTreeListNode node)
        {
            // 拖动到视图边界时，滚动视图
            UiTreeListNode indexNode = null;

            // The first visible node scrolls to its previous sibling, or its parent if it has
            // none, so the view moves up; any other node scrolls to its next sibling, or the
            // parent's next sibling, so the view moves down.
            if (node.IsFirstNodeInView)
            {
                if (node.PreviousSiblingNode == null)
                    indexNode = node.ParentListNode;
                else
                    indexNode = node.PreviousSiblingNode;
            }
            else
            {
                if (node.NextSiblingNode == null)
                    indexNode = node.ParentListNode != null ? node.ParentListNode.NextSiblingNode : null;
                else
                    indexNode = node.NextSiblingNode;
            }

            // Scrolls only when the chosen node is new, and remembers it for the next DragOver
            // event.
            if (indexNode != null && indexNode != m_LastScrollNode)
            {
                this.ScrollIntoView(indexNode);
                m_LastScrollNode = indexNode;
            }

        }

        /// <summary>
        /// Gets the container for item override.
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Rows are UiTreeWithSearchItem containers, which the drag handlers locate with
            // FindVisualParent.
            return new UiTreeWithSearchItem();
        }

        /// <summary>
        /// Inserts the node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="node">The node.</param>
        private void InsertNode(UiTreeListNode parentNode, UiTreeListNode node)
        {
            // Expects children ordered with higher TreeNodeType values first; finds the first
            // child whose type is lower than the new node's.
            for (int i = 0; i < parentNode.Nodes.Count; i++)
            {
                if (parentNode.Nodes[i].TreeNodeType < node.TreeNodeType)
                {
                    // Then inserts before the first earlier child whose name sorts after the new
                    // name. For children (A,"b"), (A,"d"), (B,"x") with A above B, adding (A,"c")
                    // stops at index 2, then inserts at 1 before "d".
                    for (int j = 0; j < i; j++)
                    {
                        if (parentNode.Nodes[j].NodeName.CompareTo(node.NodeName) > 0)
                        {
                            parentNode.Nodes.Insert(j, node);
                            return;
                        }
                    }
                    parentNode.Nodes.Insert(i, node);
                    return;
                }
            }
            // With no lower-typed child the node is appended at the end, without any name
            // comparison.
            parentNode.Nodes.Add(node);
        }

        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="node">The node.</param>
        private void AddNode(UiTreeListNode parentNode, UiTreeListNode node)
        {
            // Inserts before the first child with a lower type, so a new node goes after existing
            // children of its own type, with names ignored.
            for (int i = 0; i < parentNode.Nodes.Count; i++)
            {
                if (parentNode.Nodes[i].TreeNodeType < node.TreeNodeType)
                {
                    parentNode.Nodes.Insert(i, node);
                    return;
                }
            }
            parentNode.Nodes.Add(node);
        }

        /// <summary>
        /// 创建树节点
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override UiTreeListNode CreateTreeNode(BaseNameObject obj)
        {
            // Copies class ID and name from obj and keeps obj as Data; no parent or server link is
            // set here.
            return new UiTreeListNode() { TreeNodeType = obj.ObjectClassID, NodeName = obj.Name, Data = obj };
        }

        /// <summary>
        /// 添加树节点（服务器/目录/设备）
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="obj">The obj.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        /// <returns></returns>
        public override UiTreeListNode AddTreeNode(UiTreeListNode parentNode, BaseNameObject obj, bool isNew = false)
        {
            // The node inherits its server link from the parent: the parent itself when it is a
            // Server, otherwise the parent's own ServerNode; with neither, it stays unset and the
            // upload is skipped.
            UiTreeListNode node = CreateTreeNode(obj);
            // 添加服务器节点
            if (parentNode.TreeNodeType == ClassID.Server)
            {
                node.ServerNode = parentNode;
            }
            else if (parentNode.ServerNode != null)
            {
                node.ServerNode = parentNode.ServerNode;
            }

            //对添加节点排序
            if (s_IsSort)
            {
                // The node is placed in the tree before the XML is written, so a rebuild inside
                // AddObject already includes it.
                InsertNode(parentNode, node);
            }
            else
            {
                AddNode(parentNode, node);
            }

            //新建节点时将其添加到配置文件
            if (isNew)
            {
                // Only new objects are written to data.xml and uploaded; nodes built while loading
                // a tree are not.
                AddObject(parentNode, obj);
                UploadConfigFileToServer(node);
            }

            return node;
        }

        /// <summary>
        /// 更新树节点（服务器/目录/设备）
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="obj">The obj.</param>
        public override void UpdateTreeNode(UiTreeListNode node, BaseNameObject obj)
        {
            // A null node is ignored; otherwise the node's name, type and data are replaced before
            // the file and server are updated.
            if (node != null)
            {
                node.NodeName = obj.Name;
                node.TreeNodeType = obj.ObjectClassID;
                node.Data = obj;
                // In the file only the Name attribute of the element matching the object's ClassID
                // and Key is rewritten.
                UpdateObject(node, obj);
                UploadConfigFileToServer(node);
            }
        }

        /// <summary>
        /// 删除树节点（服务器/目录/设备）
        /// </summary>
        /// <param name="node">The node.</param>
        public override void DeleteTreeNode(UiTreeListNode node)
        {
            // Nodes without a parent, such as top-level ones, are not removed.
            if (node.ParentListNode != null)
            {
                // Removing from the tree first means that, if data.xml is missing, DeleteObject
                // rebuilds it from a server subtree that no longer contains this node.
                node.ParentListNode.Nodes.Remove(node);
                DeleteObject(node);
                UploadConfigFileToServer(node);
            }
        }

        /// <summary>
        /// Moves the tree node.
        /// 移动节点时，判断是否移动到同一父节点，如果是，退出，如果否，更改配置文件对应的父节点，更改节点对应的箭头
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="parentNode">The parent node.</param>
        public override void MoveTreeNode(UiTreeListNode sourceNode, UiTreeListNode parentNode)
        {
            // A node with no parent, or already under the target, is not moved; only the upload at
            // the end runs.
            if (sourceNode.ParentListNode != null && sourceNode.ParentListNode != parentNode)
            {
                // Every XML helper in this class uses this same path in the application base
                // directory.
                string loadFile = System.AppDomain.CurrentDomain.BaseDirectory + "data.xml";
                if (File.Exists(loadFile))
                {
                    var parentObj = parentNode.Data as BaseNameObject;
                    var currentObj = sourceNode.Data as BaseNameObject;
                    if (parentObj != null && currentObj != null)
                    {
                        // The whole file is loaded and both the target and the moved element are
                        // looked up by Key and ClassID under each top-level element.
                        XElement rootElem = XElement.Load(loadFile);
                        XElement parentElem = null;
                        XElement currentElem = null;
                        foreach (XElement elem in rootElem.Elements())
                        {
                            EnumMoveNode(elem, ref parentElem, ref currentElem, parentObj, currentObj);
                        }

                        //更改节点对应的箭头
                        if (currentElem != null)
                        {
                            // A Server target has no element of its own, so the moved element
                            // becomes a direct child of the root.
                            if (parentObj.ObjectClassID == ClassID.Server)
                            {
                                currentElem.Remove();
                                rootElem.Add(currentElem);
                                rootElem.Save(loadFile);
                            }
                            else if (parentElem != null)
                            {
                                // Otherwise the element, with its nested children, is reparented
                                // under the target's element and the file is saved.
                                currentElem.Remove();
                                parentElem.Add(currentElem);
                                rootElem.Save(loadFile);
                            }
                        }
                        //如果没有找到节点，但是从一个服务器的设备列表移动到本机目录，将此节点添加到配置文件
                        else if (sourceNode.ParentListNode.TreeNodeType == ClassID.UnknownDevice && parentElem != null)
                        {
                            // A node coming from an UnknownDevice list has no element yet, so a
                            // new one is written under the target's element.
                            AddObject(parentNode, currentObj);
                        }
                    }



                    //移动节点
                    SetServerNode(sourceNode, parentNode);
                    // The node is taken out of its current parent's collection before being
                    // inserted under the target.
                    sourceNode.ParentListNode.Nodes.Remove(sourceNode);

                    if (s_IsSort)
                    {
                        InsertNode(parentNode, sourceNode);
                    }
                    else
                    {
                        AddNode(parentNode, sourceNode);
                    }

                    //刷新箭头showButton
                    if (parentNode.IsExpanded)
                    {
                        // Collapsing and then re-expanding the target refreshes its expander
                        // button; the re-expand is queued on the dispatcher so the collapse is
                        // processed first.
                        parentNode.IsExpanded = false;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            parentNode.IsExpanded = true;
                        }));
                    }
                }
                else
                {
                    // Without data.xml the tree is updated first, because the file is then rebuilt
                    // from the tree.
                    sourceNode.ParentListNode.Nodes.Remove(sourceNode);

                    if (s_IsSort)
                    {
                        InsertNode(parentNode, sourceNode);
                    }
                    else
                    {
                        AddNode(parentNode, sourceNode);
                    }

                    // Server links are updated before serializing so the rebuild uses the server
                    // the node now belongs to.
                    SetServerNode(sourceNode, parentNode);

                    //序列化文件
                    if (sourceNode.ServerNode != null)
                    {
                        // Builds a fresh document with a Data root from the server's whole subtree
                        // and writes it to data.xml.
                        XDocument doc = new XDocument();
                        doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                        XElement rootSaveElem = new XElement("Data");
                        EnumSaveNode(sourceNode.ServerNode.Nodes, rootSaveElem);
                        doc.Add(rootSaveElem);
                        doc.Save(loadFile);
                    }
                }
            }

            // Runs on every call; the server link is read after any SetServerNode change, so it
            // targets the node's current server.
            UploadConfigFileToServer(sourceNode);
        }

        private void SetServerNode(UiTreeListNode node, UiTreeListNode parentNode)
        {
            // The link is the parent when that is a Server, otherwise the parent's own link;
            // recursion makes the whole subtree follow. Moving directory D holding device X under
            // server S gives both D and X the link S.
            node.ServerNode = parentNode.TreeNodeType == ClassID.Server ? parentNode : parentNode.ServerNode;
            foreach (UiTreeListNode child in node.Nodes)
            {
                SetServerNode(child, node);
            }
        }

        /// <summary>
        /// 上传配置文件到服务器
        /// </summary>
        /// <param name="node">The node.</param>
        private void UploadConfigFileToServer(UiTreeListNode node)
        {
            // Nothing is uploaded unless the node has a server whose Tag is a ServerInfo.
            if (node.ServerNode != null && node.ServerNode.Tag != null)
            {
                var serverInfo = node.ServerNode.Tag as ServerInfo;
                if (serverInfo != null)
                {
                    ServerCommunicationManager.Singleton.UploadConfigFile(serverInfo);
                }
            }
        }

        #region 更新配置文件
        /// <summary>
        /// 把对象添加到XML文件
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="obj">The obj.</param>
        private void AddObject(UiTreeListNode parentNode, BaseNameObject obj)
        {
            string loadFile = System.AppDomain.CurrentDomain.BaseDirectory + "data.xml";
            if (File.Exists(loadFile))
            {
                // A parent whose Data is not a BaseNameObject leaves the existing file untouched.
                var parentObj = parentNode.Data as BaseNameObject;
                if (parentObj != null)
                {
                    XDocument doc = XDocument.Load(loadFile);

                    // 添加到根节点
                    if (string.IsNullOrEmpty(parentObj.Key) || parentObj.Key == "0")
                    {
                        var elem = new XElement(obj.ObjectClassID.ToString());
                        elem.SetAttributeValue("ClassID", (int)obj.ObjectClassID);
                        elem.SetAttributeValue("Key", obj.Key);
                        elem.SetAttributeValue("Name", obj.Name);
                        if (BaseNameObject.IsObjectFrom(obj.ObjectClassID, ClassID.BaseDevice))
                        {
                            var dev = obj as BaseDeviceObject;
                            if (dev != null)
                            {
                                elem.SetAttributeValue("IP", dev.IP);
                                elem.SetAttributeValue("Version", dev.Version);
                                elem.SetAttributeValue("ModelID", (int)dev.ModelId);
                                elem.SetAttributeValue("ModelName", dev.Model);
                            }
                        }
                        doc.Root.Add(elem);
                    }
                    // 添加到目录列表
                    else
                    {
                        // Otherwise each top-level element is searched for elements whose Key
                        // equals the parent's key.
                        foreach (XElement parentElem in doc.Root.Elements())
                        {
                            EnumAddNode(parentElem, parentObj.Key, obj);
                        }
                    }

                    // The file attributes, including read-only, are reset so the delete and the
                    // save that follows can succeed.
                    File.SetAttributes(loadFile, FileAttributes.Normal);
                    File.Delete(loadFile);

                    doc.Save(loadFile);
                }
            }
            else if (parentNode.ServerNode != null)
            {
                // With no file yet, the file is rebuilt from the owning server's subtree instead
                // of adding one element.
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement rootSaveElem = new XElement("Data");
                EnumSaveNode(parentNode.ServerNode.Nodes, rootSaveElem);
                doc.Add(rootSaveElem);
                doc.Save(loadFile);
            }
        }

        /// <summary>
        /// 更新XML文件中的对象
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="obj">The obj.</param>
        private void UpdateObject(UiTreeListNode node, BaseNameObject obj)
        {
            string loadFile = System.AppDomain.CurrentDomain.BaseDirectory + "data.xml";
            if (File.Exists(loadFile))
            {
                // Loads the file and renames the matching element; device attributes such as IP
                // and Version are not rewritten.
                XDocument doc = XDocument.Load(loadFile);
                EnumUpdateNode(doc.Root, obj);

                File.SetAttributes(loadFile, FileAttributes.Normal);
                File.Delete(loadFile);

                doc.Save(loadFile);
            }
            else if (node.ServerNode != null)
            {
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement rootSaveElem = new XElement("Data");
                EnumSaveNode(node.ServerNode.Nodes, rootSaveElem);
                doc.Add(rootSaveElem);
                doc.Save(loadFile);
            }
        }

        /// <summary>
        /// 删除对象
        /// </summary>
        /// <param name="node">The node.</param>
        private void DeleteObject(UiTreeListNode node)
        {
            string loadFile = System.AppDomain.CurrentDomain.BaseDirectory + "data.xml";

            if (File.Exists(loadFile))
            {
                // Removes the element matching the object's class name and Key, then saves over
                // the same file.
                XElement rootElem = XElement.Load(loadFile);
                EnumDeleteNode(rootElem, node.Data as BaseNameObject);
                File.SetAttributes(loadFile, FileAttributes.Normal);
                rootElem.Save(loadFile);
            }
            else if (node.ServerNode != null)
            {
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement rootSaveElem = new XElement("Data");
                EnumSaveNode(node.ServerNode.Nodes, rootSaveElem);
                doc.Add(rootSaveElem);
                doc.Save(loadFile);
            }
        }

        /// <summary>
        /// 序列化节点
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="elem">The elem.</param>
        private void EnumSaveNode(ObservableList<UiTreeListNode> nodes, XElement elem)
        {
            // Writes each node as an element named after its ClassID, with numeric ClassID, Key
            // and Name, and IP, Version, ModelID and ModelName for device types.
            foreach (UiTreeListNode node in nodes)
            {
                var obj = node.Data as BaseNameObject;
                // A node whose Data is not a BaseNameObject is skipped together with its whole
                // subtree.
                if (obj != null)
                {
                    // Server and UnknownDevice nodes get no element of their own; their children
                    // are written into the current element instead, flattening that level.
                    if (obj.ObjectClassID != ClassID.Server && obj.ObjectClassID != ClassID.UnknownDevice)
                    {
                        var saveElement = new XElement(obj.ObjectClassID.ToString());
                        saveElement.SetAttributeValue("ClassID", (int)obj.ObjectClassID);
                        saveElement.SetAttributeValue("Key", obj.Key);
                        saveElement.SetAttributeValue("Name", obj.Name);
                        if (BaseNameObject.IsObjectFrom(obj.ObjectClassID, ClassID.BaseDevice))
                        {
                            var dev = obj as BaseDeviceObject;
                            if (dev != null)
                            {
                                saveElement.SetAttributeValue("IP", dev.IP);
                                saveElement.SetAttributeValue("Version", dev.Version);
                                saveElement.SetAttributeValue("ModelID", (int)dev.ModelId);
                                saveElement.SetAttributeValue("ModelName", dev.Model);
                            }
                        }

                        elem.Add(saveElement);
                        EnumSaveNode(node.Nodes, saveElement);
                    }
                    else
                    {
                        EnumSaveNode(node.Nodes, elem);
                    }
                }
            }
        }

        /// <summary>
        /// 添加节点的枚举
        /// </summary>
        /// <param name="parentElem">The parent elem.</param>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="obj">The obj.</param>
        private void EnumAddNode(XElement parentElem, string parentKey, BaseNameObject obj)
        {
            // Descent stops at any element lacking a Key attribute, so nothing below it can
            // receive the new object.
            if (parentElem.Attribute("Key") != null)
            {
                // Each element whose Key equals parentKey and is not nested inside another match
                // receives one new child element.
                if (parentElem.Attribute("Key").Value == parentKey)
                {
                    var elem = new XElement(obj.ObjectClassID.ToString());
                    elem.SetAttributeValue("ClassID", (int)obj.ObjectClassID);
                    elem.SetAttributeValue("Key", obj.Key);
                    elem.SetAttributeValue("Name", obj.Name);
                    if (BaseNameObject.IsObjectFrom(obj.ObjectClassID, ClassID.BaseDevice))
                    {
                        var dev = obj as BaseDeviceObject;
                        if (dev != null)
                        {
                            elem.SetAttributeValue("IP", dev.IP);
                            elem.SetAttributeValue("Version", dev.Version);
                            elem.SetAttributeValue("ModelID", (int)dev.ModelId);
                            elem.SetAttributeValue("ModelName", dev.Model);
                        }
                    }

                    parentElem.Add(elem);
                    return;
                }
                else
                {
                    // Non-matching elements are searched recursively.
                    foreach (XElement elem in parentElem.Elements())
                    {
                        EnumAddNode(elem, parentKey, obj);
                    }
                }
            }
        }

        /// <summary>
        /// 修改节点的枚举
        /// </summary>
        /// <param name="elem">The elem.</param>
        /// <param name="obj">The obj.</param>
        private void EnumUpdateNode(XElement elem, BaseNameObject obj)
        {
            foreach (XElement itemElem in elem.Elements())
            {
                try
                {
                    // Matches on the numeric ClassID and the Key; an element missing either
                    // attribute throws, the empty catch swallows it, and the search goes on into
                    // its children.
                    if (itemElem.Attribute("ClassID").Value == Convert.ToString((int)obj.ObjectClassID) &&
                           itemElem.Attribute("Key").Value == obj.Key)
                    {
                        if (itemElem.Attribute("Name") != null)
                        {
                            itemElem.Attribute("Name").Value = obj.Name;
                        }
                        else
                        {
                            itemElem.SetAttributeValue("Name", obj.Name);
                        }
                        // Returning here ends the scan of the current element's children only;
                        // outer levels keep searching.
                        return;
                    }
                }
                catch { }

                EnumUpdateNode(itemElem, obj);
            }
        }

        /// <summary>
        /// 枚举删除节点
        /// </summary>
        /// <param name="elem">The elem.</param>
        /// <param name="obj">The obj.</param>
        private void EnumDeleteNode(XElement elem, BaseNameObject obj)
        {
            // Matches direct children by element name, which is the ClassID text, and by Key, not
            // by the ClassID attribute.
            var query = from e in elem.Elements()
                        where e.Name == obj.ObjectClassID.ToString() &&
                        e.Attribute("Key") != null && e.Attribute("Key").Value == obj.Key
                        select e;
            // Only the first matching child at this level is removed, and the search stops here;
            // otherwise each child is searched.
            if (query.Count<XElement>() > 0)
            {
                query.First<XElement>().Remove();
                return;
            }

            foreach (XElement itemElem in elem.Elements())
            {
                EnumDeleteNode(itemElem, obj);
            }
        }

        /// <summary>
        /// Enums the move node.
        /// </summary>
        /// <param name="elem">The elem.</param>
        /// <param name="parentElem">The parent elem.</param>
        /// <param name="currentElem">The current elem.</param>
        /// <param name="parentObj">The parent obj.</param>
        /// <param name="currentObj">The current obj.</param>
        private void EnumMoveNode(XElement elem, ref XElement parentElem, ref XElement currentElem, BaseNameObject parentObj, BaseNameObject currentObj)
        {
            // Records the first element matching the target object and the first matching the
            // moved object, both by Key and numeric ClassID.
            if (elem.Attribute("Key") != null && elem.Attribute("ClassID") != null)
            {
                if (elem.Attribute("Key").Value == parentObj.Key &&
                    elem.Attribute("ClassID").Value == Convert.ToString((int)parentObj.ObjectClassID))
                {
                    // When an element matches and the other element has already been found, its
                    // children are skipped, ending that branch early.
                    if (parentElem == null)
                        parentElem = elem;

                    if (currentElem != null)
                        return;
                }
                else if (elem.Attribute("Key").Value == currentObj.Key &&
                    elem.Attribute("ClassID").Value == Convert.ToString((int)currentObj.ObjectClassID))
                {
                    if (currentElem == null)
                        currentElem = elem;

                    if (parentElem != null)
                        return;
                }
            }

            // Elements lacking Key or ClassID are not matched but are still searched into.
            foreach (XElement itemElem in elem.Elements())
            {
                EnumMoveNode(itemElem, ref parentElem, ref currentElem, parentObj, currentObj);
            }
        }

        /// <summary>
        /// Sorts this instance.
        /// </summary>
        public void Sort()
        {
            // Sorts only the subtree of the first top-level node, then refreshes the view; other
            // top-level nodes keep their order.
            if (s_IsSort && Nodes.Count > 0)
            {
                SortTreeNodes(Nodes[0]);
                Refresh();
            }
        }

        /// <summary>
        /// Sorts the tree nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        private void SortTreeNodes(UiTreeListNode node)
        {
            if (node.Nodes != null)
            {
                // Each level is sorted with CompareTreeNode, then every child is sorted in turn.
                node.Nodes.Sort(CompareTreeNode);
                foreach (UiTreeListNode child in node.Nodes)
                {
                    SortTreeNodes(child);
                }
            }
        }

        /// <summary>
        /// Compares the tree node.
        /// </summary>
        /// <param name="treeListNode1">The tree list node1.</param>
        /// <param name="treeListNode2">The tree list node2.</param>
        /// <returns></returns>
        private int CompareTreeNode(UiTreeListNode treeListNode1, UiTreeListNode treeListNode2)
        {
            // Nodes of the same type are ordered by name with string.Compare; different types are
            // ordered by ascending TreeNodeType value.
            int result = 0;
            // 相同节点类型比较节点名称
            if (treeListNode1.TreeNodeType == treeListNode2.TreeNodeType)
            {
                result = string.Compare(treeListNode1.NodeName, treeListNode2.NodeName);
            }
            // 不同节点类型比较节点类型
            else
            {
                result = treeListNode1.TreeNodeType.CompareTo(treeListNode2.TreeNodeType);
            }

            return result;
        }
        #endregion
    }
}

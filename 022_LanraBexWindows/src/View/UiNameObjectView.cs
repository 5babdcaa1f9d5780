/*
 * Abstract base for user controls that show a tree object: subclasses must edit data from a
 * message and focus a tree node.
 */
using System.Windows;
using System.Windows.Controls;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;

namespace LanraBex.Windows.View
{
 
    public abstract class UiNameObjectView : UserControl
    {
        public abstract void EditData(UiMessageBag message);
        public abstract void FocItem(UiTreeNode treeNode);
        public virtual BaseTreeViewTabWindow DeviceTab { get; set; }
        public virtual void FocItem(UiTreeNode treeNode, System.Action loadBackImageEnd) { }
    }
}

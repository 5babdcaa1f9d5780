/*
 * Hosts a device group editing control in a popup and, when the user finishes, writes the result
 * into a tree list. The constructor chosen decides the mode: without an object it adds a new
 * child, and with one it edits the given object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WelneTro.TreeView.Tree;
using LanraBex.Entity;
using LanraBex.Windows.Dialog;

namespace LanraBex.DeviceManager
{
    public class DeviceGroupManagerDialog : BaseSetPopupDialog
    {
        private DeviceGroupManagerCtrl m_ctrl;
        private UiTreeListNode m_parentNode;
        private bool m_isEdit;

        /// <summary>
        /// Add mode: the finished group becomes a new child of parentNode.
        /// </summary>
        public DeviceGroupManagerDialog(UiTreeListNode parentNode)
        {
            m_parentNode = parentNode;
            m_ctrl = new DeviceGroupManagerCtrl();
            m_isEdit = false;
            SetContentControl(m_ctrl);
        }

        /// <summary>
        /// Edit mode: the control is loaded with obj, and finishing updates parentNode in place.
        /// </summary>
        public DeviceGroupManagerDialog(UiTreeListNode parentNode, BaseNameObject obj)
        {
            m_parentNode = parentNode;
            m_ctrl = new DeviceGroupManagerCtrl(obj);
            m_isEdit = true;
            SetContentControl(m_ctrl);
        }

        public override bool Finished()
        {
            // Commits only when the parent node and its tree view both exist and the control
            // reports the group as complete. Otherwise it returns false and the tree is left
            // unchanged.
            if (this.m_parentNode != null && this.m_parentNode.TreeListView != null && m_ctrl.ProDeviceGroupFinished())
            {
                if (m_isEdit)
                {
                    m_parentNode.TreeListView.UpdateTreeNode(m_parentNode, m_ctrl.CurrentDeviceGroup);
                }
                else
                {
                    m_parentNode.TreeListView.AddTreeNode(m_parentNode, m_ctrl.CurrentDeviceGroup, true);
                }
                return true;
            }
            return false;
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelneTro.UiObject;

namespace LanraBex.Windows
{
    /// <summary>
    /// One row of an operator group's rights tree: a node of the server's object tree with the
    /// security object (SecurityID) and security lock (SecurityLockID) the group has on it,
    /// -1 for none. Its child rows are filled by OperatorGroupPurviewModel.GetChildren.
    /// </summary>
    public class PurviewRecord
    {
        public PurviewRecord(string treeNodeName)
        {
            TreeNodeName = treeNodeName;
            SecurityID = -1;
            SecurityLockID = -1;
            PurviewList = new List<PurviewRecord>();
        }

        public string TreeNodeName { get; set; }

        public int TopLevelServerID { get; set; }

        public UiServerNO TreeNodeServerNo { get; set; }

        public UiClassID TreeNodeClassID { get; set; }

        public int TreeNodeId { get; set; }

        public object Icon { get; set; }

        public int SecurityID { get; set; }

        public int SecurityLockID { get; set; }

        /// <summary>
        /// Security objects offered in the row's choice box.
        /// </summary>
        public ObservableCollection<UiPrivilegeObject> TreeNodeSecurityList { get; set; }

        /// <summary>
        /// Security locks offered in the row's choice box.
        /// </summary>
        public ObservableCollection<UiPrivilegeLock> TreeNodeSecurityLockList { get; set; }

        public List<PurviewRecord> PurviewList { get; set; }

        public bool HasChilren
        {
            get { return PurviewList.Count > 0; }
        }

        public override string ToString()
        {
            return TreeNodeName;
        }
    }
}

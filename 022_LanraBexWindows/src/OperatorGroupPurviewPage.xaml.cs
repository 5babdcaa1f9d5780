/*
 * Backs a wizard page that edits an operator group's name and the privilege object and privilege
 * lock assigned to each node of a tree. Both constructors pass the communicator and server numbers
 * to the embedded purview control. They also build an OperatorGroupPurviewModel from two
 * per-server maps keyed by a long holding the tree node class id in the high 32 bits and the node
 * id in the low bits. The three-argument constructor seeds those maps from the existing group. The
 * model reaches the tree only on Loaded; importing XML rebuilds both maps and replaces it, while
 * exporting walks its nested PurviewRecord list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using WelneTro;
using WelneTro.MessageCommonStruct;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.SystemDialogControl;

namespace LanraBex.Windows
{
    public partial class OperatorGroupPurviewPage : BaseUserControl, IWizardContent
    {
        /// <summary>
        /// Replaced by a new instance in ReadXMLFile, so callers that cached the
        /// OperatorGroupPurviewModel property value hold a stale model after an import.
        /// </summary>
        private OperatorGroupPurviewModel m_operatorGroupPurviewModel;
        private UiServerNO m_topServerNo;
        private UiServerNO m_serverNo;
        private UiOperatorGroup m_operatorGroup;
        /// <summary>
        /// Set only by the three-argument constructor; it decides whether Loaded copies the group's
        /// name into the text box.
        /// </summary>
        private bool m_isModify = false;
        private UiServerTcpCommunication m_Communicator;
        //
        // 摘要:
        //     操作限制分组目录页.
        public OperatorGroupPurviewPage(UiServerTcpCommunication communication, UiServerNO serverNo)
        {
            // Must come first, because it creates m_operatorGroupPurviewControl and
            // txtOperatorGroupName, which the following lines and the Loaded handler use.
            InitializeComponent();
            m_Communicator = communication;
            m_topServerNo = m_Communicator.TopLevelServerNO;
            m_serverNo = serverNo;
            m_operatorGroupPurviewControl.topServerNO = m_topServerNo;
            m_operatorGroupPurviewControl.ServerNO = serverNo;
            m_operatorGroupPurviewControl.Communication = communication;
            // A new group starts with empty object and lock maps, so no tree node has an
            // assignment yet.
            m_operatorGroupPurviewModel = new OperatorGroupPurviewModel(communication,
                m_serverNo, new Dictionary<UiServerNO, Dictionary<long, int>>(), new Dictionary<UiServerNO, Dictionary<long, int>>());
            // The tree model is attached in the handler rather than here, so nothing is shown in
            // the tree until the page is loaded.
            Loaded += new RoutedEventHandler(SecurityObjectAndLockManager_Loaded);
        }
        //
        // 摘要:
        //     操作限制分组目录页.
        public OperatorGroupPurviewPage(UiServerTcpCommunication communication, UiServerNO serverNo, UiOperatorGroup operatorGroup)
        {
            InitializeComponent();
            m_Communicator = communication;
            m_topServerNo = communication.TopLevelServerNO;
            m_serverNo = serverNo;
            m_operatorGroup = operatorGroup;
            m_isModify = true;
            m_operatorGroupPurviewControl.topServerNO = communication.TopLevelServerNO;
            m_operatorGroupPurviewControl.ServerNO = serverNo;
            m_operatorGroupPurviewControl.Communication = communication;
            // The control and the model both receive the maps read from the group, so they start
            // from the same assignments.
            m_operatorGroupPurviewControl.PrivilegeObject = m_operatorGroup.GetPrivilegeObject();
            m_operatorGroupPurviewControl.PrivilegeLock = m_operatorGroup.GetPrivilegeLock();
            m_operatorGroupPurviewModel = new OperatorGroupPurviewModel(communication,
                m_serverNo, m_operatorGroup.GetPrivilegeObject(), m_operatorGroup.GetPrivilegeLock());
            m_operatorGroupPurviewModel.OperatorGroup = operatorGroup;
            Loaded += new RoutedEventHandler(SecurityObjectAndLockManager_Loaded);
        }
        void SecurityObjectAndLockManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event and reattaches whatever model the field currently holds,
            // including one created by an import.
            m_operatorGroupPurviewControl._tree.Model = m_operatorGroupPurviewModel;
            if (m_isModify)
            {
                InitOperatorGroupSetUI();
            }
        }
        public string OperatorGroupFullName
        {
            get { return txtOperatorGroupName.Text; }
        }
        public OperatorGroupPurviewModel OperatorGroupPurviewModel
        {
            get { return m_operatorGroupPurviewModel; }
        }

        #region UI界面状态
        //操作限制分组设置
        private void InitOperatorGroupSetUI()
        {
            txtOperatorGroupName.Text = m_operatorGroup.FullName;
            UiClassID operatorGroupClass = m_operatorGroup.ObjectClassId;
            // The name of a group whose class is not OperatorGroup is still shown but cannot be
            // edited.
            if (operatorGroupClass != UiClassID.OperatorGroup)
            {
                txtOperatorGroupName.IsEnabled = false;
            }
        }
        #endregion
        /// <summary>
        /// Flattens a nested record tree into one map from packed node key to lock id, skipping
        /// records whose lock id is -1. Example: class id 3 and node id 7 give (3 &lt;&lt; 32) + 7
        /// = 12884901895. Dictionary.Add throws if two records produce the same key.
        /// </summary>
        private void GetSecurityLockPurviewRecordCollection(List<PurviewRecord> purviewRecordList, Dictionary<long, int> resultCollection)
        {
            long objectRecord;
            int lockId;
            foreach (PurviewRecord record in purviewRecordList)
            {
                objectRecord = (((long)(int)record.TreeNodeClassID) << 32) + record.TreeNodeId;
                lockId = record.SecurityLockID;
                if (lockId != -1)
                {
                    resultCollection.Add(objectRecord, lockId);
                }
                if (record.PurviewList.Count > 0)
                {
                    GetSecurityLockPurviewRecordCollection(record.PurviewList, resultCollection);
                }
            }
        }

        /// <summary>
        /// Imports rather than exports: the callback runs when the dialog closes, and only a
        /// Success result with a non-empty file name reaches ReadXMLFile.
        /// </summary>
        private void btnExportIn_Click(object sender, RoutedEventArgs e)
        {
            UiSaveFileDialog dlg = new UiSaveFileDialog();
            dlg.Filter = "xml(*.xml)|*.xml";
            string fileName = string.Empty;
            dlg.ShowDialog(delegate(object senderX, UiWindowStateChangedEventArgs eX)
            {
                if (dlg.DialogResult == DialogResult.Success)
                {
                    fileName = dlg.FileName;
                    if (fileName != string.Empty)
                    {
                        ReadXMLFile(fileName);
                    }
                }
            }, false, false);

        }
        /// <summary>
        /// XmlReader.Read visits every element, so PrivilegeSet elements are found at any nesting
        /// depth, which matches the nested layout ExportXmlFile writes. Any exception is swallowed:
        /// a missing attribute, a non-numeric value or an unreadable file. The control and the
        /// model are assigned only after the loop, so a failed import leaves the current state
        /// unchanged.
        /// </summary>
        private void ReadXMLFile(string fileName)
        {
            try
            {
                Dictionary<UiServerNO, Dictionary<long, int>> objectCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();
                Dictionary<UiServerNO, Dictionary<long, int>> lockCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();

                XmlReader r = XmlReader.Create(fileName);
                while (r.Read())
                {
                    string tag;
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            tag = r.Name;
                            switch (tag)
                            {
                                case "PrivilegeSet":
                                    // Only these five attributes are read; the name attributes
                                    // written by export are ignored. int.Parse throws on a missing
                                    // attribute, which ends the whole import.
                                    int serverNo = int.Parse(r.GetAttribute("ServerNo"));
                                    int nodeClassId = int.Parse(r.GetAttribute("TreeNodeClassId"));
                                    int treeNodeId = int.Parse(r.GetAttribute("TreeNodeId"));
                                    int objectId = int.Parse(r.GetAttribute("PrivilegeObjectId"));
                                    int lockId = int.Parse(r.GetAttribute("PrivilegeLockId"));
                                    UiServerNO uiServerNo = new UiServerNO(serverNo);
                                    // Matches the key packing used elsewhere. For example, class
                                    // id 2 and node id 5 give 8589934592 + 5 = 8589934597.
                                    long treeObjectIdentity = (long)nodeClassId << 32;
                                    // An id of -1 means unset, so such a node gets no entry. A
                                    // node can have an entry in only one of the two maps.
                                    if (objectId != -1)
                                    {
                                        if (objectCollection.ContainsKey(uiServerNo))
                                        {
                                            // If a key repeats within the same server, the first
                                            // value read is kept and later ones are dropped.
                                            if (!objectCollection[uiServerNo].ContainsKey(treeObjectIdentity + treeNodeId))
                                            {
                                                objectCollection[uiServerNo].Add(treeObjectIdentity + treeNodeId, objectId);
                                            }
                                        }
                                        else
                                        {
                                            Dictionary<long, int> someObject = new Dictionary<long, int>();
                                            someObject.Add(treeObjectIdentity + treeNodeId, objectId);
                                            objectCollection.Add(uiServerNo, someObject);
                                        }
                                    }
                                    if (lockId != -1)
                                    {
                                        if (lockCollection.ContainsKey(uiServerNo))
                                        {
                                            if (!lockCollection[uiServerNo].ContainsKey(treeObjectIdentity + treeNodeId))
                                            {
                                                lockCollection[uiServerNo].Add(treeObjectIdentity + treeNodeId, lockId);
                                            }
                                        }
                                        else
                                        {
                                            Dictionary<long, int> someLock = new Dictionary<long, int>();
                                            someLock.Add(treeObjectIdentity + treeNodeId, lockId);
                                            lockCollection.Add(uiServerNo, someLock);
                                        }
                                    }

                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Both maps are fully built before they replace the control's data and the tree
                // model.
                m_operatorGroupPurviewControl.PrivilegeObject = objectCollection;
                m_operatorGroupPurviewControl.PrivilegeLock = lockCollection;
                m_operatorGroupPurviewModel = new OperatorGroupPurviewModel(m_Communicator,
                    m_serverNo, objectCollection, lockCollection);
                m_operatorGroupPurviewControl._tree.Model = m_operatorGroupPurviewModel;
                m_operatorGroupPurviewControl.ResetUI();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the synchronous Microsoft.Win32 dialog; cancelling or an empty file name returns
        /// without writing anything.
        /// </summary>
        private void btnExportOut_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = " xml(*.xml)|*.xml";
            string fileName = string.Empty;
            if (dlg.ShowDialog() == true)//点击保存按钮            
            {
                fileName = dlg.FileName;
            }
            else
            {
                return;
            }
            if (fileName.Length < 1)
            {
                return;
            }
            ExportXmlFile(fileName);
        }
        private void ExportXmlFile(string fileName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // XmlDocument.Save writes the file in the encoding named in this declaration.
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "gb2312", null));
                XmlElement xmlRoot = xmlDoc.CreateElement("", "root", "");
                xmlDoc.AppendChild(xmlRoot);

                // Each qualifying record becomes a PrivilegeSet element nested under its parent
                // record's element, beneath a single root element.
                XMLElementAddChild(xmlDoc, xmlRoot, m_operatorGroupPurviewModel.PurviewList);

                xmlDoc.Save(fileName);
            }
            catch (Exception ex)
            {
                // Failures while building or saving are shown to the user in a message box rather
                // than rethrown.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A record is written if it has an object or a lock, or if any descendant does. Ancestors
        /// of assigned nodes are therefore kept as containers with -1 ids, preserving the tree
        /// shape. The name attributes are for readability; ReadXMLFile ignores them.
        /// </summary>
        private void XMLElementAddChild(XmlDocument xmldoc, XmlElement parentNode, List<PurviewRecord> purviewList)
        {
            XmlElement xmlEle;
            foreach (PurviewRecord record in purviewList)
            {
                // HasSetedNode searches the whole subtree, so a deep tree is re-walked once per
                // level during export.
                if (record.SecurityID == -1 && record.SecurityLockID == -1 && !HasSetedNode(record))
                {
                    continue;
                }
                xmlEle = xmldoc.CreateElement("PrivilegeSet");
                xmlEle.SetAttribute("TreeNodeName", record.TreeNodeName);
                // ReadXMLFile rebuilds the server number from this integer with new
                // UiServerNO(int).
                xmlEle.SetAttribute("ServerNo", record.TreeNodeServerNo.Value.ToString());
                xmlEle.SetAttribute("TreeNodeClassId", ((int)record.TreeNodeClassID).ToString());
                xmlEle.SetAttribute("TreeNodeId", record.TreeNodeId.ToString());
                xmlEle.SetAttribute("PrivilegeObjectName", GetPrivilegeObjectName(m_operatorGroupPurviewModel.PrivilegeObject, record.SecurityID));
                xmlEle.SetAttribute("PrivilegeObjectId", record.SecurityID.ToString());
                xmlEle.SetAttribute("PrivilegeLockName", GetPrivilegeLockName(m_operatorGroupPurviewModel.PrivilegeLock, record.SecurityLockID));
                xmlEle.SetAttribute("PrivilegeLockId", record.SecurityLockID.ToString());
                parentNode.AppendChild(xmlEle);
                if (record.PurviewList.Count > 0)
                {
                    XMLElementAddChild(xmldoc, xmlEle, record.PurviewList);
                }
            }
        }

        /// <summary>
        /// Fills a three-column table (node path, privilege object name, lock name) and hands it to
        /// the export window in a DataSet.
        /// </summary>
        private void btnExportOutExcel_Click(object sender, RoutedEventArgs e)
        {
            System.Data.DataTable dtPurview = new System.Data.DataTable();
            dtPurview.Columns.Add("TreeNodeName");
            dtPurview.Columns.Add("privilegeObjectName");
            dtPurview.Columns.Add("privilegeLockName");
            BuildPurviewTable(string.Empty, m_operatorGroupPurviewModel.PurviewList, dtPurview);
            System.Data.DataSet dsPurview = new System.Data.DataSet();
            dsPurview.Tables.Add(dtPurview);
            ExportOperatorGroupPurview exportWindow = new ExportOperatorGroupPurview(dsPurview);
            exportWindow.ShowDialog(null, false, true);
        }

        /// <summary>
        /// Adds a row only for records that have an object or a lock, but recurses into every child
        /// so deeper assignments are still found. Paths build up with a leading backslash: starting
        /// from an empty parent, record "A" gives "\A" and its child "B" gives "\A\B".
        /// </summary>
        private void BuildPurviewTable(string parentTreeNodeName, List<PurviewRecord> purviewRecordList, System.Data.DataTable tbPurview)
        {
            string[] values;
            foreach (PurviewRecord record in purviewRecordList)
            {
                if (record.SecurityID!=-1|| record.SecurityLockID!=-1)
                {
                    values=new string[3];
                    values[0]=parentTreeNodeName+"\\"+ record.TreeNodeName;
                    // An id with no matching entry yields an empty name cell.
                    values[1] = GetPrivilegeObjectName(m_operatorGroupPurviewModel.PrivilegeObject, record.SecurityID);
                    values[2] = GetPrivilegeLockName(m_operatorGroupPurviewModel.PrivilegeLock, record.SecurityLockID);
                    tbPurview.Rows.Add(values);
                }
                if (record.PurviewList.Count > 0)
                {
                    BuildPurviewTable(parentTreeNodeName+"\\"+record.TreeNodeName, record.PurviewList, tbPurview);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the FullName of the first entry whose Id equals privilegeId,
        /// or an empty string when none matches.
        /// </summary>
        private string GetPrivilegeObjectName(ObservableCollection<UiPrivilegeObject> privilegeList, int privilegeId)
        {
            string privilegeName = string.Empty;
            foreach (UiPrivilegeObject privilegeObject in privilegeList)
            {
                if (privilegeObject.Id == privilegeId)
                {
                    privilegeName = privilegeObject.FullName;
                    break;
                }
            }
            return privilegeName;
        }

        /// <summary>
        /// Same lookup as GetPrivilegeObjectName, applied to the lock list.
        /// </summary>
        private string GetPrivilegeLockName(ObservableCollection<UiPrivilegeLock> privilegeLockList, int privilegeLockId)
        {
            string privilegeLockName = string.Empty;
            foreach (UiPrivilegeLock privilegeObject in privilegeLockList)
            {
                if (privilegeObject.Id == privilegeLockId)
                {
                    privilegeLockName = privilegeObject.FullName;
                    break;
                }
            }
            return privilegeLockName;
        }
        /// <summary>
        /// Checks only descendants, not the record itself. It is a depth-first search that returns
        /// true at the first node with an object or lock id other than -1.
        /// </summary>
        private bool HasSetedNode(PurviewRecord record)
        {
            bool hasSeted = false;
            if (record.PurviewList.Count > 0)
            {
                foreach (PurviewRecord node in record.PurviewList)
                {
                    if (node.SecurityLockID != -1 || node.SecurityID != -1)
                    {
                        hasSeted = true;
                        break;
                    }
                    if (node.PurviewList.Count > 0)
                    {
                        // A false result from one subtree does not stop the loop; the remaining
                        // siblings are still checked.
                        hasSeted = HasSetedNode(node);
                        if (hasSeted)
                        {
                            break;
                        }
                    }
                }
            }
            return hasSeted;
        }
        #region IWizardContent 成员

        /// <summary>
        /// Title and description read the same localized resource key; both setters discard the
        /// value.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return MultiLanguageHelper.GetMultiLanguage("OperatorGroupPurviewPage.Header", this);
            }
            set
            {
            }
        }

        public string WizardContentDescription
        {
            get
            {
                return MultiLanguageHelper.GetMultiLanguage("OperatorGroupPurviewPage.Header", this); 
            }
            set
            {
            }
        }

        /// <summary>
        /// Always returns true, so the wizard never blocks leaving or entering this page.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            return true;
        }

        public bool EnterPage(object initiator)
        {
            return true;
        }
        public Uri IconPath
        {
            get
            {
                // A siteoforigin pack URI resolves the image relative to the application's launch
                // location, not from embedded resources.
                return new Uri("pack://siteoforigin:,,,/Images/ToolBar/SettingBtn.png");
            }
            set
            {
            }
        }
        #endregion
    }
}

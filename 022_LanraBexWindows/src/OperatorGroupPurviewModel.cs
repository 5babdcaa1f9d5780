/*
 * Supplies tree rows that pair each object of the global server tree with its saved security and
 * lock values for an operator group. The constructor first fetches the privilege object and
 * privilege lock lists with blocking server requests. It then makes a PurviewRecord for each
 * top-level node of ServerManager.GlobalServerManager.TreeData. GetChildren builds child records
 * on demand from the same tree, and HasChildren answers from a node's first child. Both record
 * builders look up saved values in the caller's two maps, keyed by server number, then by class ID
 * in the high 32 bits plus object ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Common;
using WelneTro;
using WelneTro.UiObject;
using WelneTro.Services;
using WelneTro.Tree;
using SyvoRo.Data;
using MAXControls;
using WelneTro.UiMessage;
using WelneTro.MessageCommonStruct;
using WelneTro.Utility.MultiLanguage;
using System.Collections;

namespace LanraBex.Windows
{
    public class OperatorGroupPurviewModel : ITreeModel
    {
        UiServerNO m_topServerNo;
        UiServerNO m_serverNo;
        ObservableCollection<UiClassID> m_TreeNodeFilter;
        ObservableCollection<UiPrivilegeObject> m_GetPrivilegeObjectList;
        ObservableCollection<UiPrivilegeLock> m_GetPrivilegeLockList;
        WelneTro.UiMessage.UiServerTcpCommunication m_Communicator;

        /// <summary>
        /// Both security maps are replaced by the caller's dictionaries in the constructor and are
        /// only read here, so later changes the caller makes to them show up in records built
        /// afterwards.
        /// </summary>
        Dictionary<UiServerNO, Dictionary<long, int>> m_operatorGroupSecurity
            = new Dictionary<UiServerNO, Dictionary<long, int>>();

        Dictionary<UiServerNO, Dictionary<long, int>> m_operatorGroupSecurityLock
            = new Dictionary<UiServerNO, Dictionary<long, int>>();

        /// <summary>
        /// Top-level records, filled once in the constructor; GetChildren(null) returns this same
        /// list.
        /// </summary>
        public List<PurviewRecord> PurviewList
        {
            get;
            set;
        }

        public UiOperatorGroup OperatorGroup
        {
            get;
            set;
        }

        public ObservableCollection<UiPrivilegeObject> PrivilegeObject
        {
            get
            {
                return m_GetPrivilegeObjectList;
            }
        }

        public ObservableCollection<UiPrivilegeLock> PrivilegeLock
        {
            get
            {
                return m_GetPrivilegeLockList;
            }
        }

        public OperatorGroupPurviewModel(UiServerTcpCommunication communication, UiServerNO serverNo, 
            Dictionary<UiServerNO, Dictionary<long, int>> securityList, Dictionary<UiServerNO, Dictionary<long, int>> securityLockList)
        {
            
            m_Communicator = communication;
            m_topServerNo = communication.TopLevelServerNO;
            m_serverNo = serverNo;
            m_operatorGroupSecurity = securityList;
            m_operatorGroupSecurityLock = securityLockList;
            PurviewList = new List<PurviewRecord>();
            // These two calls must follow the assignments above: they send requests through
            // m_Communicator addressed to m_serverNo, and each may block until the server answers.
            m_GetPrivilegeObjectList = GetPrivilegeObjectList();
            m_GetPrivilegeLockList = GetPrivilegeLockList();

            // Classes that HasChildNodes treats as showable; a first child whose class equals one
            // of these, or derives from one, counts as a child.
            m_TreeNodeFilter = new ObservableCollection<UiClassID> { UiClassID.NameObject, UiClassID.PhysicalComputer, UiClassID.PhysicalDevice, UiClassID.PhysicalMultipleIO, UiClassID.ClassRoot };
            // Walks only the direct children of the root through NextNode; deeper levels are built
            // on demand by GetChildren.
            for (UiTreeDataNode treeDataNode = SyvoRo.Data.ServerManager.GlobalServerManager.TreeData.RootNode.FirstChildNode as UiTreeDataNode; treeDataNode != null; treeDataNode = treeDataNode.NextNode)
            {
                PurviewRecord record = new PurviewRecord(treeDataNode.DisplayText);
                record.TopLevelServerID = treeDataNode.TopLevelServerNodeID;
                record.TreeNodeServerNo = treeDataNode.ServerNO;
                record.TreeNodeClassID = treeDataNode.ObjectInfo.ObjectClassId;
                record.TreeNodeId = treeDataNode.ObjectInfo.Id;
                // Each record gets its own 15x15 Image scaled from the big-icon bitmap for its
                // class in the normal status.
                Image icon = new Image();
                icon.Source = (BitmapSource)TreeIconsConfigService.GetBitMapImage((int)record.TreeNodeClassID, UiNameObjectStatusIndex.Normal, TreeIconInfo.IconSize.BigIcons);
                icon.Width = 15;
                icon.Height = 15;
                record.Icon = icon;

                // The key packs class and object ID into one long: class 5 and ID 7 give (5 << 32)
                // + 7 = 21474836487. A record with no entry keeps its default SecurityID.
                if (m_operatorGroupSecurity.ContainsKey(record.TreeNodeServerNo) && m_operatorGroupSecurity[record.TreeNodeServerNo].ContainsKey((((long)(int)record.TreeNodeClassID) << 32) + (int)record.TreeNodeId))
                {
                    record.SecurityID = m_operatorGroupSecurity[record.TreeNodeServerNo][(((long)(int)record.TreeNodeClassID) << 32) + (int)record.TreeNodeId];
                }
                
                if (m_operatorGroupSecurityLock.ContainsKey(record.TreeNodeServerNo) && m_operatorGroupSecurityLock[record.TreeNodeServerNo].ContainsKey((((long)(int)record.TreeNodeClassID) << 32) + (int)record.TreeNodeId))
                {
                    record.SecurityLockID = m_operatorGroupSecurityLock[record.TreeNodeServerNo][(((long)(int)record.TreeNodeClassID) << 32) + (int)record.TreeNodeId];
                }

                // Every record references the same two collection instances, so an item added to
                // either list shows up for all rows.
                record.TreeNodeSecurityList = m_GetPrivilegeObjectList;
                record.TreeNodeSecurityLockList = m_GetPrivilegeLockList;
                PurviewList.Add(record);
            }
        }

        /// <summary>
        /// A null parent yields the top-level list. Any other parent is looked up in the global
        /// tree by top-level server ID, class and ID, and its direct children become records
        /// appended to that parent's own PurviewList, which is returned. If the node is no longer
        /// in the tree, the parent's list is returned unchanged.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                return PurviewList;
            }
            
            PurviewRecord record = parent as PurviewRecord;
            UiTreeDataNode treeDataNode = SyvoRo.Data.ServerManager.GlobalServerManager.TreeData.GetNode(record.TopLevelServerID, record.TreeNodeClassID, record.TreeNodeId);
            if (treeDataNode != null)
            {
                for (UiTreeDataNode childTreeDataNode = treeDataNode.FirstChildNode; childTreeDataNode != null; childTreeDataNode = childTreeDataNode.NextNode)
                {
                    // Operator groups and anything derived from them are left out of the tree.
                    if (UiNameObject.IsDerivedFrom(childTreeDataNode.ObjectInfo.ObjectClassId, UiClassID.OperatorGroup))
                    {
                        continue;
                    }
                    else if ((int)childTreeDataNode.ObjectInfo.ObjectClassId == 1201 && childTreeDataNode.DisplayText.Trim().ToLower() == "admin")
                    {
                        // Nodes of class 1201 whose trimmed text is "admin" in any letter case are
                        // skipped as well.
                        continue;
                    }
                    
                    PurviewRecord childRecord = new PurviewRecord(childTreeDataNode.DisplayText);
                    childRecord.TopLevelServerID = childTreeDataNode.TopLevelServerNodeID;
                    childRecord.TreeNodeServerNo = childTreeDataNode.ServerNO;
                    childRecord.TreeNodeClassID = childTreeDataNode.ObjectInfo.ObjectClassId;
                    childRecord.TreeNodeId = childTreeDataNode.ObjectInfo.Id;
                    // The group being edited is hidden from its own tree, matched on class and ID;
                    // when OperatorGroup is null nothing is hidden by this check.
                    if (this.OperatorGroup != null && this.OperatorGroup.ObjectClassId == childRecord.TreeNodeClassID && this.OperatorGroup.Id == childRecord.TreeNodeId)
                    {
                        continue;
                    }

                    if (m_operatorGroupSecurity.ContainsKey(childRecord.TreeNodeServerNo) && m_operatorGroupSecurity[childRecord.TreeNodeServerNo].ContainsKey((((long)(int)childRecord.TreeNodeClassID) << 32) + (int)childRecord.TreeNodeId))
                    {
                        childRecord.SecurityID = m_operatorGroupSecurity[childRecord.TreeNodeServerNo][(((long)(int)childRecord.TreeNodeClassID) << 32) + (int)childRecord.TreeNodeId];
                    }
                    
                    if (m_operatorGroupSecurityLock.ContainsKey(childRecord.TreeNodeServerNo) && m_operatorGroupSecurityLock[childRecord.TreeNodeServerNo].ContainsKey((((long)(int)childRecord.TreeNodeClassID) << 32) + (int)childRecord.TreeNodeId))
                    {
                        childRecord.SecurityLockID = m_operatorGroupSecurityLock[childRecord.TreeNodeServerNo][(((long)(int)childRecord.TreeNodeClassID) << 32) + (int)childRecord.TreeNodeId];
                    }

                    Image icon = new Image();
                    icon.Source = (BitmapSource)TreeIconsConfigService.GetBitMapImage((int)childRecord.TreeNodeClassID, UiNameObjectStatusIndex.Normal, TreeIconInfo.IconSize.BigIcons);
                    icon.Width = 15;
                    icon.Height = 15;
                    childRecord.Icon = icon;
                    childRecord.TreeNodeSecurityList = m_GetPrivilegeObjectList;
                    childRecord.TreeNodeSecurityLockList = m_GetPrivilegeLockList;
                    record.PurviewList.Add(childRecord);
                }
            }

            return record.PurviewList;
        }
        /// <summary>
        /// Returns false for null, unlike GetChildren, which treats null as the root. Otherwise the
        /// record's node is looked up again, and false is returned if it is gone.
        /// </summary>
        public bool HasChildren(object parent)
        {
            if (parent == null)
            {
                return false;
            }
            PurviewRecord record = parent as PurviewRecord;
            UiTreeDataNode treeDataNode = SyvoRo.Data.ServerManager.GlobalServerManager.TreeData.GetNode(record.TopLevelServerID, record.TreeNodeClassID, record.TreeNodeId);
            if (treeDataNode != null)
            {
                return HasChildNodes(treeDataNode);
            }
            return false;
        }
        
        /// <summary>
        /// Only the first child's class decides the answer: true if it equals a filter class, or
        /// derives from one without deriving from OperatorGroup. The loop keeps going after a
        /// match, which does not change the result.
        /// </summary>
        private bool HasChildNodes(UiTreeDataNode treeDataNode)
        {
            bool hasChild = false;
            if (treeDataNode.FirstChildNode != null)
            {
                UiClassID childClassId = treeDataNode.FirstChildNode.ObjectInfo.ObjectClassId;
                foreach (UiClassID iClassId in m_TreeNodeFilter)
                {
                    if (iClassId == childClassId)
                    {
                        hasChild = true;
                    }

                    if (UiNameObject.IsDerivedFrom(childClassId, iClassId) &&
                        !UiNameObject.IsDerivedFrom(childClassId, UiClassID.OperatorGroup))
                    {
                        hasChild = true;
                    }

                }
            }
            return hasChild;
        }

        /// <summary>
        /// Builds the list handed to every record as TreeNodeSecurityList. It holds a blank entry
        /// with Id -1 first, then, if a communicator exists, the privilege objects returned by a
        /// blocking UmidGetList request, and last a localized entry with Id -1000 tied to
        /// m_serverNo. With no communicator the list holds only the blank entry.
        /// </summary>
        private ObservableCollection<UiPrivilegeObject> GetPrivilegeObjectList()
        {
            ObservableCollection<UiPrivilegeObject> GetPrivilegeObjectList = new ObservableCollection<UiPrivilegeObject>();

            UiPrivilegeObject o = UiNameObject.CreateObject(UiClassID.UiPrivilegeObject) as UiPrivilegeObject;
            o.FullName = "";
            o.Id = -1;
            GetPrivilegeObjectList.Add(o);

            if (m_Communicator != null)
            {
                UiMessageBag Req = new UiMessageBag(CommandID.UmidGetList, m_serverNo, MsgProperty.ControlCenter, false);
                // The last request item is m_serverNo.Value, where the lock request sends -1
                // instead.
                Req.MessageData = new List<object> { UiObjectSaveMode.SaveAllData, UiClassID.UiPrivilegeObject, true, m_serverNo.Value };
                UiMessageBag Res = m_Communicator.SendMessageBagWait(Req);
                if (Res.Head.ErrorCode == ResponseError.NoError)
                {
                    // The objects come back as the seventh element (index 6) of the reply's data
                    // list and are cast item by item, so a reply item of another type throws
                    // InvalidCastException.
                    List<UiNameObject> records = ((List<object>)Res.MessageData)[6] as List<UiNameObject>;
                    if (records.Count > 0)
                    {
                        foreach (UiNameObject item in records)
                        {
                            UiPrivilegeObject privilegeObject = (UiPrivilegeObject)item;
                            GetPrivilegeObjectList.Add(privilegeObject);
                        }
                    }
                }
                // Added even after an error reply, so whenever a communicator exists and the
                // method returns, the list ends with this entry.
                UiPrivilegeObject o1 = UiNameObject.CreateObject(UiClassID.UiPrivilegeObject) as UiPrivilegeObject;
                o1.FullName = MultiLanguageHelper.GetMultiLanguage("OperatorGroupPurviewModel.New",typeof(OperatorGroupPurviewModel));
                o1.Id = -1000;
                o1.ServerNO = m_serverNo;
                GetPrivilegeObjectList.Add(o1);
                return GetPrivilegeObjectList;
            }

            return GetPrivilegeObjectList;
        }

        /// <summary>
        /// Same layout as GetPrivilegeObjectList, for locks: blank entry with Id -1, then the
        /// server's locks, then the localized entry with Id -1000; the result is handed to every
        /// record as TreeNodeSecurityLockList.
        /// </summary>
        private ObservableCollection<UiPrivilegeLock> GetPrivilegeLockList()
        {
            ObservableCollection<UiPrivilegeLock> GetPrivilegeLockList = new ObservableCollection<UiPrivilegeLock>();

            UiPrivilegeLock o = UiNameObject.CreateObject(UiClassID.UiPrivilegeLock) as UiPrivilegeLock;
            o.FullName = "";
            o.Id = -1;
            GetPrivilegeLockList.Add(o);

            if (m_Communicator != null)
            {
                UiMessageBag Req = new UiMessageBag(CommandID.UmidGetList, m_serverNo, MsgProperty.ControlCenter, false);
                Req.MessageData = new List<object> { UiObjectSaveMode.SaveAllData, UiClassID.UiPrivilegeLock, true, -1 };
                UiMessageBag Res = m_Communicator.SendMessageBagWait(Req);
                if (Res.Head.ErrorCode == ResponseError.NoError)
                {
                    List<UiNameObject> records = ((List<object>)Res.MessageData)[6] as List<UiNameObject>;
                    if (records.Count > 0)
                    {
                        foreach (UiNameObject item in records)
                        {
                            UiPrivilegeLock privilegeLock = (UiPrivilegeLock)item;
                            GetPrivilegeLockList.Add(privilegeLock);
                        }
                    }
                }
                // As with the object list, this entry is appended whether or not the request
                // succeeded.
                UiPrivilegeLock o1 = UiNameObject.CreateObject(UiClassID.UiPrivilegeLock) as UiPrivilegeLock;
                o1.FullName = MultiLanguageHelper.GetMultiLanguage("OperatorGroupPurviewModel.New",typeof(OperatorGroupPurviewModel));
                o1.Id = -1000;
                o1.ServerNO = m_serverNo;
                GetPrivilegeLockList.Add(o1);
                return GetPrivilegeLockList;
            }

            return GetPrivilegeLockList;
        }
    }
}

/*
 * Wizard window that either creates a new operator group or updates an existing one from the
 * permissions edited on an OperatorGroupPurviewPage. The constructor used decides the mode, and
 * Finished dispatches on it. The page's permissions form a tree of PurviewRecords, which is
 * flattened into two maps, one of security IDs and one of security-lock IDs. Each map is keyed by
 * server number and then by a 64-bit key built from the node's class ID and node ID. Create mode
 * builds the maps fresh, while modify mode edits the group's existing maps, so entries for nodes
 * not on the page survive. The result is sent to the server and the outcome goes to the finish
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using WelneTro.MessageCommonStruct;
using WelneTro.UiObject;
using WelneTro.UiMessage;
using WelneTro.UiGlobal;
using WelneTro.Common;

namespace LanraBex.Windows
{
    public class  OperatorGroupPurviewWindow: BaseWizardWindow
    {
        private OperatorGroupPurviewPage m_operatorGroupPurview;
        private UiServerNO m_topServerNo;
        private UiServerNO m_serverNo;
        private UiOperatorGroup m_operatorGroup;
        /// <summary>
        /// Set only by the modify constructor; Finished uses it to choose between updating and
        /// creating.
        /// </summary>
        private bool m_isModify = false;
        /// <summary>
        /// Set only by the add constructor and sent ahead of the new group in the create request.
        /// </summary>
        private UiObjectIdentity m_ObjectIndentity;
        private UiServerTcpCommunication m_Communicator;
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="serverNo"></param>
        /// <param name="objectIndentity"></param>
        public OperatorGroupPurviewWindow(UiServerTcpCommunication communication,UiServerNO serverNo,UiObjectIdentity objectIndentity)
        {
            Width = 800;
            // Height is two-thirds of the primary screen's working area in integer arithmetic, so
            // a 1040-pixel area gives 2080 / 3 = 693.
            Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2 / 3;
            m_Communicator = communication;
            m_topServerNo = communication.TopLevelServerNO;
            m_serverNo = serverNo;
            m_ObjectIndentity = objectIndentity;
            m_operatorGroupPurview = new OperatorGroupPurviewPage(communication,serverNo);

            AddContentControl(m_operatorGroupPurview);
        }


        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="serverNo"></param>
        /// <param name="operatorGroup"></param>
        public OperatorGroupPurviewWindow(UiServerTcpCommunication communication,UiServerNO serverNo, UiOperatorGroup operatorGroup)
        {
            Width = 800;
            Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2 / 3;
            m_Communicator = communication;
            m_topServerNo = communication.TopLevelServerNO;
            m_serverNo = serverNo;
            m_operatorGroup = operatorGroup;
            // This constructor leaves m_ObjectIndentity unset; the update request does not use it.
            m_isModify = true;

            m_operatorGroupPurview = new OperatorGroupPurviewPage(communication, serverNo, operatorGroup);

            AddContentControl(m_operatorGroupPurview);

        }
        /// <summary>
        /// 获取安全权限集合 Collection
        /// </summary>
        /// <param name="purviewRecordList"></param>
        /// <param name="resultCollection"></param>
        private void GetSecurityPurviewRecordCollection(List<PurviewRecord> purviewRecordList, Dictionary<UiServerNO, Dictionary<long, int>> resultCollection)
        {
            long t_key = 0;
            int t_securityID = 0;
            foreach (PurviewRecord t_childRecord in purviewRecordList)
            {
                // The class ID fills the high 32 bits and the node ID the low 32. The mask keeps
                // only the node ID's low 32 bits, so a negative ID cannot spill into the class
                // part. For class 3 and node 7 the key is 3 × 4294967296 + 7 = 12884901895.
                t_key = (((long)t_childRecord.TreeNodeClassID) << 32) + (t_childRecord.TreeNodeId & 0x00000000ffffffff);
                t_securityID = t_childRecord.SecurityID;
                // A security ID of -1 means the node has no entry and is left out, but its
                // children are still visited below.
                if(-1 != t_securityID)
                {
                    Dictionary<long, int> t_result = new Dictionary<long, int>();
                    // Records for a server already in the map go into its inner dictionary, and a
                    // key repeated for the same server makes Add throw.
                    if (resultCollection.ContainsKey(t_childRecord.TreeNodeServerNo))
                    {
                        t_result = resultCollection[t_childRecord.TreeNodeServerNo];
                        t_result.Add(t_key, t_securityID);
                    }
                    else
                    {
                        t_result.Add(t_key, t_securityID);
                        resultCollection.Add(t_childRecord.TreeNodeServerNo, t_result);
                    }
                                      
                }
             
                // Recursion walks the record tree depth-first, so nested nodes land in the same
                // flat map as their parents.
                if (t_childRecord.PurviewList.Count > 0)
                {
                    GetSecurityPurviewRecordCollection(t_childRecord.PurviewList,
                        resultCollection);
                }
            }
        }

        /// <summary>
        /// 获取锁权限集合 Collection
        /// </summary>
        /// <param name="purviewRecordList"></param>
        /// <param name="resultCollection"></param>
        private void GetSecurityLockPurviewRecordCollection(List<PurviewRecord> purviewRecordList, Dictionary<UiServerNO, Dictionary<long, int>> resultCollection)
        {
            // Same walk and key as GetSecurityPurviewRecordCollection, but collects SecurityLockID
            // instead of SecurityID.
            long t_key = 0;
            int t_securitylockID = 0;
            foreach (PurviewRecord t_childRecord in purviewRecordList)
            {
                t_key = (((long)t_childRecord.TreeNodeClassID) << 32) + (t_childRecord.TreeNodeId & 0x00000000ffffffff);
                t_securitylockID = t_childRecord.SecurityLockID;
                if (-1 != t_securitylockID)
                {
                    Dictionary<long, int> t_result = new Dictionary<long, int>();
                    if (resultCollection.ContainsKey(t_childRecord.TreeNodeServerNo))
                    {
                        t_result = resultCollection[t_childRecord.TreeNodeServerNo];
                        t_result.Add(t_key, t_securitylockID);
                    }
                    else
                    {
                        t_result.Add(t_key, t_securitylockID);
                        resultCollection.Add(t_childRecord.TreeNodeServerNo, t_result);
                    }

                }

                if (t_childRecord.PurviewList.Count > 0)
                {
                    GetSecurityLockPurviewRecordCollection(t_childRecord.PurviewList,
                        resultCollection);
                }
            }
        }
        /// <summary>
        /// 保存新建操作员组
        /// </summary>
        private void SaveAddedOperatorGroup(Action<bool> action)
        {
            // A blank name stops the save with a message, and the finish callback is not invoked.
            if (string.IsNullOrEmpty(m_operatorGroupPurview.OperatorGroupFullName.Trim()))
            {
                UiMessageBox.ShowDialog("操作员组名称不能为空!", null);
                return;
            }

            // The new group is created and filled locally before anything is sent.
            m_operatorGroup = UiNameObject.CreateObject(UiClassID.UiOperatorGroup) as UiOperatorGroup;
            m_operatorGroup.FullName = m_operatorGroupPurview.OperatorGroupFullName;

            Dictionary<UiServerNO, Dictionary<long, int>> t_securityCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();
            // Both maps come from the page's whole tree, so only nodes whose value is not -1 are
            // stored.
            GetSecurityPurviewRecordCollection(m_operatorGroupPurview.OperatorGroupPurviewModel.PurviewList, t_securityCollection);

            m_operatorGroup.SetPrivilegeObject(t_securityCollection);

            Dictionary<UiServerNO, Dictionary<long, int>> t_securityLockCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();
            GetSecurityLockPurviewRecordCollection(m_operatorGroupPurview.OperatorGroupPurviewModel.PurviewList, t_securityLockCollection);
            m_operatorGroup.SetPrivilegeLock(t_securityLockCollection);
            // Without a connection nothing is sent and the callback is never invoked.
            if (m_Communicator != null)
            {
                UiMessageBag t_msgBag = new UiMessageBag((int)UiObjectMessage.NameObjectCreate, m_serverNo, MsgProperty.Empty,false);
                t_msgBag.MessageData = new List<object>();
                t_msgBag.MessageData.Add(m_ObjectIndentity);
                t_msgBag.MessageData.Add(m_operatorGroup);
                m_Communicator.SendMessageBag(t_msgBag, (comm, rndMsg, rstMsg) =>
                {
                    // The callback receives the header's success flag; a failure also shows the
                    // localized text for the error code.
                    bool t_result = ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode);
                    if (ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                    {
                        string tips1 = "添加操作员组失败，原因：" + WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode);
                        UiMessageBox.ShowDialog(tips1, null);
                    }
                    if (null != action)
                    {
                        action(t_result);
                    }
                });
            }
        }

        /// <summary>
        /// 重构操作员组
        /// </summary>
        private void ReBuildOperatorGroupSecurity(List<PurviewRecord> purviewRecordList, Dictionary<UiServerNO, Dictionary<long, int>> securityList)
        {
            long t_key = 0;
            int t_securityID = 0;
            // Applies the page's records to an existing map. A -1 removes a stored key, and any
            // other value replaces or adds it. A server not yet in the map gets a new inner
            // dictionary only when there is a value to add. For example, a stored key with ID 5 is
            // removed by a record ID of -1 and set to 8 by a record ID of 8. Keys for nodes not on
            // the page stay untouched.
            foreach (PurviewRecord t_childRecord in purviewRecordList)
            {
                t_key = (((long)t_childRecord.TreeNodeClassID) << 32) + (t_childRecord.TreeNodeId & 0x00000000ffffffff);
                t_securityID = t_childRecord.SecurityID;
                
                if (securityList.ContainsKey(t_childRecord.TreeNodeServerNo))
                {
                   if (securityList[t_childRecord.TreeNodeServerNo].ContainsKey(t_key))
                    {
                        if (-1 == t_securityID)//删除
                        {
                            securityList[t_childRecord.TreeNodeServerNo].Remove(t_key);
                        }
                        else//修改
                        {
                            securityList[t_childRecord.TreeNodeServerNo][t_key] = t_securityID;
                        }
                    }
                    else//添加，但无该服务器节点信息
                    {
                        // A -1 for a key that is not stored needs no change.
                        if(t_securityID != -1)
                        {
                            securityList[t_childRecord.TreeNodeServerNo].Add( t_key , t_securityID);
                        }
                        
                    }
                }
                else
                {
                    if (-1 != t_securityID) //添加
                    {
                        Dictionary<long, int> t_rightStation = new Dictionary<long, int>();
                        t_rightStation.Add(t_key, t_securityID);
                        securityList.Add(t_childRecord.TreeNodeServerNo, t_rightStation);
                    }
                    
                }

                if (t_childRecord.PurviewList.Count > 0)
                {
                    ReBuildOperatorGroupSecurity(t_childRecord.PurviewList, securityList);
                }
            }
        }

        /// <summary>
        /// 重构安全锁
        /// </summary>
        private void ReBuildOperatorGroupSecurityLock(List<PurviewRecord> purviewRecordList, Dictionary<UiServerNO, Dictionary<long, int>> securityLockList)
        {
            long t_key = 0;
            int t_securitylockID = 0;
            // Mirrors ReBuildOperatorGroupSecurity for SecurityLockID, with the same remove,
            // replace and add rules.
            foreach (PurviewRecord t_childRecord in purviewRecordList)
            {
                t_key = (((long)t_childRecord.TreeNodeClassID) << 32) + (t_childRecord.TreeNodeId & 0x00000000ffffffff);
                t_securitylockID = t_childRecord.SecurityLockID;

                if (securityLockList.ContainsKey(t_childRecord.TreeNodeServerNo))
                {
                    if (securityLockList[t_childRecord.TreeNodeServerNo].ContainsKey(t_key))
                    {
                        if (-1 == t_securitylockID)//删除
                        {
                            securityLockList[t_childRecord.TreeNodeServerNo].Remove(t_key);
                        }
                        else//修改
                        {
                            securityLockList[t_childRecord.TreeNodeServerNo][t_key] = t_securitylockID;
                        }
                    }
                    else//添加，但无该服务器节点信息
                    {
                        if (t_securitylockID != -1)
                        {
                            securityLockList[t_childRecord.TreeNodeServerNo].Add(t_key, t_securitylockID);
                        }

                    }
                }
                else
                {
                    if (-1 != t_securitylockID) //添加
                    {
                        Dictionary<long, int> t_rightStation = new Dictionary<long, int>();
                        t_rightStation.Add(t_key, t_securitylockID);
                        securityLockList.Add(t_childRecord.TreeNodeServerNo, t_rightStation);
                    }

                }

                if (t_childRecord.PurviewList.Count > 0)
                {
                    ReBuildOperatorGroupSecurityLock(t_childRecord.PurviewList, securityLockList);
                }
            }
        }
        /// <summary>
        /// 保存修改后的操作员组
        /// </summary>
        private void SaveModifyedOperatorGroup(Action<bool> action)
        {
            m_operatorGroup.FullName = m_operatorGroupPurview.OperatorGroupFullName;

            Dictionary<UiServerNO, Dictionary<long, int>> t_resultCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();
            // Updating starts from the group's current privilege map, so the page's changes are
            // merged into it rather than replacing it.
            t_resultCollection = m_operatorGroup.GetPrivilegeObject();
            ReBuildOperatorGroupSecurity(m_operatorGroupPurview.OperatorGroupPurviewModel.PurviewList, t_resultCollection);
            m_operatorGroup.SetPrivilegeObject(t_resultCollection);

            Dictionary<UiServerNO, Dictionary<long, int>> t_securityLockCollection = new Dictionary<UiServerNO, Dictionary<long, int>>();
            t_securityLockCollection = m_operatorGroup.GetPrivilegeLock();
            ReBuildOperatorGroupSecurityLock(m_operatorGroupPurview.OperatorGroupPurviewModel.PurviewList, t_securityLockCollection);
            m_operatorGroup.SetPrivilegeLock(t_securityLockCollection);

            if (m_Communicator != null)
            {
                // The update request carries a one-element list of name objects rather than the
                // group alone.
                UiMessageBag t_msgBag = new UiMessageBag((int)UiObjectMessage.AttributeUptate, m_serverNo, MsgProperty.Empty,false);
                t_msgBag.MessageData = new List<object>();
                List<UiNameObject> t_objectList = new List<UiNameObject>();
                t_objectList.Add(m_operatorGroup);
                t_msgBag.MessageData.Add(t_objectList);
                m_Communicator.SendMessageBag(t_msgBag, (comm, rndMsg, rstMsg) =>
                {
                    // Success starts from the header's error code; a failed first operating result
                    // in the reply turns it to false and shows that result's localized text.
                    bool t_result = ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode);
                    if (null != rndMsg.MessageData && rndMsg.MessageData.Count > 0)
                    {
                        // Only the first result is checked, and the request holds a single group.
                        List<OperatingResultsStruct> returnList = rndMsg.MessageData[0] as List<OperatingResultsStruct>;

                        if (returnList.Count > 0)
                        {
                            OperatingResultsStruct returnOne = returnList[0];
                            if (ResultCodeEnumJudgeHelper.IsFailed(returnOne.OperationResult))
                            {
                                t_result = false;
                                string t_tips =  WelneTro.Utility.MultiLanguage.Services.Text.GetText(returnOne.OperationResult);
                                UiMessageBox.ShowDialog(t_tips, null);
                            }
                        }
                    }
                    if (null != action)
                    {
                        action(t_result);
                    }
                });
            }
        }

        /// <summary>
        /// Runs the save for the mode chosen at construction and passes the callback through, which
        /// hears the outcome once the server replies.
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            if (m_isModify)
            {
                SaveModifyedOperatorGroup(action);
            }
            else
            {
                SaveAddedOperatorGroup(action);
            }
        }

    }
}

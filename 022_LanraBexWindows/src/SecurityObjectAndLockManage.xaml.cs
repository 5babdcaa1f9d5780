/*
 * Shows a wizard page that lists either security objects or security locks, as chosen by the
 * constructor flag, and lets the user add, modify or delete them on a server reached over TCP.
 * When the control loads, it adds the list column and asks the top-level server for its server
 * names to fill a combo box. After that reply it calls InitView, which fetches every object or
 * lock into a cached list and shows only those whose server number matches the selected combo
 * item. Changing the combo re-filters that cache without a new request. SecurityBaseModel at the
 * end is a separate tree model over nested Purview lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using WelneTro.MessageCommonStruct;
using WelneTro.Tree;
using MAXControls;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Utility.MultiLanguage;
using SyvoRo.Data;

namespace LanraBex.Windows
{
    /// <summary>
    /// SecurityObjectAndLockManage.xaml 的交互逻辑
    /// </summary>
    public partial class SecurityObjectAndLockManage : BaseUserControl, IWizardContent
    {
        /// <summary>
        /// Starts as Empty, becomes the top-level server in the constructor, then becomes whatever
        /// server the combo selects; list requests, deletes and the add/modify dialogs target it.
        /// </summary>
        private UiServerNO m_serverNo = UiServerNO.Empty;
        /// <summary>
        /// Cache of every fetched object or lock across all servers; combo filtering reads from it
        /// and successful deletes remove from it.
        /// </summary>
        private List<UiPrivilegeBase> m_PrivilegeList = new List<UiPrivilegeBase>();
        /// <summary>
        /// False means the page manages security objects, true means security locks; every branch
        /// below switches on it.
        /// </summary>
        private bool m_isSecurityLock;
        private UiServerTcpCommunication m_communication;
        /// <summary>
        /// The communication must not be null here, because TopLevelServerNO is read from it
        /// straight away.
        /// </summary>
        public SecurityObjectAndLockManage(UiServerTcpCommunication communication, bool isSecurityLock)
        {
            InitializeComponent();

            m_communication = communication;
            m_serverNo = communication.TopLevelServerNO;
            m_isSecurityLock = isSecurityLock;

            listBoxSecurityObject.SelectTextColor = System.Windows.Media.Brushes.Black;
            // Keeps the Delete and Modify buttons in step with the selection from the start.
            listBoxSecurityObject.SelectedItemsChanged += new EventHandler<EventArgs>(listBoxSecurityObject_SelectedItemsChanged);
            Loaded += new RoutedEventHandler(SecurityObjectAndLockManage_Loaded);
        }

        /// <summary>
        /// Delete is enabled for any non-empty selection, Modify only for exactly one item; for
        /// example three selected items give Delete on and Modify off.
        /// </summary>
        void listBoxSecurityObject_SelectedItemsChanged(object sender, EventArgs e)
        {
            if (listBoxSecurityObject.SelectedItems.Count > 0)
            {
                btnDelData.IsEnabled = true;
                btnModifyData.IsEnabled = false;
                if (listBoxSecurityObject.SelectedItems.Count == 1)
                {
                    btnModifyData.IsEnabled = true;
                }
            }
            else
            {
                btnDelData.IsEnabled = false;
                btnModifyData.IsEnabled = false;
            }
        }
        /// <summary>
        /// Unsubscribes first so the column is added and the servers are queried only once, even if
        /// the control is loaded again.
        /// </summary>
        private void SecurityObjectAndLockManage_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= SecurityObjectAndLockManage_Loaded;
            string header = Services.Text.GetText("SecurityObjectManage.ColumnName");
            // The column shows each row's DataItem.FullName with width 60.
            listBoxSecurityObject.AddField(header, "DataItem.FullName", 60);
            InitServerComboBox();
        }

        /// <summary>
        /// Sends a query for the server list and fills the combo from the reply, then triggers the
        /// first load of objects or locks through InitView.
        /// </summary>
        private void InitServerComboBox()
        {
            UiTreeData treeData = ServerManager.GlobalServerManager.TreeData;
            string strSql;
            if (m_communication != null)
            {
                // Asks for the server number and full name of every NameObject row whose class id
                // is 0.
                strSql = "select nServerNO,strFullName from NameObject where nClassID=0";
                UiMessageBag rqtMsg = new UiMessageBag(524289, m_communication.TopLevelServerNO, MsgProperty.None, false);
                rqtMsg.MessageData.Add(strSql);
                m_communication.SendMessageBag(rqtMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                {
                    // On failure nothing is added and InitView is not called, so the list stays
                    // empty.
                    if (ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode))
                    {
                        // The result table is read from slot 3 of the reply; a null table still
                        // falls through to InitView with an empty combo.
                        DataTable dt = rndMsg.MessageData[3] as DataTable;
                        UiTreeServerDataNode nodeS = null;
                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                var nO = Convert.ToInt32(dr[0]);
                                // A row with no stored name takes its display text from the server
                                // tree node, and that item becomes the selected one; if several
                                // rows lack a name, the last one found ends up selected.
                                if (dr[1] == DBNull.Value)
                                {
                                    nodeS = treeData.GetServerNode(m_communication.TopLevelServerNodeID, new UiServerNO(nO));
                                    if (nodeS != null)
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Content = nodeS.DisplayText;
                                        item.Tag = new UiServerNO(nO);
                                        cmbServerName.Items.Add(item);
                                        cmbServerName.SelectedItem = item;
                                    }
                                }
                                else
                                {
                                    // Named rows are added but not selected, so the default
                                    // selection only ever comes from an unnamed row.
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = dr[1].ToString();
                                    item.Tag = new UiServerNO(nO);
                                    cmbServerName.Items.Add(item);
                                }
                            }
                        }
                        // Runs after the combo is filled, so the fetch callbacks can compare
                        // against the selected server.
                        this.InitView();
                    }
                }
                );
            }
            // Subscribed after the request is sent; from then on, each new selection re-filters
            // the cached list.
            cmbServerName.SelectionChanged += new SelectionChangedEventHandler(cmbServerName_SelectionChanged);
        }

        /// <summary>
        /// Clears the list and re-adds cached items whose server number equals the newly selected
        /// item's, and it also makes that server the target for later requests.
        /// </summary>
        void cmbServerName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                listBoxSecurityObject.Clear();
                ComboBoxItem item = (ComboBoxItem)e.AddedItems[0];
                m_serverNo = (UiServerNO)item.Tag;
                foreach (UiPrivilegeBase objBase in m_PrivilegeList)
                {
                    int serverNo = ((UiNameObject)objBase).ServerNO.Value;
                    // Both numbers are compared as strings; for example 5 and 5 match as "5" and
                    // "5".
                    if (serverNo.ToString() == ((UiServerNO)item.Tag).Value.ToString())
                    {
                        listBoxSecurityObject.SetItem((UiNameObject)objBase, false);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first from the root's first child along the sibling chain,
        /// recursing into each child chain, and appends every node whose class is Server.
        /// </summary>
        private void GetServerList(UiTreeDataNode rootNode, List<UiTreeDataNode> list)
        {
            for (UiTreeDataNode node = rootNode.FirstChildNode; node != null; node = node.NextNode)
            {
                if (node.ObjectInfo.ObjectClassId == UiClassID.Server)
                {
                    list.Add(node);
                }

                if (node.FirstChildNode != null)
                {
                    this.GetServerList(node.FirstChildNode, list);
                }
            }
        }

        /// <summary>
        /// Empties both the visible list and the cache before refetching, so a reload never shows
        /// duplicates.
        /// </summary>
        private void InitView()
        {
            listBoxSecurityObject.Clear();
            m_PrivilegeList.Clear();
            if (m_isSecurityLock == false)
            {
                GetSecurityObject();
            }
            else
            {
                GetSecurityLock();
            }

        }

        /// <summary>
        /// Requests all objects of class PrivilegeObject from m_serverNo, sending save mode All,
        /// the class id, true and -1 as the request data.
        /// </summary>
        private void GetSecurityObject()
        {
            if (m_communication != null)
            {
                listBoxSecurityObject.Clear();
                UiMessageBag securityObjectMsg = new UiMessageBag(12, m_serverNo, MsgProperty.None, false);
                securityObjectMsg.MessageData = new List<object>();
                securityObjectMsg.MessageData.Add(UiObjectSaveMode.All);
                securityObjectMsg.MessageData.Add(UiClassID.PrivilegeObject);
                securityObjectMsg.MessageData.Add(true);
                securityObjectMsg.MessageData.Add(-1);
                m_communication.SendMessageBag(securityObjectMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                {
                    if (rndMsg.Head.ErrorCode == ResponseError.Success)
                    {
                        // The returned objects are read from slot 6 of the reply.
                        List<UiNameObject> objBaseList = rndMsg.MessageData[6] as List<UiNameObject>;
                        if (objBaseList.Count > 0)
                        {
                            // Walks the reply from its last entry to its first, so the cache and
                            // the list box hold items in the reverse of reply order.
                            for (int index = objBaseList.Count - 1; index >= 0; index--)
                            {
                                UiPrivilegeObject privilegeObject = (UiPrivilegeObject)objBaseList[index];
                                // System privilege objects are left out of both the cache and the
                                // list.
                                if (privilegeObject.ObjectClassId != UiClassID.SystemPrivilegeObject)
                                {
                                    m_PrivilegeList.Add(privilegeObject);

                                    // An item is shown if its server matches the selected combo
                                    // entry.
                                    if (cmbServerName.SelectedItem != null)
                                    {
                                        int serverNo = privilegeObject.ServerNO.Value;
                                        if (serverNo.ToString() == ((UiServerNO)((ComboBoxItem)cmbServerName.SelectedItem).Tag).Value.ToString())
                                        {
                                            listBoxSecurityObject.SetItem(privilegeObject, false);
                                        }
                                    }
                                    // If the combo has no servers at all, every item is shown
                                    // without filtering.
                                    if (cmbServerName.Items.Count==0)
                                    {
                                        listBoxSecurityObject.SetItem(privilegeObject, false);
                                    }
                                }
                            }
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// Works like GetSecurityObject but asks for PrivilegeLock, keeps reply order and filters
        /// out no subclass.
        /// </summary>
        private void GetSecurityLock()
        {
            if (m_communication != null)
            {
                listBoxSecurityObject.Clear();
                UiMessageBag securityLockMsg = new UiMessageBag(12, m_serverNo, MsgProperty.None, false);
                securityLockMsg.MessageData = new List<object>();
                securityLockMsg.MessageData.Add(UiObjectSaveMode.All);
                securityLockMsg.MessageData.Add(UiClassID.PrivilegeLock);
                securityLockMsg.MessageData.Add(true);
                securityLockMsg.MessageData.Add(-1);
                m_communication.SendMessageBag(securityLockMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                {
                    if (rndMsg.Head.ErrorCode == ResponseError.Success)
                    {
                        List<UiNameObject> objBaseList = rndMsg.MessageData[6] as List<UiNameObject>;
                        if (objBaseList.Count > 0)
                        {
                            foreach (UiNameObject obj in objBaseList)
                            {
                                UiPrivilegeLock privilegeLock = (UiPrivilegeLock)obj;
                                m_PrivilegeList.Add(privilegeLock);

                                if (cmbServerName.SelectedItem != null)
                                {
                                    int serverNo = privilegeLock.ServerNO.Value;
                                    if (serverNo.ToString() == ((UiServerNO)((ComboBoxItem)cmbServerName.SelectedItem).Tag).Value.ToString())
                                    {
                                        listBoxSecurityObject.SetItem(privilegeLock, false);
                                    }
                                }
                                if (cmbServerName.Items.Count == 0)
                                {
                                    listBoxSecurityObject.SetItem(privilegeLock, false);
                                }
                            }
                        }
                    }
                }
                );
            }
        }
        /// <summary>
        /// Sends one delete request per selected item and waits for each reply before sending the
        /// next; the same message bag is reused with fresh data each time.
        /// </summary>
        private void DeletePrivilegeBase()
        {
            if (m_communication != null)
            {
                UiMessageBag deleteMsg = new UiMessageBag(2, m_serverNo, MsgProperty.None, false);
                foreach (UiNameObject obj in listBoxSecurityObject.SelectedNameObject)
                {
                    deleteMsg.MessageData = new List<object>();
                    deleteMsg.MessageData.Add(new UiObjectIdentity(obj.ObjectClassId, obj.Id));
                    UiMessageBag rstMsg = m_communication.SendMessageBagWait(deleteMsg);
                    // On success the item leaves both the list box and the cache; on failure an
                    // error dialog is shown and the loop moves on to the next item.
                    if (ResultCodeEnumJudgeHelper.IsSucceeded(rstMsg.Head.ErrorCode))
                    {
                        listBoxSecurityObject.DeleteItem(obj);
                        // Matching by reference removes only this exact instance, even if another
                        // cached object compares equal.
                        m_PrivilegeList.RemoveAll(p => ReferenceEquals(p, obj));
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("删除安全对象失败，原因：" + Services.GetText(rstMsg.Head.ErrorCode), null);
                    }
                }
            }

        }
        /// <summary>
        /// In object mode, any selected item whose class is not exactly PrivilegeObject stops the
        /// whole delete before the confirmation, and a tip naming that item is shown; lock mode
        /// skips this check.
        /// </summary>
        private void btnDelData_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxSecurityObject.SelectedItems.Count == 0)
            {
                return;
            }
            if (m_isSecurityLock == false)
            {
                // Each selected data item is cast to UiPrivilegeObject, so this branch relies on
                // object mode holding only privilege objects.
                foreach (UiPrivilegeObject item in listBoxSecurityObject.SelectedDataItem)
                {
                    if (item.ObjectClassId != UiClassID.PrivilegeObject)//过滤缺省安全对象
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockManage.DeleteTip", this) + item.FullName,
                            MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockManage.Tip", this), null);
                        return;
                    }
                }
            }
            // Deletion runs only when the user confirms with OK.
            UiMessageBox.ShowDialog(
                MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockManage.JudjeDeleteTip", this),
                MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockManage.Tip", this), UiMessageButtons.OKAndCancelButton,
                delegate(DialogResult dialogResult)
                {
                    if (dialogResult == DialogResult.OK)
                    {
                        DeletePrivilegeBase();
                    }
                });

        }
        /// <summary>
        /// Opens the editor in create mode for the current mode and server; after it closes with
        /// OK, the new lock or object is added to the list box.
        /// </summary>
        private void btnAddData_Click(object sender, RoutedEventArgs e)
        {
            SecurityObjectAndLockSetDialog frmSecurityObject = new SecurityObjectAndLockSetDialog(m_isSecurityLock, m_communication, m_serverNo);
            frmSecurityObject.ShowDialog(delegate(object senderX, UiWindowStateChangedEventArgs eX)
            {
                if (eX.NewWindowState == UiWindowState.Closed && frmSecurityObject.DialogResult == DialogResult.OK)
                {
                    if (m_isSecurityLock)
                    {
                        listBoxSecurityObject.SetItem(frmSecurityObject.PrivilegeLock, false);
                    }
                    else
                    {
                        listBoxSecurityObject.SetItem(frmSecurityObject.PrivilegeObject, false);
                    }
                }
            }, false, false
            );
        }

        /// <summary>
        /// Guards against zero or several selections with a message, then opens the editor on the
        /// single selected item cast to the current mode's type.
        /// </summary>
        private void btnModifyData_Click(object sender, RoutedEventArgs e)
        {
            if (this.listBoxSecurityObject.SelectedNameObject.Count < 1)
            {
                string strText = Services.Text.GetText("SecurityObjectManage.ChooseItem");
                UiMessageBox.ShowDialog(strText, delegate(DialogResult result)
                {
                });
                return;
            }
            if (this.listBoxSecurityObject.SelectedNameObject.Count > 1)
            {
                string strText = Services.Text.GetText("SecurityObjectManage.ChooseOneItem");
                UiMessageBox.ShowDialog(strText, delegate(DialogResult result)
                {
                });
                return;
            }
            if (m_isSecurityLock == true)
            {
                UiPrivilegeLock privilegeLock = (UiPrivilegeLock)this.listBoxSecurityObject.SelectedNameObject[0];
                SecurityObjectAndLockSetDialog frmPrivilegeBaseModify = new SecurityObjectAndLockSetDialog(privilegeLock, m_communication, m_serverNo);
                frmPrivilegeBaseModify.ShowDialog(delegate(object senderX, UiWindowStateChangedEventArgs eX)
                {
                    if (eX.NewWindowState == UiWindowState.Closed && frmPrivilegeBaseModify.DialogResult == DialogResult.OK)
                    {
                        // A successful edit triggers a full refetch through InitView instead of
                        // updating the row in place.
                        InitView();
                    }
                }, false, false);
            }
            else
            {
                UiPrivilegeObject privilegeObject = (UiPrivilegeObject)this.listBoxSecurityObject.SelectedNameObject[0];
                SecurityObjectAndLockSetDialog frmPrivilegeBaseModify = new SecurityObjectAndLockSetDialog(privilegeObject, m_communication, m_serverNo);
                frmPrivilegeBaseModify.ShowDialog(delegate(object senderX, UiWindowStateChangedEventArgs eX)
                {
                    if (eX.NewWindowState == UiWindowState.Closed && frmPrivilegeBaseModify.DialogResult == DialogResult.OK)
                    {
                        InitView();
                    }
                }, false, false);

            }
        }

        #region IWizardContent 成员

        /// <summary>
        /// The title and the description return the same header text for each mode; the setters
        /// ignore any assigned value.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                if (m_isSecurityLock == true)
                {
                    return Services.Text.GetText("SecurityObjectManage.LockHeader");
                }
                else
                {
                    return Services.Text.GetText("SecurityObjectManage.SecurityObjectHeader");
                }
            }
            set
            {
            }
        }

        public string WizardContentDescription
        {
            get
            {
                if (m_isSecurityLock == true)
                {
                    return Services.Text.GetText("SecurityObjectManage.LockHeader");
                }
                else
                {
                    return Services.Text.GetText("SecurityObjectManage.SecurityObjectHeader");
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Always lets the wizard leave this page.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            return true;
        }

        /// <summary>
        /// Always lets the wizard enter this page.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            return true;
        }

        public System.Uri IconPath { get; set; }
        #endregion
    }
    /// <summary>
    /// Tree model over Purview nodes: a null parent yields the root PurviewList, any other parent
    /// yields that Purview's own PurviewList, and HasChildren reads its HasChilren flag. Parents
    /// passed in must be Purview instances.
    /// </summary>
    class SecurityBaseModel : ITreeModel
    {
        public SecurityBaseModel()
        {
            this.PurviewList = new List<Purview>();
        }
        public List<Purview> PurviewList { get; set; }
        public System.Collections.IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                return this.PurviewList;
            }
            else
            {
                return (parent as Purview).PurviewList;
            }
        }

        public bool HasChildren(object parent)
        {
            return (parent as Purview).HasChilren;
        }
    }
}

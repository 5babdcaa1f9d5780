/*
 * Shows one server's operator groups and operators as a tree, with a grid of operator rows beside
 * it, and offers context menus to add, change and delete groups and operators. The constructor
 * stores the communicator and defers setup to one-shot Loaded handlers: one loads the tree, the
 * other wires the mouse handlers, creates the empty OperatorRecordList and subscribes to
 * MessageBagReceived on every current and future communication. A left click on a tree node
 * rebuilds the grid list from the operators at or under that node, and server messages later add,
 * remove or rename rows. A right click stores the clicked object or row and builds a menu by
 * class. The menu handlers then act on TreeView.FocusedNode or on the grid row, opening dialogs or
 * sending requests to that node's server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SyvoRo.Data;
using WelneTro.Common;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.TreeView.Tree;
using WelneTro.Services;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.UiDataGridViewControl;
using WelneTro.MessageCommonStruct;
using TUtility = WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// OperatorManageWizardPage.xaml 的交互逻辑
    /// </summary>
    public partial class OperatorManageWizardPage : BaseUserControl, IWizardContent
    {
        /// <summary>
        /// Backs OperatorRecordList with a default of null. Init assigns a new collection, so code
        /// that reads the list before the page's Loaded event has run sees null.
        /// </summary>
        public static readonly DependencyProperty OperatorRecordListProperty =
            DependencyProperty.Register("OperatorRecordList", typeof(ObservableCollection<OperatorWrapper>), typeof(OperatorManageWizardPage), new UIPropertyMetadata(null));

        /// <summary>
        /// Communicator given to the constructor. Its top-level server node chooses the tree root.
        /// It is handed to every dialog and used for the synchronous group read. Delete requests
        /// instead go through the focused node's main communicator.
        /// </summary>
        private UiServerTcpCommunication m_communicator;

        /// <summary>
        /// Object info of the last right-clicked tree node whose class got a menu. It is set to
        /// null when that class gets no menu. The tree menu handlers check only that it is
        /// non-null, and they read everything else from TreeView.FocusedNode.
        /// </summary>
        private ItemDisplayer m_itemDisplayereClicked;
        /// <summary>
        /// Wrapper of the last right-clicked grid row that holds an OperatorWrapper. The grid
        /// delete handler reads it when the user confirms, not when the menu opens. A right click
        /// outside any row leaves it unchanged.
        /// </summary>
        private OperatorWrapper m_OperatorSelected;

        /// <summary>
        /// InitializeComponent has to run before TreeView is touched, because TreeView reads the
        /// mainTreeView element that it creates. The tree loading and the handler wiring both wait
        /// for Loaded events rather than running here.
        /// </summary>
        public OperatorManageWizardPage(UiServerTcpCommunication communication)
        {
            this.InitializeComponent();
            this.m_communicator = communication;
            this.Loaded += OperatorManageWizardPage_Loaded;
            this.TreeView.Loaded += TreeView_Loaded;
        }
        /// <summary>
        /// The inner UiTreeView of mainTreeView. Every tree handler, filter and focus lookup on
        /// this page goes through it.
        /// </summary>
        public UiTreeView TreeView
        {
            get
            {
                return this.mainTreeView.TreeView;
            }
        }
        /// <summary>
        /// CLR wrapper over OperatorRecordListProperty. The left-click rebuild, the server-message
        /// handlers and the grid delete all change this collection in place, so the instance is
        /// assigned only once, in Init.
        /// </summary>
        public ObservableCollection<OperatorWrapper> OperatorRecordList
        {
            get { return (ObservableCollection<OperatorWrapper>)this.GetValue(OperatorRecordListProperty); }
            set { this.SetValue(OperatorRecordListProperty, value); }
        }
        private void OperatorManageWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the element is re-added to a visual tree. Detaching
            // first makes Init run only once, so the mouse and message handlers are not attached
            // twice.
            this.Loaded -= OperatorManageWizardPage_Loaded;
            this.Init();
        }
        /// <summary>
        /// Attaches the mouse handlers, creates the row collection and subscribes this page to
        /// server messages.
        /// </summary>
        private void Init()
        {
            this.TreeView.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.TreeView_PreviewMouseRightButtonDown);
            this.TreeView.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.TreeView_PreviewMouseLeftButtonDown);
            this.xdgSchemeTableList.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.xdgSchemeTableList_PreviewMouseRightButtonDown);
            this.OperatorRecordList = new ObservableCollection<OperatorWrapper>();
            // The CreateObject subscription is made before the loop over existing communications.
            // Connections made after this point are covered by ServerManager_CommunicationCreated,
            // and the ones already present are covered by the loop.
            ServerManager.GlobalServerManager.CommunicationCreated += ServerManager_CommunicationCreated;
            foreach (UiServerTcpCommunication communication in ServerManager.GlobalServerManager.Communications)
            {
                communication.MessageBagReceived += Communication_MessageBagReceived;
            }
        }
        #region 加载树形菜单
        /// <summary>
        /// Runs once, through the same detach-first pattern as the page's Loaded handler.
        /// </summary>
        void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            this.TreeView.Loaded -= TreeView_Loaded;
            TreeIconsConfigService.Register(this.TreeView);
            // Operator groups (with IsControlSubs set) and operators are added as leaf filters
            // before the load call. The load call itself is passed no filter argument.
            this.TreeView.LeafNodeFiterItems.AddRange(new FilterItem[] { new FilterItem(){ClassaID = (int)UiClassID.OperatorGroup,IsControlSubs=true} ,
													new FilterItem(){ClassaID=(int)UiClassID.Operator} });
            // The root is the global tree's server node matching this page's communicator, looked
            // up by both its top-level node ID and its server number. The tree therefore shows
            // only that server's branch of ServerManager's shared tree data.
            UiTreeDataNode topServerNode = ServerManager.GlobalServerManager.TreeData.GetServerNode(m_communicator.TopLevelServerNodeID, m_communicator.TopLevelServerNO);

            this.TreeView.LoadDataByLeafNodeFilter(ServerManager.GlobalServerManager.TreeData, topServerNode);

        }
        #endregion
        #region 收到服务器消息,同步操作员列表
        /// <summary>
        /// Gives every communication created after Init the same message handler, so rows keep in
        /// sync with servers that connect while the page is open.
        /// </summary>
        void ServerManager_CommunicationCreated(object sender, CommunicationEventArgs e)
        {
            e.Communication.MessageBagReceived += Communication_MessageBagReceived;
        }
        /// <summary>
        /// Dispatches on CmdID. Each handled case runs inside an empty catch and returns, so a bad
        /// cast, a missing MessageData index or a null reference drops that message silently.
        /// Command ids not listed fall through to default and are ignored.
        /// </summary>
        void Communication_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            switch (e.MessageBag.CmdID)
            {
                // The created object is MessageData[1]. A row is added only when it is an
                // operator, the focused tree node is a directory or an operator group, and a node
                // with the same class and Id is already found under that node. A newly created
                // operator gets no row while nothing is focused.
                case Msg.icSysConfigProcessor_CreateObject:
                    try
                    {
                        UiMessageBag msg = e.MessageBag;
                        UiTreeNode focusedNode = this.TreeView.FocusedNode;
                        var uioi = (UiObjectIdentity)msg.MessageData[0];
                        var uio = (UiNameObject)msg.MessageData[1];
                        if (uio.ObjectClassId == UiClassID.Operator && focusedNode != null && focusedNode.DataNode != null && focusedNode.DataNode.ObjectInfo != null)
                        {
                            if (focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Directory ||
                                focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Dir_Builtin ||
                                focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OperatorGroup ||
                                focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupInterface ||
                                focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupService ||
                                focusedNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupSystem)
                            {
                                // Find searches below the focused node for a node with the created
                                // object's class and Id. Example: with operator group G focused
                                // and a message carrying Operator Id 7, a row is added only if the
                                // tree already holds Id 7 under G. The row's name is then that
                                // node's DisplayText, not the name sent in the message.
                                var subDataNode = focusedNode.Find((UiTreeNode subTreeNode) =>
                                {
                                    return subTreeNode.DataNode != null && subTreeNode.DataNode.ObjectInfo != null &&
                                                          subTreeNode.DataNode.ObjectInfo.ObjectClassId == uio.ObjectClassId &&
                                                          subTreeNode.DataNode.ObjectInfo.Id == uio.Id;
                                });
                                if (subDataNode != null)
                                {
                                    UiTreeDataNode operatorDataNode = subDataNode.DataNode;
                                    OperatorWrapper operatorRecord = new OperatorWrapper();
                                    // The row identity is rebuilt from the tree node's class and
                                    // Id. The delete and password handlers later send this same
                                    // identity to the server.
                                    operatorRecord.ObjectIdentity = new UiObjectIdentity(operatorDataNode.ObjectInfo.ObjectClassId, operatorDataNode.ObjectInfo.Id);
                                    operatorRecord.UserName = operatorDataNode.DisplayText;
                                    OperatorRecordList.Add(operatorRecord);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                    return;
                // For this command id, MessageData[0] is read as a UiObjectIdentity, and only
                // identities of class Operator are handled.
                case 61443:
                    {
                        try
                        {
                            var msg = e.MessageBag;
                            UiObjectIdentity uio = (UiObjectIdentity)msg.MessageData[0];
                            if (uio.ClassId == UiClassID.Operator)//操作员对象
                            {
                                // Scans from the end and stops at the first Id match, so each
                                // message removes at most one row. Only Id is compared, which is
                                // enough because rows hold operators only. Example: row Ids [3, 5,
                                // 5] with message Id 5 remove index 2 and leave [3, 5].
                                for (int i = OperatorRecordList.Count - 1; i >= 0; i--)
                                {
                                    UiObjectIdentity uioi = OperatorRecordList[i].ObjectIdentity;
                                    if (uioi.Id == uio.Id)
                                    {
                                        OperatorRecordList.RemoveAt(i);
                                        break;
                                    }
                                }
                                foreach (var record in OperatorRecordList)
                                {
                                    var uioi = record.ObjectIdentity;
                                    if (uioi.Id == uio.Id)
                                    {
                                        break;
                                    }
                                }

                            }
                        }
                        catch
                        {

                        }
                        return;
                    }
                // MessageData[2] is read with a soft cast, so a message whose third item is not a
                // UiOperator changes nothing.
                case Msg.msgOperatorChanged:
                    {
                        try
                        {
                            UiMessageBag msg = e.MessageBag;
                            UiTreeNode focusedNode = this.TreeView.FocusedNode;
                            UiOperator uio = null;
                            uio = msg.MessageData[2] as UiOperator;
                            if (uio != null)
                            {
                                // Only the first row with a matching Id is renamed, and its
                                // UserName takes the operator's FullName.
                                foreach (var record in OperatorRecordList)
                                {
                                    if (record.ObjectIdentity.Id == uio.Id)
                                    {
                                        record.UserName = uio.FullName;
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                        return;
                    }
                default: break;
            }
        }
        #endregion
        #region 树形菜单右键菜单
        /// <summary>
        /// Builds the tree's context menu from the node under the mouse pointer. When there is no
        /// node, or it has no data or object info, nothing is changed, and the menu and the stored
        /// object from the last right click stay in place.
        /// </summary>
        private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            UiTreeNode mouseRightButtonClickTreeNode = this.TreeView.GetTreeNodeFromPosition(e.GetPosition(TreeView));
            if (mouseRightButtonClickTreeNode != null && mouseRightButtonClickTreeNode.DataNode != null &&
                mouseRightButtonClickTreeNode.DataNode.ObjectInfo != null)
            {
                // Directories and built-in directories offer only Add Operator Group. Group
                // classes offer Modify Group and Add Operator, plus Delete only for a plain
                // OperatorGroup. Operators offer Delete and Set Password.
                if (mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Directory ||
                    mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Dir_Builtin)
                {
                    // The handlers read TreeView.FocusedNode, not m_itemDisplayereClicked. They
                    // therefore rely on the right-clicked node being selected and activated here,
                    // before the menu opens.
                    mouseRightButtonClickTreeNode.IsSelected = true;
                    mouseRightButtonClickTreeNode.IsActive = true;
                    m_itemDisplayereClicked = mouseRightButtonClickTreeNode.DataNode.ObjectInfo;
                    ContextMenu menu = new ContextMenu();
                    var menuAdd = new MenuItem();

                    menuAdd.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.AddOperatorGroup", this);
                    menuAdd.Click += new RoutedEventHandler(this.TreeView_AddOperatorGroup_Click);
                    menu.Items.Add(menuAdd);
                    // The menu goes on the whole TreeView, not on the node, and every qualifying
                    // right click replaces it.
                    this.SetContextMenu(this.TreeView, menu);
                }
                else if (mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OperatorGroup ||
                    mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupInterface ||
                    mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupService ||
                    mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OpGroupSystem)
                {
                    mouseRightButtonClickTreeNode.IsSelected = true;
                    mouseRightButtonClickTreeNode.IsActive = true;
                    m_itemDisplayereClicked = mouseRightButtonClickTreeNode.DataNode.ObjectInfo;
                    ContextMenu menu = new ContextMenu();
                    MenuItem modifyOperatorGroup = new MenuItem();
                    modifyOperatorGroup.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.ModifyOperatorGroup", this);
                    modifyOperatorGroup.Click += new RoutedEventHandler(this.TreeView_ModifyOperatorGroup_Click);
                    menu.Items.Add(modifyOperatorGroup);

                    MenuItem addOperator = new MenuItem();
                    addOperator.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.AddOperator", this);
                    addOperator.Click += new RoutedEventHandler(this.TreeView_AddOperator_Click);
                    menu.Items.Add(addOperator);

                    // Only the plain OperatorGroup class gets the separator and the Delete item.
                    // The interface, service and system group classes can be modified and given
                    // operators, but cannot be deleted from here.
                    if (mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.OperatorGroup)
                    {
                        Separator separator = new Separator();
                        menu.Items.Add(separator);

                        MenuItem menuDelete = new MenuItem();
                        menuDelete.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteOperatorGroup", this);
                        menuDelete.Click += new RoutedEventHandler(this.TreeView_DeleteOperatorGroup_Click);
                        menu.Items.Add(menuDelete);
                    }

                    this.SetContextMenu(this.TreeView, menu);
                }
                else if (mouseRightButtonClickTreeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Operator)
                {
                    mouseRightButtonClickTreeNode.IsSelected = true;
                    mouseRightButtonClickTreeNode.IsActive = true;
                    m_itemDisplayereClicked = mouseRightButtonClickTreeNode.DataNode.ObjectInfo;
                    ContextMenu menu = new ContextMenu();

                    MenuItem menuDelete = new MenuItem();
                    // The Delete caption comes from the shared text service under a common key.
                    // The other captions come from page-specific multi-language keys.
                    menuDelete.Header = TUtility.Services.Text.GetText("Common.Delete");
                    menuDelete.Click += new RoutedEventHandler(this.TreeView_DeleteOperator_Click);
                    menu.Items.Add(menuDelete);

                    MenuItem modifyPassword = new MenuItem();
                    modifyPassword.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.SetPassword", this);
                    modifyPassword.Click += new RoutedEventHandler(this.TreeView_ModifyPassword_Click);
                    menu.Items.Add(modifyPassword);
                    this.SetContextMenu(this.TreeView, menu);
                }
                else
                {
                    // For any other class the tree menu is removed and the stored object is
                    // cleared. The tree menu handlers then do nothing until a node with a menu is
                    // right-clicked.
                    this.SetContextMenu(this.TreeView, null);
                    m_itemDisplayereClicked = null;
                }
            }
        }
        #endregion
        #region 右侧表格右键菜单
        /// <summary>
        /// A right-click on a grid row stores that row's wrapper for the delete handler; the
        /// password handler reads SelectedItems[0] at click time. A click outside any row removes the
        /// grid menu.
        /// </summary>
        private void xdgSchemeTableList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = xdgSchemeTableList.RowFromMousePos();
            if (row != null)
            {
                m_OperatorSelected = row.DataContext as OperatorWrapper;
                if (m_OperatorSelected != null)
                {
                    ContextMenu menu = new ContextMenu();
                    MenuItem menuItem = null;
                    menuItem = new MenuItem();
                    menuItem.Header = TUtility.Services.Text.GetText("Common.Delete");
                    // The grid menu items set their foreground to black explicitly. The tree menu
                    // items keep the default foreground.
                    menuItem.Foreground = System.Windows.Media.Brushes.Black;
                    menuItem.Click += new RoutedEventHandler(xdgOperatorList_DeleteOperator);
                    menu.Items.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Header = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.SetPassword", this);
                    menuItem.Foreground = System.Windows.Media.Brushes.Black;
                    menuItem.Click += new RoutedEventHandler(xdgOperatorList_ModifyOperatorPassword);
                    menu.Items.Add(menuItem);
                    SetContextMenu(xdgSchemeTableList, menu);
                }
            }
            else
            {
                SetContextMenu(xdgSchemeTableList, null);
            }
        }
        #endregion
        #region 鼠标左键点击更新操作员列表
        /// <summary>
        /// A left click anywhere in the tree rebuilds the grid. Clicking empty space gives a null
        /// node, which only clears the list.
        /// </summary>
        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UiTreeNode mouseRightButtonClickTreeNode = this.TreeView.GetTreeNodeFromPosition(e.GetPosition(TreeView));
            this.UpdateOperatorList(mouseRightButtonClickTreeNode);
        }
        #endregion
        /// <summary>
        /// Clears the list first, so a null node leaves it empty. For an operator node the list
        /// holds just that operator. For any other node, every node visited by ForEach whose class
        /// is Operator is added. Example: clicking a group with operators A and B gives two rows, A
        /// and B, named by their tree DisplayText.
        /// </summary>
        private void UpdateOperatorList(UiTreeNode treeNode)
        {
            this.OperatorRecordList.Clear();
            if (treeNode != null)
            {
                List<UiTreeDataNode> operatorList = new List<UiTreeDataNode>();
                if (treeNode.DataNode != null && treeNode.DataNode.ObjectInfo != null &&
                    treeNode.DataNode.ObjectInfo.ObjectClassId == UiClassID.Operator)
                {
                    operatorList.Add(treeNode.DataNode);
                }
                else
                {
                    treeNode.ForEach((UiTreeNode treeNodeToAct) =>
                    {
                        if (treeNodeToAct != null && treeNodeToAct.DataNode != null && treeNodeToAct.DataNode.ObjectInfo != null &&
                        treeNodeToAct.DataNode.ObjectInfo.ObjectClassId == UiClassID.Operator)
                        {
                            operatorList.Add(treeNodeToAct.DataNode);
                        }
                    });
                }
                if (operatorList.Count > 0)
                {
                    foreach (var operatorRecord in operatorList)
                    {
                        OperatorWrapper opWrapper = new OperatorWrapper();
                        opWrapper.UserName = operatorRecord.DisplayText;
                        // Each row's identity copies the tree node's class and Id. The grid delete
                        // and password dialogs send exactly this identity.
                        UiObjectIdentity objIdentity = new UiObjectIdentity(operatorRecord.ObjectInfo.ObjectClassId,
                            operatorRecord.ObjectInfo.Id);
                        opWrapper.ObjectIdentity = objIdentity;

                        OperatorRecordList.Add(opWrapper);
                    }
                }

            }
        }
        #region 操作员右键菜单
        /// <summary>
        /// The new operator is placed under the focused node's object and sent to that node's
        /// server. The dialog result is not used here. Rows appear through the CreateObject
        /// notification, which adds a row only while a directory or an operator group is focused.
        /// </summary>
        void TreeView_AddOperator_Click(object sender, EventArgs e)
        {
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                // The new operator's parent identity and its server number both come from the
                // focused node, which the right-click handler selected. The communicator is the
                // page's own.
                UiObjectIdentity objectIndentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                    this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                OperatorDetailWizard operatorDetailWizard = new OperatorDetailWizard(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, objectIndentity);
                operatorDetailWizard.ShowDialog((object senderX, UiWindowStateChangedEventArgs eX) =>
                {
                    if (eX.NewWindowState == UiWindowState.Closed)
                    {
                        if (operatorDetailWizard.DialogResult == DialogResult.OK)
                        {

                        }
                    }
                }, false, false);
            }
        }
        void TreeView_ModifyOperator_Click(object sender, EventArgs e)
        {
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                UiObjectIdentity objectIndentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                                                                        this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                OperatorInfoModifyWizard dlgOperator = new OperatorInfoModifyWizard(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, objectIndentity);
                dlgOperator.ShowDialog((object senderX, UiWindowStateChangedEventArgs eX) =>
                {
                    if (dlgOperator.DialogResult == DialogResult.Ok)
                    {
                        if (eX.NewWindowState == UiWindowState.Closed)
                        {

                        }
                    }
                }, false, false);
            }
        }
        /// <summary>
        /// Asks for confirmation and does everything in the confirmation callback. On OK it sends
        /// msgDeleteObject with the focused node's identity to that node's ServerNO, through the
        /// node's main communicator. The grid is not changed here.
        /// </summary>
        void TreeView_DeleteOperator_Click(object sender, EventArgs e)
        {
            UiMessageBox.OKAndCanelEvenTreatment treatment = null;
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                string contentX = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteOperator", this);
                string wizardText = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.WorkStation", this);
                UiMessageButtons button = UiMessageButtons.OKCancel;
                if (treatment == null)
                {
                    treatment = (DialogResult dialogResult) =>
                    {
                        if (dialogResult == DialogResult.Ok)
                        {
                            // FocusedNode is read again inside the callback, when the user
                            // answers, not when the menu item was clicked. When the node has no
                            // main communicator, nothing is sent.
                            UiServerTcpCommunication communication = TreeView.FocusedNode.GetMainCommunicator<UiServerTcpCommunication>();
                            if (communication != null)
                            {
                                UiMessageBag msgSend = new UiMessageBag(Msg.msgDeleteObject, TreeView.FocusedNode.DataNode.ServerNO);
                                UiObjectIdentity objIdentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                                                                            this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                                msgSend.MessageData = new List<object>();
                                msgSend.MessageData.Add(objIdentity);
                                communication.SendMessageBag(msgSend, sendCallback: (UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg) =>
                                {
                                    // Only a failed error code is acted on. The localized failure
                                    // text is joined with the text for the returned error code and
                                    // shown in a message box.
                                    if (ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                                    {
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteOperatorFail", this) +
                                            TUtility.Services.GetText(rndMsg.Head.ErrorCode));
                                    }
                                });
                            }
                        }
                    };
                }
                UiMessageBox.ShowDialog(contentX, wizardText, button, treatment);
            }
        }
        /// <summary>
        /// Opens the password dialog for the focused tree node's object on that node's server
        /// number, using the page's communicator.
        /// </summary>
        void TreeView_ModifyPassword_Click(object sender, EventArgs e)
        {
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                UiObjectIdentity objectIndentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                                                                            this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                OperatorPasswordChange dlgChangePassword = new OperatorPasswordChange(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, objectIndentity);

                dlgChangePassword.ShowDialog((object senderX, UiWindowStateChangedEventArgs argX) =>
                {
                    var dialogResult = dlgChangePassword.DialogResult;
                }, false, false);
            }
        }
        #endregion
        #region 表格行操作员右键菜单
        private void xdgOperatorList_ModifyOperator(object sender, EventArgs e)
        {
            if (this.TreeView.FocusedNode != null && xdgSchemeTableList.SelectedItems != null)
            {
                OperatorWrapper operatorRecord = xdgSchemeTableList.SelectedItems[0] as OperatorWrapper;
                OperatorInfoModifyWizard dlgOperator = new OperatorInfoModifyWizard(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, operatorRecord.ObjectIdentity);
                dlgOperator.ShowDialog((object senderX, UiWindowStateChangedEventArgs eX) =>
               {
                   if (dlgOperator.DialogResult == DialogResult.Ok)
                   {
                       if (eX.NewWindowState == UiWindowState.Closed)
                       {

                       }
                   }
               }, false, false);
            }
        }
        /// <summary>
        /// Deletes the operator of the right-clicked grid row after confirmation. The target server
        /// number still comes from the focused tree node, so a tree node must be focused even for a
        /// grid action.
        /// </summary>
        void xdgOperatorList_DeleteOperator(object sender, EventArgs e)
        {
            UiMessageBox.OKAndCanelEvenTreatment treatment = null;
            if (this.TreeView.FocusedNode != null && xdgSchemeTableList.SelectedItems != null)
            {
                string contentX = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteOperator", this);
                string wizardText = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.WorkStation", this);
                UiMessageButtons button = UiMessageButtons.OKCancel;
                if (treatment == null)
                {
                    treatment = (DialogResult dialogResult) =>
                    {
                        if (dialogResult == DialogResult.Ok)
                        {
                            UiServerTcpCommunication communication = TreeView.FocusedNode.GetMainCommunicator<UiServerTcpCommunication>();
                            if (communication != null)
                            {
                                // The message is addressed to the focused node's ServerNO and sent
                                // through that node's main communicator. The grid row supplies
                                // only the object identity.
                                UiMessageBag msgSend = new UiMessageBag(Msg.msgDeleteObject, TreeView.FocusedNode.DataNode.ServerNO);
                                // The right-clicked row is read inside the confirmation callback.
                                // When there is none, nothing is sent.
                                OperatorWrapper operatorRecord = m_OperatorSelected;
                                if (operatorRecord == null)
                                {
                                    return;
                                }
                                msgSend.MessageData = new List<object>();
                                msgSend.MessageData.Add(operatorRecord.ObjectIdentity);
                                communication.SendMessageBag(msgSend, sendCallback: (UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg) =>
                                {
                                    if (rndMsg.Head.ErrorCode == ResponseError.None)
                                    {
                                        // Only ResponseError.None is acted on. Remove works by
                                        // reference on the stored wrapper. If a left click has
                                        // rebuilt the list, or the message for command 61443 has
                                        // already removed a row with that Id, this wrapper is no
                                        // longer in the list and nothing changes.
                                        OperatorRecordList.Remove(operatorRecord);
                                    }
                                });
                            }
                        }
                    };
                }
                UiMessageBox.ShowDialog(contentX, wizardText, button, treatment);
            }
        }
        /// <summary>
        /// Unlike the grid delete, this reads the grid's SelectedItems[0] when clicked, not
        /// m_OperatorSelected. When that first item is not an OperatorWrapper, no dialog opens.
        /// </summary>
        void xdgOperatorList_ModifyOperatorPassword(object sender, EventArgs e)
        {
            if (this.TreeView.FocusedNode != null && xdgSchemeTableList.SelectedItems != null)
            {
                OperatorWrapper operatorRecord = xdgSchemeTableList.SelectedItems[0] as OperatorWrapper;
                if (operatorRecord != null)
                {
                    // The dialog gets the row's operator identity, with the server number of the
                    // focused tree node.
                    OperatorPasswordChange dlgChangePassword = new OperatorPasswordChange(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, operatorRecord.ObjectIdentity);

                    dlgChangePassword.ShowDialog((object senderX, UiWindowStateChangedEventArgs argX) =>
                    {
                        var dialogResult = dlgChangePassword.DialogResult;
                    }, false, false);
                }
            }
        }
        #endregion
        #region 操作员组右键菜单
        /// <summary>
        /// The new group's parent is the focused directory node, since Add Operator Group is
        /// offered only for directory classes. The identity and server number of that node go to
        /// OperatorGroupPurviewWindow.
        /// </summary>
        void TreeView_AddOperatorGroup_Click(object sender, EventArgs e)
        {
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                UiObjectIdentity objectIndentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                    this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                OperatorGroupPurviewWindow operatorGroupWizard = new OperatorGroupPurviewWindow(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, objectIndentity);
                operatorGroupWizard.ShowDialog((object senderX, UiWindowStateChangedEventArgs eX) =>
                {
                    if (eX.NewWindowState == UiWindowState.Closed)
                    {
                        if (operatorGroupWizard.DialogResult == DialogResult.OK)
                        {

                        }
                    }
                }, false, false);
            }
        }
        /// <summary>
        /// Reads the group from the server synchronously before the window opens. When the read
        /// returns null, a read-failure message is shown and no window opens.
        /// </summary>
        void TreeView_ModifyOperatorGroup_Click(object sender, EventArgs e)
        {
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                UiObjectIdentity objectIndentity = new UiObjectIdentity(this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                                                                        this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                UiOperatorGroup operatorGroup = getUiOperatorGroup(objectIndentity);
                if (operatorGroup == null)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.OperatorDetailWizardPage.ReadObjectFail", this));
                    return;
                }
                OperatorGroupPurviewWindow operatorGroupWizard = new OperatorGroupPurviewWindow(this.m_communicator, this.TreeView.FocusedNode.DataNode.ServerNO, getUiOperatorGroup(objectIndentity));
                operatorGroupWizard.ShowDialog((object senderX, UiWindowStateChangedEventArgs eX) =>
                {
                    if (eX.NewWindowState == UiWindowState.Closed)
                    {
                        if (operatorGroupWizard.DialogResult == DialogResult.OK)
                        {

                        }
                    }
                }, false, false);
            }
        }
        /// <summary>
        /// Same confirmation-then-send flow as the tree operator delete, with group-specific prompt
        /// and failure text keys. The request carries the focused group node's identity to that
        /// node's ServerNO.
        /// </summary>
        void TreeView_DeleteOperatorGroup_Click(object sender, EventArgs e)
        {
            UiMessageBox.OKAndCanelEvenTreatment treatment = null;
            if (m_itemDisplayereClicked != null && this.TreeView.FocusedNode != null)
            {
                string contentX = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteOperatorGroupTip", this);
                string wizardText = MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.WorkStation", this);
                UiMessageButtons button = UiMessageButtons.OKCancel;
                if (treatment == null)
                {
                    treatment = (DialogResult dialogResult) =>
                    {
                        if (dialogResult == DialogResult.Ok)
                        {
                            UiServerTcpCommunication communication = TreeView.FocusedNode.GetMainCommunicator<UiServerTcpCommunication>();
                            if (communication != null)
                            {
                                // The focused node is read when the user confirms. A node without
                                // a main communicator sends nothing and shows nothing.
                                UiMessageBag msgSend = new UiMessageBag(Msg.msgDeleteObject, TreeView.FocusedNode.DataNode.ServerNO);
                                UiObjectIdentity objIdentity = new UiObjectIdentity(
                                                                            this.TreeView.FocusedNode.DataNode.ObjectInfo.ObjectClassId,
                                                                            this.TreeView.FocusedNode.DataNode.ObjectInfo.Id);
                                msgSend.MessageData = new List<object>();
                                msgSend.MessageData.Add(objIdentity);
                                communication.SendMessageBag(msgSend, sendCallback: (UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg) =>
                                {
                                    if (ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                                    {
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.DeleteObjectFail", this) +
                                                                TUtility.Services.GetText(rndMsg.Head.ErrorCode));
                                    }
                                });
                            }
                        }
                    };
                }
                UiMessageBox.ShowDialog(contentX, wizardText, button, treatment);
            }
        }

        /// <summary>
        /// Sends msgReadObject to the page communicator's TopLevelServerNO. MessageData[0] is the
        /// save mode All with the IsDeleted flag bit cleared, and MessageData[1] is a one-item
        /// identity list. The call returns only when SendMessageBagWait returns.
        /// </summary>
        UiOperatorGroup getUiOperatorGroup(UiObjectIdentity objectIndentity)
        {
            UiServerTcpCommunication communication = this.m_communicator;
            if (communication != null)
            {
                UiMessageBag msgSend = new UiMessageBag(Msg.msgReadObject, communication.TopLevelServerNO);
                msgSend.MessageData = new List<object>();
                msgSend.MessageData.Add(UiObjectSaveMode.All & ~UiObjectSaveMode.IsDeleted);
                List<UiObjectIdentity> alIdentity = new List<UiObjectIdentity>();
                alIdentity.Add(objectIndentity);
                msgSend.MessageData.Add(alIdentity);
                UiMessageBag msgRec = communication.SendMessageBagWait(msgSend);
                // The group is taken as the first item of the reply's MessageData[1] list, cast to
                // UiOperatorGroup. A null communicator, any error code other than None, or an
                // empty list all give null.
                if (msgRec.Head.ErrorCode == ResponseError.None)
                {
                    List<UiNameObject> uoListTemp = msgRec.MessageData[1] as List<UiNameObject>;
                    if (uoListTemp.Count > 0)
                    {
                        UiOperatorGroup ciGroup = (UiOperatorGroup)uoListTemp[0];
                        return ciGroup;
                    }
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// 设置右键菜单
        /// </summary>
        private void SetContextMenu(DependencyObject element, ContextMenu contextMenu)
        {
            ((Control)element).ContextMenu = contextMenu;
        }

        #region IWizardContent 成员

        /// <summary>
        /// The title is looked up again on every read without passing this page to the helper,
        /// unlike the menu captions. Assigned values are discarded.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.WizardContentTitle");
            }
            set
            {

            }
        }

        /// <summary>
        /// Like the title, the description is looked up on every read, and the setter ignores its
        /// value.
        /// </summary>
        public string WizardContentDescription
        {
            get
            {
                return MultiLanguageHelper.GetMultiLanguage("OperatorManageWizardPage.WizardContentDescription");
            }
            set
            {

            }
        }

        /// <summary>
        /// Always returns true, so this page never blocks the wizard from leaving it, and it passes
        /// nothing to the data accepter.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            return true;
        }

        /// <summary>
        /// Always returns true, and the initiator is not read.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            return true;
        }

        /// <summary>
        /// Auto-property with no default, so it stays null unless a caller assigns it.
        /// </summary>
        public Uri IconPath { get; set; }

        #endregion
    }
}

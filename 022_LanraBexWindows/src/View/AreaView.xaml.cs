/*
 * Shows the children of the focused area node in a data grid and offers a right-click menu for
 * editing a device point or removing it from its areas. FocItem stores the focused tree node, and
 * changeAreaChildTable empties the grid and then refills it from the reply to an association
 * query. After that, EditData applies server push messages to the same rows. The rows live in
 * m_NameObject, which is the grid's ItemsSource, and m_DicAreaChild maps a MakeKey string to each
 * row so later messages can find it. Every server write is a two-stage sequence: a query for the
 * full object, then a write-back of that object with new AreaIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LanraBex.Windows.UiDataGridViewControl;
using System.Windows.Controls;
using WelneTro.Tree;
using System.Windows.Input;
using WelneTro.UiObject;
using System.Windows.Media;
using WelneTro.Common;
using WelneTro.UiMessage;
using WelneTro.MessageCommonStruct;
using System.Collections.ObjectModel;
using WelneTro.Utility.MultiLanguage;
using System.IO;
using System.Reflection;
using SyvoRo.Data;

namespace LanraBex.Windows.View
{
    /// <summary>
    /// AreaView.xaml 的交互逻辑
    /// </summary>
    public partial class AreaView : UiNameObjectView
    {
        /// <summary>
        /// Registers this view in the shared dictionary under UiClassID.Area. Dictionary.Add throws
        /// ArgumentException if an Area view is already registered there, so each dictionary can
        /// hold only one instance. The grid is bound before the empty placeholder row is added, so
        /// the grid shows that row at once. The placeholder has no key in m_DicAreaChild, which is
        /// why messsagef001_f004 clears the list while the dictionary is still empty.
        /// </summary>
        public AreaView(Dictionary<UiClassID, UiNameObjectView> nameObjectView)
            : base()
        {
            InitializeComponent();
            nameObjectView.Add(UiClassID.Area, this);
            areaDataGrid.ItemsSource = m_NameObject;
            m_NameObject.Add(new AreaNameObjectData());
            // The handler is attached to the tunnelling Preview event so the menu is built and
            // assigned before the grid's own right-button handling opens ContextMenu.
            areaDataGrid.PreviewMouseRightButtonDown += new MouseButtonEventHandler(areaDataGrid_PreviewMouseRightButtonDown);
        }

        /// <summary>
        /// Builds a new context menu on every right-click, and only when the clicked row holds a
        /// UiDevicePoint. The handlers attached below capture that point, and later read
        /// m_FocusNode, so FocItem must have run first.
        /// </summary>
        void areaDataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drops the previous menu first, so a right-click on empty space or on a row without a
            // device point shows no menu left over from an earlier click.
            areaDataGrid.ContextMenu = null;
            UiDevicePoint dragDevicePoint = GetSelectedDevicePoint(e);
            if (dragDevicePoint != null)
            {
                ContextMenu contextMenu = new ContextMenu();
                MenuItem editDriverInfo = new MenuItem();
                editDriverInfo.Header = MultiLanguageHelper.GetMultiLanguage("DevicePointView.EditDevicePoint");
                editDriverInfo.Click += new RoutedEventHandler((senderX, eX) =>
                {
                    // The point editor is reached by reflection from a DLL in the application
                    // directory. If the file, the type or the public method is missing, the click
                    // does nothing and shows no message.
                    string assemblyLocation = Path.Combine(WelneTro.Services.UiServices.Path.AppPath, "WelneTro.IntegrationWorkStation.UiDeviceManager.dll");
                    if (File.Exists(assemblyLocation))
                    {
                        Assembly ass = Assembly.LoadFile(assemblyLocation);
                        if (ass != null)
                        {
                            Object obj = ass.CreateInstance("WelneTro.IntegrationWorkStation.UiDeviceManager.EditDevicePoint");
                            if (obj != null)
                            {
                                Type objType = obj.GetType();
                                // Only a public instance method is found. Invoke passes the class
                                // id, the point id and the communicator in that order, so the
                                // target's parameters must match them or Invoke throws.
                                MethodInfo mi = objType.GetMethod("ShowEditDevicePointWin", BindingFlags.Instance | BindingFlags.Public);
                                if (mi != null)
                                {
                                    // The communicator is read when the item is clicked, not when
                                    // the menu is built, so it follows the node that is focused at
                                    // click time.
                                    UiServerTcpCommunication masterCommunicator = m_FocusNode.GetMainCommunicator<UiServerTcpCommunication>();
                                    mi.Invoke(obj, new object[] { dragDevicePoint.ObjectClassId, dragDevicePoint.Id, masterCommunicator });
                                }
                            }
                        }
                    }
                });
                contextMenu.Items.Add(editDriverInfo);
                // Finds the point's parent device within the focused node's top-level server. The
                // cast assumes that m_FocusNode is a TreeDataViewNode.
                UiTreeDataNode deviceTreeNode = ((TreeDataViewNode)m_FocusNode).DataNode.Tree.GetDeviceNode(((TreeDataViewNode)m_FocusNode).DataNode.TopLevelServerNodeID, dragDevicePoint.ParentDeviceID);
                if (deviceTreeNode != null)
                {
                    if(IsAlarmControlOrSubDevice(((TreeDataViewNode)m_FocusNode).DataNode.GetMainCommunicator<UiServerTcpCommunication>().TopLevelServerNodeID,
                        new UiObjectIdentity(deviceTreeNode.ObjectInfo.ObjectClassId, deviceTreeNode.ObjectInfo.Id)))
                    {
                        if (dragDevicePoint.ObjectClassId == UiClassID.AlarmStateDevicePoint ||
                           dragDevicePoint.ObjectClassId == UiClassID.AlarmControl ||
                           dragDevicePoint.ObjectClassId == UiClassID.ValueAnalogDevicePoint)
                        {
                            MenuItem editCurseAlarm = new MenuItem();
                            editCurseAlarm.Header = MultiLanguageHelper.GetMultiLanguage("AreaShowObjectType.EditCuseAlarm");
                            editCurseAlarm.Click += new RoutedEventHandler((senderX, eX) =>
                            {

                            });
                            contextMenu.Items.Add(editCurseAlarm);
                        }

                    }
                }

                // A separator divides the edit items from the Add and Delete items that follow.
                contextMenu.Items.Add(new Separator());
                // The extra block below applies only to points whose direction is Modification and
                // whose class is one of the three listed.
                if (UiDevicePoint.IoDirection.Modification == dragDevicePoint.Direction)
                {
                    if (dragDevicePoint.ObjectClassId == UiClassID.ValueAnalogDevicePoint ||
                       dragDevicePoint.ObjectClassId == UiClassID.AlarmControl ||
                       dragDevicePoint.ObjectClassId == UiClassID.AlarmStateDevicePoint)
                    {
                        MenuItem oneTimeOpenAlarm = new MenuItem();
                        contextMenu.Items.Add(oneTimeOpenAlarm);
                        oneTimeOpenAlarm.Click += new RoutedEventHandler((clickObj, clickevent) =>
                        {
                            UiServerTcpCommunication masterCommunicator = m_FocusNode.GetMainCommunicator<UiServerTcpCommunication>();
                            UiTreeDataNode deviceNode = FrameworkWindowHolder.FrameworkWindow.ServerManager.TreeData
                                .GetDeviceNode(masterCommunicator.TopLevelServerNodeID, dragDevicePoint.ParentDeviceID);
                        });
                        contextMenu.Items.Add(new Separator());
                    }
                }
                MenuItem addArea = new MenuItem();
                addArea.Header = MultiLanguageHelper.GetMultiLanguage("Common.Add");
                // Each Tag carries the clicked point, so the one shared handler per item can work
                // for any row without holding state of its own.
                addArea.Tag = dragDevicePoint;
                addArea.Click += new RoutedEventHandler(AddAreaMenuItem_Click);
                MenuItem clearitem = new MenuItem();
                clearitem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Delete");
                clearitem.Tag = dragDevicePoint;
                clearitem.Click += new RoutedEventHandler(clearMenuItem_Click);
                contextMenu.Items.Add(addArea);
                contextMenu.Items.Add(clearitem);
                // Assigning the menu during the preview phase lets WPF open it when the button is
                // released.
                areaDataGrid.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest ItemsPresenter and
        /// reads the row item from its DataContext. It returns null when no presenter is found,
        /// when the item is not an AreaNameObjectData, or when ObjectData is not a UiDevicePoint.
        /// The constructor's placeholder row falls in the last case because its ObjectData is null.
        /// </summary>
        private UiDevicePoint GetSelectedDevicePoint(MouseButtonEventArgs e)
        {
            UiDevicePoint selectDevicePoint = null;
            var tempVian = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
            while (tempVian != null && !(tempVian is System.Windows.Controls.ItemsPresenter))
                tempVian = VisualTreeHelper.GetParent((DependencyObject)tempVian);
            if (tempVian != null)
            {
                object targetData = ((ItemsPresenter)tempVian).DataContext;
                if (targetData != null)
                {
                    if (targetData is AreaNameObjectData)
                    {
                        selectDevicePoint = ((AreaNameObjectData)targetData).ObjectData as UiDevicePoint;
                    }
                }
            }
            return selectDevicePoint;
        }

        public static bool IsAlarmControlOrSubDevice(int topLevelServerID,UiObjectIdentity objectIdentity)
        {
            return false;
        }

        void clearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The point to clear comes from the menu item's Tag, which the right-click handler
            // set.
            UiServerTcpCommunication masterCommunicator = m_FocusNode.GetMainCommunicator<UiServerTcpCommunication>();
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiDevicePoint deletePoint = menuItem.Tag as UiDevicePoint;
                if (deletePoint != null)
                {
                    ClearDevicePointFromAreaBatch(masterCommunicator, deletePoint);
                }
            }
        }

        /// <summary>
        /// 清除设备点从区域
        /// </summary>
        void ClearDevicePointFromAreaBatch(UiServerTcpCommunication communication, UiDevicePoint dropDevicePoint)
        {
            //add message
            List<UiMessageBag> msgsAdd = new List<UiMessageBag>();
            // Write requests are collected here inside the first sequence's reply callback. The
            // completion action captures this list and sends it, so it must be filled before that
            // action runs.
            List<UiMessageBag> msgList_0x000D = new List<UiMessageBag>();
            if (dropDevicePoint != null)
            {
                // A point whose FirstAreaID is 0 returns here, and no request is sent at all.
                int AreaId = dropDevicePoint.FirstAreaID;
                if (AreaId == 0)
                {
                    return;
                }
            }

            if (dropDevicePoint != null)
            {
                // Queries a single identity in AllSaveMode, so the server returns the whole object
                // and it can be written back complete.
                UiMessageBag msgModify2FillArea = new UiMessageBag(
                     UiMessageCmdID.ReqQueryObject,
                     communication.TopLevelServerNO);
                msgModify2FillArea.MessageData = new List<object>();
                msgModify2FillArea.MessageData.Add(UiObjectSaveMode.AllSaveMode);
                msgModify2FillArea.MessageData.Add(new List<UiObjectIdentity>() { 
                    new UiObjectIdentity(dropDevicePoint.ObjectClassId, dropDevicePoint.Id)
                });
                msgsAdd.Add(msgModify2FillArea);
            }
            // A null point leaves the batch empty, and returning here avoids sending an empty
            // sequence.
            if (msgsAdd.Count == 0)
            {
                return;
            }

            // The lambda handles each reply in the sequence. The trailing Action is passed as the
            // completion step that sends the write batch built here.
            communication.SendMessageBagInSequence(msgsAdd,
            (comm, rndMsg, rstMsg) =>
            {
                // In the reply, MessageData[1] holds the queried objects. Only one identity was
                // requested, so the object is at index 0.
                List<UiNameObject> retUiObject = rndMsg.MessageData[1] as List<UiNameObject>;
                if (retUiObject != null && retUiObject.Count > 0)
                {
                    UiAccessObject uiAccDev = retUiObject[0] as UiAccessObject;
                    // Replacing AreaIDs with an empty set detaches the object from every area, not
                    // only from FirstAreaID.
                    if (uiAccDev != null)
                        uiAccDev.AreaIDs = new HashSet<int>();
                    UiMessageBag msgLockMove = new UiMessageBag(UiMessageCmdID.ReqWriteObject, communication.TopLevelServerNO);
                    {

                        msgLockMove.MessageData.Add(new List<UiNameObject>() { uiAccDev });
                        msgList_0x000D.Add(msgLockMove);
                    }
                }
            }, true,
            new Action(() =>
            {
                //save to database
                communication.SendMessageBagInSequence(msgList_0x000D, (comm1, msgRnd, requestMsg) =>
                {
                    // Only the first OperatingResultsStruct is checked. A failure shows its text
                    // in a dialog. When the reply has no data, the header error code is checked
                    // instead.
                    if (msgRnd.MessageData.Count > 0)
                    {
                        List<OperatingResultsStruct> results = msgRnd.MessageData[0] as List<OperatingResultsStruct>;
                        if (results.Count > 0)
                        {
                            OperatingResultsStruct opResult = results[0];
                            if (opResult.OperationResult.IsFailed())
                            {
                                UiMessageBox.ShowDialog(Services.GetText(opResult.OperationResult));
                                return;
                            }

                        }
                    }
                    else if (msgRnd.Head.ErrorCode.IsFailed())
                    {
                        UiMessageBox.ShowDialog(Services.GetText(msgRnd.Head.ErrorCode));
                        return;
                    }
                }, true, new Action(() => { }));
            }));
        }

        void AddAreaMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (m_FocusNode == null)
                return;
            UiServerTcpCommunication communication = m_FocusNode.GetMainCommunicator<UiServerTcpCommunication>();
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                Object tag = menuItem.Tag;
            }
        }
        /// <summary>
        /// Puts a device point into the area that treeNode represents. It queries the full point
        /// from treeNode's server, sets AreaIDs to a set holding only that area's id (which
        /// replaces any earlier areas), and writes it back in a second sequence.
        /// </summary>
        void MoveDevicePointToAreaBatch(UiTreeDataNode treeNode, UiServerTcpCommunication communication, UiDevicePoint dropDevicePoint)
        {
            //add message
            List<UiMessageBag> msgsAdd = new List<UiMessageBag>();
            if (dropDevicePoint != null)
            {
                UiMessageBag mbRequeset = new UiMessageBag(
                UiMessageCmdID.ReqQueryObject,
                treeNode.ObjectInfo.ServerNO);
                mbRequeset.MessageData = new List<Object>();
                mbRequeset.MessageData.Add(UiObjectSaveMode.AllSaveMode);
                mbRequeset.MessageData.Add(new List<UiObjectIdentity>() { 
                new UiObjectIdentity(dropDevicePoint.ObjectClassId, dropDevicePoint.Id)
            });
                msgsAdd.Add(mbRequeset);
            }
            List<UiMessageBag> msgListEx = new List<UiMessageBag>();

            communication.SendMessageBagInSequence(msgsAdd,
                (comm, rndMsg, rstMsg) =>
                {
                    // The guard requires at least two data items because the object list sits at
                    // index 1.
                    if (rndMsg != null && rndMsg.MessageData.Count > 1)
                    {
                        List<UiNameObject> retUiObject = rndMsg.MessageData[1] as List<UiNameObject>;
                    if (retUiObject != null && retUiObject.Count > 0)
                    {
                        // A direct cast is used, so a reply object that is not a UiDevicePoint
                        // throws InvalidCastException here.
                        UiDevicePoint retPoint = (UiDevicePoint)retUiObject[0];

                        //设备点区域ID
                        retPoint.AreaIDs = new HashSet<int>() { treeNode.ObjectInfo.Id };

                        // The write request is addressed with the focused node's server number,
                        // while the query above used treeNode's.
                        UiMessageBag msg_0x000D = new UiMessageBag(
                          UiMessageCmdID.ReqWriteObject,
                          ((TreeDataViewNode)m_FocusNode).DataNode.ObjectInfo.ServerNO);
                        msg_0x000D.MessageData.Add(new List<UiNameObject>() { retPoint });
                        msgListEx.Add(msg_0x000D);
                    }
                }
            }, true,
            new Action(() =>
            {
                //save to database
                    communication.SendMessageBagInSequence(msgListEx, (comm1, msgRnd1, requestMsg) =>
                {
                    // Result handling is the same as in ClearDevicePointFromAreaBatch: the first
                    // operation result or, when there is no data, the header error code decides
                    // whether a dialog is shown.
                    if (msgRnd1.MessageData.Count > 0)
                    {
                        List<OperatingResultsStruct> results = msgRnd1.MessageData[0] as List<OperatingResultsStruct>;
                        if (results.Count > 0)
                        {
                            OperatingResultsStruct opResult = results[0];
                            if (opResult.OperationResult.IsFailed())
                            {
                                UiMessageBox.ShowDialog(Services.GetText(opResult.OperationResult));
                                return;
                            }

                        }
                    }
                    else if (msgRnd1.Head.ErrorCode.IsFailed())
                    {
                        UiMessageBox.ShowDialog(Services.GetText(msgRnd1.Head.ErrorCode));
                        return;
                    }
                });
                }));
        }
        /// <summary>
        /// Builds the dictionary key from the class enum name, then the id with no separator, then
        /// ";" and the server number text. For example, class Area with id 12 gives a key that
        /// starts with "Area12;", followed by the ServerNO string.
        /// </summary>
        private string MakeKey(UiClassID uiClassID, int nID, UiServerNO ServerNO)
        {
            string strKey = string.Empty;
            strKey = uiClassID.ToString() + nID + ";" + ServerNO.ToString();
            return strKey;
        }

        #region Properties
        /// <summary>
        /// Set together with m_FocusNode in FocItem.
        /// </summary>
        public UiTreeNode AreaNode { get; set; }
        /// <summary>
        /// The focused tree node. Most of the code casts it to TreeDataViewNode to reach its
        /// DataNode.
        /// </summary>
        private UiTreeNode m_FocusNode;
        /// <summary>
        /// The grid's ItemsSource, so each Add, RemoveAt or index assignment updates the grid
        /// through collection-change notifications.
        /// </summary>
        private ObservableCollection<AreaNameObjectData> m_NameObject = new ObservableCollection<AreaNameObjectData>();
        /// <summary>
        /// Maps a MakeKey string to a copy of the row. AreaNameObjectData is a struct, and IndexOf
        /// finds rows by value equality, so this copy must stay equal to the row in m_NameObject.
        /// The update case replaces both for that reason.
        /// </summary>
        private Dictionary<string, AreaNameObjectData> m_DicAreaChild = new Dictionary<string, AreaNameObjectData>();
        /// <summary>
        /// Gives callers access to the grid defined in XAML.
        /// </summary>
        public UiDataGridView AreaDataGrid
        {
            get { return this.areaDataGrid; }
        }
        #endregion
        #region event
        /// <summary>
        /// Each button handler below forwards its click unchanged, with the original sender, to its
        /// event, and does nothing when the event has no subscribers.
        /// </summary>
        public event RoutedEventHandler EditChild;
        private void btnEditChild_Click(object sender, RoutedEventArgs e)
        {
            if (EditChild != null) EditChild(sender, e);
        }
        public event RoutedEventHandler DeleteChild;

        private void btnDetelecChild_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteChild != null) DeleteChild(sender, e);
        }

        public event RoutedEventHandler SettingArea;
        private void btnSettingArea_Click(object sender, RoutedEventArgs e)
        {
            if (SettingArea != null) SettingArea(sender, e);
        }
        #endregion
        /// <summary>
        /// A value type, so a row is changed by copying it, editing the copy and storing it back in
        /// both collections, as the update case does.
        /// </summary>
        public struct AreaNameObjectData
        {
            public string ChildClass { get; set; }
            public string ChildName { get; set; }
            public string ChildPath { get; set; }
            /// <summary>
            /// The object's Id as text.
            /// </summary>
            public string ObejctId { get; set; }
            public string ObjectDescription { get; set; }
            /// <summary>
            /// The display object that ItemDisplayerBuilder creates from ObjectData.
            /// </summary>
            public ItemDisplayer UiNameObject { get; set; }
            /// <summary>
            /// The server object behind the row. The right-click handler reads it to find the
            /// clicked device point.
            /// </summary>
            public UiNameObject ObjectData { get; set; }

        }

        /// <summary>
        /// Sends commands 0xf001 through 0xf005 to one handler and ignores all other commands. Any
        /// exception raised while handling a message is caught here and discarded.
        /// </summary>
        public override void EditData(UiMessageBag message)
        {
            if (message == null)
                return;
            try
            {
                switch (message.CmdID)
                {
                    case 0xf001:
                    case 0xf002:
                    case 0xf003:
                    case 0xf004:
                    case 0xf005:
                        messsagef001_f004(message);
                        break;
                }
            }
            catch
            {
            }
        }

        private void messsagef007(UiMessageBag message)
        {
            if (message != null && message.MessageData.Count == 2)
            {
            }
        }

        /// <summary>
        /// Acts only when the focused node is an Area. The add and remove cases act only when the
        /// message's parent identity equals that area.
        /// </summary>
        private void messsagef001_f004(UiMessageBag message)
        {
            if (m_FocusNode != null && m_FocusNode.TreeView != null)
            {
                if (((TreeDataViewNode)m_FocusNode).DataNode.ObjectInfo.ObjectClassId == UiClassID.Area)
                {
                    UiTreeDataNode focusNode = ((TreeDataViewNode)m_FocusNode).DataNode;
                    UiObjectIdentity? objIdentityAdd = null;//add
                    if (m_NameObject != null)
                    {
                        // While the dictionary holds no keys, the list is cleared. This removes
                        // the placeholder row that the constructor added.
                        if (m_DicAreaChild.Count == 0)
                        {
                            m_NameObject.Clear();
                        }
                    }
                    if (focusNode == null)
                        return;
                    switch (message.CmdID)
                    {
                        case 0xf001://add
                            // MessageData[0] is the parent's identity. If it is not a
                            // UiObjectIdentity, the `as` yields null, .Value throws, and EditData
                            // swallows the exception.
                            objIdentityAdd = message.MessageData[0] as UiObjectIdentity?;
                            if (focusNode.ObjectInfo.ObjectClassId == objIdentityAdd.Value.ClassId &&
                            focusNode.ObjectInfo.Id == objIdentityAdd.Value.Id)
                            {
                                if (message.MessageData.Count < 2)
                                {
                                    return;
                                }
                                // MessageData[1] is the new child, read only after the count check
                                // above.
                                UiNameObject retUiObject = message.MessageData[1] as UiNameObject;
                                AreaNameObjectData nameObject = new AreaNameObjectData();
                                if (focusNode.ObjectInfo.ObjectClassId == UiClassID.Area)
                                {
                                }
                                else
                                {
                                    return;
                                }
                                {
                                    nameObject.ChildClass = Services.GetText(retUiObject.ObjectClassId);
                                    nameObject.ChildName = retUiObject.FullName;
                                    // The path is the area's NameObjectPath joined to the child's
                                    // name with "/". For example, "Site/AreaA" and "Pump1" give
                                    // "Site/AreaA/Pump1".
                                    nameObject.ChildPath = focusNode.NameObjectPath + "/" + retUiObject.FullName;
                                    nameObject.ObjectDescription = retUiObject.Description;
                                    nameObject.ObejctId = retUiObject.Id.ToString();
                                    nameObject.UiNameObject = ItemDisplayerBuilder.CreateItemDisplayer(retUiObject, false);
                                    nameObject.ObjectData = retUiObject;
                                    if (focusNode.ObjectInfo.ObjectClassId == UiClassID.Area)
                                    {
                                        m_NameObject.Add(nameObject);
                                        
                                        int IDX = m_NameObject.IndexOf(nameObject);
                                        m_DicAreaChild.Add(MakeKey(retUiObject.ObjectClassId, retUiObject.Id, retUiObject.ServerNO),
                                        nameObject);
                                    }
                                    return;
                                }
                            }
                            break;
                        // For a remove, MessageData[1] is the child's identity. Its key is built
                        // with the focused node's ServerNO.
                        case 0xf002://remove
                            objIdentityAdd = message.MessageData[0] as UiObjectIdentity?;
                            if (focusNode.ObjectInfo.ObjectClassId == objIdentityAdd.Value.ClassId &&
                                focusNode.ObjectInfo.Id == objIdentityAdd.Value.Id)
                            {
                                UiObjectIdentity objid = (UiObjectIdentity)message.MessageData[1];

                                string strKey = MakeKey(objid.ClassId, objid.Id, focusNode.ServerNO);
                                if (m_DicAreaChild.ContainsKey(strKey))
                                {
                                    AreaNameObjectData objda = m_DicAreaChild[strKey];
                                    int nIndex = m_NameObject.IndexOf(objda);
                                    m_NameObject.RemoveAt(nIndex);
                                    m_DicAreaChild.Remove(strKey);
                                }
                                return;
                            }
                            break;
                        // For these two commands MessageData[0] identifies the child directly,
                        // with no parent check. If the row is no longer in the list, both
                        // collections are left as they are.
                        case 0xf003:
                        case 0xf005:
                            {
                                UiObjectIdentity objid = (UiObjectIdentity)message.MessageData[0];

                                string strKey = MakeKey(objid.ClassId, objid.Id, focusNode.ServerNO);
                                if (m_DicAreaChild.ContainsKey(strKey))
                                {
                                    AreaNameObjectData objda = m_DicAreaChild[strKey];
                                    int nIndex = m_NameObject.IndexOf(objda);
                                    if (nIndex < 0)
                                        return;
                                    m_NameObject.RemoveAt(nIndex);
                                    m_DicAreaChild.Remove(strKey);
                                }
                                return;
                            }
                        // For an update, MessageData[2] is the changed object. Its tree node is
                        // looked up so that the row is refreshed only when the node's parent is
                        // the focused area.
                        case 0xf004://update
                            if (message.MessageData.Count < 3)
                                return;
                            if (message.MessageData[2] == null)
                                return;
                            UiNameObject retUiUpdateObject = (UiNameObject)message.MessageData[2];
                            UiTreeDataNode uiNodeObject = ((TreeDataView)m_FocusNode.TreeView).TreeData.GetNode(((TreeDataViewNode)m_FocusNode).DataNode.TopLevelServerNodeID, retUiUpdateObject.ObjectClassId,
                                retUiUpdateObject.Id);
                            if (uiNodeObject == null)
                                return;
                            if (focusNode.ObjectInfo.ObjectClassId == uiNodeObject.ParentNode.ObjectInfo.ObjectClassId &&
                                focusNode.ObjectInfo.Id == uiNodeObject.ParentNode.ObjectInfo.Id)
                            {
                                string strKey = MakeKey(retUiUpdateObject.ObjectClassId, retUiUpdateObject.Id, focusNode.ServerNO);
                                if (m_DicAreaChild.ContainsKey(strKey))
                                {
                                    AreaNameObjectData objda = m_DicAreaChild[strKey];
                                    int nIndex = m_NameObject.IndexOf(objda);
                                    if (nIndex < 0)
                                        return;
                                    // Copies the struct row, fills in the new values and writes it
                                    // back at the same index. The write raises a Replace
                                    // notification that refreshes the grid row.
                                    AreaNameObjectData nameObject = m_NameObject[nIndex];
                                    nameObject.ChildClass = Services.GetText(retUiUpdateObject.ObjectClassId);
                                    nameObject.ChildName = retUiUpdateObject.FullName;
                                    // The update builds the path from FullPath, while the add case
                                    // uses NameObjectPath.
                                    nameObject.ChildPath = focusNode.FullPath + "/" + retUiUpdateObject.FullName;
                                    nameObject.ObejctId = retUiUpdateObject.Id.ToString();
                                    nameObject.UiNameObject = ItemDisplayerBuilder.CreateItemDisplayer(retUiUpdateObject, false);
                                    nameObject.ObjectData = retUiUpdateObject;
                                    m_NameObject[nIndex] = nameObject;
                                    // The dictionary entry is replaced with the new value so later
                                    // IndexOf lookups match the row now in the list.
                                    m_DicAreaChild.Remove(strKey);
                                    m_DicAreaChild.Add(strKey, nameObject);
                                }
                            }
                            break;
                    }
                }
            }
        }
       
        private void message2f001(UiMessageBag message)
        {
            if (m_FocusNode != null)
            {
                if (((TreeDataViewNode)m_FocusNode).DataNode.ObjectInfo.ObjectClassId == UiClassID.Area)
                {
                    if (message.CmdID == 0x2f001)
                    {
                        if (message.MessageData.Count < 3)
                        {
                            return;
                        }
                    }
                }
            }
        }
        public UiTreeNode FocusNode
        {
            get
            {
                return m_FocusNode;
            }
        }
        /// <summary>
        /// A null node is ignored and the previous focus stays. Otherwise the node is stored and
        /// the child table is reloaded from the server.
        /// </summary>
        public override void FocItem(UiTreeNode treeNode)
        {
            if (treeNode == null)
                return;
            m_FocusNode = treeNode;
            this.AreaNode = treeNode;
            changeAreaChildTable(treeNode);
        }

        private void getAreaChildTable(UiTreeNode focuNode)
        {
            ((TreeDataViewNode)focuNode).DataNode.ForEachChildren(foreachTreeDataNode);

        }

        private void foreachTreeDataNode(UiTreeDataNode dataNode)
        {
        }


        private void changeAreaChildTable(UiTreeNode focuNode)
        {
            // Both collections are cleared before the query. This removes old rows, including the
            // placeholder, and the reply callback adds the new rows later.
            m_NameObject.Clear();
            m_DicAreaChild.Clear();
            if (focuNode != null)
            {
                getAreaChildTable(focuNode);

                // Asks for the objects associated with the area id in AllSaveMode. The reply is
                // expected as an int followed by a List<UiNameObject>.
                UiMessageBag message = new UiMessageBag(UiMessageCmdID.ReqQueryObjectCuseAssociation, ((TreeDataViewNode)focuNode).DataNode.ObjectInfo.ServerNO);
                message.MessageData.Add(((TreeDataViewNode)focuNode).DataNode.ObjectInfo.Id);
                message.MessageData.Add(UiObjectSaveMode.AllSaveMode);

                UiServerTcpCommunication mainCommunicator = focuNode.GetMainCommunicator<UiServerTcpCommunication>();
                mainCommunicator.SendMessageBag(message, (tcpCom, msgResponse, msgRequest) =>
                {
                    // Replies that do not hold exactly two data items are ignored, and the grid
                    // stays empty.
                    if (msgResponse != null && msgResponse.MessageData.Count == 2)
                    {
                        int nResID = (int)msgResponse.MessageData[0];
                        List<UiNameObject> retUiObjects = msgResponse.MessageData[1] as List<UiNameObject>;
                        if (retUiObjects != null)
                        {
                            foreach (UiNameObject devPoint in retUiObjects)
                            {
                                if (devPoint != null)
                                {
                                    AreaNameObjectData nameObject = new AreaNameObjectData();
                                    nameObject.ChildClass = Services.GetText(devPoint.ObjectClassId);
                                    nameObject.ChildName = devPoint.FullName;
                                    nameObject.ObjectDescription = devPoint.Description;
                                    nameObject.ObejctId = devPoint.Id.ToString();
                                    nameObject.UiNameObject = ItemDisplayerBuilder.CreateItemDisplayer(devPoint, false);
                                    nameObject.ObjectData = devPoint;

                                    // Classes derived from NodeObject are treated as device
                                    // points, and their path comes from their parent device. Other
                                    // objects are looked up as devices by their own id. If no tree
                                    // node is found, ChildPath stays null.
                                    if (UiNameObject.IsDerivedFrom(devPoint.ObjectClassId, UiClassID.NodeObject))
                                    {
                                        UiDevicePoint objDevP = devPoint as UiDevicePoint;
                                        UiTreeDataNode devicePointNode = ((TreeDataViewNode)focuNode).DataNode.Tree.
                                            GetDeviceNode(((TreeDataViewNode)focuNode).DataNode.TopLevelServerNodeID, objDevP.ParentDeviceID);
                                        if (devicePointNode != null)
                                        {
                                            nameObject.ChildPath = devicePointNode.FullPath;
                                        }
                                        // A duplicate key is skipped, so the grid holds at most
                                        // one row per class, id and server.
                                        if (!m_DicAreaChild.ContainsKey(MakeKey(devPoint.ObjectClassId, devPoint.Id, devPoint.ServerNO)))
                                        {
                                            m_NameObject.Add(nameObject);
                                            m_DicAreaChild.Add(MakeKey(devPoint.ObjectClassId, devPoint.Id, devPoint.ServerNO),
                                                nameObject);
                                        }
                                    }
                                    else
                                    {
                                        // The object's own id is used as the device id in the tree
                                        // lookup.
                                        UiNameObject objDev = devPoint;
                                        UiTreeDataNode devicePointNode = ((TreeDataViewNode)focuNode).DataNode.Tree.
                                            GetDeviceNode(((TreeDataViewNode)focuNode).DataNode.TopLevelServerNodeID, objDev.Id);
                                        if (devicePointNode != null)
                                        {
                                            nameObject.ChildPath = devicePointNode.FullPath;
                                        }
                                        // The duplicate-key check matches the device-point branch,
                                        // so both branches keep the list and the dictionary in
                                        // step.
                                        if (!m_DicAreaChild.ContainsKey(MakeKey(devPoint.ObjectClassId, devPoint.Id, devPoint.ServerNO)))
                                        {
                                            m_NameObject.Add(nameObject);
                                            m_DicAreaChild.Add(MakeKey(devPoint.ObjectClassId, devPoint.Id, devPoint.ServerNO),
                                                nameObject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                );
            }
        }

    }
}

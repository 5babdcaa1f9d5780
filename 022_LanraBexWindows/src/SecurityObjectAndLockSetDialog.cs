/*
 * Creates or edits a privilege set for either an operation object or a security lock, depending on
 * which constructor is used. On load it asks the server for the SecurityType table, collects every
 * reply chunk into one cached DataTable, and builds a two-level tree model: class nodes with
 * operation children, whose check states come from the edited object's PrivilegeSet. Each
 * privilege is keyed as a ulong with the class ID in the upper 32 bits and the operation ID in the
 * lower 32. OK gathers the checked children into such a set and sends it as either an access
 * request or a modify request, and only a success reply closes the dialog with OK. Export and
 * import write and read the same check states as XML, and reset rebuilds the tree from the cached
 * table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Xml;

using System.Linq;
using System.Xml.Linq;
using System.IO;
using Microsoft.Win32;
using System.Collections.ObjectModel;

using System.Data;

namespace LanraBex.Windows
{
    using WelneTro.UiObject;
    using WelneTro.UiMessage;
    using WelneTro.Common;
    using WelneTro.Services;
    using WelneTro.MessageCommonStruct;
    using WelneTro.Utility.MultiLanguage;
    using LanraBex.Windows.SystemDialogControl;
    /// <summary>
    /// 编辑安全对象、安全锁弹出窗体
    /// </summary>
    public partial class SecurityObjectAndLockSetDialog : BasePopupDialog
    {
        /// <summary>
        /// 权限总表数据集
        /// </summary>
        DataTable m_dtPrivilegeBase = new DataTable();
        /// <summary>
        /// Tree model shown by m_securityBaseControl: built by InitSecurityTypeUI, replaced
        /// wholesale by ResetSecurityAndLockUI, and read by the save, export and import paths,
        /// which all index it in the same order as the rows of m_dtPrivilegeBase.
        /// </summary>
        SecurityBaseModel m_securityBaseModel = new SecurityBaseModel();

        /// <summary>
        /// Together with m_isSecurityLock this picks one of four save paths in SavePrivilegeBase;
        /// it is true only when a modify constructor was used.
        /// </summary>
        bool m_isModify; // 是否为修改操作
        bool m_isSecurityLock;// 是否为安全锁
        /// <summary>
        /// Target server number placed in the header of every request this dialog sends.
        /// </summary>
        UiServerNO m_ServerNo = UiServerNO.Empty;
        /// <summary>
        /// In modify mode exactly one of these two is set by the constructor; in add mode both
        /// start null and the save path creates the needed one. After a successful save the field
        /// holds the object the server returned.
        /// </summary>
        UiPrivilegeObject m_privilegeObject;// 需要修改的操作对象
        UiPrivilegeLock m_privilegeLock; // 需要修改的安全锁对象
        /// <summary>
        /// When null, no request is sent: the tree never loads and OK saves nothing.
        /// </summary>
        UiServerTcpCommunication m_communication;//与服务器的通信模块
        /// <summary>
        /// Keys read from SpecialPrivilegeObject rows for the edited object's class, encoded the
        /// same way as PrivilegeSet keys; only ResetSecurityAndLockUI reads them.
        /// </summary>
        HashSet<ulong> m_specialPrivilege = new HashSet<ulong>();

        /// <summary>
        /// 权限按钮枚举
        /// </summary>
        private enum AuthorityPointType
        {
            // 浏览
            VIEW,
            //添加
            NEW,
            //删除
            DELETE,
            //修改
            EDIT
        }

        #region < 构造函数 >
        /// <summary>
        /// 构造函数-添加安全锁使用
        /// </summary>
        public SecurityObjectAndLockSetDialog(bool isSecurityLock,
            UiServerTcpCommunication communication, UiServerNO topServerNo)
        {
            this.InitializeComponent();

            // The flag alone chooses lock or operation object here; m_isModify stays false, so
            // InitUI skips the name fields and every check starts false.
            this.m_isSecurityLock = isSecurityLock;
            this.m_communication = communication;
            this.m_ServerNo = topServerNo;

            // All loading is deferred to Loaded, so the controls from InitializeComponent exist
            // before the tree and header are filled.
            this.Loaded += new RoutedEventHandler(this.SecurityObjectAndLockManager_Loaded);
        }

        /// <summary>
        /// 构造函数-修改操作对象使用
        /// </summary>
        public SecurityObjectAndLockSetDialog(UiPrivilegeObject PrivilegeObject,
            UiServerTcpCommunication communication, UiServerNO serverId)
        {
            this.InitializeComponent();

            // The object must not be null: InitUI, InitSecurityTypeUI and GetSpecialPrivilege read
            // its members directly in this mode.
            this.m_isSecurityLock = false;
            this.m_isModify = true;
            this.m_privilegeObject = PrivilegeObject;
            this.m_ServerNo = serverId;
            this.m_communication = communication;

            this.Loaded += new RoutedEventHandler(this.SecurityObjectAndLockManager_Loaded);
        }

        /// <summary>
        /// 构造函数-修改安全锁使用
        /// </summary>
        public SecurityObjectAndLockSetDialog(UiPrivilegeLock PrivilegeLock,
            UiServerTcpCommunication communication, UiServerNO serverId)
        {
            this.InitializeComponent();

            // The lock must not be null, since its FullName and PrivilegeSet are read as soon as
            // the dialog loads.
            this.m_isSecurityLock = true;
            this.m_isModify = true;
            this.m_privilegeLock = PrivilegeLock;
            this.m_ServerNo = serverId;
            this.m_communication = communication;

            this.Loaded += new RoutedEventHandler(this.SecurityObjectAndLockManager_Loaded);
        }
        #endregion

        #region < 属性 >
        /// <summary>
        /// 操作对象。
        /// </summary>
        public UiPrivilegeObject PrivilegeObject
        {
            // Null after an add-mode dialog that never saved successfully; after a successful save
            // it is the copy taken from the server reply, not necessarily the instance passed in.
            get { return this.m_privilegeObject; }
        }

        /// <summary>
        /// 安全锁对象。
        /// </summary>
        public UiPrivilegeLock PrivilegeLock
        {
            // Same rule as PrivilegeObject: after a successful save it is the lock taken from the
            // server reply.
            get { return this.m_privilegeLock; }
        }

        #endregion

        #region < 页面初始化 >
        /// <summary>
        /// 页面加载完毕之后加载权限
        /// </summary>
        private void SecurityObjectAndLockManager_Loaded(object sender, RoutedEventArgs e)
        {
            // InitUI runs first and fills the name box from the edited object; InitGetData then
            // starts the table request, and its reply handler builds the tree.
            this.InitUI();
            this.InitGetData();

            //获取特殊权限
            if (!this.m_isSecurityLock && this.m_isModify == true)
            {
                // The special set feeds only the reset button, which InitUI shows only for edited
                // operation objects, so lock and add modes skip this request.
                this.GetSpecialPrivilege();
            }
        }
        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitUI()
        {
            // Only the header text differs for locks; the operation-object header comes from the
            // window's own markup.
            if (this.m_isSecurityLock == true)
            {
                this.Header = MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.SecurityLockManage", this);
            }
            //只有修改状态才需要加载名称和权限类型
            if (this.m_isModify)
            {
                if (this.m_isSecurityLock == true)
                {
                    this.txtPrivilegeGroupName.Text = this.m_privilegeLock.FullName;
                }
                else
                {
                    // For an operation object of any class other than ucidUserSercurity, the name
                    // becomes read-only and reset is offered; user security objects keep an
                    // editable name and no reset.
                    if (this.m_privilegeObject.ObjectClassId != UiClassID.ucidUserSercurity)
                    {
                        this.btnReset.Visibility = Visibility.Visible;
                        this.txtPrivilegeGroupName.IsEnabled = false;
                    }
                    this.txtPrivilegeGroupName.Text = this.m_privilegeObject.FullName;
                }
            }
        }

        /// <summary>
        /// 初始化获得权限对象数据
        /// </summary>
        private void InitGetData()
        {
            try
            {
                //和服务器通讯获取操作对象信息
                if (this.m_communication != null)
                {
                    // Requests the whole SecurityType table through the single-table request type.
                    // The tree builder starts a new class node whenever column 0 changes from the
                    // previous row, so rows of one class must arrive next to each other.
                    UiMessageBag reqMsg = new UiMessageBag(
                        (uint)RequestType.eRequestUiObject_GetSingleTable,
                        this.m_ServerNo);
                    reqMsg.MessageData = new List<object>();
                    //按opcodeIndex, orderValue顺序排序
                    reqMsg.MessageData.Add("select * from SecurityType order by OpcodeIndex,OrderVaue");
                    this.m_communication.SendMessageBag(
                         reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                         {
                             if (rndMsg.Head.ErrorCode == ResponseError.eNoError)
                             {
                                 DataTable dt = new DataTable();
                                 //ReturnTable
                                 dt = (DataTable)rndMsg.MessageData[3];

                                 //将权限及权限描述放进DataTable
                                 if (this.m_dtPrivilegeBase.Columns.Count == 0)
                                 {
                                     // The schema is copied from the first chunk only; later
                                     // chunks append into it, so the cache gathers a multi-part
                                     // reply into one table.
                                     this.m_dtPrivilegeBase = dt.Clone();
                                 }

                                 for (int loc = 0; loc < dt.Rows.Count; loc++)
                                 {
                                     // Values are copied into a fresh array because a DataRow that
                                     // belongs to one table cannot be added to another.
                                     object[] o = new object[dt.Columns.Count];
                                     for (int i = 0; i < dt.Columns.Count; i++)
                                     {
                                         o[i] = dt.Rows[loc][i];
                                     }
                                     this.m_dtPrivilegeBase.Rows.Add(o);
                                 }

                                 // Only the last chunk, the one with no follow message, builds the
                                 // UI, so the tree is built once over all cached rows.
                                 if (rndMsg.Head.HasFollowMsg == false)
                                 {
                                    this.InitSecurityTypeUI();
                                 }
                             }
                         });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 初始化权限对象界面
        /// </summary>
        private void InitSecurityTypeUI()
        {
            try
            {
                // Starting at -1 makes the first row open a new class node unless its column 0
                // value is itself -1.
                int securityClassID = -1;

                // 设置树型控件列
                this.m_securityBaseControl.AddColumn(MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.SecurityColumnHeader", this), 200, 0, this.m_isSecurityLock);
                this.m_securityBaseControl.AddTextBlockColumn(MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.DesColumnHeader", this), 400);

                Purview securityClass = null;
                Purview security = null;

                // Number of checked children in the current class node; it decides whether the
                // parent starts checked.
                int pSCount = 0;

                for (int i = 0; i < this.m_dtPrivilegeBase.Rows.Count; i++)
                {
                    // Column 6 holds the description shown for both the class node and the
                    // operation row built from it.
                    string des = this.m_dtPrivilegeBase.Rows[i][6].ToString().Trim();

                    // Example: rows with column 0 values 1, 1, 2. Row 0 opens class 1 with its
                    // first child, row 1 adds a second child to class 1, and row 2 closes class 1
                    // and opens class 2. Closing class 1 checks the parent if both children were
                    // checked.
                    if (int.Parse(this.m_dtPrivilegeBase.Rows[i][0].ToString()) != securityClassID)
                    {
                        //如果此父权限的子权限全部为选中状态，则将此父权限也设为选中状态
                        if (securityClass != null)
                        {
                            // A parent starts checked only when every child is checked; the count
                            // equals the child count only in that case. A class always has at
                            // least one child, because the row that opens it also adds a child.
                            if (securityClass.PurviewList.Count == pSCount)
                            {
                                securityClass.PurviewValueList[0].Value = true;
                            }
                        }

                        //子权限统计清零
                        pSCount = 0;

                        securityClassID = int.Parse(this.m_dtPrivilegeBase.Rows[i][0].ToString());

                        //父权限
                        securityClass = new Purview();
                        securityClass.PurviewName = this.m_dtPrivilegeBase.Rows[i][1].ToString();
                        // The class node takes its name from column 1 and its class ID and
                        // operation ID from columns 2 and 3 of the first row in its group.
                        securityClass.PrivilegeClassID = int.Parse(this.m_dtPrivilegeBase.Rows[i][2].ToString()); 
                        securityClass.PVID = int.Parse(this.m_dtPrivilegeBase.Rows[i][3].ToString());
                        ObservableCollection<PurviewValueObject> purviewClassList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject purviewClassValue = new PurviewValueObject() { Owner = securityClass, Index = 0, Value = false, Description = des };
                        purviewClassList.Add(purviewClassValue);
                        securityClass.PurviewValueList = purviewClassList;
                        this.m_securityBaseModel.PurviewList.Add(securityClass);
                        //父权限结束


                        //特殊权限与第一个权限放一块
                        security = new Purview();
                        // The row that opens a class is also that class's first operation, so it
                        // becomes a child too and no row is dropped.
                        security.PurviewName = this.m_dtPrivilegeBase.Rows[i][4].ToString();

                        security.PrivilegeClassID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][2]);
                        security.PVID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][3]);

                        ObservableCollection<PurviewValueObject> privilegeList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject privilege = new PurviewValueObject();
                        privilege.Owner = security;
                        privilege.Index = 0;
                        privilege.Description = des.Trim();
                        if (this.m_isModify)
                        {
                            // 权限编码
                            ulong pvId = ((ulong)security.PrivilegeClassID << 32) + (uint)security.PVID;

                            if (this.m_isSecurityLock)
                            {
                                // A lock in modify mode takes its initial checks from the lock's
                                // own set; an operation object uses its set in the else branch.
                                privilege.Value = this.m_privilegeLock.PrivilegeSet.Contains(pvId);
                            }
                            else
                            {
                                privilege.Value = this.m_privilegeObject.PrivilegeSet.Contains(pvId);
                            }
                        }
                        else
                        {
                            privilege.Value = false;
                        }

                        privilegeList.Add(privilege);
                        security.PurviewValueList = privilegeList;
                        security.ParentPurview = securityClass;

                        // Only checked children count toward the all-checked test for the parent.
                        if (privilege.Value == true)
                        {
                            pSCount++;
                        }

                        securityClass.PurviewList.Add(security);
                    }
                    else
                    {
                        // Any further row of the same class becomes another child of
                        // securityClass, which the previous branch has already set.
                        security = new Purview();
                        security.PurviewName = this.m_dtPrivilegeBase.Rows[i][4].ToString();

                        security.PrivilegeClassID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][2]);
                        security.PVID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][3]);

                        ObservableCollection<PurviewValueObject> privilegeList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject privilege = new PurviewValueObject();
                        privilege.Owner = security;
                        privilege.Index = 0;
                        privilege.Description = des;
                        if (this.m_isModify)
                        {
                            // 权限编码
                            ulong pvId = ((ulong)security.PrivilegeClassID << 32) + (uint)security.PVID;

                            if (this.m_isSecurityLock)
                            {
                                privilege.Value = this.m_privilegeLock.PrivilegeSet.Contains(pvId);
                            }
                            else
                            {
                                privilege.Value = this.m_privilegeObject.PrivilegeSet.Contains(pvId);
                            }
                        }
                        else
                        {
                            privilege.Value = false;
                        }

                        privilegeList.Add(privilege);
                        security.PurviewValueList = privilegeList;

                        if (privilege.Value == true)
                        {
                            pSCount++;
                        }

                        securityClass.PurviewList.Add(security);
                        security.ParentPurview = securityClass;
                    }
                }

                // The loop closes a class only when the next class starts, so the last class gets
                // its parent check here.
                if (securityClass != null)
                {
                    if (securityClass.PurviewList.Count == pSCount)
                    {
                        securityClass.PurviewValueList[0].Value = true;
                    }
                }

                // Assigning the model shows the tree. If parsing throws part way, the catch skips
                // this assignment and the tree stays without a model, but icons are still set on
                // the class nodes already built.
                this.m_securityBaseControl._tree.Model = this.m_securityBaseModel;
            }
            catch (Exception)
            {
            }
            //加载操作权限图标
            LoadSecurityIcon();
        }

        /// <summary>
        /// 加载权限图标
        /// </summary>
        private void LoadSecurityIcon()
        {
            try
            {
                Image imagelImage;
                // Only top-level class nodes get an icon, looked up by their class ID at 15 by 15
                // pixels. An exception stops the icons for the remaining nodes.
                foreach (Purview item in this.m_securityBaseModel.PurviewList)
                {
                    imagelImage = new Image();

                    imagelImage.Source = TreeIconsConfigService.GetBitMapImage(item.PrivilegeClassID,
                        UiNameObjectStatusIndex.eNormal, TreeIconInfo.IconSize.Middle);
                    imagelImage.Width = 15;
                    imagelImage.Height = 15;
                    item.Icon = imagelImage;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取特殊权限
        /// </summary>
        private void GetSpecialPrivilege()
        {
            //和服务器通讯获取操作对象信息
            if (this.m_communication != null)
            {
                UiMessageBag reqMsg = new UiMessageBag(
                                     (uint)RequestType.eRequestUiObject_GetSingleTable,
                                     this.m_ServerNo);
                reqMsg.MessageData = new List<object>();
                // Filters special privileges by the edited object's class ID, so this is only
                // valid in modify mode for operation objects, which is the only case Loaded calls
                // it in.
                reqMsg.MessageData.Add(string.Format("select * from SpecialPrivilegeObject where nSpecialObjectClassID={0}",
                    (int)this.m_privilegeObject.ObjectClassId));
                this.m_communication.SendMessageBag(
                    reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode == ResponseError.eNoError)
                        {
                            DataTable dt = new DataTable();
                            //ReturnTable
                            dt = (DataTable)rndMsg.MessageData[3];

                            foreach (DataRow row in dt.Rows)
                            {
                                int priClassId = 0, priId = 0;
                                // Column 1 gives the class ID and column 2 the operation ID. Text
                                // that does not parse becomes 0 instead of throwing, and duplicate
                                // keys collapse in the HashSet.
                                int.TryParse(row[1].ToString(), out priClassId);
                                int.TryParse(row[2].ToString(), out priId);
                                
                                this.m_specialPrivilege.Add((((ulong)priClassId << 32) + (ulong)priId));
                            }

                        }
                    });
            }
        }

        #endregion

        #region < 保存操作对象及安全锁 >

        /// <summary>
        /// 保存操作对象
        /// </summary>
        private void SavePrivilegeBase()
        {
            try
            {
                // Modify mode sends a modify request for the existing object; add mode sends an
                // access request carrying a newly created object. Any exception during dispatch is
                // swallowed and the dialog stays open.
                if (this.m_isModify)
                {
                    if (this.m_isSecurityLock)
                    {
                        this.SaveMotifySecurityLock();
                    }
                    else
                    {
                        this.SaveMotifySecurityObject();
                    }
                }
                else
                {
                    if (this.m_isSecurityLock)
                    {
                        this.SaveAddedSecurityLock();
                    }
                    else
                    {
                        this.SaveAddedSecurityObject();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 保存添加的对象
        /// </summary>
        private void SaveAddedSecurityObject()
        {
            try
            {
                if (this.m_privilegeObject == null)
                {
                    // A new operation object is always created with class ucidUserSercurity and is
                    // reused if an earlier save attempt already created it.
                    this.m_privilegeObject = UiNameObject.CreateObject(UiClassID.ucidUserSercurity) as UiPrivilegeObject;
                }
                HashSet<ulong> privilegeSet = new HashSet<ulong>();

                // 权限编码
                ulong pvId;
                //循环遍历获得权限列表
                foreach (Purview pvC in m_securityBaseModel.PurviewList)
                {
                    // Only children are read: a class node's own check value never enters the set.
                    foreach (Purview pvP in pvC.PurviewList)
                    {
                        foreach (PurviewValueObject pvValueO in pvP.PurviewValueList)
                        {
                            if (pvValueO.Value == true)
                            {
                                // Owner is the child node, so the key uses the same class and
                                // operation IDs that decided the initial check state.
                                pvId = ((ulong)pvValueO.Owner.PrivilegeClassID << 32) + (uint)pvValueO.Owner.PVID;
                                privilegeSet.Add(pvId);
                            }
                        }
                    }
                }

                this.m_privilegeObject.PrivilegeSet = privilegeSet;
                // The set is assigned first because the server request sends the whole object,
                // including this set.
                this.SaveSecurityObjectToServer();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 保存添加的安全锁
        /// </summary>
        private void SaveAddedSecurityLock()
        {
            try
            {
                if (this.m_privilegeLock == null)
                {
                    this.m_privilegeLock = UiNameObject.CreateObject(UiClassID.ucidPrivilegeLock) as UiPrivilegeLock;
                }

                HashSet<ulong> privilegeSet = new HashSet<ulong>();
                // 权限编码
                ulong pvId;
                //循环遍历获得权限列表
                foreach (Purview pvC in this.m_securityBaseModel.PurviewList)
                {
                    foreach (Purview pvP in pvC.PurviewList)
                    {
                        foreach (PurviewValueObject pvValueO in pvP.PurviewValueList)
                        {
                            if (pvValueO.Value == true)
                            {
                                pvId = ((ulong)pvValueO.Owner.PrivilegeClassID << 32) + (uint)pvValueO.Owner.PVID;
                                privilegeSet.Add(pvId);
                            }
                        }
                    }
                }

                this.m_privilegeLock.PrivilegeSet = privilegeSet;
                this.SaveSecurityLockToServer();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 发送请求到服务器保存已修改或新增操作对象
        /// </summary>
        private void SaveSecurityObjectToServer()
        {
            // The name is copied from the text box before sending; btnOK_Click has already
            // rejected a blank name.
            this.m_privilegeObject.FullName = this.txtPrivilegeGroupName.Text;

            //和服务器通讯获取基础数据
            if (this.m_communication != null)
            {
                // The access request carries an empty identity followed by the object. A
                // successful reply returns the saved object at MessageData[1].
                UiMessageBag reqMsg = new UiMessageBag(
                    (uint)RequestType.eRequestAccess, this.m_ServerNo);

                reqMsg.MessageData = new List<object>();
                reqMsg.MessageData.Add(UiObjectIdentity.Empty);
                reqMsg.MessageData.Add(this.m_privilegeObject);

                this.m_communication.SendMessageBag(
                    reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode == ResponseError.eNoError)
                        {
                            // The server's copy replaces the local object. On an error reply the
                            // localized message is shown and the dialog stays open, so OK can be
                            // pressed again.
                            this.m_privilegeObject = rndMsg.MessageData[1] as UiPrivilegeObject;
                            this.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            string error = WelneTro.Utility.MultiLanguage.Services.Text.GetText(rndMsg.Head.ErrorCode);

                            UiMessageBox.ShowDialog(error);
                            return;
                        }
                    });


            }
        }

        /// <summary>
        /// 发送请求到服务器修改安全锁
        /// </summary>
        private void SaveSecurityLockToServer()
        {
            // Same flow as SaveSecurityObjectToServer, applied to the lock.
            this.m_privilegeLock.FullName = this.txtPrivilegeGroupName.Text;

            //和服务器通讯获取基础数据
            if (this.m_communication != null)
            {
                UiMessageBag reqMsg = new UiMessageBag(
                                    (uint)RequestType.eRequestAccess,
                                    this.m_ServerNo);

                reqMsg.MessageData = new List<object>();
                reqMsg.MessageData.Add(UiObjectIdentity.Empty);
                reqMsg.MessageData.Add(this.m_privilegeLock);

                this.m_communication.SendMessageBag(
                    reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode == ResponseError.eNoError)
                        {
                            // On success the returned lock replaces the local one, and the
                            // PrivilegeLock property exposes it.
                            this.m_privilegeLock = rndMsg.MessageData[1] as UiPrivilegeLock;
                            this.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            string error = WelneTro.Utility.MultiLanguage.Services.Text.GetText(rndMsg.Head.ErrorCode);

                            UiMessageBox.ShowDialog(error);
                            return;
                        }
                    });
            }
        }

        /// <summary>
        /// 获取权限集合
        /// </summary>
        private HashSet<ulong> GetPrivilegeSet()
        {
            try
            {
                // Same traversal as the add paths: checked children only, keyed as class ID << 32
                // plus operation ID.
                HashSet<ulong> ret = new HashSet<ulong>();
                // 权限编码
                ulong pvId;
                //循环遍历获得权限列表
                foreach (Purview pvC in this.m_securityBaseModel.PurviewList)
                {
                    foreach (Purview pvP in pvC.PurviewList)
                    {
                        foreach (PurviewValueObject pvValueO in pvP.PurviewValueList)
                        {
                            if (pvValueO.Value == true)
                            {
                                pvId = ((ulong)pvValueO.Owner.PrivilegeClassID << 32) + (uint)pvValueO.Owner.PVID;
                                ret.Add(pvId);
                            }
                        }
                    }
                }

                return ret;
            }
            catch
            {
                // On any exception the result is null, and the modify paths assign that null
                // directly as the PrivilegeSet.
                return null;
            }
        }

        /// <summary>
        /// 发送请求到服务器保存已修改操作对象
        /// </summary>
        private void SaveMotifySecurityObject()
        {

            // Guards the modify path; the modify constructor normally supplies the object, so this
            // skips saving only if null was passed in.
            if (this.m_privilegeObject != null)
            {
                this.m_privilegeObject.FullName = this.txtPrivilegeGroupName.Text;
                this.m_privilegeObject.PrivilegeSet = this.GetPrivilegeSet();

                //和服务器通讯获取操作对象信息
                if (this.m_communication != null)
                {
                    // The modify request takes a list of objects, here holding just the edited
                    // one.
                    UiMessageBag reqMsg = new UiMessageBag(
                        (uint)RequestType.eRequestUiObject_Modify, this.m_ServerNo);
                    reqMsg.MessageData = new List<object>();

                    List<UiNameObject> objectList = new List<UiNameObject>();
                    objectList.Add(this.m_privilegeObject);

                    reqMsg.MessageData.Add(objectList);

                    this.m_communication.SendMessageBag(
                        reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                        {
                            // If the reply has no data at all, nothing happens and the dialog
                            // stays open.
                            if (rndMsg.MessageData.Count > 0)
                            {
                                List<OperatingResultsStruct> resultList = rndMsg.MessageData[0]
                                    as List<OperatingResultsStruct>;
                                // For operation objects, a failed entry in the result list is shown
                                // as a message and keeps the dialog open. A successful entry closes
                                // the dialog, as does an empty list when the header reports no
                                // error.
                                if (resultList.Count > 0)
                                {
                                    // Only the first result is checked, because exactly one object
                                    // was sent.
                                    OperatingResultsStruct result = resultList[0];
                                    if (ResultCodeEnumJudgeHelper.IsFailed(result.OperationResult))
                                    {
                                        string resultStr = WelneTro.Utility.MultiLanguage.Services.Text.GetText(result.OperationResult);
                                        UiMessageBox.ShowDialog(resultStr);
                                        return;
                                    }
                                    this.DialogResult = DialogResult.OK;
                                }
                                else if (rndMsg.Head.ErrorCode == ResponseError.eNoError)
                                {
                                    this.DialogResult = DialogResult.OK;
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// 发送请求到服务器设定指定安全锁
        /// </summary>
        private void SaveMotifySecurityLock()
        {
            if (this.m_privilegeLock != null)
            {
                // Same flow as SaveMotifySecurityObject, applied to the lock.
                this.m_privilegeLock.FullName = this.txtPrivilegeGroupName.Text;
                this.m_privilegeLock.PrivilegeSet = GetPrivilegeSet();
                //和服务器通讯获取操作对象信息
                if (this.m_communication != null)
                {
                    UiMessageBag reqMsg = new UiMessageBag(
                        (uint)RequestType.eRequestUiObject_Modify, this.m_ServerNo);
                    reqMsg.MessageData = new List<object>();

                    List<UiNameObject> objectList = new List<UiNameObject>();
                    objectList.Add(this.m_privilegeLock);

                    reqMsg.MessageData.Add(objectList);

                    this.m_communication.SendMessageBag(
                        reqMsg, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                        {
                            if (rndMsg.MessageData.Count > 0)
                            {
                                List<OperatingResultsStruct> resultList = rndMsg.MessageData[0]
                                    as List<OperatingResultsStruct>;
                                if (resultList.Count > 0)
                                {
                                    OperatingResultsStruct result = resultList[0];
                                    // For locks, only failed result codes are shown. A successful
                                    // entry closes the dialog without a message.
                                    if (ResultCodeEnumJudgeHelper.IsFailed(result.OperationResult))
                                    {
                                        string resultStr = WelneTro.Utility.MultiLanguage.Services.Text.GetText(result.OperationResult);
                                        UiMessageBox.ShowDialog(resultStr);
                                        return;
                                    }
                                    this.DialogResult = DialogResult.OK;
                                }
                                else if (ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode))
                                {
                                    this.DialogResult = DialogResult.OK;
                                }
                            }
                        });
                }
            }
        }
        #endregion

        #region < 按钮事件 >
        /// <summary>
        /// 确认事件，验证数据并修改权限，返回Dialog结果
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only name shows a prompt and sends nothing.
            if (string.IsNullOrWhiteSpace(this.txtPrivilegeGroupName.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.InputName", this), MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.Tip", this));
                return;
            }
            // Saving only sends requests; the dialog closes later, from a reply callback, and only
            // on success.
            this.SavePrivilegeBase(); //保存操作对象
        }

        /// <summary>
        /// 取消修改直接返回
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The edited object may already have been changed by a failed save, since the save
            // paths assign FullName and PrivilegeSet before sending.
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion

        /// <summary>
        /// 重置安全锁事件
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reachable only when InitUI made the button visible, which happens only for edited
            // operation objects that are not ucidUserSercurity.
            this.ResetSecurityAndLockUI();
        }

        /// <summary>
        /// 导出权限为xml文件
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = " xml(*.xml)|*.xml";
            string fullName = string.Empty;
            // ShowDialog returns a nullable bool; cancel or close returns without writing.
            if (dlg.ShowDialog() == true)
            {
                fullName = dlg.FileName;
            }
            else
            {
                return;
            }
            if (fullName.Length < 1)
            {
                return;
            }

            ExportXmlFile(fullName);
        }

        /// <summary>
        /// 导出权限XML文件
        /// </summary>
        /// <param name="fileName"></param>
        private void ExportXmlFile(string fileName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // XmlDocument.Save writes the file in the encoding named by this declaration.
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "gb2312", null));
                XmlElement xmlRoot;
                xmlRoot = xmlDoc.CreateElement("", "root", "");
                // Import checks only that TYPE exists, not its value.
                xmlRoot.SetAttribute("TYPE", "0");
                //添加根节点
                xmlDoc.AppendChild(xmlRoot);

                // index stays 0 because each node holds one value. j is the class position,
                // starting at -1 so the first group makes it 0, and k is the child position within
                // that class.
                int index = 0;
                string ID = "-1";
                int j = -1, k = 0;
                for (int i = 0; i < this.m_dtPrivilegeBase.Rows.Count; i++)
                {
                    // This mirrors the tree builder's group change on column 0, so j and k walk
                    // the model in row order. For column 0 values 1, 1, 2 the rows map to (0,0),
                    // (0,1), (1,0).
                    if (ID != this.m_dtPrivilegeBase.Rows[i][0].ToString())
                    {
                        ID = this.m_dtPrivilegeBase.Rows[i][0].ToString();
                        j++;
                        k = 0;
                        //创建安全对象
                        XmlElement SecurityObject = xmlDoc.CreateElement("SecurityObject");
                        SecurityObject.SetAttribute("ObjectName", this.m_dtPrivilegeBase.Rows[i][1].ToString());
                        SecurityObject.SetAttribute("ObjectID", this.m_dtPrivilegeBase.Rows[i][2].ToString());
                        xmlRoot.AppendChild(SecurityObject);

                        XmlElement operate = xmlDoc.CreateElement("Operate");
                        operate.SetAttribute("OperateName", this.m_dtPrivilegeBase.Rows[i][4].ToString());
                        operate.SetAttribute("OperateID", this.m_dtPrivilegeBase.Rows[i][3].ToString());
                        // Value is nullable; only true exports as "1", and both false and null
                        // export as "0".
                        bool? bResult = this.m_securityBaseModel.PurviewList[j].PurviewList[k].PurviewValueList[index].Value;
                        string sResult = bResult == true ? "1" : "0";
                        operate.SetAttribute("Value", sResult);
                        SecurityObject.AppendChild(operate);
                    }
                    else
                    {
                        k++;
                        //安全操作
                        XmlElement SecurityObject = (XmlElement)(xmlRoot.SelectSingleNode(
                            string.Format("SecurityObject[@ObjectID='{0}']",
                            this.m_dtPrivilegeBase.Rows[i][2].ToString())));
                        if (SecurityObject != null)
                        {
                            XmlElement operate = xmlDoc.CreateElement("Operate");
                            operate.SetAttribute("OperateName", this.m_dtPrivilegeBase.Rows[i][4].ToString());
                            operate.SetAttribute("OperateID", this.m_dtPrivilegeBase.Rows[i][3].ToString());
                            string sResult = this.m_securityBaseModel.PurviewList[j].PurviewList[k].PurviewValueList[index].Value == true ? "1" : "0";
                            operate.SetAttribute("Value", sResult);
                            SecurityObject.AppendChild(operate);
                        }
                    }
                }

                // Any exception, such as an unwritable path, is swallowed with no message, so a
                // failed export looks the same as a successful one.
                xmlDoc.Save(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 导入权限XML文件
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            UiSaveFileDialog dlg = new UiSaveFileDialog();
            dlg.Filter = "xml(*.xml)|*.xml";

            string fileName = string.Empty;

            // The dialog reports through a callback; the file is read only on OK with a non-empty
            // name.
            dlg.ShowDialog(delegate(object senderX, UiWindowStateChangedEventArgs eX)
            {
                if (dlg.DialogResult == LanraBex.Windows.DialogResult.OK)
                {
                    fileName = dlg.FileName;
                    if (fileName != string.Empty)
                    {
                        this.ReadXMLFile(fileName);
                    }
                }
            }, false, false);
        }

        /// <summary>
        /// 读取XML文件并更新界面
        /// </summary>
        /// <param name="fileName"></param>
        private void ReadXMLFile(string fileName)
        {
            XDocument xdoc;
            int securityObjectClassID, securityID, Value;
            bool bRet = false;
            if (File.Exists(fileName))
            {
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // A file with a DTD throws and ends up in the invalid-file message; with a
                    // null resolver no external resources are fetched while parsing.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;

                    // The file is opened read-only and shared for reading, so other readers are
                    // not blocked.
                    using (FileStream ftWrite = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (XmlReader reader = XmlReader.Create(ftWrite, settings))
                        {
                            xdoc = XDocument.Load(reader);
                        }
                    }

                    XElement root;
                    root = xdoc.Root;
                    // The root must carry a TYPE attribute; otherwise bRet stays false and the
                    // invalid-file message is shown.
                    if ((root != null) && (root.Attribute("TYPE") != null))
                    {
                        // SecurityObject elements that lack ObjectName or ObjectID are skipped
                        // silently, as are Operate elements lacking any of their three attributes.
                        IEnumerable<XElement> securityObjectList = root.Elements("SecurityObject").Where(
                                                                    (xSecurityObject) => (xSecurityObject.Attribute("ObjectName") != null &&
                                                                     xSecurityObject.Attribute("ObjectID") != null));
                        // An import counts as valid as soon as one qualifying SecurityObject
                        // exists, even if none of its IDs match the tree or parse.
                        if (securityObjectList.Count() > 0)
                        {
                            foreach (XElement xSecurityObject in securityObjectList)
                            {

                                if (int.TryParse(xSecurityObject.Attribute("ObjectID").Value, out securityObjectClassID))
                                {
                                    //获得权限数据
                                    IEnumerable<XElement> operateList = xSecurityObject.Elements("Operate").Where(
                                                        (xOperate) => (xOperate.Attribute("OperateName") != null &&
                                                        xOperate.Attribute("OperateID") != null && xOperate.Attribute("Value") != null));

                                    foreach (XElement operate in operateList)
                                    {
                                        //更新权限Check状态
                                        if ((int.TryParse(operate.Attribute("OperateID").Value, out securityID)) &&
                                            (int.TryParse(operate.Attribute("Value").Value, out Value)))
                                        {
                                            UpdateSecurityTemplates(securityObjectClassID, securityID, Value);
                                        }

                                    }
                                }
                            }
                            bRet = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse or read failures are logged and leave bRet false, which shows the
                    // invalid-file message below.
                    WelneTro.TestHelper.OutputMsg("导入安全对象或安全锁失败, 原因: " + ex.Message, true);
                }
            }

            if (!bRet)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SecurityObjectAndLockSetDialog.ImportInvalidFile", this));
            }
        }

        /// <summary>
        /// 更新界面
        /// </summary>
        /// <param name="parentSecurityID"></param>
        /// <param name="subSecurityID"></param>
        /// <param name="value"></param>
        private void UpdateSecurityTemplates(int parentSecurityID, int subSecurityID, int value)
        {
            try
            {
                int index = 0;
                // Finds the class by PrivilegeClassID and then the child by PVID. An unknown ID
                // yields -1, the indexing throws, and the catch drops that entry. Value 1 checks
                // the child and any other number, for example 2, unchecks it; parent nodes are not
                // updated.
                int loc1 = this.m_securityBaseModel.PurviewList.FindIndex(delegate(Purview obj)
                { return obj.PrivilegeClassID == parentSecurityID; });

                int loc2 = this.m_securityBaseModel.PurviewList[loc1].PurviewList.FindIndex(
                    delegate(Purview obj) { return obj.PVID == subSecurityID; });

                this.m_securityBaseModel.PurviewList[loc1].PurviewList[loc2].PurviewValueList[index].Value = (value == 1 ? true : false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 重置权限UI
        /// </summary>
        private void ResetSecurityAndLockUI()
        {
            try
            {
                // A fresh model discards every current check, including changes from import or
                // quick set.
                this.m_securityBaseModel = new SecurityBaseModel();
                int securityClassID = -1;

                Purview securityClass = null;
                Purview security = null;

                for (int i = 0; i < this.m_dtPrivilegeBase.Rows.Count; i++)
                {
                    string des = this.m_dtPrivilegeBase.Rows[i][6].ToString().Trim();

                    // Same grouping by column 0 as InitSecurityTypeUI, but without the child
                    // count, so every parent starts unchecked after a reset.
                    if (int.Parse(this.m_dtPrivilegeBase.Rows[i][0].ToString()) != securityClassID)
                    {
                        securityClassID = int.Parse(this.m_dtPrivilegeBase.Rows[i][0].ToString());

                        securityClass = new Purview();
                        securityClass.PurviewName = this.m_dtPrivilegeBase.Rows[i][1].ToString();
                        securityClass.PrivilegeClassID = int.Parse(this.m_dtPrivilegeBase.Rows[i][2].ToString());
                        securityClass.PVID = int.Parse(this.m_dtPrivilegeBase.Rows[i][3].ToString());
                        ObservableCollection<PurviewValueObject> purviewClassList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject purviewClassValue = new PurviewValueObject() { Owner = securityClass, Index = 0, Value = false, Description = des };
                        purviewClassList.Add(purviewClassValue);
                        securityClass.PurviewValueList = purviewClassList;
                        this.m_securityBaseModel.PurviewList.Add(securityClass); 

                        security = new Purview();
                        security.PurviewName = this.m_dtPrivilegeBase.Rows[i][4].ToString();

                        security.PrivilegeClassID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][2]);
                        security.PVID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][3]);

                        ObservableCollection<PurviewValueObject> privilegeList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject privilege = new PurviewValueObject();
                        privilege.Owner = security;
                        privilege.Index = 0;
                        privilege.Description = des.Trim();

                        if (this.m_isModify)
                        {
                            // 权限编码
                            ulong pvId = ((ulong)security.PrivilegeClassID << 32) + (uint)security.PVID;

                            if (this.m_isSecurityLock)
                            {
                                privilege.Value = this.m_privilegeLock.PrivilegeSet.Contains(pvId);
                            }
                            else
                            {
                                // Operation objects of classes other than ucidUserSercurity
                                // restore from the special set fetched on load; ucidUserSercurity
                                // objects restore from their own PrivilegeSet, and locks from the
                                // lock's set.
                                if (this.m_privilegeObject.ObjectClassId != UiClassID.ucidUserSercurity)
                                    privilege.Value = this.m_specialPrivilege.Contains(pvId);
                                else
                                    privilege.Value = this.m_privilegeObject.PrivilegeSet.Contains(pvId);                                
                            }
                        }
                        else
                        {
                            privilege.Value = false;
                        }

                        privilegeList.Add(privilege);
                        security.PurviewValueList = privilegeList;
                        security.ParentPurview = securityClass;

                        securityClass.PurviewList.Add(security);   
                    }
                    else
                    {
                        security = new Purview();
                        security.PurviewName = this.m_dtPrivilegeBase.Rows[i][4].ToString();
                        security.PrivilegeClassID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][2]);
                        security.PVID = Convert.ToInt32(this.m_dtPrivilegeBase.Rows[i][3]);

                        ObservableCollection<PurviewValueObject> privilegeList = new ObservableCollection<PurviewValueObject>();
                        PurviewValueObject privilege = new PurviewValueObject();
                        privilege.Owner = security;
                        privilege.Index = 0;
                        privilege.Description = des;
                        if (this.m_isModify)
                        {
                             // 权限编码
                            ulong pvId = ((ulong)security.PrivilegeClassID << 32) + (uint)security.PVID;

                            if (this.m_isSecurityLock)
                            {
                                privilege.Value = this.m_privilegeLock.PrivilegeSet.Contains(pvId);
                            }
                            else
                            {
                                if (this.m_privilegeObject.ObjectClassId != UiClassID.ucidUserSercurity)
                                    privilege.Value = this.m_specialPrivilege.Contains(pvId);
                                else
                                    privilege.Value = this.m_privilegeObject.PrivilegeSet.Contains(pvId);                                
                            }
                            
                        }
                        else
                        {
                            privilege.Value = false;
                        }

                        privilegeList.Add(privilege);
                        security.PurviewValueList = privilegeList;

                        securityClass.PurviewList.Add(security);
                        security.ParentPurview = securityClass; 
                    }
                }

                // Only the model is replaced; the columns added by InitSecurityTypeUI stay in
                // place, and icons are set again below.
                this.m_securityBaseControl._tree.Model = this.m_securityBaseModel;
            }
            catch (Exception)
            {
            }
            //加载操作权限图标
            LoadSecurityIcon();

        }

        /// <summary>
        /// 快捷设置权限：浏览
        /// </summary>
        private void btnSetView_Click(object sender, RoutedEventArgs e)
        {
            bool state = this.GetQuickSetValue();
            // The enum is passed as its ordinal: VIEW 0, NEW 1, DELETE 2, EDIT 3.
            this.m_securityBaseControl.QuickSet((int)AuthorityPointType.VIEW, state);
        }

        /// <summary>
        /// 快捷设置权限：添加
        /// </summary>
        private void btnSetAdd_Click(object sender, RoutedEventArgs e)
        {
            bool state = this.GetQuickSetValue();
            this.m_securityBaseControl.QuickSet((int)AuthorityPointType.NEW, state);
        }

        /// <summary>
        /// 快捷设置权限：删除
        /// </summary>
        private void btnSetDel_Click(object sender, RoutedEventArgs e)
        {
            bool state = this.GetQuickSetValue();
            this.m_securityBaseControl.QuickSet((int)AuthorityPointType.DELETE, state);
        }

        /// <summary>
        /// 快捷设置权限：编辑
        /// </summary>
        private void btnSetModify_Click(object sender, RoutedEventArgs e)
        {
            bool state = this.GetQuickSetValue();
            this.m_securityBaseControl.QuickSet((int)AuthorityPointType.EDIT, state);
        }

        /// <summary>
        /// Returns false only when rdnUnCheck is checked and rdnCheck is not; any other state,
        /// including neither being checked, returns true.
        /// </summary>
        private bool GetQuickSetValue()
        {
            bool state = true;
            if ((this.rdnUnCheck.IsChecked == true) && (this.rdnCheck.IsChecked == false))
            {
                state = false;
            }

            return state;
        }
    }
}

/*
 * Provides a WPF control for adding a device under a tree folder or editing one already there. Its
 * dependency properties hold the form values, and the XAML can bind to them. Either constructor
 * fills these values. The two Get buttons can refill them from the device, found locally by MAC
 * through C2000API or remotely through DeviceSettingManager, and keep the result in m_Device. The
 * host calls AddDevice to commit: it checks the MAC, searches the whole tree for a node with that
 * key, builds or reuses m_Device, optionally writes the name to the device, and inserts a node
 * under m_ParentNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using WelneTro.TreeView.Tree;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 添加设备的对话框
    /// </summary>
    /// <CreateDate>2014-5-23</CreateDate>
    public partial class AddDeviceCtrl : UserControl
    {
        /// <summary>
        /// 在特定的目录下添加设备
        /// </summary>
        /// <param name="parentNode">父目录</param>
        public AddDeviceCtrl(UiTreeListNode parentNode)
        {
            // InitializeComponent has to run first, because the named controls such as cmbModel
            // and txtMac are only available after it.
            this.InitializeComponent();  
            this.m_ParentNode = parentNode;
            //初始化设备列表
            this.ModelList = DeviceModelManager.Singleton.GetAllModelInfo();
            // Selecting index 0 after ModelList is filled gives a new device its first listed
            // model as the default.
            this.cmbModel.SelectedIndex = 0;
        }
        /// <summary>
        /// 在特定的目录下修改设备
        /// </summary>
        /// <param name="parentNode">父目录</param>
        /// <param name="device">设备</param>
        public AddDeviceCtrl(UiTreeListNode parentNode, BaseDeviceObject device)
        {
            // In edit mode the MAC box is read-only because the MAC is used as the node key that
            // AddDevice searches for.
            this.InitializeComponent();  
            //MAC地址不可修改
            this.txtMac.IsReadOnly = true;
            this.m_ParentNode = parentNode;
            this.m_Device = device;
            // The fields are loaded from the given device, and SelectedModel is set from its
            // ModelId, so no combo index is forced here as it is in the add constructor.
            this.LoadDeviceInfo(device);
            //初始化设备列表
            this.ModelList = DeviceModelManager.Singleton.GetAllModelInfo();
        }
        /// <summary>
        /// 设备的MAC地址
        /// </summary>
        public string MACAddress
        {
            // Each wrapper only reads or writes its registered dependency property, so values set
            // by XAML bindings and values set in code share one store.
            get { return (string)this.GetValue(AddDeviceCtrl.MACAddressProperty); }
            set { this.SetValue(AddDeviceCtrl.MACAddressProperty, value); }
        }
        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string DeviceIP
        {
            get { return (string)this.GetValue(AddDeviceCtrl.DeviceIPProperty); }
            set { this.SetValue(AddDeviceCtrl.DeviceIPProperty, value); }
        }
        /// <summary>
        /// 设备版本
        /// </summary>
        public string DeviceVersion
        {
            get { return (string)this.GetValue(AddDeviceCtrl.DeviceVersionProperty); }
            set { this.SetValue(AddDeviceCtrl.DeviceVersionProperty, value); }
        }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName
        {
            get { return (string)this.GetValue(AddDeviceCtrl.DeviceNameProperty); }
            set { this.SetValue(AddDeviceCtrl.DeviceNameProperty, value); }
        }
        /// <summary>
        /// 获取设备的数据列表
        /// </summary>
        public List<ModelObject> ModelList
        {
            get { return (List<ModelObject>)this.GetValue(AddDeviceCtrl.ModelListProperty); }
            set { this.SetValue(AddDeviceCtrl.ModelListProperty, value); }
        }
        /// <summary>
        /// 获取当前选择的设备类型
        /// </summary>
        public ModelObject SelectedModel
        {
            get { return (ModelObject)this.GetValue(AddDeviceCtrl.SelectedModelProperty); }
            set { this.SetValue(AddDeviceCtrl.SelectedModelProperty, value); }
        }
        /// <summary>
        /// 远程IP
        /// </summary>
        public string RemoteIP
        {
            get { return (string)this.GetValue(AddDeviceCtrl.RemoteIPProperty); }
            set { this.SetValue(AddDeviceCtrl.RemoteIPProperty, value); }
        }
        /// <summary>
        /// 远程端口
        /// </summary>
        public int RemotePort
        {
            // RemotePort is an int whose registered default is 21678, so it always holds a number
            // even when the text box is empty.
            get { return (int)this.GetValue(AddDeviceCtrl.RemotePortProperty); }
            set { this.SetValue(AddDeviceCtrl.RemotePortProperty, value); }
        }
        /// <summary>
        /// 添加/修改 设备
        /// </summary>
        /// <returns>true:成功, false:未成功</returns>
        public bool AddDevice()
        {
            //判断MAC地址是否合法
            if (!this.txtMac.Verify(this.MACAddress))
            {
                // An invalid MAC ends both add and edit before the tree or the device is touched.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.MACError", this));
                return false;
            }
            // Without a parent node there is nowhere to insert, so the method falls through to
            // return false.
            if (this.m_ParentNode != null)
            {
                //判断该设备是否存在
                UiTreeListNode treeNode = null;
                //遍历子目录
                if (this.m_ParentNode.TreeListView != null && this.m_ParentNode.TreeListView.Nodes != null)
                {

                    // The search starts at every root of the tree view, not only at the parent
                    // node, so a MAC used anywhere in the tree is found; the loop stops at the
                    // first root that gives a match.
                    foreach (UiTreeListNode rootNode in this.m_ParentNode.TreeListView.Nodes)
                    {
                        this.GetTreeListNode(rootNode, this.MACAddress, ref treeNode);
                        if (treeNode != null)
                        {
                            break;
                        }
                    }
                }
                if (treeNode != null)
                {
                    //如果是修改节点信息，则该节点不是添加时的当前节点
                    if (treeNode.ParentListNode != null && treeNode.ParentListNode.TreeNodeType != ClassID.CLASS_CONTROL_GROUP)
                    {
                        // A match whose parent is anything other than a control group counts as a
                        // duplicate device and aborts the add.
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.DeviceExists", this));
                        return false;
                    }
                    //增加了一个条件判断。防止没有选当前设备是不能修改所选设备信息。
                    if (treeNode.ParentListNode != null)
                    {
                        // Otherwise the old node is taken out of its parent so that AddTreeNode
                        // below can insert the device again under m_ParentNode; a node with no
                        // parent is left where it is.
                        treeNode.ParentListNode.Nodes.Remove(treeNode);
                    }
                }
                //需要从设备获取该设备所有相关信息
                if (this.m_Device == null)
                {
                    // The device is queried only when m_Device is still null, meaning nothing was
                    // loaded by the edit constructor or a Get button; otherwise the earlier data
                    // is reused.
                    DEVICEINFO deviceObject = new DEVICEINFO();
                    int ret = 0;
                    // C2000API calls are made while holding the shared s_C2000APILock, so they are
                    // serialized with the other callers that take the same lock.
                    lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
                    {
                        ret = LanraBex.DeviceAPI.C2000API.GetDeviceInfo(this.MACAddress, ref deviceObject, 200);
                    }
                    // A nonzero return is treated as success here, the same as in
                    // btnGetDevice_Click.
                    if(ret != 0)
                    {
                        this.m_Device = DeviceConvertor.DeviceInfoToDeviceObject(deviceObject);
                    }
                    else
                    {
                        // When the device doesn't answer, a device view object is built from the
                        // form, and both Key and MAC are set to the typed MAC so that
                        // GetTreeListNode can later match it.
                        this.m_Device = new BaseDeviceObject();
                        this.m_Device.ObjectClassID = ClassID.CLASS_CONTROL_VIEW;
                        this.m_Device.Key = this.MACAddress;
                        this.m_Device.MAC = this.MACAddress;
                        this.m_Device.IP = this.DeviceIP;
                        if (this.SelectedModel != null)
                        {
                            // If no model is selected, ModelId and Model keep their default
                            // values.
                            this.m_Device.ModelId = (uint)this.SelectedModel.ModelID;
                            this.m_Device.Model = this.SelectedModel.ModelName;
                        }
                        this.m_Device.Version = this.DeviceVersion;
                    }
                }
                // The name from the form always replaces the device's name, even when the device
                // itself was fetched.
                this.m_Device.Name = this.DeviceName;
                // Example: with an empty name field and a selected model named "A100", the device
                // is named "A100"; with no model selected, the device's own Model string is used
                // instead.
                if (this.m_Device.Name == "")
                {
                    this.m_Device.Name = this.SelectedModel != null ? this.SelectedModel.ModelName : this.m_Device.Model;
                }
                // The model configuration is looked up by the device's ModelId, and only models
                // that allow setting a name get the name written to the hardware.
                DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)this.m_Device.ModelId);
                if (modelConfig != null && modelConfig.AllowSettingName)
                {
                    // The builder holds the form's DeviceName, not the fallback name chosen above,
                    // and 20 is only its starting capacity.
                    StringBuilder strBuilder = new StringBuilder(20);
                    strBuilder.Append(this.DeviceName);
                    lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
                    {
                        LanraBex.DeviceAPI.C2000API.SetC2000Name(this.m_Device.MAC, strBuilder, 200);
                    }
                }
                // The node is inserted only when the parent belongs to a tree view.
                if (this.m_ParentNode.TreeListView != null)
                {
                    this.m_ParentNode.TreeListView.AddTreeNode(this.m_ParentNode, this.m_Device, true);
                }
                // True is returned once the device object is ready, whether or not a tree view
                // took the node.
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取指定mac地址的树节点
        /// </summary>
        /// <param name="node">父节点</param>
        /// <param name="key">设备的MAC地址</param>
        /// <param name="returnNode">返回的节点</param>
        private void GetTreeListNode(UiTreeListNode node, string key, ref UiTreeListNode returnNode)
        {
            // This is a depth-first search. After each recursive call the loop goes on to the
            // remaining siblings, so if the key appears more than once, a later match can
            // overwrite returnNode.
            foreach (UiTreeListNode subNode in node.Nodes)
            {
                //是否是设备节点
                if (BaseNameObject.IsObjectFrom(subNode.TreeNodeType, ClassID.CLASS_CONTROL_VIEW))
                {
                    if (subNode.Data != null)
                    {
                        BaseNameObject deviceObject = subNode.Data as BaseNameObject;
                        if (deviceObject != null)
                        {
                            // The key is compared with ordinary string equality, which is
                            // case-sensitive, so the MAC text must match the stored key exactly.
                            if (deviceObject.Key == key)
                            {
                                returnNode = subNode;
                                return;
                            }
                        }
                    }
                }
                this.GetTreeListNode(subNode, key, ref returnNode);
            }
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="sender">传入参数</param>
        /// <param name="e">传入事件</param>
        private void btnGetDevice_Click(object sender, RoutedEventArgs e)
        {
            //判断MAC地址是否合法
            if (!(this.txtMac.Verify(this.MACAddress)))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.MACError", this));
                return;
            }
            // This is the same local lookup that AddDevice uses, under the same lock.
            DEVICEINFO deviceObject = new DEVICEINFO();
            int ret = 0;
            lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
            {
                ret = LanraBex.DeviceAPI.C2000API.GetDeviceInfo(this.MACAddress, ref deviceObject, 200);
            }
            //如果该设备在线
            if (ret != 0)
            {
                // On success m_Device is replaced, so AddDevice later skips its own query, and
                // LoadDeviceInfo overwrites every form field, including the name the user typed.
                this.m_Device = DeviceConvertor.DeviceInfoToDeviceObject(deviceObject);
                this.LoadDeviceInfo(this.m_Device);
            }
            //如果该设备不在线
            else
            {
                // On failure m_Device and the form are left unchanged.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.GetDeviceFail", this));
            }
        }
        /// <summary>
        /// 远程获取设备信息
        /// </summary>
        /// <param name="sender">传入参数</param>
        /// <param name="e">传入事件</param>
        private void btnGetDevice1_Click(object sender, RoutedEventArgs e)
        {
            //判断远程IP是否合法
            if (!(this.txtRemoteIP.Verify(this.RemoteIP)))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.RemoteIPFail", this));
                return;
            }
            //判断端口是否填写
            if (this.txtRemotePort.Text == "")
            {
                // The raw text is checked because RemotePort is an int and can't show an empty
                // field; it always has at least its default value.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.PlsInputRemotePort", this));
                return;
            }
            //远程连接
            if (DeviceSettingManager.Singleton.OpenRemoteSetting(this.RemoteIP, this.RemotePort))
            {
                //远程获取设备信息
                this.m_Device = DeviceSettingManager.Singleton.GetDeviceDetailInfo("");
                // GetDeviceDetailInfo is called with an empty string. A null result still replaces
                // m_Device with null, so a later AddDevice queries the device by MAC again.
                if (this.m_Device != null)
                {
                    //加载设备信息
                    this.LoadDeviceInfo(this.m_Device);
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.GetDeviceFail", this));
                }
            }
            else
            {
                // CloseRemoteSetting below runs on every path that passed validation, including
                // the one where opening the connection failed.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.OpenRemoteSettingFail", this));
            }
            //关闭远程连接
            DeviceSettingManager.Singleton.CloseRemoteSetting();
        }
        /// <summary>
        /// 将设备的详细信息对象加载到控件中
        /// </summary>
        /// <param name="device">设备对象</param>
        private void LoadDeviceInfo(BaseDeviceObject device)
        {
            // Copies the device's fields into the bound properties. The model is looked up again
            // by ModelId rather than taken from the device's Model string.
            this.MACAddress = device.MAC;
            this.DeviceName = device.Name;
            this.DeviceIP = device.IP;
            this.DeviceVersion = device.Version;
            this.SelectedModel = DeviceModelManager.Singleton.GetModelInfo((int)device.ModelId);
        }
        /// <summary>
        /// 父节点
        /// </summary>
        private UiTreeListNode m_ParentNode;
        /// <summary>
        /// 当前设备
        /// </summary>
        private BaseDeviceObject m_Device;
        /// <summary>
        /// 远程IP属性
        /// </summary>
        public static readonly DependencyProperty RemoteIPProperty = DependencyProperty.Register("RemoteIP", typeof(string), typeof(AddDeviceCtrl), new UIPropertyMetadata(""));
        /// <summary>
        /// 远程端口属性
        /// </summary>
        public static readonly DependencyProperty RemotePortProperty = DependencyProperty.Register("RemotePort", typeof(int), typeof(AddDeviceCtrl), new UIPropertyMetadata(21678));
        /// <summary>
        /// MAC地址
        /// </summary>
        public static readonly DependencyProperty MACAddressProperty = DependencyProperty.Register("MACAddress", typeof(string), typeof(AddDeviceCtrl), new UIPropertyMetadata(""));
        /// <summary>
        /// 设备IP地址属性
        /// </summary>
        public static readonly DependencyProperty DeviceIPProperty = DependencyProperty.Register("DeviceIP", typeof(string), typeof(AddDeviceCtrl), new UIPropertyMetadata(""));
        /// <summary>
        /// 设备版本号属性
        /// </summary>
        public static readonly DependencyProperty DeviceVersionProperty = DependencyProperty.Register("DeviceVersion", typeof(string), typeof(AddDeviceCtrl), new UIPropertyMetadata(""));
        /// <summary>
        /// 设备名称属性
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(AddDeviceCtrl), new UIPropertyMetadata(""));
        /// <summary>
        /// 模块列表属性
        /// </summary>
        public static readonly DependencyProperty ModelListProperty = DependencyProperty.Register("ModelList", typeof(List<ModelObject>), typeof(AddDeviceCtrl), new UIPropertyMetadata(null));
        /// <summary>
        /// 当前选择的模块属性
        /// </summary>
        public static readonly DependencyProperty SelectedModelProperty = DependencyProperty.Register("SelectedModel", typeof(ModelObject), typeof(AddDeviceCtrl), new UIPropertyMetadata(null));
    }
}

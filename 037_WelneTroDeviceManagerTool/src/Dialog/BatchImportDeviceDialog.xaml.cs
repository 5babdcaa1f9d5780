/*
 * Lets the user push one configuration file to several devices taken from a device model tree. The
 * constructor binds the grid to an observable list of rows, one per direct child of the model
 * root. The OK handler checks the file and the selection, asks for confirmation, reads the file
 * once and passes each selected row to OnImport. OnImport queues each device's import on the
 * thread pool. IsLanraBex devices get the file as JSON; other devices get it as a fixed-length
 * byte block parsed by GetDeviceInfo. Each import writes its outcome to its row and calls a
 * callback that counts finished devices on the dispatcher, re-enabling OK after the last one.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// BatchImportDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BatchImportDeviceDialog : BasePopupDialog
    {
        /// <summary>
        /// Rows shown by the grid. Adding items updates the view through collection notifications.
        /// Later edits to a row show only for IsSelected and OperationResult, the two setters that
        /// raise change notifications.
        /// </summary>
        readonly ObservableCollection<ImportDeviceInfo> m_ImportDeviceInfoList = new ObservableCollection<ImportDeviceInfo>();
        public BatchImportDeviceDialog(NetDeviceModel model)
        {
            InitializeComponent();

            // ItemsSource is set before Init fills the list, so the grid receives the rows through
            // the collection's change notifications.
            dgvDevices.ItemsSource = m_ImportDeviceInfoList;
            Init(model);
        }

        /// <summary>
        /// Builds one row per direct child of the model root; nested children are not visited. A
        /// null model, root or child list leaves the grid empty. Example: MainVersion "1.2" with
        /// SubVersion "3" shows "1.2/3", while a blank or whitespace-only SubVersion shows "1.2"
        /// alone.
        /// </summary>
        void Init(NetDeviceModel model)
        {
            if (model != null && model.Root != null && model.Root.Children != null)
            {
                foreach (var item in model.Root.Children)
                {
                    ImportDeviceInfo info = new ImportDeviceInfo();
                    // The row keeps a reference to the tree's device, because OnImport reads its
                    // ModelId, MAC, IP and IsLanraBex from it, not from the copied display fields.
                    info.Device = item;
                    info.FullName = item.Name;
                    info.MACAddress = item.MACAddress;
                    info.IPAddress = item.IPAddress;
                    // Model is copied from the device's Mode; the OK handler compares these values
                    // so that a batch targets a single model.
                    info.Model = item.Mode;
                    if (!string.IsNullOrWhiteSpace(item.SubVersion))
                    {
                        info.Version = string.Format("{0}/{1}", item.MainVersion, item.SubVersion);
                    }
                    else
                    {
                        info.Version = item.MainVersion;
                    }
                    m_ImportDeviceInfoList.Add(info);
                }
            }
        }

        /// <summary>
        /// Checks run in order: a path must be entered, the file must exist, all selected rows must
        /// share one Model, and at least one row must be selected. The first failing check shows a
        /// message and returns before anything is read or sent.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtConfigFile.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("请选择配置文件!"));
                return;
            }
            if (!File.Exists(txtConfigFile.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("配置文件不存在!"));
                return;
            }
            // The empty string means that no model has been seen yet. The first selected row fixes
            // the model, and a later selected row with a different Model aborts the whole batch
            // before any import is queued.
            string selectedModeName = "";
            List<ImportDeviceInfo> list = new List<ImportDeviceInfo>();
            foreach (var item in m_ImportDeviceInfoList)
            {
                if (item.IsSelected)
                {
                    if (selectedModeName == "")
                    {
                        selectedModeName=item.Model;
                    }
                    else
                    {
                        if (selectedModeName != item.Model)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("请选择相同的型号!"));
                            return;
                        }
                    }
                    // The list keeps the grid's order, so imports are queued in the order the rows
                    // are displayed.
                    list.Add(item);
                }
            }
            if (list.Count == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("请选择需要导入配置的设备!"));
                return;
            }

            // Importing starts only from the OK branch of the confirmation callback; Cancel leaves
            // the dialog open with nothing sent.
            UiMessageBox.ShowDialog("是否批量导入配置?", "提示", UiMessageButtons.OKCancel, (UiMessageBox.OKAndCanelEvenTreatment)(result =>
            {
                if (result == DialogResult.OK)
                {
                    try
                    {
                        // OK stays disabled for the whole batch so a second run can't overlap this
                        // one. It is enabled again when the last completion arrives, or right away
                        // if starting the batch throws.
                        btnOK.IsEnabled = false;
                        // The file is read once and the same array goes to every device. The
                        // non-LanraBex path only rebinds its own data parameter when it rebuilds
                        // bytes, and the LanraBex path deserializes a fresh object per device, so
                        // one device's MAC and IP changes never reach another device.
                        byte[] config = File.ReadAllBytes(txtConfigFile.Text);
                        // Every completion closure captures count, and it is changed only inside
                        // Dispatcher.BeginInvoke, so the decrements run one at a time on the UI
                        // thread. With three devices it goes 3, 2, 1, 0, and the completion
                        // message appears at 0. Each OnImport path calls its callback when it
                        // finishes, including after an exception, which lets the batch reach zero
                        // even when some devices fail.
                        int count = list.Count;
                        foreach (var item in list)
                        {
                            OnImport(item, config, () =>
                            {
                                // BeginInvoke queues the decrement without waiting, so worker
                                // threads never block on the UI thread.
                                Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    count--;
                                    if (count <= 0)
                                    {
                                        btnOK.IsEnabled = true;
                                        UiMessageBox.ShowDialog("导入完成!");
                                    }
                                }));
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        btnOK.IsEnabled = true;
                        UiMessageBox.ShowDialog("导入失败：" + ex.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// Queues one device's import on the thread pool and returns at once, so the imports for
        /// all selected devices run at the same time. The result text is written to
        /// info.OperationResult from the worker. action is called when this device is done, either
        /// on the worker or inside SetDeviceDetailInfo's callback.
        /// </summary>
        void OnImport(ImportDeviceInfo info, byte[] data, Action action)
        {
            ThreadPool.QueueUserWorkItem(cb =>
            {
                try
                {
                    // IsLanraBex devices read the file as UTF-8 JSON for a BaseDeviceObject. All
                    // other devices read it as a raw byte block whose length selects the layout.
                    if (info.Device.IsLanraBex())
                    {
                        BaseDeviceObject baseDevice = JsonConvert.DeserializeObject<BaseDeviceObject>(Encoding.UTF8.GetString(data));
                        // A file whose JSON is the literal null deserializes to null and is
                        // reported as a failed import for this row only. Malformed JSON throws and
                        // is handled by the outer catch.
                        if (baseDevice == null)
                        {
                            info.OperationResult = "导入失败";
                            action();
                            return;
                        }
                        //MAC地址跟随设备，所以这里必须使用新赋值的MAC
                        baseDevice.MAC = info.MACAddress;
                        // The file's first network entry decides. When its UseStaticIP is
                        // non-zero, each entry whose index also exists on the live device takes
                        // that device's current addressing, so each device keeps its own addresses
                        // instead of all getting the file's. When it is zero, the file's network
                        // settings are sent unchanged.
                        if (baseDevice.NetWorkList != null && baseDevice.NetWorkList.Length > 0)
                        {
                            if (baseDevice.NetWorkList[0].UseStaticIP != 0)
                            {
                                //获取设备当前的参数
                                var curDevice = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(info.MACAddress, false);
                                //将静态IP跟随赋值
                                if (curDevice != null && curDevice.NetWorkList != null)
                                {
                                    // Example: a file with two entries and a live device with one.
                                    // Entry 0 takes the live values and entry 1 keeps the file's.
                                    for (int i = 0; i < baseDevice.NetWorkList.Length; i++)
                                    {
                                        if (curDevice.NetWorkList.Length > i)
                                        {
                                            baseDevice.NetWorkList[i].UseStaticIP = curDevice.NetWorkList[i].UseStaticIP;
                                            baseDevice.NetWorkList[i].IPAddr = curDevice.NetWorkList[i].IPAddr;
                                            baseDevice.NetWorkList[i].IPGateway = curDevice.NetWorkList[i].IPGateway;
                                            baseDevice.NetWorkList[i].IPNetMask = curDevice.NetWorkList[i].IPNetMask;
                                            baseDevice.NetWorkList[i].IPDnsServer = curDevice.NetWorkList[i].IPDnsServer;
                                        }
                                    }
                                }
                            }
                        }

                        // Whether a password check comes before the write depends on the device's
                        // ModelId and on the Version carried in the file, not on the device's
                        // current version.
                        if (LanraBex.Windows.Common.DeviceModelManager.Singleton.IsVerifyC2000Password(info.Device.ModelId, baseDevice.Version))
                        {
                            // Calls into C2000API are serialized through its shared static lock,
                            // because several worker threads can reach this point at once.
                            lock (C2000API.s_C2000APILock)
                            {
                                C2000API.VerifyC2000Password(info.MACAddress, 0, 500);
                            }
                        }
                        
                        // The write finishes asynchronously. This row's result and the batch
                        // counter move forward only when the callback reports success or failure.
                        LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(baseDevice, new System.Action<bool>(result =>
                        {
                            if (result)
                            {
                                info.OperationResult = "导入成功";
                            }
                            else
                            {
                                info.OperationResult = "导入失败";
                            }
                            action();
                        }));
                    }
                    else
                    {
                        // GetDeviceInfo parses the block only for lengths it knows. For any other
                        // length device is null, nothing is merged, and the file bytes are sent
                        // unchanged.
                        DeviceInfo device = GetDeviceInfo(info.MACAddress, data);
                        if (device != null && device.DeviceInfoList.Count > 0)
                        {
                            // The as-cast gives null for layouts whose first section isn't a
                            // _704DeviceInfo (the 680, 764, 192 and 208 cases). Those files are
                            // sent without merging the live addresses.
                            _704DeviceInfo info704 = device.DeviceInfoList[0] as _704DeviceInfo;
                            if (info704 != null && !info704.AutoIP)
                            {
                                //自动IP是关闭的情况下，阅兵配置需要使用当前的设备的IP配置信息
                                byte[] realData = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(info.Device.ModelId, info.Device.MACAddress, info.Device.IPAddress);
                                // Live settings are merged only when they have the same length as
                                // the file, so both parse with the same layout. If the read
                                // returns null or a different length, the file is sent with its
                                // own addresses.
                                if (realData != null && realData.Length == data.Length)
                                {
                                    _704DeviceInfo curInfo704 = GetDeviceInfo(info.MACAddress, realData).DeviceInfoList[0] as _704DeviceInfo;
                                    info704.AutoIP = curInfo704.AutoIP;
                                    info704.IP = curInfo704.IP;
                                    info704.Gate = curInfo704.Gate;
                                    info704.Mask = curInfo704.Mask;
                                    info704.DNS = curInfo704.DNS;
                                    // data now holds the rebuilt block carrying the device's live
                                    // addresses, and that block is what the write below sends.
                                    data = device.GetBytes();
                                }
                            }
                        }
                        // The boolean returned here sets the row's text. An exception goes to the
                        // catch, which adds its message to the row.
                        if (DeviceSettingManager.Single.SetNetWorkDeviceData(info.Device.ModelId, info.Device.MACAddress, info.Device.IPAddress, data))
                        {
                            info.OperationResult = "导入成功";
                        }
                        else
                        {
                            info.OperationResult = "导入失败";
                        }
                        action();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in this worker, from deserializing, parsing or either write
                    // path, ends here. The row shows the reason and the callback still runs, so
                    // the batch counter keeps moving.
                    info.OperationResult = "导入失败：" + ex.Message;
                    action();
                }
            });
        }

        /// <summary>
        /// Picks a fixed list of section objects from the block's total length, adds them in order
        /// to a new DeviceInfo and lets SetBytes fill them from data. data must not be null,
        /// because data.Length is read first. Callers must check for a null result before using
        /// DeviceInfoList.
        /// </summary>
        DeviceInfo GetDeviceInfo(string mac, byte[] data)
        {
            DeviceInfo device = null;
            switch (data.Length)
            {
                case 704:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _704SubDeviceInfos device_sub = new _704SubDeviceInfos();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 768:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _768SubDeviceInfo device_sub = new _768SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 252:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _252SubDeviceInfo device_sub = new _252SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 256:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _256SubDeviceInfo device_sub = new _256SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 452:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _452SubDeviceInfo device_sub = new _452SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 476:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _452SubDeviceInfo device_sub = new _452SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        _4GIODeviceInfo device_io = new _4GIODeviceInfo();
                        device.DeviceInfoList.Add(device_io);
                        device.SetBytes(data);
                        break;
                    }
                case 472:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _452SubDeviceInfo device_sub = new _452SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        RegisterDeviceInfo device_register = new RegisterDeviceInfo();
                        device.DeviceInfoList.Add(device_register);
                        device.SetBytes(data);
                        break;
                    }
                case 524:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _452SubDeviceInfo device_sub = new _452SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        KeepliveDeviceInfo device_setting_keeplive = new KeepliveDeviceInfo();
                        device.DeviceInfoList.Add(device_setting_keeplive);
                        device.SetBytes(data);
                        break;
                    }
                case 548:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _452SubDeviceInfo device_sub = new _452SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        KeepliveDeviceInfo2 device_setting_keeplive = new KeepliveDeviceInfo2();
                        device.DeviceInfoList.Add(device_setting_keeplive);
                        device.SetBytes(data);
                        break;
                    }
                case 660:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _660SubDeviceInfo device_sub = new _660SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        KeepliveDeviceInfo device_setting_keeplive = new KeepliveDeviceInfo();
                        device.DeviceInfoList.Add(device_setting_keeplive);
                        device.SetBytes(data);
                        break;
                    }
                case 684:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _660SubDeviceInfo device_sub = new _660SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        KeepliveDeviceInfo2 device_setting_keeplive = new KeepliveDeviceInfo2();
                        device.DeviceInfoList.Add(device_setting_keeplive);
                        device.SetBytes(data);
                        break;
                    }
                case 468:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _468SubDeviceInfo device_sub = new _468SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                // This layout is one _704DeviceInfo followed by ten _252SubDeviceInfo sections.
                case 1404:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        for (int i = 0; i < 10; i++)
                        {
                            _252SubDeviceInfo device_sub = new _252SubDeviceInfo();
                            device.DeviceInfoList.Add(device_sub);
                        }
                        device.SetBytes(data);
                        break;
                    }
                // The 680 and 764 cases begin with _680DeviceInfo. Every other case except 192 and
                // 208 begins with _704DeviceInfo.
                case 680:
                    {
                        device = new DeviceInfo();
                        _680DeviceInfo device_main = new _680DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _680SubDeviceInfos device_sub = new _680SubDeviceInfos();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 764:
                    {
                        device = new DeviceInfo();
                        _680DeviceInfo device_main = new _680DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _680SubDeviceInfos device_sub = new _680SubDeviceInfos();
                        device.DeviceInfoList.Add(device_sub);
                        _764DeviceInfo idic2 = new _764DeviceInfo();
                        device.DeviceInfoList.Add(idic2);
                        device.SetBytes(data);
                        break;
                    }
                case 528:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _528SubDeviceInfo device_sub = new _528SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 264:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _264SubDeviceInfo device_sub = new _264SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 140:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _140SubDeviceInfo device_sub = new _140SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 127:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _127SubDeviceInfo device_sub = new _127SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 864:
                    {
                        device = new DeviceInfo();
                        _704DeviceInfo device_main = new _704DeviceInfo();
                        device.DeviceInfoList.Add(device_main);
                        _864SubDeviceInfo device_sub = new _864SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        KeepliveDeviceInfo device_setting_keeplive = new KeepliveDeviceInfo();
                        device.DeviceInfoList.Add(device_setting_keeplive);
                        device.SetBytes(data);
                        break;
                    }
                // Only the 192 and 208 cases pass mac into their first section's constructor. In
                // every other case the mac parameter is unused.
                case 192:
                    {
                        device = new DeviceInfo();
                        _192DeviceInfo info192 = new _192DeviceInfo(mac);
                        device.DeviceInfoList.Add(info192);
                        _224SubDeviceInfo device_sub = new _224SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
                case 208:
                    {
                        device = new DeviceInfo();
                        _224DeviceInfo info224 = new _224DeviceInfo(mac);
                        device.DeviceInfoList.Add(info224);
                        _224SubDeviceInfo device_sub = new _224SubDeviceInfo();
                        device.DeviceInfoList.Add(device_sub);
                        device.SetBytes(data);
                        break;
                    }
            }
            // device is still null when no case matched the length.
            return device;
        }

        /// <summary>
        /// Cancel only sets the dialog result. Imports already queued on worker threads are not
        /// stopped and keep running.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Each row raises IsSelected notifications, so the checkboxes in the grid update as the
        /// loop runs.
        /// </summary>
        private void linkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in m_ImportDeviceInfoList)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Flips each row on its own: selected rows become unselected and unselected rows become
        /// selected.
        /// </summary>
        private void linkReSelect_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in m_ImportDeviceInfoList)
            {
                item.IsSelected = !item.IsSelected;
            }
        }

        /// <summary>
        /// Only .kconfig files are listed. Cancelling the file dialog leaves the current path as it
        /// was, and the file's existence is checked again when OK is pressed.
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg1 = new OpenFileDialog();
            openFileDlg1.Filter = "*.kconfig|*.kconfig";
            bool? result = openFileDlg1.ShowDialog();
            if (result == true)
            {
                this.txtConfigFile.Text = openFileDlg1.FileName;
            }
        }
    }

    /// <summary>
    /// One grid row: the device, copies of its display fields, a selection flag and the per-device
    /// result text. Only IsSelected and OperationResult raise notifications. OperationResult is
    /// assigned on worker threads during an import.
    /// </summary>
    public class ImportDeviceInfo : BasePropertyChangedNotifier
    {
        public ImportDeviceInfo()
        {
        }

        bool m_IsSelected;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set 
            {
                m_IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        NetDevice m_Device;
        public NetDevice Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        string m_FullName;
        public string FullName
        {
            get { return m_FullName; }
            set { m_FullName = value; }
        }

        string m_MACAddress;
        public string MACAddress
        {
            get { return m_MACAddress; }
            set { m_MACAddress = value; }
        }

        string m_IPAddress;
        public string IPAddress
        {
            get { return m_IPAddress; }
            set { m_IPAddress = value; }
        }

        string m_Model;
        public string Model
        {
            get { return m_Model; }
            set { m_Model = value; }
        }

        string m_Version;
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        
        /// <summary>
        /// Starts empty, so the result column stays blank until this row's import finishes.
        /// </summary>
        string m_OperationResult="";
        public string OperationResult
        {
            get { return m_OperationResult; }
            set { m_OperationResult = value; OnPropertyChanged("OperationResult"); }
        }
    }
}

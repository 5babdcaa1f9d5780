/*
 * Shows a dialog that finds devices on the network in the background and lists each one as an
 * editable grid row. Rows start out selected. While more than one row is selected, an edit to one
 * row is copied to every selected row through a handler on the static
 * BatchSettingDeviceInfo.s_PropertyChanged event. The dialog detaches that handler whenever it
 * changes rows itself, so its own writes are not copied again. A right-click menu can give the
 * selected rows increasing IPs or numbered names. OK copies each selected row back into its device
 * object and writes the devices one at a time on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Dialog;
using WelneTro.Utility.MultiLanguage;
using System.Threading;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// BatchSettingDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BatchSettingDeviceDialog : BasePopupDialog
    {
        /// <summary>
        /// Grid ItemsSource holding one row per found device. The worker thread adds rows only
        /// through Dispatcher.Invoke, because a collection bound to a WPF control must be changed
        /// on the UI thread.
        /// </summary>
        private ObservableCollection<BatchSettingDeviceInfo> m_BatchSettingDeviceInfoList = new ObservableCollection<BatchSettingDeviceInfo>();

       

        #region SearchText（设备搜索文本）

        /// <summary>
        /// SearchText（SearchText 依赖属性）
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(BatchSettingDeviceDialog), new UIPropertyMetadata(""));

        /// <summary>
        /// 获取或设置设备搜索文本
        /// </summary>
        public string SearchText
        {
            // Status text that SearchDevice sets to a searching message at the start and a
            // finished message at the end; it defaults to an empty string.
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// Binds the grid to the row list and hooks the right-click, Loaded and Closed handlers.
        /// The first search starts on Loaded, not here, and the dialog opens at a fixed 1000 by 700
        /// size.
        /// </summary>
        public BatchSettingDeviceDialog()
        {
            InitializeComponent();
            this.dgvDeviceList.ItemsSource = m_BatchSettingDeviceInfoList;
            this.dgvDeviceList.PreviewMouseRightButtonDown += new MouseButtonEventHandler(dgvDeviceList_PreviewMouseRightButtonDown);
            this.Loaded += new RoutedEventHandler(BatchSettingDeviceDialog_Loaded);
            this.Closed += new EventHandler(BatchSettingDeviceDialog_Closed);
            Header = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.Header", this);
            this.Width = 1000;
            this.Height = 700;
        }

        /// <summary>
        /// The static s_PropertyChanged event would otherwise keep a reference to this closed
        /// dialog, so its handler is removed here along with the instance handlers.
        /// </summary>
        void BatchSettingDeviceDialog_Closed(object sender, EventArgs e)
        {
            this.Closed -= new EventHandler(BatchSettingDeviceDialog_Closed);
            this.dgvDeviceList.PreviewMouseRightButtonDown -= new MouseButtonEventHandler(dgvDeviceList_PreviewMouseRightButtonDown);
            BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
        }

        /// <summary>
        /// Unhooks itself first, so a later Loaded does not start a second search; further searches
        /// come only from the re-search button.
        /// </summary>
        void BatchSettingDeviceDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(BatchSettingDeviceDialog_Loaded);
            SearchDevice();
        }

        /// <summary>
        /// Copies a property change made on one row to every selected row. Changes to IsSelected
        /// are ignored, so ticking or select-all never copies anything. The handler does nothing
        /// until at least two rows are selected. For example, with three rows selected, setting
        /// Baudrate to 9600 on one row sets 9600 on all three. The value is read and written by
        /// reflection using the changed property's name, and a null value is not copied.
        /// </summary>
        void BatchSettingDeviceInfo_s_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                return;
            }
            List<BatchSettingDeviceInfo> selectedInfoList = new List<BatchSettingDeviceInfo>();
            if (m_BatchSettingDeviceInfoList.Count > 0)
            {
                foreach (BatchSettingDeviceInfo info in m_BatchSettingDeviceInfoList)
                {
                    if (info.IsSelected)
                    {
                        selectedInfoList.Add(info);
                    }
                }
            }
            if (selectedInfoList.Count > 1)
            {
                // Detached during the copy, because each SetValue below raises the same event and
                // would re-enter this handler once per row. It is attached again after the catch,
                // so a failure still leaves it attached.
                BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                try
                {
                    System.Reflection.PropertyInfo propInfo = sender.GetType().GetProperty(e.PropertyName);
                    if (propInfo != null)
                    {
                        object propValue = propInfo.GetValue(sender, null);
                        if (propValue != null)
                        {
                            foreach (BatchSettingDeviceInfo info in selectedInfoList)
                            {
                                if (info != null)
                                {
                                    System.Reflection.PropertyInfo selectedInfoProp = info.GetType().GetProperty(e.PropertyName);
                                    if (selectedInfoProp != null)
                                    {
                                        selectedInfoProp.SetValue(info, propValue, null);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.WriteLog("批量设置修改属性值出错，原因：" + ex.Message);
                }
                BatchSettingDeviceInfo.s_PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
            }
        }

        /// <summary>
        /// When the pointer is over a grid row, builds a new two-item context menu on each
        /// right-click and opens it at the mouse position.
        /// </summary>
        void dgvDeviceList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = this.dgvDeviceList.RowFromMousePos();
            if (row != null)
            {
                ContextMenu cMenu = new ContextMenu();
                MenuItem mi_IPAddressIncrease = new MenuItem();
                mi_IPAddressIncrease.Header = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.IPAddressIncrease", this);
                mi_IPAddressIncrease.Click += new RoutedEventHandler((object obj, RoutedEventArgs args) =>
                {
                    try
                    {
                        // Detached so that the IP writes below are not copied to every selected
                        // row by the property handler.
                        BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                        string ip = "";
                        // Rows are walked in the grid's current item order. The first selected row
                        // gives the starting IP and keeps it; each later selected row gets the
                        // next address after the previous one.
                        for (int i = 0; i < this.dgvDeviceList.Items.Count; i++)
                        {
                            BatchSettingDeviceInfo info = this.dgvDeviceList.Items[i] as BatchSettingDeviceInfo;
                            if (info != null && info.IsSelected)
                            {
                                if (string.IsNullOrWhiteSpace(ip))
                                {
                                    if (string.IsNullOrWhiteSpace(info.IP))
                                    {
                                        // With no starting IP there is nothing to count from. The
                                        // handler is attached again by hand before the early
                                        // return, because the re-attach after the catch is skipped
                                        // by return.
                                        MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.PlsSettingFirstIP", this));
                                        BatchSettingDeviceInfo.s_PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                                        return;
                                    }
                                    ip = info.IP;
                                }
                                else
                                {
                                    ip = GetNextIP(ip);
                                    info.IP = ip;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.WriteLog("批量设置设备IP地址出错，原因：" + ex.Message);
                    }
                    BatchSettingDeviceInfo.s_PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                });
                cMenu.Items.Add(mi_IPAddressIncrease);

                MenuItem mi_DeviceName = new MenuItem();
                mi_DeviceName.Header = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.DeviceNameIncrease", this);
                mi_DeviceName.Click += new RoutedEventHandler((object obj, RoutedEventArgs args) =>
                {
                    try
                    {
                        // Detached so that each renamed row is not copied over the other selected
                        // rows.
                        BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                        int num = 1;
                        string ip = "";
                        // The base name comes from the first selected row whose name is not blank,
                        // and every selected row, including that first one, gets base-n with n
                        // counting from 1. For example, base Dev and three selected rows give
                        // Dev-1, Dev-2 and Dev-3. A selected row before any non-blank name gets an
                        // empty base, as in -1.
                        for (int i = 0; i < this.dgvDeviceList.Items.Count; i++)
                        {
                            BatchSettingDeviceInfo info = this.dgvDeviceList.Items[i] as BatchSettingDeviceInfo;
                            if (info != null && info.IsSelected)
                            {
                                if (string.IsNullOrWhiteSpace(ip))
                                {
                                    ip = info.DeviceName;
                                }
                                info.DeviceName = ip + "-" + num.ToString();
                                num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.WriteLog("批量设置设备名称出错，原因：" + ex.Message);
                    }
                    BatchSettingDeviceInfo.s_PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                });
                cMenu.Items.Add(mi_DeviceName);
                cMenu.Placement = PlacementMode.MousePoint;
                cMenu.IsOpen = true;
                return;
            }
        }
        /// <summary>
        /// 获得下一个IP地址
        /// </summary>
        private string GetNextIP(string lastIP)
        {
            // Converts the address to a uint and then to its bytes, and adds one starting at the
            // last array byte. A byte at 255 becomes 0 and carries into the previous byte. For
            // example, bytes [a,b,c,254] become [a,b,c,255], and [a,b,c,255] become [a,b,c+1,0].
            // If every byte is 255, all become 0. Which octet the last byte holds depends on
            // DeviceConvertor's conversion with false.
            uint ip = DeviceConvertor.IPStringToUInt(lastIP, false);
            byte[] ipValueArray = BitConverter.GetBytes(ip);
            for (int i = ipValueArray.Length - 1; i >= 0; i--)
            {
                if (ipValueArray[i] >= 255)
                {
                    ipValueArray[i] = 0;
                    continue;
                }
                ipValueArray[i]++;
                break;
            }
            return DeviceConvertor.UIntToIPString(BitConverter.ToUInt32(ipValueArray, 0), false);
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        private void SearchDevice()
        {
            // Shows the searching text and disables re-search until the worker finishes. It clears
            // the old rows and detaches the copy handler, so the property assignments on the new
            // rows below are not copied between rows.
            SearchText = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.Searching", this);
            this.btnReSearch.IsEnabled = false;
            m_BatchSettingDeviceInfoList.Clear();
            BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
            System.Threading.ThreadPool.QueueUserWorkItem((object args) =>
            {
                try
                {
                    // The search fills a 500-entry buffer while holding the shared C2000API lock.
                    // It returns how many entries it found, and zero or less adds no rows.
                    DEVICEINFO[] infoArray = new DEVICEINFO[500];
                    int infoCount = 0;
                    lock (C2000API.s_C2000APILock)
                    {
                        infoCount = C2000API.SearchDevice(infoArray, 500, 2000);
                    }
                    if (infoCount > 0)
                    {
                        for (int i = 0; i < infoCount; i++)
                        {
                            // Guards against a returned count larger than the buffer; only indexes
                            // inside the 500 entries are read.
                            if (infoArray.Length > i)
                            {
                                // A device whose detail query returns null is skipped and gets no
                                // row.
                                BaseDeviceObject device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(infoArray[i], 1000);
                                if (device != null)
                                {
                                    BatchSettingDeviceInfo info = new BatchSettingDeviceInfo();
                                    info.DeviceObject = device;
                                    info.IsSelected = true;
                                    info.DeviceName = device.Name;
                                    info.IP = device.IP;
                                    // Only the first network, socket and COM entries fill the
                                    // row's fields. A missing or empty list leaves those fields at
                                    // their defaults.
                                    if (device.NetWorkList != null && device.NetWorkList.Length > 0)
                                    {
                                        info.SubnetMask = device.NetWorkList[0].IPNetMask;
                                        info.Gateway = device.NetWorkList[0].IPGateway;
                                    }
                                    if (device.SocketList != null && device.SocketList.Length > 0)
                                    {
                                        info.WorkType = device.SocketList[0].WorkMode;
                                        info.C2000Port = device.SocketList[0].LocalPort;
                                        info.ServerAddress = device.SocketList[0].PeerName;
                                        info.ServerPort = device.SocketList[0].PeerPort;
                                        info.IsUseLanraBex = device.SocketList[0].UseSocket == 0 ? false : true;
                                    }
                                    if (device.ComList != null && device.ComList.Length > 0)
                                    {
                                        info.Baudrate = device.ComList[0].Baudrate;
                                        info.DataBit = device.ComList[0].Databit;
                                        info.StopBit = device.ComList[0].Stopbit;
                                        info.ParityBit = device.ComList[0].Parity;
                                        info.IntervalTimeout = device.ComList[0].IntervalTimeout;
                                        info.MaxFrameLength = device.ComList[0].MaxFrameLength;
                                    }
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        m_BatchSettingDeviceInfoList.Add(info);
                                    }));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.WriteLog("批量设置搜索设备出错，原因：" + ex.Message);
                }
                // Runs even if the search threw. The handler is detached before it is attached, so
                // the dialog ends with exactly one subscription even if it was already attached.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    SearchText = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.SearchFinished", this);
                    this.btnReSearch.IsEnabled = true;
                    BatchSettingDeviceInfo.s_PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                    BatchSettingDeviceInfo.s_PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BatchSettingDeviceInfo_s_PropertyChanged);
                }));
            });
        }

        private void btnReSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchDevice();
        }

        /// <summary>
        /// Does nothing when no devices were found. Otherwise it clears every row's result, writes
        /// each selected row's values into its device object, and starts writing those devices; if
        /// none are selected, it asks the user to select one.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_BatchSettingDeviceInfoList.Count > 0)
            {
                List<BatchSettingDeviceInfo> settingDeviceList = new List<BatchSettingDeviceInfo>();
                foreach (BatchSettingDeviceInfo info in m_BatchSettingDeviceInfoList)
                {
                    info.OperationResult = "";
                    if (info.IsSelected && info.DeviceObject != null)
                    {
                        info.DeviceObject.Name = info.DeviceName;
                        info.DeviceObject.IP = info.IP;
                        // Every network entry gets the row's IP, mask and gateway, and static
                        // addressing is switched on.
                        foreach (NetWorkParameters netWork in info.DeviceObject.NetWorkList)
                        {
                            netWork.IPAddr = info.IP;
                            netWork.IPNetMask = info.SubnetMask;
                            netWork.IPGateway = info.Gateway;
                            netWork.UseStaticIP = 1;
                        }
                        // Socket i gets local port C2000Port + i. For example, 4001 with three
                        // sockets gives 4001, 4002 and 4003. All other socket fields are the same
                        // for every socket.
                        for (int i = 0; i < info.DeviceObject.SocketList.Length; i++)
                        {
                            info.DeviceObject.SocketList[i].WorkMode = info.WorkType;
                            info.DeviceObject.SocketList[i].LocalPort = info.C2000Port + i;
                            info.DeviceObject.SocketList[i].PeerName = info.ServerAddress;
                            info.DeviceObject.SocketList[i].PeerPort = info.ServerPort;
                            info.DeviceObject.SocketList[i].UseSocket = (info.IsUseLanraBex == false ? 0 : 1);
                        }
                        // Every COM entry gets the same serial settings from the row.
                        for (int i = 0; i < info.DeviceObject.ComList.Length; i++)
                        {
                            info.DeviceObject.ComList[i].Baudrate = info.Baudrate;
                            info.DeviceObject.ComList[i].Databit = info.DataBit;
                            info.DeviceObject.ComList[i].Stopbit = info.StopBit;
                            info.DeviceObject.ComList[i].Parity = info.ParityBit;
                            info.DeviceObject.ComList[i].IntervalTimeout = info.IntervalTimeout;
                            info.DeviceObject.ComList[i].MaxFrameLength = info.MaxFrameLength;
                        }
                        settingDeviceList.Add(info);
                    }
                }
                if (settingDeviceList.Count > 0)
                {
                    // OK stays disabled until every device has been written. The completion
                    // callback may run on another thread, so it uses BeginInvoke to show the
                    // message and enable OK again on the UI thread.
                    this.btnOK.IsEnabled = false;
                    ThreadPool.QueueUserWorkItem((object args) =>
                    {
                        OnSettingDevice(settingDeviceList, () =>
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.SettingFinished", this));
                                this.btnOK.IsEnabled = true;
                            }));
                        });
                    });
                    return;
                }
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.PlsSelectDevice", this));
            }
        }

        /// <summary>
        /// Writes the devices one after another. It removes the first row from the list, which is
        /// consumed in place, and writes that device. The write callback records the result and
        /// calls this method again with the rest of the list. When the list is empty, the callback
        /// given by btnOK_Click runs once, and an empty list at the first call runs it at once.
        /// </summary>
        private void OnSettingDevice(List<BatchSettingDeviceInfo> settingDeviceList, Action action)
        {
            if (settingDeviceList.Count == 0)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            BatchSettingDeviceInfo info = settingDeviceList[0];
            settingDeviceList.RemoveAt(0);
            // Only models and versions that DeviceModelManager marks as needing it get the
            // password check, sent under the shared C2000API lock before the write.
            if (DeviceModelManager.Singleton.IsVerifyC2000Password((int)(info.DeviceObject.ModelId), info.DeviceObject.Version))
            {
                lock (C2000API.s_C2000APILock)
                {
                    C2000API.VerifyC2000Password(info.DeviceObject.MAC, info.DeviceObject.VerifyPassword, 500);
                }
            }
            DeviceSettingManager.Singleton.SetDeviceDetailInfo(info.DeviceObject, (bool result) =>
            {
                if (result)
                {
                    info.OperationResult = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.SettingSuccess", this);
                }
                else
                {
                    info.OperationResult = MultiLanguageHelper.GetMultiLanguage("BatchSettingDeviceDialog.SettingFail", this);
                }
                OnSettingDevice(settingDeviceList, action);
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        /// <summary>
        /// Each IsSelected change still raises the property event, but the copy handler ignores
        /// IsSelected, so no other values change.
        /// </summary>
        private void m_selectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.m_BatchSettingDeviceInfoList)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Flips each row on its own, so selected rows become unselected and unselected rows become
        /// selected.
        /// </summary>
        private void m_antiselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.m_BatchSettingDeviceInfoList)
            {
                item.IsSelected = !item.IsSelected;
            }
        }

    }
}

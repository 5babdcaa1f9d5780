/*
 * Shows up to 100 LoRa terminal slots of a gateway device in a grid, and lets the user read and
 * write their device points. LoadDeviceInfo chooses an index layout from the device model (base 50
 * for model 631, otherwise 35), clears the rows and subscribes to the terminal points.
 * DevicePoint_PropertyChanged then takes the slot number from each point's name and routes the
 * value into a row field chosen by which 100-wide band, counted from that base, holds the point
 * index. Context-menu items and set controls write single points through
 * DevicePointControlManager, while import and export move a 100-row xls table to and from the
 * device. A thread-pool loop started from the constructor saves history values whenever the change
 * handler raises m_IsSavePointValue and the save checkbox is ticked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using WelneTro.DeviceManagerTool.Common;
using WelneTro.DeviceManagerTool.DevicePointControl;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// LoraTHControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoraTHControl : UserControl
    {
        /// <summary>
        /// The default is Collapsed, so the value only becomes Visible when LoadDeviceInfo loads a
        /// device whose ModelId is 631, and it returns to Collapsed for any other model.
        /// </summary>
        public static readonly DependencyProperty LoraConverterParamVisibilityProperty = DependencyProperty.Register(
                "LoraConverterParamVisibility", typeof(Visibility), typeof(LoraTHControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility LoraConverterParamVisibility
        {
            get => (Visibility)this.GetValue(LoraConverterParamVisibilityProperty);
            set => this.SetValue(LoraConverterParamVisibilityProperty, value);
        }

        /// <summary>
        /// 设备信息
        /// </summary>
        private NetDevice m_CurrentDevice;

        /// <summary>
        /// 设备索引
        /// </summary>
        private int m_DeviceIndex;

        /// <summary>
        /// 导入使用的通信对象
        /// </summary>
        private BaseDeviceCommunication m_ImportCommunication;

        /// <summary>
        /// 设备点集合：索引对应的点信息
        /// </summary>
        private Dictionary<int, LoraTHDevicePointInfo> m_LoraDevicePointInfoDic = new Dictionary<int, LoraTHDevicePointInfo>();

        /// <summary>
        /// 设备点数据：索引对应的设备点数据
        /// </summary>
        private Dictionary<int, DevicePointModel> m_DevicePointDic = new Dictionary<int, DevicePointModel>();

        /// <summary>
        /// 设备点数据操作锁
        /// </summary>
        private object m_DevicePointDicLock = new object();

        /// <summary>
        /// 设备ID的起始索引
        /// </summary>
        private int m_DeviceIDStartIndex = 35;

        /// <summary>
        /// 上传间隔的起始索引
        /// </summary>
        private int m_IntervalStartIndex = 35 + 1000;

        /// <summary>
        /// 温度阈值的起始索引
        /// </summary>
        private int m_TempThresholdStartIndex = 35 + 1100;

        /// <summary>
        /// 湿度阈值的起始索引
        /// </summary>
        private int m_HumThresholdStartIndex = 35 + 1200;

        /// <summary>
        /// 低压报警的起始索引
        /// </summary>
        private int m_LowVolAlarmStartIndex = 35 + 1300;

        /// <summary>
        /// 型号的起始索引
        /// </summary>
        private int m_ModelStartIndex = 35 + 1400;

        /// <summary>
        /// 是否保存点值
        /// </summary>
        private bool m_IsSavePointValue = false;

        /// <summary>
        /// InitializeComponent must run before Init, because Init uses the named XAML elements such
        /// as dgvList and the value-list controls. Init also starts the history-saving loop, so
        /// every instance of this control starts its own endless background loop.
        /// </summary>
        public LoraTHControl()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        void Init()
        {
            // The same 100 row objects go into both the grid's list and m_LoraDevicePointInfoDic.
            // Writing a field through the dictionary therefore changes the object that the grid
            // displays.
            List<LoraTHDevicePointInfo> loraDevicePointInfoList = new List<LoraTHDevicePointInfo>();
            // Slot numbers run from 1 to 100 inclusive, one for each index inside a 100-wide point
            // band. The change handler looks rows up by these keys, so a slot number parsed from a
            // point name outside 1..100 finds no row.
            for (int i = 1; i <= 100; i++)
            {
                LoraTHDevicePointInfo point = new LoraTHDevicePointInfo();
                point.Index = i;
                m_LoraDevicePointInfoDic.Add(i, point);
                loraDevicePointInfoList.Add(point);
            }
            // The grid is bound once here. Later device loads reset and refill the same objects
            // instead of replacing the list.
            this.dgvList.ItemsSource = loraDevicePointInfoList;
            // Each right click builds a fresh context menu whose items act on whichever row is
            // selected when an item is clicked.
            this.dgvList.PreviewMouseRightButtonDown += DgvList_PreviewMouseRightButtonDown;
            this.dgvList.SelectionChanged += DgvList_SelectionChanged;

            // Only this list is cleared before it is filled. The other three lists are only
            // appended to, which is enough because Init runs once per instance. Bandwidth keys 0,
            // 1 and 2 map to 125, 250 and 500 kHz.
            this.bandwidthCtrl.ValueList.Clear();
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(0, "125kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "250kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(2, "500kHz"));

            // Code-rate keys start at 1, not 0: key 1 shows 4/5 and key 4 shows 4/8.
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "4/5"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(2, "4/6"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(3, "4/7"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(4, "4/8"));

            // Work mode key 0 shows transparent pass-through and key 1 shows Modbus conversion.
            this.workModeCtrl.ValueList.Add(new KeyValuePair<long, string>(0, "透传"));
            this.workModeCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "Modbus转换"));

            // Socket mode key 0 shows Server and key 1 shows Client.
            this.socketModeCtrl.ValueList.Add(new KeyValuePair<long, string>(0, "Server"));
            this.socketModeCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "Client"));

            StartSavePointValue();
        }

        /// <summary>
        /// 开始保存点值
        /// </summary>
        void StartSavePointValue()
        {
            // The loop never exits. Once a second it checks m_IsSavePointValue, which
            // DevicePoint_PropertyChanged sets, so one save happens at most about a second after a
            // qualifying point change.
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) =>
            {
                while(true)
                {
                    if(m_IsSavePointValue)
                    {
                        try
                        {
                            bool isSave = false;
                            // The checkbox belongs to the UI thread, so it is read through
                            // Dispatcher.Invoke. Invoke is synchronous, so isSave holds the
                            // checkbox state before the next line runs.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                isSave = this.cbSavePointValue.IsChecked.Value;
                            }));

                            if (isSave)
                            {
                                // The MAC has its ':' and '.' removed, so "AA:BB:CC" becomes
                                // "AABBCC". btnQuery_Click normalizes the MAC the same way, which
                                // keeps saved and queried history under the same key. If no device
                                // is loaded yet, this line throws, and the catch below logs the
                                // exception.
                                string mac = m_CurrentDevice.MACAddress.Replace(":", "").Replace(".", "");
                                if (!string.IsNullOrWhiteSpace(mac))
                                {
                                    DateTime time = DateTime.Now;
                                    // Every value in one pass shares a single timestamp, so a save
                                    // forms one snapshot of all terminal points.
                                    List<HistoryDevicePointValue> historyPointValueList = new List<HistoryDevicePointValue>();
                                    foreach(var item in m_DevicePointDic)
                                    {
                                        // Only points at or above the device-ID base are saved.
                                        // These are the per-terminal bands, not the gateway's own
                                        // lower-numbered points.
                                        if (item.Key >= m_DeviceIDStartIndex)
                                        {
                                            HistoryDevicePointValue historyPointValue = new HistoryDevicePointValue();
                                            historyPointValue.MAC = mac;
                                            historyPointValue.Index = item.Key;
                                            historyPointValue.Value = item.Value.DevicePointValue;
                                            historyPointValue.Time = time;
                                            historyPointValueList.Add(historyPointValue);
                                        }
                                    }

                                    // An empty list skips the helper call entirely, so nothing is
                                    // logged for a device with no terminal points.
                                    if(historyPointValueList.Count > 0)
                                    {
                                        bool saved = HistoryPointValueHelper.Single.SaveHistoryDevicePointValues(historyPointValueList);
                                        TestHelper.OutputMsg($"保存历史点值，MAC：{mac} 数量：{historyPointValueList.Count} 结果：{saved}", true);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TestHelper.OutputMsg("保存历史点值失败：" + ex.ToString(), true);
                        }

                        // The flag is cleared after every attempt, whether it saved, failed with
                        // an exception or found the checkbox unticked. Another qualifying point
                        // change is needed before the next save.
                        m_IsSavePointValue = false;
                    }

                    Thread.Sleep(1000);
                }
            }));
        }

        /// <summary>
        /// 选择项改变时
        /// </summary>
        private void DgvList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
        }

        /// <summary>
        /// 鼠标右键点击事件
        /// </summary>
        private void DgvList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This returns before building a menu when no row is selected. Every menu handler
            // below reads SelectedItem again when it is clicked.
            if (this.dgvList.SelectedItem == null)
                return;

            LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
            if (selectedItem != null)
            {
                ContextMenu cmenu = new ContextMenu();

                //解绑
                MenuItem unbindingMenu = new MenuItem();
                unbindingMenu.Header = "解绑";
                unbindingMenu.Click += UnbindingMenuItem_Click;
                cmenu.Items.Add(unbindingMenu);

                //设置ID
                MenuItem setDeviceIDMenuItem = new MenuItem();
                setDeviceIDMenuItem.Header = "添加待绑定终端ID";
                setDeviceIDMenuItem.Click += SetDeviceIDMenuItem_Click;
                cmenu.Items.Add(setDeviceIDMenuItem);

                //设置间隔
                MenuItem setIntervalMenuItem = new MenuItem();
                setIntervalMenuItem.Header = "设置上传间隔";
                setIntervalMenuItem.Click += SetIntervalMenuItem_Click;
                cmenu.Items.Add(setIntervalMenuItem);

                // ModelId is text produced by the change handler as "0x" plus four uppercase hex
                // digits. ToUpper lets it match the "0X..." literals. For these two models the
                // menu offers sensitivity, which writes the temperature-threshold point, instead
                // of separate temperature and humidity thresholds. An empty ModelId, as left by
                // LoadDeviceInfo, takes the threshold branch.
                if (selectedItem.ModelId.ToUpper() == "0X436C" || selectedItem.ModelId.ToUpper() == "0X4370")
                {
                    //设置灵敏度
                    MenuItem setSensitivityMenuItem = new MenuItem();
                    setSensitivityMenuItem.Header = "设置灵敏度";
                    setSensitivityMenuItem.Click += SetSensitivityMenuItem_Click;
                    cmenu.Items.Add(setSensitivityMenuItem);
                }
                else
                {
                    //设置温度阈值
                    MenuItem setTemperatureThresholdMenuItem = new MenuItem();
                    setTemperatureThresholdMenuItem.Header = "设置温度阈值";
                    setTemperatureThresholdMenuItem.Click += SetTemperatureThresholdMenuItem_Click;
                    cmenu.Items.Add(setTemperatureThresholdMenuItem);

                    //设置湿度阈值
                    MenuItem setHumidityThresholdMenuItem = new MenuItem();
                    setHumidityThresholdMenuItem.Header = "设置湿度阈值";
                    setHumidityThresholdMenuItem.Click += SetHumidityThresholdMenuItem_Click;
                    cmenu.Items.Add(setHumidityThresholdMenuItem);
                }

                //设置低压阈值
                MenuItem setLowVoltageThresholdMenuItem = new MenuItem();
                setLowVoltageThresholdMenuItem.Header = "设置低压阈值";
                setLowVoltageThresholdMenuItem.Click += SetLowVoltageThresholdMenuItem_Click;
                cmenu.Items.Add(setLowVoltageThresholdMenuItem);

                //设置温度补偿
                if (this.columnTemperatureCompensation.Visibility == System.Windows.Visibility.Visible)
                {
                    MenuItem setTemperatureCompensationMenuItem = new MenuItem();
                    setTemperatureCompensationMenuItem.Header = "设置温度补偿";
                    setTemperatureCompensationMenuItem.Click += SetTemperatureCompensationMenuItem_Click;
                    cmenu.Items.Add(setTemperatureCompensationMenuItem);
                }

                //设置湿度补偿
                if (this.columnHumidityCompensation.Visibility == System.Windows.Visibility.Visible)
                {
                    MenuItem setHumidityCompensationMenuItem = new MenuItem();
                    setHumidityCompensationMenuItem.Header = "设置湿度补偿";
                    setHumidityCompensationMenuItem.Click += SetHumidityCompensationMenuItem_Click;
                    cmenu.Items.Add(setHumidityCompensationMenuItem);
                }

                // MousePoint opens the menu at the cursor. Setting IsOpen shows it without
                // attaching it to the grid.
                cmenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                cmenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 设置湿度补偿
        /// </summary>
        private void SetHumidityCompensationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The slot number (1..100) becomes a 0-based offset into the
                    // humidity-compensation band at base + 1600. For example, with base 50 (model
                    // 631), row 3 gives 2 + 50 + 1600 = 1652. The point is found by a linear scan
                    // of the device's own point list. If no point has that index, nothing opens.
                    int index = selectedItem.Index - 1 + this.m_DeviceIDStartIndex + 1600;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if(point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "设置湿度补偿",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            // ShowDialog blocks until the dialog closes. The dialog performs the
                            // write itself and shows the success or failure tip.
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// 设置温度补偿
        /// </summary>
        private void SetTemperatureCompensationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // This uses the temperature-compensation band at base + 1500. For example,
                    // with base 50, row 1 gives 0 + 50 + 1500 = 1550.
                    int index = selectedItem.Index - 1 + this.m_DeviceIDStartIndex + 1500;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if(point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "设置温度补偿",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch 
            {
            }
        }
         
        /// <summary>
        /// 设置灵敏度
        /// </summary>
        private void SetSensitivityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // Sensitivity has no band of its own; it writes the temperature-threshold
                    // point of the slot. For example, with base 35, row 10 gives 9 + 1135 = 1144.
                    int index = selectedItem.Index - 1 + this.m_TempThresholdStartIndex;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == index)
                        {
                            // The dialog offers the values of the Sensitivity enum as its choices,
                            // and this dialog uses 0.01 as its last argument where the other
                            // setters pass 1.
                            List<KeyValuePair<int,string>> sensitivityList = EnumHelper.ConvertEnumList(typeof(Sensitivity), null);
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, sensitivityList, 0.01)
                            {
                                Header = "设置灵敏度",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        private void UnbindingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row is read inside the confirmation callback. If the selection changes while
                // the prompt is open, the row selected at confirmation time is unbound.
                UiMessageBox.ShowDialog("是否解除绑定?", "提示", UiMessageButtons.OKCancel, (dialogResult) => {
                    if (dialogResult == DialogResult.OK)
                    {
                        LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                        if (selectedItem != null)
                        {
                            // Unbinding writes 0 to the slot's device-ID point, at base + slot -
                            // 1. For example, with base 35, slot 1 is index 35. This is the same
                            // point that SetDeviceIDMenuItem_Click and
                            // bindingCtrl_SettingPointValue write.
                            int index = selectedItem.Index - 1 + this.m_DeviceIDStartIndex;
                            DevicePointModel point = null;
                            foreach (var item in m_CurrentDevice.DevicePointList)
                            {
                                if(item.DevicePointIndex == index)
                                {
                                    point = item;
                                    break;
                                }
                            }

                            if (point != null)
                            {
                                // The write reports through a callback. Its result is shown via
                                // Dispatcher.BeginInvoke, so the message box opens on the UI
                                // thread whichever thread runs the callback.
                                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                                    0, (result) =>
                                    {
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (result)
                                            {
                                                UiMessageBox.ShowDialog("解绑成功!");
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog("解绑失败!");
                                            }
                                        }));
                                    });
                            }
                        }
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置上传间隔
        /// </summary>
        private void SetIntervalMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The upload-interval band starts at base + 1000. For example, with base 35,
                    // row 5 gives 4 + 1035 = 1039.
                    int index = selectedItem.Index - 1 + this.m_IntervalStartIndex;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                PointValueVerify = new PointValueVerifyAction((value, action) =>
                                {
                                    int intValue = 0;
                                    // The multiple-of-10 test runs before the minimum test, so 25
                                    // is rejected outright, 20 asks for confirmation and 60
                                    // passes. A negative multiple such as -10 passes the first
                                    // test and reaches the confirmation prompt.
                                    if (int.TryParse(value.ToString(), out intValue))
                                    {
                                        //验证间隔必须是10秒的倍数
                                        if (intValue % 10 != 0)
                                        {
                                            UiMessageBox.ShowDialog("请填写数值为10秒的倍数(如60秒、70秒、80秒等)", "提示");
                                            if (action != null)
                                            {
                                                action(false);
                                            }

                                            return;
                                        }
                                        //验证30秒
                                        else if(intValue < 30)
                                        {
                                            // The return below leaves the verifier before the
                                            // prompt is answered. The OK or Cancel callback calls
                                            // action later with the user's choice.
                                            UiMessageBox.ShowDialog("设置上传间隔过小，建议输入数值大于30秒，是否继续设置?", "提示", UiMessageButtons.OKCancel, (dialogResult) =>
                                            {
                                                if(dialogResult == DialogResult.OK)
                                                {
                                                    if (action != null)
                                                    {
                                                        action(true);
                                                    }
                                                }
                                                else
                                                {
                                                    if (action != null)
                                                    {
                                                        action(false);
                                                    }
                                                }
                                            });

                                            return;
                                        }
                                        else
                                        {
                                            if (action != null)
                                            {
                                                action(true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Text that does not parse as an int is passed through
                                        // with true, so any further checking is left to the
                                        // dialog.
                                        if (action != null)
                                        {
                                            action(true);
                                        }
                                    }
                                }),
                                Header = "设置上传间隔",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置低压阈值
        /// </summary>
        private void SetLowVoltageThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The low-voltage threshold band starts at base + 1300. For example, with base
                    // 35, row 2 gives 1 + 1335 = 1336.
                    int index = selectedItem.Index - 1 + this.m_LowVolAlarmStartIndex;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "设置低压阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置湿度阈值
        /// </summary>
        private void SetHumidityThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The humidity-threshold band starts at base + 1200. For example, with base
                    // 50, row 1 gives 0 + 1250 = 1250.
                    int index = selectedItem.Index - 1 + this.m_HumThresholdStartIndex;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "设置湿度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置温度阈值
        /// </summary>
        private void SetTemperatureThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The temperature-threshold band starts at base + 1100. The sensitivity item
                    // writes this same point for its two models.
                    int index = selectedItem.Index - 1 + this.m_TempThresholdStartIndex;
                    foreach (var point in m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "设置温度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 设置待绑定的ID
        /// </summary>
        private void SetDeviceIDMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selectedItem != null)
                {
                    // The device-ID band starts at the base itself, so slot n maps to base + n -
                    // 1.
                    int index = selectedItem.Index - 1 + this.m_DeviceIDStartIndex;
                    foreach(var point in m_CurrentDevice.DevicePointList)
                    {
                        if(point.DevicePointIndex == index)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(m_CurrentDevice,
                                point, null, null, 1)
                            {
                                Header = "添加待绑定终端ID",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            };
                            dialog.ShowDialog();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 加载点信息
        /// </summary>
        public void LoadDeviceInfo(NetDevice device)
        {
            m_DeviceIndex++;

            // The model decides the base that every band is offset from. For model 631 the base is
            // 50, giving interval 1050, temperature threshold 1150, humidity threshold 1250, low
            // voltage 1350 and model 1450. For any other model the base is 35, giving 1035, 1135,
            // 1235, 1335 and 1435. These fields must be set before the points are subscribed and
            // before the new dictionary is installed, because the range tests below read them.
            if (device.ModelId == 631)
            {
                this.columnTemperatureCompensation.Visibility = System.Windows.Visibility.Visible;
                this.columnHumidityCompensation.Visibility = System.Windows.Visibility.Visible;
                this.LoraConverterParamVisibility = Visibility.Visible;

                m_DeviceIDStartIndex = 50;
                m_IntervalStartIndex = m_DeviceIDStartIndex + 1000;
                m_TempThresholdStartIndex = m_DeviceIDStartIndex + 1100;
                m_HumThresholdStartIndex = m_DeviceIDStartIndex + 1200;
                m_LowVolAlarmStartIndex = m_DeviceIDStartIndex + 1300;
                m_ModelStartIndex = m_DeviceIDStartIndex + 1400;
            }
            else
            {
                this.columnTemperatureCompensation.Visibility = System.Windows.Visibility.Collapsed;
                this.columnHumidityCompensation.Visibility = System.Windows.Visibility.Collapsed;
                this.LoraConverterParamVisibility = Visibility.Collapsed;

                m_DeviceIDStartIndex = 35;
                m_IntervalStartIndex = 35 + 1000;
                m_TempThresholdStartIndex = 35 + 1100;
                m_HumThresholdStartIndex = 35 + 1200;
                m_LowVolAlarmStartIndex = 35 + 1300;
                m_ModelStartIndex = 35 + 1400;
            }

            // All 100 rows are blanked so nothing from the previous device stays visible. An empty
            // ModelId also makes the context menu take its threshold branch until a model point
            // reports.
            foreach (var item in m_LoraDevicePointInfoDic)
            {
                item.Value.FullName = "";
                item.Value.Status = "";
                item.Value.ModelId = "";
                item.Value.DeviceID = "";
                item.Value.Temperature = "";
                item.Value.Humidity = "";
                item.Value.Voltage = "";
                item.Value.Interval = "";
                item.Value.RssiEnd = "";
                item.Value.RssiCo = "";
                item.Value.Model = "";
                item.Value.Version = "";
                item.Value.LowVoltageAlarm = "";
                item.Value.UploadIndex = "";
                item.Value.UpdateTime = "";
                item.Value.Times = "";
                item.Value.TemperatureThreshold = "";
                item.Value.HumidityThreshold = "";
                item.Value.LowVoltageThreshold = "";
                item.Value.TemperatureCompensation = "";
                item.Value.HumidityCompensation = "";
            }

            // The old points are unsubscribed under the lock, so values from the previous device
            // stop reaching the rows. Removing a handler that was never added, as for points below
            // the base, has no effect.
            lock (m_DevicePointDicLock)
            {
                foreach (var item in m_DevicePointDic)
                {
                    item.Value.PropertyChanged -= DevicePoint_PropertyChanged;
                }

                m_DevicePointDic.Clear();
            }

            m_CurrentDevice = device;
            if (device != null && device.DevicePointList != null)
            {
                // The new map is filled in a local dictionary and swapped in under the lock at the
                // end. A reader holding the lock therefore sees either the cleared map or the
                // complete new one.
                Dictionary<int, DevicePointModel> devicePointDic = new Dictionary<int, DevicePointModel>();
                foreach (var item in device.DevicePointList)
                {
                    // Only terminal points, at or above the base, are subscribed, but every point
                    // goes into the map. Removing the handler before adding it stops a point
                    // object that is loaded twice from raising the handler twice. If two points
                    // share an index, the later one wins.
                    if (item.DevicePointIndex >= this.m_DeviceIDStartIndex)
                    {
                        item.PropertyChanged -= DevicePoint_PropertyChanged;
                        item.PropertyChanged += DevicePoint_PropertyChanged;
                    }
                    devicePointDic[item.DevicePointIndex] = item;
                }

                // Each set control in spControlList is bound to the point whose index equals its
                // PointIndex. A control with no matching point keeps its previous binding.
                foreach (var item in this.spControlList.Children)
                {
                    BaseSetPointControl ctrl = item as BaseSetPointControl;
                    if (ctrl != null)
                    {
                        DevicePointModel point = null;
                        if (devicePointDic.TryGetValue(ctrl.PointIndex, out point))
                        {
                            ctrl.BindingDevicePoint(point, false);
                        }
                    }
                }

                lock (m_DevicePointDicLock)
                {
                    m_DevicePointDic = devicePointDic;
                }
            }
        }

        /// <summary>
        /// 设备点数值改变时触发的事件
        /// </summary>
        private void DevicePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to DevicePointValue on points that belong to the current device are
            // handled. This ignores other property changes and any point outside the current
            // device's list.
            DevicePointModel pointInfo = sender as DevicePointModel;
            if (pointInfo != null && e.PropertyName == "DevicePointValue" && m_CurrentDevice.DevicePointList.Contains(pointInfo))
            {
                //索引
                int indexItem = GetIndex(pointInfo.DevicePointName);
                if (indexItem > 0)
                {
                    LoraTHDevicePointInfo devicePointInfo = null;
                    if (this.m_LoraDevicePointInfoDic.TryGetValue(indexItem, out devicePointInfo))
                    {
                        //更新时间
                        devicePointInfo.UpdateTime = DateTime.Now.ToString("HH:mm:ss");

                        //ID
                        if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 100)
                        {
                            devicePointInfo.DeviceID = pointInfo.DevicePointValue;
                        }
                        //状态
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 100 && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 200)
                        {
                            // Status takes the point's description text rather than its raw value,
                            // unlike every other band.
                            devicePointInfo.Status = pointInfo.DevicePointDescription;
                        }
                        //RSSI_End
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 200 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 300)
                        {
                            devicePointInfo.RssiEnd = pointInfo.DevicePointValue;
                        }
                        //RSSI_CO
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 300 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 400)
                        {
                            devicePointInfo.RssiCo = pointInfo.DevicePointValue;
                        }
                        //温度
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 400 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 500)
                        {
                            string tempValue = pointInfo.DevicePointValue;
                            // Only these two exact strings become "-". Any other text, including
                            // the same number written differently, is shown as it is. The humidity
                            // and voltage branches below apply the same rule.
                            if (tempValue == "655.35" || tempValue == "327.68")
                            {
                                tempValue = "-";
                            }
                            devicePointInfo.Temperature = tempValue;
                        }
                        //湿度
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 500 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 600)
                        {
                            string humValue = pointInfo.DevicePointValue;
                            if (humValue == "655.35" || humValue == "327.68")
                            {
                                humValue = "-";
                            }
                            devicePointInfo.Humidity = humValue;
                        }
                        //电压
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 600 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 700)
                        {
                            string voltageValue = pointInfo.DevicePointValue;
                            if (voltageValue == "655.35" || voltageValue == "327.68")
                            {
                                voltageValue = "-";
                            }
                            devicePointInfo.Voltage = voltageValue;
                        }
                        //低压报警
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 700 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 800)
                        {
                            devicePointInfo.LowVoltageAlarm = pointInfo.DevicePointValue;
                        }
                        //上传包序号
                        else if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 800 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 900)
                        {
                            devicePointInfo.UploadIndex = pointInfo.DevicePointValue;
                        }
                        //上传次数
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 900 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1000)
                        {
                            devicePointInfo.Times = pointInfo.DevicePointValue;
                        }
                        //设置间隔
                        else if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1000 &&
                        pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1100)
                        {
                            devicePointInfo.Interval = pointInfo.DevicePointValue;
                        }
                        //设置温度阈值
                        else if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1100
                        && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1200)
                        {
                            devicePointInfo.TemperatureThreshold = pointInfo.DevicePointValue;
                        }
                        //设置湿度阈值
                        else if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1200
                        && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1300)
                        {
                            devicePointInfo.HumidityThreshold = pointInfo.DevicePointValue;
                        }
                        //设置低压阈值
                        else if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1300
                        && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1400)
                        {
                            devicePointInfo.LowVoltageThreshold = pointInfo.DevicePointValue;
                        }
                        //温度补偿
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1500
                        && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1600)
                        {
                            devicePointInfo.TemperatureCompensation = pointInfo.DevicePointValue;
                        }
                        //湿度补偿
                        else if (pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1600
                        && pointInfo.DevicePointIndex < this.m_DeviceIDStartIndex + 1700)
                        {
                            devicePointInfo.HumidityCompensation = pointInfo.DevicePointValue;
                        }
                        //型号
                        else if (pointInfo.DevicePointIndex >= this.m_ModelStartIndex && pointInfo.DevicePointIndex <= this.m_ModelStartIndex + 100)
                        {
                            // The model band is tested last and uses an inclusive upper bound. The
                            // value is parsed as an int and formatted as four uppercase hex
                            // digits, so 255 becomes "0x00FF". Text that does not parse leaves
                            // ModelId unchanged.
                            int modelIdValue = 0;
                            if (int.TryParse(pointInfo.DevicePointValue, out modelIdValue))
                            {
                                devicePointInfo.ModelId = string.Format("0x{0}", modelIdValue.ToString("X4"));
                            }
                        }
                    }

                    // This test sits outside the row lookup, so any point at or above base + 1400
                    // raises the save flag even if its slot number has no row. The saver thread
                    // clears the flag after one attempt.
                    if(pointInfo.DevicePointIndex >= this.m_DeviceIDStartIndex + 1400)
                    {
                        //此时前面包括上面的值已经获取到，可以保存点值了
                        this.m_IsSavePointValue = true;
                    }
                }
            }
        }

        /// <summary>
        /// 获取索引
        /// </summary>
        /// <param name="devicePointName">点名称</param>
        private int GetIndex(string devicePointName)
        {
            // Both markers stay at -1 until a digit is seen. This distinguishes "no digits" from a
            // run at position 0.
            int startIndex = -1;
            int endIndex = -1;
            // The scan skips leading non-digits and stops at the first non-digit after a run. For
            // "T_12_Temp3" the run is "12", and the trailing 3 is never reached.
            for (int i = 0; i < devicePointName.Length; i++)
            {
                char ch = devicePointName[i];
                if (Char.IsNumber(ch))
                {
                    if (startIndex == -1)
                    {
                        startIndex = i;
                    }
                    endIndex = i;
                }
                else
                {
                    if (startIndex >= 0)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            // An empty or digit-free name returns 0. A run too long for an int, or digits from
            // Char.IsNumber that int.TryParse does not accept, also return 0. A null name throws
            // on Length.
            if (startIndex >= 0 && endIndex >= startIndex)
            {
                string valueStr = devicePointName.Substring(startIndex, endIndex - startIndex + 1);
                int value = 0;
                if (int.TryParse(valueStr, out value))
                {
                    return value;
                }
            }

            return 0;
        }

        /// <summary>
        /// 设置点值事件
        /// </summary>
        private void SetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            // Only set controls that derive from BaseSetPointControl are handled. Any other sender
            // is ignored.
            BaseSetPointControl ctrl = sender as BaseSetPointControl;
            if (ctrl == null)
            {
                return;
            }

            DevicePointModel point = this.GetDevicePoint(ctrl);
            if (point != null)
            {
                // Out-of-range values are refused locally before any write. For example, with
                // MinValue 0 and MaxValue 100, entering 150 shows the range message and nothing is
                // sent.
                if (ctrl.Value < point.MinValue || ctrl.Value > (long)point.MaxValue)
                {
                    UiMessageBox.ShowDialog(string.Format("超出可设置的范围(范围是：{0}~{1})", point.MinValue, point.MaxValue), "提示");
                    return;
                }

                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                    ctrl.Value, (result) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (result)
                            {
                                // After a successful write to point index 18, the written value is
                                // also copied into m_CurrentDevice.Id, so the local device object
                                // matches the device.
                                if (ctrl.PointIndex == 18)
                                {
                                    if (m_CurrentDevice != null)
                                    {
                                        m_CurrentDevice.Id = (int)ctrl.Value;
                                    }
                                }

                                // The message is built from the control's button name plus a
                                // success or failure suffix and then passed through the
                                // multi-language lookup.
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}成功!", ctrl.SetButtonName)));
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}失败!", ctrl.SetButtonName)));
                            }
                        }));
                    });
            }
        }

        /// <summary>
        /// 设置点值事件
        /// </summary>
        private void StringSetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            StringSetPointControl ctrl = sender as StringSetPointControl;
            if (ctrl == null)
            {
                return;
            }

            // This handler sends the control's Value without the range check that numeric controls
            // get.
            DevicePointModel point = this.GetDevicePoint(ctrl);
            if (point != null)
            {
                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                ctrl.Value, (result) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}成功!", ctrl.SetButtonName)));
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}失败!", ctrl.SetButtonName)));
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// 十六进制设置点值事件
        /// </summary>
        private void HexSetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            HexInputSetPointControl ctrl = sender as HexInputSetPointControl;
            if (ctrl == null)
            {
                return;
            }

            DevicePointModel point = this.GetDevicePoint(ctrl);
            if (point != null)
            {
                // Blank input is refused with a prompt for the gateway ID before any parsing.
                if(string.IsNullOrWhiteSpace(ctrl.StringValue))
                {
                    UiMessageBox.ShowDialog("请输入网关ID!");
                    return;
                }

                uint value = 0;
                try
                {
                    // The input is parsed as base-16, so "1A2B" becomes 6699. Convert also accepts
                    // a leading "0x". Invalid characters or a value larger than a uint throw and
                    // show the input-error message.
                    value = Convert.ToUInt32(ctrl.StringValue, 16);
                }
                catch
                {
                    UiMessageBox.ShowDialog("网关ID输入不正确!");
                    return;
                }

                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                value, (result) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}成功!", ctrl.SetButtonName)));
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(string.Format("{0}失败!", ctrl.SetButtonName)));
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// 校时事件
        /// </summary>
        private void checkTimeCtrl_SettingPointValue(object sender, EventArgs e)
        {
            // The current local time is turned into a timestamp by DevicePointValueManager and
            // written to the point bound to checkTimeCtrl.
            int timeStamp = DevicePointValueManager.Single.DateTimeToTimeStamp(DateTime.Now);
            DevicePointModel point = this.GetDevicePoint(this.checkTimeCtrl);
            if (point != null)
            {
                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                    timeStamp, (result) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (result)
                            {
                                UiMessageBox.ShowDialog("校时成功!");
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("校时失败!");
                            }
                        }));
                    });
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        private void bindingCtrl_SettingPointValue(object sender, EventArgs e)
        {
            // Binding needs a selected row, because the target point is that slot's device-ID
            // point.
            LoraTHDevicePointInfo selectedItem = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
            if (selectedItem == null)
            {
                UiMessageBox.ShowDialog("请选择需要绑定的终端!");
                return;
            }

            DevicePointModel point = null;
            lock (m_DevicePointDicLock)
            {
                // The device-ID point for slot n is looked up in the map under the lock at base +
                // n - 1. This is the same point the context-menu ID and unbinding items write.
                int index = selectedItem.Index - 1 + m_DeviceIDStartIndex;
                if(!m_DevicePointDic.TryGetValue(index, out point))
                {
                    point = null;
                }
            }
            if (point != null)
            {
                // The value typed into bindingCtrl is written as the slot's terminal ID.
                long value = this.bindingCtrl.Value;
                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                    value, (result) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (result)
                            {
                                UiMessageBox.ShowDialog("绑定成功!");
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("绑定失败!");
                            }
                        }));
                    });
            }
        }

        /// <summary>
        /// 获取设备点
        /// </summary>
        private DevicePointModel GetDevicePoint(BaseSetPointControl ctrl)
        {
            if (ctrl == null)
            {
                return null;
            }

            // A point already bound to the control is preferred. Only when none is bound is the
            // map searched by the control's PointIndex, under the lock. The result is null if
            // neither yields a point.
            DevicePointModel point = ctrl.CurrentDevicePoint;
            if (point == null)
            {
                lock (m_DevicePointDicLock)
                {
                    if (!m_DevicePointDic.TryGetValue(ctrl.PointIndex, out point))
                    {
                        point = null;
                    }
                }
            }

            return point;
        }

        /// <summary>
        /// 查询历史点值
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            //查询
            QueryLoraTHHistoryPointValueDialog queryDialog = new QueryLoraTHHistoryPointValueDialog(
                m_CurrentDevice.MACAddress.Replace(":", "").Replace(".", ""), m_CurrentDevice.DevicePointList);
            queryDialog.ShowDialog();
        }

        /// <summary>
        /// 导入
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "*.xls|*.xls";
            // Nothing happens if the file dialog is cancelled.
            if ((bool)dlg.ShowDialog())
            {
                try
                {
                    DataTable dt = ExcelHepler.Import(dlg.FileName, true);
                    if (dt == null)
                    {
                        UiMessageBox.ShowDialog("导入失败!");
                        return;
                    }

                    // The file must have at least seven columns and exactly 100 data rows, which
                    // is the shape that btnExport_Click writes.
                    if (dt.Columns.Count < 7)
                    {
                        UiMessageBox.ShowDialog("导入失败：文件格式不正确");
                        return;
                    }

                    // Exactly 100 rows are required, one for each slot in the ID, interval and
                    // threshold bands sent below.
                    if (dt.Rows.Count != 100)
                    {
                        UiMessageBox.ShowDialog("导入失败：文件格式不正确");
                        return;
                    }

                    uint gateId = 0;
                    List<byte> idList = new List<byte>();
                    List<byte> timeList = new List<byte>();
                    List<byte> tempList = new List<byte>();
                    List<byte> humList = new List<byte>();
                    List<byte> alarmList = new List<byte>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // The gateway ID is read from the first row only. The values in that
                        // column on later rows are ignored.
                        if (i == 0)
                        {
                            //网关ID
                            gateId = Convert.ToUInt32(dt.Rows[i][0].ToString().Trim());
                        }

                        //通道
                        int index = Convert.ToInt32(dt.Rows[i][1].ToString().Trim()) - 1;
                        //ID
                        int deviceId = Convert.ToInt32(dt.Rows[i][2].ToString().Trim());
                        //上传间隔
                        int interval = Convert.ToInt32(dt.Rows[i][3].ToString().Trim());
                        // Intervals are rounded up to the next multiple of 10. For example, 45
                        // becomes 45 + (10 - 5) = 50, and 60 stays 60. For a negative value the
                        // remainder is not positive, so it is left unchanged.
                        if(interval % 10 > 0)
                        {
                            interval = interval + (10 - interval % 10);
                        }
                        //温度阀值
                        double tempThreshold = Convert.ToDouble(dt.Rows[i][4].ToString().Trim());
                        //湿度阀值
                        double humThreshold = Convert.ToDouble(dt.Rows[i][5].ToString().Trim());
                        //低压阀值
                        int lowVolAlarm = Convert.ToInt32(dt.Rows[i][6].ToString().Trim());

                        //ID
                        int deviceIDIndex = m_DeviceIDStartIndex + index;
                        // Each value is encoded with the byte layout of its own point. A missing
                        // point or a failed conversion aborts the whole import before anything is
                        // sent. Non-numeric cells throw in Convert and end in the outer catch.
                        byte[] deviceIDBytes = DevicePointValueToBytes(deviceIDIndex, deviceId);
                        if (deviceIDBytes == null)
                        {
                            UiMessageBox.ShowDialog("导入失败：数据转换失败");
                            return;
                        }
                        idList.AddRange(deviceIDBytes);
                        //时间间隔
                        int intervalIndex = m_IntervalStartIndex + index;
                        byte[] intervalBytes = DevicePointValueToBytes(intervalIndex, interval);
                        if (intervalBytes == null)
                        {
                            UiMessageBox.ShowDialog("导入失败：数据转换失败");
                            return;
                        }
                        timeList.AddRange(intervalBytes);
                        //温度阀值
                        int tempIndex = m_TempThresholdStartIndex + index;
                        byte[] tempBytes = DevicePointValueToBytes(tempIndex, tempThreshold);
                        if (tempBytes == null)
                        {
                            UiMessageBox.ShowDialog("导入失败：数据转换失败");
                            return;
                        }
                        tempList.AddRange(tempBytes);
                        //湿度阀值
                        int humIndex = m_HumThresholdStartIndex + index;
                        byte[] humBytes = DevicePointValueToBytes(humIndex, humThreshold);
                        if (humBytes == null)
                        {
                            UiMessageBox.ShowDialog("导入失败：数据转换失败");
                            return;
                        }
                        humList.AddRange(humBytes);
                        //低压阀值
                        int lowVolAlarmIndex = m_LowVolAlarmStartIndex + index;
                        byte[] lowVolAlarmBytes = DevicePointValueToBytes(lowVolAlarmIndex, lowVolAlarm);
                        if (lowVolAlarmBytes == null)
                        {
                            UiMessageBox.ShowDialog("导入失败：数据转换失败");
                            return;
                        }
                        alarmList.AddRange(lowVolAlarmBytes);
                    }

                    // The import button is disabled and the loading overlay shown before the
                    // background work starts. ImportFinished restores both on every exit path of
                    // that work.
                    this.btnImport.IsEnabled = false;
                    this.gridLoading.Visibility = System.Windows.Visibility.Visible;
                    // The device is captured here, so a LoadDeviceInfo call during the import does
                    // not change which device receives the writes.
                    var currentDevice = m_CurrentDevice;
                    ThreadPool.QueueUserWorkItem(new WaitCallback((obj) =>
                    {
                        try
                        {
                            // Device network information is fetched first when the device has none
                            // yet, presumably so that GetCommunication has what it needs to
                            // connect.
                            if (!currentDevice.IsGetData)
                            {
                                DeviceSettingManager.Single.GetNetWorkDeviceInfo(currentDevice);
                            }

                            DevicePointControlManager.Single.GetCommunication(null, currentDevice, (comm,
                                isNewCommunicator) =>
                            {
                                try
                                {
                                    // A null communication object means no connection was
                                    // obtained. The import ends as failed with no message.
                                    if (comm == null)
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    // The gateway ID is encoded with the layout of point 24, the
                                    // same point that btnExport_Click reads for the gateway ID
                                    // column.
                                    byte[] gateIdBytes = DevicePointValueToBytes(24, gateId);
                                    if (gateIdBytes == null)
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }
                                    // The batch writes run in a fixed order and stop at the first
                                    // failure. A write that has already succeeded is not undone.
                                    // The target addresses are fixed numbers and do not depend on
                                    // the model base; only the byte encoding does.
                                    if(!comm.BatchSetDevicePoint(906, 2, 16, gateIdBytes))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    // The ID bytes go out in two halves. GetRange needs at least
                                    // 400 bytes in idList, that is four bytes per ID across 100
                                    // rows. A shorter encoding throws, and the catch reports the
                                    // failure.
                                    if (!comm.BatchSetDevicePoint(1000, 100, 16, idList.GetRange(0, 200).ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    if (!comm.BatchSetDevicePoint(1100, 100, 16, idList.GetRange(200, 200).ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    // The interval, temperature, humidity and low-voltage lists
                                    // are each sent whole, one block per setting.
                                    if (!comm.BatchSetDevicePoint(2300, 100, 16, timeList.ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    if (!comm.BatchSetDevicePoint(2400, 100, 16, tempList.ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    if (!comm.BatchSetDevicePoint(2500, 100, 16, humList.ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    if (!comm.BatchSetDevicePoint(2600, 100, 16, alarmList.ToArray()))
                                    {
                                        ImportFinished(false, "");
                                        return;
                                    }

                                    // After the writes, data collection is started on the
                                    // communication object and the object is disposed before
                                    // success is reported.
                                    comm.StartCollectData(1000);
                                    comm.Dispose();

                                    ImportFinished(true, "");
                                }
                                catch(Exception ex)
                                {
                                    TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                                    ImportFinished(false, ex.Message);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                            ImportFinished(false, ex.Message);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // This catch covers errors that happen before the background work is queued,
                    // such as file reading, cell conversion and encoding.
                    TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                    ImportFinished(false, ex.Message);
                }
            }
        }

        /// <summary>
        /// 设备点值转换为字节数组
        /// </summary>
        private byte[] DevicePointValueToBytes(int index, object value)
        {
            DevicePointModel point = null;
            // The point's definition supplies the type, size, ratio and byte order for the
            // encoding. An index with no point returns null, which callers treat as a conversion
            // failure. This lookup does not take the lock.
            if(!m_DevicePointDic.TryGetValue(index, out point))
            {
                return null;
            }

            // The target length is AddressCount * 2 bytes, two bytes per address.
            byte[] bytes = DeviceDataParse.ObjectToBytes(value, point.DevicePointType, false, point.AddressCount * 2, point.Ratio);
            if (bytes == null)
            {
                return null;
            }

            //大小端
            if (bytes.Length > 1 && point.Bit == 0)
            {
                //大端
                if (point.ConversionType == DataConversionType.Big)
                {
                    // Big swaps each adjacent byte pair: [01 02 03 04] becomes [02 01 04 03]. An
                    // odd last byte is left in place. Reordering is skipped for single bytes and
                    // for points with a nonzero Bit.
                    for (int i = 0; i < bytes.Length; i += 2)
                    {
                        if (bytes.Length > i + 1)
                        {
                            Array.Reverse(bytes, i, 2);
                        }
                    }
                }
                //半大端
                else if (point.ConversionType == DataConversionType.NetworkByteOrder)
                {
                    // NetworkByteOrder reverses the whole array: [01 02 03 04] becomes [04 03 02
                    // 01].
                    Array.Reverse(bytes);
                }
            }

            //缓存
            byte[] bufferBytes = new byte[point.AddressCount * 2];
            // The result always has exactly AddressCount * 2 bytes. Longer output is cut off at
            // the end, and shorter output is padded with zeros at the end.
            if (bytes.Length >= bufferBytes.Length)
            {
                Array.Copy(bytes, bufferBytes, bufferBytes.Length);
            }
            else
            {
                //补空
                Array.Copy(bytes, bufferBytes, bytes.Length);

                //大小端
                if (point.DevicePointType == FieldType.String && bufferBytes.Length > 1 && point.Bit == 0)
                {
                    //大端
                    if (point.ConversionType == DataConversionType.Big)
                    {
                        // For String points that needed padding, the padded buffer goes through
                        // the same reordering again, so the zero bytes are reordered along with
                        // the text.
                        for (int i = 0; i < bufferBytes.Length; i += 2)
                        {
                            if (bufferBytes.Length > i + 1)
                            {
                                Array.Reverse(bufferBytes, i, 2);
                            }
                        }
                    }
                    //半大端
                    else if (point.ConversionType == DataConversionType.NetworkByteOrder)
                    {
                        Array.Reverse(bufferBytes);
                    }
                }
            }
            return bufferBytes;
        }

        /// <summary>
        /// 导入结束
        /// </summary>
        private void ImportFinished(bool result, string errMsg)
        {
            // ImportFinished is called from pool and communication threads, so all UI updates are
            // posted to the dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.btnImport.IsEnabled = true;
                this.gridLoading.Visibility = System.Windows.Visibility.Collapsed;

                // Any stored communication object is disposed and cleared before the result is
                // shown.
                if (m_ImportCommunication != null)
                {
                    m_ImportCommunication.Dispose();
                    m_ImportCommunication = null;
                }

                if (result)
                {
                    UiMessageBox.ShowDialog("导入成功!");
                }
                else
                {
                    // A non-empty error message, such as an exception message, is appended to the
                    // failure text. Otherwise a plain failure message is shown.
                    if (string.IsNullOrWhiteSpace(errMsg))
                    {
                        UiMessageBox.ShowDialog("导入失败!");
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("导入失败：" + errMsg);
                    }
                }
            }));
        }

        /// <summary>
        /// 导出
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "*.xls|*.xls";
            if ((bool)dlg.ShowDialog())
            {
                try
                {
                    string path = dlg.FileName;
                    DataTable dataTable = new DataTable();
                    // The seven columns match, in order, the columns btnImport_Click reads. This
                    // lets an exported file be edited and imported back.
                    dataTable.Columns.Add("网关ID");
                    dataTable.Columns.Add("通道");
                    dataTable.Columns.Add("ID");
                    dataTable.Columns.Add("上传间隔(必需为10秒的倍数)");
                    dataTable.Columns.Add("温度阀值");
                    dataTable.Columns.Add("湿度阀值");
                    dataTable.Columns.Add("低压阀值");

                    string gateId = "0";
                    DevicePointModel devicePint = null;
                    // The gateway ID comes from point 24 and defaults to "0" when that point is
                    // missing. It is repeated on every row, but import reads it only from the
                    // first row.
                    if (m_DevicePointDic.TryGetValue(24, out devicePint))
                    {
                        gateId = devicePint.DevicePointValue;
                    }

                    // One row is written per slot, channel 1 to 100. Each value comes from the
                    // slot's point in the current band layout, or 0 when that point is missing.
                    // These reads of the map do not take the lock.
                    for (int i = 0; i < 100; i++)
                    {
                        DataRow row = dataTable.NewRow();
                        row[0] = gateId; //网关ID
                        row[1] = i + 1; //通道
                        //ID
                        int deviceIDIndex = m_DeviceIDStartIndex + i;
                        if (m_DevicePointDic.TryGetValue(deviceIDIndex, out devicePint))
                        {
                            row[2] = devicePint.DevicePointValue;
                        }
                        else
                        {
                            row[2] = 0;
                        }
                        //上传间隔
                        int intervalIndex = m_IntervalStartIndex + i;
                        if (m_DevicePointDic.TryGetValue(intervalIndex, out devicePint))
                        {
                            row[3] = devicePint.DevicePointValue;
                        }
                        else
                        {
                            row[3] = 0;
                        }
                        //温度阀值
                        int tempIndex = m_TempThresholdStartIndex + i;
                        if (m_DevicePointDic.TryGetValue(tempIndex, out devicePint))
                        {
                            row[4] = devicePint.DevicePointValue;
                        }
                        else
                        {
                            row[4] = 0;
                        }
                        //湿度阀值
                        int humIndex = m_HumThresholdStartIndex + i;
                        if (m_DevicePointDic.TryGetValue(humIndex, out devicePint))
                        {
                            row[5] = devicePint.DevicePointValue;
                        }
                        else
                        {
                            row[5] = 0;
                        }
                        //低压阈值
                        int lowVolIndex = m_LowVolAlarmStartIndex + i;
                        if (m_DevicePointDic.TryGetValue(lowVolIndex, out devicePint))
                        {
                            row[6] = devicePint.DevicePointValue;
                        }
                        else
                        {
                            row[6] = 0;
                        }

                        dataTable.Rows.Add(row);
                    }

                    var dataSet = new DataSet();
                    dataSet.Tables.Add(dataTable);

                    // The export runs asynchronously. The button stays disabled until the callback
                    // reports a result on the UI thread.
                    this.btnExport.IsEnabled = false;
                    ExcelHepler.Export(dataSet, path, true, (result, errMsg) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.btnExport.IsEnabled = true;

                            if (result)
                            {
                                UiMessageBox.ShowDialog("导出成功!");
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("导出失败!");
                            }
                        }));
                    });
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("导出Lora温湿度配置失败：" + ex.ToString(), true);
                    UiMessageBox.ShowDialog("导出失败：" + ex.Message);
                    // If building the table throws, the button is re-enabled here because the
                    // export callback never runs.
                    this.btnExport.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// 打开通信日志
        /// </summary>
        private void btnOpenComLog_Click(object sender, RoutedEventArgs e)
        {
            DevicePointModel point = null;
            // The value 1 is written to point 34. Nothing happens if the loaded device has no such
            // point.
            if (this.m_DevicePointDic.TryGetValue(34, out point))
            {
                DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, point,
                    1, (result) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (result)
                            {
                                UiMessageBox.ShowDialog("设置成功!", "提示");
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("设置失败!", "提示");
                            }
                        }));
                    });
            }
        }
    }
}

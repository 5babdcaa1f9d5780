/*
 * Shows 65 numbered Zigbee slots in a WPF grid and sends the user's edits to the measurement
 * points of a NetDevice. Nothing is attached until LoadDeviceInfo receives a device. That call
 * clears every row, subscribes to value changes of the higher-numbered points, and binds the
 * setpoint controls in spControlList to the remaining lower-numbered points. Each incoming value
 * change is placed in a ZigbeeDevicePointInfo row: the point's index range picks the column and
 * the number in its name picks the row, and the grid then shows the row. Writes go through
 * DevicePointControlManager.Single, and their callbacks are posted to the Dispatcher before any
 * control is touched. Multi-point operations start each write only from the previous write's
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    using WelneTro.DeviceManagerTool.DevicePointControl;
    using WelneTro.DeviceManagerTool.Zigbee;
    using WelneTro.Utility.MultiLanguage;

    /// <summary>
    /// ZigbeeControl.xaml 的交互逻辑
    /// </summary>
    public partial class ZigbeeControl : UserControl
    {
        /// <summary>
        /// 设备
        /// </summary>
        private NetDevice m_CurrentDevice;
        /// <summary>
        /// 设备的索引
        /// </summary>
        private int m_DeviceIndex;
        /// <summary>
        /// 取消绑定测点
        /// </summary>
        private DevicePointModel m_CancelBindingDevicePoint;
        /// <summary>
        /// 测试模式测点
        /// </summary>
        private DevicePointModel m_TestModeDevicePoint;
        /// <summary>
        /// zigbee设备点信息
        /// </summary>
        private Dictionary<int, ZigbeeDevicePointInfo> m_ZigbeeDevicePointInfoDic = new Dictionary<int, ZigbeeDevicePointInfo>();
        /// <summary>
        /// 设备的测点
        /// </summary>
        private Dictionary<int, DevicePointModel> m_DevicePointDic = new Dictionary<int, DevicePointModel>();
        /// <summary>
        /// 设备的测点列表锁
        /// </summary>
        private readonly object m_DevicePointDicLock = new object();

        /// <summary>
        /// 初始化Zigbee控件
        /// </summary>
        public ZigbeeControl()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // The same row objects go into both the grid source and m_ZigbeeDevicePointInfoDic, so
            // setting a property on a dictionary entry later updates the visible row through its
            // change notification.
            List<ZigbeeDevicePointInfo> deviceList = new List<ZigbeeDevicePointInfo>();
            //64+RSSI
            for (int i = 1; i <= 65; i++)
            {
                // Slot numbers 1 to 65 are offered as binding locations, with the key equal to the
                // row Index so DgvList_SelectionChanged can select a location by Index.
                bindingLocationCtrl.ValueList.Add(new KeyValuePair<long, string>(i, i.ToString()));
                ZigbeeDevicePointInfo devicePoint = new ZigbeeDevicePointInfo();
                devicePoint.Index = i;
                m_ZigbeeDevicePointInfoDic.Add(i, devicePoint);
                deviceList.Add(devicePoint);
            }
            this.dgvList.ItemsSource = deviceList;
            //信道11-26
            this.channelCtrl.ValueList.Add(new KeyValuePair<long, string>(11, "11"));
            this.channelCtrl.ValueList.Add(new KeyValuePair<long, string>(15, "15"));
            this.channelCtrl.ValueList.Add(new KeyValuePair<long, string>(20, "20"));
            this.channelCtrl.ValueList.Add(new KeyValuePair<long, string>(26, "26"));

            this.dgvList.PreviewMouseRightButtonDown += DgvList_PreviewMouseRightButtonDown;
            this.dgvList.SelectionChanged += DgvList_SelectionChanged;
        }

        /// <summary>
        /// 选择项更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgvList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a row copies its slot number into bindingLocationCtrl, which
            // btnCancelBinding_Click then uses as the slot to unbind.
            ZigbeeDevicePointInfo devicePoint = this.dgvList.SelectedItem as ZigbeeDevicePointInfo;
            if (devicePoint != null)
            {
                this.bindingLocationCtrl.Value = devicePoint.Index;
            }
        }

        /// <summary>
        /// 右键弹出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgvList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is built only when a row is already selected, and its items act on
            // whichever row is selected at the moment they are clicked.
            if (this.dgvList.SelectedItem == null)
            {
                return;
            }
            // A new menu is created on every right click and opened at the mouse pointer.
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = "设置名字";
            mi.Click += SetNameMenuItem_Click;
            cm.Items.Add(mi);

            MenuItem mi2 = new MenuItem();
            mi2.Header = "设置上传间隔";
            mi2.Click += SetIntervalMenuItem_Click;
            cm.Items.Add(mi2);
            cm.Placement = PlacementMode.MousePoint;
            cm.IsOpen = true;
        }

        /// <summary>
        /// 设置上传间隔菜单按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetIntervalMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception inside is swallowed, so a failure shows no message.
            try
            {
                ZigbeeDevicePointInfo devicePoint = this.dgvList.SelectedItem as ZigbeeDevicePointInfo;
                if (devicePoint != null)
                {
                    // Upload-interval points are numbered 745 plus the slot; slot 3, for example,
                    // maps to point 748, inside the 746-810 range that DevicePoint_PropertyChanged
                    // treats as interval.
                    int devicePointIndex = 745 + devicePoint.Index;
                    // Linear search of the loaded device's points: the first match opens a modal
                    // dialog and ends the loop, and if no point matches nothing happens.
                    foreach (var point in this.m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == devicePointIndex)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(this.m_CurrentDevice, point, null, null)
                            {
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
        /// 设置名字菜单按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetNameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ZigbeeDevicePointInfo devicePoint = this.dgvList.SelectedItem as ZigbeeDevicePointInfo;
                if (devicePoint != null)
                {
                    // Name points are numbered 550 plus the slot; slot 1, for example, maps to
                    // point 551, the start of the name range in DevicePoint_PropertyChanged.
                    // Search and dialog work as in SetIntervalMenuItem_Click.
                    int devicePointIndex = 550 + devicePoint.Index;
                    foreach (var point in this.m_CurrentDevice.DevicePointList)
                    {
                        if (point.DevicePointIndex == devicePointIndex)
                        {
                            DevicePointControlDialog dialog = new DevicePointControlDialog(this.m_CurrentDevice, point, null, null)
                            {
                                Header = "设置名字",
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
        /// 加载设备
        /// </summary>
        /// <param name="device"></param>
        public void LoadDeviceInfo(NetDevice device)
        {
            // Works as a generation counter. OnCancelBindingAll compares the value it captured
            // with this field and stops once another device has been loaded.
            m_DeviceIndex++;

            // Every displayed value of every row except Index is blanked, so values of the
            // previous device are not shown while new ones arrive.
            foreach (var point in this.m_ZigbeeDevicePointInfoDic)
            {
                point.Value.FullName = "";
                point.Value.Status = "";
                point.Value.Temperature = "";
                point.Value.Humidity = "";
                point.Value.Voltage = "";
                point.Value.Interval = "";
                point.Value.RssiEnd = "";
                point.Value.RssiCo = "";
                point.Value.Model = "";
                point.Value.Version = "";
                point.Value.LowVoltageAlarm = "";
            }
            // While holding m_DevicePointDicLock, this detaches DevicePoint_PropertyChanged from
            // the points in the previous dictionary and empties it. The same lock guards the
            // replacement at the end of this method.
            lock (this.m_DevicePointDicLock)
            {
                //解绑事件
                foreach (var point in this.m_DevicePointDic)
                {
                    point.Value.PropertyChanged -= DevicePoint_PropertyChanged;
                }
                this.m_DevicePointDic.Clear();
            }

            // The device is stored even when it is null; in that case no handlers are attached and
            // the dictionary stays empty.
            this.m_CurrentDevice = device;
            if (device != null && device.DevicePointList != null)
            {
                // Filled locally and published to m_DevicePointDic only at the end, under the
                // lock.
                Dictionary<int, DevicePointModel> devicePointModelDic = new Dictionary<int, DevicePointModel>();
                foreach (DevicePointModel point in device.DevicePointList)
                {
                    // Points 31 and above, plus point 28, feed the grid and the test checkbox
                    // through DevicePoint_PropertyChanged. Removing the handler before adding it
                    // keeps a single subscription when the same point is loaded again. All other
                    // points are kept for the setpoint controls, and a later point with the same
                    // index replaces an earlier one.
                    if (point.DevicePointIndex >= 31 || point.DevicePointIndex == 28)
                    {
                        point.PropertyChanged -= DevicePoint_PropertyChanged;
                        point.PropertyChanged += DevicePoint_PropertyChanged;
                    }
                    else
                    {
                        devicePointModelDic[point.DevicePointIndex] = point;
                    }
                    // Point 26 is the unbind point and, being below 31, is also in the dictionary.
                    // Point 28 carries test mode and is not in it.
                    if (point.DevicePointIndex == 26)
                    {
                        this.m_CancelBindingDevicePoint = point;
                    }
                    if (point.DevicePointIndex == 28)
                    {
                        this.m_TestModeDevicePoint = point;
                    }
                }

                // Each BaseSetPointControl in spControlList is bound to the point whose index
                // equals its PointIndex; controls without a matching point stay unbound.
                foreach (var obj in this.spControlList.Children)
                {
                    BaseSetPointControl setCtrl = obj as BaseSetPointControl;
                    DevicePointModel devicePoint = null;
                    if (setCtrl != null && devicePointModelDic.TryGetValue(setCtrl.PointIndex, out devicePoint))
                    {
                        // The binding-location control is the only one bound with the extra true
                        // argument.
                        if (setCtrl.Name == "bindingLocationCtrl")
                        {
                            setCtrl.BindingDevicePoint(devicePoint, true);
                        }
                        else
                        {
                            setCtrl.BindingDevicePoint(devicePoint);
                            // The binding-status control also gets bindingStatus_PropertyChanged,
                            // subscribed once by the same remove-then-add pattern, so binding
                            // results can pop up.
                            if (setCtrl.Name == "bindingStatusCtrl")
                            {
                                devicePoint.PropertyChanged -= bindingStatus_PropertyChanged;
                                devicePoint.PropertyChanged += bindingStatus_PropertyChanged;
                            }
                        }
                    }
                }

                lock (this.m_DevicePointDicLock)
                {
                    this.m_DevicePointDic = devicePointModelDic;
                }
            }
        }
        /// <summary>
        /// 绑定状态设置处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bindingStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any exception here is swallowed.
            try
            {
                DevicePointModel devicePoint = sender as DevicePointModel;
                if (devicePoint != null && e.PropertyName == "DevicePointValue")
                {
                    if (this.m_CurrentDevice.DevicePointList.Contains(devicePoint))
                    {
                        int status = 0;
                        // A dialog appears only when the new value parses as an integer, the
                        // previous value is not blank, and the two differ, so the first value
                        // after loading never pops up. A change from 1 to 3 shows success, from 1
                        // to 2 shows timeout, and other codes show nothing.
                        if (int.TryParse(devicePoint.DevicePointValue, out status) && !string.IsNullOrWhiteSpace(devicePoint.LastDevicePointValue) && devicePoint.LastDevicePointValue != devicePoint.DevicePointValue)
                        {
                            if (status == 3)
                            {
                                // Posted to the Dispatcher so the dialog opens on the UI thread,
                                // whichever thread raised the change.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("绑定成功!");
                                }));
                            }
                            else if (status == 2)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("绑定超时!");
                                }));
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 设备的测点属性更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DevicePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DevicePointModel devicePoint = sender as DevicePointModel;
            if (devicePoint != null && e.PropertyName == "DevicePointValue")
            {
                // The membership test ignores points of a previously loaded device that still
                // carry this handler.
                if (this.m_CurrentDevice != null && this.m_CurrentDevice.DevicePointList != null && this.m_CurrentDevice.DevicePointList.Contains(devicePoint))
                {
                    // Point 28 reports the work mode. Any nonzero integer checks cbTest and zero
                    // clears it, applied on the UI thread; a value that does not parse leaves the
                    // checkbox as it is.
                    if (devicePoint.DevicePointIndex == 28)
                    {
                        int workMode = 0;
                        if (int.TryParse(devicePoint.DevicePointValue, out workMode))
                        {
                            base.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.cbTest.IsChecked = Convert.ToBoolean(workMode);
                            }));
                        }
                        return;
                    }

                    // The row comes from the first run of digits in the point's name, not from its
                    // index. Only slots 1 to 65 exist in the dictionary, so any other number is
                    // ignored.
                    int index = GetIndex(devicePoint.DevicePointName);
                    if (index > 0)
                    {
                        ZigbeeDevicePointInfo myDevicePointModel = null;
                        // Each range below spans 65 point indices, one per slot, and the range
                        // containing the index picks the column; index 620, for example, falls in
                        // 616-680 and sets Temperature.
                        if (this.m_ZigbeeDevicePointInfoDic.TryGetValue(index, out myDevicePointModel))
                        {
                            //名字
                            if (devicePoint.DevicePointIndex >= 551 && devicePoint.DevicePointIndex <= 615)
                            {
                                myDevicePointModel.FullName = devicePoint.DevicePointValue;
                                return;
                            }
                            //状态
                            if (devicePoint.DevicePointIndex >= 486 && devicePoint.DevicePointIndex <= 550)
                            {
                                // Status shows the point's description text rather than its raw
                                // value.
                                myDevicePointModel.Status = devicePoint.DevicePointDescription;
                                return;
                            }
                            //温度
                            if (devicePoint.DevicePointIndex >= 616 && devicePoint.DevicePointIndex <= 680)
                            {
                                // These two exact strings are shown as a dash; any other text
                                // passes through unchanged.
                                if (devicePoint.DevicePointValue == "655.35" || devicePoint.DevicePointValue == "327.68")
                                {
                                    myDevicePointModel.Temperature = "-";
                                    return;
                                }
                                myDevicePointModel.Temperature = devicePoint.DevicePointValue;
                                return;
                            }
                            //湿度
                            if (devicePoint.DevicePointIndex >= 681 && devicePoint.DevicePointIndex <= 745)
                            {
                                // Same dash substitution as for temperature.
                                if (devicePoint.DevicePointValue == "655.35" || devicePoint.DevicePointValue == "327.68")
                                {
                                    myDevicePointModel.Humidity = "-";
                                    return;
                                }
                                myDevicePointModel.Humidity = devicePoint.DevicePointValue;
                                return;
                            }
                            //电池电压
                            if (devicePoint.DevicePointIndex >= 356 && devicePoint.DevicePointIndex <= 420)
                            {
                                myDevicePointModel.Voltage = devicePoint.DevicePointValue;
                                return;
                            }
                            //设备型号
                            if (devicePoint.DevicePointIndex >= 96 && devicePoint.DevicePointIndex <= 160)
                            {
                                int modelValue = 0;
                                if (int.TryParse(devicePoint.DevicePointValue, out modelValue))
                                {
                                    // Shown as upper-case hex with a 0x prefix, so a value of 4660
                                    // becomes 0x1234. A value that does not parse leaves the
                                    // column unchanged.
                                    myDevicePointModel.Model = "0x" + modelValue.ToString("X");
                                    return;
                                }
                            }
                            //设备版本
                            else if (devicePoint.DevicePointIndex >= 161 && devicePoint.DevicePointIndex <= 225)
                            {
                                int version = 0;
                                if (int.TryParse(devicePoint.DevicePointValue, out version))
                                {
                                    // The integer is cut to its low 16 bits before DeviceDataParse
                                    // formats it.
                                    myDevicePointModel.Version = DeviceDataParse.UShortToVersionString((ushort)version);
                                    return;
                                }
                            }
                            //终端RSSI
                            else if (devicePoint.DevicePointIndex >= 226 && devicePoint.DevicePointIndex <= 290)
                            {
                                int rssiEnd = 0;
                                if (int.TryParse(devicePoint.DevicePointValue, out rssiEnd))
                                {
                                    // The value is read as a signed 16-bit number, so 65486 is
                                    // shown as -50 while small positive values stay as they are.
                                    myDevicePointModel.RssiEnd = ((short)rssiEnd).ToString();
                                    return;
                                }
                            }
                            //协调器RSSI
                            else if (devicePoint.DevicePointIndex >= 291 && devicePoint.DevicePointIndex <= 355)
                            {
                                int rssiCo = 0;
                                if (int.TryParse(devicePoint.DevicePointValue, out rssiCo))
                                {
                                    // Same signed 16-bit reading as the end-node RSSI.
                                    myDevicePointModel.RssiCo = ((short)rssiCo).ToString();
                                    return;
                                }
                            }
                            //低电压报警阈值
                            else if (devicePoint.DevicePointIndex >= 421 && devicePoint.DevicePointIndex <= 485)
                            {
                                myDevicePointModel.LowVoltageAlarm = devicePoint.DevicePointValue;
                                return;
                            }
                            //上传间隔
                            else if (devicePoint.DevicePointIndex >= 746 && devicePoint.DevicePointIndex <= 810)
                            {
                                // This is the last range, so a value whose index matches none of
                                // the ranges is dropped.
                                myDevicePointModel.Interval = devicePoint.DevicePointValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取索引
        /// </summary>
        /// <param name="devicePointName"></param>
        /// <returns></returns>
        private int GetIndex(string devicePointName)
        {
            // Parses the first run of consecutive digit characters, so "Node12Temp3" gives 12. A
            // name without digits gives 0, and so does a run that int.TryParse rejects, such as
            // one too long for int or one holding characters Char.IsNumber accepts that are not
            // ASCII digits; callers treat 0 as no row.
            int startIndex = -1;
            int endIndex = -1;

            for (int i = 0; i < devicePointName.Length; i++)
            {
                //是数字字符
                if (Char.IsNumber(devicePointName[i]))
                {
                    if (startIndex == -1)
                    {
                        startIndex = i;
                    }
                    endIndex = i;
                }
                else
                {
                    // The first non-digit after a run ends the scan, so later numbers in the name
                    // are ignored.
                    if (startIndex >= 0)
                    {
                        break;
                    }
                }
            }

            if (startIndex >= 0 && endIndex >= startIndex)
            {
                string str = devicePointName.Substring(startIndex, endIndex - startIndex + 1);
                int index = 0;
                if (int.TryParse(str, out index))
                {
                    return index;
                }
            }
            return 0;
        }

        /// <summary>
        /// 设置测点的点击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            // Senders that are not a BaseSetPointControl are ignored.
            BaseSetPointControl ctrl = sender as BaseSetPointControl;
            if (ctrl == null)
            {
                return;
            }
            // Writes the control's current value to the point it was bound to in LoadDeviceInfo;
            // the result callback is posted to the Dispatcher before the device is touched.
            DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, ctrl.CurrentDevicePoint, ctrl.Value, (result) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (result)
                    {
                        // After a successful write to point 20, the in-memory device Id is set to
                        // the written value; a failed write changes nothing.
                        if (ctrl.PointIndex == 20 && this.m_CurrentDevice != null)
                        {
                            this.m_CurrentDevice.Id = (int)ctrl.Value;
                        }
                    }
                }));
            });
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelBinding_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until LoadDeviceInfo has found point 26.
            if (this.m_CancelBindingDevicePoint == null)
            {
                return;
            }
            // A location of 0 means no slot was chosen, since valid slots are 1 to 65.
            if (this.bindingLocationCtrl.Value == 0)
            {
                UiMessageBox.ShowDialog("请选择需要解除绑定的位置!");
                return;
            }
            string msg = string.Format("是否解除绑定[{0}]?", this.bindingLocationCtrl.Value);
            UiMessageBox.ShowDialog(msg, "提示", UiMessageButtons.OKAndCanel, (dialogResult) =>
            {
                if (dialogResult == DialogResult.OK)
                {
                    // After confirmation the chosen slot number itself is written to point 26, and
                    // the outcome message is shown on the UI thread.
                    DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, this.m_CancelBindingDevicePoint, (this.bindingLocationCtrl.Value), (result) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (result)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("解除绑定成功!"));
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("解除绑定失败!"));
                            }
                        }));
                    });
                }
            });
        }
        /// <summary>
        /// 解除绑定全部
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelBindingAll_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_CancelBindingDevicePoint == null)
            {
                return;
            }
            UiMessageBox.ShowDialog("是否解绑所有?", "提示", UiMessageButtons.OKAndCanel, new UiMessageBox.OKAndCanelEvenTreatment((dialogResult) =>
            {
                if (dialogResult == LanraBex.Windows.DialogResult.OK)
                {
                    // Slots 1 to 65 are sent as one batch of values to the same unbind point.
                    List<object> cancelIndexList = new List<object>();
                    for (int i = 1; i <= 65; i++)
                    {
                        cancelIndexList.Add(i);
                    }
                    // The button stays disabled until the batch callback re-enables it on the UI
                    // thread, whatever the result.
                    this.btnCancelBindingAll.IsEnabled = false;
                    DevicePointControlManager.Single.BatchSetDevicePointValue(null, this.m_CurrentDevice, this.m_CancelBindingDevicePoint, cancelIndexList, (result) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.btnCancelBindingAll.IsEnabled = true;
                        }));
                    });
                }
            }));
        }
        /// <summary>
        /// 解绑所有
        /// </summary>
        /// <param name="index"></param>
        /// <param name="deviceIndex"></param>
        /// <param name="action"></param>
        private void OnCancelBindingAll(int index, int deviceIndex, Action action)
        {
            //64+RSSI
            if (index > 65)
            {
                // Writes the slots from index up to 65 to the unbind point one at a time, starting
                // each write from the previous write's callback whatever its result; action runs
                // once the slots run out.
                if (action != null)
                {
                    action();
                }
                return;
            }
            // If LoadDeviceInfo has run since the chain started, m_DeviceIndex no longer equals
            // the captured deviceIndex, so the chain ends early and still invokes action.
            if (deviceIndex != this.m_DeviceIndex)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, this.m_CancelBindingDevicePoint, index, (result) =>
            {
                // The prefix increment passes the next slot, so after slot 5 the next call writes
                // slot 6.
                OnCancelBindingAll(++index, deviceIndex, action);
            });
        }
        /// <summary>
        /// 导出设备名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportName_Click(object sender, RoutedEventArgs e)
        {
            // Writes the slot, name and upload interval of all 65 rows to the chosen .xls file.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "*.xls|*.xls";
            if (saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                string filePath = saveFileDialog.FileName;
                try
                {
                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("序号");
                    dataTable.Columns.Add("名字");
                    dataTable.Columns.Add("上传间隔(s)");
                    foreach (var point in this.m_ZigbeeDevicePointInfoDic)
                    {
                        DataRow row = dataTable.NewRow();
                        row[0] = point.Value.Index;
                        row[1] = point.Value.FullName;
                        row[2] = point.Value.Interval;
                        dataTable.Rows.Add(row);
                    }
                    DataSet data = new DataSet();
                    data.Tables.Add(dataTable);
                    // The button is disabled until ExcelHepler.Export reports back; its callback
                    // re-enables it and shows the result on the UI thread.
                    btnExportName.IsEnabled = false;
                    ExcelHepler.Export(data, filePath, true, (result, errMsg) =>
                    {
                        base.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnExportName.IsEnabled = true;
                            if (result)
                            {
                                UiMessageBox.ShowDialog("导出成功!");
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("导出失败：" + errMsg);
                            }
                        }));
                    });
                }
                catch (Exception ex)
                {
                    // An exception thrown while building the table or starting the export is
                    // logged and reported.
                    WelneTro.TestHelper.OutputMsg(ex.ToString(), true);
                    UiMessageBox.ShowDialog("导出失败!");
                }
            }
        }
        /// <summary>
        /// 导入设备名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportName_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog saveFileDialog = new Microsoft.Win32.OpenFileDialog();
            saveFileDialog.Filter = "*.xls|*.xls";
            if (saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                string filePath = saveFileDialog.FileName;
                try
                {
                    DataTable dataTable = ExcelHepler.Import(filePath);
                    // The file needs at least three columns, read as slot, name and upload
                    // interval.
                    if (dataTable == null || dataTable.Columns.Count < 3)
                    {
                        UiMessageBox.ShowDialog("导入失败!");
                        return;
                    }
                    List<Tuple<int, string, int>> nameList = new List<Tuple<int, string, int>>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        int index = 0;
                        // Rows whose first cell is not an integer are skipped. In an accepted row,
                        // an interval that is not numeric throws, and the catch below reports the
                        // whole import as failed.
                        if (int.TryParse(dataTable.Rows[i][0].ToString().Trim(), out index))
                        {
                            string name = dataTable.Rows[i][1].ToString().Trim();
                            int interval = Convert.ToInt32(dataTable.Rows[i][2].ToString().Trim());

                            nameList.Add(new Tuple<int, string, int>(index, name, interval));
                        }
                    }
                    // Looks up the device's points by index; a later point with the same index
                    // replaces an earlier one.
                    Dictionary<int, DevicePointModel> devicePointDic = new Dictionary<int, DevicePointModel>();
                    foreach (var point in this.m_CurrentDevice.DevicePointList)
                    {
                        devicePointDic[point.DevicePointIndex] = point;
                    }
                    // Disabled until OnImportName has gone through the whole list. The completion
                    // callback then re-enables it and reports success whatever the results of the
                    // individual writes.
                    btnImportName.IsEnabled = false;
                    OnImportName(nameList, devicePointDic, () =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnImportName.IsEnabled = true;
                            UiMessageBox.ShowDialog("导入成功!");
                        }));
                    });
                }
                catch (Exception)
                {
                    btnImportName.IsEnabled = true;
                    UiMessageBox.ShowDialog("导入失败!");
                }
            }
        }
        /// <summary>
        /// 导入设备名
        /// </summary>
        /// <param name="nameList"></param>
        /// <param name="devicePointDic"></param>
        /// <param name="action"></param>
        private void OnImportName(List<Tuple<int, string, int>> nameList, Dictionary<int, DevicePointModel> devicePointDic, Action action)
        {
            // Takes one entry from the front of nameList per call and calls action once the list
            // is empty, so the list passed in ends up empty.
            if (nameList.Count == 0)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            Tuple<int, string, int> item = nameList[0];
            nameList.RemoveAt(0);
            ZigbeeDevicePointInfo myDevicePointModel = null;
            // Entries whose slot is outside 1 to 65 are skipped.
            if (this.m_ZigbeeDevicePointInfoDic.TryGetValue(item.Item1, out myDevicePointModel))
            {
                // Slot 5, for example, writes its name to point 555 and then its interval to point
                // 750, the same offsets the context-menu handlers use.
                int devicePointIndex = 550 + item.Item1;

                int intervalPointIndex = 745 + item.Item1;

                DevicePointModel devicePoint = null;
                if (devicePointDic.TryGetValue(devicePointIndex, out devicePoint))
                {
                    // The interval write starts only in the name write's callback, and the next
                    // entry only after both, so writes go out one at a time. Write results are
                    // ignored, and a missing point skips only that write.
                    DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, devicePoint, item.Item2, (result1) =>
                    {
                        if (devicePointDic.TryGetValue(intervalPointIndex, out devicePoint))
                        {
                            DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentDevice, devicePoint, item.Item3, (result2) =>
                            {
                                OnImportName(nameList, devicePointDic, action);
                            });
                        }
                        else
                        {
                            OnImportName(nameList, devicePointDic, action);
                        }
                    });
                }
                else
                {
                    OnImportName(nameList, devicePointDic, action);
                }
            }
            else
            {
                OnImportName(nameList, devicePointDic, action);
            }
        }
        /// <summary>
        /// 测试模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbTest_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until LoadDeviceInfo has found point 28.
            if (this.m_TestModeDevicePoint == null)
            {
                return;
            }
            // Checked is sent as 1 and unchecked as 0, and the result is ignored. The checkbox
            // also follows later value changes of point 28 through DevicePoint_PropertyChanged.
            int value = Convert.ToInt32(this.cbTest.IsChecked.Value);
            DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, this.m_TestModeDevicePoint, value, (result) =>
            {
            });
        }
    }
}

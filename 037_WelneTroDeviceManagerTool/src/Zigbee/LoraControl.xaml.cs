/*
 * Shows and edits a gateway's view of up to 256 LoRa end devices. A fixed grid of 256 slot rows is
 * filled from device point value changes, and a panel of set-point controls edits the gateway's
 * own points below index 32. LoadDeviceInfo resets the rows, binds the panel controls, and
 * subscribes DevicePoint_PropertyChanged to points 32 and above. That handler maps each point's
 * index range to one field of the row whose number is the first digit run in the point's name. The
 * right-click menu, the unbind buttons and name import work out point indexes from a slot number
 * and write through DevicePointControlManager.Single, acting on whatever device LoadDeviceInfo
 * last stored. Write results arrive in callbacks, and UI work inside them goes through the
 * Dispatcher.
 */
using MAXControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// LoraControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoraControl : UserControl
    {
        /// <summary>
        /// Device last passed to LoadDeviceInfo, and it may be null. Every point lookup and every
        /// write in this control goes through it.
        /// </summary>
        private NetDevice m_CurrentDevice;

        /// <summary>
        /// Load counter, raised on each LoadDeviceInfo call. OnCancelBindingAll captures it and
        /// ends its chain once it no longer matches, so a chain started for one device stops after
        /// another device is loaded.
        /// </summary>
        private int m_DeviceIndex;

        /// <summary>
        /// LoRa设备点位信息列表
        /// </summary>
        private Dictionary<int, LoraDevicePointInfo> m_LoraDevicePointInfoDic = new Dictionary<int, LoraDevicePointInfo>();

        /// <summary>
        /// 设备点位字典
        /// </summary>
        private Dictionary<int, DevicePointModel> m_DevicePointDic = new Dictionary<int, DevicePointModel>();
        /// <summary>
        /// Guards clearing and replacing of m_DevicePointDic, which holds only the current device's
        /// points below index 32. LoadDeviceInfo builds the replacement outside the lock and
        /// assigns only the reference under it.
        /// </summary>
        private readonly object m_DevicePointDicLock = new object();

        /// <summary>
        /// Point with index 29 on the current device. The unbind buttons write a slot number
        /// (1-256) to it.
        /// </summary>
        private DevicePointModel m_CancelBindingDevicePoint;

        /// <summary>
        /// Point with index 32. cbTest writes 0 or 1 to it, and DevicePoint_PropertyChanged copies
        /// its value back into the checkbox.
        /// </summary>
        private DevicePointModel m_TestModeDevicePoint;

        public LoraControl()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because Init fills the named controls created
            // there.
            Init();
        }

        private void Init()
        {
            // The same 256 row objects go into both the grid list and m_LoraDevicePointInfoDic,
            // keyed 1-256. Updates made through the dictionary therefore change the very rows the
            // grid shows.
            List<LoraDevicePointInfo> devicePointInfoList = new List<LoraDevicePointInfo>();
            for (int id = 1; id <= 256; id++)
            {
                // Offers every slot number 1-256 as a binding location. The key and the text are
                // the same number.
                this.bindingLocationCtrl.ValueList.Add(new KeyValuePair<long, string>(id, id.ToString()));

                LoraDevicePointInfo loraDevicePointInfo = new LoraDevicePointInfo();
                loraDevicePointInfo.Index = id;
                this.m_LoraDevicePointInfoDic.Add(id, loraDevicePointInfo);
                devicePointInfoList.Add(loraDevicePointInfo);
            }

            // The grid is bound once here. Later loads change fields of these rows but never
            // replace the list.
            this.dgvList.ItemsSource = devicePointInfoList;

            // The right-click menu is rebuilt on every right press, and a selection change copies
            // the row's slot into the location control.
            this.dgvList.PreviewMouseRightButtonDown += DgvList_PreviewMouseRightButtonDown;
            this.dgvList.SelectionChanged += DgvList_SelectionChanged;

            // Bandwidth keys are 0, 1 and 2. The list is cleared first so that only these three
            // entries remain.
            this.bandwidthCtrl.ValueList.Clear();
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(0, "125kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "250kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(2, "500kHz"));

            // Code rate keys run from 1 to 4, one per ratio shown.
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(1, "4/5"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(2, "4/6"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(3, "4/7"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(4, "4/8"));
        }

        private void DgvList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast gives null when nothing is selected, and the location control is then
            // left unchanged.
            LoraDevicePointInfo loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
            if (loraDevicePointInfo != null)
            {
                // Selecting row 5 sets the location to 5, which is the slot that
                // btnCancelBinding_Click later unbinds.
                this.bindingLocationCtrl.Value = loraDevicePointInfo.Index;
            }
        }

        private void DgvList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no row selected, no menu is shown.
            if (this.dgvList.SelectedItem == null)
            {
                return;
            }

            // A new menu is built on each press. Each item's handler reads dgvList.SelectedItem at
            // click time, not at the moment the menu opened.
            ContextMenu popupMenu = new ContextMenu();

            MenuItem menuItemSetName = new MenuItem();
            menuItemSetName.Header = "设置名字";
            menuItemSetName.Click += this.SetNameMenuItem_Click;
            popupMenu.Items.Add(menuItemSetName);

            MenuItem menuItemSetDeviceID = new MenuItem();
            menuItemSetDeviceID.Header = "设置设备ID";
            menuItemSetDeviceID.Click += this.SetDeviceIDMenuItem_Click;
            popupMenu.Items.Add(menuItemSetDeviceID);

            MenuItem menuItemSetTempAlarm = new MenuItem();
            menuItemSetTempAlarm.Header = "设置温度阈值";
            menuItemSetTempAlarm.Click += this.SetTemperatureThresholdMenuItem_Click;
            popupMenu.Items.Add(menuItemSetTempAlarm);

            MenuItem menuItemSetHumiAlarm = new MenuItem();
            menuItemSetHumiAlarm.Header = "设置湿度阈值";
            menuItemSetHumiAlarm.Click += this.SetHumidityThresholdMenuItem_Click;
            popupMenu.Items.Add(menuItemSetHumiAlarm);

            MenuItem menuItemSetVoltageAlarm = new MenuItem();
            menuItemSetVoltageAlarm.Header = "设置低压阈值";
            menuItemSetVoltageAlarm.Click += this.SetLowVoltageThresholdMenuItem_Click;
            popupMenu.Items.Add(menuItemSetVoltageAlarm);

            MenuItem menuItemSetTransmitPower = new MenuItem();
            menuItemSetTransmitPower.Header = "设置发射功率";
            menuItemSetTransmitPower.Click += this.SetTransmitPowerMenuItem_Click;
            popupMenu.Items.Add(menuItemSetTransmitPower);

            // Opens the menu at the mouse position instead of beside the grid.
            popupMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            popupMenu.IsOpen = true;
        }

        private void SetTransmitPowerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception, such as one from a null m_CurrentDevice, is swallowed, and the click
            // then does nothing.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备点位索引=LoRa设备ID(1-256)*6+3361+4(发射功率)
                    int devicePointIndex = (loraDevicePointInfo.Index - 1) * 6 + 3361 + 4;

                    // Looks for the point by a linear scan of the whole point list. For slot 2 the
                    // target is (2-1)*6+3361+4 = 3371, which DevicePoint_PropertyChanged reads
                    // back as key 4, the transmit power. If no point matches, nothing opens.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            // Opens the point-setting dialog for the matched point, with this
                            // menu's title and result tips.
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置发射功率",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            // Only the first point with the computed index is used.
                            break;
                        }
                    }
                }
            }
            catch { }
        }
        
        private void SetLowVoltageThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Swallows any exception, such as one from a null m_CurrentDevice or a point list
            // missing the target.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备点位索引=LoRa设备ID(1-256)*6+3361+3(低压阈值)
                    int devicePointIndex = (loraDevicePointInfo.Index - 1) * 6 + 3361 + 3;
                    // Offset 3 within the slot's six-point block. Slot 1 gives 3361+3 = 3364,
                    // which the change handler reads as LowVoltageThreshold.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置低压阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        private void SetHumidityThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Swallows any exception, the same way the other menu handlers do.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备点位索引=LoRa设备ID(1-256)*6+3361+2(湿度阈值)
                    int devicePointIndex = (loraDevicePointInfo.Index - 1) * 6 + 3361 + 2;
                    // Offset 2 within the block. Slot 256 gives 255*6+3361+2 = 4893, read back as
                    // HumidityThreshold.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置湿度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        private void SetTemperatureThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Swallows any exception, the same way the other menu handlers do.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备点位索引=LoRa设备ID(1-256)*6+3361+1(温度阈值)
                    int devicePointIndex = (loraDevicePointInfo.Index - 1) * 6 + 3361 + 1;
                    // Offset 1 within the block. Slot 1 gives 3362, read back as
                    // TemperatureThreshold.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置温度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        private void SetDeviceIDMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Swallows any exception, the same way the other menu handlers do.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备点位索引=LoRa设备ID(1-256)*6+3361
                    int devicePointIndex = (loraDevicePointInfo.Index - 1) * 6 + 3361;
                    // Offset 0 within the block. Slot 1 gives 3361 and slot 256 gives 4891, and
                    // the change handler reads both as DeviceID.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置设备ID",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        private void SetNameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Swallows any exception, the same way the other menu handlers do.
            try
            {
                var loraDevicePointInfo = this.dgvList.SelectedItem as LoraDevicePointInfo;
                if (loraDevicePointInfo != null)
                {
                    //LoRa设备名字点位索引=3104+LoRa设备ID(1-256)
                    int devicePointIndex = 3104 + loraDevicePointInfo.Index;
                    // Name points sit one per slot. Slot 1 gives 3105 and slot 256 gives 3360,
                    // which is exactly the range the change handler reads as FullName.
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        if (devicePoint.DevicePointIndex == devicePointIndex)
                        {
                            new WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlDialog(this.m_CurrentDevice, devicePoint, null, null, 1)
                            {
                                Header = "设置名字",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!",
                            }.ShowDialog(null);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Switches the control to a new device, or to none when passed null. It resets the rows,
        /// drops old point bindings, binds the panel controls and subscribes to point changes.
        /// </summary>
        public void LoadDeviceInfo(NetDevice device)
        {
            // Marks a new load, so any running OnCancelBindingAll chain stops at its next step.
            this.m_DeviceIndex++;

            //清除数据显示
            foreach (KeyValuePair<int, LoraDevicePointInfo> kvp in this.m_LoraDevicePointInfoDic)
            {
                // Only these display fields are reset. Other fields, such as DeviceID, Times and
                // the thresholds, keep their values until an update for that slot overwrites them.
                kvp.Value.FullName = "";
                kvp.Value.Status = "";
                kvp.Value.Temperature = "";
                kvp.Value.Humidity = "";
                kvp.Value.Voltage = "";
                kvp.Value.Interval = "";
                kvp.Value.RssiEnd = "";
                kvp.Value.RssiCo = "";

                kvp.Value.Model = "";
                kvp.Value.Version = "";
                kvp.Value.LowVoltageAlarm = "";
            }

            // Unsubscribes and empties the previous point dictionary under the lock before the new
            // device is stored.
            lock (this.m_DevicePointDicLock)
            {
                foreach (var kvp in this.m_DevicePointDic)
                {
                    kvp.Value.PropertyChanged -= DevicePoint_PropertyChanged;
                }
                this.m_DevicePointDic.Clear();
            }

            // Stored even when null. In that case the rest is skipped, the dictionary stays empty
            // and the panel controls keep their earlier bindings.
            this.m_CurrentDevice = device;

            if (device != null && device.DevicePointList != null)
            {
                // Built locally and published only at the end, so readers under the lock never see
                // it half-filled.
                Dictionary<int, DevicePointModel> devicePointDic = new Dictionary<int, DevicePointModel>();
                foreach (DevicePointModel devicePoint in device.DevicePointList)
                {
                    // Points 32 and up feed the grid. Removing the handler before adding it keeps
                    // a single subscription when the same device is loaded again.
                    if (devicePoint.DevicePointIndex >= 32)
                    {
                        devicePoint.PropertyChanged -= DevicePoint_PropertyChanged;
                        devicePoint.PropertyChanged += DevicePoint_PropertyChanged;
                    }
                    else
                    {
                        // Points below 32 are the gateway's own settings for the panel. When
                        // indexes repeat, the last point wins.
                        devicePointDic[devicePoint.DevicePointIndex] = devicePoint;
                    }

                    // Point 29 also lands in the dictionary, since it is below 32.
                    if (devicePoint.DevicePointIndex == 29)
                    {
                        this.m_CancelBindingDevicePoint = devicePoint;
                    }

                    // Point 32 is both subscribed above and kept for cbTest, so its changes reach
                    // the checkbox.
                    if (devicePoint.DevicePointIndex == 32)
                    {
                        this.m_TestModeDevicePoint = devicePoint;
                    }
                }

                // Each BaseSetPointControl in the panel is bound to the point whose index equals
                // its PointIndex. Children with no matching point, or of another type, are left
                // untouched.
                foreach (var child in this.spControlList.Children)
                {
                    var control = child as BaseSetPointControl;
                    DevicePointModel devicePoint = null;
                    if (control != null && devicePointDic.TryGetValue(control.PointIndex, out devicePoint))
                    {
                        if (control.Name == "bindingLocationCtrl")
                        {
                            // Only the location control is bound with true. Every other control is
                            // bound with false.
                            control.BindingDevicePoint(devicePoint, true);
                        }
                        else
                        {
                            control.BindingDevicePoint(devicePoint, false);

                            if (control.Name == "bindingStatusCtrl")
                            {
                                // The binding status point also drives the success and timeout
                                // pop-ups. Removing the handler before adding it keeps a single
                                // subscription.
                                devicePoint.PropertyChanged -= bindingStatus_PropertyChanged;
                                devicePoint.PropertyChanged += bindingStatus_PropertyChanged;
                            }
                        }
                    }
                }

                lock (this.m_DevicePointDicLock)
                {
                    // Publishes the new dictionary under the lock.
                    this.m_DevicePointDic = devicePointDic;
                }
            }
        }

        /// <summary>
        /// Reports the outcome of a binding attempt when the status point's value changes.
        /// </summary>
        private void bindingStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                DevicePointModel devicePoint = sender as DevicePointModel;
                if (devicePoint == null)
                {
                    return;
                }

                // Ignores other properties and points outside the current device. A null
                // m_CurrentDevice throws here, and the outer catch absorbs it.
                if ((e.PropertyName != "DevicePointValue") || (!this.m_CurrentDevice.DevicePointList.Contains(devicePoint)))
                {
                    return;
                }

                int status = 0;
                // Fires only when the new value parses, a non-blank previous value exists, and the
                // value has changed. So "1" to "3" shows success, while the first value after a
                // load ("" to "3") or a repeated "3" shows nothing.
                if (int.TryParse(devicePoint.DevicePointValue, out status) 
                    && (!string.IsNullOrWhiteSpace(devicePoint.LastDevicePointValue)) 
                    && (devicePoint.LastDevicePointValue != devicePoint.DevicePointValue))
                {
                    //绑定状态(0：空闲状态(不是绑定状态) 1：绑定开始 2：绑定超时 3：收到绑定成功 4： 结束绑定请求 5：结束绑定成功)
                    if(status== 3)
                    {
                        // The message is posted to the UI thread without blocking whoever raised
                        // the change.
                        this.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                UiMessageBox.ShowDialog("绑定成功!");
                            })
                        );
                    }
                    else if(status == 2)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UiMessageBox.ShowDialog("绑定超时!");
                        })
                        );
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 设备点位属性发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DevicePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routes a changed point value of index 32 or above into the grid row it belongs to.
            DevicePointModel devicePoint = sender as DevicePointModel;
            if (devicePoint == null)
            {
                return;
            }

            // The Contains check drops events from points of earlier devices, whose subscriptions
            // are never removed.
            if ((e.PropertyName != "DevicePointValue") || (this.m_CurrentDevice == null) || (!this.m_CurrentDevice.DevicePointList.Contains(devicePoint)))
            {
                return;
            }

            //测试模式
            if (devicePoint.DevicePointIndex == 32)
            {
                // Any nonzero integer checks the box, so "2" also gives true, and "0" clears it. A
                // value that is not an integer leaves the box as it is.
                int channel = 0;
                if (int.TryParse(devicePoint.DevicePointValue, out channel))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.cbTest.IsChecked = Convert.ToBoolean(channel);
                    })
                    );
                }
                return;
            }


            // The slot comes from the first number in the point's name, not from its index. A name
            // with no digits, or with a number outside 1-256, is ignored.
            int id = GetIndex(devicePoint.DevicePointName);
            if (id <= 0)
            {
                return;
            }

            LoraDevicePointInfo value = null;
            if (!this.m_LoraDevicePointInfoDic.TryGetValue(id, out value))
            {
                return;
            }

            // Set before the range checks, so the time also updates for a point whose index falls
            // in none of the ranges below.
            value.UpdateTime = DateTime.Now.ToString("HH:mm:ss");

            //LoRa设备名字
            if ((devicePoint.DevicePointIndex >= 3105) && (devicePoint.DevicePointIndex <= 3360))
            {
                //名字
                value.FullName = devicePoint.DevicePointValue;
            }
            //状态
            else if ((devicePoint.DevicePointIndex >= 2849) && (devicePoint.DevicePointIndex <= 3104))
            {
                //状态
                value.Status = devicePoint.DevicePointDescription;
            }
            //LoRa设备温度湿度
            else if ((devicePoint.DevicePointIndex >= 33) && (devicePoint.DevicePointIndex <= 544))
            {
                // Two points per slot across 33-544. An odd index is temperature and an even one
                // is humidity, so 33 is temperature and 34 is humidity. These two exact value
                // strings display as "-".
                string dataStr = devicePoint.DevicePointValue;
                if (dataStr == "655.35" || dataStr == "327.68")
                {
                    dataStr = "-";
                }

                if ((devicePoint.DevicePointIndex % 2) == 0) //湿度
                {
                    value.Humidity = dataStr;
                }
                else//温度
                {
                    value.Temperature = dataStr;
                }
            }
            //电压
            else if (devicePoint.DevicePointIndex >= 2337 && devicePoint.DevicePointIndex <= 2592)
            {
                // Voltage points, one per slot, use the same "-" substitution as temperature and
                // humidity.
                string dataStr = devicePoint.DevicePointValue;
                if (dataStr == "655.35" || dataStr == "327.68")
                {
                    dataStr = "-";
                }
                value.Voltage = dataStr;
            }
            //型号
            //LoRa设备型号点位索引=LoRa设备ID(1-256)+1312
            else if (devicePoint.DevicePointIndex >= 1313 && devicePoint.DevicePointIndex <= 1568)
            {
                // Shown as upper-case hex, so 255 becomes "0xFF". A value that is not an integer
                // leaves Model as it was.
                int temp = 0;
                if (int.TryParse(devicePoint.DevicePointValue, out temp))
                {
                    value.Model = "0x" + temp.ToString("X");
                }
            }
            //软件版本
            //LoRa设备软件版本点位索引=LoRa设备ID(1-256)+1568
            else if (devicePoint.DevicePointIndex >= 1569 && devicePoint.DevicePointIndex <= 1824)
            {
                int temp = 0;
                if (int.TryParse(devicePoint.DevicePointValue, out temp))
                {
                    // The cast keeps only the low 16 bits before the value is turned into version
                    // text. For example, 65536 becomes 0.
                    value.Version = DeviceDataParse.UShortToVersionString((ushort)temp);
                }
            }
            //网关接收速率
            //LoRa设备网关接收速率点位索引=LoRa设备ID(1-256)+1824
            else if (devicePoint.DevicePointIndex >= 1825 && devicePoint.DevicePointIndex <= 2080)
            {
                int temp = 0;
                if (int.TryParse(devicePoint.DevicePointValue, out temp))
                {
                    // The short cast reinterprets the low 16 bits as signed, so 65535 shows as
                    // "-1" and 65436 as "-100".
                    value.RssiEnd = ((short)temp).ToString();
                }
            }
            //终端接收速率
            //LoRa设备终端接收速率点位索引=LoRa设备ID(1-256)+2080
            else if (devicePoint.DevicePointIndex >= 2081 && devicePoint.DevicePointIndex <= 2336)
            {
                int temp = 0;
                if (int.TryParse(devicePoint.DevicePointValue, out temp))
                {
                    // Uses the same signed 16-bit reading as RssiEnd.
                    value.RssiCo = ((short)temp).ToString();
                }
            }
            //低压报警
            else if (devicePoint.DevicePointIndex >= 2593 && devicePoint.DevicePointIndex <= 2848)
            {
                // Copied as raw text with no conversion.
                value.LowVoltageAlarm = devicePoint.DevicePointValue;
            }
            //采集重发次数
            else if (devicePoint.DevicePointIndex >= 1057 && devicePoint.DevicePointIndex <= 1312)
            {
                // Copied as raw text with no conversion.
                value.Times = devicePoint.DevicePointValue;
            }
            //设备ID
            //LoRa设备ID点位索引=LoRa设备ID(1-256)*6+3361
            else if (devicePoint.DevicePointIndex >= 3361 && devicePoint.DevicePointIndex <= 4896)
            {
                // Six points per slot across 3361-4896, and the remainder picks the field. For
                // example, 3371 gives (3371-3361)%6 = 4, the transmit power, matching the offsets
                // the menu handlers add.
                int key = (devicePoint.DevicePointIndex - 3361) % 6;
                if (key == 0)
                {
                    UInt32 temp = 0;
                    if (UInt32.TryParse(devicePoint.DevicePointValue, out temp))
                    {
                        // A value that fits in UInt32 is shown as hex, so 4096 becomes "0x1000".
                        // Other text leaves DeviceID unchanged.
                        value.DeviceID = "0x" + temp.ToString("X");
                    }
                }
                else if (key == 1)
                {
                    value.TemperatureThreshold = devicePoint.DevicePointValue;
                }
                else if (key == 2)
                {
                    value.HumidityThreshold = devicePoint.DevicePointValue;
                }
                else if (key == 3)
                {
                    value.LowVoltageThreshold = devicePoint.DevicePointValue;
                }
                else if (key == 4)
                {
                    value.TransmitPower = devicePoint.DevicePointValue;
                }
                else if (key == 5)
                {
                    // Offset 5 is only displayed. No menu item writes to it.
                    value.NetworkStatus = devicePoint.DevicePointValue;
                }
            }
            else if (devicePoint.DevicePointIndex >= 4897 && devicePoint.DevicePointIndex <= 5152)
            {
                //LoRa设备丢包率
                //LoRa设备丢包率点位索引=LoRa设备ID(1-256)+4896
                value.LossRate = devicePoint.DevicePointValue;
            }
        }

        /// <summary>
        /// Returns the first run of consecutive digits in the name as an int, or 0. For example,
        /// "Ab12cd3" gives 12, and a name with no digits gives 0.
        /// </summary>
        private int GetIndex(string devicePointName)
        {
            int startIndex = -1;
            int endIndex = -1;

            for (var i = 0; i < devicePointName.Length; i++)
            {
                // char.IsNumber also accepts non-ASCII numeric characters, which int.TryParse may
                // reject. In that case the method returns 0.
                if (char.IsNumber(devicePointName[i]))
                {
                    if (startIndex == -1)
                    {
                        startIndex = i;
                    }
                    endIndex = i;
                }
                else if (startIndex >= 0)
                {
                    // Stops at the first non-digit after the run, so any later digits are ignored.
                    break;
                }
            }
            if (startIndex >= 0 && endIndex >= startIndex)
            {
                string str = devicePointName.Substring(startIndex, endIndex - startIndex + 1);
                int id = 0;
                // A run too long for an int fails to parse and gives 0.
                if (int.TryParse(str, out id))
                {
                    return id;
                }
            }

            return 0;
        }

        /// <summary>
        /// 设置设备点位值
        /// </summary> 
        private void SetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            // Handles a panel control's request to write its value to the point it is bound to.
            BaseSetPointControl ctrl = sender as BaseSetPointControl;
            if (ctrl == null)
            {
                return;
            }
            // The write completes through the callback below and may finish after this method has
            // returned.
            WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
                null,
                this.m_CurrentDevice,
                ctrl.CurrentDevicePoint,
                ctrl.Value,
                (result) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Only a successful write to point 18 updates the device's cached Id, on
                        // the UI thread. The value is cast to int.
                        if (result && ctrl.PointIndex == 18) //设置成功，则缓存下来
                        {
                            if (this.m_CurrentDevice != null)
                            {
                                this.m_CurrentDevice.Id = (int)ctrl.Value;
                            }
                        }
                    }));
                });
        }


        /// <summary>
        /// Unbinds the single slot chosen in bindingLocationCtrl by writing its number to point 29.
        /// </summary>
        private void btnCancelBinding_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the current device had no point 29.
            if (this.m_CancelBindingDevicePoint == null)
            {
                return;
            }

            // A location of 0 means no slot has been chosen.
            if (this.bindingLocationCtrl.Value == 0)
            {
                UiMessageBox.ShowDialog("请选择需要解除绑定的位置!");
                return;
            }

            // Asks for confirmation, and only Yes sends the write. Its result is then reported on
            // the UI thread.
            UiMessageBox.ShowDialog(string.Format("是否解除绑定[{0}]?", this.bindingLocationCtrl.Value), "提示", UiMessageButtons.YesOrNo, (dialogResult) =>
             {
                 if (dialogResult == DialogResult.Yes)
                 {
                     WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
                         null,
                         this.m_CurrentDevice,
                         this.m_CancelBindingDevicePoint,
                         this.bindingLocationCtrl.Value,
                         (result) =>
                         {
                             this.Dispatcher.BeginInvoke(new Action(() =>
                             {
                                 if (result)
                                 {
                                     UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("解除绑定成功!"));
                                 }
                                 else
                                 {
                                     UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("解除绑定失败!"));
                                 }
                             }));
                         });
                 }
             });
        }

        private void btnCancelBindingAll_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_CancelBindingDevicePoint == null)
            {
                return;
            }
            UiMessageBox.ShowDialog("是否解绑所有?", "提示", UiMessageButtons.YesOrNo, (dialogResult) =>
            {
                if (dialogResult == DialogResult.Yes)
                {
                    // Builds one value per slot, from 1 to 256, all of which go to point 29 as a
                    // batch.
                    List<object> values = new List<object>();
                    for (int i = 1; i <= 256; i++)
                    {
                        values.Add(i);
                    }
                    // The button stays disabled until the batch callback re-enables it on the UI
                    // thread.
                    this.btnCancelBindingAll.IsEnabled = false;
                    WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.BatchSetDevicePointValue(
                        null,
                        this.m_CurrentDevice,
                        this.m_CancelBindingDevicePoint,
                        values, 
                        (result) =>
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.btnCancelBindingAll.IsEnabled = true;
                            }));
                        });
                }
            });
        }

        /// <summary>
        /// Unbinds slots one at a time from index to 256. Each write's callback starts the next
        /// slot, whatever the result, so writes never overlap. The chain ends and action runs once,
        /// either after slot 256 or when a different device has been loaded since deviceIndex was
        /// captured.
        /// </summary>
        private void OnCancelBindingAll(int index,int deviceIndex, Action action)
        {
            if (index > 256) //解绑完成
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            if (deviceIndex != this.m_DeviceIndex) //防止重新打开新的窗口还在继续解绑
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
                    null,
                    this.m_CurrentDevice,
                    this.m_CancelBindingDevicePoint,
                    index,
                    (result) =>
                    {
                        // Moves to the next slot only after the device has answered the previous
                        // write.
                        index++;
                        OnCancelBindingAll(index, deviceIndex, action);
                    });

            
        }

        /// <summary>
        /// Exports each slot's number, name and device ID to a chosen .xls file.
        /// </summary>
        private void btnExportName_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "*.xls|*.xls";
            if (sfd.ShowDialog() == true)
            {
                string fileName = sfd.FileName;

                try
                {
                    DataTable dtTemp = new DataTable();
                    // Columns follow the row fields Index, FullName and DeviceID. DeviceID is the
                    // "0x" hex text or blank, both of which btnImportName_Click reads back.
                    dtTemp.Columns.Add("序号");
                    dtTemp.Columns.Add("名字");
                    dtTemp.Columns.Add("设备ID");

                    foreach (var kvp in this.m_LoraDevicePointInfoDic)
                    {
                        var row = dtTemp.NewRow();
                        row[0] = kvp.Value.Index;
                        row[1] = kvp.Value.FullName;
                        row[2] = kvp.Value.DeviceID;
                        
                        dtTemp.Rows.Add(row);
                    }

                    System.Data.DataSet ds = new System.Data.DataSet();
                    ds.Tables.Add(dtTemp);

                    // Disabled while the export runs, and re-enabled in the callback whatever the
                    // outcome.
                    this.btnExportName.IsEnabled = false;
                    ExcelHepler.Export(ds, fileName, true, (result, errMsg) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.btnExportName.IsEnabled = true;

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
                    // Covers exceptions thrown while building the table or starting the export.
                    // Errors reported by the export itself arrive through errMsg instead.
                    TestHelper.OutputMsg(ex.ToString(), true);
                    UiMessageBox.ShowDialog("导出失败!");
                }
            }
        }

        /// <summary>
        /// Reads slot, name and device ID rows from an .xls file and writes them to the current
        /// device one after another.
        /// </summary>
        private void btnImportName_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog sfd = new Microsoft.Win32.OpenFileDialog();
            sfd.Filter = "*.xls|*.xls";
            if (sfd.ShowDialog() == true)
            {
                string fileName = sfd.FileName;
                try
                {
                    DataTable dt = ExcelHepler.Import(fileName, false);
                    // Cells are read by position, so at least three columns are required.
                    if (dt == null || dt.Columns.Count < 3)
                    {
                        UiMessageBox.ShowDialog("导入失败!");
                        return;
                    }

                    List<Tuple<int, string, long?>> nameList = new List<Tuple<int, string, long?>>();
                    // Rows whose first cell is not an integer are skipped, which also drops a
                    // header row. The device ID cell may be decimal, 0x-prefixed hex as written by
                    // the export, or blank, as exported for an ID not yet read; a blank ID writes
                    // only the name. Any other device ID text skips its row.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int id = 0;
                        if (int.TryParse(dt.Rows[i][0].ToString().Trim(), out id))
                        {
                            string name = dt.Rows[i][1].ToString().Trim();
                            string deviceIDText = dt.Rows[i][2].ToString().Trim();
                            long? deviceID = null;
                            if (deviceIDText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                            {
                                uint hexID = 0;
                                if (!uint.TryParse(deviceIDText.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out hexID))
                                {
                                    continue;
                                }
                                deviceID = hexID;
                            }
                            else if (deviceIDText.Length > 0)
                            {
                                int decimalID = 0;
                                if (!int.TryParse(deviceIDText, out decimalID))
                                {
                                    continue;
                                }
                                deviceID = decimalID;
                            }
                            nameList.Add(new Tuple<int, string, long?>(id, name, deviceID));
                        }
                    }

                    // Built from every point, including those of index 32 and above, because name
                    // and ID points lie in that range. When indexes repeat, the last point wins.
                    Dictionary<int, DevicePointModel> devicePointDic = new Dictionary<int, DevicePointModel>();
                    foreach (DevicePointModel devicePoint in this.m_CurrentDevice.DevicePointList)
                    {
                        devicePointDic[devicePoint.DevicePointIndex] = devicePoint;
                    }

                    // Re-enabled, with a success message, only after OnImportName has worked
                    // through every row.
                    this.btnImportName.IsEnabled = false;
                    this.OnImportName(nameList, devicePointDic, () =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.btnImportName.IsEnabled = true;
                            UiMessageBox.ShowDialog("导入成功!");
                        }));
                    });
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown synchronously here reach this block. Failures of the
                    // individual writes are not reported.
                    this.btnImportName.IsEnabled = true;
                    TestHelper.OutputMsg(ex.ToString(), true);
                    UiMessageBox.ShowDialog("导入失败!");
                }
            }
        }

        /// <summary>
        /// Consumes nameList from the front, one row at a time, and starts the next row from the
        /// previous write's callback. For example, slot 3 writes its name to 3104+3 = 3107 and then
        /// its ID to 3361+(3-1)*6 = 3373. action runs once, when the list is empty.
        /// </summary>
        private void OnImportName(List<Tuple<int, string, long?>> nameList, Dictionary<int, DevicePointModel> devicePointDic, Action action)
        {
            if (nameList.Count == 0)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            var item = nameList[0];
            // Removing the head mutates the caller's list, which is how the recursion advances.
            nameList.RemoveAt(0);

            LoraDevicePointInfo loraDevicePointInfo = null;
            // Slots outside 1-256 are skipped, so a stray row does not stop the import.
            if (this.m_LoraDevicePointInfoDic.TryGetValue(item.Item1, out loraDevicePointInfo))
            {
                int devicePointIndex = 3104 + item.Item1;
                int deviceIDPointIndex= 3361 + (item.Item1-1)*6;
                DevicePointModel devicePoint = null;
                // Without a name point for the slot, the whole row is skipped, including its
                // device ID.
                if (devicePointDic.TryGetValue(devicePointIndex, out devicePoint))
                {
                    WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
                        null, 
                        this.m_CurrentDevice,
                        devicePoint, item.Item2,
                        (result1) =>
                        {
                            // The ID is written even if the name write failed, unless the row has none.
                            if (item.Item3.HasValue && devicePointDic.TryGetValue(deviceIDPointIndex, out devicePoint))
                            {
                                WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
                                    null, 
                                    this.m_CurrentDevice,
                                    devicePoint, item.Item3.Value,
                                    (result2) =>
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
                    // Moves on to the next row when the slot has no name point.
                    OnImportName(nameList, devicePointDic, action);
                }
            }
            else
            {
                OnImportName(nameList, devicePointDic, action);
            }
        }

        /// <summary>
        /// Writes the checkbox state to point 32 as soon as it is clicked.
        /// </summary>
        private void cbTest_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_TestModeDevicePoint == null)
            {
                return;
            }

            // Checked becomes 1 and unchecked becomes 0. The write result is ignored, and the box
            // reflects the device again only when point 32 reports a new value.
            int channel = Convert.ToInt32(this.cbTest.IsChecked.Value);
            WelneTro.DeviceManagerTool.DevicePointControl.DevicePointControlManager.Single.SetDevicePointValue(
               null,
               this.m_CurrentDevice,
               this.m_TestModeDevicePoint,
               channel,
               (result) =>
               {
               });
        }
    }
}

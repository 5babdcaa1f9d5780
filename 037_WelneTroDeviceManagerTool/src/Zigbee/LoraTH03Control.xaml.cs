/*
 * Shows and configures a device whose points describe 100 numbered temperature and humidity
 * terminals, one grid row each. Init builds the rows and starts a background snapshot saver, and
 * LoadDeviceInfo then attaches a NetDevice, picks one of two sets of point-index start offsets and
 * subscribes to its points. As values change, DevicePoint_PropertyChanged routes each one to a row
 * by the number in the point's name, and to a column by the 100-wide index block it falls in, and
 * flags the saver. Menus, set-point controls and buttons write single points through
 * DevicePointControlManager and report back on the UI thread. Excel import encodes all 100 rows
 * and writes them in batches, and export produces the same seven-column layout.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelneTro.DataSerialization;
using WelneTro.DeviceManagerTool.Common;
using WelneTro.DeviceManagerTool.DevicePointControl;
using WelneTro.DumpHelper;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    public partial class LoraTH03Control : UserControl
    {
        /// <summary>
        /// Device whose points are shown. It is replaced by LoadDeviceInfo and read without a null
        /// check by the menu handlers, the saver thread, query and import, so those assume a device
        /// has already been loaded.
        /// </summary>
        private NetDevice m_CurrentDevice;

        /// <summary>
        /// Counts LoadDeviceInfo calls; it is incremented there on each load.
        /// </summary>
        private int m_DeviceIndex;

        /// <summary>
        /// One info object per grid row, keyed 1 to 100. These are the same instances listed in
        /// dgvList.ItemsSource, and LoadDeviceInfo blanks their fields rather than replacing them.
        /// </summary>
        private Dictionary<int, LoraTHDevicePointInfo> m_LoraDevicePointInfoDic = new Dictionary<int, LoraTHDevicePointInfo>();

        /// <summary>
        /// Current device's points keyed by DevicePointIndex. It includes indexes below
        /// m_DeviceIDStartIndex, such as 24 and 34 used by export and the log button.
        /// LoadDeviceInfo replaces it wholesale.
        /// </summary>
        private Dictionary<int, DevicePointModel> m_DevicePointDic = new Dictionary<int, DevicePointModel>();

        /// <summary>
        /// Guards the swap and clearing of m_DevicePointDic and the lookups in GetDevicePoint and
        /// bindingCtrl_SettingPointValue.
        /// </summary>
        private readonly object m_DevicePointDicLock = new object();

        /// <summary>
        /// Point index of row 1's terminal ID; row r uses m_DeviceIDStartIndex + r - 1. Every
        /// column block read in DevicePoint_PropertyChanged is an offset of a multiple of 100 from
        /// this value. For example, with 35 the temperature block starts at 35 + 400 = 435.
        /// </summary>
        private int m_DeviceIDStartIndex = 35;

        /// <summary>
        /// This and the next four starts are m_DeviceIDStartIndex plus 1000, 1100, 1200, 1300 and
        /// 1400. LoadDeviceInfo sets all six together, 35-based by default and 50-based for model
        /// 631, so a row's offset is the same in every block.
        /// </summary>
        private int m_IntervalStartIndex = 1035;

        private int m_TempThresholdStartIndex = 1135;

        private int m_HumThresholdStartIndex = 1235;

        private int m_LowVolAlarmStartIndex = 1335;

        private int m_ModelStartIndex = 1435;

        /// <summary>
        /// Set by DevicePoint_PropertyChanged when a point at or past m_DeviceIDStartIndex + 1400
        /// changes. The saver thread polls and clears it.
        /// </summary>
        private bool m_IsSavePointValue;

        /// <summary>
        /// Defaults to Collapsed; LoadDeviceInfo makes it Visible only for model 631 devices.
        /// </summary>
        public static readonly DependencyProperty LoraConverterParamVisibilityProperty = DependencyProperty.Register("LoraConverterParamVisibility", typeof(Visibility), typeof(LoraTH03Control), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Disposed and reset to null by ImportFinished when it is set.
        /// </summary>
        private BaseDeviceCommunication m_ImportCommunication;

        public Visibility LoraConverterParamVisibility
        {
            get
            {
                return (Visibility)GetValue(LoraConverterParamVisibilityProperty);
            }
            set
            {
                SetValue(LoraConverterParamVisibilityProperty, value);
            }
        }

        public LoraTH03Control()
        {
            // InitializeComponent must come first because Init uses named XAML elements such as
            // dgvList and the option controls, which exist only after it runs.
            InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            // The list feeds the grid and the dictionary gives keyed access to the same objects,
            // so an update found through the dictionary lands on a visible row.
            List<LoraTHDevicePointInfo> pointInfoList = new List<LoraTHDevicePointInfo>();
            // Keys 1 to 100 match the row numbers that GetIndex extracts from point names and the
            // 100 rows import and export expect.
            for (int i = 1; i <= 100; i++)
            {
                LoraTHDevicePointInfo loraTHDevicePointInfo = new LoraTHDevicePointInfo();
                loraTHDevicePointInfo.Index = i;
                this.m_LoraDevicePointInfoDic.Add(i, loraTHDevicePointInfo);
                pointInfoList.Add(loraTHDevicePointInfo);
            }
            // The grid shows exactly these 100 objects; nothing adds or removes rows later.
            this.dgvList.ItemsSource = pointInfoList;
            // The right-click handler builds a fresh context menu for the selected row each time.
            this.dgvList.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.DgvList_PreviewMouseRightButtonDown);
            this.dgvList.SelectionChanged += new SelectionChangedEventHandler(this.DgvList_SelectionChanged);
            // Each ValueList entry pairs a numeric value with its display label. For example,
            // choosing "250kHz" corresponds to 1. The two bandwidth lists are cleared before being
            // filled.
            this.bandwidthCtrl.ValueList.Clear();
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(0L, "125kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(1L, "250kHz"));
            this.bandwidthCtrl.ValueList.Add(new KeyValuePair<long, string>(2L, "500kHz"));
            this.bandwidthCtrl2.ValueList.Clear();
            this.bandwidthCtrl2.ValueList.Add(new KeyValuePair<long, string>(0L, "125kHz"));
            this.bandwidthCtrl2.ValueList.Add(new KeyValuePair<long, string>(1L, "250kHz"));
            this.bandwidthCtrl2.ValueList.Add(new KeyValuePair<long, string>(2L, "500kHz"));
            // Code-rate values start at 1, so "4/5" is 1 and "4/8" is 4.
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(1L, "4/5"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(2L, "4/6"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(3L, "4/7"));
            this.codeRateCtrl.ValueList.Add(new KeyValuePair<long, string>(4L, "4/8"));
            this.codeRateCtrl2.ValueList.Add(new KeyValuePair<long, string>(1L, "4/5"));
            this.codeRateCtrl2.ValueList.Add(new KeyValuePair<long, string>(2L, "4/6"));
            this.codeRateCtrl2.ValueList.Add(new KeyValuePair<long, string>(3L, "4/7"));
            this.codeRateCtrl2.ValueList.Add(new KeyValuePair<long, string>(4L, "4/8"));
            // Work mode and socket mode each offer two options, keyed 0 and 1.
            this.workModeCtrl.ValueList.Add(new KeyValuePair<long, string>(0L, "透传"));
            this.workModeCtrl.ValueList.Add(new KeyValuePair<long, string>(1L, "Modbus转换"));
            this.socketModeCtrl.ValueList.Add(new KeyValuePair<long, string>(0L, "Server"));
            this.socketModeCtrl.ValueList.Add(new KeyValuePair<long, string>(1L, "Client"));
            // Started once per control instance from the constructor path.
            this.StartSavePointValue();
        }

        private void StartSavePointValue()
        {
            // One pool thread polls once a second and never leaves its loop. Each call to this
            // method therefore adds another poller that lives as long as the process.
            ThreadPool.QueueUserWorkItem((object obj) =>
            {
                while (true)
                {
                    // Nothing happens until a point change sets the flag, so an idle device
                    // produces no history.
                    if (this.m_IsSavePointValue)
                    {
                        try
                        {
                            bool isSave = false;
                            // The checkbox belongs to the UI thread, so its state is read through
                            // a synchronous Dispatcher.Invoke. IsChecked.Value throws if the box
                            // is indeterminate (null), and the catch below logs that.
                            base.Dispatcher.Invoke(new Action(delegate()
                            {
                                isSave = this.cbSavePointValue.IsChecked.Value;
                            }), new object[0]);
                            if (isSave)
                            {
                                // Colons and dots are removed, so "00:1A.2B" becomes "001A2B".
                                // btnQuery_Click normalises the MAC the same way, so queries find
                                // the rows saved here. An empty result skips saving.
                                string mac = this.m_CurrentDevice.MACAddress.Replace(":", "").Replace(".", "");
                                if (!string.IsNullOrWhiteSpace(mac))
                                {
                                    // A single timestamp is taken so every value in one snapshot
                                    // shares the same time.
                                    DateTime dateTime = DateTime.Now;
                                    List<HistoryDevicePointValue> historyValues = new List<HistoryDevicePointValue>();
                                    // Only points at or past m_DeviceIDStartIndex are saved. Lower
                                    // points, such as indexes 24 and 34, are left out.
                                    foreach (KeyValuePair<int, DevicePointModel> keyValuePair in m_DevicePointDic)
                                    {
                                        if (keyValuePair.Key >= this.m_DeviceIDStartIndex)
                                        {
                                            HistoryDevicePointValue historyDevicePointValue = new HistoryDevicePointValue();
                                            historyDevicePointValue.MAC = mac;
                                            historyDevicePointValue.Index = keyValuePair.Key;
                                            historyDevicePointValue.Value = keyValuePair.Value.DevicePointValue;
                                            historyDevicePointValue.Time = dateTime;
                                            historyValues.Add(historyDevicePointValue);
                                        }
                                    }
                                    // An empty snapshot is not sent to the history helper.
                                    if (historyValues.Count > 0)
                                    {
                                        // The save result is only logged; a false result is not
                                        // retried.
                                        bool saved = HistoryPointValueHelper.Single.SaveHistoryDevicePointValues(historyValues);
                                        TestHelper.OutputMsg(string.Format("保存历史点值，MAC：{0} 数量：{1} 结果：{2}", mac, historyValues.Count, saved), true);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions are logged, and the loop continues to its next pass.
                            TestHelper.OutputMsg("保存历史点值失败：" + e.ToString(), true);
                        }
                        // The flag is cleared after the attempt whether it saved, skipped or
                        // threw. Several changes within one second therefore produce a single
                        // snapshot, and a failed save waits for the next change.
                        this.m_IsSavePointValue = false;
                    }
                    // The one-second sleep sets both the polling rate and the coalescing window.
                    Thread.Sleep(1000);
                }
            });
        }

        private void DgvList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoraTHDevicePointInfo loraTHDevicePointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
        }

        private void DgvList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no selected row, no menu is shown.
            if (this.dgvList.SelectedItem == null)
            {
                return;
            }
            LoraTHDevicePointInfo loraTHDevicePointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
            if (loraTHDevicePointInfo != null)
            {
                // The menu is rebuilt on every right-click, so its items always reflect the
                // selected row's current model and the current column visibility.
                ContextMenu contextMenu = new ContextMenu();
                MenuItem unbindItem = new MenuItem();
                unbindItem.Header = "解绑";
                unbindItem.Click += new RoutedEventHandler(this.UnbindingMenuItem_Click);
                contextMenu.Items.Add(unbindItem);
                MenuItem setDeviceIdItem = new MenuItem();
                setDeviceIdItem.Header = "添加待绑定终端ID";
                setDeviceIdItem.Click += new RoutedEventHandler(this.SetDeviceIDMenuItem_Click);
                contextMenu.Items.Add(setDeviceIdItem);
                MenuItem setIntervalItem = new MenuItem();
                setIntervalItem.Header = "设置上传间隔";
                setIntervalItem.Click += new RoutedEventHandler(this.SetIntervalMenuItem_Click);
                contextMenu.Items.Add(setIntervalItem);
                // ModelId holds the hex text built in DevicePoint_PropertyChanged; for example, a
                // model value of 17260 becomes "0x436C", and ToUpper turns it into "0X436C". Rows
                // with either listed model get a sensitivity item in place of the two threshold
                // items.
                if (loraTHDevicePointInfo.ModelId.ToUpper() == "0X436C" || loraTHDevicePointInfo.ModelId.ToUpper() == "0X4370")
                {
                    MenuItem setSensitivityItem = new MenuItem();
                    setSensitivityItem.Header = "设置灵敏度";
                    setSensitivityItem.Click += new RoutedEventHandler(this.SetSensitivityMenuItem_Click);
                    contextMenu.Items.Add(setSensitivityItem);
                }
                else
                {
                    MenuItem setTempThresholdItem = new MenuItem();
                    setTempThresholdItem.Header = "设置温度阈值";
                    setTempThresholdItem.Click += new RoutedEventHandler(this.SetTemperatureThresholdMenuItem_Click);
                    contextMenu.Items.Add(setTempThresholdItem);
                    MenuItem setHumThresholdItem = new MenuItem();
                    setHumThresholdItem.Header = "设置湿度阈值";
                    setHumThresholdItem.Click += new RoutedEventHandler(this.SetHumidityThresholdMenuItem_Click);
                    contextMenu.Items.Add(setHumThresholdItem);
                }
                // Unbind, add ID, interval and low-voltage items are added for every row.
                MenuItem setLowVoltageThresholdItem = new MenuItem();
                setLowVoltageThresholdItem.Header = "设置低压阈值";
                setLowVoltageThresholdItem.Click += new RoutedEventHandler(this.SetLowVoltageThresholdMenuItem_Click);
                contextMenu.Items.Add(setLowVoltageThresholdItem);
                // Compensation items follow the column visibility set in LoadDeviceInfo, so they
                // appear only while a model 631 device is loaded.
                if (this.columnTemperatureCompensation.Visibility == Visibility.Visible)
                {
                    MenuItem setTempCompensationItem = new MenuItem();
                    setTempCompensationItem.Header = "设置温度补偿";
                    setTempCompensationItem.Click += new RoutedEventHandler(this.SetTemperatureCompensationMenuItem_Click);
                    contextMenu.Items.Add(setTempCompensationItem);
                }
                if (this.columnHumidityCompensation.Visibility == Visibility.Visible)
                {
                    MenuItem setHumCompensationItem = new MenuItem();
                    setHumCompensationItem.Header = "设置湿度补偿";
                    setHumCompensationItem.Click += new RoutedEventHandler(this.SetHumidityCompensationMenuItem_Click);
                    contextMenu.Items.Add(setHumCompensationItem);
                }
                // The menu is opened directly at the mouse position rather than being attached to
                // the grid, so it is built and shown on each click.
                contextMenu.Placement = PlacementMode.MousePoint;
                contextMenu.IsOpen = true;
            }
        }

        private void SetHumidityCompensationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception here is swallowed, so a failure shows no message; the other menu
            // handlers use the same pattern.
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Humidity compensation points lie 1600 past the ID start. For example, row 3
                    // of a model 631 device gives 3 - 1 + 50 + 1600 = 1652, which is the block
                    // DevicePoint_PropertyChanged maps to HumidityCompensation.
                    int index = selPointInfo.Index - 1 + this.m_DeviceIDStartIndex + 1600;
                    // The device's own point list is searched, not m_DevicePointDic. If no point
                    // has the computed index, no dialog opens, and only the first match is used.
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "设置湿度补偿",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetTemperatureCompensationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Temperature compensation points lie 1500 past the ID start. For example, row
                    // 1 of a model 631 device gives 0 + 50 + 1500 = 1550.
                    int index = selPointInfo.Index - 1 + this.m_DeviceIDStartIndex + 1500;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "设置温度补偿",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetSensitivityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Sensitivity reuses the temperature-threshold block. The same point is
                    // offered as sensitivity for rows whose ModelId matches in the right-click
                    // menu, and as a temperature threshold for all others.
                    int index = selPointInfo.Index - 1 + this.m_TempThresholdStartIndex;
                    using (List<DevicePointModel>.Enumerator enumerator = this.m_CurrentDevice.DevicePointList.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            DevicePointModel dpm = enumerator.Current;
                            if (dpm.DevicePointIndex == index)
                            {
                                // Passing the Sensitivity enum values gives the dialog a fixed
                                // list of choices. This dialog also receives 0.01 where every
                                // other dialog here receives 1.0.
                                List<KeyValuePair<int, string>> enumList = EnumHelper.ConvertEnumList(typeof(Sensitivity), null);
                                new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, enumList, 0.01)
                                {
                                    Header = "设置灵敏度",
                                    SettingSuccessTip = "设置成功!",
                                    SettingFailedTip = "设置失败!"
                                }.ShowDialog(null, false, false);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void UnbindingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All work happens inside the confirmation callback, so the selected row is read
                // when the user confirms, not when the menu was opened.
                UiMessageBox.ShowDialog("是否解除绑定?", "提示", UiMessageButtons.OKAndCanel, delegate (DialogResult ret)
                {
                    if (ret == DialogResult.OK)
                    {
                        LoraTHDevicePointInfo loraTHDevicePointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                        if (loraTHDevicePointInfo != null)
                        {
                            // This is the row's terminal ID point, the same one that
                            // SetDeviceIDMenuItem_Click and bindingCtrl write.
                            int index = loraTHDevicePointInfo.Index - 1 + this.m_DeviceIDStartIndex;
                            using (List<DevicePointModel>.Enumerator enumerator = this.m_CurrentDevice.DevicePointList.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    DevicePointModel dpm = enumerator.Current;
                                    if (dpm.DevicePointIndex == index)
                                    {
                                        // Unbinding writes 0 to the terminal ID point. The result
                                        // callback marshals to the UI thread with BeginInvoke
                                        // before showing a message box.
                                        DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, dpm, 0, delegate (bool result)
                                        {
                                            base.Dispatcher.BeginInvoke(new Action(delegate ()
                                            {
                                                if (result)
                                                {
                                                    UiMessageBox.ShowDialog("解绑成功!", null);
                                                    return;
                                                }
                                                UiMessageBox.ShowDialog("解绑失败!", null);
                                            }), new object[0]);
                                        });
                                        break;
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch
            {
            }
        }

        private void SetIntervalMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Interval points start 1000 past the ID start. For example, row 10 of a
                    // default device gives 9 + 1035 = 1044.
                    int index = selPointInfo.Index - 1 + this.m_IntervalStartIndex;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                // The dialog calls this check before writing and proceeds only
                                // when the action receives true. A value that is not a multiple of
                                // 10 is rejected outright, so 65 is refused. Values below 30 then
                                // ask for confirmation, so 20 asks, and 60 passes. Because the
                                // multiple-of-10 test runs first, 25 is refused without being
                                // asked about.
                                PointValueVerify = delegate (object value, Action<bool> action)
                                {
                                    int interval = 0;
                                    if (int.TryParse(value.ToString(), out interval))
                                    {
                                        // Zero and negative multiples of 10 pass this test and
                                        // fall into the below-30 confirmation.
                                        if (interval % 10 != 0)
                                        {
                                            UiMessageBox.ShowDialog("请填写数值为10秒的倍数(如60秒、70秒、80秒等)", "提示", null);
                                            if (action != null)
                                            {
                                                action(false);
                                                return;
                                            }
                                        }
                                        else if (interval < 30)
                                        {
                                            // The verdict is delivered later from the message box
                                            // callback; the delegate returns before the user
                                            // answers.
                                            UiMessageBox.ShowDialog("设置上传间隔过小，建议输入数值大于30秒，是否继续设置?", "提示", UiMessageButtons.OKAndCanel, delegate (DialogResult dialogResult)
                                            {
                                                if (dialogResult == DialogResult.OK)
                                                {
                                                    if (action != null)
                                                    {
                                                        action(true);
                                                        return;
                                                    }
                                                }
                                                else if (action != null)
                                                {
                                                    action(false);
                                                    return;
                                                }
                                            });
                                        }
                                        else if (action != null)
                                        {
                                            action(true);
                                            return;
                                        }
                                    }
                                    else if (action != null)
                                    {
                                        // Text that does not parse as an integer is not rejected
                                        // here; it is passed on as valid.
                                        action(true);
                                    }
                                },
                                Header = "设置上传间隔",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetLowVoltageThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Low-voltage threshold points start 1300 past the ID start, at
                    // m_LowVolAlarmStartIndex.
                    int index = selPointInfo.Index - 1 + this.m_LowVolAlarmStartIndex;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "设置低压阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetHumidityThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Humidity threshold points start 1200 past the ID start. For example, row 2
                    // of a default device gives 1 + 1235 = 1236.
                    int index = selPointInfo.Index - 1 + this.m_HumThresholdStartIndex;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "设置湿度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetTemperatureThresholdMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // Temperature threshold points start 1100 past the ID start. This is the same
                    // point SetSensitivityMenuItem_Click uses for sensitivity rows.
                    int index = selPointInfo.Index - 1 + this.m_TempThresholdStartIndex;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "设置温度阈值",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void SetDeviceIDMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoraTHDevicePointInfo selPointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
                if (selPointInfo != null)
                {
                    // This opens the row's terminal ID point for direct editing, the point that
                    // unbinding sets to 0.
                    int index = selPointInfo.Index - 1 + this.m_DeviceIDStartIndex;
                    foreach (DevicePointModel dpm in this.m_CurrentDevice.DevicePointList)
                    {
                        if (dpm.DevicePointIndex == index)
                        {
                            new DevicePointControlDialog(this.m_CurrentDevice, dpm, null, null, 1.0)
                            {
                                Header = "添加待绑定终端ID",
                                SettingSuccessTip = "设置成功!",
                                SettingFailedTip = "设置失败!"
                            }.ShowDialog(null, false, false);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void LoadDeviceInfo(NetDevice device)
        {
            // The counter is only incremented here.
            this.m_DeviceIndex++;
            // Model 631 moves every start index up by 15 (35 to 50, 1035 to 1050, and so on) and
            // shows the compensation columns and converter parameters. Any other model returns to
            // the 35-based layout and hides them. The start indexes must be set before points are
            // subscribed, because the subscription filter below uses them.
            if (device.ModelId == 631)
            {
                this.columnTemperatureCompensation.Visibility = Visibility.Visible;
                this.columnHumidityCompensation.Visibility = Visibility.Visible;
                this.LoraConverterParamVisibility = Visibility.Visible;
                this.m_DeviceIDStartIndex = 50;
                this.m_IntervalStartIndex = 1050;
                this.m_TempThresholdStartIndex = 1150;
                this.m_HumThresholdStartIndex = 1250;
                this.m_LowVolAlarmStartIndex = 1350;
                this.m_ModelStartIndex = 1450;
            }
            else
            {
                this.columnTemperatureCompensation.Visibility = Visibility.Collapsed;
                this.columnHumidityCompensation.Visibility = Visibility.Collapsed;
                this.LoraConverterParamVisibility = Visibility.Collapsed;
                this.m_DeviceIDStartIndex = 35;
                this.m_IntervalStartIndex = 1035;
                this.m_TempThresholdStartIndex = 1135;
                this.m_HumThresholdStartIndex = 1235;
                this.m_LowVolAlarmStartIndex = 1335;
                this.m_ModelStartIndex = 1435;
            }
            // Every row is blanked so values from the previous device do not linger. Rows refill
            // only as the new device's points change value.
            foreach (KeyValuePair<int, LoraTHDevicePointInfo> keyValuePair in this.m_LoraDevicePointInfoDic)
            {
                keyValuePair.Value.FullName = "";
                keyValuePair.Value.Status = "";
                keyValuePair.Value.ModelId = "";
                keyValuePair.Value.DeviceID = "";
                keyValuePair.Value.Temperature = "";
                keyValuePair.Value.Humidity = "";
                keyValuePair.Value.Voltage = "";
                keyValuePair.Value.Interval = "";
                keyValuePair.Value.RssiEnd = "";
                keyValuePair.Value.RssiCo = "";
                keyValuePair.Value.Model = "";
                keyValuePair.Value.Version = "";
                keyValuePair.Value.LowVoltageAlarm = "";
                keyValuePair.Value.UploadIndex = "";
                keyValuePair.Value.UpdateTime = "";
                keyValuePair.Value.Times = "";
                keyValuePair.Value.TemperatureThreshold = "";
                keyValuePair.Value.HumidityThreshold = "";
                keyValuePair.Value.LowVoltageThreshold = "";
                keyValuePair.Value.TemperatureCompensation = "";
                keyValuePair.Value.HumidityCompensation = "";
            }
            // The old points are unsubscribed under the lock before the dictionary is cleared, so
            // they stop feeding rows. Until the new dictionary is published below, lookups find
            // nothing.
            lock (this.m_DevicePointDicLock)
            {
                foreach (KeyValuePair<int, DevicePointModel> keyValuePair in this.m_DevicePointDic)
                {
                    keyValuePair.Value.PropertyChanged -= new PropertyChangedEventHandler(this.DevicePoint_PropertyChanged);
                }
                this.m_DevicePointDic.Clear();
            }
            this.m_CurrentDevice = device;
            // A device with no point list leaves the dictionary empty and the set-point controls
            // keep their earlier bindings.
            if (device != null && device.DevicePointList != null)
            {
                Dictionary<int, DevicePointModel> dictionary = new Dictionary<int, DevicePointModel>();
                foreach (DevicePointModel devicePointModel in device.DevicePointList)
                {
                    // Only points at or past the ID start are subscribed. Removing the handler
                    // before adding it keeps a point from being subscribed twice when the same
                    // device is loaded again. Every point, including lower ones, still goes into
                    // the dictionary.
                    if (devicePointModel.DevicePointIndex >= this.m_DeviceIDStartIndex)
                    {
                        devicePointModel.PropertyChanged -= new PropertyChangedEventHandler(this.DevicePoint_PropertyChanged);
                        devicePointModel.PropertyChanged += new PropertyChangedEventHandler(this.DevicePoint_PropertyChanged);
                    }
                    // The indexer is used instead of Add, so a duplicated index keeps the last
                    // point in DevicePointList rather than throwing.
                    dictionary[devicePointModel.DevicePointIndex] = devicePointModel;
                }
                // Each set-point control in spControlList is bound to the point matching its
                // PointIndex. Children that are not BaseSetPointControl, or that have no matching
                // point, are left as they were.
                foreach (object obj in this.spControlList.Children)
                {
                    BaseSetPointControl baseSetPointControl = obj as BaseSetPointControl;
                    DevicePointModel currentDevicePoint = null;
                    if (baseSetPointControl != null && dictionary.TryGetValue(baseSetPointControl.PointIndex, out currentDevicePoint))
                    {
                        baseSetPointControl.BindingDevicePoint(currentDevicePoint, false);
                    }
                }
                // The new dictionary is published in one assignment under the lock, so readers
                // that take the lock see either the cleared old dictionary or the complete new
                // one.
                lock (this.m_DevicePointDicLock)
                {
                    this.m_DevicePointDic = dictionary;
                }
            }
        }

        private void DevicePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DevicePointModel devicePoint = sender as DevicePointModel;
            // Only DevicePointValue changes are handled, and only for points that are in the
            // current device's list. Points of an earlier device are ignored even if an event from
            // them still arrives.
            if (devicePoint != null && e.PropertyName == "DevicePointValue" && this.m_CurrentDevice.DevicePointList.Contains(devicePoint))
            {
                // The row comes from the first number in the point's name, not from its
                // DevicePointIndex. GetIndex returns 0 when there are no digits, and numbers above
                // 100 find no row, but the save flag below can still be set.
                int index = this.GetIndex(devicePoint.DevicePointName);
                if (index > 0)
                {
                    LoraTHDevicePointInfo loraTHDevicePointInfo = null;
                    if (this.m_LoraDevicePointInfoDic.TryGetValue(index, out loraTHDevicePointInfo))
                    {
                        // UpdateTime is stamped for any change that reaches a row, before the
                        // column is chosen, so even an unmatched block refreshes the time.
                        loraTHDevicePointInfo.UpdateTime = DateTime.Now.ToString("HH:mm:ss");
                        // Each 100-wide block past m_DeviceIDStartIndex maps to one column. For
                        // example, with start 35, point 535 is offset 500 and lands in Humidity,
                        // while point 1044 is offset 1009 and lands in Interval.
                        if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 100)
                        {
                            loraTHDevicePointInfo.DeviceID = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 100 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 200)
                        {
                            // Status shows the point's description text rather than its raw value.
                            loraTHDevicePointInfo.Status = devicePoint.DevicePointDescription;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 200 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 300)
                        {
                            loraTHDevicePointInfo.RssiEnd = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 300 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 400)
                        {
                            loraTHDevicePointInfo.RssiCo = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 400 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 500)
                        {
                            string temperature = devicePoint.DevicePointValue;
                            // The two listed strings display as "-" and every other value passes
                            // through. The comparison is on exact text, so "655.350" would not
                            // match.
                            if (temperature == "655.35" || temperature == "327.68")
                            {
                                temperature = "-";
                            }
                            loraTHDevicePointInfo.Temperature = temperature;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 500 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 600)
                        {
                            string humidity = devicePoint.DevicePointValue;
                            if (humidity == "655.35" || humidity == "327.68")
                            {
                                humidity = "-";
                            }
                            loraTHDevicePointInfo.Humidity = humidity;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 600 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 700)
                        {
                            string voltage = devicePoint.DevicePointValue;
                            if (voltage == "655.35" || voltage == "327.68")
                            {
                                voltage = "-";
                            }
                            loraTHDevicePointInfo.Voltage = voltage;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 700 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 800)
                        {
                            loraTHDevicePointInfo.LowVoltageAlarm = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 800 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 900)
                        {
                            loraTHDevicePointInfo.UploadIndex = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 900 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1000)
                        {
                            loraTHDevicePointInfo.Times = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1000 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1100)
                        {
                            loraTHDevicePointInfo.Interval = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1100 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1200)
                        {
                            loraTHDevicePointInfo.TemperatureThreshold = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1200 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1300)
                        {
                            loraTHDevicePointInfo.HumidityThreshold = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1300 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1400)
                        {
                            loraTHDevicePointInfo.LowVoltageThreshold = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1500 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1600)
                        {
                            loraTHDevicePointInfo.TemperatureCompensation = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1600 && devicePoint.DevicePointIndex < this.m_DeviceIDStartIndex + 1700)
                        {
                            loraTHDevicePointInfo.HumidityCompensation = devicePoint.DevicePointValue;
                        }
                        else if (devicePoint.DevicePointIndex >= this.m_ModelStartIndex && devicePoint.DevicePointIndex <= this.m_ModelStartIndex + 100)
                        {
                            // m_ModelStartIndex equals start + 1400, so this branch covers the
                            // block left between low-voltage threshold and compensation, with an
                            // inclusive upper bound. The compensation branches are tested first,
                            // so start + 1500 goes to TemperatureCompensation. A value that is not
                            // an integer leaves ModelId unchanged, and 17260 formats as "0x436C".
                            int modelId = 0;
                            if (int.TryParse(devicePoint.DevicePointValue, out modelId))
                            {
                                loraTHDevicePointInfo.ModelId = string.Format("0x{0}", modelId.ToString("X4"));
                            }
                        }
                    }
                    // Only changes at or past start + 1400, meaning the model and compensation
                    // blocks, trigger a history snapshot. This runs even when no row matched.
                    if (devicePoint.DevicePointIndex >= this.m_DeviceIDStartIndex + 1400)
                    {
                        this.m_IsSavePointValue = true;
                    }
                }
            }
        }

        private int GetIndex(string devicePointName)
        {
            // Finds the first run of consecutive digit characters and parses it. For example,
            // "Temp12Value3" gives 12 and "Temp" gives 0.
            int digitStart = -1;
            int digitEnd = -1;
            for (int i = 0; i < devicePointName.Length; i++)
            {
                if (char.IsNumber(devicePointName[i]))
                {
                    if (digitStart == -1)
                    {
                        digitStart = i;
                    }
                    digitEnd = i;
                }
                else if (digitStart >= 0)
                {
                    // Scanning stops at the first non-digit after a run, so later numbers in the
                    // name are ignored.
                    break;
                }
            }
            if (digitStart >= 0 && digitEnd >= digitStart)
            {
                string digits = devicePointName.Substring(digitStart, digitEnd - digitStart + 1);
                int result = 0;
                // A run too long for int, or digits that char.IsNumber accepts but int.TryParse
                // rejects, returns 0 instead of throwing.
                if (int.TryParse(digits, out result))
                {
                    return result;
                }
            }
            return 0;
        }

        private void SetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            BaseSetPointControl ctrl = sender as BaseSetPointControl;
            if (ctrl == null)
            {
                return;
            }
            // The point comes from the control's own binding, with a dictionary lookup as
            // fallback.
            DevicePointModel devicePoint = this.GetDevicePoint(ctrl);
            if (devicePoint != null)
            {
                // A value outside the point's MinValue to MaxValue range is refused with the range
                // shown, and nothing is written.
                if (ctrl.Value < devicePoint.MinValue || ctrl.Value > devicePoint.MaxValue)
                {
                    UiMessageBox.ShowDialog(string.Format("超出可设置的范围(范围是：{0}~{1})", devicePoint.MinValue, devicePoint.MaxValue), "提示", null);
                    return;
                }
                // The write completes asynchronously, and its callback marshals to the UI thread
                // with BeginInvoke before showing a message box.
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, devicePoint, ctrl.Value, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            // A successful write to point index 18 also copies the written value,
                            // cast to int, into m_CurrentDevice.Id.
                            if (ctrl.PointIndex == 18 && this.m_CurrentDevice != null)
                            {
                                this.m_CurrentDevice.Id = (int)ctrl.Value;
                            }
                            // The message is the control's SetButtonName plus a success or failure
                            // suffix, passed through MultiLanguageHelper.
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(ctrl.SetButtonName + "成功!"), null);
                            return;
                        }
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(ctrl.SetButtonName + "失败!"), null);
                    }), new object[0]);
                });
            }
        }

        private void StringSetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            StringSetPointControl stringSetPointControl = sender as StringSetPointControl;
            if (stringSetPointControl == null)
            {
                return;
            }
            DevicePointModel devicePoint = this.GetDevicePoint(stringSetPointControl);
            if (devicePoint != null)
            {
                // String values are sent as entered, without the range check that numeric controls
                // get.
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, devicePoint, stringSetPointControl.Value, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(stringSetPointControl.SetButtonName + "成功!"), null);
                            return;
                        }
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(stringSetPointControl.SetButtonName + "失败!"), null);
                    }), new object[0]);
                });
            }
        }

        private void HexSetPointControl_SettingPointValue(object sender, EventArgs e)
        {
            HexInputSetPointControl hexinputSetPointControl = sender as HexInputSetPointControl;
            if (hexinputSetPointControl == null)
            {
                return;
            }
            DevicePointModel devicePoint = this.GetDevicePoint(hexinputSetPointControl);
            if (devicePoint != null)
            {
                // A blank entry is refused before parsing.
                if (string.IsNullOrWhiteSpace(hexinputSetPointControl.StringValue))
                {
                    UiMessageBox.ShowDialog("请输入网关ID!", null);
                    return;
                }
                uint value = 0U;
                try
                {
                    // The text is parsed as base 16, and an optional "0x" prefix is accepted, so
                    // "1A" and "0x1A" both give 26. Non-hex text, or a value above FFFFFFFF,
                    // throws and is reported here, and nothing is written.
                    value = Convert.ToUInt32(hexinputSetPointControl.StringValue, 16);
                }
                catch
                {
                    UiMessageBox.ShowDialog("网关ID输入不正确!", null);
                    return;
                }
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, devicePoint, value, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(hexinputSetPointControl.SetButtonName + "成功!"), null);
                            return;
                        }
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(hexinputSetPointControl.SetButtonName + "失败!"), null);
                    }), new object[0]);
                });
            }
        }

        private void checkTimeCtrl_SettingPointValue(object sender, EventArgs e)
        {
            // The value written is always the current time converted by DevicePointValueManager;
            // the control's own value is not used.
            int value = DevicePointValueManager.Single.DateTimeToTimeStamp(DateTime.Now);
            // checkTimeCtrl is looked up directly rather than through sender, so this handler
            // serves only that control.
            DevicePointModel devicePoint = this.GetDevicePoint(this.checkTimeCtrl);
            if (devicePoint != null)
            {
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, devicePoint, value, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog("校时成功!", null);
                            return;
                        }
                        UiMessageBox.ShowDialog("校时失败!", null);
                    }), new object[0]);
                });
            }
        }

        private void bindingCtrl_SettingPointValue(object sender, EventArgs e)
        {
            LoraTHDevicePointInfo loraTHDevicePointInfo = this.dgvList.SelectedItem as LoraTHDevicePointInfo;
            // Binding needs a selected row to know which terminal ID point to write.
            if (loraTHDevicePointInfo == null)
            {
                UiMessageBox.ShowDialog("请选择需要绑定的终端!", null);
                return;
            }
            DevicePointModel devicePointModel = null;
            lock (this.m_DevicePointDicLock)
            {
                // The selected row's ID point is found in the dictionary under the lock. For
                // example, row 5 of a default device gives 4 + 35 = 39. If no such point exists,
                // the handler silently does nothing.
                int index = loraTHDevicePointInfo.Index - 1 + this.m_DeviceIDStartIndex;
                if (!this.m_DevicePointDic.TryGetValue(index, out devicePointModel))
                {
                    devicePointModel = null;
                }
            }
            if (devicePointModel != null)
            {
                // The value entered in bindingCtrl is written as the terminal ID, the same point
                // that unbinding sets to 0.
                long value = this.bindingCtrl.Value;
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, devicePointModel, value, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog("绑定成功!", null);
                            return;
                        }
                        UiMessageBox.ShowDialog("绑定失败!", null);
                    }), new object[0]);
                });
            }
        }

        private DevicePointModel GetDevicePoint(BaseSetPointControl ctrl)
        {
            if (ctrl == null)
            {
                return null;
            }
            // A point bound to the control in LoadDeviceInfo is preferred. The locked lookup by
            // PointIndex is used only when the control has no point bound.
            DevicePointModel devicePointModel = ctrl.CurrentDevicePoint;
            if (devicePointModel == null)
            {
                lock (this.m_DevicePointDicLock)
                {
                    if (!this.m_DevicePointDic.TryGetValue(ctrl.PointIndex, out devicePointModel))
                    {
                        devicePointModel = null;
                    }
                }
            }
            return devicePointModel;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The MAC is normalised the same way as in the saver, so the query matches saved
            // history. The device's full point list is passed along with it.
            new QueryLoraTHHistoryPointValueDialog(this.m_CurrentDevice.MACAddress.Replace(":", "").Replace(".", ""), this.m_CurrentDevice.DevicePointList).ShowDialog(null, false, false);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "*.xls|*.xls";
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    // This uses the same ExcelHepler helper that btnExport_Click uses to write
                    // files in this layout.
                    DataTable dataTable = ExcelHepler.Import(openFileDialog.FileName, true);
                    if (dataTable == null)
                    {
                        UiMessageBox.ShowDialog("导入失败!", null);
                    }
                    else if (dataTable.Columns.Count < 7)
                    {
                        UiMessageBox.ShowDialog("导入失败：文件格式不正确", null);
                    }
                    else if (dataTable.Rows.Count != 100)
                    {
                        UiMessageBox.ShowDialog("导入失败：文件格式不正确", null);
                    }
                    else
                    {
                        uint gateId = 0U;
                        List<byte> idList = new List<byte>();
                        List<byte> timeList = new List<byte>();
                        List<byte> tempList = new List<byte>();
                        List<byte> humList = new List<byte>();
                        List<byte> alarmList = new List<byte>();
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            // The gateway ID is read from the first row only; the gateway cells of
                            // the other rows are ignored.
                            if (i == 0)
                            {
                                gateId = Convert.ToUInt32(dataTable.Rows[i][0].ToString().Trim());
                            }
                            // The channel column is 1-based, so channel 1 gives offset 0. Any
                            // non-numeric cell makes Convert throw, and the outer catch reports
                            // the message.
                            int channelOffset = Convert.ToInt32(dataTable.Rows[i][1].ToString().Trim()) - 1;
                            int deviceId = Convert.ToInt32(dataTable.Rows[i][2].ToString().Trim());
                            int interval = Convert.ToInt32(dataTable.Rows[i][3].ToString().Trim());
                            // The interval is rounded up to a multiple of 10: 65 becomes 70 and 60
                            // stays 60. Negative values have a non-positive remainder and are left
                            // as they are.
                            if (interval % 10 > 0)
                            {
                                interval += 10 - interval % 10;
                            }
                            double tempThreshold = Convert.ToDouble(dataTable.Rows[i][4].ToString().Trim());
                            double humThreshold = Convert.ToDouble(dataTable.Rows[i][5].ToString().Trim());
                            int lowVoltageThreshold = Convert.ToInt32(dataTable.Rows[i][6].ToString().Trim());
                            // Each value is encoded against the point in its block for this
                            // channel, so type, ratio, width and byte order come from that point.
                            // If no point exists at the index, the helper returns null.
                            int pointIndex = this.m_DeviceIDStartIndex + channelOffset;
                            byte[] bytes = this.DevicePointValueToBytes(pointIndex, deviceId);
                            // The first encoding failure aborts the whole import before anything
                            // is sent to the device.
                            if (bytes == null)
                            {
                                UiMessageBox.ShowDialog("导入失败：数据转换失败", null);
                                return;
                            }
                            idList.AddRange(bytes);
                            pointIndex = this.m_IntervalStartIndex + channelOffset;
                            bytes = this.DevicePointValueToBytes(pointIndex, interval);
                            if (bytes == null)
                            {
                                UiMessageBox.ShowDialog("导入失败：数据转换失败", null);
                                return;
                            }
                            timeList.AddRange(bytes);
                            pointIndex = this.m_TempThresholdStartIndex + channelOffset;
                            bytes = this.DevicePointValueToBytes(pointIndex, tempThreshold);
                            if (bytes == null)
                            {
                                UiMessageBox.ShowDialog("导入失败：数据转换失败", null);
                                return;
                            }
                            tempList.AddRange(bytes);
                            pointIndex = this.m_HumThresholdStartIndex + channelOffset;
                            bytes = this.DevicePointValueToBytes(pointIndex, humThreshold);
                            if (bytes == null)
                            {
                                UiMessageBox.ShowDialog("导入失败：数据转换失败", null);
                                return;
                            }
                            humList.AddRange(bytes);
                            pointIndex = this.m_LowVolAlarmStartIndex + channelOffset;
                            bytes = this.DevicePointValueToBytes(pointIndex, lowVoltageThreshold);
                            if (bytes == null)
                            {
                                UiMessageBox.ShowDialog("导入失败：数据转换失败", null);
                                return;
                            }
                            alarmList.AddRange(bytes);
                        }
                        // The button and loading overlay are restored only by ImportFinished,
                        // which every outcome below calls.
                        this.btnImport.IsEnabled = false;
                        this.gridLoading.Visibility = Visibility.Visible;
                        // The device is captured in a local variable, so a later LoadDeviceInfo
                        // does not change which device the worker writes to.
                        NetDevice device = this.m_CurrentDevice;
                        ThreadPool.QueueUserWorkItem(delegate (object obj)
                        {
                            try
                            {
                                // The device's network information is fetched first if it has not
                                // been loaded yet.
                                if (!device.IsGetData)
                                {
                                    DeviceSettingManager.Single.GetNetWorkDeviceInfo(device);
                                }
                                DevicePointControlManager.Single.GetCommunication(null, device, delegate (BaseDeviceCommunication comm, bool isNewCommunicator)
                                {
                                    try
                                    {
                                        if (comm == null)
                                        {
                                            this.ImportFinished(false, "");
                                        }
                                        else
                                        {
                                            // The gateway ID is encoded against point 24 and then
                                            // sent. The batches follow in a fixed order to literal
                                            // addresses that do not depend on which start-index
                                            // layout is active, and the first failed write stops
                                            // the chain. The ID bytes are sent as two 200-byte
                                            // slices, so idList must hold at least 400 bytes. If
                                            // it does not, GetRange throws and the catch below
                                            // reports failure.
                                            byte[] gateIdBytes = DevicePointValueToBytes(24, gateId);
                                            if (gateIdBytes == null)
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(906, 2, 16, gateIdBytes))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(1000, 100, 16, idList.GetRange(0, 200).ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(1100, 100, 16, idList.GetRange(200, 200).ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(2300, 100, 16, timeList.ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(2400, 100, 16, tempList.ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(2500, 100, 16, humList.ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else if (!comm.BatchSetDevicePoint(2600, 100, 16, alarmList.ToArray()))
                                            {
                                                this.ImportFinished(false, "");
                                            }
                                            else
                                            {
                                                // Only after every batch succeeds is data collection
                                                // started on this communication with argument 1000;
                                                // the communication is then disposed and success is
                                                // reported.
                                                comm.StartCollectData(1000);
                                                comm.Dispose();
                                                this.ImportFinished(true, "");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Exceptions from the writes inside the callback are
                                        // logged and reported with their message.
                                        TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                                        this.ImportFinished(false, ex.Message);
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from fetching device info or requesting the
                                // communication are handled here on the worker thread.
                                TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                                this.ImportFinished(false, ex.Message);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from reading or parsing the file on the UI thread are handled
                    // here.
                    TestHelper.OutputMsg("导入Lora温湿度配置失败：" + ex.ToString(), true);
                    this.ImportFinished(false, ex.Message);
                }
            }
        }

        private byte[] DevicePointValueToBytes(int index, object value)
        {
            DevicePointModel devicePointModel = null;
            // Points are looked up by index, so a missing point yields null, which callers treat
            // as a conversion failure.
            if (!this.m_DevicePointDic.TryGetValue(index, out devicePointModel))
            {
                return null;
            }
            // The value is encoded using the point's type and ratio, with AddressCount * 2 as the
            // target byte width.
            byte[] encoded = DeviceDataParse.ObjectToBytes(value, devicePointModel.DevicePointType, false, devicePointModel.AddressCount * 2, devicePointModel.Ratio);
            if (encoded == null)
            {
                return null;
            }
            // Multi-byte values that are not bit points get their byte order adjusted. LowHigh
            // swaps each pair, turning [A,B,C,D] into [B,A,D,C], and HighLow reverses the whole
            // array, giving [D,C,B,A]. Odd trailing bytes stay where they are.
            if (encoded.Length > 1 && devicePointModel.Bit == 0)
            {
                if (devicePointModel.ConversionType == DataConversionType.LowHigh)
                {
                    for (int i = 0; i < encoded.Length; i += 2)
                    {
                        if (encoded.Length > i + 1)
                        {
                            Array.Reverse(encoded, i, 2);
                        }
                    }
                }
                else if (devicePointModel.ConversionType == DataConversionType.HighLow)
                {
                    Array.Reverse(encoded);
                }
            }
            // The result always has exactly AddressCount * 2 bytes. Longer encodings are truncated
            // and shorter ones are zero-padded at the end.
            byte[] registerBytes = new byte[devicePointModel.AddressCount * 2];
            if (encoded.Length >= registerBytes.Length)
            {
                Array.Copy(encoded, registerBytes, registerBytes.Length);
            }
            else
            {
                Array.Copy(encoded, registerBytes, encoded.Length);
                // For a padded UInt16 the order adjustment is applied again over the full buffer.
                // For example, HighLow with [A,B] and two addresses gives [B,A], then [B,A,0,0],
                // then [0,0,A,B].
                if (devicePointModel.DevicePointType == FieldType.UInt16 && registerBytes.Length > 1 && devicePointModel.Bit == 0)
                {
                    if (devicePointModel.ConversionType == DataConversionType.LowHigh)
                    {
                        for (int i = 0; i < registerBytes.Length; i += 2)
                        {
                            if (registerBytes.Length > i + 1)
                            {
                                Array.Reverse(registerBytes, i, 2);
                            }
                        }
                    }
                    else if (devicePointModel.ConversionType == DataConversionType.HighLow)
                    {
                        Array.Reverse(registerBytes);
                    }
                }
            }
            return registerBytes;
        }

        private void ImportFinished(bool result, string errMsg)
        {
            // The method can be called from any thread, because everything runs through
            // BeginInvoke on the UI dispatcher.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                this.btnImport.IsEnabled = true;
                this.gridLoading.Visibility = Visibility.Collapsed;
                if (this.m_ImportCommunication != null)
                {
                    // A stored import communication is disposed and forgotten before the result is
                    // shown.
                    this.m_ImportCommunication.Dispose();
                    this.m_ImportCommunication = null;
                }
                if (result)
                {
                    UiMessageBox.ShowDialog("导入成功!", null);
                    return;
                }
                // An empty or blank message shows the generic failure text; otherwise the message
                // is appended.
                if (string.IsNullOrWhiteSpace(errMsg))
                {
                    UiMessageBox.ShowDialog("导入失败!", null);
                    return;
                }
                UiMessageBox.ShowDialog("导入失败：" + errMsg, null);
            }), new object[0]);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "*.xls|*.xls";
            if (saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    string fileName = saveFileDialog.FileName;
                    DataTable dataTable = new DataTable();
                    // The seven columns are in the order btnImport_Click reads them: gateway,
                    // channel, ID, interval, temperature, humidity and low voltage.
                    dataTable.Columns.Add("网关ID");
                    dataTable.Columns.Add("通道");
                    dataTable.Columns.Add("ID");
                    dataTable.Columns.Add("上传间隔(必需为10秒的倍数)");
                    dataTable.Columns.Add("温度阀值");
                    dataTable.Columns.Add("湿度阀值");
                    dataTable.Columns.Add("低压阀值");
                    string gateId = "0";
                    DevicePointModel devicePoint = null;
                    // The gateway cell comes from point 24, or "0" when that point is missing, and
                    // is repeated on every row.
                    if (this.m_DevicePointDic.TryGetValue(24, out devicePoint))
                    {
                        gateId = devicePoint.DevicePointValue;
                    }
                    // Exactly 100 rows are written with channels 1 to 100, so the file passes the
                    // import's row check. Any value whose point is missing is written as 0.
                    for (int i = 0; i < 100; i++)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        dataRow[0] = gateId;
                        dataRow[1] = i + 1;
                        int key = this.m_DeviceIDStartIndex + i;
                        if (this.m_DevicePointDic.TryGetValue(key, out devicePoint))
                        {
                            dataRow[2] = devicePoint.DevicePointValue;
                        }
                        else
                        {
                            dataRow[2] = 0;
                        }
                        key = this.m_IntervalStartIndex + i;
                        if (this.m_DevicePointDic.TryGetValue(key, out devicePoint))
                        {
                            dataRow[3] = devicePoint.DevicePointValue;
                        }
                        else
                        {
                            dataRow[3] = 0;
                        }
                        key = this.m_TempThresholdStartIndex + i;
                        if (this.m_DevicePointDic.TryGetValue(key, out devicePoint))
                        {
                            dataRow[4] = devicePoint.DevicePointValue;
                        }
                        else
                        {
                            dataRow[4] = 0;
                        }
                        key = this.m_HumThresholdStartIndex + i;
                        if (this.m_DevicePointDic.TryGetValue(key, out devicePoint))
                        {
                            dataRow[5] = devicePoint.DevicePointValue;
                        }
                        else
                        {
                            dataRow[5] = 0;
                        }
                        key = this.m_LowVolAlarmStartIndex + i;
                        if (this.m_DevicePointDic.TryGetValue(key, out devicePoint))
                        {
                            dataRow[6] = devicePoint.DevicePointValue;
                        }
                        else
                        {
                            dataRow[6] = 0;
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                    DataSet dataSet = new DataSet();
                    dataSet.Tables.Add(dataTable);
                    // The export button stays disabled until the asynchronous export callback
                    // reports back on the UI thread.
                    this.btnExport.IsEnabled = false;
                    ExcelHepler.Export(dataSet, fileName, true, delegate (bool result, string errMsg)
                    {
                        base.Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            this.btnExport.IsEnabled = true;
                            if (result)
                            {
                                UiMessageBox.ShowDialog("导出成功!", null);
                                return;
                            }
                            UiMessageBox.ShowDialog("导出失败!", null);
                        }), new object[0]);
                    });
                }
                catch (Exception ex)
                {
                    // Failures while building the table are logged and shown with their message.
                    TestHelper.OutputMsg("导出Lora温湿度配置失败：" + ex.ToString(), true);
                    UiMessageBox.ShowDialog("导出失败：" + ex.Message, null);
                    this.btnImport.IsEnabled = true;
                }
            }
        }

        private void btnOpenComLog_Click(object sender, RoutedEventArgs e)
        {
            DevicePointModel comLogPoint = null;
            // Writes 1 to point 34 when the device has it; otherwise the click does nothing.
            if (this.m_DevicePointDic.TryGetValue(34, out comLogPoint))
            {
                // The result callback marshals to the UI thread with BeginInvoke before showing a
                // message box.
                DevicePointControlManager.Single.SetDevicePointValue(null, this.m_CurrentDevice, comLogPoint, 1, delegate (bool result)
                {
                    base.Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog("设置成功!", "提示", null);
                            return;
                        }
                        UiMessageBox.ShowDialog("设置失败!", "提示", null);
                    }), new object[0]);
                });
            }
        }
    }
}

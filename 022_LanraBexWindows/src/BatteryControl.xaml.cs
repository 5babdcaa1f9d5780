/*
 * Displays one battery group as bar charts and keeps the displayed values current. Init chains
 * four asynchronous point requests through GetPointsByStartIndex: per-cell voltage, per-cell
 * temperature, per-cell internal resistance, then five group summary points. It fills the summary
 * properties, builds one BatteryColumnValue per cell and assigns DataItems. That assignment
 * rebuilds the charts in rows of 20 and then marks cells that have alarms. After that,
 * m_Communicator_MessageBagReceived applies pushed point values and alarm pushes to the same item
 * objects and to the summary properties. It relies on m_batteryGroupInfos, which only Init's last
 * callback fills, so summary pushes have no effect until that callback has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Common;
using WelneTro.Services;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using System.Reflection;
using WelneTro.MessageCommonStruct;
using LanraBex.Helper;

namespace LanraBex.Windows
{
    /// <summary>
    /// Interaction logic for BatteryControl.xaml
    /// </summary>
    public partial class BatteryControl : UserControl
    {
        /// <summary>
        /// 当前的装置ID
        /// </summary>
        public int CurrentDevID
        {
            // Compared with the device ID at MessageData[1] and with each pushed point's ID in the
            // message handler, and with nDeviceID when filtering pushed alarms.
            get;
            set;
        }
        /// <summary>
        /// 与服务器通讯
        /// </summary>
        UiServerTcpCommunication m_Communication;
        /// <summary>
        /// Zero-based group number, used here only to build cell names: group index 0 and cell
        /// index 3 give the name "1-4".
        /// </summary>
        int m_batteryGroupIndex;
        /// <summary>
        /// 数据列表
        /// </summary>
        public static readonly DependencyProperty DataItemsProperty =
           DependencyProperty.Register("DataItems", typeof(ObservableCollection<BatteryColumnValue>),
               typeof(BatteryControl),
             new UIPropertyMetadata(null, new PropertyChangedCallback
                 ((obj, args) =>
             {
                 // Rebuilds the charts whenever DataItems changes. It cuts the list into blocks of
                 // 20 and gives each block its own BatteryChartControl row. For example, 45 items
                 // make three charts: 20 items, 20 items, then 5 real items plus 15 blanks.
                 var thisctrl = obj as BatteryControl;
                 if (thisctrl != null)
                 {
                     var datas = thisctrl.DataItems;

                     // Clears the old rows first, so a new list replaces the charts instead of
                     // being added below them.
                     thisctrl.Clear();
                     var cou = 0;
                     // The cou counter runs across all blocks. Each pass of the outer loop
                     // advances it by exactly 20, so the loop ends after the block that holds the
                     // last real item.
                     while (datas.Count > cou)
                     {
                         var itemList = new ObservableCollection<BatteryColumnValue>();
                         for (int i = 0; i < 20; i++)
                         {
                             // Once the real items run out, the rest of the block is filled with
                             // unnamed placeholders, so every chart always has 20 columns.
                             if (datas.Count > cou)
                             {
                                 // The same item objects go into the chart blocks. Later changes
                                 // made through DataItems, such as alarm borders, column
                                 // visibility and pushed values, therefore act on the very objects
                                 // the charts hold.
                                 itemList.Add(datas[cou]);
                             }
                             else
                             {
                                 itemList.Add(new BatteryColumnValue { Name = "" });
                             }
                             cou++;
                         }
                         // Each block goes to AddBatteryChart, which appends a new grid row for
                         // it.
                         thisctrl.AddBatteryChart(itemList);
                     }
                 }
             })));
        /// <summary>
        /// Under dependency property rules, assigning a value equal to the current one does not
        /// raise the callback above. Assigning a new collection instance does, which rebuilds the
        /// charts.
        /// </summary>
        public ObservableCollection<BatteryColumnValue> DataItems
        {
            get { return (ObservableCollection<BatteryColumnValue>)GetValue(DataItemsProperty); }
            set { SetValue(DataItemsProperty, value); }
        }

        /// <summary>
        /// 标题是否可见
        /// </summary>
        public static readonly DependencyProperty TitleVisibleProperty =
            DependencyProperty.Register("TitleVisible", typeof(System.Windows.Visibility), typeof(BatteryControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Defaults to Visible and is only stored here. No code in this class reads it.
        /// </summary>
        public Visibility TitleVisible
        {
            get { return (Visibility)GetValue(TitleVisibleProperty); }
            set
            {
                SetValue(TitleVisibleProperty, value);
            }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public static readonly DependencyProperty BatteryTitleProperty =
            DependencyProperty.Register("BatteryTitle", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata(""));

        /// <summary>
        /// Defaults to an empty string and is only stored here.
        /// </summary>
        public string BatteryTitle
        {
            get { return (string)GetValue(BatteryTitleProperty); }
            set
            {
                SetValue(BatteryTitleProperty, value);
            }
        }

        /// <summary>
        /// 总电压
        /// </summary>
        public static readonly DependencyProperty TotalVoltageProperty =
            DependencyProperty.Register("TotalVoltage", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata("-"));

        /// <summary>
        /// Starts as "-" and stays that way until a reading below 65535 arrives. The property name
        /// is also used as a string in m_batteryGroupInfos and looked up by reflection, so renaming
        /// it without changing that string stops pushed updates.
        /// </summary>
        public string TotalVoltage
        {
            get { return (string)GetValue(TotalVoltageProperty); }
            set
            {
                SetValue(TotalVoltageProperty, value);
            }
        }

        //充电电流
        public static readonly DependencyProperty ChargeCurrentProperty =
            DependencyProperty.Register("ChargeCurrent", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata("-"));

        /// <summary>
        /// Set by Init from the group point at offset 1, and by pushes through the reflection
        /// lookup under the name "ChargeCurrent".
        /// </summary>
        public string ChargeCurrent
        {
            get { return (string)GetValue(ChargeCurrentProperty); }
            set
            {
                SetValue(ChargeCurrentProperty, value);
            }
        }

        //剩余电量
        public static readonly DependencyProperty ResidualElectricityProperty =
            DependencyProperty.Register("ResidualElectricity", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata("-"));

        /// <summary>
        /// Group point at offset 2, under the name "ResidualElectricity" in m_batteryGroupInfos.
        /// </summary>
        public string ResidualElectricity
        {
            get { return (string)GetValue(ResidualElectricityProperty); }
            set
            {
                SetValue(ResidualElectricityProperty, value);
            }
        }

        //剩余时间
        public static readonly DependencyProperty ResidualTimeProperty =
            DependencyProperty.Register("ResidualTime", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata("-"));

        /// <summary>
        /// Group point at offset 3, under the name "ResidualTime" in m_batteryGroupInfos.
        /// </summary>
        public string ResidualTime
        {
            get { return (string)GetValue(ResidualTimeProperty); }
            set
            {
                SetValue(ResidualTimeProperty, value);
            }
        }

        //额定电量
        public static readonly DependencyProperty RatedElectricityProperty =
            DependencyProperty.Register("RatedElectricity", typeof(string), typeof(BatteryControl),
            new UIPropertyMetadata("-"));

        /// <summary>
        /// Group point at offset 4, under the name "RatedElectricity" in m_batteryGroupInfos.
        /// </summary>
        public string RatedElectricity
        {
            get { return (string)GetValue(RatedElectricityProperty); }
            set
            {
                SetValue(RatedElectricityProperty, value);
            }
        }

        /// <summary>
        /// Maps a group point index to the name of the string property that shows it. With
        /// batteryGroupValueIndex 100, index 100 maps to TotalVoltage and index 104 to
        /// RatedElectricity. The message handler uses it to route pushed summary values.
        /// </summary>
        private Dictionary<int, string> m_batteryGroupInfos = new Dictionary<int, string>();

        /// <summary>
        /// Creates the control without a communication object or subscription. m_Communication
        /// stays null, so any GetPointsByStartIndex call made on such an instance returns an empty
        /// list at once.
        /// </summary>
        public BatteryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device and group identity, subscribes to server pushes and starts loading.
        /// The subscription is made before Init, so pushes that arrive during loading are still
        /// handled, though they only match items once DataItems is set.
        /// </summary>
        public BatteryControl(UiServerTcpCommunication communication, int deviceId, int batteryGroupIndex,
            int batteryGroupCount, int voltageStartPointIndex, int temperatureStartPointIndex, int internalResistanceStartPointIndex,
            int batteryGroupValueIndex)
        {
            InitializeComponent();
            CurrentDevID = deviceId;
            m_batteryGroupIndex = batteryGroupIndex;
            m_Communication = communication;
            // Removing the handler before adding it keeps this instance from being subscribed
            // twice to the same communication object.
            m_Communication.MessageBagReceived -= m_Communicator_MessageBagReceived;
            m_Communication.MessageBagReceived += m_Communicator_MessageBagReceived;
            Init(deviceId, batteryGroupCount, voltageStartPointIndex,
            temperatureStartPointIndex, internalResistanceStartPointIndex,
            batteryGroupValueIndex);
        }

        /// <summary>
        /// Detaches the push handler, so the communication object stops calling into this control.
        /// </summary>
        void BatteryControl_CloseEvent(object sender, EventArgs e)
        {
            m_Communication.MessageBagReceived -= m_Communicator_MessageBagReceived;
        }

        /// <summary>
        /// Each request starts only inside the previous one's callback, so the four replies are
        /// handled strictly in order. The last callback can therefore use all three per-cell lists.
        /// The three per-cell requests ask for batteryGroupCount consecutive points each; the
        /// summary request always asks for five.
        /// </summary>
        public void Init(int deviceId, int batteryGroupCount, int voltageStartPointIndex,
            int temperatureStartPointIndex, int internalResistanceStartPointIndex,
            int batteryGroupValueIndex)
        {
            //设备点服务
            GetPointsByStartIndex(deviceId, batteryGroupCount, voltageStartPointIndex,
                (voltageDevicePointList) =>
                {
                    GetPointsByStartIndex(deviceId, batteryGroupCount, temperatureStartPointIndex,
                        (temperatureDevicePointList) =>
                        {
                            GetPointsByStartIndex(deviceId, batteryGroupCount, internalResistanceStartPointIndex,
                              (internalResistanceDevicePointList) =>
                              {
                                  // The five summary points sit at batteryGroupValueIndex through
                                  // batteryGroupValueIndex + 4, in the order total voltage, charge
                                  // current, residual electricity, residual time, rated
                                  // electricity.
                                  GetPointsByStartIndex(deviceId, 5, batteryGroupValueIndex,
                                (batterGroupValueList) => 
                                  {
                                      try
                                      {
                                          // Empties the routing map before the block below refills
                                          // it, so old entries are discarded.
                                          m_batteryGroupInfos.Clear();

                                          //总电压
                                          var lst = batterGroupValueList.Where(d => d.Index == batteryGroupValueIndex);
                                          if (lst.Count() > 0)
                                          {
                                              var val = 0.0;
                                              // The reading is parsed from PointValue, but the
                                              // text shown comes from ValueString. A value of
                                              // 65535 or more, or one that cannot be parsed,
                                              // leaves the property unchanged, which is "-" on
                                              // first load.
                                              if (double.TryParse(lst.ElementAt(0).PointValue.ToString(), out val))
                                              {
                                                  if (val < 65535)
                                                  {
                                                      TotalVoltage = lst.ElementAt(0).ValueString;
                                                  }
                                              }
                                          }

                                          //充电电流
                                          var lst1 = batterGroupValueList.Where(d => d.Index == (batteryGroupValueIndex + 1));
                                          if (lst1.Count() > 0)
                                          {
                                              var val = 0.0;
                                              if (double.TryParse(lst1.ElementAt(0).PointValue.ToString(), out val))
                                              {
                                                  if (val < 65535)
                                                  {
                                                      ChargeCurrent = lst1.ElementAt(0).ValueString;
                                                  }
                                              }
                                          }

                                          //剩余电量
                                          var lst2 = batterGroupValueList.Where(d => d.Index == (batteryGroupValueIndex + 2));
                                          if (lst2.Count() > 0)
                                          {
                                              var val = 0.0;
                                              if (double.TryParse(lst2.ElementAt(0).PointValue.ToString(), out val))
                                              {
                                                  if (val < 65535)
                                                  {
                                                      ResidualElectricity = lst2.ElementAt(0).ValueString;
                                                  }
                                              }
                                          }

                                          //剩余时间
                                          var lst3 = batterGroupValueList.Where(d => d.Index == (batteryGroupValueIndex + 3));
                                          if (lst3.Count() > 0)
                                          {
                                              var val = 0.0;
                                              if (double.TryParse(lst3.ElementAt(0).PointValue.ToString(), out val))
                                              {
                                                  if (val < 65535)
                                                  {
                                                      ResidualTime = lst3.ElementAt(0).ValueString;
                                                  }
                                              }
                                          }

                                          //额定电量
                                          var lst4 = batterGroupValueList.Where(d => d.Index == (batteryGroupValueIndex + 4));
                                          if (lst4.Count() > 0)
                                          {
                                              var val = 0.0;
                                              if (double.TryParse(lst4.ElementAt(0).PointValue.ToString(), out val))
                                              {
                                                  if (val < 65535)
                                                  {
                                                      RatedElectricity = lst4.ElementAt(0).ValueString;
                                                  }
                                              }
                                          }
                                          // The routing entries are written even when a value was
                                          // skipped above, so a later push can still fill that
                                          // property. An exception earlier in this block skips
                                          // these lines and leaves the map empty.
                                          m_batteryGroupInfos[batteryGroupValueIndex] = "TotalVoltage";
                                          m_batteryGroupInfos[batteryGroupValueIndex + 1] = "ChargeCurrent";
                                          m_batteryGroupInfos[batteryGroupValueIndex + 2] = "ResidualElectricity";
                                          m_batteryGroupInfos[batteryGroupValueIndex + 3] = "ResidualTime";
                                          m_batteryGroupInfos[batteryGroupValueIndex + 4] = "RatedElectricity";
                                      }
                                      catch (Exception e)
                                      {
                                          // Failures are logged, and cell building continues in
                                          // its own try block, so a summary failure does not stop
                                          // the charts from appearing.
                                          TestHelper.WriteLog(string.Format("初始化电池组信息失败，原因:{0}", e.Message));
                                      }
                                      try
                                      {
                                          var items = new ObservableCollection<BatteryColumnValue>();
                                          // One item is built per requested cell. If the server
                                          // returned fewer points for a measure, the extra cells
                                          // keep that measure's defaults.
                                          for (int i = 0; i < batteryGroupCount; i++)
                                          {
                                              var item = new BatteryColumnValue();
                                              // Produces names such as "2-5" for group index 1 and
                                              // cell index 4.
                                              item.Name = string.Format("{0}-{1}", m_batteryGroupIndex + 1, i + 1);
                                              //电压,设置用于报警边框是否显示的数据
                                              if (voltageDevicePointList.Count > i)
                                              {
                                                  var val = 0.0;
                                                  // The point ID and index are stored only when the
                                                  // value parses. Otherwise this cell cannot be
                                                  // matched for that measure by pushes or by alarms.
                                                  if (double.TryParse(voltageDevicePointList[i].ValueString, out val))
                                                  {
                                                      item.Voltage = val;
                                                      
                                                      item.VoltagePointID = voltageDevicePointList[i].Id;
                                                      item.VoltagePointIndex = voltageDevicePointList[i].Index;
                                                  }
                                              }
                                              //温度,设置用于报警边框是否显示的数据
                                              if (temperatureDevicePointList.Count > i)
                                              {
                                                  var val = 0.0;
                                                  if (double.TryParse(temperatureDevicePointList[i].ValueString, out val))
                                                  {
                                                      item.Temperature = val;
                                                      item.TemperaturePointID = temperatureDevicePointList[i].Id;
                                                      item.TemperaturePointIndex = temperatureDevicePointList[i].Index;
                                                  }
                                              }
                                              //内阻,设置用于报警边框是否显示的数据
                                              if (internalResistanceDevicePointList.Count > i)
                                              {
                                                  var val = 0.0;
                                                  if (double.TryParse(internalResistanceDevicePointList[i].ValueString, out val))
                                                  {
                                                      item.InternalResistance = val;
                                                      item.InternalResistancePointID = internalResistanceDevicePointList[i].Id;
                                                      item.InternalResistancePointIndex = internalResistanceDevicePointList[i].Index;
                                                  }
                                              }
                                              items.Add(item);
                                          }
                                          // This assignment triggers the DataItems callback, which
                                          // rebuilds the chart rows from these items.
                                          DataItems = items;
                                          // Called after DataItems is assigned, because the alarm
                                          // update reads the items from DataItems.
                                          UpdateAlarmPoint(deviceId);   
                                      }
                                      catch (Exception e)
                                      {
                                          TestHelper.WriteLog(string.Format("初始化电池组电池信息失败，原因:{0}", e.Message));
                                      }                                      
                                  });//GetPointsByStartIndex
                              });//GetPointsByStartIndex
                        });//GetPointsByStartIndex
                });//GetPointsByStartIndex
        }//Init

        /// <summary>
        /// 获取设备点信息
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="batteryGroupCount"></param>
        /// <param name="startPointIndex"></param>
        /// <param name="action"></param>
        void GetPointsByStartIndex(int deviceId, int batteryGroupCount,
            int startPointIndex, Action<List<UiDevicePoint>> action)
        {
            // A single list collects points from every reply part of this request, and the
            // callback receives it once the last part arrives.
            var devicePointList = new List<UiDevicePoint>();
            // With no communication object or a non-positive count, the callback runs immediately
            // with an empty list and nothing is sent.
            if (m_Communication == null || batteryGroupCount <= 0)
            {
                if (action != null)
                {
                    action(devicePointList);
                }
                return;
            }

            // Builds a DevicePoint request addressed to the communication's TopLevelServerNO.
            var bag = new UiMessageBag((uint)RequestMessageEnum.DevicePoint,
                 m_Communication.TopLevelServerNO);

            var points = new List<DevicePointMsg>();
            // Asks for consecutive point indexes. A start of 10 and a count of 3 request indexes
            // 10, 11 and 12 of the given device.
            for (int i = 0; i < batteryGroupCount; i++)
            {
                var devicePoint = new DevicePointMsg();
                devicePoint.DeviceID = (uint)deviceId;
                devicePoint.PointIndex = (uint)(startPointIndex + i);
                devicePoint.Mask = 0xFFFFFF;
                points.Add(devicePoint);
            }
            bag.MessageData.Add(points);
            // A reply can come in several parts. This callback runs once per part, adds that
            // part's points to the list, and calls the action only when a part reports no
            // follow-up message.
            m_Communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
            {
                if (rndMsg != null)
                {
                    // A part with a failure code adds no points but still counts toward
                    // completion, so the action can receive a partial list.
                    if (ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode))
                    {
                        var ponitMsgReturnList = rndMsg.MessageData[0] as List<DevicePointMsgReturn>;
                        if (ponitMsgReturnList != null && ponitMsgReturnList.Count > 0)
                        {
                            UiDevicePoint temp;
                            foreach (var item in ponitMsgReturnList)
                            {
                                // Only returned entries whose NameObject is a UiDevicePoint are
                                // kept. Others are dropped without notice.
                                temp = item.NameObject as UiDevicePoint;
                                if (temp != null)
                                {
                                    devicePointList.Add(temp);
                                }
                            }
                        }
                    }                    
                    if (!rndMsg.Head.HasFollowMsg)
                    {
                        if (action != null)
                        {
                            action(devicePointList);
                        }
                    }                    
                }
            });
        }

        /// <summary>
        /// 更新报警状态
        /// </summary>
        /// <param name="devID"></param>
        private void UpdateAlarmPoint(int devID)
        {
            // Full refresh from the alarm service: it fetches the device's alarms and keeps only
            // those not yet cleared. If the service is absent, nothing changes.
            var alarmManager = AlarmService.AlarmManager;
            if (alarmManager == null)
                return;

            var alarms = alarmManager.GetAlarmsByDeviceIdEx(devID, m_Communication.TopLevelServerNodeID);
            List<UiAlarm> alarmList = null;
            if (alarms != null)
            {
                alarmList = alarms.Where(a => !a.IsCleared()).ToList();
            }

            // Borders are reset only when there is at least one uncleared alarm and at least one
            // item. With no active alarms, existing borders are left as they are.
            if (alarmList != null && alarmList.Count > 0 &&
                DataItems != null && DataItems.Count > 0)
            {
                List<BatteryColumnValue> itemList = DataItems.ToList();
                // Hides every border first, so afterwards only cells with a current alarm show
                // one.
                itemList.ForEach(c =>
                {
                    c.VolBorderDisplayState = Visibility.Collapsed;
                    c.TemBorderDisplayState = Visibility.Collapsed;
                    c.ResBorderDisplayState = Visibility.Collapsed;
                });
                foreach (var item in alarmList)
                {
                    #region 电压边框显示

                    // Matching uses the point index alone, not the point ID. An alarm matches a
                    // cell whenever its PointIndex equals the stored index for that measure.
                    var voltageIndex = itemList.FindIndex(d => d.VoltagePointIndex == item.PointIndex);

                    #endregion

                    #region 温度边框显示

                    var temperatureIndex = itemList.FindIndex(d => d.TemperaturePointIndex == item.PointIndex);
                    #endregion

                    #region 内阻边框显示

                    var internalResistanceIndex = itemList.FindIndex(d => d.InternalResistancePointIndex == item.PointIndex);

                    #endregion

                    // The order matters: voltage first, then temperature, then internal
                    // resistance. One alarm lights at most one border, even if its index also
                    // matches another measure of another cell.
                    if (voltageIndex != -1)
                    {
                        itemList[voltageIndex].VolBorderDisplayState = Visibility.Visible;
                    }
                    else if (temperatureIndex != -1)
                    {
                        itemList[temperatureIndex].TemBorderDisplayState = Visibility.Visible;
                    }
                    else if (internalResistanceIndex != -1)
                    {
                        itemList[internalResistanceIndex].ResBorderDisplayState = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// 更新报警状态
        /// </summary>
        /// <param name="alarmList"></param>
        private void UpdateAlarmPoint(List<UiAlarm> alarmList)
        {
            // Incremental update for pushed alarms. Unlike the refresh above, it resets nothing
            // and changes only the borders the pushed alarms match.
            if (alarmList != null && alarmList.Count > 0 &&
                DataItems != null && DataItems.Count > 0)
            {
                List<BatteryColumnValue> itemList = DataItems.ToList();
                foreach (var item in alarmList)
                {
                    #region 电压边框显示
                    var voltageIndex = itemList.FindIndex(d => d.VoltagePointIndex == item.PointIndex);
                    #endregion

                    #region 温度边框显示
                    var temperatureIndex = itemList.FindIndex(d => d.TemperaturePointIndex == item.PointIndex);
                    #endregion

                    #region 内阻边框显示

                    var internalResistanceIndex = itemList.FindIndex(d => d.InternalResistancePointIndex == item.PointIndex);

                    #endregion

                    // A cleared alarm hides the matching border and an active one shows it, with
                    // the same voltage, temperature, resistance order as the full refresh.
                    if (voltageIndex != -1)
                    {
                        itemList[voltageIndex].VolBorderDisplayState = item.IsCleared() ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (temperatureIndex != -1)
                    {
                        itemList[temperatureIndex].TemBorderDisplayState = item.IsCleared() ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (internalResistanceIndex != -1)
                    {
                        itemList[internalResistanceIndex].ResBorderDisplayState = item.IsCleared() ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
        }

        #region 添加图表显示
        /// <summary>
        /// 添加图表显示
        /// </summary>
        /// <param name="dataItems"></param>
        private void AddBatteryChart(ObservableCollection<BatteryColumnValue> dataItems)
        {
            // Each block gets its own chart control, separated from the next by a 20-unit bottom
            // margin.
            var control = new BatteryChartControl();
            control.DataItems = null;
            control.DataItems = dataItems;
            control.Margin = new Thickness(0, 0, 0, 20);
            // The row is added before the chart is placed, so RowDefinitions.Count - 1 below
            // points at this new row. With two rows already present, the chart goes into row 2.
            this.batteryChartGrid.RowDefinitions.Add(new RowDefinition());

            this.batteryChartGrid.Children.Add(control);
            Grid.SetRow(control, this.batteryChartGrid.RowDefinitions.Count - 1);
        }
        #endregion

        #region 清空图表
        /// <summary>
        /// 清空方法
        /// </summary>
        public void Clear()
        {
            // Clears both children and row definitions, so row numbering starts again at 0 on the
            // next rebuild.
            this.batteryChartGrid.Children.Clear();
            this.batteryChartGrid.RowDefinitions.Clear();
        }
        #endregion

        /// <summary>
        /// 接受数据处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_Communicator_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            // Handles pushed point data and pushed alarms. All other commands are ignored.
            switch (e.MessageBag.CmdID)
            {
                case (int)MultMsgSendEnum.DeviceDotsPotentialTemperature://设备点数据
                    {
                        // The point push needs at least three entries: the device ID at index 1
                        // and the point list at index 2.
                        if (e.MessageBag.MessageData.Count <= 2)
                            return;

                        var devicePoints = (List<DevicePoint>)e.MessageBag.MessageData[2];
                        // Ignores pushes for other devices, and pushes that arrive before
                        // DataItems has any items.
                        if (CurrentDevID == (int)e.MessageBag.MessageData[1] &&
                            DataItems != null && DataItems.Count > 0 && devicePoints != null && devicePoints.Count > 0)
                        {
                            var list = DataItems.ToList();
                            foreach (var newItem in devicePoints)
                            {
                                // Summary routing: a point whose ID equals this device and whose
                                // DeviceIndex is in m_batteryGroupInfos is written, as its
                                // DeviceData text, to the property of that name. With
                                // batteryGroupValueIndex 100, DeviceIndex 102 sets
                                // ResidualElectricity.
                                if (CurrentDevID == newItem.ID)
                                {
                                    string propertyName = null;
                                    if (m_batteryGroupInfos.TryGetValue(newItem.DeviceIndex, out propertyName) && propertyName != null)
                                    {
                                        PropertyInfo prop = GetType().GetProperty(propertyName);
                                        if (prop != null)
                                        {
                                            double dw = 0.0;
                                            if (double.TryParse(newItem.DeviceData.ToString(), out dw))
                                            {
                                                // Uses the same 65535 cutoff as Init, so a reading
                                                // at or above it leaves the shown text unchanged.
                                                if (dw < 65535)
                                                {
                                                    prop.SetValue(this, newItem.DeviceData.ToString(), null);
                                                }
                                            }
                                        }
                                    }
                                }
                                // A cell's measure matches only when both the stored point ID and
                                // the stored point index equal the pushed point's ID and
                                // DeviceIndex.
                                var currentItem = list.Find(
                                    c => c.VoltagePointID == newItem.ID && c.VoltagePointIndex == newItem.DeviceIndex);
                                if (currentItem != null)
                                {
                                    double d = 0.0;
                                    if (double.TryParse(newItem.DeviceData.ToString(), out d))
                                    {
                                        currentItem.Voltage = d;
                                    }
                                }

                                var currentItem1 = list.Find(
                                    c => c.TemperaturePointID == newItem.ID && c.TemperaturePointIndex == newItem.DeviceIndex);
                                // A pushed point updates only one measure. Temperature is tried
                                // only when no voltage slot matched.
                                if (currentItem == null && currentItem1 != null)
                                {
                                    double d = 0.0;
                                    if (double.TryParse(newItem.DeviceData.ToString(), out d))
                                    {
                                        currentItem1.Temperature = d;
                                    }
                                }

                                var currentItem2 = list.Find(
                                    c => c.InternalResistancePointID == newItem.ID &&
                                        c.InternalResistancePointIndex == newItem.DeviceIndex);
                                // Internal resistance is tried only when neither a voltage slot
                                // nor a temperature slot matched.
                                if (currentItem == null && currentItem1 == null && currentItem2 != null)
                                {
                                    double d = 0.0;
                                    if (double.TryParse(newItem.DeviceData.ToString(), out d))
                                    {
                                        currentItem2.InternalResistance = d;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Alarm pushes are filtered to this device, then passed to the incremental
                // UpdateAlarmPoint.
                case (int)MultMsgSendEnum.AlarAlarmPush://报警推送
                    {
                        //MessageData 数据结构： 0 -- List<UiAlarm>
                        var alarms = e.MessageBag.MessageData[0] as List<UiAlarm>;
                        if (alarms == null || alarms.Count == 0)
                            return;
                        // Alarms for other devices are dropped. If none belong to this device,
                        // nothing changes.
                        var list = alarms.FindAll(c => c.nDeviceID == CurrentDevID);
                        if (list == null || list.Count == 0)
                            return;
                        UpdateAlarmPoint(list);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the voltage column of every item while the toggle is checked, and shows it again
        /// when unchecked.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (tb.IsChecked == true)
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.VolColumnVisibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.VolColumnVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Hides or shows the internal resistance column of every item in the same way.
        /// </summary>
        private void ToggleButton_Click_1(object sender, RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (tb.IsChecked == true)
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.InternalResColumnVisibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.InternalResColumnVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Hides or shows the temperature column of every item in the same way.
        /// </summary>
        private void ToggleButton_Click_2(object sender, RoutedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (tb.IsChecked == true)
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.TemColumnVisibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                if (DataItems != null)
                {
                    foreach (var item in DataItems)
                    {
                        item.TemColumnVisibility = Visibility.Visible;
                    }
                }
            }
        }
    }
}

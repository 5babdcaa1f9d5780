using System;
using System.Collections.Generic;
using System.Windows;
using LanraBex.Windows;
using WelneTro.DeviceManagerTool.Common;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// 查询LoRa温湿度终端保存在本地的历史点值（HistoryPointValueHelper），按日期范围，点名称取自设备点表
    /// </summary>
    public partial class QueryLoraTHHistoryPointValueDialog : BasePopupDialog
    {
        private string m_MAC;
        private Dictionary<int, string> m_PointNames = new Dictionary<int, string>();

        /// <param name="mac">不带分隔符的MAC，与保存历史时的键相同</param>
        /// <param name="devicePointList">设备点表，用于显示点名称</param>
        public QueryLoraTHHistoryPointValueDialog(string mac, List<DevicePointModel> devicePointList)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("查询历史数据");
            m_MAC = mac;
            if (devicePointList != null)
            {
                foreach (DevicePointModel point in devicePointList)
                {
                    if (!m_PointNames.ContainsKey(point.DevicePointIndex))
                    {
                        m_PointNames.Add(point.DevicePointIndex, point.DevicePointName);
                    }
                }
            }
            dpStart.SelectedDate = DateTime.Today;
            dpEnd.SelectedDate = DateTime.Today;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            DateTime start = dpStart.SelectedDate ?? DateTime.Today;
            // The end date is inclusive: the query runs to the last second of that day.
            DateTime end = (dpEnd.SelectedDate ?? DateTime.Today).Date.AddDays(1).AddSeconds(-1);
            if (start > end)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("开始时间不能大于结束时间!"));
                return;
            }
            List<HistoryPointValueRow> rows = new List<HistoryPointValueRow>();
            foreach (HistoryDevicePointValue value in HistoryPointValueHelper.Single.GetHistoryDevicePointValues(m_MAC, start.Date, end))
            {
                string name;
                if (!m_PointNames.TryGetValue(value.Index, out name))
                {
                    name = value.Index.ToString();
                }
                rows.Add(new HistoryPointValueRow { Time = value.Time, Name = name, Value = value.Value });
            }
            dgvList.ItemsSource = rows;
        }

        /// <summary>
        /// 历史点值表格的一行
        /// </summary>
        public class HistoryPointValueRow
        {
            public DateTime Time { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}

/*
 * Channel picker for a device point. It builds a fixed set of 35 channel rows in a grid, ticks
 * those named in the point's comma-separated value once the control loads, and writes the ticked
 * channels back in the same format. The select-all and invert links change every row at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using WelneTro;
using System.Collections.ObjectModel;
using System.Timers;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// ChannelListDevicePointControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelListDevicePointControl : BaseDevicePointControl
    {
        /// <summary>
        /// Backs the grid and fixes the display and output order.
        /// </summary>
        private ObservableCollection<ChannelInfo> m_ChannelInfoList = new ObservableCollection<ChannelInfo>();
        /// <summary>
        /// Finds rows by channel text; it holds the same objects as the list, so ticking through it
        /// updates the grid.
        /// </summary>
        private Dictionary<string, ChannelInfo> m_ChannelInfoDic = new Dictionary<string, ChannelInfo>();

        public ChannelListDevicePointControl(DevicePointModel devicePoint)
            :
            base(devicePoint)
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(ChannelListDevicePointControl_Loaded);

            Init();
        }

        #region 生成控件
        private void Init()
        {
            this.dgvChannelList.ItemsSource = m_ChannelInfoList;

            // Channels 1–11 first, then fixed groups from 36 up to 165, giving 35 rows in all.
            for (int i = 1; i <= 11; i++)
            {
                CreateChannelInfo(i.ToString());
            }

            
            CreateChannelInfo("36");
            CreateChannelInfo("40");
            CreateChannelInfo("44");
            CreateChannelInfo("48");
            CreateChannelInfo("52");
            CreateChannelInfo("56");
            CreateChannelInfo("60");
            CreateChannelInfo("64");

            CreateChannelInfo("100");
            CreateChannelInfo("104");
            CreateChannelInfo("108");
            CreateChannelInfo("112");
            CreateChannelInfo("116");
            CreateChannelInfo("120");
            CreateChannelInfo("124");
            CreateChannelInfo("128");
            CreateChannelInfo("132");
            CreateChannelInfo("136");
            CreateChannelInfo("140");

            CreateChannelInfo("149");
            CreateChannelInfo("153");
            CreateChannelInfo("157");
            CreateChannelInfo("161");
            CreateChannelInfo("165");
        }

        private void CreateChannelInfo(string channel)
        {
            var subChannel = new ChannelInfo();
            subChannel.Channel = channel;
            m_ChannelInfoList.Add(subChannel);
            // A repeated channel name would replace the dictionary entry, while the list would
            // keep both rows.
            m_ChannelInfoDic[channel] = subChannel;
        }

        #endregion

        private void ChannelListDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the stored selection apply only on the first load.
            this.Loaded -= new RoutedEventHandler(ChannelListDevicePointControl_Loaded);

            SetDevicePointControlParam();
        }

        /// <summary>
        /// Joins the ticked channels in list order; ticking 1, 6 and 36 gives "1,6,36", and ticking
        /// none gives "".
        /// </summary>
        public override object GetDevicePointValue()
        {
            string result = "";

            foreach (var subChannel in m_ChannelInfoList)
            {
                if (subChannel.IsSelected)
                {
                    // A comma is added only before the second and later channels.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        result += ",";
                    }

                    result += subChannel.Channel;
                }
            }

            return result;
        }

        #region 批量写设置参数使用

        private void SetDevicePointControlParam()
        {
            if (this.CurrentDevicePoint != null)
            {
                // Empty parts are dropped, so "1,,6" ticks channels 1 and 6.
                var values = this.CurrentDevicePoint.DevicePointValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (values != null)
                {
                    foreach (var value in values)
                    {
                        ChannelInfo subChannel = null;

                        // Values are trimmed, so "1, 6" also works; unknown channels are ignored,
                        // and rows already ticked stay ticked.
                        if (m_ChannelInfoDic.TryGetValue(value.Trim(), out subChannel))
                        {
                            subChannel.IsSelected = true;
                        }
                    }
                }
            }
        }
        
        public void SetValueData(int valueLength, int minValue, int maxValue)
        {

        }

        private void linkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var channel in m_ChannelInfoList)
            {
                channel.IsSelected = true;
            }
        }

        private void linkReSelect_Click(object sender, RoutedEventArgs e)
        {
            foreach (var channel in m_ChannelInfoList)
            {
                // Inverts every row, so unticked channels become ticked and ticked ones unticked.
                channel.IsSelected = !channel.IsSelected;
            }
        }

        #endregion
    }

    /// <summary>
    /// One grid row. Only IsSelected raises a change notification, and it does so even when the
    /// value is unchanged; Channel is set once, when the row is created.
    /// </summary>
    public class ChannelInfo : BasePropertyChangedNotifier
    {
        private bool m_IsSelected = false;
        /// <summary>
        /// 是否选中 
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                m_IsSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }

        private string m_Channel = "";
        public string Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
            }
        }
    }
}

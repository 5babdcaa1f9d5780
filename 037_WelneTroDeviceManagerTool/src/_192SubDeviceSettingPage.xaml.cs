/*
 * Wizard page that edits a connection-medium code for each of eight channels of a sub-device. Init
 * builds the list of codes to choose from, and the model id can narrow that list or show extra
 * controls. EnterPage copies the eight codes from the shared config's CascadeList into the channel
 * properties, but only on the first visit. ExitPage writes them back as a new eight-entry list. On
 * this page CascadeList carries work-type codes, one per channel, rather than cascade addresses.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using LanraBex.Entity;

namespace WelneTro.DeviceManagerTool
{
    public partial class _192SubDeviceSettingPage : UserControl, LanraBex.Windows.IWizardContent
    {
        /// <summary>
        /// The config object is shared with the caller: EnterPage reads its CascadeList and
        /// ExitPage replaces it.
        /// </summary>
        private _224SubDeviceInfo m_DeviceConfigInfo;
        private NetDevice m_NetDevice;
        /// <summary>
        /// Becomes true after the first EnterPage, so returning to the page keeps the user's edits
        /// instead of reloading them from the config.
        /// </summary>
        private bool m_IsLoadData = false;

        //依赖属性：连接介质类型列表
        public static readonly DependencyProperty WorkTypeListProperty =
        DependencyProperty.Register("WorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata());
        /// <summary>
        /// Keys are the codes stored per channel; values are the labels shown.
        /// </summary>
        public List<KeyValuePair<int, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }

        //依赖属性：通道1连接介质类型
        public static readonly DependencyProperty WorkType1Property =
        DependencyProperty.Register("WorkType1", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType1
        {
            get { return (int)GetValue(WorkType1Property); }
            set { SetValue(WorkType1Property, value); }
        }

        //依赖属性：通道2连接介质类型
        public static readonly DependencyProperty WorkType2Property =
        DependencyProperty.Register("WorkType2", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType2
        {
            get { return (int)GetValue(WorkType2Property); }
            set { SetValue(WorkType2Property, value); }
        }

        //依赖属性：通道3连接介质类型
        public static readonly DependencyProperty WorkType3Property =
        DependencyProperty.Register("WorkType3", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType3
        {
            get { return (int)GetValue(WorkType3Property); }
            set { SetValue(WorkType3Property, value); }
        }

        //依赖属性：通道4连接介质类型
        public static readonly DependencyProperty WorkType4Property =
        DependencyProperty.Register("WorkType4", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType4
        {
            get { return (int)GetValue(WorkType4Property); }
            set { SetValue(WorkType4Property, value); }
        }

        //依赖属性：通道5连接介质类型
        public static readonly DependencyProperty WorkType5Property =
        DependencyProperty.Register("WorkType5", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType5
        {
            get { return (int)GetValue(WorkType5Property); }
            set { SetValue(WorkType5Property, value); }
        }

        //依赖属性：通道6连接介质类型
        public static readonly DependencyProperty WorkType6Property =
        DependencyProperty.Register("WorkType6", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType6
        {
            get { return (int)GetValue(WorkType6Property); }
            set { SetValue(WorkType6Property, value); }
        }

        //依赖属性：通道7连接介质类型
        public static readonly DependencyProperty WorkType7Property =
        DependencyProperty.Register("WorkType7", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType7
        {
            get { return (int)GetValue(WorkType7Property); }
            set { SetValue(WorkType7Property, value); }
        }

        //依赖属性：通道8连接介质类型
        public static readonly DependencyProperty WorkType8Property =
        DependencyProperty.Register("WorkType8", typeof(int), typeof(_192SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType8
        {
            get { return (int)GetValue(WorkType8Property); }
            set { SetValue(WorkType8Property, value); }
        }

        //依赖属性：是否显示更多通信参数
        public static readonly DependencyProperty MoreComParamVisibleProperty =
        DependencyProperty.Register("MoreComParamVisible", typeof(Visibility), typeof(_192SubDeviceSettingPage), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Collapsed by default; Init makes it visible only for model 772.
        /// </summary>
        public Visibility MoreComParamVisible
        {
            get { return (Visibility)GetValue(MoreComParamVisibleProperty); }
            set { SetValue(MoreComParamVisibleProperty, value); }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="netDevice">网关</param>
        /// <param name="deviceInfo">子设备结构</param>
        public _192SubDeviceSettingPage(NetDevice netDevice, _224SubDeviceInfo deviceInfo)
        {
            InitializeComponent();
            m_NetDevice = netDevice;
            m_DeviceConfigInfo = deviceInfo;
            Init();
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        private void Init()
        {
            List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
            workTypeList.Add(new KeyValuePair<int, string>(1, "232"));
            workTypeList.Add(new KeyValuePair<int, string>(2, "485"));
            workTypeList.Add(new KeyValuePair<int, string>(3, "422"));

            // Model 774 allows only code 2, so the list is rebuilt with that single entry.
            if (m_NetDevice.ModelId == 774)
            {
                workTypeList.Clear();
                workTypeList.Add(new KeyValuePair<int, string>(2, "485"));
            }

            if (m_NetDevice.ModelId == 772)
            {
                MoreComParamVisible = Visibility.Visible;
            }

            // The list is assigned after any model-specific filtering, so bindings receive only
            // the final list.
            WorkTypeList = workTypeList;
        }

        #region IWizardContent Members

        public string WizardContentTitle
        {
            get;
            set;
        }

        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadData)
            {
                // Loading is all or nothing: with fewer than eight entries (for example five), no
                // channel is set and all eight keep the default 2. Entries beyond the eighth are
                // ignored.
                if (m_DeviceConfigInfo != null && m_DeviceConfigInfo.CascadeList.Count >= 8)
                {
                    WorkType1 = m_DeviceConfigInfo.CascadeList[0];
                    WorkType2 = m_DeviceConfigInfo.CascadeList[1];
                    WorkType3 = m_DeviceConfigInfo.CascadeList[2];
                    WorkType4 = m_DeviceConfigInfo.CascadeList[3];
                    WorkType5 = m_DeviceConfigInfo.CascadeList[4];
                    WorkType6 = m_DeviceConfigInfo.CascadeList[5];
                    WorkType7 = m_DeviceConfigInfo.CascadeList[6];
                    WorkType8 = m_DeviceConfigInfo.CascadeList[7];
                }
                // Set even when nothing was loaded, so a later visit never overwrites values the
                // user has already chosen.
                m_IsLoadData = true;
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // Replaces the list object instead of clearing it, so code holding the old list does
            // not see the change. The new list always has exactly eight entries in channel order,
            // each int cast to ushort.
            m_DeviceConfigInfo.CascadeList = new List<ushort>();
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType1);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType2);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType3);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType4);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType5);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType6);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType7);
            m_DeviceConfigInfo.CascadeList.Add((ushort)WorkType8);
            return true;
        }

        #endregion

    }
}

/*
 * Shows a grid of virtual serial port status rows and can rebuild it on refresh. A refresh chains
 * asynchronous steps, each started from the previous one's callback: a device search, then getting
 * a server communication, then a UDP scan of every local IP in SearchIODevice, then a second pass
 * over the devices from the search. Both passes call GetLanraBexStatus for the devices they turn
 * into rows. Each new row is handed to the UI thread and added to m_LanraBexStatusInfoList, which
 * is the grid's item source. The refresh button and the loading animation are switched off at the
 * start and restored after the second pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using System.Windows.Media.Animation;
using System.Threading;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// LanraBexStatusDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LanraBexStatusDialog : BasePopupDialog
    {
        #region 成员变量
        /// <summary>
        /// Rows shown in the grid. This is a separate collection from the one passed in, so Clear
        /// on refresh leaves the caller's collection unchanged. Because it is bound, the pool
        /// threads add rows through the Dispatcher.
        /// </summary>
        ObservableCollection<LanraBexStatusInfo> m_LanraBexStatusInfoList = new ObservableCollection<LanraBexStatusInfo>();

        /// <summary>
        /// When true, Init shows the refresh button and starts a search at once. Otherwise the
        /// dialog only shows the rows passed to the constructor.
        /// </summary>
        bool m_IsBatch = false;
        /// <summary>
        /// Created in Init. StartShowLoading and StopShowLoading do nothing while it is null.
        /// </summary>
        GifImage m_LoadingGifImage = null;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public LanraBexStatusDialog(ObservableCollection<LanraBexStatusInfo> lanrabexStatusInfoList, bool isBatch = false)
        {
            InitializeComponent();
            m_IsBatch = isBatch;
            // A null list gives an empty grid instead of an exception.
            if (lanrabexStatusInfoList != null)
            {
                foreach (var v in lanrabexStatusInfoList)
                {
                    m_LanraBexStatusInfoList.Add(v);
                }
            }
            dgvLanraBexStatusList.ItemsSource = m_LanraBexStatusInfoList;
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            Header = MultiLanguageHelper.GetMultiLanguage("Common.LanraBexStatus");
            Width = 850;
            Height = 600;
            m_LoadingGifImage = new GifImage(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "loading.gif"));
            m_LoadingGifImage.Width = 50;
            m_LoadingGifImage.Height = 50;
            spLoading.Children.Add(m_LoadingGifImage);

            if (m_IsBatch)
            {
                btnRefresh.Visibility = Visibility.Visible;
                Height = 550;
                // Called directly with a dummy event, so the search starts while the dialog is
                // still being built. It must come after the loading image is created above, or
                // StartShowLoading would skip showing the loading grid.
                btnRefresh_Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the final dispatcher call after both passes, so
            // clicking cannot start an overlapping refresh.
            btnRefresh.IsEnabled = false;
            // Clearing first means every row shown after a refresh comes from this search, either
            // from the UDP scan or from the device list.
            m_LanraBexStatusInfoList.Clear();
            StartShowLoading();
            LanraBexDeviceSearchHelper.Single.SearchDevice((lanrabexDeviceList) =>
            {
                try
                {
                    // The communication obtained here is shared by both passes for every status
                    // request.
                    LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication((communication) =>
                    {
                        // SearchIODevice adds rows for devices found by the UDP scan first. The
                        // action passed here runs only after that scan, so those rows come before
                        // the rows built from lanrabexDeviceList.
                        SearchIODevice(communication, new Action(() =>
                        {
                            // GetLanraBexStatus blocks for up to five seconds per device, so this loop
                            // runs on a pool thread to keep the UI responsive.
                            System.Threading.ThreadPool.QueueUserWorkItem((callbackObject) =>
                            {
                                // A null or empty device list skips straight to the final step,
                                // which still restores the button and hides the loading animation.
                                if (lanrabexDeviceList != null && lanrabexDeviceList.Count > 0)
                                {
                                    TestHelper.OutputMsg("查看虚拟串口状态搜索到设备数量为：" + lanrabexDeviceList.Count.ToString(), true);
                                    foreach (var v in lanrabexDeviceList)
                                    {
                                        // Device settings are looked up by MAC with '.'
                                        // separators; GetLanraBexStatus converts it again to '-' for
                                        // the server.
                                        string mac = v.MAC.Replace(':', '.');
                                        // A device with no saved settings (a null result) gets no
                                        // rows and no status request.
                                        var customDevice = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac, false);
                                        if (customDevice != null)
                                        {
                                            // Requested once per device, before the port loop, so
                                            // one dictionary answers every port of that device. If
                                            // it is null, every row keeps its default status.
                                            var comStatusDic = GetLanraBexStatus(communication, mac);
                                            // One row per configured port. ComIndex is 0-based,
                                            // while the label keys and dictionary keys are
                                            // 1-based: i = 0 gives the label key "Common.Com1" and
                                            // looks up key 1.
                                            for (int i = 0; i < customDevice.ComList.Length; i++)
                                            {
                                                LanraBexStatusInfo lanraBexStatus = new LanraBexStatusInfo();
                                                lanraBexStatus.ComIndex = i;
                                                lanraBexStatus.DeviceName = customDevice.Name;
                                                lanraBexStatus.MAC = mac;
                                                lanraBexStatus.IP = customDevice.IP;
                                                // SocketList is read with the same index as ComList,
                                                // so it must hold at least as many entries as
                                                // ComList.
                                                lanraBexStatus.Port = customDevice.SocketList[i].LocalPort;
                                                lanraBexStatus.C2000Com = MultiLanguageHelper.GetMultiLanguage("Common.Com" + (i + 1).ToString());
                                                LanraBexStatusInfo comStatus = null;
                                                if (comStatusDic != null && comStatusDic.TryGetValue(lanraBexStatus.ComIndex + 1, out comStatus)
                                                    && comStatus != null)
                                                {
                                                    // A matching entry marks the port as connected (1)
                                                    // and replaces the saved IP and port with those the
                                                    // server reported. Without a match, the values from
                                                    // the device settings stay.
                                                    lanraBexStatus.Status = 1;
                                                    lanraBexStatus.LanraBex = comStatus.LanraBex;
                                                    lanraBexStatus.IP = comStatus.IP;
                                                    lanraBexStatus.Port = comStatus.Port;
                                                }
                                                // Invoke waits until the row is added on the UI
                                                // thread. Rows therefore appear in loop order and
                                                // are all in the collection before the BeginInvoke
                                                // below runs.
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    m_LanraBexStatusInfoList.Add(lanraBexStatus);
                                                }));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    TestHelper.OutputMsg("查看虚拟串口状态搜索到设备数量为：0", true);
                                }
                                // Queued after every synchronous add, so the count logged here
                                // includes the rows from both passes.
                                this.Dispatcher.BeginInvoke(new Action((() =>
                                {
                                    btnRefresh.IsEnabled = true;
                                    StopShowLoading();
                                    TestHelper.OutputMsg("刷新虚拟串口状态完成，数量：" + m_LanraBexStatusInfoList.Count.ToString(), true);
                                })));
                            });
                        }));
                    });
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("搜索串口服务器状态出错：" + ex.ToString(), true);
                }
            });
        }

        /// <summary>
        /// SearchIODevice
        /// </summary>
        void SearchIODevice(LanraBexServerTcpCommunication communication, Action finishedAction)
        {
            // The scan runs on its own pool thread. finishedAction is called at the end on that
            // same thread, even when no local IP is found.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                var IPList = DeviceSettingManager.Single.GetLocalIPList();
                if (IPList.Count > 0)
                {
                    // Shared across all local IPs, so a device that answers on more than one
                    // adapter gets a single row.
                    List<string> searchedDeviceMacList = new List<string>();
                    foreach (var v in IPList)
                    {
                        // Filled by the search call. Only entries 0 to count-1 are read.
                        SearchNetworkDeviceInfo[] searchNetDevices = new SearchNetworkDeviceInfo[255];
                        int count = 0;
                        // A failure for one IP is logged together with that IP, and the loop moves
                        // on to the next address.
                        try
                        {
                            // One UDP handle is opened per local IP. A zero handle skips the IP
                            // and leaves count at 0.
                            IntPtr hUDPCom = KonNaDAPI.CreateUdpConnectW(21677, 21678, v, null, 0);
                            if (hUDPCom != IntPtr.Zero)
                            {
                                // T:等待返回的时间（毫秒） N:重试次数
                                if (KonNaDAPI.SetConnectOptW(hUDPCom, "T:1000,100") == 0)
                                {
                                    // The search runs only when the options call returns 0.
                                    // Otherwise count stays 0 and nothing is added for this IP.
                                    count = KonNaDAPI.C2000_SearchNetworkDevice(hUDPCom, searchNetDevices, searchNetDevices.Length, 200);
                                }
                                // The handle is closed after the search whether or not the options
                                // were accepted.
                                KonNaDAPI.CloseKndHandle(hUDPCom);
                                if (count > 0)
                                {
                                    for (int j = 0; j < count; j++)
                                    {
                                        SearchNetworkDeviceInfo snd = searchNetDevices[j];
                                        var deviceModel = DeviceModelManager.Single.GetDeviceModelInfo((int)snd.dwModel);
                                        // Only models known to DeviceModelManager whose
                                        // SetttingInfoByteCount is 252 are handled. Others are
                                        // skipped without logging.
                                        if (deviceModel != null && deviceModel.SetttingInfoByteCount == 252)
                                        {
                                            string tempMac = DeviceDataParse.BytesToMACString(snd.byMac);
                                            // The MAC is recorded before the settings are read, so
                                            // a device whose settings come back null is still not
                                            // tried again from another IP.
                                            if (searchedDeviceMacList.Contains(tempMac))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                searchedDeviceMacList.Add(tempMac);
                                            }
                                            var bytes = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(snd.dwModel, DeviceDataParse.BytesToMACString(snd.byMac),
                                            DeviceDataParse.UIntToIPString(snd.dwIP));
                                            if (bytes != null)
                                            {
                                                int startIndex = 0;
                                                _704DeviceInfo _704DeviceInfo = new _704DeviceInfo();
                                                _252SubDeviceInfo _252DeviceInfo = new _252SubDeviceInfo();
                                                _704DeviceInfo.SetBytes(bytes, startIndex);
                                                // The settings data holds the _704DeviceInfo part
                                                // first and the _252SubDeviceInfo part directly
                                                // after it. The second parse therefore starts at the
                                                // first part's Lenth, and the two SetBytes calls
                                                // must stay in this order.
                                                startIndex = _704DeviceInfo.Lenth;
                                                _252DeviceInfo.SetBytes(bytes, startIndex);

                                                LanraBexStatusInfo lanraBexStatus = new LanraBexStatusInfo();
                                                // Each device found this way gets one row, for its
                                                // first port only (ComIndex 0, label "Common.Com1").
                                                lanraBexStatus.ComIndex = 0;
                                                lanraBexStatus.DeviceName = _704DeviceInfo.DeviceName;
                                                lanraBexStatus.MAC = tempMac;
                                                lanraBexStatus.IP = DeviceDataParse.UIntToIPString(snd.dwIP);
                                                lanraBexStatus.Port = (int)_252DeviceInfo.SocLocalPort;
                                                lanraBexStatus.C2000Com = MultiLanguageHelper.GetMultiLanguage("Common.Com1");

                                                // Only key 1 of the reply is used here, matching
                                                // ComIndex 0 + 1.
                                                var comStatusDic = GetLanraBexStatus(communication, tempMac);
                                                LanraBexStatusInfo comStatus = null;
                                                if (comStatusDic != null && comStatusDic.TryGetValue(lanraBexStatus.ComIndex + 1, out comStatus)
                                                    && comStatus != null)
                                                {
                                                    lanraBexStatus.Status = 1;
                                                    lanraBexStatus.LanraBex = comStatus.LanraBex;
                                                    lanraBexStatus.IP = comStatus.IP;
                                                    lanraBexStatus.Port = comStatus.Port;
                                                }

                                                // This is the same synchronous add as in the second
                                                // pass, so these rows are in place before
                                                // finishedAction runs.
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    m_LanraBexStatusInfoList.Add(lanraBexStatus);
                                                }));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MainWindow.OutputMsg(string.Format("{0}，IP：{1}，{2}：{3}", MultiLanguageHelper.GetMultiLanguage("Common.SearchNetDeviceError"),
                                                                                        v,
                                                                                        MultiLanguageHelper.GetMultiLanguage("Common.Reason"), ex.Message));
                        }
                    }
                }
                // Called once per scan. The refresh continuation uses it to start the second pass.
                if (finishedAction != null)
                {
                    finishedAction();
                }
            });
        }

        /// <summary>
        /// 获取虚拟串口状态
        /// </summary>
        Dictionary<int, LanraBexStatusInfo> GetLanraBexStatus(LanraBexServerTcpCommunication communication, string mac)
        {
            bool flag = false;
            // Keys are port numbers starting at 1. The result stays null when communication is
            // null, when the reply fails or its first item is not this dictionary type, or when no
            // reply has been handled by the time the wait below ends.
            Dictionary<int, LanraBexStatusInfo> lanraBexStatusDictionary = null;
            if (communication != null)
            {
                // The server gets the MAC with '-' separators whichever of ':' or '.' was passed
                // in. For example, "00.11.22.33.44.55" becomes "00-11-22-33-44-55".
                mac = mac.Replace(':', '-').Replace('.', '-');
                // The request carries the MAC as its only data item.
                LanraBexMessageBag bag = new LanraBexMessageBag(131077);
                bag.MessageData.Add(mac);
                TestHelper.OutputMsg("开始获取虚拟串口状态，MAC：" + mac, true);
                // The reply sets lanraBexStatusDictionary from the callback. The response timeout is
                // 100000, far longer than the 5000 wait below.
                communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                {
                    try
                    {
                        if (rndMsg != null && rndMsg.Head.ErrorCode == ResponseResult.Success)
                        {
                            // The as-cast yields null, not an exception, when the first data item
                            // has some other type.
                            lanraBexStatusDictionary = rndMsg.MessageData[0] as Dictionary<int, LanraBexStatusInfo>;
                            TestHelper.OutputMsg("获取虚拟串口状态成功，结果：" + (lanraBexStatusDictionary == null ? "null" : lanraBexStatusDictionary.Count.ToString()), true);
                            if (lanraBexStatusDictionary != null)
                            {
                                foreach (var v in lanraBexStatusDictionary)
                                {
                                    TestHelper.OutputMsg(string.Format("获取到虚拟串口状态，串口号：{0} 虚拟串口：{1}", v.Key, v.Value.LanraBex), true);
                                }
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg("获取虚拟串口状态失败，结果：" + (rndMsg == null ? "null" : rndMsg.Head.ToString()), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(ex.ToString(), true);
                    }
                }, 100000);
                // Both callers run on pool threads, so the wait here delays the next device rather
                // than the dialog.
                WelneTro.ThreadRunHelper.MakeUIAlive(ref flag, 5000);
            }
            return lanraBexStatusDictionary;
        }

        /// <summary>
        /// 开始显示加载
        /// </summary>
        void StartShowLoading()
        {
            // Shows the loading grid and animation. StopShowLoading undoes this in the final step
            // of a refresh.
            if (m_LoadingGifImage != null)
            {
                gridLoading.Visibility = Visibility.Visible;
                m_LoadingGifImage.StartAnimate();
            }
        }

        /// <summary>
        /// 停止显示加载
        /// </summary>
        public void StopShowLoading()
        {
            // Public, and reached through the Dispatcher at the end of a refresh, so it runs on
            // the UI thread.
            if (m_LoadingGifImage != null)
            {
                gridLoading.Visibility = Visibility.Collapsed;
                m_LoadingGifImage.StopAnimate();
            }
        }
    }
}

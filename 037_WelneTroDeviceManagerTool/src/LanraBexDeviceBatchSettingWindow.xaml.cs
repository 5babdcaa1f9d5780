/*
 * A settings dialog for one device: it builds wizard pages from the device's model configuration
 * and, on finish, copies the first socket's and first serial port's settings to all others before
 * saving. Pages are added in a fixed order: device info, network, an optional Modbus page, then
 * one serial page. GetWizardParameters relies on that order to map a page index to its data.
 * InitComSettingPage also starts a chain of callbacks that fills virtual port mapping lists into
 * the general serial pages after construction. Finished checks the current page, spreads the
 * template settings, rejects clashing local ports, then saves and reports the outcome through its
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Windows;
using System.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DeviceAPI;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Batch variant of the device settings dialog, so a single serial page edits port 0, and
    /// Finished spreads those values to every port before saving.
    /// </summary>
    public class LanraBexDeviceBatchSettingWindow : BaseSettingDialog
    {
        /// <summary>
        /// Device being edited. Pages and Finished work on this object directly, so saved values
        /// are whatever the pages wrote into it.
        /// </summary>
        BaseDeviceObject m_CurrentDeviceObject;
        /// <summary>
        /// Set only when the model config reports Modbus support. It shifts every serial page index
        /// in GetWizardParameters by one.
        /// </summary>
        bool m_CurrentDeviceIsSupportModbus;

        /// <summary>
        /// General serial pages that receive virtual port lists and mapping choices from the
        /// callbacks started in InitComSettingPage.
        /// </summary>
        List<GeneralDeviceComInfoPage> m_ComInfoSettingPageList = new List<GeneralDeviceComInfoPage>();
        /// <summary>
        /// Holds the same-mapping flag from the last binding query callback.
        /// </summary>
        bool m_IsMappingSameLanraBex;

        /// <summary>
        /// In status view Finished skips validation and saving and reports success.
        /// </summary>
        bool m_IsStatusView;

        public LanraBexDeviceBatchSettingWindow(BaseDeviceObject obj, bool isStatusView = false)
        {
            m_IsStatusView = isStatusView;
            m_CurrentDeviceObject = obj;
            // Device info page is added first, so it is wizard index 0 and receives the device
            // object itself.
            AddContentControl(new BaseDeviceInfoPage(obj, isStatusView));
            BaseNetWorkInfoPage netWorkInfoPage = new BaseNetWorkInfoPage(obj, isStatusView);
            netWorkInfoPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.Title", typeof(BaseNetWorkInfoPage));
            // Stays null unless the model config exists and supports Modbus, in which case it
            // becomes the page after the network page.
            ModbusSettingPage modbusPage = null;
            if (obj != null)
            {
                // With no model config the network page keeps its default localized title and no
                // Modbus page is added.
                var model = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                if (model != null)
                {

                    if (!string.IsNullOrEmpty(model.NetParameterText))
                    {
                        netWorkInfoPage.WizardContentTitle = model.NetParameterText;
                    }

                    if (model.ConnCount > 1)
                    {
                        // Models with more than one connection get a taller dialog to fit the
                        // extra rows.
                        this.Height += 55;
                    }

                    if (model.IsSupportModbus)
                    {
                        m_CurrentDeviceIsSupportModbus = true;
                        modbusPage = new ModbusSettingPage(obj.ModelId, isStatusView);
                    }
                }
            }
            // Network page is index 1. Adding it after the model checks keeps its title override
            // in place before it is shown.
            AddContentControl(netWorkInfoPage);
            if (modbusPage != null)
            {
                AddContentControl(modbusPage);
            }

            var isSettingComCode = LanraBex.Windows.Common.DeviceModelManager.Singleton.IsSettingComCode((int)obj.ModelId, obj.Version);
            if (isSettingComCode)
            {
                // Serial port codes are loaded before the serial page is created, so the page can
                // show them when ComCodeVisibility is turned on.
                LanraBex.Windows.Common.DeviceSettingManager.Singleton.LoadComCodes(obj.MAC, obj.ComList);
            }

            // True only when a data distribution page was chosen; that case shows the lower device
            // settings section of the network page.
            if (InitComSettingPage(obj, netWorkInfoPage, isSettingComCode, isStatusView))
            {
                netWorkInfoPage.LowerDeviceSettingVisibility = Visibility.Visible;
            }
            // Fixed extra height applied to every device, on top of the multi-connection increase
            // above.
            this.Height += 60;

        }

        /// <summary>
        /// Adds the single serial settings page chosen by the model's setting type and returns
        /// whether it is a data distribution page. It also queries virtual serial ports
        /// asynchronously to fill the general page's mapping choices.
        /// </summary>
        private bool InitComSettingPage(BaseDeviceObject obj, BaseNetWorkInfoPage netWorkInfoPage, bool isSettingComCode, bool isStatusView)
        {
            bool containsVirtualSerialPortPage = false;

            // Clearing first means only the page created in this call receives the virtual port
            // results.
            m_ComInfoSettingPageList.Clear();

            if (obj != null)
            {
                DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                if (modelInfo != null && !modelInfo.AllowSettingDNS)
                {
                    netWorkInfoPage.IsShowDNSSetting = Visibility.Collapsed;
                }

                string comSettingTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");

                IWizardContent comInfoPage = null;

                // When modelInfo is null the default page is used.
                switch (modelInfo != null ? (int)modelInfo.SettingType : -1)
                {
                    //串口
                    case 0:
                        {
                            // Setting type 0 uses the general serial page.
                            GeneralDeviceComInfoPage comPage = new GeneralDeviceComInfoPage(obj, isStatusView, true);
                            if (isSettingComCode)
                            {
                                comPage.ComCodeVisibility = Visibility.Visible;
                            }
                            comInfoPage = comPage;

                            // Needs at least one entry in ComList. The page edits port 0 only, and
                            // Finished later copies those values to the other ports.
                            comPage.CurrentComInfo = obj.ComList[0];
                            m_ComInfoSettingPageList.Add(comPage);
                        }
                        break;
                    //数据分发
                    case 1:
                        // Setting type 1 uses the data distribution page. It is not put in
                        // m_ComInfoSettingPageList, so it gets no virtual port lists.
                        comInfoPage = new DataDistributionDeviceComInfoPage(obj, isStatusView);
                        containsVirtualSerialPortPage = true;
                        break;
                    default:
                        {

                            // Model id 789 gets the data distribution page even when its config is
                            // missing or has another setting type. Any other model falls back to
                            // the general serial page.
                            if (obj.ModelId == 789)
                            {
                                comInfoPage = new DataDistributionDeviceComInfoPage(obj, isStatusView);
                                containsVirtualSerialPortPage = true;

                            }
                            else
                            {
                                GeneralDeviceComInfoPage comPage = new GeneralDeviceComInfoPage(obj, isStatusView, true);
                                if (isSettingComCode)
                                {
                                    comPage.ComCodeVisibility = Visibility.Visible;
                                }
                                comInfoPage = comPage;

                                comPage.CurrentComInfo = obj.ComList[0];
                                m_ComInfoSettingPageList.Add(comPage);
                            }
                        }
                        break;
                }

                if (comInfoPage != null)
                {
                    // Every chosen page shares the localized serial parameter title.
                    comInfoPage.WizardContentTitle = comSettingTitle;
                    AddContentControl(comInfoPage);
                }

                // The virtual port lists arrive through callbacks, so the port pages are filled
                // after the dialog is built. Pages must tolerate an empty LanraBexList until then.
                VirtualSerialPortManager.Single.GetAllVirtualSerialPort((lanrabexList) =>
                {
                    // Second query runs only after the full port list arrives, so each page gets
                    // both the list and the binding result in one pass.
                    VirtualSerialPortManager.Single.GetC2000BindingVirtualSerialPort((getResult, isSameLanraBex, lanrabex, dic) =>
                    {
                        m_IsMappingSameLanraBex = isSameLanraBex;
                        foreach (var item in m_ComInfoSettingPageList)
                        {
                            item.LanraBexList = lanrabexList;

                            // When the device is mapped as a whole, the page shows that mapping
                            // and the user cannot change it.
                            if (isSameLanraBex)
                            {
                                item.CanMappingLanraBex = false;
                                item.SelectedLanraBex = lanrabex;
                            }
                            else
                            {
                                item.CanMappingLanraBex = true;

                                if (dic != null)
                                {
                                    Dictionary<int, int> dic2 = new Dictionary<int, int>();
                                    if (dic.TryGetValue(obj.MAC, out dic2))
                                    {
                                        int lanrabex2 = 0;
                                        // Binding table is keyed first by device MAC, then by
                                        // 1-based port number. The page for ComIndex 0 looks up
                                        // key 1; if nothing is found, its selection is left
                                        // unchanged.
                                        if (dic2.TryGetValue(item.CurrentComInfo.ComIndex + 1, out lanrabex2))
                                        {
                                            item.SelectedLanraBex = lanrabex2;
                                        }
                                    }
                                }
                            }
                        }
                    });
                });
            }
            // False for the general serial page or when obj is null.
            return containsVirtualSerialPortPage;
        }

        /// <summary>
        /// 个性化定制的参数，有某个模块需要返回数据对象的时候重写下此方法
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override object GetWizardParameters(int index)
        {
            // Null is returned for a null device, a negative index, or an index with no matching
            // data.
            object retObj = null;

            if (m_CurrentDeviceObject != null && index >= 0)
            {
                // Index 0 is the device info page.
                if (index == 0)
                {
                    retObj = m_CurrentDeviceObject;
                }
                else if (index == 1 || m_CurrentDeviceIsSupportModbus && index == 2)
                {

                    // Because && binds tighter than ||, index 1 always gets the network entry, and
                    // index 2 gets it only when the Modbus page is present. With an empty or null
                    // NetWorkList the result stays null.
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        retObj = m_CurrentDeviceObject.NetWorkList[0];
                    }
                }
                else if (m_CurrentDeviceObject.SocketList != null && m_CurrentDeviceObject.ComList != null)
                {
                    // Turns the page index into a ComList index by skipping the leading pages.
                    // Without Modbus, page 2 maps to port 0; with Modbus, page 3 maps to port 0.
                    if (!m_CurrentDeviceIsSupportModbus)
                    {
                        index -= 2;
                    }
                    else
                    {
                        index -= 3;
                    }
                    // Indexes past the last serial port return null.
                    if (m_CurrentDeviceObject.ComList.Length > index)
                    {
                        var com = m_CurrentDeviceObject.ComList[index];
                        List<SocketParameters> sockets = new List<SocketParameters>();
                        // Gathers every socket that belongs to this port, matched by ComIndex, so
                        // the page receives the port and its sockets as one pair.
                        foreach (var item in m_CurrentDeviceObject.SocketList)
                        {
                            if (item.ComIndex == com.ComIndex)
                            {
                                sockets.Add(item);
                            }
                        }

                        retObj = new KeyValuePair<ComParameters, List<SocketParameters>>(com, sockets);
                    }
                }
            }
            return retObj;
        }

        /// <summary>
        /// 个性化定制的参数，有某个模块需要返回数据对象的时候重写下此方法
        /// </summary>
        /// <param name="action"></param>
        public override void Finished(Action<bool> action)
        {
            // Status view changes nothing and reports success.
            if (m_IsStatusView)
            {
                if (action != null)
                {
                    action(true);
                }
                return;
            }

            //检查界面合法性
            if (this.m_mainControlList.Count > this.m_wizardCtrl.SelectedIndex && !this.m_mainControlList[this.m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(this.m_wizardCtrl.SelectedIndex)))
            {
                // Current page refused its data, so nothing is copied or saved and the caller gets
                // false.
                if (action != null)
                {
                    action(false);
                }
                return;
            }

            // Propagation and saving happen only when SocketList exists. The loops assume
            // SocketList and ComList each have at least one entry.
            if (m_CurrentDeviceObject != null && m_CurrentDeviceObject.SocketList != null)
            {
                // Socket 0 is the template. Each later socket copies its settings, with ports
                // offset by the socket's position when the increase flag is set.
                var sameSocket = m_CurrentDeviceObject.SocketList[0];
                for (int i = 1; i < m_CurrentDeviceObject.SocketList.Length; i++)
                {
                    m_CurrentDeviceObject.SocketList[i].WorkMode = sameSocket.WorkMode;
                    if (sameSocket.LocalPortIncrease)
                    {
                        // With LocalPort 8000 and increase on, socket 1 gets 8001 and socket 2
                        // gets 8002. With increase off, all sockets share 8000.
                        m_CurrentDeviceObject.SocketList[i].LocalPort = sameSocket.LocalPort + i;
                    }
                    else
                    {
                        m_CurrentDeviceObject.SocketList[i].LocalPort = sameSocket.LocalPort;
                    }
                    m_CurrentDeviceObject.SocketList[i].PeerName = sameSocket.PeerName;
                    if (sameSocket.PeerPortIncrease)
                    {
                        // Peer port follows the same rule: base plus socket position when the
                        // increase flag is set, otherwise the same value.
                        m_CurrentDeviceObject.SocketList[i].PeerPort = sameSocket.PeerPort + i;
                    }
                    else
                    {
                        m_CurrentDeviceObject.SocketList[i].PeerPort = sameSocket.PeerPort;
                    }
                    m_CurrentDeviceObject.SocketList[i].UseSocket = sameSocket.UseSocket;
                    m_CurrentDeviceObject.SocketList[i].UDPMulticastIP = sameSocket.UDPMulticastIP;
                    m_CurrentDeviceObject.SocketList[i].E210UDPIpAddr = sameSocket.E210UDPIpAddr;
                    m_CurrentDeviceObject.SocketList[i].NE210UDPStartPort = sameSocket.NE210UDPStartPort;
                    m_CurrentDeviceObject.SocketList[i].NE210UDPPortCount = sameSocket.NE210UDPPortCount;
                    m_CurrentDeviceObject.SocketList[i].ConnSwitch = sameSocket.ConnSwitch;
                }

                // Serial port 0 is the template for every other port's serial, Wi-Fi, register and
                // cache settings.
                var sameCom = m_CurrentDeviceObject.ComList[0];
                for (int i = 1; i < m_CurrentDeviceObject.ComList.Length; i++)
                {
                    m_CurrentDeviceObject.ComList[i].ApPwd = sameCom.ApPwd;
                    m_CurrentDeviceObject.ComList[i].ApSsid = sameCom.ApSsid;
                    m_CurrentDeviceObject.ComList[i].AutoUploadComCode = sameCom.AutoUploadComCode;
                    m_CurrentDeviceObject.ComList[i].Baudrate = sameCom.Baudrate;
                    m_CurrentDeviceObject.ComList[i].ClearBuffer = sameCom.ClearBuffer;
                    m_CurrentDeviceObject.ComList[i].CollectCycle = sameCom.CollectCycle;
                    m_CurrentDeviceObject.ComList[i].ComCode = sameCom.ComCode;
                    m_CurrentDeviceObject.ComList[i].Databit = sameCom.Databit;
                    m_CurrentDeviceObject.ComList[i].EnableSingleFrameSend = sameCom.EnableSingleFrameSend;
                    m_CurrentDeviceObject.ComList[i].FlowCtrl = sameCom.FlowCtrl;
                    m_CurrentDeviceObject.ComList[i].FlowCtrlStatus = sameCom.FlowCtrlStatus;
                    m_CurrentDeviceObject.ComList[i].IntervalTimeout = sameCom.IntervalTimeout;
                    m_CurrentDeviceObject.ComList[i].MaxFrameCount = sameCom.MaxFrameCount;
                    m_CurrentDeviceObject.ComList[i].MaxFrameLength = sameCom.MaxFrameLength;
                    m_CurrentDeviceObject.ComList[i].NApChannel = sameCom.NApChannel;
                    m_CurrentDeviceObject.ComList[i].NNetworkMode = sameCom.NNetworkMode;
                    m_CurrentDeviceObject.ComList[i].Parity = sameCom.Parity;
                    m_CurrentDeviceObject.ComList[i].StaPwd = sameCom.StaPwd;
                    m_CurrentDeviceObject.ComList[i].StaSsid = sameCom.StaSsid;
                    m_CurrentDeviceObject.ComList[i].Stopbit = sameCom.Stopbit;
                    m_CurrentDeviceObject.ComList[i].TotalTimeout = sameCom.TotalTimeout;
                    m_CurrentDeviceObject.ComList[i].WorkMode = sameCom.WorkMode;
                    m_CurrentDeviceObject.ComList[i].RegisterData = sameCom.RegisterData;
                    m_CurrentDeviceObject.ComList[i].RegisterLength = sameCom.RegisterLength;
                    m_CurrentDeviceObject.ComList[i].RegisterSwitch = sameCom.RegisterSwitch;
                    m_CurrentDeviceObject.ComList[i].RegisterType = sameCom.RegisterType;
                    m_CurrentDeviceObject.ComList[i].CacheValidTime = sameCom.CacheValidTime;
                    m_CurrentDeviceObject.ComList[i].DataCache = sameCom.DataCache;
                    m_CurrentDeviceObject.ComList[i].DataCacheVisibility = sameCom.DataCacheVisibility;
                    m_CurrentDeviceObject.ComList[i].HeadTimeOut = sameCom.HeadTimeOut;
                    m_CurrentDeviceObject.ComList[i].AliveTime = sameCom.AliveTime;
                    m_CurrentDeviceObject.ComList[i].ComForwardingMode = sameCom.ComForwardingMode;
                    m_CurrentDeviceObject.ComList[i].ExtParamVisible = sameCom.ExtParamVisible;

                    // HTTP and MQTT values are copied only to ports that allow them, so other
                    // ports keep their own.
                    if (m_CurrentDeviceObject.ComList[i].CanSetHttpMQTTParam)
                    {
                        m_CurrentDeviceObject.ComList[i].HttpURL = sameCom.HttpURL;
                        m_CurrentDeviceObject.ComList[i].HttpMethod = sameCom.HttpMethod;
                        m_CurrentDeviceObject.ComList[i].HttpHead = sameCom.HttpHead;
                        m_CurrentDeviceObject.ComList[i].IsRemoveHttpHead = sameCom.IsRemoveHttpHead;
                        m_CurrentDeviceObject.ComList[i].MQTTUpTopic = sameCom.MQTTUpTopic;
                        m_CurrentDeviceObject.ComList[i].MQTTDownTopic = sameCom.MQTTDownTopic;
                    }
                }

                // Declared first so the name-length prompt and the direct path can both run the
                // same save logic.
                Action settingAction = null;
                settingAction = new Action(() =>
                {
                    //不允许私有端口冲突
                    Dictionary<int, List<int>> comPortList = new Dictionary<int, List<int>>();


                    var model = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)m_CurrentDeviceObject.ModelId);

                    // Sockets per serial port, using integer division. For example, 8 sockets over
                    // 2 ports gives 4, so each port claims up to 4 consecutive local ports.
                    int divisor = m_CurrentDeviceObject.SocketList.Length / m_CurrentDeviceObject.ComList.Length;
                    // Only the first socket seen for each ComIndex decides that port's range.
                    // Later sockets of the same port are skipped by the ContainsKey check.
                    foreach (var item in m_CurrentDeviceObject.SocketList)
                    {
                        if (!comPortList.ContainsKey(item.ComIndex))
                        {
                            List<int> portList = new List<int>();
                            bool isRepeat = false;
                            // Range is LocalPort to LocalPort+divisor-1. In WorkMode 1 only
                            // LocalPort is claimed. For example, port A at 4001 with divisor 4
                            // claims 4001 to 4004; if port B then starts at 4003, it clashes.
                            // Ports are checked only against ranges of earlier serial ports.
                            for (int i = 0; i < divisor; i++)
                            {
                                //会话模式下，相同串口的端口号只取首端口
                                if (item.WorkMode != 1 || i <= 0)
                                {
                                    int newPort = item.LocalPort + i;
                                    foreach (var item2 in comPortList)
                                    {
                                        if (item2.Value.Contains(newPort))
                                        {
                                            isRepeat = true;
                                            break;
                                        }
                                    }
                                    if (isRepeat) break;
                                    portList.Add(newPort);
                                }
                            }
                            if (isRepeat)
                            {
                                // A clash stops the save before anything is sent to the device.
                                // The caller gets false.
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.C2000PortCannotRepeat", this), (UiMessageBox.OKAndCanelEvenTreatment)null);
                                if (action != null)
                                {
                                    action(false);
                                }
                                return;
                            }
                            comPortList.Add(item.ComIndex, portList);
                        }
                    }
                    // Password is verified first for models and versions that need it. The shared
                    // API lock keeps this call from overlapping other calls that take the same
                    // lock.
                    if (LanraBex.Windows.Common.DeviceModelManager.Singleton.IsVerifyC2000Password((int)m_CurrentDeviceObject.ModelId, m_CurrentDeviceObject.Version))
                    {
                        lock (C2000API.s_C2000APILock)
                        {
                            C2000API.VerifyC2000Password(m_CurrentDeviceObject.MAC, (int)m_CurrentDeviceObject.VerifyPassword, 500);
                        }
                    }

                    // Save runs asynchronously. The result message is shown first, and the
                    // caller's callback runs only after the user closes it.
                    LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(m_CurrentDeviceObject, (result) =>
                    {
                        string tip = "";
                        if (result)
                        {
                            tip = MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed");
                        }
                        else
                        {
                            tip = MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed");
                        }
                        UiMessageBox.ShowDialog(tip, (dialogResult) =>
                        {
                            if (action != null)
                            {
                                action(result);
                            }
                        });
                    });
                });

                // Length is measured in GBK bytes, not characters. A name over 20 bytes, such as
                // 11 double-byte characters (22 bytes), triggers the prompt.
                byte[] nameBytes = Encoding.GetEncoding("GBK").GetBytes(m_CurrentDeviceObject.Name);
                if (nameBytes != null && nameBytes.Length > 20)
                {
                    // User is asked whether to keep the long name and save anyway.
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NameLengthTip"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKCancel, (tipResult) =>
                    {
                        // Only an OK result continues with the save. Any other answer reports
                        // false to the caller.
                        if (tipResult == DialogResult.OK)
                        {
                            settingAction();
                        }
                        else
                        {
                            if (action != null)
                            {
                                action(false);
                            }
                        }
                    });
                }
                else
                {
                    // Names within the limit save without asking.
                    settingAction();
                }
            }
        }
    }
}

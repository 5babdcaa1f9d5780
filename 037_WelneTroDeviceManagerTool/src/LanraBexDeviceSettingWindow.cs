/*
 * Wizard-style dialog for viewing or editing one serial server. The constructor adds a device info
 * page, a network page, optional Modbus or CJ Modbus and WiFi pages, and then one page per serial
 * port. m_ComPageStartIndex records how many pages come before the port pages, so
 * GetWizardParameters can map a page index back to the device object, its first network entry, or
 * one port with its sockets. Finished validates the current page, checks the GBK name length and
 * checks that no two ports share a local port. It then writes the settings and, on success,
 * rebinds the virtual serial ports chosen on the general port pages.
 */
namespace WelneTro.DeviceManagerTool
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using LanraBex.Windows;
    using LanraBex.Windows.Common;
    using LanraBex.Entity;
    using LanraBex.Windows.Controls;
    using LanraBex.DeviceAPI;
    using System.Windows;

    public class LanraBexDeviceSettingWindow : BaseSettingDialog
    {

        /// <summary>
        /// Device passed to the constructor. GetWizardParameters hands it, or parts of it, to the
        /// pages, and Finished writes it to the device.
        /// </summary>
        BaseDeviceObject m_CurrentDeviceObject;
        /// <summary>
        /// Set by the binding callback. When true, the port pages lock their selection and Finished
        /// skips rebinding.
        /// </summary>
        bool m_IsMappingSameLanraBex;

        /// <summary>
        /// Index of the first serial port page. It starts at 2 for the device info page (0) and the
        /// network page (1), and grows by one for each Modbus, CJ Modbus or WiFi page added. For
        /// example, with a Modbus page and a WiFi page it becomes 4, so page 5 maps to ComList[1].
        /// </summary>
        int m_ComPageStartIndex = 2;
        /// <summary>
        /// When true, the pages are read-only and Finished reports success without writing
        /// anything.
        /// </summary>
        bool m_IsStatusView;
        /// <summary>
        /// Only general port pages go in here. They are the pages that receive virtual serial port
        /// choices and are read back in Finished.
        /// </summary>
        List<GeneralDeviceComInfoPage> m_ComInfoSettingPageList = new List<GeneralDeviceComInfoPage>();

        public LanraBexDeviceSettingWindow(BaseDeviceObject obj, bool isStatusView = false)
        {
            this.m_IsStatusView = isStatusView;
            this.m_CurrentDeviceObject = obj;

            // Page 0, matched by index 0 in GetWizardParameters.
            AddContentControl(new LanraBex.Windows.Controls.BaseDeviceInfoPage(obj, isStatusView));
            BaseNetWorkInfoPage netWorkInfoPage = new BaseNetWorkInfoPage(obj, isStatusView);
            m_ComPageStartIndex = 2;
            // Default title, replaced by the model's NetParameterText when that is configured.
            netWorkInfoPage.WizardContentTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.Title",typeof(LanraBex.Windows.Controls.BaseNetWorkInfoPage));

            ModbusSettingPage modbusSettingPage = null;
            WIFIParamSettingPage wifiParamSettingPage = null;
            // The model config drives the title, the dialog height and which optional pages are
            // created. With no config, none of the optional pages exist.
            DeviceModelConfigInfo config = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
            if (obj != null && config != null)
            {
                if (!string.IsNullOrEmpty(config.NetParameterText))
                {
                    netWorkInfoPage.WizardContentTitle = config.NetParameterText;
                }

                // Models with more than one connection get a taller dialog.
                if (config.ConnCount > 1)
                {
                    this.Height += 55;
                }

                if (config.IsSupportModbus)
                {
                    modbusSettingPage = new ModbusSettingPage(obj.ModelId, isStatusView);
                }

                // The WiFi page is edit-only and never appears in status view.
                if (config.WIFIType > 0 && !isStatusView)
                {
                    wifiParamSettingPage = new WIFIParamSettingPage(obj);
                }
            }

            // The network page is always added second, at index 1.
            AddContentControl(netWorkInfoPage);

            // For CJ_MODBUS_3 the generic Modbus page is never added, even when the config
            // supports Modbus. The CJ page takes its place, but only in edit mode and only when
            // VersionCompare on the config's CustomSettingVersion and the device version returns
            // true.
            if (obj.ModelId == (uint)E_Model.CJ_MODBUS_3)
            {
                if (config != null)
                {
                    if (!isStatusView)
                    {
                        if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare(config.CustomSettingVersion, obj.Version))
                        {
                            CJModbusSettingPage cjModbusSettingPage = new CJModbusSettingPage(obj.ModelId, isStatusView);
                            AddContentControl(cjModbusSettingPage);
                            // Keeps the port page offset in step with the extra page.
                            this.m_ComPageStartIndex++;
                        }
                    }
                }
            }
            else
            {
                if (modbusSettingPage != null)
                {
                    AddContentControl(modbusSettingPage);
                    this.m_ComPageStartIndex++;
                }
            }

            if (wifiParamSettingPage != null)
            {
                AddContentControl(wifiParamSettingPage);
                m_ComPageStartIndex++;
            }

            // The same flag decides both whether com codes are loaded here and whether the port
            // pages show the com code field.
            bool isSettingComCode = LanraBex.Windows.Common.DeviceModelManager.Singleton.IsSettingComCode((int)obj.ModelId,obj.Version);
            if (isSettingComCode)
            {
                // Com codes are loaded for this MAC and port list before InitComSettingPage builds
                // the pages that display them.
                LanraBex.Windows.Common.DeviceSettingManager.Singleton.LoadComCodes(obj.MAC, obj.ComList);
            }
            // A true result means at least one data distribution port page was built, and that
            // reveals the lower device settings on the network page.
            if (this.InitComSettingPage(obj, netWorkInfoPage, isSettingComCode, isStatusView))
            {
                netWorkInfoPage.LowerDeviceSettingVisibility = Visibility.Visible;
            }

            // Added after all pages, whatever the model.
            this.Height += 60;
        }

        /// <summary>
        /// Builds one page per non-null port in ComList, each added after the pages already
        /// present, and returns true if any of them is a data distribution page. Afterwards it
        /// starts an asynchronous lookup of virtual serial ports whose callback fills in the
        /// general port pages. The method returns before that callback runs.
        /// </summary>
        bool InitComSettingPage(BaseDeviceObject obj, BaseNetWorkInfoPage netWorkInfoPage, bool isSettingComCode, bool isStatusView)
        {
            bool returnResult = false;
            // Cleared so that only pages built in this call are filled by the binding callback and
            // read in Finished.
            this.m_ComInfoSettingPageList.Clear();
            if (obj != null)
            {
                DeviceModelConfigInfo config = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);

                if (config != null)
                {
                    // Models whose config disallows DNS hide the DNS fields on the network page.
                    if (!config.AllowSettingDNS)
                    {
                        netWorkInfoPage.IsShowDNSSetting = Visibility.Collapsed;
                    }
                }

                if (obj.ComList != null)
                {
                    foreach (var com in obj.ComList)
                    {
                        // Null entries are logged and get no page.
                        if (com == null)
                        {
                            TestHelper.OutputMsg("com is null...");
                            continue;
                        }

                        // Titles use a 1-based port number, so ComIndex 0 gives the key
                        // "Common.Com1". The config's ComTextList, keyed by the same 1-based
                        // number, overrides the translated text.
                        string comTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Com" + Convert.ToString(com.ComIndex + 1));
                        if (config != null)
                        {
                            if (config.ComTextList != null && config.ComTextList.Count > 0 && config.ComTextList.ContainsKey(com.ComIndex + 1))
                            {
                                comTitle = config.ComTextList[com.ComIndex + 1];
                            }
                        }
                        TestHelper.OutputMsg(string.Format("串口名称：{0} 串口号：{1}", comTitle, com.ComIndex));

                        IWizardContent comInfoConent = null;
                        // A model without config takes the default case.
                        switch (config?.SettingType)
                        {
                            // SettingType 0 always uses the general page, which holds the port
                            // object and joins the binding list.
                            case 0:
                                GeneralDeviceComInfoPage generalComInfoPage = new GeneralDeviceComInfoPage(obj, isStatusView, false);
                                if (isSettingComCode)
                                {
                                    generalComInfoPage.ComCodeVisibility = Visibility.Visible;
                                }
                                comInfoConent = generalComInfoPage;
                                generalComInfoPage.CurrentComInfo = com;
                                m_ComInfoSettingPageList.Add(generalComInfoPage);
                                break;

                            case 1:
                                // SettingType 1 uses the data distribution page for every port.
                                // That page does not join the binding list, and it makes the
                                // method return true.
                                comInfoConent = new DataDistributionDeviceComInfoPage(obj, isStatusView);
                                returnResult = true;
                                break;

                            default:
                                // With no config or any other SettingType, MODEL_UDEV_COM_B gets
                                // the data distribution page and every other model gets the
                                // general page.
                                if (obj.ModelId == (uint)E_Model.MODEL_UDEV_COM_B)
                                {
                                    comInfoConent = new DataDistributionDeviceComInfoPage(obj, isStatusView);
                                    returnResult = true;
                                }
                                else
                                {
                                    GeneralDeviceComInfoPage defaultComInfoPage = new GeneralDeviceComInfoPage(obj, isStatusView, false);
                                    if (isSettingComCode)
                                    {
                                        defaultComInfoPage.ComCodeVisibility = Visibility.Visible;
                                    }
                                    comInfoConent = defaultComInfoPage;
                                    defaultComInfoPage.CurrentComInfo = com;
                                    m_ComInfoSettingPageList.Add(defaultComInfoPage);
                                }
                                break;
                        }

                        if (comInfoConent != null)
                        {
                            // The port title is set before the page is added.
                            comInfoConent.WizardContentTitle = comTitle;
                            AddContentControl(comInfoConent);
                        }
                    }

                    // The calls are nested so the list of all virtual ports is available when the
                    // current bindings are applied to each page.
                    VirtualSerialPortManager.Single.GetAllVirtualSerialPort((lanrabexList) =>
                    {
                        VirtualSerialPortManager.Single.GetC2000BindingVirtualSerialPort((getResult, isSameLanraBex, lanrabex, dic) =>
                        {
                            // Stored for Finished, which skips rebinding when this is true.
                            m_IsMappingSameLanraBex = isSameLanraBex;
                            foreach (var com in m_ComInfoSettingPageList)
                            {
                                com.LanraBexList = lanrabexList;
                                // When the device already maps to the same virtual port, each page
                                // is locked to that port.
                                if (isSameLanraBex)
                                {
                                    com.CanMappingLanraBex = false;
                                    com.SelectedLanraBex = lanrabex;
                                }
                                else
                                {
                                    // Otherwise the user may choose. A saved choice is looked up
                                    // as dic[MAC][port number], using the 1-based port number as
                                    // in the titles; for example, the page for ComIndex 2 reads
                                    // key 3.
                                    com.CanMappingLanraBex = true;
                                    if (dic != null)
                                    {
                                        Dictionary<int, int> macDic = new Dictionary<int, int>();
                                        if (dic.TryGetValue(obj.MAC, out macDic))
                                        {
                                            int lanrabexValue = 0;
                                            if (macDic.TryGetValue(com.CurrentComInfo.ComIndex + 1, out lanrabexValue))
                                            {
                                                com.SelectedLanraBex = lanrabexValue;
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    });
                }
            }
            else
            {
                // Reached when obj itself is null. No pages are built and false is returned.
                TestHelper.OutputMsg("com list is null");
            }

            return returnResult;
        }

        /// <summary>
        /// Supplies each page's data by index. Index 0 gets the device, indexes below
        /// m_ComPageStartIndex get the first network entry, and later indexes get one port paired
        /// with its sockets. A null device, a negative index or an index past ComList yields null.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            object returnObj = null;

            if (m_CurrentDeviceObject != null && index >= 0)
            {
                if (index == 0)
                {
                    returnObj = m_CurrentDeviceObject;
                }
                else if (index < m_ComPageStartIndex)
                {
                    // The Modbus, CJ Modbus and WiFi pages fall in this range too, so they receive
                    // the same network entry as page 1.
                    if (m_CurrentDeviceObject.NetWorkList != null && m_CurrentDeviceObject.NetWorkList.Length > 0)
                    {
                        returnObj = m_CurrentDeviceObject.NetWorkList[0];
                    }
                }
                else
                {
                    if (m_CurrentDeviceObject.SocketList != null && m_CurrentDeviceObject.ComList != null)
                    {
                        // Converts the page index to a port position; with the start index at 2,
                        // page 3 is ComList[1].
                        index = index - m_ComPageStartIndex;
                        if (m_CurrentDeviceObject.ComList.Length > index)
                        {
                            ComParameters com = m_CurrentDeviceObject.ComList[index];
                            List<SocketParameters> sarr = new List<SocketParameters>();
                            // Sockets belong to a port when their ComIndex matches, so the list is
                            // empty when none match. Null sockets are skipped.
                            foreach (var socket in m_CurrentDeviceObject.SocketList)
                            {
                                if (socket != null)
                                {
                                    if (socket.ComIndex == com.ComIndex)
                                    {
                                        sarr.Add(socket);
                                    }
                                }
                            }
                            returnObj = new KeyValuePair<ComParameters, List<SocketParameters>>(com, sarr);
                        }
                    }
                }
            }

            return returnObj;
        }

        /// <summary>
        /// Completes the wizard through a chain of steps, any of which may end it by calling
        /// action(false). It validates the current page, confirms an over-long name and checks for
        /// port overlap. It then writes the settings and shows the outcome in a dialog before
        /// action receives the write result.
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            // Status view writes nothing and reports success.
            if (m_IsStatusView)
            {
                if (action != null)
                {
                    action(true);
                }
                return;
            }

            if (m_mainControlList.Count > m_wizardCtrl.SelectedIndex)
            {
                // The current page validates its own parameter object, and a rejection stops here
                // with false.
                if (!m_mainControlList[m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(m_wizardCtrl.SelectedIndex)))
                {
                    if (action != null)
                    {
                        action(false);
                    }
                    return;
                }
            }

            if (m_CurrentDeviceObject != null)
            {
                if (m_CurrentDeviceObject.SocketList != null)
                {
                    Action settingAction = null;
                    // Runs the port check, the optional password verification and the device
                    // write. It is invoked only after the name check below.
                    settingAction = new Action(() =>
                    {
                        Dictionary<int, List<int>> comPortListDic = new Dictionary<int, List<int>>();
                        DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)m_CurrentDeviceObject.ModelId);
                        // Sockets per port, from an even split of SocketList across ComList; for
                        // example, 8 sockets and 2 ports give 4.
                        int socketCount = m_CurrentDeviceObject.SocketList.Length / m_CurrentDeviceObject.ComList.Length;
                        // Only the first socket seen for each ComIndex sets that port's range.
                        // Later sockets of the same port are skipped by the ContainsKey test.
                        foreach (var socket in m_CurrentDeviceObject.SocketList)
                        {
                            if (!comPortListDic.ContainsKey(socket.ComIndex))
                            {
                                List<int> portList = new List<int>();
                                bool isHavePort = false;
                                // Each port claims LocalPort through LocalPort + socketCount - 1,
                                // except in TCP server mode, where only LocalPort is claimed. For
                                // example, port 0 at 4001 with 4 sockets claims 4001 to 4004. Port
                                // 1 at 4003 then hits 4003, and the whole write is refused.
                                for (int k = 0; k < socketCount; k++)
                                {
                                    if ((byte)E_WorkMode.TCPServer == socket.WorkMode && 0 < k)//当工作模式为TCP服务器时，端口自动使用C2000端口设置的端口
                                    {
                                        continue;
                                    }
                                    int port = socket.LocalPort + k;
                                    // Only the ranges of ports already accepted are checked, not
                                    // the range being built.
                                    foreach (var ports in comPortListDic.Values)
                                    {
                                        if (ports.Contains(port))
                                        {
                                            isHavePort = true;
                                            break;
                                        }
                                    }

                                    if (isHavePort)
                                    {
                                        break;
                                    }

                                    portList.Add(port);
                                }

                                if (isHavePort)
                                {
                                    // A duplicate shows a message and ends with false before
                                    // anything is written to the device.
                                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseComSettingWindow.C2000PortCannotRepeat", this));
                                    if (action != null)
                                    {
                                        action(false);
                                    }
                                    return;
                                }

                                comPortListDic.Add(socket.ComIndex, portList);
                            }
                        }

                        // Models that need it verify the stored password first, under the shared
                        // API lock that the device search also takes.
                        if (LanraBex.Windows.Common.DeviceModelManager.Singleton.IsVerifyC2000Password((int)m_CurrentDeviceObject.ModelId,m_CurrentDeviceObject.Version))
                        {
                            lock (LanraBex.DeviceAPI.C2000API.s_C2000APILock)
                            {
                                LanraBex.DeviceAPI.C2000API.VerifyC2000Password(m_CurrentDeviceObject.MAC,(int)m_CurrentDeviceObject.VerifyPassword,500);
                            }
                        }

                        // The write is asynchronous, and the rest of this block runs in its result
                        // callback.
                        LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(m_CurrentDeviceObject, (result) =>
                        {
                            //点击确定设置完成  
                            string tipInfo = "";
                            if (result)
                            {
                                tipInfo = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed");

                                // Rebinding runs only after a successful write, and only when the
                                // device was not already mapped to the same virtual port.
                                if (!m_IsMappingSameLanraBex)
                                {
                                    if (m_ComInfoSettingPageList.Count > 0)
                                    {
                                        List<KeyValuePair<int,KeyValuePair<string,int>>> portArgs = new List<KeyValuePair<int, KeyValuePair<string, int>>>();

                                        m_CurrentDeviceObject.MAC.Replace(":", ".");

                                        int comIndex = 0;
                                        List<KeyValuePair<string, int>> serverList = new List<KeyValuePair<string, int>>();
                                        foreach (var com in m_ComInfoSettingPageList)
                                        {
                                            // A page contributes only when a virtual port is
                                            // selected (a value above 0) and the page uses a
                                            // socket. Each entry maps that virtual port to the
                                            // device MAC and the 1-based port number.
                                            if (com.SelectedLanraBex > 0 && com.IsUseSocket)
                                            {
                                                int lanrabex = com.SelectedLanraBex;
                                                comIndex = com.CurrentComInfo.ComIndex + 1;
                                                portArgs.Add(new KeyValuePair<int, KeyValuePair<string, int>>(com.SelectedLanraBex, new KeyValuePair<string, int>(m_CurrentDeviceObject.MAC, comIndex)));
                                                // Work type 1 also queues a server entry of address
                                                // and C2000Port. The address is the first network
                                                // entry's IPAddr when one exists, otherwise the
                                                // device IP.
                                                if (com.SocketWorkType == 1)
                                                {
                                                    string ip = m_CurrentDeviceObject.IP;
                                                    if (m_CurrentDeviceObject.NetWorkList.Length > 0)
                                                    {
                                                        ip = m_CurrentDeviceObject.NetWorkList[0].IPAddr;
                                                    }
                                                    serverList.Add(new KeyValuePair<string, int>(ip, com.C2000Port));
                                                    TestHelper.OutputMsg(string.Format("添加服务器模式的设备，IP：{0} 端口：{1} MAC：{2}", ip, com.C2000Port, m_CurrentDeviceObject.MAC));
                                                }
                                            }
                                        }
                                        if (portArgs.Count > 0)
                                        {
                                            // The server config is sent inside the binding
                                            // callback, so it follows the binding call.
                                            VirtualSerialPortManager.Single.SetC2000BindingVirtualSerialPort(portArgs,
                                                (mappingLanraBexResult) =>
                                            {
                                                TestHelper.OutputMsg(string.Format("绑定[{0}]虚拟串口，数量：{1}，结果：{2}", m_CurrentDeviceObject.MAC, portArgs.Count, mappingLanraBexResult));
                                                if (serverList.Count > 0)
                                                {
                                                    VirtualSerialPortManager.Single.SetC2000ServerConfig(serverList);
                                                }
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                tipInfo = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed");
                            }
                            // The result dialog is shown without waiting for the binding. Action
                            // receives the write result when the dialog closes.
                            UiMessageBox.ShowDialog(tipInfo, (result1) =>
                            {
                                if (action != null)
                                {
                                    action(result);
                                }

                            });

                        });
                    });

                    // The name limit is measured in GBK bytes, where a common Chinese character
                    // takes two bytes. So 11 such characters give 22 bytes and trigger the prompt.
                    System.Text.Encoding gb2312Encoding = System.Text.Encoding.GetEncoding("GBK");
                    byte[] nameByte = gb2312Encoding.GetBytes(m_CurrentDeviceObject.Name);

                    if (nameByte != null)
                    {
                        if (nameByte.Length > 20)
                        {
                            // Over 20 bytes, the user is asked to confirm. OK continues with
                            // settingAction, and any other choice ends with false.
                            UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NameLengthTip"), WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), LanraBex.Windows.UiMessageButtons.OKCancel, (dialogResult) =>
                            {
                                if (dialogResult == DialogResult.OK)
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
                            // Names within the limit go straight to the settings step.
                            settingAction();
                        }
                    }
                    else
                    {
                        settingAction();
                    }
                }
            }
        }
    }
}

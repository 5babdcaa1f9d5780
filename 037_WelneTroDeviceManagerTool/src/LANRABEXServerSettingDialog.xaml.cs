/*
 * A popup dialog that reads and writes a server's data forwarding, parameter sync, virtual serial
 * port mapping and two listening ports through a LanraBexServerTcpCommunication. On construction,
 * Init chains asynchronous requests. Each reply's callback stores one value into a dependency
 * property and then starts the next request, so the dialog fills in stage by stage. OK checks the
 * entered values and uses netstat to see that no other process holds either port. It then sends
 * the settings one request at a time and stops at the first failure. The dependency properties are
 * the state shared between the controls and the request helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Message;
using LanraBex.MessageID;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// LANRABEXServerSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LANRABEXServerSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// These are dependency properties so the controls can track them. Their defaults show
        /// until Init's replies replace them: forwarding and sync on, mapping off, no COM port
        /// selected, and ports 8000 and 9786.
        /// </summary>
        public static readonly DependencyProperty LanraBexDataForwardingEnabledProperty = DependencyProperty.Register("LanraBexDataForwardingEnabled", typeof(bool), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ParamSyncEnabledProperty = DependencyProperty.Register("ParamSyncEnabled", typeof(bool), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(true));
        public static readonly DependencyProperty MappingSameLanraBexProperty = DependencyProperty.Register("MappingSameLanraBex", typeof(bool), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(false));
        /// <summary>
        /// Each item's key is the port number and its value is the display text, so port 3 becomes
        /// (3, "COM3").
        /// </summary>
        public static readonly DependencyProperty ComListProperty = DependencyProperty.Register("ComList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(null));
        /// <summary>
        /// A value of 0 means no port is selected yet, and Init relies on that while filling the
        /// list.
        /// </summary>
        public static readonly DependencyProperty SelectedComProperty = DependencyProperty.Register("SelectedCom", typeof(int), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty C2000ConnectPortProperty = DependencyProperty.Register("C2000ConnectPort", typeof(int), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(8000));
        public static readonly DependencyProperty ToolConnectPortProperty = DependencyProperty.Register("ToolConnectPort", typeof(int), typeof(LANRABEXServerSettingDialog), new UIPropertyMetadata(9786));
        public bool LanraBexDataForwardingEnabled
        {
            get { return (bool)GetValue(LanraBexDataForwardingEnabledProperty); }
            set { SetValue(LanraBexDataForwardingEnabledProperty, value); }
        }

        public bool ParamSyncEnabled
        {
            get { return (bool)GetValue(ParamSyncEnabledProperty); }
            set { SetValue(ParamSyncEnabledProperty, value); }
        }

        public bool MappingSameLanraBex
        {
            get { return (bool)GetValue(MappingSameLanraBexProperty); }
            set { SetValue(MappingSameLanraBexProperty, value); }
        }

        public ObservableCollection<KeyValuePair<int, string>> ComList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(ComListProperty); }
            set { SetValue(ComListProperty, value); }
        }

        public int SelectedCom
        {
            get { return (int)GetValue(SelectedComProperty); }
            set { SetValue(SelectedComProperty, value); }
        }

        public int C2000ConnectPort
        {
            get { return (int)GetValue(C2000ConnectPortProperty); }
            set { SetValue(C2000ConnectPortProperty, value); }
        }

        public int ToolConnectPort
        {
            get { return (int)GetValue(ToolConnectPortProperty); }
            set { SetValue(ToolConnectPortProperty, value); }
        }

        /// <summary>
        /// This may be null; every request helper checks it before sending.
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;
        /// <summary>
        /// Init only starts the requests, so the bound values arrive after the constructor has
        /// returned.
        /// </summary>
        public LANRABEXServerSettingDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
            m_Communication = communication;
            Init();
        }

        void Init()
        {
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.LANRABEXServerSetting");
            this.Width = 550;
            this.Height = 450;

            // The order is forwarding status, sync flag, port list, port binding, C2000 port, then
            // tool port. Each request starts only inside the previous reply.
            // GetAllVirtualSerialPort does not call back when the communication is null, so the
            // stages after the sync flag never run and their defaults stay.
            DataForwardManager.Singleton.GetDataForwardStatus(m_Communication, (forwardStatus) =>
            {
                // Convert.ToBoolean makes any non-zero numeric status count as enabled.
                LanraBexDataForwardingEnabled = Convert.ToBoolean(forwardStatus);
                GetIsOpenSynchronous((isOpenSynchronous) =>
                {
                    ParamSyncEnabled = isOpenSynchronous;
                    GetAllVirtualSerialPort((portList) =>
                    {
                        // The list is built in full and assigned once. For example, ports 3 and 5
                        // give "COM3" and "COM5", and if SelectedCom was 0, port 3 is selected.
                        ObservableCollection<KeyValuePair<int, string>> comList = new ObservableCollection<KeyValuePair<int, string>>();
                        foreach (var port in portList)
                        {                            
                            KeyValuePair<int, string> item = new KeyValuePair<int, string>(port, "COM" + port.ToString());
                            comList.Add(item);

                            // Until the server reports a bound port, the first listed port is
                            // selected by default. A later non-zero lanrabex from
                            // GetC2000BindingVirtualSerialPort replaces it.
                            if (SelectedCom == 0)
                            {
                                SelectedCom = port;
                            }
                        }
                        ComList = comList;

                        GetC2000BindingVirtualSerialPort((isMapping, lanrabex, result) =>
                        {
                            MappingSameLanraBex = isMapping;
                            // A lanrabex of 0 means no bound port was reported, either because of an
                            // error or a short reply, so the default selection is kept.
                            if (lanrabex != 0)
                            {
                                SelectedCom = lanrabex;
                            }

                            GetListenC2000Port((listenC2000Port) =>
                            {
                                C2000ConnectPort = listenC2000Port;
                                GetListenWorkstationPort((workstationPort) =>
                                {
                                    ToolConnectPort = workstationPort;
                                });
                            });
                        });
                    });
                });                
            });
        }

        #region 虚拟串口驱动操作
        /// <summary>
        /// Installing the driver is two requests. InitDriver is sent only from inside a successful
        /// InstallDriver reply, so a failed install never starts the init.
        /// </summary>
        private void btnInstallDrive_Click(object sender, RoutedEventArgs e)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.InstallDriver);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        msg = new LanraBexMessageBag(LanraBexMsgID.InitDriver);
                        m_Communication.SendMessageBag(msg, (comm1, rndMsg1, sndMsg1) =>
                        {
                            if (rndMsg1.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                            {
                                // The install reply's Reset bit is checked before the init
                                // reply's. If both bits are set, only the install reset message
                                // shows. If neither is set, the plain success message shows.
                                if ((rndMsg.Head.StatusID & (int)InstallDriverResult.Reset) != 0)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.InstallDriverSuccessReset", this));
                                }
                                else if ((rndMsg1.Head.StatusID & (int)InitDriverResult.Reset) != 0)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.InitDriverSuccessReset", this));
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.InstallDriverSuccess", this));
                                }
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.InitDriverFailReason", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                            }
                        }, 100000);
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.InstallDriverFailReason", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                    }                    
                }, 100000);
            }
            else
            {
                // With no communication object, nothing is sent and the user sees the connection
                // failure message.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed", this));
            }
        }

        /// <summary>
        /// This sends a single UnloadingDriver request and shows the result from its reply.
        /// </summary>
        private void btnUnInstallDrive_Click(object sender, RoutedEventArgs e)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.UnloadingDriver);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        // There is no else here. When the Reset bit is set, the reset message
                        // shows and the plain success message follows it.
                        if ((rndMsg.Head.StatusID & (int)UnloadDriverResult.Reset) != 0)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.UnloadingDriverSuccessReset", this));
                        }
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.UnloadingDriverSuccess", this));
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.UnloadingDriverFailReason", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                    }                   
                }, 100000);
            }
            else
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed", this));
            }
        }
        #endregion        

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Each check returns at its first problem, so the user sees one message per click. The
        /// order is: C2000 text, mapping selection, C2000 range, tool text, tool range.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The raw text box is checked because an int property cannot hold an empty value.
            if (string.IsNullOrWhiteSpace(txtC2000Port.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenC2000ConnectPortCannotEmpty"));
                return;
            }

            // When mapping is on, the combo box must have a selection. When mapping is off, an
            // empty combo box is accepted.
            if (MappingSameLanraBex && cmbMappingLanraBex.SelectedIndex < 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SelectMappingLanraBexTip"));
                return;
            }

            // Valid TCP ports are 1 to 65535. For example, 0 and 70000 are both rejected here.
            if (C2000ConnectPort < 1 || C2000ConnectPort > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenC2000ConnectPortError"));
                return;
            }

            if (string.IsNullOrWhiteSpace(txtToolPort.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ToolConnectPortCannotEmpty"));
                return;
            }

            if (ToolConnectPort < 1 || ToolConnectPort > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ToolConnectPortError"));
                return;
            }

            bool isUsedC2000Port = false; //C2000端口是否被占用
            bool isUsedWorkstationPort = false; //工具端口是否被占用
            // CheckListenPort only sets these flags to true. If it fails partway, they stay false
            // and the save goes ahead.
            CheckListenPort(ref isUsedC2000Port, ref isUsedWorkstationPort);
            
            // When both ports are taken, only the C2000 port message shows.
            if (isUsedC2000Port)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.C2000ConnectPortUsed"));
                return;
            }
            else if (isUsedWorkstationPort)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ToolConnectPortUsed"));
                return;
            }

            // The save steps run in this order: forwarding, sync, mapping, C2000 port, tool port.
            // Each step runs only after the previous one succeeds. A failure shows that step's
            // message and stops, and nothing here undoes the steps that already succeeded.
            DataForwardManager.Singleton.StartOrStopDataForward(m_Communication, Convert.ToInt32(LanraBexDataForwardingEnabled), (errorCode) =>
            {
                if (errorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                {
                    SetIsOpenSynchronous((setSyncParamResult) =>
                    {
                        if (setSyncParamResult)
                        {
                            SetMappingLanraBex((setMappingLanraBexResult) =>
                            {
                                if (setMappingLanraBexResult)
                                {
                                    SetListenC2000Port((setListenC2000PortResult) =>
                                    {
                                        if (setListenC2000PortResult)
                                        {
                                            SetListenWorkstationPort((setListenWorkstationPortResult) =>
                                            {
                                                if (setListenWorkstationPortResult)
                                                {
                                                    // The tool port is passed to SaveServerConfig only
                                                    // after all five server requests have succeeded.
                                                    LanraBex.Message.ServerCommunicationManager.Singleton.SaveServerConfig(ToolConnectPort);
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed"), (dialogResult) =>
                                                    {
                                                        // The dialog closes with OK only after the user
                                                        // dismisses the success message.
                                                        this.DialogResult = DialogResult.OK;
                                                    });
                                                }
                                                else
                                                {
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetToolConnectPortFailed"));
                                                }
                                            });
                                        }
                                        else
                                        {
                                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetListenC2000ConnectPortFailed"));
                                        }
                                    });
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetC2000PortMappingFailed"));
                                }
                            });
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetParamSyncEnabledFailed"));
                        }
                    });
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetLanraBexDataForwardingFailed"));
                }
            });
        }

        /// <summary>
        /// This runs netstat -ano through a hidden cmd.exe and scans the TCP LISTENING rows for
        /// either port. A port counts as used only when its owning process is not named as in the
        /// comparisons below.
        /// </summary>
        void CheckListenPort(ref bool c2000PortIsUsed, ref bool workstationPortIsUsed)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            try
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Writing "exit" ends cmd, which lets ReadToEnd return instead of waiting for more
                // output.
                p.StandardInput.WriteLine("netstat -ano");
                p.StandardInput.WriteLine("exit");
                String strRst = p.StandardOutput.ReadToEnd();
                if (!String.IsNullOrWhiteSpace(strRst))
                {
                    // Splitting on '\n' leaves a trailing '\r' on each row. The Trim calls on the
                    // columns remove it.
                    var arr = strRst.Split('\n');
                    foreach (var row in arr)
                    {
                        try
                        {
                            string[] cols = row.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (cols.Length > 4 && cols[0].ToLower().Trim() == "tcp" && cols[3].ToLower().Trim() == "listening")
                            {
                                // Putting the colon in the suffix means port 80 does not match
                                // ":8080". An IPv6 local address such as "[::]:8000" still matches
                                // ":8000".
                                if (cols[1].Trim().EndsWith(":" + C2000ConnectPort.ToString()))
                                {
                                    int pid = 0;
                                    if (int.TryParse(cols[4].Trim(), out pid))
                                    {
                                        // The process is looked up by the PID from the row. If
                                        // that process has already exited, the lookup throws, and
                                        // the per-row catch skips the row.
                                        Process listenProcess = Process.GetProcessById(pid);
                                        if (listenProcess != null)
                                        {
                                            if (listenProcess.ProcessName.ToLower() != "c2000service" && listenProcess.ProcessName.ToLower() != "c2000service.exe")
                                            {
                                                c2000PortIsUsed = true;
                                            }
                                        }
                                    }
                                }
                                
                                // This check runs even when the same row matched the C2000 port,
                                // so two equal ports would set both flags from one row.
                                if (cols[1].Trim().EndsWith(":" + ToolConnectPort.ToString()))
                                {
                                    int pid = 0;
                                    if (int.TryParse(cols[4].Trim(), out pid))
                                    {
                                        Process listenProcess = Process.GetProcessById(pid);
                                        if (listenProcess != null)
                                        {
                                            if (listenProcess.ProcessName.ToLower() != "c2000service" && listenProcess.ProcessName.ToLower() != "c2000service.exe")
                                            {
                                                workstationPortIsUsed = true;
                                            }
                                        }
                                    }
                                }

                                // The scan stops at the first row that sets either flag. btnOK
                                // reports only one of the two anyway.
                                if (c2000PortIsUsed || workstationPortIsUsed)
                                {
                                    break;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }                
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs on every path, including when Start or the read throws, so the process
                // object is always released.
                p.Close();
            }
        }

        #region 命令请求
        //获取所有虚拟串口
        void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            // The reply's MessageData is enumerated as port-to-value pairs, and entries whose
            // value is 255 are skipped. On an error reply, an empty list is still passed on. With
            // no communication, the callback is never called.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortInfo);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    // A reply listing ports 3→0, 4→255 and 5→1 produces the list [3, 5].
                    var portList = new List<int>();
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        foreach (KeyValuePair<int, int> info in rndMsg.MessageData)
                        {
                            if (info.Value != 255)
                            {
                                portList.Add(info.Key);
                            }
                        }
                    }
                    if (action != null)
                    {
                        action(portList);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// The reply must carry at least three items: a mapping flag, a port number and a
        /// dictionary. With fewer items, or an error, the callback gets false, 0 and an empty
        /// dictionary. With no communication, the callback is never called.
        /// </summary>
        void GetC2000BindingVirtualSerialPort(Action<bool, int, Dictionary<string, Dictionary<int, int>>> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortAndC2000PortBinding);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    Dictionary<string, Dictionary<int, int>> result = new Dictionary<string, Dictionary<int, int>>();
                    bool IsMapping = false;
                    int lanrabex = 0;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        if (rndMsg.MessageData.Count > 2)
                        {
                            if ((int)rndMsg.MessageData[0] == 0)
                            {
                                IsMapping = false;
                            }
                            else
                            {
                                IsMapping = true;                            
                            }
                            lanrabex = (int)rndMsg.MessageData[1];
                            // If the third item is not that dictionary type, the "as" cast makes
                            // the result null. Init ignores this argument.
                            result = rndMsg.MessageData[2] as Dictionary<string, Dictionary<int, int>>;
                        }
                    }
                    if (action != null)
                    {
                        action(IsMapping, lanrabex, result);
                    }
                }, 100000);
            }
        }

        //设置虚拟串口映射
        void SetMappingLanraBex(Action<bool> action)
        {
            // The request carries two values, the mapping flag as 1 or 0 and then SelectedCom.
            // SelectedCom is sent even when mapping is off.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.ReBindingSerialPortAndC2000Port);
                msg.MessageData.Add(MappingSameLanraBex ? 1 : 0);
                msg.MessageData.Add(SelectedCom);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    bool result = false;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        result = true;
                    }
                    if (action != null)
                    {
                        action(result);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }

        /// <summary>
        /// 获取是否开启数据同步
        /// </summary>
        /// <param name="action"></param>
        void GetIsOpenSynchronous(Action<bool> action)
        {
            // Any non-zero first item means sync is on. An error reply, an empty reply or no
            // communication all give false.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.GetIsOpenSynchronous);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    bool result = false;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS && rndMsg.MessageData.Count > 0)
                    {
                        result = ((int)rndMsg.MessageData[0] == 0) ? false : true;
                    }
                    if (action != null)
                    {
                        action(result);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }

        /// <summary>
        /// 开启数据同步
        /// </summary>
        /// <param name="action"></param>
        void SetIsOpenSynchronous(Action<bool> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.SetIsOpenSynchronous);
                // The flag goes to the server as 1 or 0.
                msg.MessageData.Add(Convert.ToInt32(ParamSyncEnabled));
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    bool result = false;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        result = true;
                    }
                    if (action != null)
                    {
                        action(result);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }

        //获取监听C2000连接端口
        void GetListenC2000Port(Action<int> action)
        {
            // The fallback 8000 equals the C2000ConnectPort default, so an error or empty reply
            // leaves the displayed port unchanged.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.GetC2000ListenningPort);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    int port = 8000;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        if (rndMsg.MessageData.Count > 0)
                        {
                            port = (int)rndMsg.MessageData[0];
                        }
                    }
                    if (action != null)
                    {
                        action(port);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(8000);
                }
            }
        }

        //获取监听工具连接端口
        void GetListenWorkstationPort(Action<int> action)
        {
            // The fallback 9786 equals the ToolConnectPort default, so an error or empty reply
            // leaves the displayed port unchanged.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.GetClientListenningPort);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    int port = 9786;
                    if (rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS)
                    {
                        if (rndMsg.MessageData.Count > 0)
                        {
                            port = (int)rndMsg.MessageData[0];
                        }
                    }
                    if (action != null)
                    {
                        action(port);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(9786);
                }
            }
        }

        //设置监听C2000连接端口
        void SetListenC2000Port(Action<bool> action)
        {
            // This sends the C2000 port that btnOK has already checked against 1 to 65535. Success
            // depends only on the reply's error code.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.SetC2000ListenningPort);
                msg.MessageData.Add(C2000ConnectPort);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }

        //设置监听工具连接端口
        void SetListenWorkstationPort(Action<bool> action)
        {
            // This sends the tool port that btnOK has already checked against 1 to 65535. Success
            // depends only on the reply's error code.
            if (m_Communication != null)
            {
                LanraBexMessageBag msg = new LanraBexMessageBag(LanraBexMsgID.SetClientListenningPort);
                msg.MessageData.Add(ToolConnectPort);
                m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode == ResponseResult.RESPONSERESULT_SUCCESS);
                    }
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    // Returning false here makes btnOK show the tool port failure message instead
                    // of stopping silently.
                    action(false);
                }
            }
        }
        #endregion
    }
}

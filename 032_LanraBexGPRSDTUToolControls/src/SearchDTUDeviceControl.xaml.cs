/*
 * Finds GPRS DTU devices and sends commands to them, either through a server or through a local
 * serial port. The cbServerSearch checkbox picks the path for searching and for every right-click
 * menu action except upgrade. Found devices go into m_SearchDeviceInfoList, which is bound to the
 * grid. Serial settings live in dependency properties that Init fills and GetComList keeps
 * current, and GetDTUSerialPortClient turns them into an opened client. The server path connects
 * with ConnectTo and runs UI work through the Dispatcher. Whoever is done with a connection or
 * port closes or disposes it from a completion callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using System.IO.Ports;
using System.Collections.ObjectModel;
using WelneTro.Utility.MultiLanguage;
using WelneTro;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.Processing;
using System.Windows.Media.Animation;
using LanraBex.GPRSDTUService;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// SearchDTUDeviceControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchDTUDeviceControl : UserControl
    {
        #region 属性设置

        /// <summary>
        ///  串口集合
        /// </summary>
        public ObservableCollection<string> ComList
        {
            // ComList has no default collection (metadata null), so the constructor assigns an
            // empty one before Init. Otherwise GetComList would call Add on null whenever ports
            // exist.
            get { return (ObservableCollection<string>)GetValue(ComListProperty); }
            set { SetValue(ComListProperty, value); }
        }

        /// <summary>
        /// 选中的串口
        /// </summary>
        public string SelectedCom
        {
            // Defaults to an empty string. GetComList keeps the current value only while that port
            // name is still in the rebuilt list, and GetDTUSerialPortClient refuses to open a port
            // while it is blank.
            get { return (string)GetValue(SelectedComProperty); }
            set { SetValue(SelectedComProperty, value); }
        }

        /// <summary>
        /// 波特率集合
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> BaudrateList
        {
            // Each pair's int key is the value stored in SelectedBaudrate, and the string is what
            // the list shows. The other three option lists use the same key/text layout.
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        /// <summary>
        /// 选中的波特率
        /// </summary>
        public int SelectedBaudrate
        {
            // The metadata default is 9600, but Init sets 19200 right after building the list, so
            // the control starts at 19200.
            get { return (int)GetValue(SelectedBaudrateProperty); }
            set { SetValue(SelectedBaudrateProperty, value); }
        }

        /// <summary>
        /// 数据位集合
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> DataBitList
        {
            // Filled by Init with 6, 7 and 8.
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(DataBitListProperty); }
            set { SetValue(DataBitListProperty, value); }
        }

        /// <summary>
        /// 选中的数据位
        /// </summary>
        public int SelectedDataBit
        {
            // Defaults to 8 in metadata, and Init sets 8 again, so the starting value is 8 either
            // way.
            get { return (int)GetValue(SelectedDataBitProperty); }
            set { SetValue(SelectedDataBitProperty, value); }
        }

        /// <summary>
        /// 停止位集合
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> StopBitList
        {
            // Holds 1 and 2 only, so SelectedStopBit cast to System.IO.Ports.StopBits gives One or
            // Two.
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(StopBitListProperty); }
            set { SetValue(StopBitListProperty, value); }
        }

        /// <summary>
        /// 选中的停止位
        /// </summary>
        public int SelectedStopBit
        {
            // Copied into the DTU client as an int and cast to StopBits in SearchSerialPortDevice;
            // the value 1 becomes StopBits.One.
            get { return (int)GetValue(SelectedStopBitProperty); }
            set { SetValue(SelectedStopBitProperty, value); }
        }

        /// <summary>
        /// 校验位集合
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> ParityList
        {
            // Keys 0 to 4 match the System.IO.Ports.Parity values None, Odd, Even, Mark and Space,
            // and the display texts are localized strings.
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        /// <summary>
        /// 选中的校验位
        /// </summary>
        public int SelectedParity
        {
            // Cast straight to Parity in SearchSerialPortDevice, so 2 means Parity.Even; the DTU
            // client receives the raw int in its Pairty property.
            get { return (int)GetValue(SelectedParityProperty); }
            set { SetValue(SelectedParityProperty, value); }
        }

        /// <summary>
        /// 搜索到的设备集合
        /// </summary>
        ObservableCollection<GPRSDTUDeviceInfo> m_SearchDeviceInfoList = new ObservableCollection<GPRSDTUDeviceInfo>();

        /// <summary>
        /// 串口集合
        /// </summary>
        public static readonly DependencyProperty ComListProperty =
             DependencyProperty.Register("ComList", typeof(ObservableCollection<string>), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(null));

        /// <summary>
        /// 默认选中串口
        /// </summary>
        public static readonly DependencyProperty SelectedComProperty =
             DependencyProperty.Register("SelectedCom", typeof(string), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(""));

        /// <summary>
        /// 波特率集合
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty =
               DependencyProperty.Register("BaudrateList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中的波特率
        /// </summary>
        public static readonly DependencyProperty SelectedBaudrateProperty =
               DependencyProperty.Register("SelectedBaudrate", typeof(int), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(9600));

        /// <summary>
        /// 数据位集合
        /// </summary>
        public static readonly DependencyProperty DataBitListProperty =
            DependencyProperty.Register("DataBitList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中的数据位
        /// </summary>
        public static readonly DependencyProperty SelectedDataBitProperty =
            DependencyProperty.Register("SelectedDataBit", typeof(int), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(8));

        /// <summary>
        /// 停止位集合
        /// </summary>
        public static readonly DependencyProperty StopBitListProperty =
             DependencyProperty.Register("StopBitList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中的停止位
        /// </summary>
        public static readonly DependencyProperty SelectedStopBitProperty =
                DependencyProperty.Register("SelectedStopBit", typeof(int), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(1));

        /// <summary>
        /// 校验位集合
        /// </summary>
        public static readonly DependencyProperty ParityListProperty =
             DependencyProperty.Register("ParityList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中的校验位
        /// </summary>
        public static readonly DependencyProperty SelectedParityProperty =
              DependencyProperty.Register("SelectedParity", typeof(int), typeof(SearchDTUDeviceControl), new UIPropertyMetadata(0));
        #endregion

        #region 方法

        /// <summary>
        /// 构造函数
        /// </summary>
        public SearchDTUDeviceControl()
        {
            // Must run first, because dgvSearchDeviceInfo and the other named elements exist only
            // after the XAML is loaded.
            InitializeComponent();
            // Binding the grid to the observable collection lets every later Add or Clear in a
            // search show up in the grid without refreshing it by hand.
            dgvSearchDeviceInfo.ItemsSource = m_SearchDeviceInfoList;            
            // Must come before Init, because Init calls GetComList, which adds port names to this
            // collection without checking it for null.
            ComList = new ObservableCollection<string>();
            Init();
            // A menu is built afresh on every right-click, so its items always follow the current
            // checkbox state and selection count.
            dgvSearchDeviceInfo.PreviewMouseRightButtonDown += dgvSearchDeviceInfo_PreviewMouseRightButtonDown;
        }

        /// <summary>
        /// 鼠标右键单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSearchDeviceInfo_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Uses the selection as it stands when the event is raised. With nothing selected no
            // menu is built and the click passes on unchanged.
            if (dgvSearchDeviceInfo.SelectedItems.Count > 0)
            {
                // The menu is created here and opened directly at the end instead of being set as
                // the grid's ContextMenu, so each right-click shows only the items chosen below.
                ContextMenu menu = new ContextMenu();
                MenuItem item = new MenuItem();
                item.Header = "设置";
                // "设置" is the only serial action that passes the five port settings on to the
                // command. The other serial actions pass null instead.
                item.Click += (obj, args) =>
                {
                    // The same command object serves both paths: Execute with a server handler, or
                    // SerialExec with an opened serial client. Each path hands over a callback
                    // that releases the connection.
                    ICommand command = new ParameterCommand();

                    if (cbServerSearch.IsChecked.Value)
                    {
                        // Settings are read on every click, so a changed server address or port
                        // takes effect without rebuilding the control.
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        // The lambda receives the connected handler or null. A connection that
                        // failed or is not open gets closed at once instead of being used.
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                // The command reads dgvSearchDeviceInfo.SelectedItems, so the call
                                // is queued on the control's Dispatcher rather than run inside the
                                // connect callback.
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        // The connection is closed only when the command reports
                                        // completion, so it stays open for as long as the command
                                        // needs it.
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));
                            }
                            else
                            {
                                // Closing here also covers the case where tempHandler came back
                                // null or closed, so no failed attempt leaves a connection behind.
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                    }
                    else
                    {
                        // Returns null after showing its own message when no port is chosen or
                        // Open fails, so this branch only needs the null check.
                        DTUSerialPortClient client = GetDTUSerialPortClient();
                        if (client != null)
                        {
                            // The command receives these settings by position: port name, baud
                            // rate, data bits, stop bits, then parity. Changing the order here
                            // changes their meaning on the receiving side.
                            List<object> otherParam = new List<object>();
                            otherParam.Add(SelectedCom);
                            otherParam.Add(SelectedBaudrate);
                            otherParam.Add(SelectedDataBit);
                            otherParam.Add(SelectedStopBit);
                            otherParam.Add(SelectedParity);

                            // SerialExec owns the client from here on; it is disposed in the
                            // completion callback, not when this handler returns.
                            command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, otherParam, () =>
                            {
                                client.Dispose();
                            });
                        }
                    }
                };
                MenuItem itemMapping = new MenuItem();
                itemMapping.Header = "映射";
                itemMapping.Click += (obj, args) =>
                {
                    ICommand command = new MappingCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                    }
                };
                // From here on the handlers use an early return after the server branch instead of
                // else. Without that return the serial branch would also run and open the port.
                MenuItem itemAT = new MenuItem();
                itemAT.Header = "发送AT指令";
                itemAT.Click += (obj, args) =>
                {
                    ICommand command = new ATCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Stops the serial branch from also running after the server request has
                        // been started.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        // Passes null as the extra parameter list, unlike the "设置" handler, so
                        // this command works only from the selection and the client.
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemTiming = new MenuItem();
                itemTiming.Header = "设置时间";
                // Follows the same two-path pattern as the AT handler, with DateTimeCommand as the
                // command.
                itemTiming.Click += (obj, args) =>
                {
                    ICommand command = new DateTimeCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Without this return, both a server request and a serial port session
                        // would start for one click.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemReset = new MenuItem();
                itemReset.Header = "恢复出厂设置";
                // Same pattern with RestoreCommand. The menu offers it only when exactly one row
                // is selected.
                itemReset.Click += (obj, args) =>
                {
                    ICommand command = new RestoreCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Keeps the serial branch from also running.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemRestart = new MenuItem();
                itemRestart.Header = "复位";
                // Same pattern with ResetCommand.
                itemRestart.Click += (obj, args) =>
                {
                    ICommand command = new ResetCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Keeps the serial branch from also running.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemReadStatus = new MenuItem();
                itemReadStatus.Header = "查询状态";
                // Same pattern with QueryStatusCommand.
                itemReadStatus.Click += (obj, args) =>
                {
                    ICommand command = new QueryStatusCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Keeps the serial branch from also running.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemSMS = new MenuItem();
                itemSMS.Header = "发送短信";
                // The SMS and log handlers work on one device and open a dialog instead of running
                // an ICommand.
                itemSMS.Click += (obj, args) =>
                {
                    // Only the first selected row is used. The menu adds this item only when
                    // exactly one row is selected.
                    if (dgvSearchDeviceInfo.SelectedItems.Count > 0)
                    {
                        // The as-cast yields null for a selected row that is not a
                        // GPRSDTUDeviceInfo, and the handler then stops without opening anything.
                        GPRSDTUDeviceInfo item1 = dgvSearchDeviceInfo.SelectedItems[0] as GPRSDTUDeviceInfo;
                        if (item1 == null)
                        {
                            return;
                        }
                        if (cbServerSearch.IsChecked.Value)
                        {
                            SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                            WSProtocolHandler handler = new WSProtocolHandler();
                            handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                            {
                                if (tempHandler != null && tempHandler.Communicator.IsOpen)
                                {
                                    // The dialog is a UI element, so it is created on the
                                    // Dispatcher thread rather than inside the connect callback.
                                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                                    {
                                        DTUSendSMSDialog dialog = new DTUSendSMSDialog(item1, tempHandler);
                                        // The close callback is what ends the server connection,
                                        // so the connection lives exactly as long as the dialog.
                                        dialog.ShowDialog((obj1, args1) =>
                                        {
                                            handler.ServerManager.CloseMainConnection();
                                        });
                                    }));                                        
                                }
                                else
                                {
                                    handler.ServerManager.CloseMainConnection();
                                }
                            });
                        }
                        else
                        {
                            // Builds the client the same way as GetDTUSerialPortClient, copying
                            // the five selected port settings, but without the blank-port check.
                            DTUSerialPortClient client = new DTUSerialPortClient();
                            client.Com = SelectedCom;
                            client.Baudrate = SelectedBaudrate;
                            client.DataBit = SelectedDataBit;
                            client.StopBit = SelectedStopBit;
                            client.Pairty = SelectedParity;
                            // On a failed Open the client is disposed before the message is shown.
                            // On success it stays open until the dialog's close callback disposes
                            // it.
                            if (!client.Open())
                            {
                                client.Dispose();
                                UiMessageBox.ShowDialog("打开串口失败!");
                                return;
                            }
                            DTUSendSMSDialog dialog = new DTUSendSMSDialog(item1, client);
                            // The dialog borrows the open client, and disposal happens only once,
                            // in the close callback.
                            dialog.ShowDialog((obj1, args1) =>
                            {
                                client.Dispose();
                            });
                        }
                    }
                };
                MenuItem itemLog = new MenuItem();
                itemLog.Header = "查询日志";
                // Mirrors the SMS handler, opening GPRSDTULogDialog for the first selected device
                // over either a server connection or a freshly opened serial client.
                itemLog.Click += (obj, args) =>
                {                        
                    if (dgvSearchDeviceInfo.SelectedItems.Count > 0)
                    {
                        // Rows that are not GPRSDTUDeviceInfo make the handler return before
                        // anything is connected.
                        GPRSDTUDeviceInfo item1 = dgvSearchDeviceInfo.SelectedItems[0] as GPRSDTUDeviceInfo;
                        if (item1 == null)
                        {
                            return;
                        }
                        if (cbServerSearch.IsChecked.Value)
                        {
                            SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                            WSProtocolHandler handler = new WSProtocolHandler();
                            handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                            {
                                if (tempHandler != null && tempHandler.Communicator.IsOpen)
                                {
                                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                                    {
                                        // Created on the UI thread. The connection is closed when
                                        // the dialog reports it is closed.
                                        GPRSDTULogDialog dialog = new GPRSDTULogDialog(item1, tempHandler);
                                        dialog.ShowDialog((obj1, args1) =>
                                        {
                                            handler.ServerManager.CloseMainConnection();
                                        });
                                    }));                                        
                                }
                                else
                                {
                                    handler.ServerManager.CloseMainConnection();
                                }
                            });
                        }
                        else
                        {
                            DTUSerialPortClient client = new DTUSerialPortClient();
                            client.Com = SelectedCom;
                            client.Baudrate = SelectedBaudrate;
                            client.DataBit = SelectedDataBit;
                            client.StopBit = SelectedStopBit;
                            client.Pairty = SelectedParity;
                            // A port that fails to open is disposed immediately, so no half-open
                            // client is handed to the dialog.
                            if (!client.Open())
                            {
                                client.Dispose();
                                UiMessageBox.ShowDialog("打开串口失败!");
                                return;
                            }
                            GPRSDTULogDialog dialog = new GPRSDTULogDialog(item1, client);
                            dialog.ShowDialog((obj1, args1) =>
                            {
                                // Releases the serial port once the log dialog has finished with
                                // it.
                                client.Dispose();
                            });
                        }
                    }
                };

                MenuItem itemClearPassword = new MenuItem();
                itemClearPassword.Header = "清除密码";
                // Same two-path pattern with ClearPasswordCommand.
                itemClearPassword.Click += (obj, args) =>
                {
                    ICommand command = new ClearPasswordCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                                {
                                    command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                    {
                                        handler.ServerManager.CloseMainConnection();
                                    });
                                }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Keeps the serial branch from also running.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemSetPassword = new MenuItem();
                itemSetPassword.Header = "设置密码";
                // Same two-path pattern with PasswordCommand.
                itemSetPassword.Click += (obj, args) =>
                {
                    ICommand command = new PasswordCommand();
                    if (cbServerSearch.IsChecked.Value)
                    {
                        SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                        WSProtocolHandler handler = new WSProtocolHandler();
                        handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                        {
                            if (tempHandler != null && tempHandler.Communicator.IsOpen)
                            {
                                this.Dispatcher.BeginInvoke((System.Action)(() =>
                            {
                                command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                {
                                    handler.ServerManager.CloseMainConnection();
                                });
                            }));                                    
                            }
                            else
                            {
                                handler.ServerManager.CloseMainConnection();
                            }
                        });
                        // Keeps the serial branch from also running.
                        return;
                    }
                    DTUSerialPortClient client = GetDTUSerialPortClient();
                    if (client != null)
                    {
                        command.SerialExec(dgvSearchDeviceInfo.SelectedItems, client, null, () =>
                        {
                            client.Dispose();
                        });
                    }
                };
                MenuItem itemUpgrade = new MenuItem();
                itemUpgrade.Header = "升级";
                // Upgrade always goes through the server, whatever the checkbox says, using the
                // configured server address and port.
                itemUpgrade.Click += (obj, args) =>
                {
                    ICommand command = new UpgradeCommand();
                    SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                    WSProtocolHandler handler = new WSProtocolHandler();
                    handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                    {
                        // When the connection fails the handler only closes it and gives no
                        // message.
                        if (tempHandler != null && tempHandler.Communicator.IsOpen)
                        {
                            this.Dispatcher.BeginInvoke((System.Action)(() =>
                            {
                                command.Execute(dgvSearchDeviceInfo.SelectedItems, tempHandler, () =>
                                {
                                    handler.ServerManager.CloseMainConnection();
                                });
                            }));
                        }
                        else
                        {
                            handler.ServerManager.CloseMainConnection();
                        }
                    });
                };
                // Mapping depends only on the mode, not on the selection count. For example, with
                // three rows selected and server search on, the menu holds just "映射".
                if (cbServerSearch.IsChecked.Value)
                {
                    menu.Items.Add(itemMapping);
                }
                // All single-device actions need exactly one selected row. With two or more rows
                // in serial mode no item is added, so the menu opens empty.
                if (dgvSearchDeviceInfo.SelectedItems.Count == 1)
                {
                    menu.Items.Add(item);
                    menu.Items.Add(itemTiming);
                    menu.Items.Add(new Separator());
                    menu.Items.Add(itemAT);
                    menu.Items.Add(itemSMS);
                    menu.Items.Add(new Separator());
                    menu.Items.Add(itemReadStatus);
                    menu.Items.Add(itemLog);
                    menu.Items.Add(new Separator());
                    menu.Items.Add(itemSetPassword);
                    menu.Items.Add(itemClearPassword);
                    menu.Items.Add(itemReset);
                    menu.Items.Add(itemRestart);
                    menu.Items.Add(itemUpgrade);
                }
                // Places the menu at the mouse pointer. Setting IsOpen shows it without attaching
                // it to the grid.
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                menu.IsOpen = true;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Runs before the option lists are built so a port is already chosen, when any exist,
            // when the first bindings read SelectedCom.
            GetComList();

            // Baud rates from 300 to 115200. Each key is the number sent to the port settings, and
            // the text is the same number for display.
            ObservableCollection<KeyValuePair<int, string>> baudrateList = new ObservableCollection<KeyValuePair<int, string>>();
            baudrateList.Add(new KeyValuePair<int, string>(300, "300"));
            baudrateList.Add(new KeyValuePair<int, string>(600, "600"));
            baudrateList.Add(new KeyValuePair<int, string>(1200, "1200"));
            baudrateList.Add(new KeyValuePair<int, string>(2400, "2400"));
            baudrateList.Add(new KeyValuePair<int, string>(4800, "4800"));
            baudrateList.Add(new KeyValuePair<int, string>(9600, "9600"));
            baudrateList.Add(new KeyValuePair<int, string>(19200, "19200"));
            baudrateList.Add(new KeyValuePair<int, string>(28800, "28800"));
            baudrateList.Add(new KeyValuePair<int, string>(38400, "38400"));
            baudrateList.Add(new KeyValuePair<int, string>(57600, "57600"));
            baudrateList.Add(new KeyValuePair<int, string>(115200, "115200"));
            BaudrateList = baudrateList;
            // Overrides the metadata default of 9600, so a new control starts at 19200 baud.
            SelectedBaudrate = 19200;

            ObservableCollection<KeyValuePair<int, string>> dataBitList = new ObservableCollection<KeyValuePair<int, string>>();
            dataBitList.Add(new KeyValuePair<int, string>(6, "6"));
            dataBitList.Add(new KeyValuePair<int, string>(7, "7"));
            dataBitList.Add(new KeyValuePair<int, string>(8, "8"));
            DataBitList = dataBitList;
            // Re-applies the metadata default, so eight data bits is the start value either way.
            SelectedDataBit = 8;

            ObservableCollection<KeyValuePair<int, string>> parityList = new ObservableCollection<KeyValuePair<int, string>>();
            // Localized labels. The int keys follow the Parity enum order, so the key, not the
            // label, is what reaches the port.
            parityList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")));
            parityList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")));
            parityList.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")));
            parityList.Add(new KeyValuePair<int, string>(3, MultiLanguageHelper.GetMultiLanguage("Common.Mark")));
            parityList.Add(new KeyValuePair<int, string>(4, MultiLanguageHelper.GetMultiLanguage("Common.Spaces")));
            ParityList = parityList;
            // Zero means no parity.
            SelectedParity = 0;

            ObservableCollection<KeyValuePair<int, string>> stopBitList = new ObservableCollection<KeyValuePair<int, string>>();
            stopBitList.Add(new KeyValuePair<int, string>(1, "1"));
            stopBitList.Add(new KeyValuePair<int, string>(2, "2"));
            StopBitList = stopBitList;
            // Stop bits start at one, which matches the metadata default.
            SelectedStopBit = 1;
        }

        /// <summary>
        /// 得到串口列表
        /// </summary>
        private void GetComList()
        {
            // Port names come from the system at call time, so this method also serves as the
            // refresh when the dropdown is clicked.
            string[] comlist = SerialPort.GetPortNames();
            if (comlist != null && comlist.Length > 0)
            {
                // The current choice is saved before the list is rebuilt so it can be restored
                // when that port still exists.
                string tempSelect = SelectedCom;

                // This null check guards only Clear. The Add loop below relies on the constructor
                // having assigned ComList.
                if (ComList != null)
                {
                    ComList.Clear();
                }
                foreach (var item in comlist)
                {
                    ComList.Add(item);
                }

                // Falls back to the first listed port when nothing was chosen or the choice
                // vanished. With COM3 chosen and ports COM1 and COM4 now present, SelectedCom
                // becomes COM1; if COM3 is still listed it stays COM3.
                if (string.IsNullOrWhiteSpace(tempSelect) || !ComList.Contains(tempSelect))
                {
                    SelectedCom = ComList[0];
                }
                else
                {
                    // Assigning the saved name back restores it after the rebuild.
                    SelectedCom = tempSelect;
                }
            }
            else
            {
                // With no ports the list is emptied but SelectedCom keeps its old value.
                if (ComList != null)
                {
                    ComList.Clear();
                }
            }
        }

        /// <summary>
        /// 搜索按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Results from the previous search are dropped before either path starts, so rows
            // never mix between searches.
            m_SearchDeviceInfoList.Clear();

            if (cbServerSearch.IsChecked.Value)
            {
                SettingInfo setting = SettingHelper.Single.GetSettingInfo();
                WSProtocolHandler handler = new WSProtocolHandler();
                // The connect callback gives a handler whose Communicator is used for the two
                // requests below. The connection is closed on every reply path handled here.
                handler.ServerManager.ConnectTo(setting.ServerIP, setting.ServerPort, (tempHandler) =>
                {
                    if (tempHandler != null && tempHandler.Communicator.IsOpen)
                    {
                        // Logs each stage through TestHelper so a failed search can be traced.
                        TestHelper.OutputMsg("云搜索连接服务器成功!");
                        //向服务器发送要设备列表消息包ID=2
                        var sndMsg = new WSMessageBag(2);
                        // Sends message bag 2 with a 30000 timeout argument. The reply callback
                        // also receives the sent bag, a timeout flag and user data, and only the
                        // reply is used here.
                        tempHandler.Communicator.SendMessageBag(sndMsg, (comm, rndmsg, sndMsg1, isTimeout, userData) =>
                        {                            
                            // A null reply, for example after the timeout, leaves the list empty
                            // and shows no message.
                            if (rndmsg != null)
                            {
                                // Only a reply whose head reports success is read; any other reply
                                // shows "搜索失败!".
                                if (rndmsg.MessageBagHead.IsSucceeded)
                                {
                                    TestHelper.OutputMsg("云搜索返回成功!");
                                    // Rows are added on the Dispatcher thread because the
                                    // collection is bound to the grid.
                                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                                    {
                                        // Non-device entries in the reply data fail the as-cast
                                        // and are skipped.
                                        foreach (var obj in rndmsg.MessageData)
                                        {
                                            var item = obj as GPRSDTUDeviceInfo;
                                            if (item != null)
                                            {
                                                m_SearchDeviceInfoList.Add(item);
                                            }
                                        }
                                        //向服务器发送查询映射消息包的ID=3
                                        var sndMsg2 = new WSMessageBag(3);
                                        // The mapping request goes out only after the device list
                                        // is filled, so the reply can be matched against rows
                                        // already in m_SearchDeviceInfoList.
                                        tempHandler.Communicator.SendMessageBag(sndMsg2, (comm2, rndmsg2, sndMsg2_1, isTimeout2, userData2) =>
                                        {
                                            // Expects the first data item to be a dictionary from
                                            // device serial number to mapping port. Any other
                                            // shape leaves every MappingPort unchanged.
                                            if (rndmsg2 != null && rndmsg2.MessageBagHead.IsSucceeded && rndmsg2.MessageData.Count > 0)
                                            {
                                                var mapping = rndmsg2.MessageData[0] as Dictionary<ulong, int>;
                                                if (mapping != null && mapping.Count > 0)
                                                {
                                                    foreach (KeyValuePair<ulong, int> item in mapping)
                                                    {
                                                        // For each pair the first row with that serial
                                                        // number gets the port. With the pair 1001 to 5020
                                                        // and a row whose DeviceSerialNumber is 1001, that
                                                        // row's MappingPort becomes 5020; keys with no
                                                        // matching row are ignored.
                                                        IEnumerable<GPRSDTUDeviceInfo> gprsDevices = m_SearchDeviceInfoList.Where(d => d.DeviceSerialNumber == item.Key);
                                                        if (gprsDevices.Count() > 0)
                                                        {
                                                            GPRSDTUDeviceInfo d = gprsDevices.ElementAt(0);
                                                            d.MappingPort = item.Value;
                                                        }
                                                    }
                                                }
                                            }
                                            // Runs after the mapping reply whether it succeeded or
                                            // not, ending the connection that both requests
                                            // shared.
                                            handler.ServerManager.CloseMainConnection();
                                        }, 30000);
                                    }));                                    
                                }
                                else
                                {
                                    // On a failed device-list reply the connection is closed
                                    // first, and the message box is then queued on the UI thread.
                                    handler.ServerManager.CloseMainConnection();
                                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                                    {
                                        UiMessageBox.ShowDialog("搜索失败!");
                                    }));
                                }                                
                            }
                        }, 30000);
                    }
                    else
                    {
                        // A connect failure is only logged; the user sees no dialog in this case.
                        TestHelper.OutputMsg("云搜索连接服务器失败!");
                        handler.ServerManager.CloseMainConnection();
                    }
                });
                return;
            }
            // The serial path uses an opened client, and GetDTUSerialPortClient has already
            // informed the user when that is impossible.
            DTUSerialPortClient client = GetDTUSerialPortClient();
            if (client != null)
            {
                // The button stays disabled until the reply callback runs, so a second search
                // cannot open the same port while the first holds it.
                btnSearch.IsEnabled = false;
                // The command code is passed to DTUMessageBag as-is.
                var sndMsg = new DTUMessageBag(0xff01);
                client.SendMessage(sndMsg, (rndBag) =>
                {
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        // A serial search adds at most one device, taken from the first data item
                        // of the reply.
                        if (rndBag != null && rndBag.MessageData.Count > 0)
                        {
                            var item = rndBag.MessageData[0] as GPRSDTUDeviceInfo;
                            if (item != null)
                            {
                                m_SearchDeviceInfoList.Add(item);
                            }
                        }
                        // The client is disposed and the button re-enabled together on the UI
                        // thread, after the reply has been read.
                        client.Dispose();
                        btnSearch.IsEnabled = true;
                    }));
                });
            }
        }

        /// <summary>
        /// 获取串口客户端
        /// </summary>
        /// <returns></returns>
        private DTUSerialPortClient GetDTUSerialPortClient()
        {
            // A blank port name stops here with a prompt, before any client is created.
            if (string.IsNullOrWhiteSpace(SelectedCom))
            {
                UiMessageBox.ShowDialog("请选择串口号!");
                return null;
            }

            // Copies all five chosen settings into the client; the parity value goes into its
            // Pairty property.
            var client = new DTUSerialPortClient();
            client.Com = SelectedCom;
            client.Baudrate = SelectedBaudrate;
            client.DataBit = SelectedDataBit;
            client.StopBit = SelectedStopBit;
            client.Pairty = SelectedParity;
            // A client that fails to open is disposed here and null is returned. A returned client
            // is open, and the caller must dispose it, as every caller does in a completion
            // callback.
            if (!client.Open())
            {
                UiMessageBox.ShowDialog("打开串口失败!");
                client.Dispose();
                return null;
            }
            return client;
        }

        /// <summary>
        /// 搜索方法
        /// </summary>
        /// <param name="action"></param>
        private void SearchSerialPortDevice(Action action)
        {
            // Both locals start as null so the cleanup after the try block can tell how far setup
            // got before an exception.
            SerialPort serialPort = null;
            SerialDataReceivedEventHandler receiveHandler = null;
            try
            {
                // Built from the same dependency properties as the DTU client. The ints are cast
                // to the System.IO.Ports enums, so stop bits 1 becomes StopBits.One and parity 0
                // becomes Parity.None.
                serialPort = new SerialPort(SelectedCom);
                serialPort.BaudRate = SelectedBaudrate;
                serialPort.DataBits = SelectedDataBit;
                serialPort.StopBits = (StopBits)SelectedStopBit;
                serialPort.Parity = (Parity)SelectedParity;
                serialPort.Open();

                // The handler's body is empty, so received data is not read.
                receiveHandler = (obj, args) =>
                {                    
                };
                serialPort.DataReceived += receiveHandler;
            }
            catch (System.Exception ex)
            {
                // Any failure to create or open the port is both logged and shown to the user,
                // with the exception text.
                TestHelper.OutputMsg("搜索串口设备失败，原因：" + ex.Message);
                UiMessageBox.ShowDialog("搜索失败，原因：" + ex.Message);
            }
            // Cleanup runs whether or not the try block succeeded. The handler is detached before
            // Close and Dispose so the port holds no reference to it.
            if (serialPort != null)
            {
                if (receiveHandler != null)
                {
                    serialPort.DataReceived -= receiveHandler;
                }
                serialPort.Close();
                serialPort.Dispose();
            }
        }

        /// <summary>
        /// 搜索类型设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchType_Click(object sender, RoutedEventArgs e)
        {
            // Switching mode clears results, because rows found on one path do not belong to the
            // other.
            m_SearchDeviceInfoList.Clear();

            // The mapping port column appears only for server search, the only path that fills
            // MappingPort.
            if (cbServerSearch.IsChecked.Value)
            {
                dgcMappingPort.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                dgcMappingPort.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 下拉列表点击事件，刷新串口列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSerialPort_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Re-reads port names on every click of the dropdown, so adapters plugged in after
            // start-up appear, and the chosen port is kept while it still exists.
            GetComList();
        }

        #endregion
    }
}

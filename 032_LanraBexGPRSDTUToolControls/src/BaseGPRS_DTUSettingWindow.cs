/*
 * Pushes edited GPRS DTU settings to one device and reports whether the device accepted them. The
 * wizard pages fill in the device object's base, network and serial-port parameters. Finished then
 * sends them in one 0xFF0D DTU message, either through a TCP server connection that wraps the DTU
 * bytes in a WS message, or straight over a serial port. Both paths end in asynchronous callbacks
 * that set the shared local flags isSuccess and isFinished. Finished keeps the UI alive until
 * isFinished is set or the limit passes, then returns isSuccess.
 */
using System;
using System.Windows;

using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;

using LanraBex.Windows;
using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// Settings wizard whose result is judged by the device's reply, not only by the pages' own
    /// input checks.
    /// </summary>
    public class BaseGPRS_DTUSettingWindow : BaseSettingWindow
    {
        /// <summary>
        /// Device record that the wizard pages edit and that Finished reads. It is handed out
        /// unchanged by GetWizardParameters for every page index.
        /// </summary>
        private BaseGPRS_DTU_Info m_CurrentDeviceObject = null;

        /// <summary>
        /// 是否是串口方式下导入参数
        /// </summary>
        public Boolean IsSerialPort { get; set; }
        /// <summary>
        /// 选择的串口号
        /// </summary>
        public String SelectedCom { get; set; }
        /// <summary>
        /// 选择的波特率
        /// </summary>
        public Int32 SelectedBaudrate { get; set; }
        /// <summary>
        /// 选择的数据位
        /// </summary>
        public Int32 SelectedDataBit { get; set; }
        /// <summary>
        /// 选择的停止位
        /// </summary>
        public Int32 SelectedStopBit { get; set; }
        /// <summary>
        /// 选择的奇偶校验位
        /// </summary>
        public Int32 SelectedParity { get; set; }

        /// <summary>
        /// The three pages are added in this order: base info, network, serial settings. Import and
        /// export buttons are hidden for this wizard. Finished reads the object's DeviceObject,
        /// BaseInfo, NetworkPara and ComPara, so obj must be set before the wizard finishes.
        /// </summary>
        public BaseGPRS_DTUSettingWindow(BaseGPRS_DTU_Info obj = null)
        {
            IsImportVisibility = Visibility.Collapsed;
            IsExportVisibility = Visibility.Collapsed;
            m_CurrentDeviceObject = obj;
            this.AddContentControl(new GPRS_DTU_BaseInfoPage(false));
            this.AddContentControl(new GPRS_DTU_NetInfoPage());
            this.AddContentControl(new GPRS_DTU_ComSettingPage());
        }

        /// <summary>
        /// 重载设置完成时操作
        /// </summary>
        public override bool Finished()
        {
            // The callbacks below capture these locals, so they write the same variables that
            // MakeUIAlive reads by ref and that the method returns.
            Boolean isSuccess = false;
            Boolean isFinished = false;
            // IsSerialPort picks the path: false sends through the server, true sends over the
            // chosen COM port.
            if (!IsSerialPort)
            {
                // The server address and port come from the stored application settings. A new
                // handler is made for each call, and both callback branches close its connection
                // again.
                SettingInfo setInfo = SettingHelper.Single.GetSettingInfo();
                WSProtocolHandler wsProtocolHandler = new WSProtocolHandler();
                wsProtocolHandler.ServerManager.ConnectTo(setInfo.ServerIP, setInfo.ServerPort, new Action<TcpServerComHandler<WSMessageHead, WSMessageBag>>((tempHandler) =>
                {
                    // A null handler means no connection was made. That branch only closes and
                    // finishes, so the method returns false.
                    if (tempHandler != null)
                    {
                        // The WS message carries two items: the target device's serial number
                        // first, then the encoded DTU message. The reply is read back at index 1
                        // in the same way.
                        WSMessageBag msg = new WSMessageBag(1);
                        msg.MessageData.Add(m_CurrentDeviceObject.DeviceObject.DeviceSerialNumber);
                        // The payload order base info, network, serial settings is the same on
                        // both paths.
                        DTUMessageBag dtuBag = new DTUMessageBag(0xFF0D);
                        dtuBag.MessageBagHead.DeviceNumber = m_CurrentDeviceObject.DeviceObject.DeviceSerialNumber;
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.BaseInfo);
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.NetworkPara);
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.ComPara);
                        msg.MessageData.Add(dtuBag.ToBytes());
                        tempHandler.Communicator.SendMessageBag(msg, new MessageBagResponseCallback<WSMessageHead, WSMessageBag>((comm, rndmsg, sndMsg, isTimeout, userData) =>
                        {
                            // A null reply skips every check and falls through to close the
                            // connection, leaving isSuccess false.
                            if (rndmsg != null)
                            {
                                // The reply needs a success flag and at least two items, because
                                // item 1 holds the device's DTU reply bytes.
                                if (rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                                {
                                    byte[] bs = rndmsg.MessageData[1] as byte[];
                                    if (bs != null && bs.Length > 0)
                                    {
                                        DTUMessageBag response = DTUMessageBag.ParseFromBytes(bs);
                                        if (response != null && response.MessageData.Count > 0)
                                        {
                                            // The first item of the device's reply is a status
                                            // code, and only 0 counts as accepted.
                                            Int32 sta = Convert.ToInt32(response.MessageData[0]);
                                            if (sta == 0)
                                            {
                                                // Once the device accepts, the edited name is copied
                                                // into the device record so it matches what the
                                                // device now holds.
                                                m_CurrentDeviceObject.DeviceObject.DeviceName = m_CurrentDeviceObject.BaseInfo.DeviceName;
                                                isSuccess = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    isSuccess = false;
                                }
                            }
                            // This runs for every non-null handler, whatever the reply was, so the
                            // connection is closed before the wait ends.
                            wsProtocolHandler.ServerManager.CloseMainConnection();
                            isFinished = true;
                        }), 30000, null);
                    }
                    else
                    {
                        wsProtocolHandler.ServerManager.CloseMainConnection();
                        isFinished = true;
                    }
                }), true);
            }
            else
            {
                // Without a COM port no callback runs and isFinished stays false. The wait below
                // then runs to its 3000 ms limit and the method returns false.
                if (string.IsNullOrWhiteSpace(SelectedCom))
                {
                    UiMessageBox.ShowDialog("请选择串口号!");
                }
                else
                {
                    // Line settings come from the public properties, which the caller sets before
                    // Finished runs.
                    DTUSerialPortClient spClient = new DTUSerialPortClient();
                    spClient.Com = SelectedCom;
                    spClient.Baudrate = SelectedBaudrate;
                    spClient.DataBit = SelectedDataBit;
                    spClient.StopBit = SelectedStopBit;
                    spClient.Pairty = SelectedParity;
                    // If the port fails to open, the user is told, the client is disposed and the
                    // method returns false at once.
                    if (spClient.Open())
                    {
                        DTUMessageBag dtuBag = new DTUMessageBag(0xFF0D);
                        dtuBag.MessageBagHead.DeviceNumber = m_CurrentDeviceObject.DeviceObject.DeviceSerialNumber;
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.BaseInfo);
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.NetworkPara);
                        dtuBag.MessageData.Add(m_CurrentDeviceObject.ComPara);
                        spClient.SendMessage(dtuBag, new Action<DTUMessageBag>((rndBag) =>
                        {
                            // The reply handling is queued on this window's dispatcher, so the
                            // flags and device record change on the UI thread that MakeUIAlive
                            // keeps pumping.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (rndBag != null && rndBag.MessageData.Count > 0)
                                {
                                    Int32 sta = Convert.ToInt32(rndBag.MessageData[0]);
                                    if (sta == 0)
                                    {
                                        m_CurrentDeviceObject.DeviceObject.DeviceName = m_CurrentDeviceObject.BaseInfo.DeviceName;
                                        isSuccess = true;
                                    }
                                }
                                // The client is disposed whatever the reply was, and only after
                                // the reply has been handled.
                                spClient.Dispose();
                                isFinished = true;
                            }));
                        }));
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("打开串口失败!");
                        spClient.Dispose();
                        isFinished = true;
                    }
                }
            }
            // This waits on the UI thread, keeping it responsive, until a callback sets isFinished
            // or the limit passes. The server path waits past its 30000 ms reply timeout so that a
            // late reply still counts as success.
            ThreadRunHelper.MakeUIAlive(ref isFinished, IsSerialPort ? 3000 : 3000 + 30000);
            return isSuccess;
        }

        /// <summary>
        /// 重写获取WizardParameters
        /// </summary>
        public override object GetWizardParameters(Int32 index)
        {
            // The index is ignored, so every page receives the same device object.
            return m_CurrentDeviceObject;
        }
    }
}

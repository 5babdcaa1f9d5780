using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tool.Framework;
using WelneTro.Utility.MultiLanguage;

namespace SerialAssistant
{
    /// <summary>
    /// 串口助手：串口收发器，把串口参数和打开/关闭按钮放进宿主（IController）的设置区，
    /// 发送、接收的数据和日志交给宿主记录显示
    /// </summary>
    public class SerialAssistantControl : UserControl, ITransceiver
    {
        /// <summary>
        /// 串口参数（保存在SerialConfig.xml）
        /// </summary>
        public DConfig Config { get; private set; }

        private FrameworkWindow m_MainWindow;
        private IController m_Container;
        private SerialPort m_SerialPort;
        private Button m_BtnOpen;
        private readonly object m_SerialPortLock = new object();

        public SerialAssistantControl(FrameworkWindow mainWindow, IController container)
        {
            m_MainWindow = mainWindow;
            m_Container = container;
            Config = new DConfig();
            Init();
            m_Container.AddElementToSettingZone(this);
        }

        /// <summary>
        /// 串口参数编辑控件：串口号、波特率、数据位、校验位、停止位和打开按钮
        /// </summary>
        private void Init()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            List<string> portNames = new List<string>(SerialPort.GetPortNames());
            if (!string.IsNullOrEmpty(Config.PortName) && !portNames.Contains(Config.PortName))
            {
                portNames.Insert(0, Config.PortName);
            }
            panel.Children.Add(CreateLabel("SerialAssistantControl.PortName"));
            panel.Children.Add(CreateComboBox(portNames, "PortName"));

            panel.Children.Add(CreateLabel("SerialAssistantControl.BaudRate"));
            panel.Children.Add(CreateComboBox(new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }, "BaudRate"));

            panel.Children.Add(CreateLabel("SerialAssistantControl.DataBits"));
            panel.Children.Add(CreateComboBox(new int[] { 5, 6, 7, 8 }, "DataBits"));

            panel.Children.Add(CreateLabel("SerialAssistantControl.Parity"));
            panel.Children.Add(CreateComboBox(Enum.GetValues(typeof(Parity)), "Parity"));

            panel.Children.Add(CreateLabel("SerialAssistantControl.StopBits"));
            panel.Children.Add(CreateComboBox(new StopBits[] { StopBits.One, StopBits.OnePointFive, StopBits.Two }, "StopBits"));

            m_BtnOpen = new Button();
            m_BtnOpen.Content = MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.Open", this);
            m_BtnOpen.MinWidth = 70;
            m_BtnOpen.Margin = new Thickness(8, 0, 0, 0);
            m_BtnOpen.Click += btnOpen_Click;
            panel.Children.Add(m_BtnOpen);

            this.Content = panel;
        }

        private TextBlock CreateLabel(string key)
        {
            TextBlock label = new TextBlock();
            label.Text = MultiLanguageHelper.GetMultiLanguage(key, this);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(8, 0, 2, 0);
            return label;
        }

        private ComboBox CreateComboBox(System.Collections.IEnumerable items, string path)
        {
            ComboBox cmb = new ComboBox();
            cmb.MinWidth = 70;
            cmb.VerticalAlignment = VerticalAlignment.Center;
            cmb.ItemsSource = items;
            cmb.SetBinding(ComboBox.SelectedItemProperty, new Binding(path) { Source = Config, Mode = BindingMode.TwoWay });
            return cmb;
        }

        private bool IsOpen
        {
            get
            {
                lock (m_SerialPortLock)
                {
                    return m_SerialPort != null && m_SerialPort.IsOpen;
                }
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (IsOpen)
            {
                ClosePort();
                m_Container.Log(string.Format("{0} {1}", Config.PortName, MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.Closed", this)));
            }
            else
            {
                string error;
                if (OpenPort(out error))
                {
                    m_Container.Log(string.Format("{0} {1}", Config.PortName, MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.Opened", this)));
                }
                else
                {
                    m_Container.Log(string.Format("{0} {1}{2}", Config.PortName, MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.OpenFailed", this), error));
                }
            }
            m_BtnOpen.Content = MultiLanguageHelper.GetMultiLanguage(IsOpen ? "SerialAssistantControl.Close" : "SerialAssistantControl.Open", this);
        }

        private bool OpenPort(out string error)
        {
            error = "";
            try
            {
                SerialPort port = new SerialPort(Config.PortName, Config.BaudRate, Config.Parity, Config.DataBits, Config.StopBits);
                port.DataReceived += serialPort_DataReceived;
                port.Open();
                lock (m_SerialPortLock)
                {
                    m_SerialPort = port;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        private void ClosePort()
        {
            SerialPort port;
            lock (m_SerialPortLock)
            {
                port = m_SerialPort;
                m_SerialPort = null;
            }
            if (port != null)
            {
                try
                {
                    port.DataReceived -= serialPort_DataReceived;
                    port.Close();
                }
                catch
                {
                }
            }
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = sender as SerialPort;
            try
            {
                int count = port.BytesToRead;
                if (count <= 0)
                {
                    return;
                }
                byte[] data = new byte[count];
                count = port.Read(data, 0, count);
                if (count < data.Length)
                {
                    Array.Resize(ref data, count);
                }
                // 宿主的记录控件在界面线程上
                System.Windows.Threading.Dispatcher dispatcher = m_MainWindow != null ? m_MainWindow.Dispatcher : this.Dispatcher;
                dispatcher.BeginInvoke(new Action(() => m_Container.Receive(data, port.PortName)));
            }
            catch
            {
            }
        }

        #region ITransceiver
        public bool CanSend(out string notReason)
        {
            notReason = "";
            if (!IsOpen)
            {
                notReason = MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.PortNotOpen", this);
                return false;
            }
            return true;
        }

        public bool Send(byte[] data, out string error)
        {
            error = "";
            // 自动CRC由宿主（SerialPortTransceiverConrol）在发送前追加
            byte[] sendData = data;
            try
            {
                lock (m_SerialPortLock)
                {
                    if (m_SerialPort == null || !m_SerialPort.IsOpen)
                    {
                        error = MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.PortNotOpen", this);
                        return false;
                    }
                    m_SerialPort.Write(sendData, 0, sendData.Length);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                m_Container.Log(string.Format("{0} {1}{2}", Config.PortName, MultiLanguageHelper.GetMultiLanguage("SerialAssistantControl.SendFailed", this), error));
                return false;
            }
            m_Container.Send(sendData, Config.PortName);
            return true;
        }

        public void AppExit()
        {
            Config.WriteConfig();
            ClosePort();
        }
        #endregion
    }
}

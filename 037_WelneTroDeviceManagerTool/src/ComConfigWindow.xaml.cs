/*
 * Lets the user choose a serial port and its line settings, then stores them in the shared serial
 * search parameters. When the window loads, the port list is built from the system's port names,
 * the other four lists come from SerialPortCommonManager, and the saved parameters are preselected
 * in all five boxes. The configure handler writes the selections back and closes the window, while
 * the remaining click handlers only close it.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneTro.Utility.MultiLanguage;
using Tool.Framework;
using WelneTro.Communication;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ComConfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ComConfigWindow : BaseWindow
    {
        public ComConfigWindow()
        {
            InitializeComponent();
            // The lists and selections are filled on the Loaded event, so they are refreshed each
            // time the window loads.
            this.Loaded += new RoutedEventHandler(ComConfigWindow_Loaded);
        }

        void ComConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitComConfig();
        }

        private void InitComConfig()
        {
            List<KeyValuePair<int, string>> comList = new List<KeyValuePair<int, string>>();
            foreach (string s in SerialPort.GetPortNames())
            {
                int com;
                // Each key is the port number and each value is the original name, so "com12"
                // becomes "COM12" and then 12. A name whose remainder is not an integer is
                // skipped.
                if (int.TryParse(s.ToUpper().Replace("COM", ""), out com))
                {
                    comList.Add(new KeyValuePair<int, string>(com, s));
                }
            }
            comboBoxCom.ItemsSource = comList;
            comboBoxBaudrate.ItemsSource = SerialPortCommonManager.Single.GetBaudrateCodeList();
            comboBoxValidte.ItemsSource = SerialPortCommonManager.Single.GetParityList();
            comboBoxNumBit.ItemsSource = SerialPortCommonManager.Single.GetDatabitList();
            comboBoxStopBit.ItemsSource = SerialPortCommonManager.Single.GetStopbitList();
            SerialPortSearchParam param = SearchParamManager.Single.GetSerialPortSearchParam();
            // If the saved port number is no longer present, no port is selected, and saving is
            // then refused by the check in btnConfigCom_Click.
            comboBoxCom.SelectedValue = param.Com;
            comboBoxBaudrate.SelectedValue = param.Baudrate;
            comboBoxValidte.SelectedValue = param.Parity;
            comboBoxNumBit.SelectedValue = param.DataBit;
            comboBoxStopBit.SelectedValue = param.StopBit;
        }

        private void WMButton_Click_4(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dragging with the left button anywhere on the window moves it.
        /// </summary>
        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void MXButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stores the five serial values in the serial search's parameters, keeping their other
        /// fields.
        /// </summary>
        private void btnConfigCom_Click(object sender, RoutedEventArgs e)
        {
            // Only the port box is checked here, and the other four values are cast straight to
            // int.
            if (comboBoxCom.SelectedIndex < 0)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectCom"));
                return;
            }
            SerialPortSearchParam param = SearchParamManager.Single.GetSerialPortSearchParam();
            param.Com = (int)comboBoxCom.SelectedValue;
            param.Baudrate = (int)comboBoxBaudrate.SelectedValue;
            param.Parity = (int)comboBoxValidte.SelectedValue;
            param.DataBit = (int)comboBoxNumBit.SelectedValue;
            param.StopBit = (int)comboBoxStopBit.SelectedValue;
            // The window closes only after a successful save; when no port is selected, it stays
            // open after the message.
            SearchParamManager.Single.SaveSerialPortSearchParam(param);
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

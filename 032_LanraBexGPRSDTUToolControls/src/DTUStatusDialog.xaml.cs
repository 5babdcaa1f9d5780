/*
 * Shows a read-only status dialog for a DTU, built from a DTUMessageBag passed to the constructor.
 * The constructor reads eight values by position from MessageData and turns the SIM, signal and
 * connection codes into display text. For the two connection codes it uses static lookup tables
 * that the static constructor fills. Results go into dependency properties, and the OK button
 * reports DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// Interaction logic for DTUStatusDialog.xaml
    /// </summary>
    public partial class DTUStatusDialog : BasePopupDialog
    {
        /// <summary>
        /// Defaults to an empty string, which is what shows when the bag was null or too short.
        /// </summary>
        public static readonly DependencyProperty SIMCardStatusProperty = DependencyProperty.Register("SIMCardStatus", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string SIMCardStatus
        {
            get { return (string)this.GetValue(SIMCardStatusProperty); }
            set { this.SetValue(SIMCardStatusProperty, value); }
        }

        public static readonly DependencyProperty SignalIntensityProperty = DependencyProperty.Register("SignalIntensity", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string SignalIntensity
        {
            get { return (string)this.GetValue(SignalIntensityProperty); }
            set { this.SetValue(SignalIntensityProperty, value); }
        }

        public static readonly DependencyProperty GSMConnectStatusProperty = DependencyProperty.Register("GSMConnectStatus", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string GSMConnectStatus
        {
            get { return (string)this.GetValue(GSMConnectStatusProperty); }
            set { this.SetValue(GSMConnectStatusProperty, value); }
        }

        public static readonly DependencyProperty GPRSConnectStatusProperty = DependencyProperty.Register("GPRSConnectStatus", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string GPRSConnectStatus
        {
            get { return (string)this.GetValue(GPRSConnectStatusProperty); }
            set { this.SetValue(GPRSConnectStatusProperty, value); }
        }

        public static readonly DependencyProperty OperatorsProperty = DependencyProperty.Register("Operators", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string Operators
        {
            get { return (string)this.GetValue(OperatorsProperty); }
            set { this.SetValue(OperatorsProperty, value); }
        }

        /// <summary>
        /// The default is written as 0f because a dependency property's default must match its
        /// registered type, and a plain int 0 would be rejected at registration.
        /// </summary>
        public static readonly DependencyProperty ReceivedFlowProperty = DependencyProperty.Register("ReceivedFlow", typeof(float), typeof(DTUStatusDialog), new UIPropertyMetadata(0f));
        public float ReceivedFlow
        {
            get { return (float)this.GetValue(ReceivedFlowProperty); }
            set { this.SetValue(ReceivedFlowProperty, value); }
        }

        public static readonly DependencyProperty SendFlowProperty = DependencyProperty.Register("SendFlow", typeof(float), typeof(DTUStatusDialog), new UIPropertyMetadata(0f));
        public float SendFlow
        {
            get { return (float)this.GetValue(SendFlowProperty); }
            set { this.SetValue(SendFlowProperty, value); }
        }
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof(string), typeof(DTUStatusDialog), new UIPropertyMetadata(""));
        public string CurrentTime
        {
            get { return (string)this.GetValue(CurrentTimeProperty); }
            set { this.SetValue(CurrentTimeProperty, value); }
        }


        /// <summary>
        /// Code-to-text tables shared by all dialogs; the static constructor fills them once before
        /// any instance is built.
        /// </summary>
        static Dictionary<int, string> s_GSMConnectStatusList = new Dictionary<int, string>();
        static Dictionary<int, string> s_GPRSConnectStatusList = new Dictionary<int, string>();
        public DTUStatusDialog(DTUMessageBag bag)
        {
            InitializeComponent();
            this.Header = "查询状态";
            this.Width = 430;
            this.Height = 430;
            // Indexes 0 to 7 are read, so at least eight entries are needed; a null bag or a
            // shorter list leaves every property at its default.
            if ((bag != null) && (bag.MessageData.Count > 7))
            {
                // Only code 0 means no card; any other value counts as inserted. Each (int) cast
                // unboxes, so the stored object must be a boxed int, and a boxed byte would throw
                // InvalidCastException.
                this.SIMCardStatus = (int)bag.MessageData[0] == 0 ? "未插卡" : "已插卡";
                int intensity = (int)bag.MessageData[1];
                // 99 is shown as no signal, and any other value is shown as its number, e.g. 23
                // becomes "23".
                this.SignalIntensity = intensity == 99 ? "无信号" : intensity.ToString();
                this.GSMConnectStatus = this.GetGSMConnectStatusStr((int)bag.MessageData[2]);
                this.GPRSConnectStatus = this.GetGPRSConnectStatusStr((int)bag.MessageData[3]);
                this.Operators = bag.MessageData[4].ToString();
                // As with the int casts, these unboxing casts need values stored as float, not
                // double or int.
                this.ReceivedFlow = (float)bag.MessageData[5];
                this.SendFlow = (float)bag.MessageData[6];
                // Formatted with a 24-hour clock, e.g. 2:05 pm shows as "14:05:00" after the date.
                this.CurrentTime = ((DateTime)bag.MessageData[7]).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Add throws on a repeated key, so each code may appear only once per table.
        /// </summary>
        static DTUStatusDialog()
        {
           
            s_GSMConnectStatusList.Add(0, "未启动");
            s_GSMConnectStatusList.Add(1, "启动中");
            s_GSMConnectStatusList.Add(2, "已打开");
            s_GSMConnectStatusList.Add(3, "已初始化");
            s_GSMConnectStatusList.Add(4, "已注册到网络");

            s_GPRSConnectStatusList.Add(0, "未连接");
            s_GPRSConnectStatusList.Add(1, "连接中");
            s_GPRSConnectStatusList.Add(2, "已连接");
        }

        private string GetGSMConnectStatusStr(int gsmConnectStatus)
        {
            string str = "";
            // TryGetValue overwrites str with null when the key is missing, so an unknown code
            // such as 7 returns null rather than "".
            s_GSMConnectStatusList.TryGetValue(gsmConnectStatus, out str);
            return str;
        }

        private string GetGPRSConnectStatusStr(int gprsConnectStatus)
        {
            string str = "";
            s_GPRSConnectStatusList.TryGetValue(gprsConnectStatus, out str);
            return str;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only reports OK; no values are collected, since the dialog is display-only.
            this.DialogResult = DialogResult.OK;
        }

    }
}

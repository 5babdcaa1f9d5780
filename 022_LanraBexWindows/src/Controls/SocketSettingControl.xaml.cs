using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// SocketSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class SocketSettingControl : UserControl
    {
        /// <summary>
        /// Registers CurrentSocketInfo with a change callback that only ever switches the
        /// connection-switch toggle on; it never sets ConnSwitchVisibility back to Collapsed, so
        /// once shown the toggle stays visible even after a later value has CanSetConnSwitch false.
        /// </summary>
        public static readonly DependencyProperty CurrentSocketInfoProperty =
        DependencyProperty.Register("CurrentSocketInfo", typeof(SocketParameters), typeof(SocketSettingControl), new UIPropertyMetadata(null, (obj, arsg) =>
             {
                 // Any exception thrown while reading the new value is discarded by the empty
                 // catch, so the property set itself still completes.
                 try
                 {
                     var ctrl = obj as SocketSettingControl;
                     // A null new value, or a sender that is not this control, leaves
                     // ConnSwitchVisibility unchanged.
                     if (ctrl != null && ctrl.CurrentSocketInfo != null)
                     {
                         if (ctrl.CurrentSocketInfo.CanSetConnSwitch)
                         {
                             ctrl.ConnSwitchVisibility = Visibility.Visible;
                         }
                     }
                 }
                 catch
                 {
                 }
             }));


        /// <summary>
        /// The socket entity that ExitPage validates and btnLocalIP_Click writes PeerName into;
        /// every method here skips its work while it is null.
        /// </summary>
        public SocketParameters CurrentSocketInfo
        {
            get { return (SocketParameters)GetValue(CurrentSocketInfoProperty); }
            set { SetValue(CurrentSocketInfoProperty, value); }
        }

        /// <summary>
        /// Defaults to true; while true, ExitPage requires a server port and checks PeerPort, and
        /// the status-view constructor path sets it to false to skip those checks.
        /// </summary>
        public static readonly DependencyProperty IsUseClientWorkTypeProperty =
       DependencyProperty.Register("IsUseClientWorkType", typeof(Boolean), typeof(SocketSettingControl), new UIPropertyMetadata(true));

        public bool IsUseClientWorkType
        {
            get { return (Boolean)GetValue(IsUseClientWorkTypeProperty); }
            set { SetValue(IsUseClientWorkTypeProperty, value); }
        }

        /// <summary>
        /// Collapsed by default; the constructor makes it Visible only for the status view.
        /// </summary>
        public static readonly DependencyProperty ConnectionStatusVisibilityProperty =
       DependencyProperty.Register("ConnectionStatusVisibility", typeof(Visibility), typeof(SocketSettingControl), new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility ConnectionStatusVisibility
        {
            get { return (Visibility)GetValue(ConnectionStatusVisibilityProperty); }
            set { SetValue(ConnectionStatusVisibilityProperty, value); }
        }

        /// <summary>
        /// Collapsed by default; the callback below keeps the inner moreExpander in step with this
        /// value.
        /// </summary>
        public static readonly DependencyProperty ExpanderVisibilityProperty =
        DependencyProperty.Register("ExpanderVisibility", typeof(Visibility), typeof(SocketSettingControl),
            new UIPropertyMetadata(Visibility.Collapsed, new PropertyChangedCallback((sender, args) =>
            {
                SocketSettingControl obj = sender as SocketSettingControl;

                if (obj != null)
                {
                    // Hiding the expander area also closes moreExpander, so it is collapsed when
                    // shown again; setting Visible does not expand it.
                    if (obj.ExpanderVisibility == System.Windows.Visibility.Collapsed)
                    {
                        obj.moreExpander.IsExpanded = false;
                    }
                }
            })));

        public Visibility ExpanderVisibility
        {
            get { return (Visibility)GetValue(ExpanderVisibilityProperty); }
            set { SetValue(ExpanderVisibilityProperty, value); }
        }

        /// <summary>
        /// Collapsed by default; the callback rewrites the server IP and port captions whenever the
        /// value changes, and WPF runs it only on a real change, so setting Collapsed on a fresh
        /// control leaves the constructor's captions in place.
        /// </summary>
        public static readonly DependencyProperty UDPMulticastVisibilityProperty =
        DependencyProperty.Register("UDPMulticastVisibility", typeof(Visibility), typeof(SocketSettingControl),
            new UIPropertyMetadata(Visibility.Collapsed,
                new PropertyChangedCallback((obj, args) =>
                {
                    SocketSettingControl ssCtrl = obj as SocketSettingControl;
                    if (ssCtrl != null)
                    {
                        // Multicast captions are chosen when Visible; any other value restores the
                        // ordinary ServerIP/ServerPort captions with the title.
                        if (ssCtrl.UDPMulticastVisibility == System.Windows.Visibility.Visible)
                        {
                            // ExpanderVisibility is read at the moment multicast visibility
                            // changes, and a later expander change does not redo the captions, so
                            // callers who want the title in the multicast captions must set
                            // ExpanderVisibility to Visible first.
                            if (ssCtrl.ExpanderVisibility == Visibility.Visible)
                            {
                                ssCtrl.txtServerIPTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.UDPMulticastServerIP", ssCtrl), ssCtrl.m_Title);
                                ssCtrl.txtServerPortTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.UDPMulticastServerPort", ssCtrl), ssCtrl.m_Title);

                            }
                            else
                            {
                                // An empty string fills the format placeholder instead of m_Title,
                                // so with the expander hidden the multicast captions carry no
                                // title.
                                ssCtrl.txtServerIPTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.UDPMulticastServerIP", ssCtrl), "");
                                ssCtrl.txtServerPortTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.UDPMulticastServerPort", ssCtrl), "");
                            }
                        }
                        else
                        {
                            // m_Title fills the resource string's format placeholder, the same way
                            // the constructor builds these captions.
                            ssCtrl.txtServerIPTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ServerIP", ssCtrl), ssCtrl.m_Title);
                            ssCtrl.txtServerPortTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ServerPort", ssCtrl), ssCtrl.m_Title);
                        }
                    }
                })));

        public Visibility UDPMulticastVisibility
        {
            get { return (Visibility)GetValue(UDPMulticastVisibilityProperty); }
            set { SetValue(UDPMulticastVisibilityProperty, value); }
        }

        /// <summary>
        /// Collapsed by default; the constructor shows it when modelId is 606, and while Visible
        /// ExitPage also checks the UDP send IP, start port and port count.
        /// </summary>
        public static readonly DependencyProperty E210UDPSettingVisibilityProperty =
         DependencyProperty.Register("E210UDPSettingVisibility", typeof(Visibility), typeof(SocketSettingControl),
             new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility E210UDPSettingVisibility
        {
            get { return (Visibility)GetValue(E210UDPSettingVisibilityProperty); }
            set { SetValue(E210UDPSettingVisibilityProperty, value); }
        }

        /// <summary>
        /// 当前连接数
        /// </summary>
        private int m_ConnectCount = 1;

        /// <summary>
        /// Caption text passed to the constructor and inserted into the labels, tooltips and error
        /// messages; it stays empty until the constructor assigns it.
        /// </summary>
        private string m_Title = "";

        /// <summary>
        /// 服务端口自动设置，用于批量设置连接数据时，自动计算端口
        /// </summary>
        public static readonly DependencyProperty ServerPortIncreaseProperty =
       DependencyProperty.Register("ServerPortIncrease", typeof(Boolean), typeof(SocketSettingControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to false; the control stores the flag for its owner and does not read it
        /// itself.
        /// </summary>
        public bool ServerPortIncrease
        {
            get { return (Boolean)GetValue(ServerPortIncreaseProperty); }
            set { SetValue(ServerPortIncreaseProperty, value); }
        }

        /// <summary>
        /// 上层传参，是否显示是否自动递增的多参数
        /// </summary>
        public static readonly DependencyProperty BatchSettingParamVisibilityProperty =
            DependencyProperty.Register("BatchSettingParamVisibility", typeof(Visibility), typeof(SocketSettingControl), new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility BatchSettingParamVisibility
        {
            get { return (Visibility)GetValue(BatchSettingParamVisibilityProperty); }
            set { SetValue(BatchSettingParamVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SocketIndexProperty = DependencyProperty.Register(
       "SocketIndex", typeof(int), typeof(SocketSettingControl), new PropertyMetadata(0));

        public int SocketIndex
        {
            get { return (int)GetValue(SocketIndexProperty); }
            set { SetValue(SocketIndexProperty, value); }
        }

        /// <summary>
        /// 设置是否显示 可以启用连接按钮
        /// </summary>
        public static readonly DependencyProperty ConnSwitchVisibilityProperty = DependencyProperty.Register(
           "ConnSwitchVisibility", typeof(Visibility), typeof(SocketSettingControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ConnSwitchVisibility
        {
            get { return (Visibility)GetValue(ConnSwitchVisibilityProperty); }
            set { SetValue(ConnSwitchVisibilityProperty, value); }
        }

        /// <summary>
        /// 显示隐藏
        /// </summary>
        public event Action<bool> ExpanderChanged;

        /// <summary>
        /// 是否是状态显示界面
        /// </summary>
        private bool m_IsStatusView = false;

        /// <summary>
        /// Builds the view, stores the callback and options, then sets captions and visibility;
        /// m_Title is assigned before any caption is formatted, because every caption reads it.
        /// </summary>
        public SocketSettingControl(int modelId, string title, Action< KeyValuePair<int, string> , int /*索引*/, bool/*修改成功*/> socketDataChangedAction, bool isStatusView = false, int connectCount = 1)
        {
            InitializeComponent();

            // The callback is only stored here; nothing in this class invokes it.
            m_SocketDataChangedAction = socketDataChangedAction;


            this.m_IsStatusView = isStatusView;

            this.m_ConnectCount = connectCount;


            this.m_Title = title;
            moreExpander.ToolTip = MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.AllConnectSettingToolTip", this);

            // A status view is read-only: port editing is disabled, client-work-type checks are
            // turned off, the local-IP button is hidden, the status row is shown, and the tooltip
            // is replaced with the status version.
            if (m_IsStatusView)
            {
                txtServerPort.IsEnabled = false;
                IsUseClientWorkType = false;
                btnLocalIP.Visibility = System.Windows.Visibility.Collapsed;
                ConnectionStatusVisibility = Visibility.Visible;
                moreExpander.ToolTip = MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.AllConnectStatusToolTip", this);
            }

            // These captions use the non-multicast resource keys; a later change of
            // UDPMulticastVisibility overwrites the IP and port captions.
            txtConnectionStatusTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ConnectionStatus", this), m_Title);
            txtServerIPTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ServerIP", this), m_Title);
            txtServerPortTip.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ServerPort", this), m_Title);

            // Setting this before any caller can touch the control means ExitPage applies the UDP
            // checks from the first call.
            if (modelId == 606)
            {
                this.E210UDPSettingVisibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Validates the current settings before the page is left, returning true to allow leaving;
        /// the checks run in a fixed order, and the first failure shows one message box and returns
        /// false, so later problems surface only on later calls. It returns true without checks
        /// when CurrentSocketInfo is null.
        /// </summary>
        public bool ExitPage()
        {
            if (CurrentSocketInfo != null)
            {
                if (this.IsUseClientWorkType)
                {
                    // Reads the port text box rather than the entity, so an empty field fails even
                    // if PeerPort holds a value.
                    if (txtServerPort.Value.Trim() == "")
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(
                            string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.PlsInputServerPort", this), m_Title),
                            this));
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(CurrentSocketInfo.PeerName))
                    {
                        if (CurrentSocketInfo.PeerPort < 1 || CurrentSocketInfo.PeerPort > 65535)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(
                                string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.ServerPortError", this), m_Title),
                                this));
                            return false;
                        }
                    }
                }


                // In multicast mode a peer address is mandatory, and this check applies even when
                // IsUseClientWorkType is false.
                if (this.UDPMulticastVisibility == System.Windows.Visibility.Visible)
                {
                    if (string.IsNullOrWhiteSpace(CurrentSocketInfo.PeerName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage(
                           string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.UDPMulticastServerIPCannotNull", this), m_Title),
                           this));
                        return false;
                    }
                }

                // Each text field is checked for emptiness before the bound start-port value is
                // range-checked.
                if (this.E210UDPSettingVisibility == System.Windows.Visibility.Visible)
                {
                    if (string.IsNullOrWhiteSpace(txtUDPSendIP.Text))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.E210UDPIPNotEmpty", this));
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(txtUDPSendStartPort.Text))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.E210UDPStartPortNotEmpty", this));
                        return false;
                    }
                    // Accepts 1 to 65535: a start port of 0 or 70000 fails, and 8000 passes.
                    if (CurrentSocketInfo.NE210UDPStartPort <= 0 || CurrentSocketInfo.NE210UDPStartPort > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.E210UDPStartPortError", this));
                        return false;
                    }


                    // Only presence is checked for the port count; its value is not range-checked
                    // here.
                    if (string.IsNullOrWhiteSpace(txtUDPPortCount.Text))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.E210UDPPortCountNotEmpty", this));
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the chosen local address into the entity's PeerName; nothing happens when
        /// CurrentSocketInfo is null.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSocketInfo != null)
            {
                CurrentSocketInfo.PeerName = GetLocalIP().ToString();
            }
        }

       
        /// <summary>
        /// 获取本地IP地址
        /// </summary>
        /// <returns></returns>
        private IPAddress GetLocalIP()
        {
            // Takes the host's addresses in the order DNS returns them; the first one that passes
            // the filter wins.
            IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // Loopback is the result when no address passes the filter.
            IPAddress targetIP = IPAddress.Parse("127.0.0.1");
            foreach (var ip in addressList)
            {
                if (!ip.IsIPv6LinkLocal && ip.ToString().Length < 16 && !ip.ToString().Contains(":"))
                {
                    targetIP = ip;
                    break;
                }
            }
            return targetIP;
        }

        /// <summary>
        /// Receives a key/value pair, an index and a success flag, as the inline notes on the type
        /// say; it is set once in the constructor.
        /// </summary>
        private Action< KeyValuePair<int, string> , int /*索引*/, bool/*修改成功*/> m_SocketDataChangedAction;

        /// <summary>
        /// Forwards the expand event as ExpanderChanged(true); the null check avoids invoking the
        /// event when nothing has subscribed.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (ExpanderChanged != null)
            {
                ExpanderChanged(true);
            }
        }

        /// <summary>
        /// Forwards the collapse event as ExpanderChanged(false), which also fires when the
        /// ExpanderVisibility callback closes moreExpander.
        /// </summary>
        private void moreExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (ExpanderChanged != null)
            {
                ExpanderChanged(false);
            }
        }
    }
}

/*
 * Hosts the settings panel of a network test tool that runs in one of three modes: UDP, TCP client
 * or TCP server, chosen through Config.ProtocolType. Listening is started and stopped through the
 * UDP and TCP server managers, and client connections are made through TCPClientManager.Single.
 * Every accepted or made connection passes through AddSendableConnection, which wires its receive
 * and disconnect events and adds it to ConnectionList and SendableConnectionList under one lock.
 * Received bytes are handed to the IController on the UI thread. CanSend checks the current mode's
 * inputs and state, and Send targets either the UDP endpoint or the selected or all TCP
 * connections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Tool.Framework;
using System.Windows.Threading;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// Interaction logic for NetAssistantControl.xaml
    /// </summary>
    public partial class NetAssistantControl : UserControl, ITransceiver
    {
        /// <summary>
        /// Holds the mode choices built in Init as pairs of ProtocolType and display text, kept in
        /// the same order as the enum.
        /// </summary>
        public static readonly DependencyProperty ProtocolTypeListProperty
                = DependencyProperty.Register(
                    "ProtocolTypeList",
                    typeof(ObservableCollection<KeyValuePair<ProtocolType, string>>),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public ObservableCollection<KeyValuePair<ProtocolType, string>> ProtocolTypeList
        {
            get
            {
                return (ObservableCollection<KeyValuePair<ProtocolType, string>>)GetValue(ProtocolTypeListProperty);
            }
            set
            {
                SetValue(ProtocolTypeListProperty, value);
            }
        }

        public static readonly DependencyProperty LocalIPAddressListProperty
                = DependencyProperty.Register(
                    "LocalIPAddressList",
                    typeof(List<string>),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public List<string> LocalIPAddressList
        {
            get { return (List<string>)GetValue(LocalIPAddressListProperty); }
            set { SetValue(LocalIPAddressListProperty, value); }
        }

        /// <summary>
        /// Live connections only. It is shown by the connections manager control, and Send uses it
        /// as the target set when the all-connections entry is selected.
        /// </summary>
        public static readonly DependencyProperty ConnectionListProperty
                = DependencyProperty.Register(
                    "ConnectionList",
                    typeof(ObservableCollection<ConnectInfo>),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public ObservableCollection<ConnectInfo> ConnectionList
        {
            get { return (ObservableCollection<ConnectInfo>)GetValue(ConnectionListProperty); }
            set { SetValue(ConnectionListProperty, value); }
        }

        /// <summary>
        /// Index 0 holds a placeholder entry meaning all connections, added in Init, followed by
        /// the same live connections as ConnectionList. Code here tests Count &lt;= 1 or starts at
        /// index 1 to ignore that placeholder.
        /// </summary>
        public static readonly DependencyProperty SendableConnectionListProperty
                = DependencyProperty.Register(
                    "SendableConnectionList",
                    typeof(ObservableCollection<ConnectInfo>),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public ObservableCollection<ConnectInfo> SendableConnectionList
        {
            get { return (ObservableCollection<ConnectInfo>)GetValue(SendableConnectionListProperty); }
            set { SetValue(SendableConnectionListProperty, value); }
        }

        /// <summary>
        /// Bound two-way to the connection selector. Send compares it by reference with the
        /// placeholder at SendableConnectionList[0] to choose between one target and all of them.
        /// </summary>
        public static readonly DependencyProperty SelectedConnectionInfoProperty
                = DependencyProperty.Register(
                    "SelectedConnectionInfo",
                    typeof(ConnectInfo),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public ConnectInfo SelectedConnectionInfo
        {
            get { return (ConnectInfo)GetValue(SelectedConnectionInfoProperty); }
            set { SetValue(SelectedConnectionInfoProperty, value); }
        }

        /// <summary>
        /// Carries the chosen ProtocolType and the UDP remote endpoint; every mode-dependent method
        /// switches on Config.ProtocolType. It is assigned at the end of the constructor, after
        /// Init has already bound paths that go through it.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty
                = DependencyProperty.Register(
                    "Config",
                    typeof(DConfig),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(null));
        public DConfig Config
        {
            get { return (DConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>
        /// Starts collapsed while ConnectParamVisibility starts visible, which is the TCP client
        /// layout until cmbProtocolType_SelectionChanged sets both.
        /// </summary>
        public static readonly DependencyProperty ListenParamVisibilityProperty
                = DependencyProperty.Register(
                    "ListenParamVisibility",
                    typeof(Visibility),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(Visibility.Collapsed));
        public Visibility ListenParamVisibility
        {
            get { return (Visibility)GetValue(ListenParamVisibilityProperty); }
            set { SetValue(ListenParamVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ConnectParamVisibilityProperty
                = DependencyProperty.Register(
                    "ConnectParamVisibility",
                    typeof(Visibility),
                    typeof(NetAssistantControl),
                    new UIPropertyMetadata(Visibility.Visible));
        public Visibility ConnectParamVisibility
        {
            get { return (Visibility)GetValue(ConnectParamVisibilityProperty); }
            set { SetValue(ConnectParamVisibilityProperty, value); }
        }

        /// <summary>
        /// Guards the paired updates of ConnectionList and SendableConnectionList and Send's copy
        /// of its targets, so a send never sees one list changed without the other.
        /// </summary>
        private readonly object m_ConnectInfoListLock = new object();

        #region 自定义元素
        /// <summary>
        /// Created in Init and placed in the send zone in TCP server mode to pick one connection or
        /// all of them.
        /// </summary>
        private ConnectionsSelector m_ConnectionSelector = null;
        public ConnectionsSelector ConnectionSelector
        {
            get { return m_ConnectionSelector; }
        }

        /// <summary>
        /// Created in Init and bound to ConnectionList.
        /// </summary>
        private ConnectionsManagerControl m_ConnectionManager = null;
        public ConnectionsManagerControl ConnectionManager
        {
            get { return m_ConnectionManager; }
        }

        /// <summary>
        /// Placed in the send zone in UDP mode. Its IP and Port are bound two-way to
        /// Config.UDPRemoteIP and Config.UDPRemotePort.
        /// </summary>
        private UDPEndPointInput m_EndPointInput = null;
        public UDPEndPointInput EndPointInput
        {
            get { return m_EndPointInput; }
        }
        #endregion

        /// <summary>
        /// The host that receives this panel, the send-zone element, log lines, and received and
        /// sent data.
        /// </summary>
        private IController m_Container = null;
        private UIElement m_SendControl = null;
        /// <summary>
        /// Swaps the element in the host's send zone. The old value is removed first, passed as is
        /// even when null, and the new one is added only when non-null, so assigning null just
        /// clears the zone.
        /// </summary>
        public UIElement SendControl
        {
            get { return m_SendControl; }
            set
            {
                if (m_SendControl != value)
                {
                    m_Container.RemoveElementFromSendZone(m_SendControl);
                    m_SendControl = value;
                    if (m_SendControl != null)
                    {
                        m_Container.AddElementToSendZone(m_SendControl);
                    }
                }
            }

        }

        /// <summary>
        /// Order matters: the container is stored before anything calls it, InitializeComponent
        /// creates the named controls that Init touches, and Config is assigned last, once the
        /// bindings on Config paths exist.
        /// </summary>
        public NetAssistantControl(IController container)
        {
            m_Container = container;
            InitializeComponent();

            m_Container.AddElementToSettingZone(this);
            Init();
            Config = new DConfig();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both managers exist when Init
        /// subscribes to their events.
        /// </summary>
        private TCPServerManager m_TCPServerManager = new TCPServerManager();
        private UDPManager m_UDPManager = new UDPManager();

        /// <summary>
        /// Builds the two connection collections, the three helper controls and their bindings, the
        /// mode list and the local address list, and then subscribes to the managers' events.
        /// </summary>
        private void Init()
        {
            SendableConnectionList = new ObservableCollection<ConnectInfo>();
            // The all-connections placeholder is added first so that it sits at index 0 and
            // becomes the initial selection.
            SendableConnectionList.Add(new ConnectInfo() 
            {
                Desc = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.AllConnection", this),
                ProtocolType = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.All", this)
            });
            SelectedConnectionInfo = SendableConnectionList[0];

            ConnectionList = new ObservableCollection<ConnectInfo>();

            m_ConnectionSelector = new ConnectionsSelector();
            m_ConnectionSelector.ManageConnections = ManageConntections;
            m_ConnectionSelector.Width = 220;
            m_ConnectionSelector.VerticalAlignment = VerticalAlignment.Center;
            m_ConnectionSelector.Margin = new Thickness(50, 0, 0, 0);

            
            m_ConnectionManager = new ConnectionsManagerControl();

            m_EndPointInput = new UDPEndPointInput();
            m_EndPointInput.Width = 320;
            m_EndPointInput.VerticalAlignment = VerticalAlignment.Center;
            m_EndPointInput.Margin = new Thickness(50, 0, 0, 0);

            // Each binding uses this control as Source, so the helper controls follow
            // SendableConnectionList, SelectedConnectionInfo and ConnectionList even when those
            // properties are given new collections.
            Binding sendableConBinding = new Binding("SendableConnectionList");
            sendableConBinding.Source = this;
            m_ConnectionSelector.SetBinding(ConnectionsSelector.ConnectionListProperty, sendableConBinding);

            Binding selectedConBinding = new Binding("SelectedConnectionInfo");
            selectedConBinding.Source = this;
            selectedConBinding.Mode = BindingMode.TwoWay;
            m_ConnectionSelector.SetBinding(ConnectionsSelector.SelectedConnectionProperty, selectedConBinding);

            Binding conBinding = new Binding("ConnectionList");
            conBinding.Source = this;
            m_ConnectionManager.SetBinding(ConnectionsManagerControl.ConnectionListProperty, conBinding);

            // These paths go through Config, which is still unset at this point; they resolve when
            // the constructor assigns it. Two-way mode writes endpoint edits back into Config.
            Binding udpIPBinding = new Binding("Config.UDPRemoteIP");
            udpIPBinding.Source = this;
            udpIPBinding.Mode = BindingMode.TwoWay;
            m_EndPointInput.SetBinding(UDPEndPointInput.IPProperty, udpIPBinding);

            Binding udpPortBinding = new Binding("Config.UDPRemotePort");
            udpPortBinding.Source = this;
            udpPortBinding.Mode = BindingMode.TwoWay;
            m_EndPointInput.SetBinding(UDPEndPointInput.PortProperty, udpPortBinding);

            ObservableCollection<KeyValuePair<ProtocolType, string>> protocolTypeList = new ObservableCollection<KeyValuePair<ProtocolType, string>>();
            protocolTypeList.Add(new KeyValuePair<ProtocolType,string>(ProtocolType.UDP, "UDP"));
            protocolTypeList.Add(new KeyValuePair<ProtocolType, string>(ProtocolType.TcpClient, "TCP Client"));
            protocolTypeList.Add(new KeyValuePair<ProtocolType, string>(ProtocolType.TcpServer, "TCP Server"));
            ProtocolTypeList = protocolTypeList;

            List<string> localIPList = new List<string>();
            localIPList.Add("0.0.0.0");
            IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress address in hostAddresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIPList.Add(address.ToString());
                }
            }
            LocalIPAddressList = localIPList;

            cmbLocalIP.ItemsSource = LocalIPAddressList;
            cmbLocalIP.SelectedIndex = 0;

            // Accepted server connections enter through Single_NewConnected. UDP data goes
            // straight to Connect_ReceivedData without any entry being added to the connection
            // lists.
            m_TCPServerManager.NewConnected += Single_NewConnected;
            m_UDPManager.ReceivedData += Connect_ReceivedData;
        }

        /// <summary>
        /// Toggles listening for the current mode. While listening, the protocol, address and port
        /// inputs are locked, so StopListening switches on the same mode that was started.
        /// </summary>
        private void btnListen_Click(object sender, RoutedEventArgs e)
        {
            if (IsListening())
            {
                StopListening();
                // The port is parsed again only for the log text; if parsing fails, the log shows
                // port 0.
                int port = 0;
                int.TryParse(txtLocalPort.Value, out port);
                RecordLog(string.Format("{2}{0}:{1}", cmbLocalIP.Text, port, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.StopListen", this)));
                cmbProtocolType.IsEnabled = true;
                cmbLocalIP.IsEnabled = true;
                txtLocalPort.IsEnabled = true;
                btnListen.Content = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.Listen", this);
            }
            else
            {
                // The port must be an integer from 1 to 65535. Inputs such as "0", "70000" or
                // "abc" show the error and leave listening off.
                if (string.IsNullOrWhiteSpace(txtLocalPort.Value))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.PleaseInputLocalPort", this));
                    return;
                }

                int localPort = 0;
                if (!int.TryParse(txtLocalPort.Value, out localPort)
                    || localPort < 1
                    || localPort > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.LocalPortError", this));
                    return;
                }

                string error;
                // On failure the inputs stay enabled and the button keeps its caption; only the
                // log records the reason.
                if (StartListening(cmbLocalIP.Text, localPort, out error))
                {
                    cmbProtocolType.IsEnabled = false;
                    cmbLocalIP.IsEnabled = false;
                    txtLocalPort.IsEnabled = false;
                    RecordLog(string.Format("{2}{0}:{1}", cmbLocalIP.Text, localPort, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.Listening", this)));
                    btnListen.Content = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.StopListen", this);
                }
                else
                {
                    RecordLog(string.Format("{1}{0}", error, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ListenFailed", this)));
                }
            }
        }

        /// <summary>
        /// TCP client mode has no listener and reports false, so btnListen_Click takes its start
        /// branch in that mode.
        /// </summary>
        private bool IsListening()
        {
            bool isListening = false;
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    isListening = m_UDPManager.IsListening;
                    break;
                case ProtocolType.TcpServer:
                    isListening = m_TCPServerManager.IsListening;
                    break;
            }
            return isListening;
        }

        /// <summary>
        /// error is preset to the parameter-error text, so TCP client mode returns false with that
        /// message. The UDP and server managers overwrite it through their own out parameter.
        /// </summary>
        private bool StartListening(string ip, int port, out string error)
        {
            bool ret = false;
            error = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ParamError", this);
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    ret = m_UDPManager.StartListen(ip, port, out error);
                    break;
                case ProtocolType.TcpServer:
                    ret = m_TCPServerManager.StartListen(ip, port, out error);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// In TCP server mode the listed connections are disposed as well. TCP client mode does
        /// nothing here.
        /// </summary>
        private void StopListening()
        {
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    m_UDPManager.StopListen();
                    break;
                case ProtocolType.TcpServer:
                    m_TCPServerManager.StopListen();
                    DisconnectAllConnections();
                    break;
            }
        }

        #region Connect
        /// <summary>
        /// Raised by the TCP server manager for a new connection. Null arguments or a null
        /// connection are ignored.
        /// </summary>
        private void Single_NewConnected(object sender, ConnectEventArgs e)
        {
            if (e != null
                && e.Connect != null)
            {
                AddSendableConnection(e.Connect);
            }
        }

        /// <summary>
        /// Subscribed per connection in AddSendableConnection; it hands the connection to
        /// RemoveSendableConnection.
        /// </summary>
        private void Connect_DisConnected(object sender, ConnectEventArgs e)
        {
            if (e != null
                && e.Connect != null)
            {
                RemoveSendableConnection(e.Connect);
            }
        }

        /// <summary>
        /// Shared by every listed connection and by the UDP manager. The ConnectInfo provides the
        /// description shown next to the received bytes.
        /// </summary>
        private void Connect_ReceivedData(object sender, ReceivedDataEventArgs e)
        {
            if (e != null
                && e.Connect != null
                && e.Data != null)
            {
                ShowReceiveData(e.Connect, e.Data);
            }
        }


        /// <summary>
        /// The hand-off is queued on the control's dispatcher with BeginInvoke, so the container is
        /// called on the UI thread whichever thread raised the event. This method returns without
        /// waiting for that call.
        /// </summary>
        private void ShowReceiveData(ConnectInfo info, byte[] data)
        {
            this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    if (m_Container != null)
                    {
                        m_Container.Receive(data, info.Desc );
                    }
                }));
        }
        #endregion

        #region Client
        /// <summary>
        /// Acts as connect or disconnect. If a connection is listed, it disposes ConnectionList[0]
        /// and returns instead of connecting.
        /// </summary>
        private void btnContent_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectionList.Count > 0)
            {
                ConnectionList[0].Dispose();
                return;
            }

            // The server IP is checked with the input control's own Verify; the port must then be
            // an integer from 1 to 65535.
            string ip = txtServerIP.Value;
            if (!txtServerIP.Verify(ip))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ServerIPError", this));
                return;
            }

            if (string.IsNullOrWhiteSpace(txtServerPort.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.PleaseInputServerPort", this));
                return;
            }

            int port = 0;
            if (!int.TryParse(txtServerPort.Value, out port)
                || port < 1
                || port > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ServerPortError", this));
                return;
            }

            // The button stays disabled while the connect is pending, so a second click cannot
            // start another attempt. The callback re-enables it on the UI thread and then either
            // registers the new connection or logs the error.
            btnContent.IsEnabled = false;
            TCPClientManager.Single.ConnectTo(ip, port, (info,error) => 
            {
                this.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        btnContent.IsEnabled = true;
                        if (info != null)
                        {
                            AddSendableConnection(info);
                        }
                        else
                        {
                            RecordLog(string.Format("{1}{0}", error, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ConnectFailed", this)));
                        }
                    }));
            });
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps each handler attached at most once per
        /// connection. Receiving starts before the connection is listed, and everything inside runs
        /// under the list lock so that both lists change together.
        /// </summary>
        private void AddSendableConnection(ConnectInfo connection)
        {
            lock (m_ConnectInfoListLock)
            {
                connection.ReceivedData -= Connect_ReceivedData;
                connection.DisConnected -= Connect_DisConnected;
                connection.ReceivedData += Connect_ReceivedData;
                connection.DisConnected += Connect_DisConnected;
                connection.StartReceiveData();

                ConnectionList.Add(connection);
                SendableConnectionList.Add(connection);
                RecordLog(string.Format("{1}{0}{2}", connection.Desc, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.With", this), MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.BuildConnection", this)));
            }

            // In client mode a listed connection turns the button into Disconnect and locks the
            // inputs. This runs after the lock is released because it touches only UI state.
            if (Config.ProtocolType == ProtocolType.TcpClient)
            {
                if (ConnectionList.Count > 0)
                {
                    DisableConnect();
                }
                else
                {
                    EnableConnect();
                }
            }
        }

        /// <summary>
        /// Detaches both handlers and then disposes the connection. It is removed from both lists
        /// only if still listed, so a repeated call for the same connection leaves the lists
        /// unchanged but still writes another log line.
        /// </summary>
        private void RemoveSendableConnection(ConnectInfo connection)
        {
            lock (m_ConnectInfoListLock)
            {
                connection.ReceivedData -= Connect_ReceivedData;
                connection.DisConnected -= Connect_DisConnected;
                connection.Dispose();

                if (ConnectionList.Contains(connection))
                {
                    ConnectionList.Remove(connection);
                    SendableConnectionList.Remove(connection);
                }
                RecordLog(string.Format("{1}{0}{2}", connection.Desc, MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.With", this), MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.Disconnect", this)));
            }

            if (Config.ProtocolType == ProtocolType.TcpClient)
            {
                if (ConnectionList.Count > 0)
                {
                    DisableConnect();
                }
                else
                {
                    EnableConnect();
                }
            }

            // A null selection falls back to the all-connections placeholder at index 0.
            if (SelectedConnectionInfo == null)
            {
                SelectedConnectionInfo = SendableConnectionList[0];
            }
        }

        /// <summary>
        /// Shows the connect caption and unlocks the mode, server IP and server port inputs.
        /// </summary>
        private void EnableConnect()
        {
            btnContent.Content = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.connect", this);
            SetConnectState(true);
        }

        /// <summary>
        /// Shows the disconnect caption and locks the inputs while a client connection is listed.
        /// </summary>
        private void DisableConnect()
        {
            btnContent.Content = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.Disconnect", this);
            SetConnectState(false);
        }

        /// <summary>
        /// true enables the mode, server IP and server port inputs, and false disables them; the
        /// button's enabled state is left alone.
        /// </summary>
        private void SetConnectState(bool state)
        {
            cmbProtocolType.IsEnabled = state;
            txtServerIP.IsEnabled = state;
            txtServerPort.IsEnabled = state;
        }
        #endregion

        #region MoreClient
        private void ManageConntections()
        {
            
        }
        #endregion

        /// <summary>
        /// Starts at index 1 to skip the placeholder. The connections are copied into a separate
        /// list first, so any change to SendableConnectionList during Dispose does not disturb the
        /// loop.
        /// </summary>
        private void DisconnectAllConnections()
        {
            if (SendableConnectionList.Count > 1)
            {
                List<ConnectInfo> clients = new List<ConnectInfo>();
                for (int i = 1; i < SendableConnectionList.Count; ++i)
                {
                    clients.Add(SendableConnectionList[i]);
                }
                foreach (ConnectInfo client in clients)
                {
                    client.Dispose();
                }
            }
        }

        #region AppInterface
        /// <summary>
        /// Reads the mode from Config.ProtocolType rather than from the event arguments. It then
        /// shows the matching parameter group and swaps the send-zone control: the endpoint input
        /// for UDP, nothing for TCP client, and the connection selector for TCP server.
        /// </summary>
        private void cmbProtocolType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    ListenParamVisibility = Visibility.Visible;
                    ConnectParamVisibility = Visibility.Collapsed;
                    SendControl = EndPointInput;
                    break;
                case ProtocolType.TcpClient:
                    ConnectParamVisibility = Visibility.Visible;
                    ListenParamVisibility = Visibility.Collapsed;
                    SendControl = null;
                    break;
                case ProtocolType.TcpServer:
                    ListenParamVisibility = Visibility.Visible;
                    ConnectParamVisibility = Visibility.Collapsed;
                    SendControl = ConnectionSelector;
                    break;
            }
        }

        /// <summary>
        /// Logging is skipped when there is no container.
        /// </summary>
        private void RecordLog(string info)
        {
            if (m_Container != null)
            {
                m_Container.Log(info);
            }
        }

        /// <summary>
        /// Checks only the current mode and stops at the first failure, putting its text in
        /// notReason. notReason stays empty when sending is allowed. Example: in TCP server mode
        /// with port 8080 and only the placeholder listed, Count is 1, so the method returns false
        /// with the no-valid-connection text.
        /// </summary>
        public bool CanSend(out string notReason)
        {
            bool canSend = false;
            notReason = "";
            int port = 0;
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    // The UDP target IP is checked with the server-IP input's Verify, and the
                    // endpoint's raw text in PortOrigin is what gets range-checked; a running UDP
                    // listener is also required.
                    string ip = m_EndPointInput.IP;
                    if (!txtServerIP.Verify(ip))
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.TargetIPError", this);
                        break;
                    }
                    port = 0;
                    if (string.IsNullOrEmpty(m_EndPointInput.PortOrigin))
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.PleaseInputTargetPort", this);
                        break;
                    }
                    if (!int.TryParse(m_EndPointInput.PortOrigin, out port)
                        || port < 1
                        || port > 65535)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.TargetPortError", this);
                        break;
                    }

                    if (!m_UDPManager.IsListening)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.NoValidNetwork", this);
                        break;
                    }

                    canSend = true;
                    break;
                case ProtocolType.TcpClient:
                    string serverIP = txtServerIP.Value;
                    if (!txtServerIP.Verify(serverIP))
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ServerIPError", this);
                        break;
                    }
                    if (string.IsNullOrWhiteSpace(txtServerPort.Value))
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.PleaseInputServerPort", this);
                        break;
                    }
                    port = 0;
                    if (!int.TryParse(txtServerPort.Value, out port)
                        || port < 1
                        || port > 65535)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.ServerPortError", this);
                        break;
                    }

                    // Count <= 1 means only the placeholder is present, so there is no connection
                    // to send on.
                    if (SendableConnectionList.Count <= 1)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.NoValidConnection", this);
                        break;
                    }
                    canSend = true;
                    break;
                case ProtocolType.TcpServer:
                    if (string.IsNullOrWhiteSpace(txtLocalPort.Value))
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.PleaseInputLocalPort", this);
                        break;
                    }
                    port = 0;
                    if (!int.TryParse(txtLocalPort.Value, out port)
                        || port < 1
                        || port > 65535)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.LocalPortError", this);
                        break;
                    }

                    // Same placeholder-only test as in client mode: the listener may be up but
                    // nothing has connected yet.
                    if (SendableConnectionList.Count <= 1)
                    {
                        notReason = MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.NoValidConnection", this);
                        break;
                    }
                    canSend = true;
                    break;
            }
            return canSend;
        }

        /// <summary>
        /// Returns true when at least one target accepted the data. For UDP the container is told
        /// of the send only on success, and a failure is logged with the target.
        /// </summary>
        public bool Send(byte[] data, out string error)
        {
            bool isSend = false;
            error = "";
            switch (Config.ProtocolType)
            {
                case ProtocolType.UDP:
                    string ip = m_EndPointInput.IP;
                    // Port is converted with Convert.ToInt32. The ip:port string is used only in
                    // the failure log line.
                    int port = Convert.ToInt32(m_EndPointInput.Port);
                    string target = string.Format("{0}:{1}", ip, port);
                    if (m_UDPManager.SendData(data, ip, port, out error))
                    {
                        isSend = true;
                        m_Container.Send(data, string.Format(""));
                    }
                    else
                    {
                        m_Container.Log(
                            string.Format(
                            "{2}{0}{3}{1}",
                            target,
                            error,
                            MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.To", this),
                            MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.SendFailed", this)));
                    }
                    break;
                case ProtocolType.TcpClient:
                case ProtocolType.TcpServer:
                    // Targets are copied under the lock and sent to after it is released, so slow
                    // sends do not hold up list changes.
                    List<ConnectInfo> targetConnections = new List<ConnectInfo>();
                    lock (m_ConnectInfoListLock)
                    {
                        // Choosing the placeholder means every connection in ConnectionList;
                        // otherwise only the selected connection is used.
                        if (SelectedConnectionInfo == SendableConnectionList[0])
                        {
                            targetConnections.AddRange(ConnectionList);
                        }
                        else
                        {
                            targetConnections.Add(SelectedConnectionInfo);
                        }
                    }
                    StringBuilder succeed = new StringBuilder();
                    List<string> failList = new List<string>();
                    // Each target's result is collected. Successes are joined with commas into one
                    // description, and each failure becomes its own log line. With A succeeding, B
                    // failing and C succeeding, the container receives the data once with "A,C"
                    // and one failure line for B. The out error is overwritten per target, so it
                    // ends up holding the last result.
                    foreach (ConnectInfo targetInfo in targetConnections)
                    {
                        if (targetInfo != null)
                        {
                            if (targetInfo.SendData(data, out error))
                            {
                                if (succeed.Length > 0)
                                {
                                    succeed.Append(",");
                                }
                                succeed.Append(targetInfo.Desc);
                            }
                            else
                            {
                                failList.Add(string.Format("{2}{0}{3}{1}", targetInfo.Desc, error,
                                                            MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.To", this),
                                                            MultiLanguageHelper.GetMultiLanguage("NetAssistantControl.SendFailed", this)));
                            }
                        }
                    }
                    if (succeed.Length > 0)
                    {
                        isSend = true;
                        m_Container.Send(data, succeed.ToString());
                    }
                    if (failList.Count > 0)
                    {
                        foreach (string info in failList)
                        {
                            m_Container.Log(info);
                        }
                    }
                    break;
            }
            return isSend;
        }

        /// <summary>
        /// Saves the configuration before stopping the current mode's listener. In TCP server mode
        /// this also disposes all listed connections.
        /// </summary>
        public void AppExit()
        {
            Config.WriteConfig();
            StopListening();
        }
        #endregion
    }

    /// <summary>
    /// Declared in the same order as ProtocolTypeList's entries: UDP, then TCP client, then TCP
    /// server.
    /// </summary>
    public enum ProtocolType { UDP, TcpClient, TcpServer }
}

/*
 * Edits one serial port of a device together with that port's socket (network) connections, as a
 * wizard page in WPF. The constructor shows or hides groups by model id, model config, version and
 * status or batch mode. It then calls Init, which fills the option lists (from the device object
 * when it supplies them, otherwise from the virtual Init*List builders) and creates one
 * SocketSettingControl per socket of a port. EnterPage binds a ComParameters and SocketParameters
 * list pair and sets SocketWorkType, whose change callback re-derives tips, HTTP and
 * connection-switch visibility and the per-socket controls. ExitPage validates the page and each
 * visible socket control, then writes the page-level values back into every SocketParameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;

using System.Windows;
using System.Windows.Controls;
namespace LanraBex.Windows.Controls
{
    public partial class GeneralDeviceComInfoPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Device model id, set in the constructor just before Init. Every Init*List builder and
        /// the SocketWorkType callback branch on it, so any of them called earlier would see 0.
        /// </summary>
        private int m_ModelId = 0;
        /// <summary>
        /// True when the page only displays status. The constructor then disables the input grids,
        /// ExitPage returns true without checking anything, and the SocketWorkType callback leaves
        /// the socket controls' expander and client settings untouched.
        /// </summary>
        private bool m_IsStatusView = false;
        /// <summary>
        /// In batch mode the constructor shows the batch area, and Init shows the batch parameter
        /// area on each created socket control.
        /// </summary>
        private bool m_IsBatchSetting = false;
        /// <summary>
        /// Device firmware version, passed to DeviceSettingManager.VersionCompare by the baud rate,
        /// stop bit and forwarding-mode builders.
        /// </summary>
        private string m_DeviceVersion = "";
        /// <summary>
        /// Socket controls in socket order, filled by Init. Index i is paired with
        /// CurrentSocketInfoList[i] in EnterPage and ExitPage. Index 0 carries the expander that
        /// shows or hides all the others.
        /// </summary>
        public List<SocketSettingControl> m_SocketCtrlList = new List<SocketSettingControl>();
        public List<KeyValuePair<int, string>> LanraBexList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(LanraBexListProperty); }
            set { SetValue(LanraBexListProperty, value); }
        }
        public static readonly DependencyProperty LanraBexListProperty =
            DependencyProperty.Register("LanraBexList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(null));


        public int SelectedLanraBex
        {
            get { return (int)GetValue(SelectedLanraBexProperty); }
            set { SetValue(SelectedLanraBexProperty, value); }
        }
        public static readonly DependencyProperty SelectedLanraBexProperty =
            DependencyProperty.Register("SelectedLanraBex", typeof(int), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(0));


        public bool CanMappingLanraBex
        {
            get { return (bool)GetValue(CanMappingLanraBexProperty); }
            set { SetValue(CanMappingLanraBexProperty, value); }
        }
        public static readonly DependencyProperty CanMappingLanraBexProperty =
            DependencyProperty.Register("CanMappingLanraBex", typeof(bool), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(true));

        public Visibility MappingLanraBexVisibility
        {
            get { return (Visibility)GetValue(MappingLanraBexVisibilityProperty); }
            set { SetValue(MappingLanraBexVisibilityProperty, value); }
        }
        public static readonly DependencyProperty MappingLanraBexVisibilityProperty =
            DependencyProperty.Register("MappingLanraBexVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Copied unchanged into LocalPortIncrease of every SocketParameters that has a matching
        /// control in ExitPage; defaults to true.
        /// </summary>
        public bool LocalPortIncrease
        {
            get { return (bool)GetValue(LocalPortIncreaseProperty); }
            set { SetValue(LocalPortIncreaseProperty, value); }
        }
        public static readonly DependencyProperty LocalPortIncreaseProperty =
            DependencyProperty.Register("LocalPortIncrease", typeof(bool), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(true));

        /// <summary>
        /// Collapsed by default; only the constructor's batch-mode branch makes it Visible.
        /// </summary>
        public Visibility BatchSettingVisibility
        {
            get { return (Visibility)GetValue(BatchSettingVisibilityProperty); }
            set { SetValue(BatchSettingVisibilityProperty, value); }
        }
        public static readonly DependencyProperty BatchSettingVisibilityProperty =
            DependencyProperty.Register("BatchSettingVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// First set in Init. For models 4378, 4377, 4611 and 4612 the SocketWorkType callback
        /// replaces it, keeping only the first entry when the work type code is above 1.
        /// </summary>
        public List<KeyValuePair<int, string>> ComForwardingModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ComForwardingModeListProperty); }
            set { SetValue(ComForwardingModeListProperty, value); }
        }
        public static readonly DependencyProperty ComForwardingModeListProperty =
            DependencyProperty.Register("ComForwardingModeList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(null));

        /// <summary>
        /// Collapsed by default. The constructor turns it on either in status view, when the first
        /// port asks for it, or in edit mode through the model and version checks.
        /// </summary>
        public Visibility ComForwardingModeVisible
        {
            get { return (Visibility)GetValue(ComForwardingModeVisibleProperty); }
            set { SetValue(ComForwardingModeVisibleProperty, value); }
        }
        public static readonly DependencyProperty ComForwardingModeVisibleProperty =
            DependencyProperty.Register("ComForwardingModeVisible", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(Visibility.Collapsed));
        
        /// <summary>
        /// Built in Init with HEX at key 0 and ASCII at key 1. A third entry at key 2 is appended
        /// when the first port can set HTTP/MQTT parameters. cmbRegisterPackType_SelectionChanged
        /// works by index, so the entry order must match these keys.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int, string>> RegisterPackTypeList
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int, string>>
)GetValue(RegisterPackTypeListProperty); }
            set { SetValue(RegisterPackTypeListProperty, value); }
        }
        public static readonly DependencyProperty RegisterPackTypeListProperty =
            DependencyProperty.Register("RegisterPackTypeList", typeof(System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int, string>>
), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(null));

        /// <summary>
        /// Set by the constructor before Init. Its MqttConfig decides whether forwarding mode 2 is
        /// offered and whether the MQTT group can appear. ExitPage writes the typed MQTT password
        /// back into it.
        /// </summary>
        public LanraBex.Entity.BaseDeviceObject DeviceObject
        {
            get { return (LanraBex.Entity.BaseDeviceObject)GetValue(DeviceObjectProperty); }
            set { SetValue(DeviceObjectProperty, value); }
        }
        public static readonly DependencyProperty DeviceObjectProperty =
            DependencyProperty.Register("DeviceObject", typeof(LanraBex.Entity.BaseDeviceObject), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(null));

        /// <summary>
        /// Loaded from the first socket in EnterPage. ExitPage writes it only while
        /// ConnSwitchVisibility is Visible, and then only to socket 0; every other socket is set to
        /// false.
        /// </summary>
        public bool ConnSwitch
        {
            get { return (bool)GetValue(ConnSwitchProperty); }
            set { SetValue(ConnSwitchProperty, value); }
        }
        public static readonly DependencyProperty ConnSwitchProperty =
            DependencyProperty.Register("ConnSwitch", typeof(bool), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(false));

        /// <summary>
        /// Visible only when the port can set HTTP/MQTT parameters and the work type is not 0, 2 or
        /// 4. The same rule is applied in EnterPage and in the SocketWorkType callback.
        /// </summary>
        public Visibility ConnSwitchVisibility
        {
            get { return (Visibility)GetValue(ConnSwitchVisibilityProperty); }
            set { SetValue(ConnSwitchVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ConnSwitchVisibilityProperty =
            DependencyProperty.Register("ConnSwitchVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visible when the port can set HTTP/MQTT parameters and SocketWorkType is 5. When the
        /// port cannot, neither the callback nor EnterPage touches it.
        /// </summary>
        public Visibility HTTPParamVisibility
        {
            get { return (Visibility)GetValue(HTTPParamVisibilityProperty); }
            set { SetValue(HTTPParamVisibilityProperty, value); }
        }
        public static readonly DependencyProperty HTTPParamVisibilityProperty =
            DependencyProperty.Register("HTTPParamVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(Visibility.Collapsed));


    
        /// <summary>
        /// Shown for forwarding mode 2. EnterPage requires CanSetHttpMQTTParam for it; the
        /// forwarding-mode combo handler requires groupOther to be visible.
        /// </summary>
        public Visibility MQTTParamVisibility
        {
            get { return (Visibility)GetValue(MQTTParamVisibilityProperty); }
            set { SetValue(MQTTParamVisibilityProperty, value); }
        }
        public static readonly DependencyProperty MQTTParamVisibilityProperty =
            DependencyProperty.Register("MQTTParamVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Keys are the work type codes stored in SocketWorkType. Init replaces the default list
        /// with the device's own list or with InitSocketWorkTypeList's result.
        /// </summary>
        public List<KeyValuePair<int, string>> SocketWorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(SocketWorkTypeListProperty); }
            set { SetValue(SocketWorkTypeListProperty, value); }
        }
        public static readonly DependencyProperty SocketWorkTypeListProperty =
            DependencyProperty.Register("SocketWorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));


        /// <summary>
        /// Selected socket work type code, copied to every socket's WorkMode in ExitPage. The
        /// default of -1 means the first assignment of a real code in EnterPage is a change, so the
        /// callback below runs.
        /// </summary>
        public int SocketWorkType
        {
            get { return (int)GetValue(SocketWorkTypeProperty); }
            set { SetValue(SocketWorkTypeProperty, value); }
        }
        /// <summary>
        /// WPF calls this callback only when the value actually changes. Assigning the same code
        /// again does nothing, which is why EnterPage repeats part of its logic.
        /// </summary>
        public static readonly DependencyProperty SocketWorkTypeProperty =
            DependencyProperty.Register("SocketWorkType", typeof(int), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(-1, (obj, args) =>
            {
                // The owner is always this page type, so the cast only guards against a null
                // sender.
                GeneralDeviceComInfoPage page = obj as GeneralDeviceComInfoPage;
                if (page != null)
                {
                    // Codes above 1 (the UDP kinds from InitSocketWorkTypeList, and 5) turn off
                    // TCP-only options and IsUseSocket. Codes 0 and 1 turn TCP options back on but
                    // leave IsUseSocket as it was.
                    int type = page.SocketWorkType;
                    if (type > 1)
                    {
                        page.IsUseTCPWorkType = false;
                        page.IsUseSocket = false;
                    }
                    else
                    {
                        page.IsUseTCPWorkType = true;
                    }
                    // On multi-connection models the port tip is shown only for code 0. For
                    // example, with ConnCount 2 and code 1 the tip collapses. On single-connection
                    // models the tip keeps whatever Init set.
                    DeviceModelConfigInfo modelInfo = DeviceModelManager.Singleton.GetModelConfig(page.m_ModelId);
                    if (modelInfo.ConnCount > 1)
                    {
                        if (type == 0)
                        {
                            page.C2000PortTipVisibility = Visibility.Visible;
                        }
                        else
                        {
                            page.C2000PortTipVisibility = Visibility.Collapsed;
                        }
                    }
                    // CurrentComInfo is assigned in EnterPage before SocketWorkType, so it is
                    // present when EnterPage triggers this path.
                    if (page.CurrentComInfo.CanSetHttpMQTTParam)
                    {
                        if (page.SocketWorkType == 0 || page.SocketWorkType == 2 || page.SocketWorkType == 4)
                        {
                            page.ConnSwitchVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            page.ConnSwitchVisibility = Visibility.Visible;
                        }
                        if(page.SocketWorkType == 5)
                        {
                            page.HTTPParamVisibility = Visibility.Visible;
                        }
                        else
                        {
                            page.HTTPParamVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        page.ConnSwitchVisibility = Visibility.Collapsed;
                    }
                    // Each control is first reset to non-client with multicast hidden, so
                    // switching from code 4 to another code hides the multicast settings again.
                    // Status view stops after this reset.
                    foreach (SocketSettingControl ctrl in page.m_SocketCtrlList)
                    {
                        ctrl.IsUseClientWorkType = false;
                        ctrl.UDPMulticastVisibility = Visibility.Collapsed;
                        if (!page.m_IsStatusView)
                        {
                            // Codes 2, 4 and 5 hide the expander. Other codes show it only on
                            // socket 0, and only when more than one socket control exists.
                            switch (type)
                            {
                                case 2:
                                case 4://udp组播
                                case 5://http
                                    {
                                        ctrl.ExpanderVisibility = Visibility.Collapsed;
                                        break;
                                    }
                                default:
                                    {
                                        if (page.m_SocketCtrlList.Count > 1)
                                        {
                                            if (ctrl.SocketIndex == 0)
                                            {
                                                ctrl.ExpanderVisibility = Visibility.Visible;
                                            }
                                        }
                                        break;
                                    }
                            }
                            // Codes 0, 2, 4 and 5 put each control in client mode, and code 4 also
                            // shows multicast settings. For example, code 3 leaves client mode off
                            // and multicast hidden, and shows the expander on socket 0.
                            switch (type)
                            {
                                case 0:
                                case 2:
                                case 4:
                                case 5:
                                    {
                                        ctrl.IsUseClientWorkType = true;
                                        if (type == 4)
                                        {
                                            ctrl.UDPMulticastVisibility = Visibility.Visible;
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        ctrl.IsUseClientWorkType = false;
                                        break;
                                    }
                            }
                        }
                    }

                    // The register group is enabled or disabled only while visible. Codes above 1
                    // disable it.
                    if (page.groupRegister.Visibility == Visibility.Visible)
                    {
                        if (type > 1)
                        {
                            page.groupRegister.IsEnabled = false;
                        }
                        else
                        {
                            page.groupRegister.IsEnabled = true;
                        }
                    }
                    // For these four models the forwarding choices depend on the work type. Codes
                    // 0 and 1 get the full list; higher codes keep only the first entry. That
                    // entry is key 0 when the list comes from InitComForwardingModeList, which
                    // always adds key 0 first.
                    if (page.m_ModelId == 4378
                        || page.m_ModelId == 4377
                        || page.m_ModelId == 4611
                        || page.m_ModelId == 4612)
                    {
                        if (type <= 1)
                        {
                            if (page.DeviceObject.ComForwardingModeList != null)
                            {
                                page.ComForwardingModeList = page.DeviceObject.ComForwardingModeList;
                            }
                            else
                            {
                                page.ComForwardingModeList = page.InitComForwardingModeList();
                            }
                        }
                        else
                        {
                            if (page.DeviceObject.ComForwardingModeList != null)
                            {
                                page.ComForwardingModeList = page.DeviceObject.ComForwardingModeList.GetRange(0, 1);
                            }
                            else
                            {
                                page.ComForwardingModeList = page.InitComForwardingModeList().GetRange(0, 1);
                            }
                        }
                    }
                }
                return;
            }));

        /// <summary>
        /// Local port typed on the page. It is loaded from the first socket in EnterPage and
        /// written to every socket in ExitPage. Valid range is 1–65535 for codes 1 and 3, and
        /// 0–65535 otherwise.
        /// </summary>
        public int C2000Port
        {
            get { return (int)GetValue(C2000PortProperty); }
            set { SetValue(C2000PortProperty, value); }
        }
        public static readonly DependencyProperty C2000PortProperty =
            DependencyProperty.Register("C2000Port", typeof(int), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(0));


        /// <summary>
        /// Shown by Init when a port has more than one socket outside status view. The
        /// SocketWorkType callback then toggles it on multi-connection models.
        /// </summary>
        public Visibility C2000PortTipVisibility
        {
            get { return (Visibility)GetValue(C2000PortTipVisibilityProperty); }
            set { SetValue(C2000PortTipVisibilityProperty, value); }
        }
        public static readonly DependencyProperty C2000PortTipVisibilityProperty =
            DependencyProperty.Register("C2000PortTipVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Filled by Init with the per-port socket count inserted into a localized format string.
        /// </summary>
        public string C2000PortTipText
        {
            get { return (string)GetValue(C2000PortTipTextProperty); }
            set { SetValue(C2000PortTipTextProperty, value); }
        }
        public static readonly DependencyProperty C2000PortTipTextProperty =
            DependencyProperty.Register("C2000PortTipText", typeof(string), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(""));

        public Visibility C2000PortVisibility
        {
            get { return (Visibility)GetValue(C2000PortVisibilityProperty); }
            set { SetValue(C2000PortVisibilityProperty, value); }
        }
        public static readonly DependencyProperty C2000PortVisibilityProperty =
            DependencyProperty.Register("C2000PortVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Visible));
        
        /// <summary>
        /// Keys are the actual baud rates. Init takes the device's list when present, otherwise
        /// InitBaudrateList.
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }
        public static readonly DependencyProperty BaudrateListProperty =
            DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));


        /// <summary>
        /// Keys are data bit counts; Init takes the device's list or InitDatabitList.
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }
        public static readonly DependencyProperty DatabitListProperty =
            DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));


        /// <summary>
        /// Keys 0–4 map to none, odd, even, mark and space; Init takes the device's list or
        /// InitParityList.
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }
        public static readonly DependencyProperty ParityListProperty =
            DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// Keys are stop-bit codes, not counts. Depending on the model, key 2 can mean "1.5" or "2"
        /// (see InitStopbitList).
        /// </summary>
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }
        public static readonly DependencyProperty StopbitListProperty =
            DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// Comes from the model config through InitWorkModeList, which also sets the work mode and
        /// flow control visibilities.
        /// </summary>
        public List<KeyValuePair<int, string>> WorkModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkModeListProperty); }
            set { SetValue(WorkModeListProperty, value); }
        }
        public static readonly DependencyProperty WorkModeListProperty =
            DependencyProperty.Register("WorkModeList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));

        /// <summary>
        /// Built only by InitFlowCtrlList; the device object has no override for it.
        /// </summary>
        public List<KeyValuePair<int, string>> FlowCtrlList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowCtrlListProperty); }
            set { SetValue(FlowCtrlListProperty, value); }
        }
        public static readonly DependencyProperty FlowCtrlListProperty =
            DependencyProperty.Register("FlowCtrlList", typeof(List<KeyValuePair<int, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(new List<KeyValuePair<int, string>>()));


        /// <summary>
        /// Port parameters received in EnterPage; null until then. ExitPage skips all port-level
        /// checks while it is null.
        /// </summary>
        public ComParameters CurrentComInfo
        {
            get { return (ComParameters)GetValue(CurrentComInfoProperty); }
            set { SetValue(CurrentComInfoProperty, value); }
        }
        public static readonly DependencyProperty CurrentComInfoProperty =
            DependencyProperty.Register("CurrentComInfo", typeof(ComParameters), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(null));


        /// <summary>
        /// Socket parameters received in EnterPage. Element 0 supplies the page-level port, work
        /// type and switch, so the list needs at least one entry. ExitPage replaces each entry that
        /// has a control with that control's CurrentSocketInfo.
        /// </summary>
        public List<SocketParameters> CurrentSocketInfoList
        {
            get { return (List<SocketParameters>)GetValue(CurrentSocketInfoListProperty); }
            set { SetValue(CurrentSocketInfoListProperty, value); }
        }
        public static readonly DependencyProperty CurrentSocketInfoListProperty =
            DependencyProperty.Register("CurrentSocketInfoList", typeof(List<SocketParameters>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(null));


        /// <summary>
        /// Driven only by the SocketWorkType callback: true for codes 0 and 1, false above 1.
        /// </summary>
        public bool IsUseTCPWorkType
        {
            get { return (bool)GetValue(IsUseTCPWorkTypeProperty); }
            set { SetValue(IsUseTCPWorkTypeProperty, value); }
        }
        public static readonly DependencyProperty IsUseTCPWorkTypeProperty =
            DependencyProperty.Register("IsUseTCPWorkType", typeof(bool), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(true));


        public bool IsUseClientWorkType
        {
            get { return (bool)GetValue(IsUseClientWorkTypeProperty); }
            set { SetValue(IsUseClientWorkTypeProperty, value); }
        }
        public static readonly DependencyProperty IsUseClientWorkTypeProperty =
            DependencyProperty.Register("IsUseClientWorkType", typeof(bool), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(true));


        /// <summary>
        /// Follows the model config's WorkModeVisibility flag, set in InitWorkModeList.
        /// </summary>
        public Visibility ComWorkModeVisibility
        {
            get { return (Visibility)GetValue(ComWorkModeVisibilityProperty); }
            set { SetValue(ComWorkModeVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ComWorkModeVisibilityProperty =
            DependencyProperty.Register("ComWorkModeVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Visible));


        /// <summary>
        /// Follows the model config's FlowCtrlVisibility flag, but is forced to Collapsed in status
        /// view by InitWorkModeList.
        /// </summary>
        public Visibility FlowCtrlVisibility
        {
            get { return (Visibility)GetValue(FlowCtrlVisibilityProperty); }
            set { SetValue(FlowCtrlVisibilityProperty, value); }
        }
        public static readonly DependencyProperty FlowCtrlVisibilityProperty =
            DependencyProperty.Register("FlowCtrlVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Visible));


        /// <summary>
        /// Collapsed by default; only the constructor's status-view branch makes it Visible.
        /// </summary>
        public Visibility ConnectionStatusVisibility
        {
            get { return (Visibility)GetValue(ConnectionStatusVisibilityProperty); }
            set { SetValue(ConnectionStatusVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ConnectionStatusVisibilityProperty =
            DependencyProperty.Register("ConnectionStatusVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Collapsed));


        /// <summary>
        /// Shows flow control state in status view. InitWorkModeList sets the final value, after
        /// the constructor's earlier setting.
        /// </summary>
        public Visibility FlowCtrlStatusVisibility
        {
            get { return (Visibility)GetValue(FlowCtrlStatusVisibilityProperty); }
            set { SetValue(FlowCtrlStatusVisibilityProperty, value); }
        }
        public static readonly DependencyProperty FlowCtrlStatusVisibilityProperty =
            DependencyProperty.Register("FlowCtrlStatusVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// EnterPage sets it from each socket's UseSocket in turn, so the last socket's value is
        /// kept. ExitPage writes it back to every socket as 1 or 0.
        /// </summary>
        public bool IsUseSocket
        {
            get { return (bool)GetValue(IsUseSocketProperty); }
            set { SetValue(IsUseSocketProperty, value); }
        }
        public static readonly DependencyProperty IsUseSocketProperty =
            DependencyProperty.Register("IsUseSocket", typeof(bool), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(false));


        /// <summary>
        /// Collapsed by default. Nothing here shows it; it is re-collapsed whenever the register
        /// group is shown.
        /// </summary>
        public Visibility ComCodeVisibility
        {
            get { return (Visibility)GetValue(ComCodeVisibilityProperty); }
            set { SetValue(ComCodeVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ComCodeVisibilityProperty =
            DependencyProperty.Register("ComCodeVisibility", typeof(Visibility), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Keys 0 and 1 for the AP and STA network modes, filled by InitNNetworkModeList.
        /// </summary>
        public List<KeyValuePair<uint, string>> NNetworkModeList
        {
            get { return (List<KeyValuePair<uint, string>>)GetValue(NNetworkModeListProperty); }
            set { SetValue(NNetworkModeListProperty, value); }
        }
        public static readonly DependencyProperty NNetworkModeListProperty =
            DependencyProperty.Register("NNetworkModeList", typeof(List<KeyValuePair<uint, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(null));
        
        /// <summary>
        /// Channels 1–11 with equal key and label, filled by InitNApChannelList.
        /// </summary>
        public List<KeyValuePair<uint, string>> NApChannelList
        {
            get { return (List<KeyValuePair<uint, string>>)GetValue(NApChannelListProperty); }
            set { SetValue(NApChannelListProperty, value); }
        }
        public static readonly DependencyProperty NApChannelListProperty =
            DependencyProperty.Register("NApChannelList", typeof(List<KeyValuePair<uint, string>>), typeof(GeneralDeviceComInfoPage), new UIPropertyMetadata(null));

        /// <summary>
        /// obj must be non-null, and Init needs at least one entry in obj.ComList.
        /// InitializeComponent runs first so the named elements exist. DeviceObject, m_ModelId and
        /// m_DeviceVersion are all set before Init because its list builders read them.
        /// </summary>
        public GeneralDeviceComInfoPage(LanraBex.Entity.BaseDeviceObject obj, bool isStatusView = false, bool isBatchSetting = false)
        {
            InitializeComponent();
            //串口设置
            this.m_IsStatusView = isStatusView;
            this.m_IsBatchSetting = isBatchSetting;
            groupMQTT.Visibility = Visibility.Collapsed;
            this.DeviceObject = obj;
            // Status view disables every input area but keeps it visible, and adds the connection
            // status display.
            if (this.m_IsStatusView)
            {
                comParametersGrid.IsEnabled = false;
                canParametersGrid.IsEnabled = false;
                panelUseControl.IsEnabled = false;
                cmbSocketWorkType.IsEnabled = false;
                txtC2000Port.IsEnabled = false;
                wifiToUARTGrid.IsEnabled = false;
                this.ConnectionStatusVisibility = Visibility.Visible;
                // Init has not run yet, so FlowCtrlVisibility still holds its default Visible and
                // this branch sets the status flag Visible. InitWorkModeList later recomputes it
                // from the model config.
                if (this.FlowCtrlVisibility == Visibility.Visible)
                {
                    this.FlowCtrlStatusVisibility = Visibility.Visible;
                }
                else
                {
                    this.FlowCtrlStatusVisibility = Visibility.Collapsed;
                }
                // In status view the forwarding mode appears only when the first port asks for it.
                if (obj.ComList != null && obj.ComList.Length > 0 && obj.ComList[0].ShowComForwardingModeByStatus)
                {
                    this.ComForwardingModeVisible = Visibility.Visible;
                }
            }
            else
            {
                if (this.m_IsBatchSetting)
                {
                    this.MappingLanraBexVisibility = Visibility.Collapsed;
                    this.BatchSettingVisibility = Visibility.Visible;
                }
                // Model 607 also gets the extra high baud rates and the 1.5 stop-bit option in the
                // list builders.
                if(obj.ModelId == 607)
                {
                    wifiToUARTGrid.Visibility = Visibility.Visible;
                }
                // Without a model config the forwarding-mode and register checks below are
                // skipped.
                DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                if (modelInfo != null)
                {
                    // The block runs only for custom setting types (1000 and above), and only when
                    // VersionCompare of the model's CustomSettingVersion against the device
                    // version returns true.
                    if (modelInfo.SettingType >= 1000)
                    {
                        if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare(modelInfo.CustomSettingVersion, obj.Version))
                        {
                            if (obj.ModelId != 4370)
                            {
                                if (obj.ModelId == 643)
                                {//特殊处理。2.0时为扩展功能
                                    if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
                                    {
                                        this.ComForwardingModeVisible = Visibility.Visible;
                                    }
                                }
                                else if (obj.ModelId == 4355 || obj.ModelId == 4354)
                                {
                                    if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.19.0.0", obj.Version))
                                    {
                                        this.ComForwardingModeVisible = Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    this.ComForwardingModeVisible = Visibility.Visible;
                                }
                            }
                            // Setting types 1004, 1007 and 2000 show the register group instead of
                            // the com code field. EnterPage can also show the group through
                            // CanSetRegister.
                            if (modelInfo.SettingType == 1004
                                || modelInfo.SettingType == 1007
                                || modelInfo.SettingType == 2000)
                            {
                                this.groupRegister.Visibility = Visibility.Visible;
                                this.ComCodeVisibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            this.m_ModelId = (int)obj.ModelId;
            this.m_DeviceVersion = obj.Version;
            // A WPF PasswordBox's Password cannot be data-bound, so it is filled here and read
            // back by code in ExitPage.
            if(obj.MqttConfig != null)
            {
                this.txtMqttPassword.Password = obj.MqttConfig.Password;
            }

            // Model 4372 swaps the serial grid for the CAN grid. Models 660 and 661 hide the
            // mapping and use-control panels. Every other model shows the serial grid and hides
            // the CAN grid.
            if (m_ModelId == 4372)
            {//数据联
                MappingLanraBexVisibility = Visibility.Collapsed;
                comParametersGrid.Visibility = Visibility.Collapsed;
                canParametersGrid.Visibility = Visibility.Visible;
            }
            else if (m_ModelId == 660 || m_ModelId == 661)//无线预付费电表模块
            {
                MappingLanraBexVisibility = Visibility.Collapsed;
                panelUseControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                MappingLanraBexVisibility = Visibility.Visible;
                comParametersGrid.Visibility = Visibility.Visible;
                canParametersGrid.Visibility = Visibility.Collapsed;
            }
            // Init runs last, once m_ModelId, m_DeviceVersion and DeviceObject are in place.
            Init(obj);
        }
        /// <summary>
        /// Fills every option list, builds the socket controls and the fixed combo item sets. It
        /// runs once from the constructor; a second call would add more controls to
        /// m_SocketCtrlList.
        /// </summary>
        private void Init(LanraBex.Entity.BaseDeviceObject obj)
        {
            // For each of these lists, a non-null list on the device object takes priority over
            // the page's own builder.
            if (obj.SocketWorkTypeList != null)
            {
                this.SocketWorkTypeList = obj.SocketWorkTypeList;
            }
            else
            {
                this.SocketWorkTypeList = InitSocketWorkTypeList();
            }
            if (obj.BaudrateList != null)
            {
                this.BaudrateList = obj.BaudrateList;
            }
            else
            {
                this.BaudrateList = InitBaudrateList();
            }
            if (obj.ParityList != null)
            {
                this.ParityList = obj.ParityList;
            }
            else
            {
                this.ParityList = InitParityList();
            }
            if (obj.StopBitList != null)
            {
                this.StopbitList = obj.StopBitList;
            }
            else
            {
                this.StopbitList = InitStopbitList();
            }
            if (obj.DataBitList != null)
            {
                this.DatabitList = obj.DataBitList;
            }
            else
            {
                this.DatabitList = InitDatabitList();
            }
            if(obj.ComForwardingModeList != null)
            {
                this.ComForwardingModeList = obj.ComForwardingModeList;
            }
            else
            {
                this.ComForwardingModeList = InitComForwardingModeList();
            }
            // These four are always built by the page. InitWorkModeList also sets the work mode
            // and flow control visibilities as a side effect.
            this.FlowCtrlList = InitFlowCtrlList();
            this.WorkModeList = InitWorkModeList();
            this.NNetworkModeList = InitNNetworkModeList();
            this.NApChannelList = InitNApChannelList();
            // Socket controls are created only when a model config exists.
            DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(m_ModelId);
            if (modelInfo != null)
            {
                gridServer.RowDefinitions.Clear();
                // Integer division gives the sockets per port. For example, 8 sockets on 4 ports
                // gives 2, and 3 sockets on 4 ports gives 0, which takes the single-control
                // branch.
                int socketCount = obj.SocketList.Length / obj.ComList.Length;
                // A single control gets an empty header and model count 1. It goes in row 0 with
                // no row definitions, and keeps its default SocketIndex.
                if (socketCount <= 1)
                {
                    SocketSettingControl ctrl = new SocketSettingControl(m_ModelId, "", null, m_IsStatusView, 1);
                    if (this.m_IsBatchSetting)
                    {
                        ctrl.BatchSettingParamVisibility = Visibility.Visible;
                    }
                    Grid.SetRow(ctrl, 0);
                    gridServer.Children.Add(ctrl);
                    this.m_SocketCtrlList.Add(ctrl);
                }
                else
                {
                    // Each socket gets a 1-based header such as " 2 ", a 0-based SocketIndex and
                    // its own auto-height row. Controls after the first start collapsed.
                    for (int i = 0; i < socketCount; i++)
                    {
                        string tmpHeader = " " + (i + 1).ToString() + " ";
                        SocketSettingControl ctrl = new SocketSettingControl(m_ModelId, tmpHeader, null, m_IsStatusView, socketCount);
                        ctrl.SocketIndex = i;
                        if (this.m_IsBatchSetting)
                        {
                            ctrl.BatchSettingParamVisibility = Visibility.Visible;
                        }
                        gridServer.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
                        Grid.SetRow(ctrl, i);
                        gridServer.Children.Add(ctrl);
                        m_SocketCtrlList.Add(ctrl);
                        if (i > 0)
                        {
                            ctrl.Visibility = Visibility.Collapsed;
                        }
                        // Only the first control's expander is wired; its state drives the
                        // visibility of the rest through ctrl_ExpanderChanged.
                        if (i == 0)
                        {
                            ctrl.ExpanderChanged += new Action<bool>(ctrl_ExpanderChanged);
                            ctrl.ExpanderVisibility = Visibility.Visible;
                        }
                    }
                    // The tip text tells the user how many connection ports the model uses; it is
                    // not set in status view.
                    if (!m_IsStatusView)
                    {
                        this.C2000PortTipVisibility = Visibility.Visible;
                        C2000PortTipText = string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.MoreConnectPortToolTip", typeof(Controls.SocketSettingControl)), socketCount);
                    }

                }
            }
            // The ObservableCollection is assigned first and then extended, so a combo bound to it
            // also receives the key-2 entry.
            this.RegisterPackTypeList = new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int,string>>()
                        {
                            new KeyValuePair<int,string>(0,"HEX"),
                            new KeyValuePair<int,string>(1,"ASCII"),
                        };
            // Only the first port's flag decides whether the key-2 register type is offered.
            if(obj.ComList[0].CanSetHttpMQTTParam)
            {
                this.RegisterPackTypeList.Add(new KeyValuePair<int, string>(2, "MAC注册包"));
            }
            // The MQTT mode combo gets keys 0 and 1.
            List<KeyValuePair<int, string>> mqttModeList = new List<KeyValuePair<int, string>>();
            mqttModeList.Add(new System.Collections.Generic.KeyValuePair<int, string>(0, "示例厂商平台"));
            mqttModeList.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, "通用物联网平台"));
            this.cmbMqttMode.ItemsSource = mqttModeList;

            // A new list is created for the HTTP method combo (GET 0, POST 1), so the MQTT combo
            // keeps its own items.
            mqttModeList = new List<KeyValuePair<int, string>>();
            mqttModeList.Add(new System.Collections.Generic.KeyValuePair<int, string>(0, "GET"));
            mqttModeList.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, "POST"));
            this.cmbHttpMethod.ItemsSource = mqttModeList;
        }

        /// <summary>
        /// Handler for the first socket control's expander. Opening it shows controls 1..n, and
        /// closing it collapses them. Collapsed controls are skipped by ExitPage validation, but
        /// their values are still written back.
        /// </summary>
        void ctrl_ExpanderChanged(bool obj)
        {
            for (int i = 1; i < m_SocketCtrlList.Count; i++)
            {
                if (obj)
                {
                    m_SocketCtrlList[i].Visibility = Visibility.Visible;
                }
                else
                {
                    m_SocketCtrlList[i].Visibility = Visibility.Collapsed;
                }
            }
        }
        #region IWizardContent 成员
        public string WizardContentTitle
        {
            get;
            set;
        }

        /// <summary>
        /// initiator must be a boxed KeyValuePair of ComParameters and a SocketParameters list; any
        /// other type makes the unboxing cast throw. A null initiator changes nothing, and the
        /// method returns true in every case.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                KeyValuePair<ComParameters, List<SocketParameters>> param = (KeyValuePair<ComParameters, List<SocketParameters>>)initiator;
                // CurrentComInfo must be set before SocketWorkType, because the work type callback
                // reads CurrentComInfo.CanSetHttpMQTTParam.
                this.CurrentComInfo = param.Key;
                this.CurrentSocketInfoList = param.Value;
                C2000Port = this.CurrentSocketInfoList[0].LocalPort;
                SocketWorkType = this.CurrentSocketInfoList[0].WorkMode;
                ConnSwitch = this.CurrentSocketInfoList[0].ConnSwitch;
                // Socket i feeds control i; sockets without a matching control are still read for
                // IsUseSocket, and the last one read decides its value.
                for (int i = 0; i < this.CurrentSocketInfoList.Count; i++)
                {
                    if (m_SocketCtrlList.Count > i)
                    {
                        m_SocketCtrlList[i].CurrentSocketInfo = this.CurrentSocketInfoList[i];
                    }
                    this.IsUseSocket = System.Convert.ToBoolean(this.CurrentSocketInfoList[i].UseSocket);
                }
                // This only shows the MQTT group. Hiding it for other modes is left to the
                // forwarding-mode combo handler.
                if(this.DeviceObject.MqttConfig != null && CurrentComInfo.ComForwardingMode == 2)
                {
                    this.groupMQTT.Visibility = Visibility.Visible;
                }

                // Register type 2 matches the key-2 entry of RegisterPackTypeList, whose text
                // cannot be edited.
                if (CurrentComInfo.RegisterType == 2)
                {
                    this.txtRegister.IsEnabled = false;
                }
                else
                {
                    this.txtRegister.IsEnabled = true;
                }
                // This repeats the callback's visibility rules because the callback does not run
                // when SocketWorkType keeps the same code, for example on re-entering the page
                // with an unchanged work mode.
                if (CurrentComInfo.CanSetHttpMQTTParam)
                {
                    this.groupOther.Visibility = Visibility.Visible;
                    if (SocketWorkType == 0 || SocketWorkType == 2 || SocketWorkType == 4)
                    {
                        ConnSwitchVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ConnSwitchVisibility = Visibility.Visible;
                    }
                    if (SocketWorkType == 5)
                    {
                        HTTPParamVisibility = Visibility.Visible;
                    }
                    else
                    {
                        HTTPParamVisibility = Visibility.Collapsed;
                    }
                    if (CurrentComInfo.ComForwardingMode == 2)
                    {
                        MQTTParamVisibility = Visibility.Visible;
                    }
                    else
                    {
                        MQTTParamVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.groupOther.Visibility = Visibility.Collapsed;
                    ConnSwitchVisibility = Visibility.Collapsed;
                }

                // CanSetRegister can only turn the register group on here, never off.
                if(CurrentComInfo.CanSetRegister)
                {
                    this.groupRegister.Visibility = Visibility.Visible;
                    this.ComCodeVisibility = Visibility.Collapsed;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false to keep the user on the page after showing a message. Checks run in this
        /// order: port text, port range, each visible socket control, then port-level fields. The
        /// first failure stops the rest.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (this.m_IsStatusView)
            {
                return true;
            }
            // The raw text is checked first, so an empty box gets its own message instead of the
            // range error.
            if (txtC2000Port.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.PlsInputC2000Port", typeof(Controls.SocketSettingControl)), ""));
                return false;
            }
            // Codes 1 and 3 reject port 0, while other codes accept it. For example, code 0 with
            // port 0 passes, but code 1 with port 0 shows C2000PortError.
            if (SocketWorkType == 1 || SocketWorkType == 3)
            {
                if (C2000Port < 1 || C2000Port > 65535)
                {
                    UiMessageBox.ShowDialog(string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.C2000PortError", typeof(SocketSettingControl)), ""));
                    return false;
                }
            }
            else
            {
                if (C2000Port < 0 || C2000Port > 65535)
                {
                    UiMessageBox.ShowDialog(string.Format(MultiLanguageHelper.GetMultiLanguage("SocketSettingControl.C2000PortError1", typeof(SocketSettingControl)), ""));
                    return false;
                }
            }
            // Each visible socket control validates its own fields; controls hidden by the
            // expander are not checked.
            foreach (SocketSettingControl ctrl in m_SocketCtrlList)
            {
                if (ctrl.Visibility == Visibility.Visible)
                {
                    if (!ctrl.ExitPage())
                    {
                        return false;
                    }
                }
            }
            if (this.CurrentComInfo != null)
            {
                // Emptiness is checked on the input box text, and the range on the bound
                // CurrentComInfo value: interval timeout 0–65535 and max frame length 0–1024.
                if (txtIntervalTimeout.Value.Trim() == "")
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.InputIntervalTimeout", typeof(BaseBatchComSettingPage)));
                    return false;
                }
                if (this.CurrentComInfo.IntervalTimeout < 0 || this.CurrentComInfo.IntervalTimeout > 65535)
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.IntervalTimeoutError", typeof(BaseBatchComSettingPage)));
                    return false;
                }
                if (txtMaxFrameLength.Value.Trim() == "")
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.InputMaxFrameLength", typeof(BaseBatchComSettingPage)));
                    return false;
                }
                if (this.CurrentComInfo.MaxFrameLength < 0 || this.CurrentComInfo.MaxFrameLength > 1024)
                {
                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.MaxFrameLengthError", typeof(BaseBatchComSettingPage)));
                    return false;
                }
                // The register pack is converted to bytes only when the group is shown and the
                // type is not 2. A null result is a format error, and more than 40 bytes is too
                // long; for example, 41 hex bytes fail.
                if (this.groupRegister.Visibility == Visibility.Visible && CurrentComInfo.RegisterType != 2)
                {
                    byte[] bRegister = BaseDeviceObject.RegisterToBytes(CurrentComInfo.RegisterType, CurrentComInfo.RegisterData);
                    if (bRegister == null)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.RegisterPackError"));
                        return false;
                    }
                    if (bRegister.Length > 40)
                    {
                        UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.RegisterTooLong"));
                        return false;
                    }
                }
                // The typed password is stored only while the MQTT group is visible.
                if(this.groupMQTT.Visibility == Visibility.Visible && this.DeviceObject != null && this.DeviceObject.MqttConfig != null)
                {
                    this.DeviceObject.MqttConfig.Password = txtMqttPassword.Password;
                }
            }
            // dataAccepter must be the same boxed pair type, or the cast throws. The updates are
            // made in CurrentSocketInfoList, the list stored by EnterPage.
            if (dataAccepter != null)
            {
                KeyValuePair<ComParameters, List<SocketParameters>> datasource = (KeyValuePair<ComParameters, List<SocketParameters>>)dataAccepter;
                for (int i = 0; i < this.CurrentSocketInfoList.Count; i++)
                {
                    if (m_SocketCtrlList.Count > i)
                    {
                        // Each entry is replaced by its control's own CurrentSocketInfo object.
                        // The page-level work mode, port, use-socket and increase flags are then
                        // stamped onto it, so all sockets share those values.
                        this.CurrentSocketInfoList[i] = m_SocketCtrlList[i].CurrentSocketInfo;
                        this.CurrentSocketInfoList[i].WorkMode = SocketWorkType;
                        this.CurrentSocketInfoList[i].LocalPort = C2000Port;
                        this.CurrentSocketInfoList[i].UseSocket = this.IsUseSocket ? 1 : 0;
                        this.CurrentSocketInfoList[i].PeerPortIncrease = m_SocketCtrlList[i].ServerPortIncrease;
                        this.CurrentSocketInfoList[i].LocalPortIncrease = this.LocalPortIncrease;
                        // When the switch is shown, only socket 0 gets the user's ConnSwitch;
                        // every other socket is set to false.
                        if (this.ConnSwitchVisibility == Visibility.Visible)
                        {
                            this.CurrentSocketInfoList[i].ConnSwitch = false;
                            if (i == 0)
                            {
                                this.CurrentSocketInfoList[i].ConnSwitch = this.ConnSwitch;
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Keys are the socket work type codes. 0 (TCP client) is offered for every model, and 1
        /// (TCP server) for every model except 642. UDP kinds are added only when the model config
        /// exists and the model has at most one connection or supports UDP.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitSocketWorkTypeList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, "TCP Client"));
            if (m_ModelId != 642){
                list.Add(new KeyValuePair<int, string>(1, "TCP Server"));
            }


            DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(this.m_ModelId);
            if (modelInfo != null)
            {
                // Model 534 gets a single UDP entry at key 2. Other models get keys 2 and 3, plus
                // 4 when multicast is supported. For example, ConnCount 2 without UDP support
                // yields only keys 0 and 1.
                if (modelInfo.ConnCount <= 1 || modelInfo.IsSupportUDP)
                {
                    if (m_ModelId == 534)
                    {
                        list.Add(new KeyValuePair<int, string>(2, "UDP"));
                        
                    }
                    else
                    {
                        list.Add(new KeyValuePair<int, string>(2, "UDP_Appointed"));
                        list.Add(new KeyValuePair<int, string>(3, "UDP_Normal"));
                        if (modelInfo.IsSupportUDPMulticast)
                        {
                            list.Add(new KeyValuePair<int, string>(4, MultiLanguageHelper.GetMultiLanguage("GeneralDeviceComInfoPage.UDPMulticast", this)));
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Rates 2400 through 115200 are added for every model. 300 and 600 are dropped for the
        /// listed models and for 784–788. 1200 is dropped for model 552 when VersionCompare("5.0",
        /// version) is true. Model 607 ends with 16 rates, from 300 up to 921600.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitBaudrateList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();

            if (m_ModelId != 4356
                && m_ModelId != 4355
                && m_ModelId != 4354
                && m_ModelId != 4098
                && m_ModelId != 621
                && m_ModelId != 658
                && m_ModelId != 912
                && m_ModelId != 552)
            {
                if (m_ModelId < 784 || m_ModelId > 788)
                {
                    list.Add(new KeyValuePair<int, string>(300, "300"));
                    list.Add(new KeyValuePair<int, string>(600, "600"));
                }
            }
            if (m_ModelId != 552 || !LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("5.0", m_DeviceVersion))
            {
                list.Add(new KeyValuePair<int, string>(1200, "1200"));
            }
            list.Add(new KeyValuePair<int, string>(2400, "2400"));
            list.Add(new KeyValuePair<int, string>(4800, "4800"));
            list.Add(new KeyValuePair<int, string>(9600, "9600"));
            list.Add(new KeyValuePair<int, string>(19200, "19200"));
            list.Add(new KeyValuePair<int, string>(28800, "28800"));
            list.Add(new KeyValuePair<int, string>(38400, "38400"));
            list.Add(new KeyValuePair<int, string>(57600, "57600"));
            list.Add(new KeyValuePair<int, string>(115200, "115200"));
            if(m_ModelId == 607)
            {
                list.Add(new KeyValuePair<int, string>(128000, "128000"));
                list.Add(new KeyValuePair<int, string>(230400, "230400"));
                list.Add(new KeyValuePair<int, string>(256000, "256000"));
                list.Add(new KeyValuePair<int, string>(460800, "460800"));
                list.Add(new KeyValuePair<int, string>(921600, "921600"));
            }
            return list;
        }
        /// <summary>
        /// A non-empty DataBitList in the model config is used as is. Otherwise 8 is always added,
        /// 6 and 7 are added unless the model is 534, 4356, 4098 or 552, and 5 only for 621 and
        /// 912. For example, 621 gives 5, 6, 7 and 8, while 534 gives only 8.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitDatabitList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(this.m_ModelId);
            if (modelInfo != null && modelInfo.DataBitList != null && modelInfo.DataBitList.Count > 0)
            {
                foreach (int value in modelInfo.DataBitList)
                {
                    list.Add(new KeyValuePair<int, string>(value, value.ToString()));
                }
            }
            else
            {
                if (m_ModelId == 621 || m_ModelId == 912)
                {
                    list.Add(new KeyValuePair<int, string>(5, "5"));
                }
                if (m_ModelId != 534
                    && m_ModelId != 4356
                    && m_ModelId != 4098
                    && m_ModelId != 552)
                {
                    list.Add(new KeyValuePair<int, string>(6, "6"));
                    list.Add(new KeyValuePair<int, string>(7, "7"));
                }
                list.Add(new KeyValuePair<int, string>(8, "8"));
            }
            return list;
        }
        /// <summary>
        /// None, odd and even (keys 0–2) are offered for every model. Mark and space (3 and 4) are
        /// added only for models outside the listed ids and outside 784–788.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitParityList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.No")));
            list.Add(new KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")));
            list.Add(new KeyValuePair<int, string>(2, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")));
            if (m_ModelId != 4356
                && m_ModelId != 4355
                && m_ModelId != 4354
                && m_ModelId != 621
                && m_ModelId != 622
                && m_ModelId != 658
                && m_ModelId != 912
                && m_ModelId != 5887
                && m_ModelId != 552
                && m_ModelId != 600
                && m_ModelId != 660
                && m_ModelId != 661
                && m_ModelId != 4098
                && m_ModelId != 4099
                && m_ModelId != 4356)
            {
                if (m_ModelId < 784 || m_ModelId > 788)
                {
                    list.Add(new KeyValuePair<int, string>(3, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Mark")));
                    list.Add(new KeyValuePair<int, string>(4, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Spaces")));
                }
            }
            return list;
        }
        /// <summary>
        /// Key 1 is always "1". For the listed models, and for 552 when VersionCompare("5.0",
        /// version) is true, key 2 means "1.5" and key 3 means "2"; for all others key 2 means "2".
        /// The same stored key can therefore mean different stop bits on different models.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitStopbitList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(1, "1"));
            if (m_ModelId == 607
                || m_ModelId == 4356
                || m_ModelId == 622
                || m_ModelId == 621
                || m_ModelId == 912
                || m_ModelId == 848
                || (m_ModelId >= 784 && m_ModelId <= 788)
                || (m_ModelId == 552 && LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("5.0", m_DeviceVersion))
                || m_ModelId == 5887)
            {
                list.Add(new KeyValuePair<int, string>(2, "1.5"));
                list.Add(new KeyValuePair<int, string>(3, "2"));
            }
            else
            {
                list.Add(new KeyValuePair<int, string>(2, "2"));
            }
            return list;
        }
        /// <summary>
        /// Besides returning the model's ComWorkModeList, this sets ComWorkModeVisibility and
        /// FlowCtrlVisibility from the model config flags. In status view it moves the flow control
        /// display to the read-only status element.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitWorkModeList()
        {
            DeviceModelConfigInfo modelInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(this.m_ModelId);
            this.ComWorkModeVisibility = modelInfo.WorkModeVisibility ? Visibility.Visible : Visibility.Collapsed;
            this.FlowCtrlVisibility = modelInfo.FlowCtrlVisibility ? Visibility.Visible : Visibility.Collapsed;
            if (this.m_IsStatusView && this.FlowCtrlVisibility == Visibility.Visible)
            {
                this.FlowCtrlStatusVisibility = Visibility.Visible;
            }
            else
            {
                this.FlowCtrlStatusVisibility = Visibility.Collapsed;
            }
            if (this.m_IsStatusView)
            {
                this.FlowCtrlVisibility = Visibility.Collapsed;//状态查看中也需要显示流控状态，此处未界面功能屏蔽
            }
            return modelInfo.ComWorkModeList;
        }
        /// <summary>
        /// No flow control (key 0) is offered for every model. RTS/CTS (1) and XON/XOFF (2) are
        /// added only for models outside the listed ids.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitFlowCtrlList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NoFlowCtrl")));
            if (m_ModelId != 4355
                && m_ModelId != 4354
                && m_ModelId != 658
                && m_ModelId != 5887
                && m_ModelId != 4377
                && m_ModelId != 4378
                && m_ModelId != 4611
                && m_ModelId != 4612
                && m_ModelId != 643
                && m_ModelId != 4098
                && m_ModelId != 4099
                && m_ModelId != 4356)
            {
                list.Add(new KeyValuePair<int, string>(1, "RTS / CTS"));
                list.Add(new KeyValuePair<int, string>(2, "XON / XOFF"));
            }
            return list;
        }
        /// <summary>
        /// Key 0 takes its label from a language lookup, while key 1 uses a fixed label.
        /// </summary>
        public virtual List<KeyValuePair<uint, string>> InitNNetworkModeList()
        {
            List<KeyValuePair<uint, string>> list = new List<KeyValuePair<uint, string>>();
            list.Add(new KeyValuePair<uint, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("AP")));
            list.Add(new KeyValuePair<uint, string>(1, "STA"));
            return list;
        }
        /// <summary>
        /// The loop adds channels 1 through 11 inclusive, 11 entries in all.
        /// </summary>
        public virtual List<KeyValuePair<uint, string>> InitNApChannelList()
        {
            List<KeyValuePair<uint, string>> list = new List<KeyValuePair<uint, string>>();
            for (int i = 1; i <= 11; i++)
            {
                list.Add(new KeyValuePair<uint, string>((uint)i, i.ToString()));
            }
            return list;
        }
        /// <summary>
        /// Key 0 is offered for every model. Models 640–644 get key 1 unless the model is 643, and
        /// key 2 when VersionCompare("2.0", version) is true or an MqttConfig exists. Other models
        /// always get key 1, and key 2 only with an MqttConfig. For example, 643 with an MqttConfig
        /// gives keys 0 and 2.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> InitComForwardingModeList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")));
            if (m_ModelId >= 640 && m_ModelId <= 644)
            {
                if(m_ModelId != 643)
                {
                    list.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
                }
                if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("2.0", m_DeviceVersion) ||
                    (this.DeviceObject != null && this.DeviceObject.MqttConfig != null))
                {
                    list.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType6")));
                }
            }
            else
            {
                if (this.DeviceObject != null && this.DeviceObject.MqttConfig != null)
                {

                    list.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
                    list.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType6")));
                }
                else
                {
                    list.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
                }
            }
            return list;
        }

        /// <summary>
        /// The MQTT group needs mode 2 and an MqttConfig. The MQTT parameters need mode 2 and a
        /// visible groupOther. With nothing selected, both are hidden.
        /// </summary>
        private void cmbComForwardingMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if(this.cmbComForwardingMode.SelectedValue != null)
            {
                int comForwardingMode = (int)cmbComForwardingMode.SelectedValue;
                if(comForwardingMode == 2 && DeviceObject != null && DeviceObject.MqttConfig != null)
                {
                    this.groupMQTT.Visibility = Visibility.Visible;
                }
                else
                {
                    this.groupMQTT.Visibility = Visibility.Collapsed;
                }
                if(comForwardingMode == 2 && this.groupOther.Visibility == Visibility.Visible)
                {
                    MQTTParamVisibility = Visibility.Visible;
                }
                else
                {
                    MQTTParamVisibility = Visibility.Collapsed;
                }
                    
            }
            else
            {
                this.groupMQTT.Visibility = Visibility.Collapsed;
                MQTTParamVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces the MQTT client id with a new GUID whose four hyphens are removed, giving 32
        /// hex characters. Without an MqttConfig the click does nothing.
        /// </summary>
        private void btnGen_Click(object sender, RoutedEventArgs e)
        {
            if(DeviceObject != null && DeviceObject.MqttConfig != null)
            {
                DeviceObject.MqttConfig.ClientId = Guid.NewGuid().ToString().Replace("-", "");
            }
            
        }

        /// <summary>
        /// The text box is re-enabled first, and the selected index then decides the mode. Index 0
        /// means hex input, index 1 ASCII, and index 2 ASCII with editing disabled. Any exception
        /// thrown by the setters is caught and dropped, leaving whatever was set before it.
        /// </summary>
        private void cmbRegisterPackType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                txtRegister.IsEnabled = true;
                if (this.cmbRegisterPackType.SelectedIndex >= 0)
                {
                    if (this.cmbRegisterPackType.SelectedIndex == 0)
                    {
                        this.txtRegister.IsASCII = false;
                        this.txtRegister.IsHex = true;
                    }
                    else
                    {
                        this.txtRegister.IsASCII = true;
                        this.txtRegister.IsHex = false;
                        if (this.cmbRegisterPackType.SelectedIndex == 2)
                        {
                            this.txtRegister.IsEnabled = false;
                        }
                    }
                }
            }
            catch { }
        }
    }
}

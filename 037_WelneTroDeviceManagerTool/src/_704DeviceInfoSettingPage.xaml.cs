/*
 * Shows and edits a network device's settings as one page of a wizard. The constructor uses the
 * device's ModelId, and the runtime type of the optional ext info, to choose which groups of
 * controls are visible. EnterPage copies values from the NetDevice, the _704DeviceInfo and any
 * register/keeplive info into the controls on the first entry only. ExitPage validates in a fixed
 * order and stops at the first failure, showing one message and returning false. When every check
 * passes, it writes the values back into the same objects the constructor received. The visibility
 * values set in the constructor decide which validations ExitPage runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// _704DeviceInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _704DeviceInfoSettingPage : System.Windows.Controls.UserControl, IWizardContent, IDeviceInfoSettingPage
    {
        /// <summary>
        /// Device whose ModelId drives every visibility choice in the constructor. EnterPage reads
        /// its version, MAC and model fields, and ExitPage sets its KeepliveEnabled.
        /// </summary>
        private NetDevice m_NetDevice;
        /// <summary>
        /// Settings object shared with the caller. EnterPage reads it and ExitPage changes its
        /// fields in place rather than returning a copy.
        /// </summary>
        private _704DeviceInfo m_DeviceInfo;
        /// <summary>
        /// Optional and may be null. Its runtime type, KeepliveDeviceInfo or KeepliveDeviceInfo2,
        /// decides which keeplive and register fields EnterPage loads and ExitPage validates.
        /// </summary>
        private RegisterDeviceInfo m_RegisterDeviceInfo;
        /// <summary>
        /// Optional. Only a _840DeviceExtInfo here makes the alarm row visible and lets ExitPage
        /// write DelayTime back into it.
        /// </summary>
        private DeviceInfoBase m_ExtInfo;

        /// <summary>
        /// The fields are stored before InitializeComponent, and the named controls exist only
        /// after it. Every visibility change below must therefore come after that call.
        /// </summary>
        public _704DeviceInfoSettingPage(NetDevice netDevice, _704DeviceInfo deviceInfo, RegisterDeviceInfo registerDeviceInfo = null, DeviceInfoBase extInfo = null)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            m_RegisterDeviceInfo = registerDeviceInfo;
            m_ExtInfo = extInfo;

            InitializeComponent();

            // For models 5904 and 4363 the auto-upload checkbox is hidden. ExitPage still writes
            // its IsChecked value to AutoUpload.
            if (netDevice.ModelId == 5904
                || netDevice.ModelId == 4363)
            {
                this.cbAutoUpload.Visibility = System.Windows.Visibility.Collapsed;
            }

            // These models show the custom-data row and relabel the auto-upload checkbox with the
            // "Common.DIAutoUpload" text. The list also holds 615, 616 and 622, which the keeplive
            // list below leaves out.
            if (netDevice.ModelId == 615
                || netDevice.ModelId == 616
                || netDevice.ModelId == 621
                || netDevice.ModelId == 622
                || netDevice.ModelId == 640
                || netDevice.ModelId == 641
                || netDevice.ModelId == 642
                || netDevice.ModelId == 643
                || netDevice.ModelId == 644
                || netDevice.ModelId == 784
                || netDevice.ModelId == 785
                || netDevice.ModelId == 786)
            {
                this.tbCustomData.Visibility = System.Windows.Visibility.Visible;
                this.txtCustomData.Visibility = System.Windows.Visibility.Visible;
                this.cbAutoUpload.Content = MultiLanguageHelper.GetMultiLanguage("Common.DIAutoUpload");
            }

            // Models in this list get the keeplive row, which makes ExitPage validate the keeplive
            // pack. Model 622 has custom data and no DUT parameters, but it is not in this list.
            if (netDevice.ModelId == 621
                || netDevice.ModelId == 640
                || netDevice.ModelId == 641
                || netDevice.ModelId == 642
                || netDevice.ModelId == 643
                || netDevice.ModelId == 644
                || netDevice.ModelId == 784
                || netDevice.ModelId == 785
                || netDevice.ModelId == 786)
            {
                this.KeepliveParamVisible = Visibility.Visible;
            }

            // DUTNonParamVisible gates the listen-port, server-port and device-id checks in
            // ExitPage. For model 622 it is Collapsed, so ExitPage leaves Port, ServerPort and
            // DeviceID unchanged.
            if (netDevice.ModelId == 621
                || netDevice.ModelId == 622
                || netDevice.ModelId == 640
                || netDevice.ModelId == 641
                || netDevice.ModelId == 642
                || netDevice.ModelId == 643
                || netDevice.ModelId == 644
                || netDevice.ModelId == 784
                || netDevice.ModelId == 785
                || netDevice.ModelId == 786)
            {
                this.DUTNonParamVisible = Visibility.Collapsed;
            }
            else
            {
                this.DUTNonParamVisible = Visibility.Visible;
            }

            // The keys 0 and 1 are the values bound to KeeplivePackType and RegisterPackType.
            // ExitPage casts those ints straight to ushort pack types, so the keys must match what
            // the info objects expect.
            this.KeeplivePackTypeList = new ObservableCollection<KeyValuePair<int, string>>();
            this.KeeplivePackTypeList.Add(new KeyValuePair<int, string>(0, "HEX"));
            this.KeeplivePackTypeList.Add(new KeyValuePair<int, string>(1, "ASCII"));

            this.RegisterPackTypeList = new ObservableCollection<KeyValuePair<int, string>>();
            this.RegisterPackTypeList.Add(new KeyValuePair<int, string>(0, "HEX"));
            this.RegisterPackTypeList.Add(new KeyValuePair<int, string>(1, "ASCII"));
            // Only models 640–644 show the register-pack row. These models are also in the
            // keeplive list, so ExitPage runs both the register block and the separate keeplive
            // block for them.
            if (netDevice.ModelId == 640
                || netDevice.ModelId == 641
                || netDevice.ModelId == 642
                || netDevice.ModelId == 643
                || netDevice.ModelId == 644)
            {
                this.RegisterPackParamVisible = Visibility.Visible;
            }
            else
            {
                this.RegisterPackParamVisible = Visibility.Collapsed;
            }

            // These four models hide the whole auto-upload panel. All other models show it.
            if(netDevice.ModelId == 7936 ||
                netDevice.ModelId == 4967 ||
                netDevice.ModelId == 4968 ||
                netDevice.ModelId == 4971)
            {
                this.spAutoUploadData.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.spAutoUploadData.Visibility = Visibility.Visible;
            }

            // The alarm row and DelayTime are seeded only from a _840DeviceExtInfo. For any other
            // ext type, or none, DelayTime keeps its default of 0 and the row stays collapsed.
            if(m_ExtInfo != null && m_ExtInfo is _840DeviceExtInfo)
            {
                this.AlarmParamVisible = Visibility.Visible;

                this.DelayTime = ((_840DeviceExtInfo)m_ExtInfo).DelayTime;
            }
        }

        #region property

        /// <summary>
        /// WorkTypeSelected defaults to 0, the server-mode key in the list EnterPage builds. Key 1
        /// is client mode.
        /// </summary>
        public static readonly DependencyProperty WorkTypeSelectedProperty = DependencyProperty.Register("WorkTypeSelected", typeof(int), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(0));
        public static readonly DependencyProperty WorkTypeListProperty = DependencyProperty.Register("WorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(null));

        /// <summary>
        /// The constructor always assigns DUTNonParamVisible, so this default of Visible never
        /// survives construction.
        /// </summary>
        public static readonly DependencyProperty DUTNonParamVisibleProperty = DependencyProperty.Register("DUTNonParamVisible", typeof(Visibility), typeof(_704DeviceInfoSettingPage), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// These defaults apply until the constructor or EnterPage overwrite them. With a default
        /// of Collapsed, the keeplive checks are skipped for models outside the keeplive list.
        /// </summary>
        public static readonly DependencyProperty KeepliveParamVisibleProperty = DependencyProperty.Register("KeepliveParamVisible", typeof(Visibility), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty IsKeepliveProperty = DependencyProperty.Register("IsKeeplive", typeof(bool), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(false));
        public static readonly DependencyProperty KeeplivePackTypeProperty = DependencyProperty.Register("KeeplivePackType", typeof(int), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(0));
        public static readonly DependencyProperty KeeplivePackTypeListProperty = DependencyProperty.Register("KeeplivePackTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(null));
        /// <summary>
        /// KeepliveTime starts at 10. EnterPage overwrites it only when the register info is one of
        /// the two keeplive types.
        /// </summary>
        public static readonly DependencyProperty KeepliveTimeProperty = DependencyProperty.Register("KeepliveTime", typeof(int), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(10));
        public static readonly DependencyProperty KeeplivePackProperty = DependencyProperty.Register("KeeplivePack", typeof(String), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(""));

        public static readonly DependencyProperty RegisterPackTypeListProperty = DependencyProperty.Register("RegisterPackTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(null));
        public static readonly DependencyProperty RegisterPackTypeProperty = DependencyProperty.Register("RegisterPackType", typeof(int), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(0));
        /// <summary>
        /// RegisterPackParamVisible and AlarmParamVisible default to Collapsed. The constructor
        /// sets the first for every model and sets the second only for a _840DeviceExtInfo.
        /// </summary>
        public static readonly DependencyProperty RegisterPackParamVisibleProperty = DependencyProperty.Register("RegisterPackParamVisible", typeof(Visibility), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty AlarmParamVisibleProperty = DependencyProperty.Register("AlarmParamVisible", typeof(Visibility), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// DelayTime defaults to 0, which passes the not-negative check in ExitPage.
        /// </summary>
        public static readonly DependencyProperty DelayTimeProperty = DependencyProperty.Register("DelayTime", typeof(int), typeof(_704DeviceInfoSettingPage), new PropertyMetadata(0));

        public int WorkTypeSelected
        {
            get { return (int)GetValue(WorkTypeSelectedProperty); }
            set { SetValue(WorkTypeSelectedProperty, value); }
        }

        public List<KeyValuePair<int, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }

        public Visibility DUTNonParamVisible
        {
            get { return (Visibility)GetValue(DUTNonParamVisibleProperty); }
            set { SetValue(DUTNonParamVisibleProperty, value); }
        }

        public Visibility KeepliveParamVisible
        {
            get { return (Visibility)GetValue(KeepliveParamVisibleProperty); }
            set { SetValue(KeepliveParamVisibleProperty, value); }
        }

        public bool IsKeeplive
        {
            get { return (bool)GetValue(IsKeepliveProperty); }
            set { SetValue(IsKeepliveProperty, value); }
        }

        public int KeeplivePackType
        {
            get { return (int)GetValue(KeeplivePackTypeProperty); }
            set { SetValue(KeeplivePackTypeProperty, value); }
        }

        public ObservableCollection<KeyValuePair<int, string>> KeeplivePackTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(KeeplivePackTypeListProperty); }
            set { SetValue(KeeplivePackTypeListProperty, value); }
        }

        public int KeepliveTime
        {
            get { return (int)GetValue(KeepliveTimeProperty); }
            set { SetValue(KeepliveTimeProperty, value); }
        }

        public string KeeplivePack
        {
            get { return (string)GetValue(KeeplivePackProperty); }
            set { SetValue(KeeplivePackProperty, value); }
        }

        public ObservableCollection<KeyValuePair<int, string>> RegisterPackTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(RegisterPackTypeListProperty); }
            set { SetValue(RegisterPackTypeListProperty, value); }
        }

        public int RegisterPackType
        {
            get { return (int)GetValue(RegisterPackTypeProperty); }
            set { SetValue(RegisterPackTypeProperty, value); }
        }

        public Visibility RegisterPackParamVisible
        {
            get { return (Visibility)GetValue(RegisterPackParamVisibleProperty); }
            set { SetValue(RegisterPackParamVisibleProperty, value); }
        }
        
        public Visibility AlarmParamVisible
        {
            get { return (Visibility)GetValue(AlarmParamVisibleProperty); }
            set { SetValue(AlarmParamVisibleProperty, value); }
        }

        public int DelayTime
        {
            get { return (int)GetValue(DelayTimeProperty); }
            set { SetValue(DelayTimeProperty, value); }
        }

        #endregion

        /// <summary>
        /// Guards the one-time load in EnterPage. Returning to the page keeps the user's edits
        /// instead of reloading them from the device objects.
        /// </summary>
        private bool m_IsLoaded = false;

        /// <summary>
        /// Always returns true, so entering the page never fails. The LanraBex handling at the end
        /// runs on every entry, including after the first load.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoaded)
            {
                // The work-type list is built here rather than in the constructor.
                // WorkTypeSelected is then set from WorkMode cast to int, so a WorkMode of 0
                // selects server mode and 1 selects client mode.
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
                list.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ServerMode")));
                list.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ClientMode")));
                this.WorkTypeList = list;

                this.txtVersion.Text = m_NetDevice.MainVersion;
                this.txtSubVersion.Text = m_NetDevice.SubVersion;
                this.txtMAC.Text = m_NetDevice.MACAddress;
                this.txtDeviceModel.Text = m_NetDevice.Mode;
                this.txtIPAddress.Value = m_DeviceInfo.IP;
                // Ports and the device id are shown as strings. ExitPage parses them back with
                // uint.TryParse and ushort.TryParse.
                this.txtListenPort.Value = m_DeviceInfo.Port.ToString();
                this.txtMask.Value = m_DeviceInfo.Mask;
                this.txtNetGateway.Value = m_DeviceInfo.Gate;
                this.cbAutoIP.IsChecked = m_DeviceInfo.AutoIP;
                this.txtServerAddress.Text = m_DeviceInfo.Server;
                this.txtServerPort.Value = m_DeviceInfo.ServerPort.ToString();
                this.txtDNS.Value = m_DeviceInfo.DNS;
                this.WorkTypeSelected = (int)m_DeviceInfo.WorkMode;
                this.cbAutoUpload.IsChecked = m_DeviceInfo.AutoUpload;
                this.txtDeviceId.Value = m_DeviceInfo.DeviceID.ToString();
                this.txtDeviceName.Text = m_DeviceInfo.DeviceName;

                // Exactly one of these branches runs, depending on the runtime type. Only the
                // KeepliveDeviceInfo2 branch loads RegisterPackType. Any nonzero KeepliveSwitch
                // checks the box, so a value of 2 becomes true and is written back as 1.
                if (m_RegisterDeviceInfo is KeepliveDeviceInfo)
                {
                    KeepliveDeviceInfo info = m_RegisterDeviceInfo as KeepliveDeviceInfo;
                    this.IsKeeplive = info.KeepliveSwitch == 0 ? false : true;
                    this.KeeplivePackType = info.KeepPackType;
                    this.KeepliveTime = (int)info.KeepliveTime;
                    this.KeeplivePack = info.KeeplivePack;
                }
                else if (m_RegisterDeviceInfo is KeepliveDeviceInfo2)
                {
                    KeepliveDeviceInfo2 info = m_RegisterDeviceInfo as KeepliveDeviceInfo2;
                    this.RegisterPackType = info.RegisterPackType;
                    this.IsKeeplive = info.KeepliveSwitch == 0 ? false : true;
                    this.KeeplivePackType = info.KeepPackType;
                    this.KeepliveTime = (int)info.KeepliveTime;
                    this.KeeplivePack = info.KeeplivePack;
                }

                // Custom data is loaded for any non-null register info, whichever subtype it is.
                // For null, the text box keeps its XAML content.
                if (m_RegisterDeviceInfo != null)
                {
                    this.txtCustomData.Text = m_RegisterDeviceInfo.RegisterData;
                }

                m_IsLoaded = true;
            }

            // With LanraBex enabled keeplive is switched off and cannot be turned on, and this runs on
            // every entry, so a value from the device is overwritten.
            if(m_NetDevice.LanraBexEnabled)
            {
                this.IsKeeplive = false;
                this.cbKeeplive.IsEnabled = false;
            }
            else
            {
                // The checkbox is re-enabled here, so toggling LanraBexEnabled between entries
                // restores it.
                this.cbKeeplive.IsEnabled = true;
            }

            return true;
        }

        /// <summary>
        /// Returning false keeps the wizard on this page. Each check shows exactly one message box
        /// and returns, so only the first problem in the order below is reported.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            // Password stays 0 when the box is empty. It is parsed as uint, so "123" gives 123
            // while "abc" or "-1" fails. It is written to the device info only at the end.
            uint pwd = 0;
            if (txtPassword.Password != null && !string.IsNullOrEmpty(txtPassword.Password))
            {
                if (!uint.TryParse(txtPassword.Password, out pwd))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SetPwdInputInvalid"));
                    return false;
                }
            }

            if (!txtIPAddress.VerifyIPAddress(txtIPAddress.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressInvalid"));
                return false;
            }

            if (GetIPAddressBytes(txtMask.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SubNetMaskInputInvalid"));
                return false;
            }

            if (GetIPAddressBytes(txtNetGateway.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DnsGatewayInvalid"));
                return false;
            }

            if (GetIPAddressBytes(txtDNS.Value) == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DnsServerInputInvalid"));
                return false;
            }

            // The port and device-id checks run only for models with DUTNonParamVisible. The local
            // variables start at 0, so an empty port that is not required is stored as 0.
            if (DUTNonParamVisible == Visibility.Visible)
            {
                uint listenPort = 0;
                uint servetPort = 0;
                ushort deviceId = 0;

                // Server mode (0) requires a listen port. Client mode (1) requires a server port,
                // which is checked further down.
                if (WorkTypeSelected == 0 && string.IsNullOrEmpty(txtListenPort.Value.Trim()))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseListenPort"));
                    return false;
                }

                // Text that does not parse is turned into 0 so that it fails the range check. For
                // example, "abc" becomes 0, and "70000" exceeds 65535, so both show
                // ListenPortInvalid.
                if (!string.IsNullOrEmpty(txtListenPort.Value.Trim()))
                {
                    if (!uint.TryParse(txtListenPort.Value.Trim(), out listenPort))
                    {
                        listenPort = 0;
                    }

                    if (listenPort < 1 || listenPort > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ListenPortInvalid"));
                        return false;
                    }
                }

                // In client mode an empty server port is rejected here. In server mode an empty
                // box skips the next block and stores 0.
                if (WorkTypeSelected == 1 && string.IsNullOrEmpty(txtServerPort.Value.Trim()))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputServerPor"));
                    return false;
                }

                if (!string.IsNullOrEmpty(txtServerPort.Value.Trim()))
                {
                    if (!uint.TryParse(txtServerPort.Value.Trim(), out servetPort))
                    {
                        servetPort = 0;
                    }

                    // An out-of-range server port is handled by work type. In client mode "0" is
                    // rejected, while in server mode "0" or "abc" is silently replaced with 9876.
                    if (servetPort < 1 || servetPort > 65535)
                    {
                        if (WorkTypeSelected == 0)
                        {
                            //服务器选项中的服务端口，设置之后实际无法使用，也无提示，暂时先保留服务器选项中的服务端口，并给其赋一个默认值
                            servetPort = 9876;
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                            return false;
                        }
                    }
                }

                // The device id must parse as ushort and be at most 255. For example, "300" parses
                // but is rejected, and "-1" fails to parse. The id is read from the Text property
                // of the control.
                if (DUTNonParamVisible == Visibility.Visible || this.m_NetDevice.ModelId == 4972)
                {
                    if (!ushort.TryParse(this.txtDeviceId.Text.Trim(), out deviceId) || deviceId < 0 || deviceId > 255)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DeviceIDInvalid"));
                        return false;
                    }
                }

                // These three fields are written before the register, keeplive and alarm checks.
                // If one of those later checks returns false, the new port and id values are
                // already stored in m_DeviceInfo.
                m_DeviceInfo.Port = listenPort;
                m_DeviceInfo.ServerPort = servetPort;
                m_DeviceInfo.DeviceID = deviceId;
            }
            
            //仅仅显示注册包内容
            if(RegisterPackParamVisible == Visibility.Visible)
            {
                // The as-cast gives null for any register info that is not KeepliveDeviceInfo2. In
                // that case this whole block does nothing.
                KeepliveDeviceInfo2 info = m_RegisterDeviceInfo as KeepliveDeviceInfo2;

                if (info != null)
                {
                    // The new values are assigned before serializing. RegisterToBytes therefore
                    // sees the edited data, and the info object keeps it even when validation
                    // fails.
                    info.RegisterPackType = (ushort)this.RegisterPackType;
                    info.RegisterData = this.txtCustomData.Text;
                    // A null result from RegisterToBytes means the data could not be encoded for
                    // the chosen pack type. Any encoded register pack longer than 40 bytes is
                    // rejected.
                    byte[] registerBufer = info.RegisterToBytes();
                    if (registerBufer == null)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RegisterPackError"));
                        return false;
                    }
                    else
                    {
                        if (registerBufer.Length > 40)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RegisterTooLong"));
                            return false;
                        }
                    } 

                    // The keeplive fields of a KeepliveDeviceInfo2 are validated inside this
                    // block, using the same empty-pack check and 40-byte limit as the
                    // KeepliveDeviceInfo block below.
                    if (KeepliveParamVisible == Visibility.Visible)
                    {
                        if (this.IsKeeplive == true && string.IsNullOrWhiteSpace(this.KeeplivePack))
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputKeeplive"));
                            return false;
                        }

                        // A checked box is stored as 1 and an unchecked one as 0. The pack type
                        // and time come from the bound properties, cast to the widths the info
                        // object uses.
                        info.KeepliveSwitch = this.IsKeeplive == true ? (ushort)1 : (ushort)0;
                        info.KeepPackType = (ushort)this.KeeplivePackType;
                        info.KeepliveTime = (uint)this.KeepliveTime;
                        info.KeeplivePack = this.KeeplivePack;

                        byte[] buffer = info.KeepliveToBytes();
                        if (buffer == null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeeplivePackError"));
                            return false;
                        }
                        else
                        {
                            if (buffer.Length > 40)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeepliveTooLong"));
                                return false;
                            }
                        }
                    }
                }
            }

            //仅仅显示心跳包内容
            if(KeepliveParamVisible == Visibility.Visible)
            {
                // The empty-pack check runs whenever the keeplive row is visible, even if the
                // register info is not a KeepliveDeviceInfo and nothing is written below.
                if (this.IsKeeplive == true &&  string.IsNullOrWhiteSpace(this.KeeplivePack))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputKeeplive"));
                    return false;
                }

                // Serialization follows the same rules as the KeepliveDeviceInfo2 path. A null
                // result means the pack could not be encoded, and more than 40 bytes is too long.
                KeepliveDeviceInfo info = m_RegisterDeviceInfo as KeepliveDeviceInfo;
                if (info != null)
                {
                    info.KeepliveSwitch = this.IsKeeplive == true ? (ushort)1 : (ushort)0;
                    info.KeepPackType = (ushort)this.KeeplivePackType;
                    info.KeepliveTime = (uint)this.KeepliveTime;
                    info.KeeplivePack = this.KeeplivePack;
                    byte[] buffer = info.KeepliveToBytes();
                    if (buffer == null)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeeplivePackError"));
                        return false;
                    }
                    else
                    {
                        if(buffer.Length > 40)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeepliveTooLong"));
                            return false;
                        }
                    }
                }
            }

            // The literal text is passed to GetMultiLanguage as its key. DelayTime is the bound
            // property, and 0 is accepted because only negative values are rejected.
            if(AlarmParamVisible == Visibility.Visible)
            {
                if (string.IsNullOrWhiteSpace(this.txtDelayTime.Text))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("告警超时时间不能为空!"));
                    return false;
                }

                if(DelayTime < 0)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("告警超时时间必需大于0!"));
                    return false;
                }

                ((_840DeviceExtInfo)m_ExtInfo).DelayTime = DelayTime;
            }

            // This write-back is reached only when every enabled check has passed. A password left
            // empty stores 0.
            m_DeviceInfo.Password = pwd;
            m_DeviceInfo.IP = this.txtIPAddress.Value;
            m_DeviceInfo.Mask = this.txtMask.Value;
            m_DeviceInfo.Gate = this.txtNetGateway.Value;
            // An indeterminate or null checkbox state is stored as false.
            m_DeviceInfo.AutoIP = this.cbAutoIP.IsChecked ?? false;
            m_DeviceInfo.Server = this.txtServerAddress.Text;
            m_DeviceInfo.DNS = this.txtDNS.Value;
            m_DeviceInfo.WorkMode = (uint)WorkTypeSelected;
            m_DeviceInfo.AutoUpload = this.cbAutoUpload.IsChecked ?? false;
            m_DeviceInfo.DeviceName = this.txtDeviceName.Text;
            // KeepliveEnabled follows the checkbox even when the keeplive rows are hidden;
            // EnterPage forces it to false when LanraBexEnabled is set.
            m_NetDevice.KeepliveEnabled = this.IsKeeplive;
            // RegisterData is taken from the text box for every register subtype. For
            // KeepliveDeviceInfo2 this repeats the value already set during its validation.
            if (m_RegisterDeviceInfo != null)
            {
                m_RegisterDeviceInfo.RegisterData = this.txtCustomData.Text;
            }

            return true;
        }

        /// <summary>
        /// Returns null for an address that should be rejected and the parsed bytes otherwise.
        /// Callers use it only as a validity test. Any exception, such as a null string hitting
        /// StartsWith, is caught and also gives null.
        /// </summary>
        private byte[] GetIPAddressBytes(string ip)
        {
            byte[] ret = null;
            try
            {
                if (m_NetDevice != null && m_NetDevice.ModelId >= 623 && m_NetDevice.ModelId <= 626 && ip == "0.0.0.0")
                {
                    return null;
                }

                if (ip.StartsWith("127."))
                {
                    return null;
                }

                // Parsing and format checks are left to DeviceDataParse.IPStringToBytes. Whatever
                // it returns or throws decides the result.
                ret = DeviceDataParse.IPStringToBytes(ip);
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        /************************************************************************/
        /* 实现接口 IWizardContent                                              */
        /************************************************************************/
        public string WizardContentTitle
        {
            // Title shown by the wizard. It is never set in this class.
            get;
            set;
        }

        /// <summary>
        /// The byte interface is not used by this page. SetBytes ignores its input and GetBytes
        /// returns null, because data is passed through the shared settings objects instead.
        /// </summary>
        public void SetBytes(byte[] bytes)
        {
        }

        public byte[] GetBytes()
        {
            return null;
        }

        /// <summary>
        /// Fills the server address with the first IPv4 address of the local host, in the order DNS
        /// returns them. With no IPv4 address the text is left unchanged, and any lookup exception
        /// is swallowed.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName()); 
                if (addresses != null && addresses.Length > 0)
                {
                    foreach (IPAddress addr in addresses)
                    {
                        if (addr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            txtServerAddress.Text = addr.ToString();
                            break;
                        }
                    }
                }
            }
            catch { }
        }
    }
}

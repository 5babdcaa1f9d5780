/*
 * Wizard page where the user chooses between socket and MQTT transport for a 4G IO device and
 * edits its MQTT settings. EnterPage sets the transport flags from the device info's ProtocolType.
 * On the first entry only, it also reads the device's current MQTT configuration through
 * MQTTSettingHelper and copies it into the bound dependency properties on the UI thread. The
 * upload buttons only record the chosen certificate and key file paths and show their names.
 * ExitPage checks those paths when MQTT with SSL is selected, then writes the chosen protocol into
 * the device info object it was given.
 */
using System;
using System.IO;
using LanraBex.Windows;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using System.Windows.Controls;
using LanraBex.Message;
using System.Windows;
using Microsoft.Win32;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ProtocolInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class ProtocolInfoSettingPage : UserControl, IWizardContent
    {
        #region 依赖属性
        /// <summary>
        /// Defaults to true, matching IsMQTT's default of false; EnterPage always sets the two
        /// flags to opposite values.
        /// </summary>
        public static readonly DependencyProperty IsSocketProperty = DependencyProperty.Register("IsSocket",
            typeof(bool), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(true));
        public bool IsSocket
        {
            get { return (bool)base.GetValue(IsSocketProperty); }
            set { base.SetValue(IsSocketProperty, value); }
        }


        /// <summary>
        /// ExitPage reads this flag, not the device info, to decide both whether to validate and
        /// which ProtocolType to write back.
        /// </summary>
        public static readonly DependencyProperty IsMQTTProperty = DependencyProperty.Register("IsMQTT",
            typeof(bool), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(false));
        public bool IsMQTT
        {
            get { return (bool)base.GetValue(IsMQTTProperty); }
            set { base.SetValue(IsMQTTProperty, value); }
        }


        /// <summary>
        /// EnterPage fills this from the device reply, and ExitPage rejects an empty or whitespace
        /// value when MQTT is selected.
        /// </summary>
        public static readonly DependencyProperty URLProperty = DependencyProperty.Register("URL",
            typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string URL
        {
            get { return (string)GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }


        /// <summary>
        /// Filled from mqtt.User; ExitPage does not validate it.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName",
            typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        /// <summary>
        /// Defaults to true until the device reply arrives and replaces it with Convert.ToBoolean
        /// of the SSL field; when true, ExitPage requires all three files.
        /// </summary>
        public static readonly DependencyProperty IsEnabledSSLProperty = DependencyProperty.Register("IsEnabledSSL",
            typeof(bool), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(true));
        public bool IsEnabledSSL
        {
            get { return (bool)GetValue(IsEnabledSSLProperty); }
            set { SetValue(IsEnabledSSLProperty, value); }
        }

        /// <summary>
        /// Display text only: either the localized uploaded text when the device reports CA == 1,
        /// or the file name chosen with the upload button, never the full path.
        /// </summary>
        public static readonly DependencyProperty CaCRTProperty = DependencyProperty.Register("CaCRT",
           typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string CaCRT
        {
            get { return (string)GetValue(CaCRTProperty); }
            set { SetValue(CaCRTProperty, value); }
        }

        /// <summary>
        /// Display text set the same way as CaCRT, driven by the device's CERT flag or by the
        /// client certificate button.
        /// </summary>
        public static readonly DependencyProperty ClientCRTProperty = DependencyProperty.Register("ClientCRT",
            typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string ClientCRT
        {
            get { return (string)GetValue(ClientCRTProperty); }
            set { SetValue(ClientCRTProperty, value); }
        }

        /// <summary>
        /// Display text set the same way as CaCRT, driven by the device's KEY flag or by the key
        /// button.
        /// </summary>
        public static readonly DependencyProperty ClientKeyProperty = DependencyProperty.Register("ClientKey",
            typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string ClientKey
        {
            get { return (string)GetValue(ClientKeyProperty); }
            set { SetValue(ClientKeyProperty, value); }
        }



        /// <summary>
        /// Stays null unless Init finds the image file and loads it.
        /// </summary>
        public static readonly DependencyProperty ProtocolToolTipImageProperty = DependencyProperty.Register("ProtocolToolTipImage",
            typeof(System.Windows.Media.Imaging.BitmapImage), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(null));
        public System.Windows.Media.Imaging.BitmapImage ProtocolToolTipImage
        {
            get { return (System.Windows.Media.Imaging.BitmapImage)GetValue(ProtocolToolTipImageProperty); }
            set { SetValue(ProtocolToolTipImageProperty, value); }
        }


        public static readonly DependencyProperty ProtocolToolTipProperty = DependencyProperty.Register("ProtocolToolTip",
            typeof(string), typeof(ProtocolInfoSettingPage), new UIPropertyMetadata(""));
        public string ProtocolToolTip
        {
            get { return (string)GetValue(ProtocolToolTipProperty); }
            set { SetValue(ProtocolToolTipProperty, value); }
        }
        #endregion
        /// <summary>
        /// Set before the device read is requested, so re-entering the page never reloads, even
        /// when the read failed and delivered defaults.
        /// </summary>
        private bool m_IsLoadedData = false;
        /// <summary>
        /// 是否已经加载数据
        /// </summary>
        public bool IsLoadedData
        {
            get { return m_IsLoadedData; }
        }

        /// <summary>
        /// 选择上传的CA证书文件名称，不在本界面上传，而是在SSL证书界面上
        /// </summary>
        public string CAFileName
        {
            get { return m_CAFileName; }
        }
        /// <summary>
        /// Full path set only by btnUploadCA_Click; it stays empty when the device already reports
        /// a CA but none was chosen on this page, and ExitPage then rejects it while SSL is on.
        /// </summary>
        private string m_CAFileName = "";

        /// <summary>
        /// 选择上传的客户端证书文件名称，不在本界面上传，而是在SSL证书界面上
        /// </summary>
        public string ClientFileName
        {
            get { return m_ClientFileName; }
        }
        private string m_ClientFileName = "";

        /// <summary>
        /// 选择上传的关键文件，不在本界面上传，而是在SSL证书界面上
        /// </summary>
        public string KeyFileName
        {
            get { return m_KeyFileName; }
        }
        private string m_KeyFileName = "";

        /// <summary>
        /// Both initial instances are replaced by the constructor arguments.
        /// </summary>
        private NetDevice m_NetDevice = new NetDevice();
        private _4GIODeviceInfo m_4GIODeviceInfo = new _4GIODeviceInfo();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="netDevice">网络设备</param>
        /// <param name="deviceInfo">设备信息</param>
        public ProtocolInfoSettingPage(NetDevice netDevice, _4GIODeviceInfo deviceInfo)
        {
            InitializeComponent();
            m_NetDevice = netDevice;
            m_4GIODeviceInfo = deviceInfo;
            // Init touches only local resources; the device is not contacted until EnterPage.
            Init();
        }

        /// <summary>
        /// 初始化操作
        /// </summary>
        private void Init()
        {
            try
            {
                // The image is looked up under the application base directory, and a load failure
                // is only logged so construction still completes.
                string toolTipPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "Images", "ToolTip.png");
                if (File.Exists(toolTipPath))
                {
                    ProtocolToolTipImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(toolTipPath));
                }
            }
            catch (Exception ea)
            {
                TestHelper.OutputMsg(ea.ToString(),true);
            }
            // The tooltip text comes from the language resources, not from the device.
            ProtocolToolTip = MultiLanguageHelper.GetMultiLanguage("Common.MQTTToolTip");
        }

        /// <summary>
        /// 进入协议选择界面时
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            //判断当前设备协议类型，来确定是否SSL，MQTT
            if (m_4GIODeviceInfo.ProtocolType == (int)ProtocolTypeEnum.MQTT)
            {
                // Socket is selected for every ProtocolType other than MQTT.
                IsMQTT = true;
                IsSocket = false;
            }
            else
            {
                IsMQTT = false;
                IsSocket = true;
            }
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;
                // The read runs synchronously inside GetMQTTSetting, while the property updates
                // are queued with Dispatcher.BeginInvoke and so are applied asynchronously on the
                // UI thread.
                MQTTSettingHelper.Single.GetMQTTSetting(m_NetDevice.IPAddress, m_NetDevice.MACAddress, m_NetDevice.ModelId, (mqtt) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // After a failed read mqtt is a default struct, so these properties
                        // receive its default field values.
                        URL = mqtt.URL;
                        UserName = mqtt.User;
                        // The password goes straight into the PasswordBox control rather than a
                        // dependency property.
                        txtPassword.Password = mqtt.Password;
                        IsEnabledSSL = Convert.ToBoolean(mqtt.SSL);
                        // Each certificate label changes only when its flag is exactly 1;
                        // otherwise it keeps its current text.
                        if (mqtt.CA == 1)
                        {
                            CaCRT = MultiLanguageHelper.GetMultiLanguage("Common.Uploaded");
                        }
                        if (mqtt.CERT == 1)
                        {
                            ClientCRT = MultiLanguageHelper.GetMultiLanguage("Common.Uploaded");
                        }
                        if (mqtt.KEY == 1)
                        {
                            ClientKey = MultiLanguageHelper.GetMultiLanguage("Common.Uploaded");
                        }
                    }));
                });
            }
            return true;
        }

        /// <summary>
        /// 退出协议选择界面时
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            // Returning here when EnterPage never loaded data skips all validation and leaves
            // ProtocolType unchanged.
            if (!m_IsLoadedData)
            {
                //如果没有加载配置数据，表示即使退出或者保存，这个页面也没有任何更改
                return true;
            }
            // Only MQTT is validated; the socket choice goes straight to writing ProtocolType.
            if (IsMQTT)//仅仅针对MQTT协议的检测
            {
                //检测URL
                if (string.IsNullOrWhiteSpace(URL))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.URLCannotEmpty",this));
                    return false;
                }
                // The SSL checks need file paths chosen on this page; the uploaded label shown
                // from the device reply does not satisfy them.
                if (IsEnabledSSL)
                {
                    // The order is CA, client certificate, then key, each checked for an empty
                    // path and then for existence; the first failure shows a message and keeps the
                    // wizard on this page.
                    if (string.IsNullOrWhiteSpace(CAFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.PleaseUploadCA",this));
                        return false;
                    }
                    if (!File.Exists(CAFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.CANotFound",this));
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(ClientFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.PleaseUploadCert",this));
                        return false;
                    }
                    if (!File.Exists(ClientFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.CERTNotFound",this));
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(KeyFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.PleaseUploadKey",this));
                        return false;
                    }
                    if (!File.Exists(KeyFileName))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ProtocolInfoSettingPage.KeyNotFound",this));
                        return false;
                    }
                }
            }
            //设置4GIO设备的协议类型
            if (IsMQTT)
            {
                // ProtocolType is written back only after every check has passed.
                m_4GIODeviceInfo.ProtocolType = (int)ProtocolTypeEnum.MQTT;
            }
            else
            {
                m_4GIODeviceInfo.ProtocolType = (int)ProtocolTypeEnum.SOCKET;
            }
            return true;
        }

        public string WizardContentTitle
        {
            get;
            set;
        }


        #region CA文件、客户端证书文件、客户端关键文件 上传事件
        /// <summary>
        /// A cancelled dialog returns an empty string, so the previous path and label stay
        /// unchanged.
        /// </summary>
        private void btnUploadCA_Click(object sender, RoutedEventArgs e)
        {
            string file = OpenFile();
            if (!string.IsNullOrWhiteSpace(file))
            {
                m_CAFileName = file;
                // Only the file name is shown, while the full path stays in the field for
                // ExitPage's existence check.
                FileInfo fi = new FileInfo(file);
                CaCRT = fi.Name;
            }
        }

        private void btnUploadClient_Click(object sender, RoutedEventArgs e)
        {
            string file = OpenFile();
            if (!string.IsNullOrWhiteSpace(file))
            {
                m_ClientFileName = file;
                FileInfo fi = new FileInfo(file);
                ClientCRT = fi.Name;
            }
        }

        private void btnUploadKey_Click(object sender, RoutedEventArgs e)
        {
            string file = OpenFile();
            if (!string.IsNullOrWhiteSpace(file))
            {
                m_KeyFileName = file;
                FileInfo fi = new FileInfo(file);
                ClientKey = fi.Name;
            }
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <returns>文件路径</returns>
        private string OpenFile()
        {
            // The filter accepts any file, and no format is checked here or at exit.
            OpenFileDialog m_OpenFileDialog = new OpenFileDialog();
            m_OpenFileDialog.Filter = "*.*|*.*";

            if (m_OpenFileDialog.ShowDialog() == true)
            {
                return m_OpenFileDialog.FileName;
            }
            // An empty string signals cancel, which the callers detect with IsNullOrWhiteSpace.
            return "";
        }
        #endregion

    }
}

/*
 * Builds a device settings dialog from the raw settings block read from a network device, and
 * writes the edited block back to the device. Init chooses a layout by the block's byte length and
 * assembles m_DeviceInfo from matching part objects. It loads the bytes with SetBytes and adds
 * setting pages that receive those same part objects. Pages that offer a virtual COM choice are
 * also kept in m_LanraBexSettingPageList; Init fills them from the current bindings, and Finished
 * reads them to rebind. Finished must run after Init: it checks the name length, may push MQTT
 * settings through SetMQTTData, sends m_DeviceInfo.GetBytes(), rebinds COM ports and reports
 * through its callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 设备设置对话框
    /// </summary>
    public class DeviceSettingDialog : BaseSettingDialog
    {
        /// <summary>
        /// Composite settings block built by Init. It stays null until a data length matches a
        /// case, and Finished refuses to save while it is null. Its parts are the objects handed to
        /// the pages, so GetBytes in Finished serialises whatever the pages left in them.
        /// </summary>
        DeviceInfo m_DeviceInfo;
        /// <summary>
        /// Pages whose virtual COM selection is loaded in Init and read back in Finished. A page's
        /// index i in this list stands for device port i + 1 in both places. Init clears the list
        /// so pages from an earlier call are not bound again.
        /// </summary>
        List<BaseComSettingPage> m_LanraBexSettingPageList = new List<BaseComSettingPage>();
        /// <summary>
        /// Device found by the search. Its model id, MAC and IP address choose pages and address
        /// the save calls. After a successful save Finished writes the new Port and Id back into
        /// it.
        /// </summary>
        NetDevice m_SearchNetDeviceInfo;
        bool m_IsNetDevice;
        /// <summary>
        /// Set by the binding query in Init. When true, every page shows one fixed COM port, and
        /// Finished skips sending new bindings.
        /// </summary>
        bool m_IsMappingSameLanraBex;

        /// <summary>
        /// Protocol page. In this class only the 476-byte layout creates it, and SetMQTTData treats
        /// null as "no MQTT to send". Init resets it to null on every call, so a page from an
        /// earlier layout never survives.
        /// </summary>
        ProtocolInfoSettingPage m_ProtocolInfoSettingPage;

        #region 外部设置属性
        /// <summary>
        /// Port used together with IP when a caller supplies an explicit IP. If IP is left empty,
        /// Finished ignores this value.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// When this is null or empty, Finished saves through the searched device's MAC and IP
        /// address. Otherwise Finished saves through this IP and Port, using the other
        /// SetNetWorkDeviceData overload.
        /// </summary>
        public string IP { get; set; }


        #endregion

        #region 初始化DeviceInfo方法
        /// <summary>
        /// 初始化网口设备设置参数
        /// </summary>
        /// <param name="netDevice"></param>
        /// <param name="data"></param>
        public void Init(NetDevice netDevice, byte[] data)
        {
            // Reading data.Length needs data to be non-null. The same length selects the layout in
            // the switch below.
            TestHelper.OutputMsg(string.Format("获取到设置数据，长度：{0}", data.Length), true);

            m_IsNetDevice = true;
            m_SearchNetDeviceInfo = netDevice;
            this.Width = 715;
            this.Height = 650;
            // The page list and protocol page are reset here, but m_DeviceInfo is not. When the
            // length matches no case, m_DeviceInfo keeps the value it had before this call.
            m_LanraBexSettingPageList.Clear();
            m_ProtocolInfoSettingPage = null;
            // Each case adds its part objects to DeviceInfoList first and then calls SetBytes once
            // with the whole buffer, so every part exists before the bytes are loaded. The list's
            // first entry is the head part, which Finished inspects by type for the name check,
            // the static IP and the Port/Id write-back. A length with no case adds no pages.
            switch (data.Length)
            {
                // 704-byte layout: a head part and a sub-device collection. Neither page goes into
                // m_LanraBexSettingPageList, so this layout never takes part in COM binding.
                case 704:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info704 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info704);
                    _704SubDeviceInfos sub704 = new _704SubDeviceInfos();
                    m_DeviceInfo.DeviceInfoList.Add(sub704);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage = new _704DeviceInfoSettingPage(netDevice, info704,null ,null);
                    _704DeviceInfoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage);
                    if (netDevice.ModelId != 5904)  /// 5904 虚拟串口主机TCP 串口1-8网络高级		没有“其他数据”的操作；
                    {
                        // The sub-device page is also left out for model ids 5194–5199 and
                        // 5216–5219. For example, model 5197 shows only the device page, while
                        // model 5200 gets both pages.
                        if (!(netDevice.ModelId >= 5194 && netDevice.ModelId <= 5199) &&
                            !(netDevice.ModelId >= 5216 && netDevice.ModelId <= 5219))
                        {
                            _704SubDeviceSettingPage _704SubDeviceSettingPage = new _704SubDeviceSettingPage(sub704.SubDevices);
                            _704SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SubDeviceParam");
                            AddContentControl(_704SubDeviceSettingPage);
                        }
                    }
                    break;
                // 768-byte layout: head part plus a _768SubDeviceInfo, each with its own page. No
                // page is registered for COM binding.
                case 768:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info7042 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info7042);
                    _768SubDeviceInfo sub7682 = new _768SubDeviceInfo();

                    m_DeviceInfo.DeviceInfoList.Add(sub7682);
                    m_DeviceInfo.SetBytes(data);


                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage2 = new _704DeviceInfoSettingPage(netDevice, info7042, null, null);
                    _704DeviceInfoSettingPage2.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage2);
                    _768SubDeviceSettingPage _768SubDeviceSettingPage = new _768SubDeviceSettingPage(netDevice, sub7682);
                    // Unlike the other cases, the title key here is a literal text rather than a
                    // "Common." key.
                    _768SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("其他参数");
                    AddContentControl(_768SubDeviceSettingPage);
                    break;
                // 252-byte layout: head part plus one serial part. Its serial page is the only
                // page in the binding list, so it maps to device port 1.
                case 252:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7043 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7043);
                        _252SubDeviceInfo sub2522 = new _252SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(sub2522);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage3 = new _704DeviceInfoSettingPage(netDevice, info7043, null, null);
                        _704DeviceInfoSettingPage3.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage3);
                        _252SubDeviceSettingPage _252SubDeviceSettingPage = new _252SubDeviceSettingPage(netDevice, sub2522);
                        // For models 848 and 13312 the page keeps its port settings but hides the
                        // virtual COM parameters. The page is still added to
                        // m_LanraBexSettingPageList, so it still takes part in binding.
                        if (netDevice.ModelId == 848 || netDevice.ModelId == 13312)
                        {
                            _252SubDeviceSettingPage.LanraBexParamVisibility = Visibility.Collapsed;
                        }
                        _252SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_252SubDeviceSettingPage);
                        m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage);
                        break;
                    }
                // 256-byte layout. It reuses _252SubDeviceSettingPage with a _256SubDeviceInfo,
                // and that page becomes binding port 1.
                case 256:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7045 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7045);
                        _256SubDeviceInfo sub2562 = new _256SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(sub2562);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage4 = new _704DeviceInfoSettingPage(netDevice, info7045, null, null);
                        _704DeviceInfoSettingPage4.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage4);
                        _252SubDeviceSettingPage _252SubDeviceSettingPage2 = new _252SubDeviceSettingPage(netDevice, sub2562);
                        _252SubDeviceSettingPage2.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_252SubDeviceSettingPage2);
                        m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage2);
                        break;
                    }
                // 452-byte layout. The serial page and the WIFI page are both built on the same
                // sub4522 object, so both pages work on one part of the block. Only the serial
                // page is registered for binding.
                case 452:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info7044 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info7044);
                    _452SubDeviceInfo sub4522 = new _452SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4522);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage5 = new _704DeviceInfoSettingPage(netDevice, info7044, null, null);
                    _704DeviceInfoSettingPage5.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage5);

                    _252SubDeviceSettingPage _252SubDeviceSettingPage3 = new _252SubDeviceSettingPage(netDevice, sub4522);

                    _252SubDeviceSettingPage3.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage3);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage3);

                    WIFIDeviceSettingPage _wifiSettingPage = new WIFIDeviceSettingPage(netDevice, sub4522);
                    _wifiSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                    AddContentControl(_wifiSettingPage);

                    break;
                // 476-byte layout: head, serial/WIFI part and a _4GIODeviceInfo third part. That
                // third part is passed both to the device page and to the protocol page. This is
                // the only case that creates m_ProtocolInfoSettingPage.
                case 476:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info1 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info1);
                    _452SubDeviceInfo sub4521 = new _452SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4521);
                    _4GIODeviceInfo info4_2 = new _4GIODeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2);
                    m_DeviceInfo.SetBytes(data);


                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage6 = new _704DeviceInfoSettingPage(netDevice, info1, info4_2, null);
                    _704DeviceInfoSettingPage6.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage6);

                    _252SubDeviceSettingPage _252SubDeviceSettingPage4 = new _252SubDeviceSettingPage(netDevice, sub4521);

                    _252SubDeviceSettingPage4.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage4);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage4);

                    WIFIDeviceSettingPage _wifiSettingPage4 = new WIFIDeviceSettingPage(netDevice, sub4521);
                    _wifiSettingPage4.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                    AddContentControl(_wifiSettingPage4);

                    // The page is stored in the field as well as being added, because SetMQTTData
                    // later reads its MQTT values from the field.
                    m_ProtocolInfoSettingPage = new ProtocolInfoSettingPage(netDevice, info4_2);
                    m_ProtocolInfoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.ProtocolParam");
                    AddContentControl(m_ProtocolInfoSettingPage);

                    break;
                // 472-byte layout: the third part is a RegisterDeviceInfo, and it is given to the
                // device page.
                case 472:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info471 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info471);
                    _452SubDeviceInfo sub4524 = new _452SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4524);
                    RegisterDeviceInfo info4_4_ = new RegisterDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4_4_);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage8 = new _704DeviceInfoSettingPage(netDevice, info471, info4_4_, null);
                    _704DeviceInfoSettingPage8.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage8);

                    _252SubDeviceSettingPage _252SubDeviceSettingPage6 = new _252SubDeviceSettingPage(netDevice, sub4524);

                    _252SubDeviceSettingPage6.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage6);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage6);

                    // The WIFI page is left out for models 640, 629, 630 and 631. The serial page
                    // is still added and still bound as port 1.
                    if (netDevice.ModelId != 640 &&
                       netDevice.ModelId != 629 &&
                       netDevice.ModelId != 630 &&
                       netDevice.ModelId != 631)
                    {
                        WIFIDeviceSettingPage _wifiSettingPage6 = new WIFIDeviceSettingPage(netDevice, sub4524);
                        _wifiSettingPage6.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                        AddContentControl(_wifiSettingPage6);
                    }


                    // This adds the protocol page only if one exists. Init does not
                    // create it in this case.
                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 524-byte layout: the third part is a KeepliveDeviceInfo, and it is passed to the
                // device page.
                case 524:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info4724 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4724);
                    _452SubDeviceInfo sub4729 = new _452SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4729);
                    KeepliveDeviceInfo info4_2_2 = new KeepliveDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2_2);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage9 = new _704DeviceInfoSettingPage(netDevice, info4724, info4_2_2, null);
                    _704DeviceInfoSettingPage9.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage9);

                    _252SubDeviceSettingPage _252SubDeviceSettingPage7 = new _252SubDeviceSettingPage(netDevice, sub4729);

                    _252SubDeviceSettingPage7.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage7);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage7);

                    // The WIFI page is left out for models 784, 785 and 786.
                    if (netDevice.ModelId != 784 &&
                       netDevice.ModelId != 785 &&
                       netDevice.ModelId != 786
                       )
                    {
                        WIFIDeviceSettingPage _wifiSettingPage7 = new WIFIDeviceSettingPage(netDevice, sub4729);
                        _wifiSettingPage7.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                        AddContentControl(_wifiSettingPage7);
                    }

                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 548-byte layout: same pages as 524, but the third part is KeepliveDeviceInfo2.
                // The WIFI page is added for every model.
                case 548:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo info47242 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info47242);
                    _452SubDeviceInfo sub47292 = new _452SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub47292);
                    KeepliveDeviceInfo2 info4_2_22 = new KeepliveDeviceInfo2();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2_22);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage92 = new _704DeviceInfoSettingPage(netDevice, info47242, info4_2_22, null);
                    _704DeviceInfoSettingPage92.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage92);

                    _252SubDeviceSettingPage _252SubDeviceSettingPage8 = new _252SubDeviceSettingPage(netDevice, sub47292);

                    _252SubDeviceSettingPage8.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage8);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage8);

                    WIFIDeviceSettingPage _wifiSettingPage8 = new WIFIDeviceSettingPage(netDevice, sub47292);
                    _wifiSettingPage8.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                    AddContentControl(_wifiSettingPage8);

                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 660-byte layout: _660SubDeviceInfo with its own serial page and a WIFI660 page,
                // both sharing sub6609, plus a KeepliveDeviceInfo for the device page.
                case 660:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo _704DeviceInfo47242 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_704DeviceInfo47242);
                    _660SubDeviceInfo sub6609 = new _660SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub6609);
                    KeepliveDeviceInfo info4_2_23 = new KeepliveDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2_23);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage93 = new _704DeviceInfoSettingPage(netDevice,
                        _704DeviceInfo47242, info4_2_23, null);
                    _704DeviceInfoSettingPage93.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage93);

                    _660SubDeviceSettingPage _252SubDeviceSettingPage93 = new _660SubDeviceSettingPage(netDevice, sub6609);

                    _252SubDeviceSettingPage93.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage93);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage93);

                    WIFI660DeviceSettingPage _wifiSettingPage93 = new WIFI660DeviceSettingPage(netDevice, sub6609);
                    _wifiSettingPage93.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                    AddContentControl(_wifiSettingPage93);

                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 684-byte layout: same as 660, but the third part is KeepliveDeviceInfo2.
                case 684:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo _704DeviceInfo47243 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_704DeviceInfo47243);
                    _660SubDeviceInfo sub66092 = new _660SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub66092);
                    KeepliveDeviceInfo2 info4_2_24 = new KeepliveDeviceInfo2();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2_24);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage94 = new _704DeviceInfoSettingPage(netDevice, _704DeviceInfo47243, info4_2_24, null);
                    _704DeviceInfoSettingPage94.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage94);

                    _660SubDeviceSettingPage _252SubDeviceSettingPage94 = new _660SubDeviceSettingPage(netDevice, sub66092);

                    _252SubDeviceSettingPage94.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage94);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage94);

                    WIFI660DeviceSettingPage _wifiSettingPage94 = new WIFI660DeviceSettingPage(netDevice, sub66092);
                    _wifiSettingPage94.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                    AddContentControl(_wifiSettingPage94);

                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 468-byte layout: _468SubDeviceInfo, shared by the serial page and an ESP WIFI
                // page.
                case 468:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo _704DeviceInfo95E = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_704DeviceInfo95E);
                    _468SubDeviceInfo sub4682 = new _468SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4682);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage96 = new _704DeviceInfoSettingPage(netDevice, _704DeviceInfo95E, null, null);
                    _704DeviceInfoSettingPage96.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage96);

                    // For model 7936 neither the serial page nor the WIFI page is shown. Nothing
                    // is added to m_LanraBexSettingPageList, so no binding is done for it.
                    if (netDevice.ModelId != 7936)
                    {
                        _252SubDeviceSettingPage _252SubDeviceSettingPage96 = new _252SubDeviceSettingPage(netDevice, sub4682);

                        _252SubDeviceSettingPage96.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_252SubDeviceSettingPage96);
                        m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage96);

                        ESPWIFIDeviceSettingPage _wifiSettingPage96 = new ESPWIFIDeviceSettingPage(netDevice, sub4682);
                        _wifiSettingPage96.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.WIFIParam");
                        AddContentControl(_wifiSettingPage96);
                    }

                    break;
                // 1404-byte layout: one head part followed by ten _252SubDeviceInfo parts. The
                // parts therefore sit at DeviceInfoList indices 1 through 10.
                case 1404:
                    m_DeviceInfo = new DeviceInfo();
                    TestHelper.OutputMsg(string.Format("设置数据长度：{0}", data.Length), true);

                    _704DeviceInfo info4DTU = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4DTU);

                    // All ten serial parts must be in the list before SetBytes, so this loop only
                    // creates the parts. Their pages are built after the bytes are loaded.
                    for (int i = 0; i < 10; i++)
                    {
                        _252SubDeviceInfo sub252 = new _252SubDeviceInfo();

                        m_DeviceInfo.DeviceInfoList.Add(sub252);
                    }

                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage infoSettingPage = new _704DeviceInfoSettingPage(netDevice, info4DTU, null, null);
                    infoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(infoSettingPage);

                    // Loop index i runs 1–10 and matches both the DeviceInfoList index and the
                    // "Common.ComN" title key. For example, i = 3 reads DeviceInfoList[3], takes
                    // the title from "Common.Com3" and "Common.Param", and becomes list entry 2,
                    // which binding treats as port 3.
                    for (int i = 1; i <= 10; i++)
                    {
                        // 从10个串口设置中找
                        _252SubDeviceInfo sub252 = m_DeviceInfo.DeviceInfoList[i] as _252SubDeviceInfo;
                        _252SubDeviceSettingPage _252SubDeviceSettingPage = new _252SubDeviceSettingPage(netDevice, sub252);
                        _252SubDeviceSettingPage.WizardContentTitle = string.Format("{0}{1}",
                            MultiLanguageHelper.GetMultiLanguage("Common.Com" + i),
                            MultiLanguageHelper.GetMultiLanguage("Common.Param"));
                        AddContentControl(_252SubDeviceSettingPage);
                        m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage);
                    }

                    break;
                // 680-byte layout: a different head type, _680DeviceInfo, plus sub-devices. No
                // page is registered for binding, and the head's name is read as IPTCPName in
                // Finished.
                case 680:
                    m_DeviceInfo = new DeviceInfo();
                    _680DeviceInfo info6807 = new _680DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info6807);
                    _680SubDeviceInfos sub6802 = new _680SubDeviceInfos();
                    m_DeviceInfo.DeviceInfoList.Add(sub6802);
                    m_DeviceInfo.SetBytes(data);

                    _680DeviceInfoSettingPage _680DeviceInfoSettingPage = new _680DeviceInfoSettingPage(netDevice, info6807);
                    _680DeviceInfoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_680DeviceInfoSettingPage);
                    _680SubDeviceSettingPage _680SubDeviceSettingPage = new _680SubDeviceSettingPage(sub6802.SubDevices);
                    _680SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SubDeviceParam");
                    AddContentControl(_680SubDeviceSettingPage);
                    break;
                // 764-byte layout: the 680 parts plus a trailing _764DeviceInfo. A single device
                // page receives both the head part and the _764DeviceInfo.
                case 764:
                    m_DeviceInfo = new DeviceInfo();
                    _680DeviceInfo info680 = new _680DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info680);
                    _680SubDeviceInfos sub6803 = new _680SubDeviceInfos();
                    m_DeviceInfo.DeviceInfoList.Add(sub6803);
                    _764DeviceInfo info764 = new _764DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info764);
                    m_DeviceInfo.SetBytes(data);

                    _764DeviceInfoSettingPage _764DeviceInfoSettingPage = new _764DeviceInfoSettingPage(netDevice, info680, info764);
                    _764DeviceInfoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_764DeviceInfoSettingPage);
                    _680SubDeviceSettingPage _764SubDeviceSettingPage = new _680SubDeviceSettingPage(sub6803.SubDevices);
                    _764SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SubDeviceParam");
                    AddContentControl(_764SubDeviceSettingPage);
                    break;
                // 528-byte layout: the serial page is also given the head part info7046, so it can
                // work with head values. It is not in the binding list.
                case 528:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7046 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7046);
                        _528SubDeviceInfo subCOM528 = new _528SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(subCOM528);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage10 = new _704DeviceInfoSettingPage(netDevice, info7046, null, null);
                        _704DeviceInfoSettingPage10.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage10);
                        _528SubDeviceSettingPage _528SubDeviceSettingPage = new _528SubDeviceSettingPage(netDevice, subCOM528, info7046);


                        _528SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_528SubDeviceSettingPage);
                        break;
                    }
                // 264-byte layout: like 528, the serial page receives both the serial part and the
                // head part.
                case 264:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7047 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7047);
                        _264SubDeviceInfo sub2642 = new _264SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(sub2642);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage7 = new _704DeviceInfoSettingPage(netDevice, info7047, null, null);
                        _704DeviceInfoSettingPage7.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage7);
                        _264SubDeviceSettingPage _264SubDeviceSettingPage = new _264SubDeviceSettingPage(netDevice, sub2642, info7047);


                        _264SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_264SubDeviceSettingPage);
                        break;
                    }
                // 140-byte layout: head part plus _140SubDeviceInfo, with a serial page that is
                // not bound.
                case 140:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7048 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7048);
                        _140SubDeviceInfo subCOM140 = new _140SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(subCOM140);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage11 = new _704DeviceInfoSettingPage(netDevice, info7048, null, null);
                        _704DeviceInfoSettingPage11.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage11);
                        _140SubDeviceSettingPage _140SubDeviceSettingPage = new _140SubDeviceSettingPage(netDevice, subCOM140);

                        _140SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_140SubDeviceSettingPage);
                        break;
                    }
                // 127-byte layout: head part plus _127SubDeviceInfo, with a serial page that is
                // not bound.
                case 127:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info7049 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7049);
                        _127SubDeviceInfo subCOM127 = new _127SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(subCOM127);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage _704DeviceInfoSettingPage12 = new _704DeviceInfoSettingPage(netDevice, info7049, null, null);
                        _704DeviceInfoSettingPage12.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(_704DeviceInfoSettingPage12);
                        _127SubDeviceSettingPage _127SubDeviceSettingPage = new _127SubDeviceSettingPage(netDevice, subCOM127);

                        _127SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_127SubDeviceSettingPage);
                        break;
                    }
                // 864-byte layout: _864SubDeviceInfo plus KeepliveDeviceInfo. The _864 serial page
                // is registered as binding port 1.
                case 864:
                    m_DeviceInfo = new DeviceInfo();
                    _704DeviceInfo _704DeviceInfo47244 = new _704DeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_704DeviceInfo47244);
                    _864SubDeviceInfo sub4804 = new _864SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(sub4804);
                    KeepliveDeviceInfo info4_2_22e = new KeepliveDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(info4_2_22e);
                    m_DeviceInfo.SetBytes(data);

                    _704DeviceInfoSettingPage _704DeviceInfoSettingPage97 = new _704DeviceInfoSettingPage(netDevice, _704DeviceInfo47244, info4_2_22e, null);
                    _704DeviceInfoSettingPage97.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_704DeviceInfoSettingPage97);

                    _864SubDeviceSettingPage _252SubDeviceSettingPage97 = new _864SubDeviceSettingPage(netDevice, sub4804);

                    _252SubDeviceSettingPage97.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_252SubDeviceSettingPage97);
                    m_LanraBexSettingPageList.Add(_252SubDeviceSettingPage97);

                    if (m_ProtocolInfoSettingPage != null) AddContentControl(m_ProtocolInfoSettingPage);
                    break;
                // 192-byte layout. The head part is built from the device MAC, and the sub part is
                // a _224SubDeviceInfo.
                case 192:
                    m_DeviceInfo = new DeviceInfo();
                    _192DeviceInfo _192DeviceInfo1 = new _192DeviceInfo(netDevice.MACAddress);
                    m_DeviceInfo.DeviceInfoList.Add(_192DeviceInfo1);
                    _224SubDeviceInfo _192SubDeviceInfo = new _224SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_192SubDeviceInfo);
                    m_DeviceInfo.SetBytes(data);

                    _224DeviceInfoSettingPage _192DeviceInfoSettingPage6 = new _224DeviceInfoSettingPage(netDevice, _192DeviceInfo1);
                    _192DeviceInfoSettingPage6.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_192DeviceInfoSettingPage6);

                    // Models 772–774 get the 192-specific serial page, and every other model gets
                    // the 224 page on the same sub part. For example, 773 gets the 192 page and
                    // 775 gets the 224 page.
                    if (netDevice.ModelId >= 772 &&
                        netDevice.ModelId <= 774)
                    {
                        _192SubDeviceSettingPage _192SubDeviceSettingPage = new _192SubDeviceSettingPage(netDevice, _192SubDeviceInfo);

                        _192SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_192SubDeviceSettingPage);
                    }
                    else
                    {
                        _224SubDeviceSettingPage _224SubDeviceSettingPage = new _224SubDeviceSettingPage(netDevice, _192SubDeviceInfo);

                        _224SubDeviceSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(_224SubDeviceSettingPage);
                    }


                    break;

                // 208-byte layout: a _224DeviceInfo head built from the MAC, plus a
                // _224SubDeviceInfo. Finished's Port/Id write-back has a branch for this head
                // type.
                case 208:
                    m_DeviceInfo = new DeviceInfo();
                    _224DeviceInfo _224DeviceInfo1 = new _224DeviceInfo(netDevice.MACAddress);
                    m_DeviceInfo.DeviceInfoList.Add(_224DeviceInfo1);
                    _224SubDeviceInfo _224SubDeviceInfo = new _224SubDeviceInfo();
                    m_DeviceInfo.DeviceInfoList.Add(_224SubDeviceInfo);
                    m_DeviceInfo.SetBytes(data);

                    _224DeviceInfoSettingPage _224DeviceInfoSettingPage = new _224DeviceInfoSettingPage(netDevice, _224DeviceInfo1);
                    _224DeviceInfoSettingPage.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                    AddContentControl(_224DeviceInfoSettingPage);

                    _224SubDeviceSettingPage _224SubDeviceSettingPage2 = new _224SubDeviceSettingPage(netDevice, _224SubDeviceInfo);

                    _224SubDeviceSettingPage2.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                    AddContentControl(_224SubDeviceSettingPage2);
                    break;
                // 836-byte layout: head, sub-device collection and a _256SubDeviceInfo serial part
                // in that order. Only the serial page is bound, as port 1.
                case 836:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info5 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info5);
                        _704SubDeviceInfos info6 = new _704SubDeviceInfos();
                        m_DeviceInfo.DeviceInfoList.Add(info6);
                        _256SubDeviceInfo info7 = new _256SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage settingPage1 = new _704DeviceInfoSettingPage(netDevice, info5, null, null);
                        settingPage1.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(settingPage1);
                        _704SubDeviceSettingPage settingPage2 = new _704SubDeviceSettingPage(info6.SubDevices);
                        settingPage2.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SubDeviceParam");
                        AddContentControl(settingPage2);
                        _252SubDeviceSettingPage settingPage3 = new _252SubDeviceSettingPage(netDevice, info7);

                        settingPage3.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(settingPage3);
                        m_LanraBexSettingPageList.Add(settingPage3);
                        break;
                    }
                // 840-byte layout: the 836 parts plus a trailing _840DeviceExtInfo. The extension
                // part goes to the device page as its fourth argument.
                case 840:
                    {
                        m_DeviceInfo = new DeviceInfo();
                        _704DeviceInfo info5 = new _704DeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info5);
                        _704SubDeviceInfos info6 = new _704SubDeviceInfos();
                        m_DeviceInfo.DeviceInfoList.Add(info6);
                        _256SubDeviceInfo info7 = new _256SubDeviceInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info7);
                        _840DeviceExtInfo info840Ext = new _840DeviceExtInfo();
                        m_DeviceInfo.DeviceInfoList.Add(info840Ext);
                        m_DeviceInfo.SetBytes(data);

                        _704DeviceInfoSettingPage settingPage1 = new _704DeviceInfoSettingPage(netDevice, info5, null, info840Ext);
                        settingPage1.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.DeviceParam");
                        AddContentControl(settingPage1);
                        _704SubDeviceSettingPage settingPage2 = new _704SubDeviceSettingPage(info6.SubDevices);
                        settingPage2.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SubDeviceParam");
                        AddContentControl(settingPage2);
                        _252SubDeviceSettingPage settingPage3 = new _252SubDeviceSettingPage(netDevice, info7);

                        settingPage3.WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("Common.SerialPortParam");
                        AddContentControl(settingPage3);
                        m_LanraBexSettingPageList.Add(settingPage3);
                        break;
                    }

            }

            // Runs for every layout, but it only affects pages in m_LanraBexSettingPageList. For
            // layouts without such pages the loop body never runs, and only
            // m_IsMappingSameLanraBex is set.
            VirtualSerialPortManager.Single.GetAllVirtualSerialPort(lanrabexList =>
            {
                // This query runs inside the port-list callback, so lanrabexList is already
                // available when each page is filled.
                VirtualSerialPortManager.Single.GetC2000BindingVirtualSerialPort((getResult, isSameLanraBex, lanrabex, dic) =>
                {
                    // Kept so that Finished skips rebinding when the ports are already tied to one
                    // shared COM port.
                    m_IsMappingSameLanraBex = isSameLanraBex;
                    for (var i = 0; i < m_LanraBexSettingPageList.Count; i++)
                    {
                        var settingPage = m_LanraBexSettingPageList[i];
                        settingPage.LanraBexList = lanrabexList;

                        // Every page is given the same lanrabex value and locked, whichever device
                        // port it stands for.
                        if (isSameLanraBex)
                        {
                            //绑定虚拟串口相同的虚拟串口，不可选
                            settingPage.CanMappingLanraBex = false;
                            settingPage.SelectedLanraBex = lanrabex;
                        }
                        else
                        {
                            //所有的串口都可以设置
                            settingPage.CanMappingLanraBex = true;

                            // When dic is null, the pages stay selectable, but no current
                            // selection is set on them.
                            if (dic != null)
                            {
                                // The binding table is keyed by the MAC with colons replaced by
                                // dots. Finished builds its binding key the same way, so reads and
                                // writes use one format.
                                string mac = netDevice.MACAddress.Replace(':', '.');
                                Dictionary<int, int> portDic = new Dictionary<int, int>();
                                if (dic.TryGetValue(mac, out portDic))
                                {
                                    int portvcom = 0;
                                    // The inner table maps a device port number to a COM number.
                                    // List entry i is looked up as port i + 1, so the first page
                                    // reads port 1.
                                    if (portDic.TryGetValue(i + 1, out portvcom))
                                    {
                                        settingPage.SelectedLanraBex = portvcom;
                                    }
                                }

                            }
                        }
                    }
                });
            });
        }

        private void btnSaveDefault_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 重写完成设置方法
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            // Captured by the nested callbacks. It is still false unless the device write
            // succeeds, and it is the value finally passed to action.
            bool result = false;

            if (m_DeviceInfo != null)
            {
                Action settingAction = null;

                // Holds the whole save sequence, so it can run either right away or after the user
                // confirms a long name. Each step continues inside the previous step's callback.
                settingAction = new Action(() =>
                {
                    //先查看
                    SetMQTTData(setMQTTResult =>
                    {
                        // When the MQTT step reports failure, a message is shown and the save ends
                        // here. Nothing is written to the device and action is not called.
                        if (!setMQTTResult)
                        {
                            if (m_SearchNetDeviceInfo.ModelId != 615 ||
                            m_SearchNetDeviceInfo.ModelId != 616)
                            {
                                UiMessageBox.ShowDialog(@"协议配置失败!");
                                return;
                            }
                        }

                        // The two overloads take their arguments in different order. This one
                        // receives the MAC before the searched IP, while the other receives the
                        // explicit IP before the MAC and then the Port.
                        if (string.IsNullOrEmpty(IP))
                        {
                            result = DeviceSettingManager.Single.SetNetWorkDeviceData(m_SearchNetDeviceInfo.ModelId, m_SearchNetDeviceInfo.MACAddress, m_SearchNetDeviceInfo.IPAddress, m_DeviceInfo.GetBytes());
                        }
                        else
                        {
                            result = DeviceSettingManager.Single.SetNetWorkDeviceData(m_SearchNetDeviceInfo.ModelId, IP, m_SearchNetDeviceInfo.MACAddress, m_DeviceInfo.GetBytes(), Port);
                        }

                        // On a failed device write the save stops before any binding or
                        // write-back, and action is not called.
                        if (!result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed"));
                            return;
                        }


                        //虚拟串口设置-绑定
                        if (!m_IsMappingSameLanraBex && m_LanraBexSettingPageList.Count > 0)
                        {

                            List<KeyValuePair<int, KeyValuePair<string, int>>> portArgs = new List<KeyValuePair<int, KeyValuePair<string, int>>>();
                            string mac = m_SearchNetDeviceInfo.MACAddress;
                            string ip = m_SearchNetDeviceInfo.IPAddress;
                            // A non-704 head gives null here, and the searched IP address is then
                            // kept.
                            var devInfo = m_DeviceInfo.DeviceInfoList[0] as _704DeviceInfo;
                            // With AutoIP off, the device will use the static IP from the block
                            // just written, so server-mode entries point at that address instead
                            // of the one found by search.
                            if (devInfo != null && !devInfo.AutoIP)
                            {
                                ip = devInfo.IP;
                            }
                            // Same dotted MAC format that Init used for the lookup, so a saved
                            // binding is found again on the next Init.
                            mac = mac.Replace(":", ".");
                            int port = 0;

                            //服务器模式
                            List<KeyValuePair<string, int>> serverList = new List<KeyValuePair<string, int>>();
                            for (var i = 0; i < m_LanraBexSettingPageList.Count; i++)
                            {
                                var settingPage = m_LanraBexSettingPageList[i];
                                // SelectedLanraBex 0 means no COM was chosen for this port, so the
                                // port gets no binding. Device ports are numbered i + 1, matching
                                // the lookup in Init.
                                if (settingPage.SelectedLanraBex > 0)
                                {
                                    var lanrabex = settingPage.SelectedLanraBex;
                                    port = i + 1;
                                    // Each entry pairs a COM number with (MAC, device port). For
                                    // example, a COM 5 choice on the second page is sent as (5,
                                    // (mac, 2)).
                                    portArgs.Add(new KeyValuePair<int, KeyValuePair<string, int>>(settingPage.SelectedLanraBex, new KeyValuePair<string, int>(mac, port)));

                                    //服务器模式
                                    if (settingPage.SocketWorkType == 1)
                                    {
                                        // Only pages in socket work type 1 add an (ip, local port)
                                        // pair, and these pairs are sent after the binding call
                                        // reports back.
                                        serverList.Add(new KeyValuePair<string, int>(ip, Convert.ToInt32(settingPage.SocketLocalPort)));
                                        TestHelper.OutputMsg(string.Format("添加服务器模式的设备，IP：{0} 端口：{1} MAC：{2}", ip, settingPage.SocketLocalPort, mac), true);
                                    }
                                }
                            }

                            // Pages with no COM chosen add nothing, and when none is chosen no
                            // binding call is made.
                            if (portArgs.Count > 0)
                            {
                                TestHelper.OutputMsg("开始绑定虚拟串口，数量：" + portArgs.Count, true);
                                // The binding result is only logged. This call does not wait for
                                // it: the success message below can show before binding finishes,
                                // and a failed binding still ends in action(true).
                                VirtualSerialPortManager.Single.SetC2000BindingVirtualSerialPort(portArgs, mappingLanraBexResult =>
                                {
                                    TestHelper.OutputMsg(string.Format("绑定[{0}]虚拟串口，数量：{1}，结果：{2}", mac, portArgs.Count, mappingLanraBexResult), true);

                                    //服务器模式
                                    if (serverList.Count > 0)
                                    {
                                        // Sent from the binding callback, so the server entries
                                        // follow the binding request.
                                        VirtualSerialPortManager.Single.SetC2000ServerConfig(serverList);
                                    }
                                });
                            }
                        }

                        // The saved Port and DeviceID are copied back into the searched device
                        // entry, so later operations use the new values. Heads of other types
                        // leave Port and Id unchanged.
                        if (m_DeviceInfo.DeviceInfoList[0] is _704DeviceInfo)
                        {
                            var deviceInfo = m_DeviceInfo.DeviceInfoList[0] as _704DeviceInfo;
                            m_SearchNetDeviceInfo.Port = (int)deviceInfo.Port;
                            m_SearchNetDeviceInfo.Id = (int)deviceInfo.DeviceID;
                        }
                        else if (m_DeviceInfo.DeviceInfoList[0] is _224DeviceInfo)
                        {
                            var deviceInfo = m_DeviceInfo.DeviceInfoList[0] as _224DeviceInfo;
                            m_SearchNetDeviceInfo.Port = (int)deviceInfo.Port;
                            m_SearchNetDeviceInfo.Id = (int)deviceInfo.DeviceID;
                        }

                        // action gets the result only after the user closes the success message.
                        // Here result is always true, because failures returned earlier.
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed"), dialogResult =>
                        {
                            if (action != null)
                            {
                                action(result);
                            }
                        });
                    });
                });

                // The name is taken only from 704 and 680 heads. With other heads the name stays
                // empty, and the length check below does not trigger.
                string deviceName = "";
                if (m_DeviceInfo.DeviceInfoList.Count > 0)
                {
                    if (m_DeviceInfo.DeviceInfoList[0] is _704DeviceInfo)
                    {
                        deviceName = (m_DeviceInfo.DeviceInfoList[0] as _704DeviceInfo).DeviceName;
                    }
                    else if (m_DeviceInfo.DeviceInfoList[0] is _680DeviceInfo)
                    {
                        deviceName = (m_DeviceInfo.DeviceInfoList[0] as _680DeviceInfo).IPTCPName;
                    }
                }
                // The name is measured in GBK bytes rather than characters. For example, ten
                // Chinese characters take 20 bytes and pass, while eleven take 22 bytes and prompt
                // the user; twenty ASCII letters also pass.
                Byte[] nameArr = Encoding.GetEncoding("GBK").GetBytes(deviceName);
                if (nameArr != null && nameArr.Length > 20)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NameLengthTip"),
                        MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKCancel,
                        dialogResult =>
                        {
                            // OK continues the save with the long name unchanged. Cancel reports
                            // false without touching the device.
                            if (dialogResult == DialogResult.OK)
                            {
                                settingAction();
                            }
                            else
                            {
                                if (action != null)
                                {
                                    action(false);
                                }
                            }
                        });
                }
                else
                {
                    // A name within 20 bytes skips the prompt and starts the save directly.
                    settingAction();
                }
            }

            else
            {
                // Reached when Init was never called or no case matched the data length. action is
                // not called in this branch.
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingParamError"));
            }
        }

        /// <summary>
        /// Sends MQTT settings from the protocol page before the main block is written, and reports
        /// through action. It reports true whenever MQTT does not apply, so Finished goes on to the
        /// device write. It reports false when an exception is thrown while building or sending the
        /// settings.
        /// </summary>
        private void SetMQTTData(Action<bool> action)
        {
            try
            {
                // Read as page null OR (model not 615 AND model not 616), because && binds tighter
                // than ||. For example, model 615 with a protocol page continues, while model 620
                // with a protocol page returns true here.
                if (m_ProtocolInfoSettingPage == null ||
                m_SearchNetDeviceInfo.ModelId != 615 &&
                m_SearchNetDeviceInfo.ModelId != 616)
                {
                    TestHelper.OutputMsg(string.Format("MQTT not set, ModelId:{0} ", m_SearchNetDeviceInfo.ModelId), true);
                    if (action != null)
                    {
                        action(true);
                    }
                    return;
                }
                //先设置MQTT
                if (!m_ProtocolInfoSettingPage.IsLoadedData ||
                    m_ProtocolInfoSettingPage.IsSocket
                    )
                {
                    TestHelper.OutputMsg(string.Format("MQTT not set, IsLoadedData:{0} IsSocket:{1}",
                      m_ProtocolInfoSettingPage.IsLoadedData, m_ProtocolInfoSettingPage.IsSocket), true);
                    if (action != null)
                    {
                        action(true);
                    }

                    return;
                }

                LanraBex.DeviceAPI.MQTTSetStruct mqttSetStruct = new LanraBex.DeviceAPI.MQTTSetStruct();
                mqttSetStruct.User = m_ProtocolInfoSettingPage.UserName;
                mqttSetStruct.Password = m_ProtocolInfoSettingPage.txtPassword.Password;
                mqttSetStruct.URL = m_ProtocolInfoSettingPage.URL;
                // The SSL flag is sent as an integer: true becomes 1 and false becomes 0.
                mqttSetStruct.SSL = Convert.ToInt32(m_ProtocolInfoSettingPage.IsEnabledSSL);

                // The certificate fields are filled only when SSL is enabled. A certificate path
                // whose file does not exist leaves that field unset instead of failing.
                if (m_ProtocolInfoSettingPage.IsEnabledSSL)
                {
                    if (System.IO.File.Exists(m_ProtocolInfoSettingPage.CAFileName))
                    {
                        // Certificate and key files are read as ASCII text, which fits PEM text
                        // files.
                        mqttSetStruct.CA = System.IO.File.ReadAllText(m_ProtocolInfoSettingPage.CAFileName, Encoding.ASCII);
                    }

                    if (System.IO.File.Exists(m_ProtocolInfoSettingPage.ClientFileName))
                    {
                        mqttSetStruct.CERT = System.IO.File.ReadAllText(m_ProtocolInfoSettingPage.ClientFileName, Encoding.ASCII);
                    }

                    if (System.IO.File.Exists(m_ProtocolInfoSettingPage.KeyFileName))
                    {
                        mqttSetStruct.KEY = System.IO.File.ReadAllText(m_ProtocolInfoSettingPage.KeyFileName, Encoding.ASCII);
                    }
                }
                TestHelper.OutputMsg("SetMQTTSetting", true);
                // The helper's result is passed straight to action, and that decides whether
                // Finished continues to the device write.
                MQTTSettingHelper.Single.SetMQTTSetting(m_SearchNetDeviceInfo.IPAddress, m_SearchNetDeviceInfo.MACAddress, m_SearchNetDeviceInfo.ModelId, mqttSetStruct, result =>
                {
                    if (action != null)
                    {
                        action(result);
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception, including a file read failure, is logged and reported as false.
                // Finished then shows the protocol failure message.
                TestHelper.OutputMsg(ex.ToString(), true);
                if (action != null)
                {
                    action(false);
                }
            }
        }

        #endregion
    }
}

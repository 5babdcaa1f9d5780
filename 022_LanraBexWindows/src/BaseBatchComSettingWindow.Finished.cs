/*
 * Applies one batch of network, socket and serial settings to every device in m_DeviceList when
 * the wizard finishes. The current page must accept its exit first. Page 0 then supplies the
 * addresses, mask, gateway, DNS, lower device com and verify password, and page 1 supplies the
 * socket and serial settings. Each device is filled and sent through
 * DeviceSettingManager.Singleton.SetDeviceDetailInfo one at a time, and addresses (and ports, if
 * chosen) keep counting up across the whole batch. A failure reported for any device makes the
 * method return false, and later devices are not sent.
 */
using System;
using System.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Common;
using LanraBex.Entity;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows
{
    public partial class BaseBatchComSettingWindow : BaseSettingWindow
    {
        public override bool Finished()
        {
            // Pages 0 and 1 are both read below, so the batch write is tried only with at least
            // two pages; with fewer, nothing is written and the method still returns true.
            if(m_mainControlList.Count > 1 )
            {
                // The current page is checked with its own wizard parameters, so a page that
                // rejects its input stops the finish before any device is changed; the Count check
                // skips this when SelectedIndex is past the end of the list.
                if (m_mainControlList.Count > m_wizardCtrl.SelectedIndex && !m_mainControlList[m_wizardCtrl.SelectedIndex].ExitPage(GetWizardParameters(m_wizardCtrl.SelectedIndex)))
                {
                    return false;
                }
                // as gives null when page 0 is some other type, and the null check below then
                // skips the batch write and returns true.
                BaseBatchNetWorkSettingPage bnetWorkSettingPage = m_mainControlList[0] as BaseBatchNetWorkSettingPage;
                // Page 1 is used through dynamic, so CurrentSocketInfo, CurrentComInfo,
                // IsUseSocket and the increase flags are bound at run time, and a page without one
                // of them throws RuntimeBinderException instead of failing to compile.
                dynamic comPortSettings = m_mainControlList[1];
                // These two flags live outside the device loop, so they are true only for the
                // first network entry and the first socket of the whole batch, not of each device.
                bool isSetIP = true;
                bool isFirst = true;
                if (bnetWorkSettingPage != null && comPortSettings != null)
                {
                    if (m_DeviceList != null && m_DeviceList.Count > 0)
                    {
                        // Starting ports are read once and then carried in these locals across all
                        // devices; with local increase on and a start of 5000, two devices with
                        // two sockets each get 5000, 5001, 5002 and 5003.
                        int nAllowSetLocalPort = comPortSettings.CurrentSocketInfo.LocalPort;
                        int nAllowSetPeerPort = comPortSettings.CurrentSocketInfo.PeerPort;
                        // nDevice moves on only inside the SetDeviceDetailInfo callback, while
                        // nCurrentSetDevice records which device has already been filled and sent.
                        int nDevice = 0;
                        int nCurrentSetDevice = -1;
                        bool needErrBreak = false;
                        // str always holds the last address handed out, so numbering continues
                        // from one device to the next.
                        string str = bnetWorkSettingPage.IPAddr;
                        while (nDevice < m_DeviceList.Count)
                        {
                            // Checked at the start of each pass, so a failure reported for any
                            // device, the last one included, ends the method with false.
                            if (needErrBreak == true)
                            {
                                return false;
                            }
                            // Until the callback confirms the device just sent, each pass stops
                            // here and checks again, so every device is filled and sent once and
                            // the next one starts only after the callback has run.
                            if (nDevice == nCurrentSetDevice)
                            {
                                continue;
                            }
                            nCurrentSetDevice = nDevice;
                            //当前有对应设备,保存网络信息
                            BaseDeviceObject deviceInfo = m_DeviceList[nDevice];
                            //2011-8-15 反控密码放在前面，避免已经下发，反控密码设置失败。
                            deviceInfo.VerifyPassword = bnetWorkSettingPage.C2000VerifyPassword;
                            // Only the very first network entry of the whole batch takes the
                            // entered address unchanged. Every later entry takes the address after
                            // the one given to the entry before it.
                            for (int nNetWork = 0; nNetWork < deviceInfo.NetWorkList.Length; ++nNetWork)
                            {
                                //2012-3-27 更改为IP只有第一台不需要累加。
                                if (!isSetIP)
                                {
                                    str = GetNextIPAddress(str);
                                }
                                else
                                {
                                    isSetIP = false;
                                }
                                deviceInfo.NetWorkList[nNetWork].IPAddr = str;
                                // Mask, gateway, DNS and lower device com are the same for every
                                // entry; only the address changes.
                                deviceInfo.NetWorkList[nNetWork].IPNetMask = bnetWorkSettingPage.IPNetMask;
                                deviceInfo.NetWorkList[nNetWork].IPGateway = bnetWorkSettingPage.IPGateway;
                                deviceInfo.NetWorkList[nNetWork].IPDnsServer = bnetWorkSettingPage.IPDnsServer;
                                deviceInfo.NetWorkList[nNetWork].LowerDeviceCom = bnetWorkSettingPage.LowerDeviceCom;
                            }
                            for (int i = 0; i < deviceInfo.SocketList.Length; ++i )
                            {
                                // The first socket of the batch keeps the configured ports; each
                                // later socket adds one to a port only when that port's increase
                                // flag is set, otherwise every socket gets the same port.
                                if (comPortSettings.IsLocalPortIncrease)
                                {
                                    //2012-3-27 更改为端口累加。
                                    if (!isFirst)
                                    {
                                        //端口超出范围后回到后备端口
                                        nAllowSetLocalPort++;
                                        // Past 0xFFFF (65535) the port goes back to 0x1F40 (8000):
                                        // a start of 65535 gives 65535 to the first socket, then
                                        // 8000 and 8001 to the next two.
                                        if (nAllowSetLocalPort > 0xFFFF)
                                        {
                                            nAllowSetLocalPort = 0x1F40;
                                        }
                                    }
                                }
                                if (comPortSettings.IsPeerPortIncrease)
                                {
                                    //2012-3-27 更改为端口累加。
                                    if (!isFirst)
                                    {
                                        //端口超出范围后回到后备端口
                                        nAllowSetPeerPort++;
                                        // Same wrap as the local port: 65536 becomes 8000.
                                        if (nAllowSetPeerPort > 0xFFFF)
                                        {
                                            nAllowSetPeerPort = 0x1F40;
                                        }
                                    }
                                }
                                // isFirst is cleared after the first socket even when neither
                                // increase flag is set, so only that one socket is ever treated as
                                // first.
                                if(isFirst)
                                {
                                    isFirst = false;
                                }
                                deviceInfo.SocketList[i].LocalPort = nAllowSetLocalPort;
                                deviceInfo.SocketList[i].WorkMode = comPortSettings.CurrentSocketInfo.WorkMode;

                                deviceInfo.SocketList[i].PeerName = comPortSettings.CurrentSocketInfo.PeerName;
                                deviceInfo.SocketList[i].PeerPort = nAllowSetPeerPort;
                                // The page's boolean is stored as 1 or 0.
                                deviceInfo.SocketList[i].UseSocket = comPortSettings.IsUseSocket?1:0;
                                deviceInfo.SocketList[i].UDPMulticastIP = comPortSettings.CurrentSocketInfo.UDPMulticastIP;
                                deviceInfo.SocketList[i].E210UDPIpAddr = comPortSettings.CurrentSocketInfo.E210UDPIpAddr;
                                deviceInfo.SocketList[i].NE210UDPStartPort = comPortSettings.CurrentSocketInfo.NE210UDPStartPort;
                                deviceInfo.SocketList[i].NE210UDPPortCount = comPortSettings.CurrentSocketInfo.NE210UDPPortCount;
                            }
                            //列表索引，目前情况下是不越界的。
                            for (int i = 0; i < deviceInfo.ComList.Length; ++i)
                            {
                                // Every serial entry of every device gets the same values from
                                // CurrentComInfo; none of them is numbered per port.
                                deviceInfo.ComList[i].Baudrate = comPortSettings.CurrentComInfo.Baudrate;
                                deviceInfo.ComList[i].Databit = comPortSettings.CurrentComInfo.Databit;
                                deviceInfo.ComList[i].Parity = comPortSettings.CurrentComInfo.Parity;
                                deviceInfo.ComList[i].Stopbit = comPortSettings.CurrentComInfo.Stopbit;
                                deviceInfo.ComList[i].WorkMode = comPortSettings.CurrentComInfo.WorkMode;
                                deviceInfo.ComList[i].FlowCtrl = comPortSettings.CurrentComInfo.FlowCtrl;
                                deviceInfo.ComList[i].FlowCtrlStatus = comPortSettings.CurrentComInfo.FlowCtrlStatus;
                                deviceInfo.ComList[i].IntervalTimeout = comPortSettings.CurrentComInfo.IntervalTimeout;
                                deviceInfo.ComList[i].MaxFrameCount = comPortSettings.CurrentComInfo.MaxFrameCount;
                                deviceInfo.ComList[i].MaxFrameLength = comPortSettings.CurrentComInfo.MaxFrameLength;
                                deviceInfo.ComList[i].EnableSingleFrameSend = comPortSettings.CurrentComInfo.EnableSingleFrameSend;
                                deviceInfo.ComList[i].TotalTimeout = comPortSettings.CurrentComInfo.TotalTimeout;
                                deviceInfo.ComList[i].CollectCycle = comPortSettings.CurrentComInfo.CollectCycle;
                                deviceInfo.ComList[i].ApPwd = comPortSettings.CurrentComInfo.ApPwd;
                                deviceInfo.ComList[i].ApSsid = comPortSettings.CurrentComInfo.ApSsid;
                                deviceInfo.ComList[i].NApChannel = comPortSettings.CurrentComInfo.NApChannel;

                                deviceInfo.ComList[i].StaPwd = comPortSettings.CurrentComInfo.StaPwd;
                                deviceInfo.ComList[i].StaSsid = comPortSettings.CurrentComInfo.StaSsid;
                                deviceInfo.ComList[i].AutoUploadComCode = comPortSettings.CurrentComInfo.AutoUploadComCode;
                                deviceInfo.ComList[i].ComCode= comPortSettings.CurrentComInfo.ComCode;
                                deviceInfo.ComList[i].NNetworkMode = comPortSettings.CurrentComInfo.NNetworkMode;

                                deviceInfo.ComList[i].RegisterData = comPortSettings.CurrentComInfo.RegisterData;
                                deviceInfo.ComList[i].RegisterLength = comPortSettings.CurrentComInfo.RegisterLength;
                                deviceInfo.ComList[i].RegisterSwitch = comPortSettings.CurrentComInfo.RegisterSwitch;
                                deviceInfo.ComList[i].RegisterType = comPortSettings.CurrentComInfo.RegisterType;
                                deviceInfo.ComList[i].CacheValidTime = comPortSettings.CurrentComInfo.CacheValidTime;
                                deviceInfo.ComList[i].DataCache = comPortSettings.CurrentComInfo.DataCache;
                                deviceInfo.ComList[i].DataCacheVisibility = comPortSettings.CurrentComInfo.DataCacheVisibility;
                                deviceInfo.ComList[i].AliveTime = comPortSettings.CurrentComInfo.AliveTime;
                                deviceInfo.ComList[i].ClearBuffer = comPortSettings.CurrentComInfo.ClearBuffer;
                                deviceInfo.ComList[i].ComForwardingMode = comPortSettings.CurrentComInfo.ComForwardingMode;
                                deviceInfo.ComList[i].ExtParamVisible = comPortSettings.CurrentComInfo.ExtParamVisible;
                                deviceInfo.ComList[i].HeadTimeOut = comPortSettings.CurrentComInfo.HeadTimeOut;
                            }

                            // The password check runs only for the model and version pairs that
                            // need it, and it runs before SetDeviceDetailInfo, so the device is
                            // verified before the new settings are sent.
                            if (DeviceModelManager.Singleton.IsVerifyC2000Password((int)deviceInfo.ModelId, deviceInfo.Version) == true)
                            {
                                // Holding C2000API.s_C2000APILock keeps this call from running at
                                // the same time as other code that takes the same lock.
                                lock (C2000API.s_C2000APILock)
                                {
                                    C2000API.VerifyC2000Password(deviceInfo.MAC, deviceInfo.VerifyPassword, 500);
                                }
                            }
                            // The callback decides progress: success moves nDevice to the next
                            // device, and failure sets needErrBreak so the next pass returns
                            // false. Success for the last device brings nDevice up to Count and
                            // ends the loop.
                            DeviceSettingManager.Singleton.SetDeviceDetailInfo(deviceInfo, (isSuccess) =>
                            {
                                if (isSuccess)
                                {
                                    ++nDevice;
                                }
                                else
                                {
                                    needErrBreak = true;
                                }
                            });
                        }
                    }
                }
            }
            // Reached when every device succeeded, and also when the write was skipped for too few
            // pages, a missing page or an empty device list.
            return true; 
        }
    }
}

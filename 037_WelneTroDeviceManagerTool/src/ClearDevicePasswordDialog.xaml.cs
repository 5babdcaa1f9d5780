/*
 * Implements a popup dialog that clears a device's password after the user enters the current
 * numeric password. The OK handler checks that the entry is an unsigned 32-bit number, then picks
 * a clearing route by device class. IO devices go over a UDP connection, LANRABEX devices through
 * C2000API, and DTU devices through an asynchronous helper with a callback. Each route ends in the
 * shared showTipAction, which reports the outcome and closes the dialog with OK only after the
 * success message is dismissed.
 */
using System;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Input;
using System.Windows;
using LanraBex.DeviceAPI;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 清除集控器密码
    /// </summary>
    public partial class ClearDevicePasswordDialog : BasePopupDialog
    {
        private Device m_Device;
        public ClearDevicePasswordDialog(Device device)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.ClearPassword");
            this.m_Device = device;
        }

        /// <summary>
        /// Rejects any typed text that does not parse as an unsigned integer, so letters and signs
        /// are blocked at the keyboard.
        /// </summary>
        private void passowrd_TextInput(object sender, TextCompositionEventArgs e)
        {
            uint result = 0;
            bool isNum = uint.TryParse(e.Text, out result);
            if (isNum)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void passowrd_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.pbDevicePassowrd.Password))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DevicePasswordCannotEmpty"));
            }
            else
            {
                uint devicePassword = 0;
                if (uint.TryParse(this.pbDevicePassowrd.Password, out devicePassword))
                {
                    bool isSuccess = false;
                    // showTipAction reads isSuccess when it runs, so each branch must assign the
                    // result before invoking it; for DTU that happens inside the callback.
                    Action showTipAction = delegate()
                    {
                        if (isSuccess)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ClearDevicePasswordSucceed"), (dialogResult) =>
                            {
                                this.DialogResult = LanraBex.Windows.DialogResult.OK;
                            });
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ClearDevicePasswordFailed"));
                        }
                    };
                    // A device class other than these three gets no action and no message.
                    if (this.m_Device.DeviceClass == SyvoroClass.IO)
                    {
                        isSuccess = ClearIOPassword(this.m_Device as NetDevice, devicePassword);
                        showTipAction();
                    }
                    else if (this.m_Device.DeviceClass == SyvoroClass.LANRABEX)
                    {
                        isSuccess = ClearLANRABEXPassword(this.m_Device as NetDevice, devicePassword);
                        showTipAction();
                    }
                    else if (this.m_Device.DeviceClass == SyvoroClass.DTU)
                    {
                        var dtu = this.m_Device as SerialPortDevice;
                        DTUDeviceSearchHelper.Single.ClearDTUPassword(dtu, (int)devicePassword, (result) =>
                        {
                            isSuccess = result;
                            showTipAction();
                        });
                    }
                }
                else
                {
                    // A non-empty entry that does not parse, such as a value above uint.MaxValue,
                    // shows a tip with the allowed range 0~4294967295.
                    UiMessageBox.ShowDialog(string.Format("{0}{1}~{2}",
                        MultiLanguageHelper.GetMultiLanguage("Common.DevicePasswordErrorTip"), 0, uint.MaxValue));
                }
            }
        }

        private bool ClearIOPassword(NetDevice device, uint devicePassword)
        {
            bool isSuccess = false;
            try
            {
                // Tries each local IP in turn and stops at the first one whose attempt succeeds.
                var localIpList = DeviceSettingManager.Single.GetLocalIPList();
                foreach (var localIp in localIpList)
                {
                    // Opens a UDP connection from the local IP to the device IP on ports 21677 and
                    // 21678, then a device handle from the model ID and MAC. A return of 0 from
                    // the clear call counts as success, and the handles are closed before the next
                    // attempt.
                    IntPtr connectHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, localIp, device.IPAddress, 0);
                    if (KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
                    {
                        IntPtr deviceHandle = KonNaDAPI.CreateNetworkDeviceW(device.ModelId, IntPtr.Zero, device.MACAddress);
                        if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                        {
                            if (KonNaDAPI.C2000_ClearDevicePassword(connectHandle, deviceHandle, devicePassword) == 0)
                            {
                                isSuccess = true;
                            }
                        }
                        KonNaDAPI.CloseKndHandle(deviceHandle);
                    }
                    KonNaDAPI.CloseKndHandle(connectHandle);
                    if (isSuccess)
                    {
                        break;
                    }
                }
            }
            catch
            {

            }
            // Any exception ends the attempts and returns whatever isSuccess held at that point.
            return isSuccess;
        }

        private bool ClearLANRABEXPassword(NetDevice device, uint devicePassword)
        {
            bool isSuccess = false;
            try
            {
                // A first reset failure triggers one retry after the device's endianness flag is
                // read and its opposite is written back. If the flag cannot be read, no retry
                // happens and false is returned. The inverted flag stays written whether or not
                // the retry succeeds.
                isSuccess = C2000API.ResetC2000Password(device.MACAddress, devicePassword, 1000);
                if (!isSuccess)
                {
                    int isLittleEndian = 0;
                    if (C2000API.GetC2000LittleEndian(device.MACAddress, ref isLittleEndian))
                    {
                        if (isLittleEndian == 0)
                        {
                            isLittleEndian = 1;
                        }
                        else
                        {
                            isLittleEndian = 0;
                        }
                        C2000API.SetC2000LittleEndian(device.MACAddress, isLittleEndian);
                        isSuccess = C2000API.ResetC2000Password(device.MACAddress, devicePassword, 1000);
                    }
                }
            }
            catch
            {

            }
            return isSuccess;
        }

        #region 按钮事件------------------------------------------------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with Cancel without contacting the device.
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
        #endregion------------------------------------------------------------
    }
}

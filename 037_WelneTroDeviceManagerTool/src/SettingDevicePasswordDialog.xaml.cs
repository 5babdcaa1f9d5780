/*
 * Lets the user change a device's password: it reads old, new and confirm entries, validates them
 * according to the device kind, then sends the change through one of three routes (IO, LANRABEX or
 * DTU). The constructor stores the device and derives `m_PasswordType` from its model
 * configuration, and `btnOK_Click` reads both fields to choose between numeric and string
 * passwords. The IO and LANRABEX routes run synchronously on the UI thread. The DTU route reports
 * through a callback that is marshalled back to the UI thread. All routes finish through one
 * shared closure that shows the outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.DeviceAPI;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
	/// <summary>
	/// SettingDevicePasswordDialog.xaml 的交互逻辑
	/// </summary>
	public partial class SettingDevicePasswordDialog : BasePopupDialog
	{
		/// <summary>
		/// Device given to the constructor; the setters cast it to `NetDevice`, and the DTU path
		/// casts it to `SerialPortDevice`.
		/// </summary>
		Device m_Device;
		/// <summary>
		/// Stays 0 unless a model configuration is found; 1 selects string passwords of up to 20
		/// bytes, and any other value selects numeric passwords parsed as uint.
		/// </summary>
		int m_PasswordType;

		public SettingDevicePasswordDialog(Device device)
		{
			InitializeComponent();

			Header = MultiLanguageHelper.GetMultiLanguage("Common.ModifyPassword");
			this.m_Device = device;
			if (device != null)
			{
				// DTU devices return early with an 8-character limit, so their model configuration
				// is never read and `m_PasswordType` stays 0.
				if (device.DeviceClass == SyvoroClass.DTU)
				{
					pbOldPassowrd.MaxLength = 8;
					pbNewPassword.MaxLength = 8;
					pbConfirmPassword.MaxLength = 8;
					return;
				}
				// A null configuration leaves the default input limits and password type 0.
				DeviceModelConfigInfo config = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(device.ModelId);
				if (config != null)
				{
					m_PasswordType = config.PasswordType;
					if (m_PasswordType == 1)
					{
						pbOldPassowrd.MaxLength = 20;
						pbNewPassword.MaxLength = 20;
						pbConfirmPassword.MaxLength = 20;
					}
				}
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// The confirmation check comes first and applies to every device kind.
			if (pbNewPassword.Password != pbConfirmPassword.Password)
			{
				UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NewPasswordUnSame"));
				return;
			}
			uint password = 0;
			uint newPassword = 0;
			// Model 769 compares only the raw strings; `password` and `newPassword` stay 0 because
			// `SetIODevicePassword` encrypts the strings for this model.
			if (m_Device.ModelId == 769)
			{
				if (pbOldPassowrd.Password == pbNewPassword.Password)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.OldPasswordAndNewPasswordSame"));
					return;
				}
			}
			else if (m_PasswordType == 1)
			{
				if (pbOldPassowrd.Password == pbNewPassword.Password)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.OldPasswordAndNewPasswordSame"));
					return;
				}
				// The limit is counted in GB2312 bytes, not characters, because
				// `SetLANRABEXStrDevicePassword` packs the value into 20-byte buffers; for example
				// 10 two-byte characters (20 bytes) pass, but 11 (22 bytes) are rejected even
				// though `MaxLength` allows 20 characters.
				if (Encoding.GetEncoding("GB2312").GetBytes(pbNewPassword.Password).Length > 20)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("新密码超出范围!"));
					return;
				}
				if (Encoding.GetEncoding("GB2312").GetBytes(pbOldPassowrd.Password).Length > 20)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("旧密码超出范围!"));
					return;
				}
			}
			else
			{
				// A blank field leaves the value at 0; a non-blank one must parse as uint, so "-1"
				// or "4294967296" fails and the message appends the range 0~4294967295.
				if ((!string.IsNullOrWhiteSpace(pbOldPassowrd.Password)) && (!uint.TryParse(pbOldPassowrd.Password, out password)))
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.OldPasswordErrorTip") + UInt32.MinValue + "~" + UInt32.MaxValue);
					return;
				}
				if ((!string.IsNullOrWhiteSpace(pbNewPassword.Password)) && (!uint.TryParse(pbNewPassword.Password, out newPassword)))
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.NewPasswordInputErrorTip") + UInt32.MinValue + "~" + UInt32.MaxValue);
					return;
				}
				// Compared after parsing, so "007" and "7" count as the same password.
				if (password == newPassword)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.OldPasswordAndNewPasswordSame"));
					return;
				}
			}
			bool isSuccess = false;
			// Shared by all three routes; it reads `isSuccess` when invoked, so the result must be
			// assigned before the call. Success closes the dialog with OK, and failure re-enables
			// the button for another attempt.
			Action action = () =>
			{
				if (isSuccess)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingSucceed"), delegate(DialogResult dialogResult)
					{
						this.DialogResult = DialogResult.OK;
					});
				}
				else
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SettingFailed"));
					this.btnOK.IsEnabled = true;
				}
			};
			// Disabled so the request cannot be sent twice; it is re-enabled only on failure.
			this.btnOK.IsEnabled = false;
			if (m_Device.DeviceClass == SyvoroClass.IO)
			{
				isSuccess = SetIODevicePassword(password, newPassword, pbOldPassowrd.Password, pbNewPassword.Password);
				action.Invoke();
			}
			else if (m_Device.DeviceClass == SyvoroClass.LANRABEX)
			{
				if (m_PasswordType == 1)
				{
					isSuccess = SetLANRABEXStrDevicePassword(pbOldPassowrd.Password, pbNewPassword.Password);
				}
				else
				{
					isSuccess = SetLANRABEXDevicePassword(password, newPassword);
				}
				action();
			}
			else if (m_Device.DeviceClass == SyvoroClass.DTU)
			{
				// The DTU helper answers through a callback; `BeginInvoke` moves the result
				// assignment and the closure onto the UI thread before the controls are touched.
				DTUDeviceSearchHelper.Single.SetDTUPassword(m_Device as SerialPortDevice, pbOldPassowrd.Password, pbNewPassword.Password, result =>
				{
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						isSuccess = result;
						action();
					}));
				});
			}
		}

		/// <summary>
		/// 设置C2000或C2000H设备的密码
		/// </summary>
		/// <param name="oldPassword">旧密码</param>
		/// <param name="newPassword">新密码</param>
		/// <returns>设置成功返回，true，否则，返回false</returns>
		private bool SetLANRABEXDevicePassword(uint oldPassword, uint newPassword)
		{
			bool isSuccess = false;
			try
			{
				// The lock serialises this native call with other code that holds
				// `s_C2000APILock`; the device is addressed by MAC, with a timeout argument of
				// 1000.
				NetDevice netDevice = m_Device as NetDevice;
				lock (C2000API.s_C2000APILock)
				{
					if (C2000API.SetC2000Password(netDevice.MACAddress, (int)oldPassword, (int)newPassword, 1000))
					{
						isSuccess = true;
					}
				}
			}
			catch (Exception ex)
			{
				TestHelper.OutputMsg("设置密码出错，原因：" + ex.Message, true);
			}
			return isSuccess;
		}

		private bool SetLANRABEXStrDevicePassword(string oldPassword, string newPassword)
		{
			bool isSuccess = false;
			try
			{
				// Both strings are converted into 20-byte buffers, matching the byte limit checked
				// in `btnOK_Click`, and each buffer's length is passed with it.
				byte[] oldBytesPassword = DeviceDataParse.StringToBytes(oldPassword, 20, false);
				byte[] newBytesPassword = DeviceDataParse.StringToBytes(newPassword, 20, false);

				NetDevice netDevice = m_Device as NetDevice;
				lock (C2000API.s_C2000APILock)
				{
					if (C2000API.SetC2000PasswordV2(netDevice.MACAddress, oldBytesPassword, oldBytesPassword.Length, newBytesPassword, newBytesPassword.Length, 1000))
					{
						isSuccess = true;
					}
				}
			}
			catch (Exception ex)
			{
				TestHelper.OutputMsg("设置密码出错，原因：" + ex.Message, true);
			}
			return isSuccess;
		}

		/// <summary>
		/// 设置设备的密码
		/// </summary>
		/// <param name="oldPassword">旧密码</param>
		/// <param name="newPassword">新密码</param>
		/// <returns></returns>
		private bool SetIODevicePassword(uint oldPassword, uint newPassword,string oldPasswordString,string newPasswordString)
		{
			bool isSuccess = false;
			try
			{
				// Tries each local IP address in turn as the UDP source toward the device IP, and
				// stops at the first attempt that succeeds.
				List<string> listLocalIPAddress = DeviceSettingManager.Single.GetLocalIPList();
				NetDevice netDevice = m_Device as NetDevice;
                foreach (var localip in listLocalIPAddress)
				{
                    // Fresh handles are created for each attempt; a handle that fails the check is
                    // logged in hex.
                    IntPtr communication = KonNaDAPI.CreateUdpConnectW(21677, 21678, localip, netDevice.IPAddress, 0);
                    if (KonNaDAPI.KanNaDHandleIsTrue(communication))
                    {
                        IntPtr device = KonNaDAPI.CreateNetworkDeviceW(netDevice.ModelId, IntPtr.Zero, netDevice.MACAddress);
                        if (KonNaDAPI.KanNaDHandleIsTrue(device))
                        {
                            // Model 769 sends the strings encrypted with the device MAC bytes;
                            // other models send the numeric values.
                            if (netDevice.ModelId == 769)
                            {
                                byte[] macBytes = DeviceDataParse.MACStringToBytes(netDevice.MACAddress);
                                byte[] allOldPassword = _224DeviceInfo.AecEncrypt(oldPasswordString, macBytes);
                                byte[] allNewPassword = _224DeviceInfo.AecEncrypt(newPasswordString, macBytes);
                                int ret = KonNaDAPI.C2000_SetDevicePassword16(communication, device, allOldPassword, allNewPassword);
                                // A return of 0 means success; any other code is logged, and the
                                // loop moves on to the next local address.
                                if (ret == 0)
                                {
                                    isSuccess = true;
                                }
                                else
                                {
                                    TestHelper.OutputMsg("设置密码失败，返回结果：" + ret.ToString(), true);
                                }
                            }
                            else
                            {
                                int ret = KonNaDAPI.C2000_SetDevicePassword(communication, device, oldPassword, newPassword);
                                if (ret == 0)
                                {
                                    isSuccess = true;
                                }
                                else
                                {
                                    TestHelper.OutputMsg("设置密码失败，返回结果：" + ret.ToString(), true);
                                }
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg("设置密码创建设备对象失败，返回结果：" + device.ToInt32().ToString("X"), true);
                        }
                        // The device handle is closed whether or not its creation succeeded.
                        KonNaDAPI.CloseKndHandle(device);
                    }
                    else
                    {
                        TestHelper.OutputMsg("设置密码创建通讯对象失败，返回结果：" + communication.ToInt32().ToString("X"), true);
                    }
                    KonNaDAPI.CloseKndHandle(communication);
                    // The loop breaks only after both handles are closed, so a successful attempt
                    // leaks neither.
                    if (isSuccess)
                    {
                        break;
                    }
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged, not thrown, and the method returns whatever `isSuccess`
				// held when the exception occurred.
				TestHelper.OutputMsg("设置密码出错，原因：" + ex.Message, true);
			}
			return isSuccess;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Rejects any typed text that does not parse as uint, such as letters or '-'; each input
		/// is checked on its own, so this does not limit the total value.
		/// </summary>
		private void passowrd_TextInput(object sender, TextCompositionEventArgs e)
		{
			uint password = 0;
			if (uint.TryParse(e.Text, out password))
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
	}
}

/*
 * Hosts one point editor in a popup and writes the value it yields to the device. The constructor
 * stores the device, point, communicator and ratio, then picks the editor. When items are given
 * and the range is narrow it uses a selection list; otherwise it chooses by display format, value
 * list or address, and then sizes the dialog around the editor. OK runs a fixed chain: the
 * editor's AdjustPointValueRange, GetDevicePointValue, the optional verifier, ratio scaling, then
 * the write through SetPointValue or DevicePointControlManager, ending with a success or failure
 * message. The OK button is disabled during the range adjustment and again during the write.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

using ShowFormat = WelneTro.DeviceManagerTool.DataFormat;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 测点控制对话框
    /// </summary>
    public partial class DevicePointControlDialog : BasePopupDialog
    {
        #region 构造函数

        /// <summary>
        /// Ratio scales between the stored value and the value shown in the list of items. The shown
        /// value is the stored value divided by ratio, and the sent value is the chosen value
        /// multiplied by ratio. Other editors show and send the stored value, unscaled.
        /// </summary>
        public DevicePointControlDialog(Device device, DevicePointModel devicePoint, BaseDeviceCommunication communication, List<KeyValuePair<int, string>> items = null, double ratio = 1)
        {
            InitializeComponent();

            this.m_CurrentDevice = device;
            this.m_CurrentDevicePoint = devicePoint;
            this.m_Communication = communication;
            this.m_Ratio = ratio;
            // IsDefault makes the Enter key trigger btnOK_Click.
            this.btnOK.IsDefault = true;
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.ControlPointValue");
            SetDevicePointInfo(items, ratio);
        }
        #endregion

        #region 属性

        /// <summary>
        /// Assigned in every branch of SetDevicePointInfo, so it is set once the constructor
        /// finishes; btnOK_Click reads the value through it.
        /// </summary>
        private BaseDevicePointControl m_DevicePointControl;
        private Device m_CurrentDevice;
        private DevicePointModel m_CurrentDevicePoint;
        private BaseDeviceCommunication m_Communication;

        /// <summary>
        /// Reset to 1 in the non-list branch of SetDevicePointInfo; btnOK_Click multiplies by it
        /// only when it differs from 1.
        /// </summary>
        private double m_Ratio = 1;
        /// <summary>
        /// Empty or whitespace-only tips fall back to the localized default messages in
        /// btnOK_Click.
        /// </summary>
        private string m_SettingSuccessTip = "";
        /// <summary>
        /// 设置成功提示
        /// </summary>
        public string SettingSuccessTip
        {
            get { return m_SettingSuccessTip; }
            set { m_SettingSuccessTip = value; }
        }

        private string m_SettingFailedTip = "";
        /// <summary>
        /// 设置失败提示
        /// </summary>
        public string SettingFailedTip
        {
            get { return m_SettingFailedTip; }
            set { m_SettingFailedTip = value; }
        }

        private SetPointValueAction m_SetPointValue;
        /// <summary>
        /// 设置测点值：为空时经 DevicePointControlManager 写入设备，否则由调用方写入（如经LoRa链路）
        /// </summary>
        public SetPointValueAction SetPointValue
        {
            get { return m_SetPointValue; }
            set { m_SetPointValue = value; }
        }

        /// <summary>
        /// When no verifier is set, OnPointValueVerify passes every value.
        /// </summary>
        private PointValueVerifyAction m_PointValueVerify;
        /// <summary>
        /// 测点值校验
        /// </summary>
        public PointValueVerifyAction PointValueVerify
        {
            get { return m_PointValueVerify; }
            set { m_PointValueVerify = value; }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 设置测点信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="ratio"></param>
        private void SetDevicePointInfo(List<KeyValuePair<int, string>> items = null, double ratio = 1)
        {
            // 如果测点值范围存在并且有以下值，使用下拉组合框显示数据
            if (items != null && items.Count > 0 && this.m_CurrentDevicePoint.MaxValue - this.m_CurrentDevicePoint.MinValue < 10000)
            {
                // The list is used only when items exist and MaxValue − MinValue is under 10000.
                // For example, Min 0 and Max 20000 fall through to the other editors even when
                // items are given, and the ratio is dropped. If the point also has
                // DynamicPointOrValuePoint entries, this control's Loaded handler later replaces
                // these items and the selection with those.
                SelectValueDevicePointControl ctrl = new SelectValueDevicePointControl(this.m_CurrentDevicePoint);
                ctrl.ValueItemsSource = items;

                double minSet = 0;
                // The stored value is divided by the ratio and truncated to int: "250" with ratio
                // 100 becomes 2.5 and is selected as 2. Text that does not parse leaves the
                // selection at its default of 0.
                if (double.TryParse(this.m_CurrentDevicePoint.DevicePointValue, out minSet))
                {
                    if (ratio != 1)
                    {
                        minSet = minSet/ratio;
                    }
                    ctrl.SelectedValue = (int)minSet;
                }

                this.m_DevicePointControl = ctrl;
            }
            else
            {
                // Every editor other than the list sends its value as is, so the scaling in
                // btnOK_Click must be switched off here.
                this.m_Ratio = 1;
                switch (this.m_CurrentDevicePoint.DevicePointDisplayFormat)
                {
                    case (int)ShowFormat.IP_PORT_UINT32:
                        this.m_DevicePointControl = new IPDevicePointControl(this.m_CurrentDevicePoint);
                        break;
                    case (int)ShowFormat.V32_UINT32:
                        this.m_DevicePointControl = new BaudRateDevicePointControl(this.m_CurrentDevicePoint);
                        break;
                    default:
                        {
                            // A point-level value list takes precedence over the address case; the
                            // list control fills its items from DynamicPointOrValuePoint when it
                            // loads.
                            if (this.m_CurrentDevicePoint.DynamicPointOrValuePoint != null && this.m_CurrentDevicePoint.DynamicPointOrValuePoint.Count > 0)
                            {
                                this.m_DevicePointControl = new SelectValueDevicePointControl(this.m_CurrentDevicePoint);
                            }
                            // 一次设备 组播地址，端口 特殊处理
                            else if (this.m_CurrentDevicePoint.Address == 41624 && this.m_CurrentDevicePoint.AddressCount == 80)
                            {
                                this.m_DevicePointControl = new ChannelListDevicePointControl(m_CurrentDevicePoint);
                            }
                            else
                            {
                                this.m_DevicePointControl = new DefaultDevicePointControl(this.m_CurrentDevicePoint);
                            }
                        }
                        break;
                }
            }
            // Clearing first keeps a single editor in the grid.
            this.gridContent.Children.Clear();
            this.gridContent.Children.Add(this.m_DevicePointControl);           
            this.m_DevicePointControl.CurrentDevice = this.m_CurrentDevice;
            var width = 250d;
            var height = 70d;
            // An editor with no explicit size reports NaN, which fails these tests, so the
            // defaults apply: 250 by 70 gives a dialog of 330 by 230.
            if (m_DevicePointControl.Width > 0)
            {
                width = m_DevicePointControl.Width;
            }
            if (m_DevicePointControl.Height > 0)
            {
                height = m_DevicePointControl.Height;
            }
            this.Width = width + 80;
            this.Height = height + 160;
        }

        #endregion

        #region 事件

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_CurrentDevicePoint != null && this.m_DevicePointControl != null)
            {
                // The button stays disabled until the range adjustment reports back, so a second
                // click cannot start a parallel chain.
                this.btnOK.IsEnabled = false;
                this.m_DevicePointControl.AdjustPointValueRange((adjustRet, adjustErrMsg) =>
                {
                    // The rest runs through the dialog's dispatcher, so UI controls are touched on
                    // their own thread whichever thread raised the callback.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.btnOK.IsEnabled = true;
                        if (!adjustRet)
                        {
                            UiMessageBox.ShowDialog(adjustErrMsg);
                            return;
                        }

                        // A null value ends the chain here; the Default and IP editors show their
                        // own message before returning null.
                        object devicePointValue = this.m_DevicePointControl.GetDevicePointValue();
                        if (devicePointValue != null)
                        {
                            // 校验测点值
                            this.OnPointValueVerify(devicePointValue, (verifyResult) =>
                            {
                                // A failed verification ends the chain with the button already
                                // re-enabled, so the user can correct the value and retry.
                                if (verifyResult != true)
                                {
                                    return;
                                }


                                //兼容RTDB1，装置时间以百分之一秒为单位
                                if (m_Ratio != 1 && devicePointValue != null)
                                {
                                    double a = 0;
                                    // Example: ratio 100 and selected value 5 send 500 as a
                                    // double; a value that does not parse is sent unscaled.
                                    if (double.TryParse(devicePointValue.ToString(), out a))
                                    {
                                        devicePointValue = a * m_Ratio;
                                    }                                    
                                }

                                // Disabled again for the write and re-enabled only inside
                                // setResult, after the outcome message.
                                this.btnOK.IsEnabled = false;
                                // 设置测点值
                                Action<bool> setResult = (result) =>
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (result)
                                        {
                                            if (string.IsNullOrWhiteSpace(this.m_SettingSuccessTip))
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ControlPointValueOK"));
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(this.m_SettingSuccessTip);
                                            }
                                        }
                                        else
                                        {
                                            if (string.IsNullOrWhiteSpace(this.m_SettingFailedTip))
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ControlPointValueFailed"));
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(this.m_SettingFailedTip);
                                            }
                                        }
                                        this.btnOK.IsEnabled = true;
                                    }));
                                };
                                // A caller-supplied SetPointValue takes over the write entirely
                                // and must invoke setResult, or the OK button stays disabled.
                                if (this.m_SetPointValue != null)
                                {
                                    this.m_SetPointValue(devicePointValue, setResult);
                                }
                                else
                                {
                                    // The manager uses the communicator given to the constructor,
                                    // or builds one and disposes it after the write when that is
                                    // null.
                                    DevicePointControlManager.Single.SetDevicePointValue(this.m_Communication, this.m_CurrentDevice, this.m_CurrentDevicePoint, devicePointValue, setResult);
                                }
                            });
                        }
                    }));
                });
            }
        }

        //  调用测点值校验
        void OnPointValueVerify(object value, Action<bool> action)
        {
            // With no verifier, the callback runs synchronously with true; a null callback is
            // skipped.
            if (this.PointValueVerify != null)
            {
                this.PointValueVerify(value, action);
            }
            else
            {
                if (action != null)
                {
                    action(true);
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel sends no value.
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
        #endregion
    }
}

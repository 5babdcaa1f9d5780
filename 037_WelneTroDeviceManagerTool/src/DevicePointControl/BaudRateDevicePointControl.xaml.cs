/*
 * Baud-rate editor for a device point. It fills a combo box from SerialPortCommonManager's baud
 * rate list and preselects the point's stored value, first by matching text in Init and again by
 * numeric SelectedValue once the control loads. GetDevicePointValue turns the selected number back
 * into its code key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LanraBex.Windows.Controls;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// BaudRateDevicePointControl.xaml 的交互逻辑
    /// </summary>
    public partial class BaudRateDevicePointControl : BaseDevicePointControl
    {
        public BaudRateDevicePointControl(DevicePointModel devicePoint)
            :
            base(devicePoint)
        {
            // Must run before Init, which fills and selects cmbBaudRate.
            this.InitializeComponent();

            // The handler removes itself, so the selection from SetDevicePointControlParam is
            // applied only on the first load.
            this.Loaded += new RoutedEventHandler(BaudRateDevicePointControl_Loaded);

            Init();
        }

        private void BaudRateDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(BaudRateDevicePointControl_Loaded);

            SetDevicePointControlParam();
        }

        private void Init()
        {
            var baudRateList = SerialPortCommonManager.Single.GetBaudrateList();

            this.cmbBaudRate.ItemsSource = baudRateList;

            // Defaults to the first baud rate, so something is selected even when the stored value
            // matches nothing.
            if (this.cmbBaudRate.Items.Count > 0)
            {
                this.cmbBaudRate.SelectedIndex = 0;
            }

            if (this.CurrentDevicePoint != null && !string.IsNullOrWhiteSpace(this.CurrentDevicePoint.DevicePointValue))
            {
                // An exact string match is needed; for example "9600" selects the 9600 entry,
                // while "9600 " or an unknown rate keeps the first item.
                for (int i = 0; i < baudRateList.Count; i++)
                {
                    if (baudRateList[i].Value == this.CurrentDevicePoint.DevicePointValue)
                    {
                        this.cmbBaudRate.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void SetDevicePointControlParam()
        {
            if (this.CurrentDevicePoint != null && !string.IsNullOrEmpty(this.CurrentDevicePoint.DevicePointValue))
            {
                // A non-numeric stored value leaves the selection made by Init.
                var deviceValue = 0;
                if (int.TryParse(this.CurrentDevicePoint.DevicePointValue, out deviceValue))
                {
                    this.cmbBaudRate.SelectedValue = deviceValue;
                }
            }
        }

        public override object GetDevicePointValue()
        {
            object result = null;

            if (this.cmbBaudRate.SelectedValue != null)
            {
                // The cast requires the combo's selected value to be a boxed int.
                var selectedBaudrateCode = (int)this.cmbBaudRate.SelectedValue;

                foreach (var item in SerialPortCommonManager.Single.GetBaudrateCodeList())
                {

                    // The code list's Value text is compared with the selected number; the first
                    // match returns its Key, otherwise the raw number is returned.
                    if (item.Value == selectedBaudrateCode.ToString())
                    {
                        result = item.Key;
                        break;
                    }
                }

                if (result == null)
                {
                    result = selectedBaudrateCode;
                }
            }

            return result;
        }
    }
}

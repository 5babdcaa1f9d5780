/*
 * Edits a point whose value is an IP address. On load it shows the point's DevicePointDescription,
 * not DevicePointValue, in the IP box. GetDevicePointValue checks the typed address with the box's
 * own Verify and converts it into a uint with DeviceDataParse.IPStringToInt. An invalid address
 * shows a message and returns null, which the dialog treats as nothing to send.
 */
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// IP类型的测点数据控件
    /// </summary>
    public partial class IPDevicePointControl : BaseDevicePointControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public IPDevicePointControl(DevicePointModel devicePoint)
            : base(devicePoint)
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(IPDevicePointControl_Loaded);
        }
        void IPDevicePointControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(IPDevicePointControl_Loaded);

            SetDevicePointControlParam();
        }

        #region 方法

        /// <summary>
        /// 设置控件
        /// </summary>
        private void SetDevicePointControlParam()
        {
            if (CurrentDevicePoint != null)
            {                
                this.txtIP.Value = CurrentDevicePoint.DevicePointDescription;
            }
        }
        #endregion

        /// <summary>
        /// 获取测点值
        /// </summary>
        /// <returns></returns>
        public override object GetDevicePointValue()
        {
            object devicePointValue = null;
            if (txtIP.Verify(txtIP.Value))
            {
                devicePointValue = (uint)DeviceDataParse.IPStringToInt(txtIP.Value, false);
            }
            else
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IPAddressError"));
            }
            return devicePointValue;           
        }
    }
}

namespace WelneTro.DeviceManagerTool
{
    using System.Collections.Generic;
    using System.Linq;
    using LanraBex.Entity;
    using LanraBex.Windows;
    using LanraBex.Windows.Controls;

    /// <summary>
    /// 数据分发型串口服务器（设置类型1、E_Model.MODEL_UDEV_COM_B）单台设备的串口页：
    /// 界面同批量设置的数据分发串口页，进入页面时绑定到设备的这个串口和它的第一个Socket，编辑直接写入设备参数（退出页面的校验同批量页）
    /// </summary>
    public class DataDistributionDeviceComInfoPage : DataDistributionBatchComSettingPage, IWizardContent
    {
        public DataDistributionDeviceComInfoPage(BaseDeviceObject obj, bool isStatusView)
            : base((int)obj.ModelId)
        {
            // 状态查看只显示
            this.IsEnabled = !isStatusView;
        }

        /// <summary>
        /// 进入页面：initiator为设置窗口给出的（串口参数,该串口的Socket参数列表）
        /// </summary>
        public new bool EnterPage(object initiator)
        {
            if (initiator is KeyValuePair<ComParameters, List<SocketParameters>>)
            {
                var comInfo = (KeyValuePair<ComParameters, List<SocketParameters>>)initiator;
                CurrentComInfo = comInfo.Key;
                SocketParameters socket = comInfo.Value != null ? comInfo.Value.FirstOrDefault() : null;
                // 串口和Socket参数由界面双向绑定编辑
                if (socket != null)
                {
                    CurrentSocketInfo = socket;
                }
            }
            return base.EnterPage(initiator);
        }
    }
}

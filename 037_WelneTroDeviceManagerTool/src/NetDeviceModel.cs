using System.Collections;
using MAXControls;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 网络设备树的数据模型：第一层为 Root.Children（搜索到的设备），下一层为各设备的级联子设备
    /// </summary>
    public class NetDeviceModel : ITreeModel
    {
        private NetDevice m_Root = new NetDevice();

        /// <summary>
        /// 不显示的根，其 Children 为第一层设备
        /// </summary>
        public NetDevice Root
        {
            get { return m_Root; }
        }

        public IEnumerable GetChildren(object parent)
        {
            NetDevice device = parent == null ? m_Root : parent as NetDevice;
            return device == null ? null : device.Children;
        }

        public bool HasChildren(object parent)
        {
            NetDevice device = parent as NetDevice;
            return device != null && device.Children.Count > 0;
        }
    }
}

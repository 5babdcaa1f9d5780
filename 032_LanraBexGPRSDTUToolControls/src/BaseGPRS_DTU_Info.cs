/*
 * Bundles one device info object with its base, network and com parameter objects as plain
 * settable properties.
 */
using WelneTro;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class BaseGPRS_DTU_Info
    {
        public GPRSDTUDeviceInfo DeviceObject { get; set; }
        public GPRSDTUBasePara BaseInfo { get; set; }

        public GPRSDTUNetworkPara NetworkPara { get; set; }

        public GPRSDTUComPara ComPara { get; set; }
    }
}

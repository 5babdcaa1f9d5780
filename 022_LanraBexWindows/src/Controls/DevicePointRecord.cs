using WelneTro.UiObject;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// One row of DevicePointSelector: a device point of the selected device.
    /// </summary>
    public class DevicePointRecord
    {
        public UiDevicePoint DevicePoint { get; set; }

        public override string ToString()
        {
            return DevicePoint == null ? string.Empty : DevicePoint.FullName;
        }
    }
}

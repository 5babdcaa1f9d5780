/*
 * Contract for settings pages that load from and return their state as a raw byte array.
 */
namespace WelneTro.DeviceManagerTool
{
    public interface IDeviceInfoSettingPage
    {
        void SetBytes(byte[] bytes);
        byte[] GetBytes();
    }
}

/*
 * Holds one 404-byte sub-device record as a ModbusGatewaySubSettingStruct and converts between raw
 * bytes and that struct through DeviceDataParse.
 */
using WelneTro.Utility.MultiLanguage;
using Tool.Framework;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// _528系列的子设备信息
    /// </summary>
    public class _528SubDeviceInfo : DeviceInfoBase
    {
        public ModbusGatewaySubSettingStruct DeviceStruct { get; set; }

        public _528SubDeviceInfo()
        {
            //本结构长度
            Lenth = 404;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A buffer that is too short leaves DeviceStruct unchanged; for example, a 500-byte
            // buffer at offset 100 leaves 400 bytes, which is fewer than 404.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }
            try
            {
                // Everything from the offset to the end is copied, not just Lenth bytes. If
                // conversion fails, the error is logged and DeviceStruct keeps its previous value.
                byte[] dataTemp = new byte[data.Length - offset];
                System.Array.Copy(data, offset, dataTemp, 0, dataTemp.Length);
                DeviceStruct = (ModbusGatewaySubSettingStruct)DeviceDataParse.BytesToStruct(dataTemp, typeof(ModbusGatewaySubSettingStruct));

            }
            catch (System.Exception ex)
            {
                TestHelper.OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.ConvertModusFailAndReason") + ex.Message, true);
            }
        }

        public override byte[] GetBytes()
        {
            return DeviceDataParse.StructToBytes(this.DeviceStruct);
        }
    }
}

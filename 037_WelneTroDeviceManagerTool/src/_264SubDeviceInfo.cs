/*
 * Holds a sub-device record as a ModbusGatewaySubSettingStruct1 and converts it to and from bytes
 * with DeviceDataParse. SetBytes requires at least Lenth (140) bytes after offset and parses
 * everything from offset to the end of the array. On failure it logs a localised message, leaving
 * DeviceStruct unchanged. GetBytes serialises the current struct.
 */
using System;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public class _264SubDeviceInfo : DeviceInfoBase
    {
        public ModbusGatewaySubSettingStruct1 DeviceStruct { get; set; }

        public _264SubDeviceInfo()
        {
            // 140 is the minimum byte count SetBytes accepts after the offset.
            Lenth = 140;
        }

        public override void SetBytes(byte[] data,int offset)
        {
            if (data == null || (data.Length - offset) < this.Lenth) { return; }
            try
            {
                // The copy runs to the end of the array, not just Lenth bytes, so the parser sees
                // all trailing data.
                byte[] tmpData = new byte[data.Length - offset];
                Array.Copy(data, offset, tmpData, 0, tmpData.Length);
                DeviceStruct = (ModbusGatewaySubSettingStruct1)DeviceDataParse.BytesToStruct(tmpData, typeof(ModbusGatewaySubSettingStruct1));
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.ConvertModusFailAndReason") + ex.Message, true);
            }
        }

        public override byte[] GetBytes()
        {
            return DeviceDataParse.StructToBytes(DeviceStruct);
        }

    }
}

/*
 * Handles one device model whose settings move as a single block. GetParam reads the MQTT
 * configuration, then fetches the block by MAC, records its length in obj.DataLength and parses it
 * with SettingFromBytes1002. SetParam writes MQTT settings first, only when obj.MqttConfig is set,
 * and returns false on that failure before the block is built and sent.
 */
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;
using WelneTro.Utility;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2SJD0100DW1HYdatacollector
    /// </summary>
    public class B2SJD0100DW1HYHandler : BaseSettingHandler
    {
        public B2SJD0100DW1HYHandler()
        {
            ModelId = 912;

            SettingDataLength = 524;
            StatusDataLength = 344;
        }
        #region 配置

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            GetMqttConfig(obj);
            byte[] dataB = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (dataB == null)
                return false;
            obj.DataLength = dataB.Length;
            SettingFromBytes1002(dataB, obj);
            return true;
        }
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            if (obj.MqttConfig != null)
                if (!SetMqttConfig(obj))
                    return false;
            byte[] buffer = SettingToBytes1002(obj, true);
            return SetC2000SettingV2(obj.MAC, buffer, 2000, -1, true, 4);
        }
        /// <summary>
        /// Status reading is left unchanged to the base class.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            return base.GetStatusParam(obj);
        }
        #endregion
    }
}

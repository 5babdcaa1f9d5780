/*
 * Reads and writes this device model's settings through the base handler's V2 block calls, with
 * MQTT configuration handled separately. Reading fetches MQTT settings only after a version check,
 * then parses one settings block into obj. Writing sends MQTT first, so its failure stops the main
 * write.
 */
#region



#endregion

using System;
using LanraBex.DataTest;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    public class B1THW0101EB6Handler : BaseSettingHandler
    {
        #region Constructors and Destructors

        public B1THW0101EB6Handler()
        {
            ModelId = 0x0281;
            SettingDataLength = 548;
            StatusDataLength = 344;
        }

        #endregion
        
        #region Public Methods and Operators

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // MQTT settings are fetched only when the version check against "2.0" passes;
            // otherwise reading goes straight to the main block.
            if (DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
            {
                GetMqttConfig(obj);
            }

            // A null block means the read failed, so GetParam returns false without parsing
            // anything into obj.
            byte[] data = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (data == null)
            {
                return false;
            }
            SettingFromBytes1002(data, obj);
            return true;
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A null MqttConfig skips the MQTT write entirely; a failed MQTT write returns false
            // before the main block is sent.
            if (obj.MqttConfig != null)
            {
                if (!SetMqttConfig(obj))
                {
                    return false;
                }
            }

            byte[] data = SettingToBytes1002(obj, true);
            return SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);
        }

        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            return GetStatusParamV2(obj);
        }
        #endregion
    }
}

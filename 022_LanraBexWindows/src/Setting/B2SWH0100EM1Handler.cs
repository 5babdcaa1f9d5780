/*
 * Reads and writes one device model's settings through the base handler's V2 transfer calls,
 * picking the byte layout from the payload length. GetParam stores the received length in
 * obj.DataLength, and SetParam uses that value to choose the matching serializer, so a write
 * builds the 472- or 524-byte layout only after a read has set that length.
 */
using System;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    public class B2SWH0100EM1Handler : BaseSettingHandler
    {
        public B2SWH0100EM1Handler()
        {
            ModelId = 622;
            SettingDataLength = 472;
            StatusDataLength = 344;
        }
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The MQTT config is fetched only when VersionCompare returns true for "2.0" against
            // the device version.
            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
            {
                GetMqttConfig(obj);
            }
            byte[] bytes = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (bytes == null)
            {
                return false;
            }
            obj.DataLength = bytes.Length;
            // Any length other than 472 or 524 falls through to the 1002 layout; a 300-byte reply,
            // for example, takes that branch.
            if (bytes.Length == 472)
            {
                SettingFromBytes1005(bytes, obj);
            }
            else if (bytes.Length == 524)
            {
                SettingFromBytes1001(bytes, obj);
            }
            else
            {
                SettingFromBytes1002(bytes, obj);
            }
            return true;
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The MQTT config is written first, and a failure there returns before any settings
            // bytes are sent.
            if (obj.MqttConfig != null)
            {
                bool res = SetMqttConfig(obj);
                if (!res)
                {
                    return false;
                }
            }
            byte[] buff = null;
            if (obj.DataLength == 472)
            {
                buff = SettingToBytes1005(obj, false);
            }
            else if (obj.DataLength == 524)
            {
                buff = SettingToBytes1001(obj, false);
            }
            else
            {
                buff = SettingToBytes1002(obj, true);
            }
            return SetC2000SettingV2(obj.MAC, buff, 2000, -1, true, 4);
        }

        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            return GetStatusParamV2(obj);
        }
    }
}

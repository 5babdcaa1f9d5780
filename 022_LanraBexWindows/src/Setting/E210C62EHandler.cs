/*
 * Reads and writes one device model's settings through BaseSettingHandler helpers, with the model
 * id and the expected data lengths fixed in the constructor.
 */
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.DeviceAPI;
using WelneTro.HelpManager;
using LanraBex.Helper;

namespace LanraBex.Windows.Setting
{
    public class E210C62EHandler : BaseSettingHandler
    {
        public E210C62EHandler()
        {
            ModelId = 786;
            SettingDataLength =  864;
            StatusDataLength = 132;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if(null == obj) return false;
			byte[] data = GetC2000SettingV2(obj.MAC, 2000, null, -1);
			// A null result is reported as failure before any parsing, so SettingFromBytes1001
			// only receives data that was returned.
			if(data == null) return false;
			SettingFromBytes1001(data, obj);
            return true;
        }

		public override bool SetParam(BaseDeviceObject obj)
        {
            if(null == obj) return false;
            // The object is serialized into bytes before sending by MAC, and a false result from
            // the send becomes this method's failure.
            byte[] data = SettingToBytes1001(obj, true);
			if(false == SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4))
				return false;
            return true;
        }
    }
}

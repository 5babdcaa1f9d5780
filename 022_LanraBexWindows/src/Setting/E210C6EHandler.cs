/*
 * Reads and writes settings for the device with model ID 785. GetParam fetches the setting buffer
 * by MAC through the base class and decodes it into the object with SettingFromBytes1001. SetParam
 * encodes the object with SettingToBytes1001 and sends it with an extra -1 argument. Both return
 * false for a null object, and GetParam also returns false when no buffer comes back.
 */
using LanraBex.Entity;
using LanraBex.DataTest;
using LanraBex.Helper;

namespace LanraBex.Windows.Setting
{
    public class E210C6EHandler : BaseSettingHandler
    {
        public E210C6EHandler()
            : base()
        {
            this.ModelId = 785;
            this.SettingDataLength = 864;
            this.StatusDataLength = 132;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] buf = GetC2000SettingV2(obj.MAC, 2000);
            if (buf == null)
            {
                return false;
            }
            SettingFromBytes1001(buf, obj);

            return true;
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] buf = SettingToBytes1001(obj);

            return SetC2000SettingV2(obj.MAC, buf,2000, -1);
        }
    }
}

/*
 * Handles settings for model ID 784 in the same way. GetParam reads the buffer by MAC and decodes
 * it with SettingFromBytes1001, returning false for a null object or a missing buffer. SetParam
 * encodes with SettingToBytes1001 and returns the base send result. The data lengths set here
 * differ from the 785 handler.
 */
using LanraBex.Entity;
using LanraBex.DataTest;

namespace LanraBex.Windows.Setting
{
    public class E210EHandler : BaseSettingHandler
    {
        public E210EHandler()
            : base()
        {
            this.ModelId = 784;
            this.SettingDataLength = 524;
            this.StatusDataLength = 144;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] buf = GetC2000SettingV2(obj.MAC,2000);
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

            return SetC2000SettingV2(obj.MAC, buf,2000);
        }
    }
}

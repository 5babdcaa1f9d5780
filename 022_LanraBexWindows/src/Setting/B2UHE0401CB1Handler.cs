/*
 * Configures one device model by passing its setting block through the base class's 1004-format
 * decoder and encoder. Both GetParam and SetParam return false for a null object. GetParam also
 * fails when the device returns no data, and SetParam returns whatever the base transport reports.
 */
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2UHE0401CB1_V10 类
    /// </summary>
    public class B2UHE0401CB1Handler : BaseSettingHandler
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public B2UHE0401CB1Handler()
            : base()
        {
            ModelId = 4373;
            SettingDataLength = 812;
            StatusDataLength = 528;
        }
        /// <summary>
        /// 获取配置数据
        /// </summary>
        /// <param name="obj">需要获取配置的设备对象</param>
        /// /// <returns>获取是否成功</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            byte[] getSetting = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (getSetting == null)
            {
                return false;
            }
            // Every non-null reply goes to the 1004 decoder, whatever its length.
            SettingFromBytes1004(getSetting, obj);
            return true;
        }
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="obj">需要设置数据的对象</param>
        /// <returns>设置是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Encodes with the 1004 format, matching the decoder used in GetParam.
            byte[] setData = SettingToBytes1004(obj);
            return SetC2000SettingV2(obj.MAC, setData, 2000, -1, true, 4);
        }
    }
}

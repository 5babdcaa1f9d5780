/*
 * Configures one device model using the base class's 1001-format decoder and encoder, with no
 * parsing of its own. A null object or a null reply from the device makes GetParam fail, and
 * SetParam returns the base transport's result.
 */
using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// E210C6EW_V10配置参数处理类
    /// </summary>
    public class E210C6EWHandler : BaseSettingHandler
    {
        /// <summary>
        ///  构造函数 
        /// </summary>
        public E210C6EWHandler()
        {
            ModelId = 788;
            SettingDataLength = 864;
            StatusDataLength = 132;
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="obj">需要获取参数的对象</param>
        /// <returns>获取是否成功</returns>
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
            // Every non-null reply is decoded with the 1001 layout, whatever its length.
            SettingFromBytes1001(getSetting, obj);
            return true;
        }
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="obj">需要设置的对象</param>
        /// <returns>设置是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Encodes with the 1001 format and passes true as the second argument.
            // B2SJD0100DW1Handler passes false for the same format.
            byte[] setData = SettingToBytes1001(obj, true);
            return SetC2000SettingV2(obj.MAC, setData, 2000, -1, true, 4);
        }
    }
}

/*
 * Handles one device model whose setting block comes in two layouts, chosen by reply length, and
 * which may also carry an MQTT configuration. GetParam fetches the MQTT configuration when a
 * version comparison allows it. It then records the setting reply length on the object, so that
 * SetParam later encodes with the matching format. Status reads go either to the base path or to
 * the V2 path, chosen by the same version comparison.
 */
using System;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    ///JD0100DW_V10 类
    /// </summary>
    public class B2SJD0100DW1Handler : BaseSettingHandler
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public B2SJD0100DW1Handler()
        {
            this.ModelId = 621;
            // 8 + 516 = 524, the reply length that GetParam treats as the 1001 layout.
            this.SettingDataLength = 8 + 516;
            this.StatusDataLength = 344;
        }
        /// <summary>
        /// 从设备中获取参数
        /// </summary>
        /// <param name="obj">需要获取参数的对象</param>
        /// <returns>获取是否成功</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
            {
                GetMqttConfig(obj);
            }
            byte[] getSetting = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (getSetting == null)
            {
                return false;
            }
            // Recorded so that SetParam can pick the encoder matching what the device sent.
            obj.DataLength = getSetting.Length;
            // Exactly 524 bytes selects the 1001 decoder. Any other length, shorter or longer,
            // goes to the 1002 decoder.
            if (getSetting.Length == 524)
            {
                SettingFromBytes1001(getSetting, obj);
            }
            else
            {
                SettingFromBytes1002(getSetting, obj);
            }
            return true;
        }
        /// <summary>
        ///  向设备中设置参数
        /// </summary>
        /// 要设置参数的对象
        /// <returns>设置是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // MQTT is written first. If that write fails, the setting block is not sent.
            if (obj.MqttConfig != null)
            {
                if (!SetMqttConfig(obj))
                {
                    return false;
                }
            }
            byte[] setData = null;
            // The 1002 encoder is used unless GetParam recorded a 524-byte reply.
            if (obj.DataLength == 524)
            {
                setData = SettingToBytes1001(obj, false);
            }
            else
            {
                setData = SettingToBytes1002(obj, true);
            }
            return SetC2000SettingV2(obj.MAC, setData, 2000, -1, true, 4);
        }
        /// <summary>
        /// 从设备中获取状态参数
        /// </summary>
        /// <param name="obj">参数保存对象</param>
        /// <returns>获取是否成功结果</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // The same "2.0" comparison that gates MQTT in GetParam chooses between the base
            // status reader and GetStatusParamV2.
            if(DeviceSettingManager.Singleton.VersionCompare("2.0",obj.Version))
            {
                return base.GetStatusParam(obj);
            }
            else
            {
                return GetStatusParamV2(obj);
            }
        }
    }
}

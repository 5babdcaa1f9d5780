/*
 * Reads and writes one model's settings through the base handler's byte-buffer exchange, adding an
 * MQTT configuration step. A read first fetches the MQTT settings when the "2.0" version
 * comparison returns true, then parses the setting buffer. A write first sends the MQTT settings
 * when obj has them, stops if that fails, and then sends the setting buffer.
 */
using System;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Windows.Common;
using LanraBex.Message;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B1THE0101BB6嵌入式服务器处理对象
    /// </summary>
    public class B1THE0101BB6Handler : BaseSettingHandler
    {
        /// <summary>
        /// 初始化B1THE0101BB6Handler类型的新实例。
        /// </summary>
        public B1THE0101BB6Handler()
        {
            // Fixes the model id and the setting and status data lengths the base handler works
            // with.
            this.ModelId = (uint)ModelTypeEnum.B1THE0101BB6;
            this.SettingDataLength = 548;
            this.StatusDataLength = 344;
        }

        /// <summary>
        /// 获取设备参数
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>读取是否成功</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            //获取MQTT相关参数
            if (DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
            {
                // The return value is ignored, so a failed MQTT read does not stop the settings
                // read.
                GetMqttConfig(obj);
            }

            //设置参数
            byte[] buf = GetC2000SettingV2(obj.MAC, 2000);
            if (buf == null)
            {
                return false;
            }

            // Parsed in the 1002 layout, the counterpart of SettingToBytes1002 in SetParam.
            this.SettingFromBytes1002(buf, obj);

            return true;
        }

        /// <summary>
        /// 设置DTU参数
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>写入是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            //设置MQTT相关参数
            if (obj.MqttConfig != null)
            {
                // The MQTT write comes first, and a failure returns false before the main settings
                // are written.
                if (!SetMqttConfig(obj))
                {
                    return false;
                }
            }

            //设置参数
            byte[] buf = this.SettingToBytes1002(obj, true);
            return SetC2000SettingV2(obj.MAC, buf, 2000, -1, true, 4);
        }

        /// <summary>
        /// 读取DTU状态
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>读取是否成功</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // The status read is handed entirely to GetStatusParamV2.
            return GetStatusParamV2(obj);
        }
    }
}

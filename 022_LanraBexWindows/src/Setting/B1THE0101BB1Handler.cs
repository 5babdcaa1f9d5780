/*
 * Reads and writes the settings of one device model through the base class's version-2 setting
 * exchange. GetParam fetches the setting block by the device's MAC, parses it with
 * SettingFromBytes1002 and attaches fixed baud rate and parity choices. For devices whose version
 * passes the "2.0" comparison, it reads the MQTT configuration first. SetParam writes the MQTT
 * settings first when they are present and stops if that fails, then serializes the setting block
 * and sends it.
 */
using System.Collections.Generic;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B1THE-0101BB1（国标串口服务器）
    /// </summary>
    public class B1THE0101BB1Handler : BaseSettingHandler
    {
        public B1THE0101BB1Handler()
            : base()
        {
            // Fixed values for this model, kept in base-class properties.
            ModelId = 643;
            SettingDataLength = 548;
            StatusDataLength = 344;
        }

        /// <summary>
        /// 得到设备参数
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            // A null device returns false without any device exchange.
            if (obj == null)
            {
                return false;
            }

            //获取MQTT配置参数
            if (DeviceSettingManager.Singleton.VersionCompare("2.0", obj.Version))
            {
                GetMqttConfig(obj);
            }

            // A null block means the read failed, and GetParam then returns false without filling
            // the choice lists.
            byte[] settingData = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (settingData == null)
            {
                return false;
            }

            SettingFromBytes1002(settingData, obj);

            // 根据硬件命令表派生的接口波特率列表
            obj.BaudrateList = GetBaudrateList();
            // 设置校验方式列表
            obj.ParityList = GetParityList();

            return true;
        }

        /// <summary>
        /// 设置设备参数
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Because of short-circuit evaluation, SetMqttConfig runs only when MqttConfig is set.
            // If it fails, the method returns before the setting block is sent.
            if (obj.MqttConfig != null && !SetMqttConfig(obj))
            {
                return false;
            }

            byte[] settingData = SettingToBytes1002(obj, true);

            // The result of the send is the method's result.
            return SetC2000SettingV2(obj.MAC, settingData, 2000, -1, true, 4);
        }

        /// <summary>
        /// 得到状态数据
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // Status reading is delegated entirely to the base class's V2 status reader.
            return GetStatusParamV2(obj);
        }

        /// <summary>
        /// 接口波特率列表
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            //根据国标项目协议命令交互表.docx的串口配置参数说明、串口波特率配置项：
            //“第一串口", 
            //"1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200",

            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(1200,"1200"),
                new KeyValuePair<int, string>(2400,"2400"),
                new KeyValuePair<int, string>(4800,"4800"),
                new KeyValuePair<int, string>(9600,"9600"),
                new KeyValuePair<int, string>(19200,"19200"),
                new KeyValuePair<int, string>(38400,"38400"),
                new KeyValuePair<int, string>(57600,"57600"),
                new KeyValuePair<int, string>(115200,"115200")
            };
        }

        /// <summary>
        /// 得到校验方式列表
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            //根据国标项目协议命令交互表.docx的串口配置参数说明、串口校验方式配置项：
            //“第一串口", 
            //"0:无 1:奇 2:偶", 

            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };

        }
    }
}

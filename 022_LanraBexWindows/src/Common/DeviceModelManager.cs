/*
 * Keeps one shared catalogue of device models and their per-model settings for the rest of the
 * application. On first use of the singleton, the constructor reads each Device element of an XML
 * file into DeviceModelConfigInfo entries, keyed by model id. LoadAllModel must be called before
 * GetAllModelInfo or GetModelInfo return anything. It asks the native C2000API for every known
 * model id, fills gaps from the XML settings, and then adds models that appear only in the XML.
 * Other methods answer per-model questions from those settings and a firmware version string:
 * whether a password check is needed, and whether serial-port codes can be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using System.Xml.Linq;
using LanraBex.Helper;
using System.IO;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 设备型号类型管理接口
    /// </summary>
    public class DeviceModelManager
    {
        /// <summary>
        /// Reached through the nested class, so the instance and its LoadModelConfig run happen
        /// when this property is first read.
        /// </summary>
        public static DeviceModelManager Singleton
        {
            get { return Nested.Singleton; }
        }

        /// <summary>
        /// Filled only by LoadAllModel, which replaces the whole dictionary on each call; empty
        /// until then.
        /// </summary>
        private Dictionary<int, ModelObject> m_ModelList = new Dictionary<int, ModelObject>();
        /// <summary>
        /// Filled once from the XML file in the constructor; a model id that appears twice in the
        /// file keeps its first entry.
        /// </summary>
        private Dictionary<int, DeviceModelConfigInfo> m_ModelConfigList = new Dictionary<int, DeviceModelConfigInfo>();

        private DeviceModelManager()
        {
            // Settings must exist before LoadAllModel, which uses them to fill and rename models.
            LoadModelConfig();
        }

        /// <summary>
        /// 加载所有的型号信息
        /// </summary>
        public void LoadAllModel()
        {
            // The native call fills at most 500 ids and returns how many it wrote; a zero or
            // negative return adds no native models, but models from the XML are still added
            // below.
            uint[] modelIdArray = new uint[500];
            int ret = 0;
            // Every call into C2000API is made under this shared lock, so calls from other threads
            // that use the same lock cannot overlap with these.
            lock (C2000API.s_C2000APILock)
            {
                ret = C2000API.GetAllModelID(modelIdArray, modelIdArray.Length);
            }

            // A new dictionary is built, not cleared, so callers that already hold lists from
            // GetAllModelInfo keep their old copies.
            m_ModelList = new Dictionary<int, ModelObject>();
            if (ret > 0)
            {
                for (int i = 0; i < ret; i++)
                {
                    C2000MODEL[] dev = new C2000MODEL[1];
                    int result = 0;
                    bool fromConfig = false;
                    lock (C2000API.s_C2000APILock)
                    {
                        result = C2000API.GetC2000ModelInfo(modelIdArray[i], dev);
                    }
                    // A zero result is the case where the native query gave no model info.
                    // GetModelConfig never returns null, so this branch is always taken. The
                    // struct's counts come from the XML entry, or from the default config when the
                    // id is absent. For example, ComCount 2 and ConnCount 4 give one network port,
                    // 2 serial ports and 8 sockets.
                    if (result == 0)
                    {
                        DeviceModelConfigInfo modelConfig = Singleton.GetModelConfig((int)modelIdArray[i]);
                        if (modelConfig != null)
                        {
                            dev[0].dwNetCount = 1;
                            dev[0].dwComCount = (uint)modelConfig.ComCount;
                            dev[0].dwSocketCount = (uint)(modelConfig.ConnCount * modelConfig.ComCount);
                            result = 1;
                            fromConfig = true;
                        }
                    }

                    if (result != 0)
                    {
                        ModelObject modelObject = DeviceConvertor.ModelInfoToModelObject(dev[0]);
                        if (fromConfig)
                        {
                            // The struct was never filled by the native call in this case, so the
                            // id it converts to cannot be relied on; the queried id is written
                            // back.
                            modelObject.ModelID = (int)modelIdArray[i];
                        }
                        DeviceModelConfigInfo modelConfigInfo = GetModelConfig(modelObject.ModelID);
                        // A non-empty name in the XML overrides the name reported by the device
                        // API.
                        if (modelConfigInfo != null && !string.IsNullOrEmpty(modelConfigInfo.DeviceModelName))
                        {
                            modelObject.ModelName = modelConfigInfo.DeviceModelName;
                        }
                        m_ModelList.Add(modelObject.ModelID, modelObject);
                    }
                }
            }

            // Models listed in the XML but not reported by the native API are still offered, with
            // counts built the same way as the fallback above.
            foreach (KeyValuePair<int ,DeviceModelConfigInfo> item in m_ModelConfigList)
            {
                if (!m_ModelList.ContainsKey(item.Key))
                {
                    ModelObject modelObject = new ModelObject();
                    modelObject.ModelID = item.Value.ModelId;// 型号ID
                    modelObject.NetCount = 1;
                    modelObject.ComCount = item.Value.ComCount;// 串口个数
                    modelObject.SocketCount = item.Value.ConnCount * item.Value.ComCount;// Socket(连接)端口个数
                    modelObject.ModelName = item.Value.DeviceModelName;
                    m_ModelList.Add(item.Key, modelObject);
                }
            }
        }

        /// <summary>
        /// 获取型号信息列表
        /// </summary>
        /// <returns></returns>
        public List<ModelObject> GetAllModelInfo()
        {
            // Returns a new list, so changes to it do not reach the catalogue; the order follows
            // the dictionary.
            return this.m_ModelList.Values.ToList<ModelObject>();
        }

        /// <summary>
        /// 获取型号信息列表
        /// </summary>
        /// <returns></returns>
        public List<DeviceModelConfigInfo> GetAllModelConfig()
        {
            // Like GetAllModelInfo, this hands back a copy of the values, in dictionary order.
            return this.m_ModelConfigList.Values.ToList<DeviceModelConfigInfo>();
        }

        /// <summary>
        /// 查询型号信息
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public ModelObject GetModelInfo(int modelId)
        {
            ModelObject model;
            // An unknown id leaves model as null, so callers get null rather than an exception.
            this.m_ModelList.TryGetValue(modelId, out model);
            return model;
        }

        /// <summary>
        /// 查询型号配置信息，没有找到时，返回默认配置。
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public DeviceModelConfigInfo GetModelConfig(int modelId)
        {
            // Unlike GetModelInfo, this never returns null.
            if (this.m_ModelConfigList.ContainsKey(modelId))
            {
                return this.m_ModelConfigList[modelId];
            }
            // The default is built fresh on every call and is not stored, so changes to it are
            // lost. It only lists the three standard serial work modes, keyed 1 to 3, with
            // localized names.
            DeviceModelConfigInfo modelConfig = new DeviceModelConfigInfo();
            modelConfig.ModelId = modelId;
            modelConfig.ComWorkModeList = new List<KeyValuePair<int, string>>();
            modelConfig.ComWorkModeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComType1")));
            modelConfig.ComWorkModeList.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComType2")));
            modelConfig.ComWorkModeList.Add(new KeyValuePair<int, string>(3, MultiLanguageHelper.GetMultiLanguage("Common.ComType3")));
            return modelConfig;
        }

        /// <summary>
        /// Answers whether the password must be verified for this model at this firmware version.
        /// Models without IsVerifyPassword return false. Otherwise the device version must be
        /// higher than VerifyPasswordVersion, compared part by part numerically. With the "1.0"
        /// default, "1.2" gives true (2 &gt; 0), while "0.9" gives false (0 &lt; 1). If all
        /// compared parts are equal, a part is not numeric, or either version is blank, the result
        /// stays true.
        /// </summary>
        public bool IsVerifyC2000Password(int modelId, string version)
        {
            bool result = false;
            DeviceModelConfigInfo config = this.GetModelConfig(modelId);
            if (config != null && config.IsVerifyPassword)
            {
                result = true;
                if (!string.IsNullOrWhiteSpace(version) && !string.IsNullOrWhiteSpace(config.VerifyPasswordVersion))
                {
                    string[] versionArr = version.Trim().Split('.');
                    string[] pwdVersionArr = config.VerifyPasswordVersion.Split('.');
                    if (versionArr.Length > 0 && pwdVersionArr.Length > 0)
                    {
                        for (int i = 0; i < versionArr.Length; i++)
                        {
                            // Only as many parts as both strings have are compared, so "1.0.5"
                            // against "1.0" counts as equal and keeps true.
                            if (pwdVersionArr.Length <= i)
                            {
                                break;
                            }

                            int curVersion = 0;
                            int pwdVersion = 0;
                            if (int.TryParse(versionArr[i], out curVersion) && int.TryParse(pwdVersionArr[i], out pwdVersion))
                            {
                                // The first pair of numeric parts that differs decides the result;
                                // pairs where a side does not parse are skipped, not treated as
                                // zero.
                                if (curVersion != pwdVersion)
                                {
                                    result = (curVersion > pwdVersion);
                                    break;
                                }
                            }
                        }
                    }
                }   
            }
            return result;
        }

        /// <summary>
        /// Answers whether this model and firmware version allow a serial-port code to be set. The
        /// configured SettingType is checked first, then a fixed list of model ids; both use
        /// VersionCompare against CustomSettingVersion. Any other id in the hex range, or the
        /// single extra id, is then judged by a numeric firmware threshold. Any exception, such as
        /// a version part that is not hex, is swallowed and yields false.
        /// </summary>
        public bool IsSettingComCode(int modelId, string version)
        {
            bool result = false;

            try
            {
                DeviceModelConfigInfo config = this.GetModelConfig(modelId);
                #region 这些型号新版本需要加波特率
                // Always true, since GetModelConfig never returns null.
                if (config != null)
                {
                    if (config.SettingType == 1004 || config.SettingType == 1007)
                    {
                        if (config.SettingType == 1004)
                        {
                            //支持新版本波特率
                            if (modelId == 4098)
                            {
                                // A true answer from VersionCompare yields false here, and a false
                                // answer yields true. Every other id with SettingType 1004, and
                                // every id with 1007, yields false.
                                if (DeviceSettingManager.Singleton.VersionCompare(config.CustomSettingVersion, version))
                                    return false;
                                else
                                    return true;
                            }
                            else
                                return false;
                        }
                        else
                        {
                            //所有新型号支持波特率
                            return false;
                        }
                    }

                    switch (modelId)
                    {
                        case (0x1119):
                        case (0x1203):
                        case (0x1204):
                        case (0x111A):
                            // Same inverted use of VersionCompare as for the 1004 case above.
                            if (DeviceSettingManager.Singleton.VersionCompare(config.CustomSettingVersion, version))
                            {
                                return false;
                            }
                            return true;
                    }
                }
                #endregion
                
                if ((modelId >= 0x1000 && modelId <= 0x1300) || modelId == 0x225)
                {
                    if (!string.IsNullOrEmpty(version))
                    {
                        // The threshold and the device version are packed the same way. Each is
                        // four bytes with the first version part in the most significant byte, so
                        // that a single unsigned comparison orders them.
                        byte[] curSwVerData = new byte[4] { 0x04, 0, 0, 0 };
                        if (modelId == 0x225)
                        {
                            curSwVerData = new byte[4] { 0x04, 0, 0x06, 0 };
                        }
                        // On a little-endian machine, reversing before BitConverter reads the
                        // array as big-endian, so byte 0 becomes the high byte.
                        Array.Reverse(curSwVerData);
                        uint minVer = BitConverter.ToUInt32(curSwVerData, 0);
                        byte[] swVerData = new byte[4];
                        // Each part is read as hex, and missing parts stay zero. For example,
                        // "2.A" gives bytes 02 0A 00 00, or 0x020A0000. A part above FF is cut to
                        // its low byte by the cast, and parts past the fourth are ignored.
                        string[] versions = version.Trim().Split('.');
                        if (versions.Length > 0)
                        {
                            for (int i = 0; i < swVerData.Length; i++)
                            {
                                if (versions.Length > i)
                                {
                                    int ver = Convert.ToInt32(versions[i], 16);
                                    swVerData[i] = (byte)ver;
                                }
                            }
                        }
                        Array.Reverse(swVerData);
                        uint swVer = BitConverter.ToUInt32(swVerData, 0);

                        if (swVer >= minVer)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// 从配置文件中加载型号配置文件
        /// </summary>
        private void LoadModelConfig()
        {
            // One try covers the whole file, so an exception on any node stops loading the rest.
            // Entries added before it are kept, and the error is only logged.
            try
            {
                this.m_ModelConfigList = new Dictionary<int, DeviceModelConfigInfo>();
                // The path is fixed, relative to the application base directory; if the file is
                // missing, no settings are loaded and every lookup returns the default config.
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\DeviceConfig.xml");
                if (File.Exists(file))
                {
                    XElement content = XElement.Load(file);

                    foreach (XElement node in content.Elements("Device"))
                    {
                        DeviceModelConfigInfo configInfo = new DeviceModelConfigInfo();
                        configInfo.ComWorkModeList = new List<KeyValuePair<int, string>>();

                        string modelId = node.Attribute("Model").Value;
                        // Ids such as "0x1203" are read as hex, and Convert with base 16 accepts
                        // the prefix; any other text is read as decimal. A missing Model attribute
                        // throws here.
                        if (modelId.ToLower().Contains("0x"))
                        {
                            configInfo.ModelId = Convert.ToInt32(modelId, 16);
                        }
                        else
                        {
                            configInfo.ModelId = Convert.ToInt32(modelId);
                        }
                        // Name is a key for the language helper, not display text; without it, the
                        // name is an empty string, and LoadAllModel will not override the native
                        // name.
                        configInfo.DeviceModelName = node.Attribute("Name") == null ? "" : MultiLanguageHelper.GetMultiLanguage(node.Attribute("Name").Value);
                        if (!this.m_ModelConfigList.ContainsKey(configInfo.ModelId))
                        {
                            if (node.Attribute("ConnCount") != null)
                            {
                                configInfo.ConnCount = Convert.ToInt32(node.Attribute("ConnCount").Value);
                            }
                            // These attributes are read without a null check, so a Device element
                            // that lacks any of them ends loading for it and all later nodes.
                            configInfo.WorkModeVisibility = Convert.ToBoolean(node.Attribute("WorkModeVisibility").Value);
                            configInfo.FlowCtrlVisibility = Convert.ToBoolean(node.Attribute("FlowCtrlVisibility").Value);
                            configInfo.WebPassword = Convert.ToBoolean(node.Attribute("WebPassword").Value);
                            // Optional attributes in the following blocks keep the class defaults
                            // when absent or when their text does not parse.
                            if (node.Attribute("Modbus") != null)
                            {
                                bool val = false;
                                if (bool.TryParse(node.Attribute("Modbus").Value, out val))
                                {
                                    configInfo.IsSupportModbus = val;
                                }
                            }

                            if (node.Attribute("ModbusType") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("ModbusType").Value, out val))
                                {
                                    configInfo.ModbusType = val;
                                }
                            }
                            // Each WorkMode child adds a key and localized name in file order;
                            // unlike DataBitList, duplicate keys are not filtered.
                            foreach (XElement item in node.Elements("WorkMode"))
                            {
                                configInfo.ComWorkModeList.Add(new KeyValuePair<int,string>(Convert.ToInt32(item.Attribute("Key").Value), MultiLanguageHelper.GetMultiLanguage(item.Attribute("Name").Value)));
                            }

                            foreach (XElement item in node.Elements("DataBitList"))
                            {
                                int val = 0;
                                // DataBitList entries whose Key is missing or not an integer are
                                // skipped, and repeated values are kept once.
                                if (item.Attribute("Key") != null && int.TryParse(item.Attribute("Key").Value, out val) == true)
                                {
                                    if (configInfo.DataBitList.Contains(val) == false)
                                    {
                                        configInfo.DataBitList.Add(val);
                                    }
                                }
                            }

                            configInfo.AllowSettingName = Convert.ToBoolean(node.Attribute("AllowSettingName").Value);
                            if (node.Attribute("SettingType") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("SettingType").Value, out val))
                                {
                                    configInfo.SettingType = val;
                                }
                            }

                            if (node.Attribute("CustomSettingVersion") != null)
                            {
                                configInfo.CustomSettingVersion = node.Attribute("CustomSettingVersion").Value.Trim();
                            }

                            if (node.Attribute("SettingDataLength") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("SettingDataLength").Value, out val))
                                {
                                    configInfo.SettingDataLength = val;
                                }
                            }

                            if (node.Attribute("StatusDataLength") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("StatusDataLength").Value, out val))
                                {
                                    configInfo.StatusDataLength = val;
                                }
                            }

                            if (node.Attribute("ComCount") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("ComCount").Value, out val))
                                {
                                    configInfo.ComCount = val;
                                }
                            }

                            if (node.Attribute("AllowSettingDNS") != null)
                            {
                                bool val = true;
                                if (bool.TryParse(node.Attribute("AllowSettingDNS").Value, out val))
                                {
                                    configInfo.AllowSettingDNS = val;
                                }
                            }

                            if (node.Attribute("IsSupportUDP") != null)
                            {
                                bool val = false;
                                if (bool.TryParse(node.Attribute("IsSupportUDP").Value, out val))
                                {
                                    configInfo.IsSupportUDP = val;
                                }
                            }
                            if (node.Attribute("UDPMulticast") != null)
                            {
                                bool val = false;
                                if (bool.TryParse(node.Attribute("UDPMulticast").Value, out val))
                                {
                                    configInfo.IsSupportUDPMulticast = val;
                                }
                            }
                            if (node.Attribute("IsVerifyPassword") != null)
                            {
                                bool val = false;
                                if (bool.TryParse(node.Attribute("IsVerifyPassword").Value, out val))
                                {
                                    configInfo.IsVerifyPassword = val;
                                }
                            }
                            // SettingType has to be parsed before this point, because the fallback
                            // depends on it. A blank attribute sets nothing, and a missing one on
                            // a model whose SettingType is 1000 or above defaults to "1.0".
                            if (node.Attribute("VerifyPasswordVersion") != null)
                            {
                                string val = node.Attribute("VerifyPasswordVersion").Value.ToString();
                                if (!string.IsNullOrWhiteSpace(val))
                                {
                                    configInfo.VerifyPasswordVersion = val;
                                }
                            }
                            else if (configInfo.SettingType >= 1000)
                            {
                                configInfo.VerifyPasswordVersion = "1.0";
                            }

                            if (node.Attribute("WIFIType") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("WIFIType").Value, out val))
                                {
                                    configInfo.WIFIType = val;
                                }
                            }

                            if (node.Attribute("IOType") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("IOType").Value, out val))
                                {
                                    configInfo.IOType = val;
                                }
                            }

                            if (node.Attribute("PasswordType") != null)
                            {
                                int val = 0;
                                if (int.TryParse(node.Attribute("PasswordType").Value, out val))
                                {
                                    configInfo.PasswordType = val;
                                }
                            }

                            XElement parameterTextNode = node.Element("NetParameterText");
                            if (parameterTextNode != null)
                            {
                                configInfo.NetParameterText = parameterTextNode.Attribute("Value").Value;
                            }

                            // Always set, even when ComTextList is absent, so consumers get an
                            // empty dictionary rather than null; for repeated Com keys the first
                            // one wins.
                            configInfo.ComTextList = new Dictionary<int, string>();
                            parameterTextNode = node.Element("ComTextList");
                            if (parameterTextNode != null)
                            {
                                foreach (XElement item in parameterTextNode.Elements("Com"))
                                {
                                    int key = Convert.ToInt32(item.Attribute("Key").Value);
                                    if (!configInfo.ComTextList.ContainsKey(key))
                                    {
                                        configInfo.ComTextList.Add(key, item.Attribute("Value").Value);
                                    }
                                }
                            }
                            this.m_ModelConfigList.Add(configInfo.ModelId, configInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("加载型号配置信息出错，原因：" + ex.Message);
            }
        }

        /// <summary>
        /// Holds the instance in a static readonly field of a nested class. The CLR then creates it
        /// once, in a thread-safe way, on first use.
        /// </summary>
        class Nested
        {
            public static readonly DeviceModelManager Singleton = new DeviceModelManager();
        }
    }
}

/*
 * Builds and caches per-model device point tables from files under the application's
 * Config/DevicePoint folder. The constructor first reads DevicePointConfig.xml into one
 * DevicePointConfigInfo per model ID. It then reads each model's point sheet through ExcelHepler
 * and overlays register details from that model's relation XML. The point lists and the configs
 * are held in two dictionaries keyed by model ID and shared by every lookup method. A lookup that
 * misses the point cache rebuilds the table from the stored config and caches it.
 * DevicePointConfigInfo is the plain holder for one model's file paths, write-protection, restart
 * and restore settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using WelneTro.Utility.MultiLanguage;
using static WelneTro.Utility.MultiLanguage.Services;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Process-wide holder of the loaded point tables, reached only through Single because the
    /// constructor is private.
    /// </summary>
    public class DevicePointConfigManager
    {
        /// <summary>
        /// Created on the first read of Single; until then no file is read.
        /// </summary>
        private static DevicePointConfigManager s_Manager;
        /// <summary>
        /// The first access runs the constructor, so it pays for reading all config, sheet and
        /// relation files at once.
        /// </summary>
        public static DevicePointConfigManager Single
        {
            get
            {
                if (s_Manager == null)
                {
                    s_Manager = new DevicePointConfigManager();
                }
                return s_Manager;
            }
        }

        #region 点表基本信息

        /// <summary>
        /// Model ID to its list of points; filled at construction and topped up by the lookup
        /// methods on a cache miss.
        /// </summary>
        private Dictionary<int, List<DevicePointModel>> m_DevicePointList = new Dictionary<int, List<DevicePointModel>>();
        /// <summary>
        /// Model ID to its parsed config entry; filled once at construction and only read
        /// afterwards.
        /// </summary>
        private Dictionary<int, DevicePointConfigInfo> m_DevicePointConfigInfoList = new Dictionary<int, DevicePointConfigInfo>();
        #endregion

        /// <summary>
        /// The order matters: LoadDevicePointList walks m_DevicePointConfigInfoList, so the configs
        /// must be loaded first or no point list would be built.
        /// </summary>
        private DevicePointConfigManager()
        {
            m_DevicePointConfigInfoList = LoadDevicePointConfigInfoList();
            m_DevicePointList = LoadDevicePointList();
        }

        /// <summary>
        /// 加载点表列表
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, List<DevicePointModel>> LoadDevicePointList()
        {
            // Gets one entry per model in the config map, including models whose files are
            // missing.
            Dictionary<int, List<DevicePointModel>> result = new Dictionary<int, List<DevicePointModel>>();

            // When DevicePointConfig.xml is absent nothing is loaded and the cache starts empty.
            if (File.Exists(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Config","DevicePoint"),"DevicePointConfig.xml")))
            {
                // An exception here ends the whole loop; models added before it stay in the
                // result, later ones are left for the lookup methods to load on demand.
                try
                {
                    foreach (KeyValuePair<int, DevicePointConfigInfo> item in m_DevicePointConfigInfoList)
                    {
                        List<DevicePointModel> devicePointList = new List<DevicePointModel>();
                        // If either file is missing the model still gets an entry with an empty
                        // list, and because that entry exists the lookup methods return it rather
                        // than trying to reload.
                        if (File.Exists(item.Value.RelationFile) && File.Exists(item.Value.DevicePointFile))
                        {
                            string error = "";
                            // The sheet gives the points keyed by index; the error text is not
                            // used here.
                            Dictionary<int, DevicePointModel> devicePoint = GetExcelPointData(item.Value.DevicePointFile, out error);
                            // Mutates the point objects in devicePoint in place, adding register
                            // addresses and protocol settings from the relation XML.
                            GetDevicePointRelationInfoList(item.Value.RelationFile, devicePoint);

                            devicePointList = devicePoint.Values.ToList();
                        }
                        // Keys cannot collide because they come from the config dictionary, which
                        // is keyed by the same ModelId.
                        result.Add(item.Value.ModelId, devicePointList);
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }
        /// <summary>
        /// 加载点表配置列表
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, DevicePointConfigInfo> LoadDevicePointConfigInfoList()
        {
            // Keyed by the Model attribute; a model that cannot be read is simply absent from the
            // map.
            Dictionary<int, DevicePointConfigInfo> result = new Dictionary<int, DevicePointConfigInfo>();
            // Relation and point-sheet file names in the XML are resolved relative to this folder.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Config","DevicePoint");
            string fileName = Path.Combine(path, "DevicePointConfig.xml");
            if (File.Exists(fileName))
            {
                string errorString = "";
                try
                {
                    // A malformed file throws here and is caught by the outer handler, leaving an
                    // empty result.
                    XElement xml = XElement.Load(fileName);
                    if (xml != null)
                    {
                        //加载点表配置列表
                        foreach (var config in xml.Elements("Device"))
                        {
                            // Keeps the element's XML text so the log line can show which entry
                            // failed.
                            errorString = config.ToString();
                            // A failure in one Device element is logged and skips only that
                            // element; the remaining elements are still read.
                            try
                            {
                                int ModelId = 0;
                                // Elements with no Model attribute, a non-integer Model, or a
                                // Model already seen are skipped silently, so the first entry for
                                // a model wins.
                                if (config.Attribute("Model") != null && int.TryParse(config.Attribute("Model").Value, out ModelId) && !result.ContainsKey(ModelId))
                                {
                                    DevicePointConfigInfo configInfo = new DevicePointConfigInfo();
                                    configInfo.ModelId = ModelId;
                                    // A missing attribute leaves an empty path, which later fails
                                    // File.Exists in LoadDevicePointList and yields an empty point
                                    // list.
                                    configInfo.RelationFile = config.Attribute("RelationFile") == null ? "" : Path.Combine(path, config.Attribute("RelationFile").Value);
                                    configInfo.DevicePointFile = config.Attribute("DevicePointFile") == null ? "" : Path.Combine(path, config.Attribute("DevicePointFile").Value);
                                    // Convert.ToInt32 throws on a non-numeric value, which drops
                                    // the whole element through the inner catch; when absent, the
                                    // class default of 0 stays.
                                    if (config.Attribute("SubAddressOffset") != null)
                                        configInfo.SubAddressOffset = Convert.ToInt32(config.Attribute("SubAddressOffset").Value);
                                    // When absent, VersionPoint keeps the class default of -1.
                                    if (config.Attribute("VersionPoint") != null)
                                        configInfo.VersionPoint = Convert.ToInt32(config.Attribute("VersionPoint").Value);

                                    #region 获取写保护相关信息

                                    int writeProtectionAddress = 0, writeProtectionAddressCount = 0, writeProtectionCommand = 0;
                                    byte[] writeProtectionData = new byte[] { };
                                    bool canRestart = false;
                                    int restartAddress = 0;
                                    bool CanRestore = false;//是否支持恢复出厂配置开关
                                    int restoreAddress = 0;//恢复出厂配置指令地址
                                    // Unlike SubAddressOffset, the write-protection, restart and
                                    // restore values are read with TryParse, so a bad value falls
                                    // back to 0 or false instead of dropping the element.
                                    if (config.Attribute("WriteProtectionAddress") != null
                                        && !int.TryParse(config.Attribute("WriteProtectionAddress").Value, out writeProtectionAddress))
                                        writeProtectionAddress = 0;
                                    if (config.Attribute("WriteProtectionAddressCount") != null
                                        && !int.TryParse(config.Attribute("WriteProtectionAddressCount").Value, out writeProtectionAddressCount))
                                        writeProtectionAddressCount = 0;
                                    if (config.Attribute("WriteProtectionCommand") != null
                                        && !int.TryParse(config.Attribute("WriteProtectionCommand").Value, out writeProtectionCommand))
                                        writeProtectionCommand = 0;
                                    // Without this attribute WriteProtectionData stays an empty
                                    // array; with it the array always has exactly two bytes.
                                    if (config.Attribute("WriteProtectionData") != null)//写保护数据
                                    {
                                        ushort data = 0;
                                        string strData = config.Attribute("WriteProtectionData").Value;
                                        // An empty attribute value leaves data at 0 and produces
                                        // the two bytes {0x00, 0x00}.
                                        if (!string.IsNullOrEmpty(strData))
                                        {
                                            // Any value containing 0x, in any letter case, is read
                                            // as hexadecimal; otherwise it is read as decimal, and
                                            // a value outside 0 to 65535 throws and drops the
                                            // element.
                                            if (strData.ToLower().Contains("0x"))
                                            {
                                                data = Convert.ToUInt16(strData, 16);
                                            }
                                            else
                                            {
                                                data = Convert.ToUInt16(strData);
                                            }
                                        }
                                        // Example: "0x1234" gives 0x1234; on a little-endian
                                        // machine GetBytes returns {0x34, 0x12} and the reverse
                                        // below yields {0x12, 0x34}, high byte first.
                                        byte[] datas = BitConverter.GetBytes(data);
                                        Array.Reverse(datas);
                                        writeProtectionData = datas;
                                    }

                                    //是否支持需要重启
                                    if (config.Attribute("CanRestart") != null
                                        && !bool.TryParse(config.Attribute("CanRestart").Value, out canRestart))
                                        canRestart = false;

                                    //重启指令地址
                                    if (config.Attribute("RestartAddress") != null
                                        && !int.TryParse(config.Attribute("RestartAddress").Value, out restartAddress))
                                        restartAddress = 0;

                                    //是否支持恢复出厂配置
                                    if (config.Attribute("CanRestore") != null
                                        && !bool.TryParse(config.Attribute("CanRestore").Value, out CanRestore))
                                        CanRestore = false;

                                    //恢复出厂参数指令地址
                                    if (config.Attribute("RestoreAddress") != null
                                        && !int.TryParse(config.Attribute("RestoreAddress").Value, out restoreAddress))
                                        restoreAddress = 0;
                                    configInfo.WriteProtectionAddress = writeProtectionAddress;
                                    configInfo.WriteProtectionAddressCount = writeProtectionAddressCount;
                                    configInfo.WriteProtectionCommand = writeProtectionCommand;
                                    configInfo.WriteProtectionData = writeProtectionData;
                                    configInfo.CanRestart = canRestart;
                                    configInfo.RestartAddress = restartAddress;

                                    configInfo.CanRestore = CanRestore;
                                    configInfo.RestoreAddress = restoreAddress;
                                    #endregion

                                    // Only reached when every conversion above succeeded, so a
                                    // stored entry is fully populated.
                                    result.Add(ModelId, configInfo);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged through TestHelper with the element text and exception.
                                TestHelper. OutputMsg(string.Format("加载点表配置文件失败，数据：{0} 错误：{1}", errorString, ex.ToString()), true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the file itself cannot be loaded or parsed; the result is
                    // returned empty.
                    TestHelper. OutputMsg(string.Format("加载点表配置文件失败，错误：{0}",ex.ToString()), true);
                }
            }

            return result;
        }

        /// <summary>
        /// 从excel中获取设备点定义信息
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="strError"></param>
        /// <returns></returns>
        public Dictionary<int, DevicePointModel> GetExcelPointData(string FilePath, out string strError)
        {
            // Empty on success; on an exception it holds the message and the points read before
            // the failure are still returned.
            strError = string.Empty;
            Dictionary<int, DevicePointModel> dicPoints = new Dictionary<int, DevicePointModel>();

            try
            {
                string language = Language.CurrentLanguage;
                // Returns the sheet as a DataTable; a null or empty table yields an empty
                // dictionary.
                DataTable dt = ExcelHepler.Import(FilePath, false);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return dicPoints;
                }
                // The column count gates the optional columns read further down.
                var col = dt.Columns.Count;

                foreach (DataRow row in dt.Rows)
                {
                    DevicePointModel model = new DevicePointModel();

                    // Rows are read in order and the first row with an empty first column ends the
                    // read, so rows after it are ignored.
                    if (row[0] == System.DBNull.Value)//如果第一列为空则表示读到末尾了
                    {
                        return dicPoints;
                    }
                    // Columns 1 to 10 are read without a column-count check, so a sheet narrower
                    // than 11 columns throws on the first row and the method returns an empty
                    // dictionary with strError set.
                    model.DevicePointIndex = Convert.ToInt32(row[1] != DBNull.Value ? row[1] : 0);
                    int fieldTypeId = Convert.ToInt32(row[2] != DBNull.Value ? row[2] : 0);
                    model.DevicePointClassId = fieldTypeId;
                    // Maps the type ID to a localized class label; 21 and 23 share the analog
                    // label, and any other ID leaves DevicePointClass unset while
                    // DevicePointClassId still keeps the raw number.
                    switch (fieldTypeId)
                    {
                        case 20:
                            model.DevicePointClass = MultiLanguageHelper.GetMultiLanguage("Common.DigitalPoint");
                            break;
                        case 22:
                            model.DevicePointClass = MultiLanguageHelper.GetMultiLanguage("Common.NumericPoint");
                            break;
                        case 21:
                        case 23:
                            model.DevicePointClass = MultiLanguageHelper.GetMultiLanguage("Common.AnalogPoint");
                            break;
                        case 24:
                            model.DevicePointClass = MultiLanguageHelper.GetMultiLanguage("Common.DateTimePoint");
                            break;
                        case 26:
                            model.DevicePointClass = MultiLanguageHelper.GetMultiLanguage("Common.StringPoint");
                            break;
                    }


                    // An empty cell gives an empty name, since DBNull converts to an empty string.
                    model.DevicePointName = row[3].ToString();


                    // Any non-zero value in column 4 marks the point as controllable; an empty
                    // cell counts as 0.
                    model.IsCanControl = Convert.ToInt32(row[4] != DBNull.Value ? row[4] : 0) != 0;
                    model.DevicePointUnit = row[8].ToString();
                    // Column 10 holds the value-to-text table in the default language; the
                    // language block below may replace it.
                    string dynamicValuePoints = row[10].ToString();
                    // Translated text replaces the default only when the column exists and the
                    // cell is not blank; errors here are swallowed so the default text is kept.
                    try
                    {
                        // en-US reads its name and value table from columns 22 and 23, zh-TW from
                        // 24 and 25; any other language keeps columns 3 and 10.
                        if (language == "en-US")
                        {
                            // col > 22 makes sure column 22 exists before it is indexed.
                            if (col > 22)
                            {
                                string d = row[22].ToString();
                                if (!string.IsNullOrWhiteSpace(d))
                                {
                                    model.DevicePointName = d;
                                }

                            }
                            if (col > 23)
                            {
                                string d = row[23].ToString();
                                if (!string.IsNullOrWhiteSpace(d))
                                {
                                    dynamicValuePoints = d;
                                }
                            }
                        }
                        else if (language == "zh-TW")
                        {
                            if (col > 24)
                            {
                                string d = row[24].ToString();
                                if (!string.IsNullOrWhiteSpace(d))
                                {
                                    model.DevicePointName = d;
                                }
                            }
                            if (col > 25)
                            {
                                string d = row[25].ToString();
                                if (!string.IsNullOrWhiteSpace(d))
                                {
                                    dynamicValuePoints = d;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }


                    // The text is a list of value,text pairs split on semicolons; e.g.
                    // "0,Off;1,On" gives {0: "Off", 1: "On"}.
                    if (!string.IsNullOrWhiteSpace(dynamicValuePoints))
                    {
                        string[] disInfo = dynamicValuePoints.Split(';');
                        foreach (string item in disInfo)
                        {
                            // A part without a comma is skipped, and a repeated value keeps its
                            // first text.
                            string[] info = item.Split(',');
                            // A non-integer value before the comma throws here, which ends the
                            // whole sheet read through the outer catch.
                            if (info.Length > 1 && !model.DynamicPointOrValuePoint.ContainsKey(Convert.ToInt32(info[0].Trim())))
                            {
                                model.DynamicPointOrValuePoint.Add(Convert.ToInt32(info[0].Trim()), info[1].Trim());
                            }
                        }
                    }

                    // Accuracy and display format are optional columns; a narrower sheet or an
                    // empty cell leaves accuracy at its default and the format at 0.
                    if (col > 12)
                    {
                        model.Accuracy = Convert.ToInt32(row[12] != DBNull.Value ? row[12] : 0);
                    }

                    //格式化
                    if (col > 20)
                    {
                        model.DevicePointDisplayFormat = Convert.ToInt32(row[20] != DBNull.Value ? row[20] : 0);
                    }

                    // If two rows share an index, the first row is kept and later ones are
                    // dropped.
                    if (!dicPoints.ContainsKey(model.DevicePointIndex))
                    {
                        dicPoints.Add(model.DevicePointIndex, model);
                    }
                }

                return dicPoints;
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                return dicPoints;
            }
        }
        /// <summary>
        /// 获取设备点信息
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public List<DevicePointModel> GetDevicePointList(int modelId)
        {
            // Returns clones, so callers can change the points without touching the cached list.
            List<DevicePointModel> result = new List<DevicePointModel>();
            List<DevicePointModel> devicePointList = null;
            // A cached entry is used even when it is an empty list, so a model loaded with missing
            // files stays empty.
            if (m_DevicePointList.TryGetValue(modelId, out devicePointList))
            {
                foreach (DevicePointModel item in devicePointList)
                {
                    DevicePointModel model = item.Clone();
                    // A null clone is left out, so the result may hold fewer points than the
                    // cache.
                    if (model != null)
                    {
                        result.Add(model);
                    }
                }
            }
            else
            {
                // Cache miss: rebuilds the table from the stored config; a model ID that has no
                // config entry gives an empty list.
                DevicePointConfigInfo configInfo = null;
                if (m_DevicePointConfigInfoList.TryGetValue(modelId, out configInfo))
                {
                    string error = "";
                    // Reads the sheet and then overlays the relation XML, the same two steps used
                    // at construction.
                    Dictionary<int, DevicePointModel> devicePoint = GetExcelPointData(configInfo.DevicePointFile,out error);
                    GetDevicePointRelationInfoList(configInfo.RelationFile, devicePoint);

                    if (devicePoint != null)
                    {
                        // Stores the loaded points so later calls take the cached path; the caller
                        // still receives clones, not these instances.
                        m_DevicePointList[modelId] = devicePoint.Values.ToList();
                        foreach (KeyValuePair<int, DevicePointModel> point in devicePoint)
                        {
                            DevicePointModel model = point.Value.Clone();
                            if (model != null)
                            {
                                result.Add(model);
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// 获取单个设备点
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public DevicePointModel GetDevicePoint(int modelId, int index)
        {
            // Stays null when the model is unknown or no point has this index.
            DevicePointModel result = null;
            List<DevicePointModel> devicePointList = null;
            // Unlike GetDevicePointList, this returns the cached instance itself, so changes made
            // by the caller are seen by every later lookup.
            if (m_DevicePointList.TryGetValue(modelId, out devicePointList))
            {
                // Linear scan of the list; when indices repeat the first match is returned.
                foreach (DevicePointModel item in devicePointList)
                {
                    if (index == item.DevicePointIndex)
                    {
                        result = item;
                        break;
                    }
                }
            }
            else
            {
                // Cache miss: loads and caches the model's points the same way GetDevicePointList
                // does, then looks the index up in the new dictionary.
                DevicePointConfigInfo configInfo = null;
                if (m_DevicePointConfigInfoList.TryGetValue(modelId, out configInfo))
                {
                    string error = "";
                    Dictionary<int, DevicePointModel> devicePoint = GetExcelPointData(configInfo.DevicePointFile, out error);
                    GetDevicePointRelationInfoList(configInfo.RelationFile, devicePoint);
                    if (devicePoint != null)
                    {
                        m_DevicePointList[modelId] = devicePoint.Values.ToList();
                        // TryGetValue already leaves result null on a miss; the branch keeps that
                        // explicit.
                        if (!devicePoint.TryGetValue(index, out result))
                        {
                            result = null;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取设备点表配置信息
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public DevicePointConfigInfo GetDevicePointConfigInfo(int modelId)
        {
            // Never returns null: an unknown model gets a fresh default instance that is not added
            // to the map.
            DevicePointConfigInfo configInfo = null;
            if (!m_DevicePointConfigInfoList.TryGetValue(modelId, out configInfo))
            {
                // The default has empty file paths, VersionPoint -1, an empty WriteProtectionData
                // array and all other values 0 or false.
                configInfo = new DevicePointConfigInfo();
            }

            return configInfo;
        }

        /// <summary>
        /// 将字符串转换为数据类型的枚举
        /// </summary>
        /// <param name="fieldTypeString"></param>
        /// <returns></returns>
        private FieldType GetFieldType(string fieldTypeString)
        {
            // Parsing ignores case; when the text names no member, the returned value is whatever
            // TryParse places in its out value, the enum's zero value.
            FieldType fieldType = FieldType.Int;
            Enum.TryParse<FieldType>(fieldTypeString, true, out fieldType);

            return fieldType;
        }

        /// <summary>
        /// 获取点表与寄存器关系
        /// </summary>
        /// <param name="relationFile"></param>
        /// <param name="devicePointList"></param>
        private void GetDevicePointRelationInfoList(string relationFile, Dictionary<int,DevicePointModel> devicePointList)
        {
            // Expects an XML file of DevicePoint elements; the points in devicePointList are
            // updated in place and nothing is returned.
            XElement xml = XElement.Load(relationFile);
            if (xml != null)
            {
                //加载设备点与寄存器关系
                foreach (var config in xml.Elements("DevicePoint"))
                {
                    // Kept outside the try so the log message can report which index failed.
                    int pointIndex = 0;
                    try
                    {
                        // Elements without Index, or whose Index is not in the sheet's points, are
                        // ignored.
                        if (config.Attribute("Index") != null)
                        {
                            // A non-integer Index throws and is logged; the element is skipped.
                            pointIndex = Convert.ToInt32(config.Attribute("Index").Value.Trim());
                            DevicePointModel devicePoint;
                            if (devicePointList.TryGetValue(pointIndex, out devicePoint))
                            {
                                // Each attribute is optional and only overrides the point when
                                // present; a bad value throws, so attributes after it in this list
                                // are not applied, while those set before it remain.
                                if (config.Attribute("Address") != null)
                                    devicePoint.Address = Convert.ToUInt16(config.Attribute("Address").Value.Trim());
                                if (config.Attribute("Count") != null)
                                    devicePoint.AddressCount = Convert.ToUInt16(config.Attribute("Count").Value.Trim());
                                if (config.Attribute("Type") != null)
                                    devicePoint.DevicePointType = GetFieldType(config.Attribute("Type").Value.Trim());
                                if (config.Attribute("Bit") != null)
                                    devicePoint.Bit = Convert.ToInt32(config.Attribute("Bit").Value.Trim());
                                if (config.Attribute("IsReverse") != null)
                                    devicePoint.ConversionType = Convert.ToBoolean(config.Attribute("IsReverse").Value.Trim()) ? DataConversionType.HighLow : DataConversionType.NoConver;
                                if (config.Attribute("ConversionType") != null)
                                {
                                    // The integer is cast straight to DataConversionType, so the
                                    // number must match that enum's values.
                                    devicePoint.ConversionType = (DataConversionType)Convert.ToInt32(config.Attribute("ConversionType").Value.Trim());
                                }
                                if (config.Attribute("ValueLength") != null)
                                    devicePoint.ValueLength = Convert.ToInt32(config.Attribute("ValueLength").Value);

                                if (config.Attribute("MinValue") != null)
                                    devicePoint.MinValue = Convert.ToInt32(config.Attribute("MinValue").Value);
                                if (config.Attribute("MaxValue") != null)
                                    devicePoint.MaxValue = Convert.ToUInt32(config.Attribute("MaxValue").Value);

                                if (config.Attribute("PVRIndex") != null)
                                    devicePoint.PVRIndex = Convert.ToInt32(config.Attribute("PVRIndex").Value);
                                if (config.Attribute("PVRDesc") != null)
                                    devicePoint.PVRDesc = config.Attribute("PVRDesc").Value == null ? "" : config.Attribute("PVRDesc").Value;

                                if (config.Attribute("ReadCommand") != null)
                                    devicePoint.ReadCommand = Convert.ToInt32(config.Attribute("ReadCommand").Value);
                                if (config.Attribute("WriteSingleCommand") != null)
                                    devicePoint.WriteSingleCommand = Convert.ToInt32(config.Attribute("WriteSingleCommand").Value);
                                if (config.Attribute("WriteMultipleCommand") != null)
                                    devicePoint.WriteMultipleCommand = Convert.ToInt32(config.Attribute("WriteMultipleCommand").Value);

                                if (config.Attribute("IsWriteProtection") != null)
                                    devicePoint.IsWriteProtection = Convert.ToBoolean(config.Attribute("IsWriteProtection").Value);
                                if (config.Attribute("IsAutoUploadData") != null)
                                    devicePoint.IsAutoUploadData = Convert.ToBoolean(config.Attribute("IsAutoUploadData").Value);

                                if (config.Attribute("Ratio") != null)//比例
                                    devicePoint.Ratio = Convert.ToDouble(config.Attribute("Ratio").Value);

                                if (config.Attribute("InvalidValue") != null)//无效值
                                    devicePoint.InvalidValue = Convert.ToDouble(config.Attribute("InvalidValue").Value);

                                if (config.Attribute("IsSupportHideData") != null)//是否支持隐藏数据
                                    devicePoint.IsSupportHideText = Convert.ToBoolean(config.Attribute("IsSupportHideData").Value);

                                if (config.Attribute("DefaultHide") != null)//默认隐藏
                                    devicePoint.DefaultHide = Convert.ToBoolean(config.Attribute("DefaultHide").Value);

                                if (config.Attribute("CommandBreak") != null)//命令是否单独发送
                                    devicePoint.CommandBreak = Convert.ToBoolean(config.Attribute("CommandBreak").Value);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Logs the file, index and exception and moves on to the next element.
                        TestHelper. OutputMsg(string.Format("加载设备点出错，文件：{0} 点索引：{1} 错误：{2}", relationFile, pointIndex, e.ToString()), true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One model's settings from DevicePointConfig.xml; every field defaults to 0, false, an empty
    /// string or an empty array, except VersionPoint at -1.
    /// </summary>
    public class DevicePointConfigInfo
    {
        /// <summary>
        /// Matches the key under which this entry is stored in the manager's config map.
        /// </summary>
        private int m_ModelId = 0;
        private int m_SubAddressOffset = 0;//点位子地址偏移
        private int m_WriteProtectionAddress = 0;//写保护寄存器地址
        private int m_WriteProtectionAddressCount = 0;//查询写保护指令的寄存器数量
        private int m_WriteProtectionCommand = 0;//查询写保护的指令
        /// <summary>
        /// Empty when the config has no WriteProtectionData attribute; otherwise two bytes, high
        /// byte first as built by the loader.
        /// </summary>
        private byte[] m_WriteProtectionData = new byte[] { };//写保护是的数据
        private bool m_CanRestart = false;//是否支持设备重启的设置
        private int m_RestartAddress = 0;
        private bool m_CanRestore = false;//是否支持恢复出厂配置开关
        private int m_RestoreAddress = 0;//恢复出厂配置指令地址
        /// <summary>
        /// 型号
        /// </summary>
        public int ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; }
        }

        /// <summary>
        /// Full path formed by joining the Config/DevicePoint folder with the file name from the
        /// XML; empty when the attribute is absent.
        /// </summary>
        private string m_RelationFile = "";//文件名
        /// <summary>
        /// 文件名
        /// </summary>
        public string RelationFile
        {
            get { return m_RelationFile; }
            set { m_RelationFile = value; }
        }

        /// <summary>
        /// Full path of the point sheet, built the same way as RelationFile.
        /// </summary>
        private string m_DevicePointFile = "";//文件名
        /// <summary>
        /// 文件名
        /// </summary>
        public string DevicePointFile
        {
            get { return m_DevicePointFile; }
            set { m_DevicePointFile = value; }
        }

        /// <summary>
        /// 点位子地址偏移
        /// </summary>
        public int SubAddressOffset
        {
            get { return m_SubAddressOffset; }
            set { m_SubAddressOffset = value; }
        }
        /// <summary>
        /// Stays -1 when the config has no VersionPoint attribute.
        /// </summary>
        private int m_VersionPoint = -1;

        public int VersionPoint
        {
            get { return m_VersionPoint; }
            set { m_VersionPoint = value; }
        }


        /// <summary>
        /// 写保护寄存器地址
        /// </summary>
        public int WriteProtectionAddress
        {
            get { return m_WriteProtectionAddress; }
            set { m_WriteProtectionAddress = value; }
        }
        /// <summary>
        /// 查询写保护指令的寄存器数量
        /// </summary>
        public int WriteProtectionAddressCount
        {
            get { return m_WriteProtectionAddressCount; }
            set { m_WriteProtectionAddressCount = value; }
        }
        /// <summary>
        /// 查询写保护的指令
        /// </summary>
        public int WriteProtectionCommand
        {
            get { return m_WriteProtectionCommand; }
            set { m_WriteProtectionCommand = value; }
        }
        /// <summary>
        /// 写保护是的数据
        /// </summary>
        public byte[] WriteProtectionData
        {
            get { return m_WriteProtectionData; }
            set { m_WriteProtectionData = value; }
        }
        /// <summary>
        /// 是否支持设备重启的设置
        /// </summary>
        public bool CanRestart
        {
            get { return m_CanRestart; }
            set { m_CanRestart = value; }
        }

        /// <summary>
        /// Set from the RestartAddress attribute; 0 when it is absent or not an integer.
        /// </summary>
        public int RestartAddress
        {
            get { return m_RestartAddress; }
            set { m_RestartAddress = value; }
        }

        /// <summary>
        /// 是否支持恢复出厂配置开关
        /// </summary>
        public bool CanRestore
        {
            get { return m_CanRestore; }
            set { m_CanRestore = value; }
        }
        /// <summary>
        ///恢复出厂配置指令地址
        /// </summary>
        public int RestoreAddress
        {
            get { return m_RestoreAddress; }
            set { m_RestoreAddress = value; }
        }
    }
}

/*
 * Reads per-model device point settings once from Config/DevicePoint/DevicePointConfig.xml under
 * the application base directory, when the lazily created singleton is first accessed, and keeps
 * them keyed by model id. Callers fetch a model's DevicePointConfigInfo, getting an empty default
 * for unknown ids, and pass it to GetDevicePointRelationInfoList. That method re-reads the model's
 * relation XML on every call and returns its DevicePoint entries keyed by Index. A failure in the
 * main file is logged, and the models parsed before it stay loaded. A bad relation entry is
 * skipped without notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LanraBex.Entity;
using System.Windows;
using WelneTro;
using System.IO;
using LanraBex.Helper;
namespace LanraBex.Windows.Common
{
    public class DevicePointConfigManager
    {
        /// <summary>
        /// Created on the first read of Single. The XML is parsed in the constructor, so later
        /// edits to the file are not seen while the process runs.
        /// </summary>
        private static DevicePointConfigManager s_Manager;
        /// <summary>
        /// The initializer is replaced at once by the constructor's result. It maps each model id
        /// to its settings.
        /// </summary>
        private Dictionary<int, DevicePointConfigInfo> m_DevicePointConfigInfoList = new Dictionary<int, DevicePointConfigInfo>();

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
        private DevicePointConfigManager()
        {
            m_DevicePointConfigInfoList = LoadDevicePointConfigInfoList();
        }
        /// <summary>
        /// Returns an empty dictionary when the file does not exist, and a partial one when parsing
        /// throws partway through.
        /// </summary>
        private Dictionary<int, DevicePointConfigInfo> LoadDevicePointConfigInfoList()
        {
            Dictionary<int, DevicePointConfigInfo> list = new Dictionary<int, DevicePointConfigInfo>();
            // For example, BaseDirectory\Config\DevicePoint. RelationFile and DevicePointFile
            // attribute values are resolved against this folder, and Path.Combine keeps an
            // absolute value as given.
            string sConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DevicePoint");
            string sFilePath = Path.Combine(sConfigPath, "DevicePointConfig.xml");
            if (File.Exists(sFilePath))
            {
                try
                {
                    XElement xParent = XElement.Load(sFilePath);
                    if (xParent != null)
                    {
                        // Only direct child elements named Device are read.
                        foreach (XElement xNode in xParent.Elements("Device"))
                        {
                            // A Device with no Model attribute, or one whose Model is not an
                            // integer, is skipped.
                            int modelId = 0;
                            if (xNode.Attribute("Model") != null)
                            {
                                //先判断配置文件有没有配置型号
                                if (int.TryParse(xNode.Attribute("Model").Value, out modelId))
                                {
                                    // When a model id repeats, the first Device wins and later
                                    // ones are ignored entirely.
                                    if (!list.ContainsKey(modelId))
                                    {
                                        DevicePointConfigInfo info = new DevicePointConfigInfo();
                                        info.ModelId = modelId;
                                        info.RelationFile = xNode.Attribute("RelationFile") == null ? "" : Path.Combine(sConfigPath, xNode.Attribute("RelationFile").Value);
                                        info.DevicePointFile = xNode.Attribute("DevicePointFile") == null ? "" : Path.Combine(sConfigPath, xNode.Attribute("DevicePointFile").Value);
                                        // Convert.ToInt32 throws on non-numeric text. Unlike the
                                        // TryParse reads below, that ends the whole load in the
                                        // catch, keeping only the models added before this one.
                                        if (xNode.Attribute("SubAddressOffset") != null)
                                            info.SubAddressOffset = Convert.ToInt32(xNode.Attribute("SubAddressOffset").Value);

                                        if (xNode.Attribute("VersionPoint") != null)
                                            info.VersionPoint = Convert.ToInt32(xNode.Attribute("VersionPoint").Value);

                                        // Defaults for the optional attributes. A missing or
                                        // malformed value leaves 0, false or an empty array.
                                        int protectAddress = 0;
                                        int protectAddressCount = 0;
                                        int protectCommand = 0;
                                        byte[] protectData = new byte[] { };
                                        bool canRestart = false;
                                        int restratAddress = 0;
                                        bool canRestore = false;
                                        int restoreAddress = 0;
                                        if (xNode.Attribute("WriteProtectionAddress") != null)
                                        {
                                            if (!Int32.TryParse(xNode.Attribute("WriteProtectionAddress").Value, out protectAddress))
                                            {
                                                protectAddress = 0;
                                            }
                                        }
                                        if (xNode.Attribute("WriteProtectionAddressCount") != null)
                                        {
                                            if (!Int32.TryParse(xNode.Attribute("WriteProtectionAddressCount").Value, out protectAddressCount))
                                            {
                                                protectAddressCount = 0;
                                            }
                                        }
                                        if (xNode.Attribute("WriteProtectionCommand") != null)
                                        {
                                            if (!Int32.TryParse(xNode.Attribute("WriteProtectionCommand").Value, out protectCommand))
                                            {
                                                protectCommand = 0;
                                            }
                                        }
                                        // The value is read as an unsigned 16-bit number. Text
                                        // containing "0x" is parsed as hex, where Convert accepts
                                        // the prefix; other text is parsed as decimal. A value
                                        // above 65535 or below 0 throws and ends the load. An
                                        // empty attribute gives 0, which becomes two zero bytes.
                                        if (xNode.Attribute("WriteProtectionData") != null)
                                        {
                                            UInt16 tempProtectData = 0;
                                            string tempData = xNode.Attribute("WriteProtectionData").Value;
                                            if (!String.IsNullOrEmpty(tempData))
                                            {
                                                if (tempData.ToLower().Contains("0x")) //16进制
                                                {
                                                    tempProtectData = Convert.ToUInt16(tempData, 16);
                                                }
                                                else //10进制
                                                {
                                                    tempProtectData = Convert.ToUInt16(tempData);
                                                }
                                            }

                                            // On a little-endian machine, reversing gives
                                            // big-endian order. For example, "0x1234" becomes
                                            // 0x1234, then GetBytes gives {0x34, 0x12}, and the
                                            // reverse gives {0x12, 0x34}.
                                            var array = BitConverter.GetBytes(tempProtectData);
                                            Array.Reverse(array);
                                            protectData = array;
                                        }

                                        // bool.TryParse accepts "true" or "false" regardless of
                                        // case. Anything else gives false.
                                        if (xNode.Attribute("CanRestart") != null)
                                        {
                                            if (!bool.TryParse(xNode.Attribute("CanRestart").Value, out canRestart))
                                            {
                                                canRestart = false;
                                            }
                                        }
                                        if (xNode.Attribute("RestartAddress") != null)
                                        {
                                            if (!Int32.TryParse(xNode.Attribute("RestartAddress").Value, out restratAddress))
                                            {
                                                restratAddress = 0;
                                            }
                                        }
                                        if (xNode.Attribute("CanRestore") != null)
                                        {
                                            if (!bool.TryParse(xNode.Attribute("CanRestore").Value, out canRestore))
                                            {
                                                canRestore = false;
                                            }
                                        }
                                        if (xNode.Attribute("RestoreAddress") != null)
                                        {
                                            if (!Int32.TryParse(xNode.Attribute("RestoreAddress").Value, out restoreAddress))
                                            {
                                                restoreAddress = 0;
                                            }
                                        }


                                        // Fields are copied onto info only after every attribute
                                        // has parsed. If an earlier step throws, this model is
                                        // never added.
                                        info.WriteProtectionAddress = protectAddress;
                                        info.WriteProtectionAddressCount = protectAddressCount;
                                        info.WriteProtectionCommand = protectCommand;
                                        info.WriteProtectionData = protectData;
                                        info.CanRestart = canRestart;
                                        info.RestartAddress = restratAddress;
                                        info.CanRestore = canRestore;
                                        info.RestoreAddress = restoreAddress;

                                        list.Add(modelId, info);
                                    }

                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception message. The exception is not rethrown, so startup
                    // carries on with whatever was loaded.
                    WelneTro.TestHelper.OutputMsg("加载DevicePointConfig.xml文件出错，原因：" + ex.Message, true);
                }
            }

            return list;

        }
        /// <summary>
        /// Returns the live internal dictionary rather than a copy, so changes made by a caller
        /// affect later lookups.
        /// </summary>
        public Dictionary<int, DevicePointConfigInfo> GetDevicePointConfigInfoList()
        {
            return m_DevicePointConfigInfoList;
        }
        /// <summary>
        /// An unknown id gets a fresh default instance that is not stored. Its RelationFile is
        /// empty, so GetDevicePointRelationInfoList returns no points for it, and its VersionPoint
        /// is -1.
        /// </summary>
        public DevicePointConfigInfo GetDevicePointConfigInfo(int modelId)
        {
            DevicePointConfigInfo info = null;
            if (!m_DevicePointConfigInfoList.TryGetValue(modelId, out info))
            {
                info = new DevicePointConfigInfo();
            }

            return info;
        }

        /// <summary>
        /// Parses the name case-insensitively. Text that does not parse falls back to
        /// FieldType.Int.
        /// </summary>
        private FieldType GetFieldType(string fieldTypeString)
        {
            FieldType result = FieldType.Int;
            if (!Enum.TryParse<FieldType>(fieldTypeString, true, out result)) { result = FieldType.Int; }
            return result;
        }

        /// <summary>
        /// Returns an empty result for a null configInfo or a missing relation file. XElement.Load
        /// sits outside any try, so malformed XML in the relation file throws to the caller, unlike
        /// the main config load.
        /// </summary>
        public Dictionary<int, DevicePointRelationInfo> GetDevicePointRelationInfoList(DevicePointConfigInfo configInfo)
        {
            // Sorted by Index. The entries are copied into a plain Dictionary at the end, in
            // ascending Index order.
            SortedDictionary<int, DevicePointRelationInfo> list = new SortedDictionary<int, DevicePointRelationInfo>();
            if (configInfo != null)
            {
                if (!String.IsNullOrEmpty(configInfo.RelationFile) && File.Exists(configInfo.RelationFile))
                {
                    XElement xParent = XElement.Load(configInfo.RelationFile);
                    if (xParent != null)
                    {
                        foreach (XElement xNode in xParent.Elements("DevicePoint"))
                        {
                            // Any conversion error inside one element is swallowed, so only that
                            // DevicePoint is dropped and the rest still load.
                            try
                            {
                                DevicePointRelationInfo info = new DevicePointRelationInfo();
                                // Elements without an Index are skipped.
                                if (xNode.Attribute("Index") != null)
                                {
                                    info.Index = Convert.ToInt32(xNode.Attribute("Index").Value.Trim());
                                    if (xNode.Attribute("Address") != null)
                                        info.StartAddress = Convert.ToUInt16(xNode.Attribute("Address").Value.Trim());
                                    if (xNode.Attribute("Count") != null)
                                        info.AddressCount = Convert.ToUInt16(xNode.Attribute("Count").Value.Trim());
                                    if (xNode.Attribute("Type") != null)
                                        info.DevicePointType = GetFieldType(xNode.Attribute("Type").Value.Trim());

                                    if (xNode.Attribute("Bit") != null)
                                        info.Bit = Convert.ToInt32(xNode.Attribute("Bit").Value.Trim());

                                    // IsReverse maps true to Revert and false to None. When a
                                    // ConversionType attribute is also present, it is applied next
                                    // and overrides this.
                                    if (xNode.Attribute("IsReverse") != null)
                                        info.ConversionType = Convert.ToBoolean(xNode.Attribute("IsReverse").Value.Trim()) == true ? DataConversionType.Revert : DataConversionType.None;

                                    // The integer is cast to DataConversionType without any check
                                    // that it names a defined member.
                                    if (xNode.Attribute("ConversionType") != null)
                                        info.ConversionType = (DataConversionType)Convert.ToInt32(xNode.Attribute("ConversionType").Value.Trim());

                                    if (xNode.Attribute("ValueLength") != null)
                                        info.ValueLength = Convert.ToInt32(xNode.Attribute("ValueLength").Value);

                                    if (xNode.Attribute("MinValue") != null)
                                        info.MinValue = Convert.ToInt32(xNode.Attribute("MinValue").Value);

                                    // MaxValue is parsed as unsigned while MinValue is signed, so
                                    // a negative MaxValue throws and drops the element.
                                    if (xNode.Attribute("MaxValue") != null)
                                        info.MaxValue = Convert.ToUInt32(xNode.Attribute("MaxValue").Value);

                                    if (xNode.Attribute("ReadCommand") != null)
                                        info.ReadCommand = Convert.ToInt32(xNode.Attribute("ReadCommand").Value);

                                    if (xNode.Attribute("WriteSingleCommand") != null)
                                        info.WriteSingleCommand = Convert.ToInt32(xNode.Attribute("WriteSingleCommand").Value);

                                    if (xNode.Attribute("WriteMultipleCommand") != null)
                                        info.WriteMultipleCommand = Convert.ToInt32(xNode.Attribute("WriteMultipleCommand").Value);

                                    if (xNode.Attribute("IsWriteProtection") != null)
                                        info.IsWriteProtection = Convert.ToBoolean(xNode.Attribute("IsWriteProtection").Value);

                                    if (xNode.Attribute("IsAutoUploadData") != null)
                                        info.IsAutoUploadData = Convert.ToBoolean(xNode.Attribute("IsAutoUploadData").Value);

                                    if (xNode.Attribute("Ratio") != null)
                                        info.Ratio = Convert.ToDouble(xNode.Attribute("Ratio").Value);

                                        // 添加隐藏数据
                                    if (xNode.Attribute("IsSupportHideData") != null)
                                        info.IsSupportHide = Convert.ToBoolean(xNode.Attribute("IsSupportHideData").Value);

                                    // When an Index repeats, the first element is kept and later
                                    // ones are ignored.
                                    if (!list.ContainsKey(info.Index))
                                    {
                                        list.Add(info.Index, info);
                                    }
                                }

                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            // 排序
            return list.ToDictionary(r => r.Key, r => r.Value);

        }
    }
}

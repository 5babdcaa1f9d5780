/*
 * Loads a table of DTU model ids and display names from Config/GPRSDTUDeviceConfig.xml under the
 * application base directory. The load happens once, when the shared instance is first requested.
 * Lookups by model id then read that table under a lock and return null for ids that are not
 * listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class GPRSDTUDeviceConfigHelper
    {
        /// <summary>
        /// Created on first use of Single, which is also when the XML file is read.
        /// </summary>
        private static GPRSDTUDeviceConfigHelper s_Helper;

        /// <summary>
        /// 实例
        /// </summary>
        public static GPRSDTUDeviceConfigHelper Single
        {
            get
            {
                if (s_Helper == null)
                {
                    s_Helper = new GPRSDTUDeviceConfigHelper();
                }
                return s_Helper;
            }
        }

        /// <summary>
        /// lock of 对象锁
        /// </summary>
        private readonly object m_GPRSDTUDeviceConfigListLock = new object();
        /// <summary>
        /// 设备配置列表
        /// </summary>
        private Dictionary<int, GPRSDTUDeviceConfig> m_GPRSDTUDeviceConfigList = new Dictionary<int, GPRSDTUDeviceConfig>();

        /// <summary>
        /// 构造函数
        /// </summary>
        private GPRSDTUDeviceConfigHelper()
        {
            LoadGPRSDTUDeviceConfig();
        }

        private void LoadGPRSDTUDeviceConfig()
        {
            try
            {
                //load xml
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "GPRSDTUDeviceConfig.xml");
                // A missing file is not treated as an error. The table stays empty and every
                // lookup returns null.
                if (File.Exists(filePath))
                {
                    XElement element = XElement.Load(filePath);
                    IEnumerable<XElement> elements = element.Elements("Device");
                    foreach (var child in elements)
                    {
                        // Each Device element needs Model and Name attributes. A missing one
                        // throws, and the catch below stops the loading of later elements while
                        // keeping the entries already added.
                        string deviceModel = child.Attribute("Model").Value.Trim().ToLower();
                        string deviceName = child.Attribute("Name").Value.Trim();

                        int deviceModelId = 0;
                        // A Model containing 0x is read as hex, so "0x1A" gives 26; anything else
                        // is read as decimal, so "26" gives the same id. Lowercasing first lets
                        // "0X" match as well.
                        if (deviceModel.Contains("0x"))
                        {
                            deviceModelId = Convert.ToInt32(deviceModel, 16);
                        }
                        else
                        {
                            deviceModelId = Convert.ToInt32(deviceModel);
                        }

                        // Id 0 is never stored, and for a repeated id the first Device element
                        // wins.
                        if (deviceModelId != 0)
                        {
                            lock (m_GPRSDTUDeviceConfigListLock)
                            {
                                if (!m_GPRSDTUDeviceConfigList.ContainsKey(deviceModelId))
                                {
                                    GPRSDTUDeviceConfig deviceConfig = new GPRSDTUDeviceConfig();
                                    deviceConfig.DeviceModelId = deviceModelId;
                                    deviceConfig.DeviceModelName = deviceName;
                                    m_GPRSDTUDeviceConfigList.Add(deviceModelId, deviceConfig);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("加载GPRS DTU设备配置出错，原因：" + ex.Message, true);
            }
        }

        /// <summary>
        /// 获取设备配置
        /// </summary>
        /// <param name="deviceModelId"></param>
        /// <returns></returns>
        public GPRSDTUDeviceConfig GetGPRSDTUDeviceConfig(int deviceModelId)
        {
            // deviceConfig stays null when TryGetValue finds no entry.
            GPRSDTUDeviceConfig deviceConfig = null;
            lock (m_GPRSDTUDeviceConfigListLock)
            {
                m_GPRSDTUDeviceConfigList.TryGetValue(deviceModelId, out deviceConfig);
            }
            return deviceConfig;
        }
    }
    /// <summary>
    /// Plain holder for one model id and its display name. The name defaults to an empty string.
    /// </summary>
    public class GPRSDTUDeviceConfig
    {
        /// <summary>
        /// 设备型号ID
        /// </summary>
        private int m_DeviceModelId;
        /// <summary>
        /// 设备型号ID
        /// </summary>
        public int DeviceModelId
        {
            get { return m_DeviceModelId; }
            set { m_DeviceModelId = value; }
        }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceModelName
        {
            get { return m_DeviceModelName; }
            set { m_DeviceModelName = value; }
        }
        private string m_DeviceModelName = "";
    }
}

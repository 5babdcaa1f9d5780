/*
 * Keeps the catalog of device models the tool knows, split into main-device and sub-device lists,
 * and resolves model ids to display names. A single shared instance is built on first use. It
 * first reads optional name overrides from an XML file, then queries a native API for each model's
 * configuration blob and marshals it into a struct. A flag bit decides which list each model
 * joins. Lookups scan the lists linearly by ModelId.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using LanraBex.DeviceAPI;
using WelneTro.DeviceManagerTool;

namespace WelneTro.DeviceManagerTool
{
    public class DeviceModelManager
    {
        /// <summary>
        /// Created lazily on the first read of Single, so that first access pays for the XML file
        /// read and all native calls in the constructor.
        /// </summary>
        private static DeviceModelManager s_Manager;
        public static DeviceModelManager Single
        {
            get
            {
                if (s_Manager == null)
                {
                    s_Manager = new DeviceModelManager();
                }
                return s_Manager;
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        private DeviceModelManager()
        {
            // Names must load first, because LoadDeviceModelList replaces each marshaled name with
            // the XML name when one exists.
            LoadDeviceModelNameList();

            LoadDeviceModelList();
        }


        /// <summary>
        /// Both lists are replaced wholesale in LoadDeviceModelList. The getters hand out these
        /// same list objects, so changes a caller makes show up in later lookups.
        /// </summary>
        private List<DeviceModelInfo> m_DeviceModelList = new List<DeviceModelInfo>();
        private List<DeviceModelInfo> m_SubDeviceModelList = new List<DeviceModelInfo>();

        /// <summary>
        /// Maps model id to display name from IOModelConfig.xml. Filled once by
        /// LoadDeviceModelNameList and read by LoadDeviceModelList.
        /// </summary>
        private Dictionary<int, string> m_ModelNameList = new Dictionary<int, string>();

        private readonly object m_ModelNameListLock = new object();

        public List<DeviceModelInfo> GetDeviceModelList()
        {
            return m_DeviceModelList;
        }

        public List<DeviceModelInfo> GetSubDeviceModelList()
        {
            return m_SubDeviceModelList;
        }

        /// <summary>
        /// 获取模组名称
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public string GetDeviceModelString(int modelId)
        {
            // The loop does not stop at a match, so with duplicate ids the last entry's name wins.
            // An unknown id returns its decimal text, for example 4660 gives "4660".
            string model = modelId.ToString();

            foreach (DeviceModelInfo info in m_DeviceModelList)
            {
                if (info.ModelId == modelId)
                {
                    model = info.Name;
                }
            }
            return model;
        }

        /// <summary>
        /// 获取模组配置信息
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public DeviceModelInfo GetDeviceModelInfo(int modelId)
        {
            // Unlike GetDeviceModelString, this returns the first match, and null when the id is
            // not in the main list.
            foreach (DeviceModelInfo info in m_DeviceModelList)
            {
                if (info.ModelId == modelId)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取子模组配置信息
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public DeviceModelInfo GetSubDeviceModelInfo(int modelId)
        {
            foreach (DeviceModelInfo info in m_SubDeviceModelList)
            {
                if (info.ModelId == modelId)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取子模组名称
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public string GetSubDeviceModelString(int modelId)
        {
            // Same rules as GetDeviceModelString, applied to the sub-device list: the last match
            // wins and the decimal id is the fallback.
            string model = modelId.ToString();
            foreach (DeviceModelInfo info in m_SubDeviceModelList)
            {
                if (info.ModelId == modelId)
                {
                    model = info.Name;
                }
            }
            return model;
        }

        /// <summary>
        /// 加载模型配置
        /// </summary>
        private void LoadDeviceModelNameList()
        {
            try
            {
                // Reads Config\IOModelConfig.xml under the application base directory. A missing
                // file leaves the name map empty without error. DTDs are ignored and no resolver
                // is set, so no external entities or documents are fetched.
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config", "IOModelConfig.xml");
                if (File.Exists(file))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;

                    XElement rootEle;
                    using (XmlReader reader = XmlReader.Create(file, settings))
                    {
                        rootEle = XElement.Load(reader);
                    }

                    if (rootEle != null)
                    {
                        IEnumerable<XElement> records = rootEle.Elements("Device");

                        foreach (XElement ele in records)
                        {
                            // Each Device element needs Model and Name attributes. A missing one
                            // throws, which is caught below and ends loading, keeping only the
                            // entries added before it.
                            string sModel = ele.Attribute("Model").Value.Trim().ToLower();
                            int model = 0;
                            string sName = ele.Attribute("Name").Value.Trim();

                            // Model accepts a "0x" hex form or decimal, compared after
                            // lowercasing, so "0X1A2B" and "6699" both map to 6699.
                            if (sModel.StartsWith("0x"))
                            {
                                sModel = sModel.Substring(2);
                                model = Convert.ToInt32(sModel, 16);
                            }
                            else
                            {
                                model = Convert.ToInt32(sModel);
                            }

                            lock (m_ModelNameListLock)
                            {
                                // On duplicate model ids the first Name in the file is kept.
                                if (!m_ModelNameList.ContainsKey(model))
                                {
                                    m_ModelNameList.Add(model, sName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any load or parse failure is only logged, and the manager continues with
                // whatever names were read.
                TestHelper.OutputMsg("load IOModelConfig.xml fail:" + ex.ToString(), true);
            }

        }

        /// <summary>
        /// 加载设备配置文件
        /// </summary>
        private void LoadDeviceModelList()
        {
            // Each native query is made twice: first with a null buffer to learn the size, then
            // with a buffer of that size. The lists are reset first so an early return leaves them
            // empty, not stale.
            m_DeviceModelList = new List<DeviceModelInfo>();
            m_SubDeviceModelList = new List<DeviceModelInfo>();
            int len = KonNaDAPI.KND_GetDeviceConfigInfo(0, null, 0);
            if (len <= 0)
            {
                return;
            }
            byte[] buf = new byte[len];
            if (KonNaDAPI.KND_GetDeviceConfigInfo(0, buf, buf.Length) > 4)
            {
                // The id-0 reply starts with a 4-byte device count followed by that many 4-byte
                // model ids, and id 0 entries are skipped.
                int count = BitConverter.ToInt32(buf, 0);
                if (count > 0)
                {
                    int index = 4;
                    for (int i = 0; i < count; i++)
                    {
                        int devcieID = BitConverter.ToInt32(buf, index);
                        index += 4;
                        if (devcieID != 0)
                        {
                            int devcieLen = KonNaDAPI.KND_GetDeviceConfigInfo(devcieID, null, 0);
                            if (devcieLen > 0)
                            {
                                byte[] devcieBuff = new byte[devcieLen];
                                if (KonNaDAPI.KND_GetDeviceConfigInfo(devcieID, devcieBuff, devcieBuff.Length) > 0)
                                {
                                    try
                                    {
                                        // The configuration blob must be at least as large as
                                        // DvcConfig's marshaled size. A device whose blob fails to
                                        // marshal is silently left out of both lists.
                                        DvcConfig dvcConfig = (DvcConfig)DeviceDataParse.BytesToStruct(devcieBuff, typeof(DvcConfig));

                                        DeviceModelInfo info = new DeviceModelInfo();
                                        info.ModelId = dvcConfig.m_dwModel;
                                        if (dvcConfig.Flag != null && dvcConfig.Flag.Length > 0)
                                            info.Flag = (int)dvcConfig.Flag[0];
                                        info.SetttingInfoByteCount = dvcConfig.SettingBufferSize;
                                        info.ComChannelCount = dvcConfig.nComCount;
                                        info.Name = dvcConfig.Name;


                                        // A name from IOModelConfig.xml takes precedence over the
                                        // name in the native configuration.
                                        lock (m_ModelNameListLock)
                                        {
                                            if (m_ModelNameList.ContainsKey(info.ModelId))
                                            {
                                                info.Name = m_ModelNameList[info.ModelId];
                                            }
                                        }


                                        info.CommandInfoList = new List<DeviceCommandInfo>();


                                        // Bit 0 or bit 17 of the first Flag byte marks a
                                        // sub-device. Flag 0x01 goes to the sub list and Flag 0x00
                                        // to the main list. The value is taken from Flag[0] and
                                        // widened to int.
                                        if ((info.Flag & 1) != 0 ||
                                            ((info.Flag & (1 << 17)) != 0))
                                        {
                                            m_SubDeviceModelList.Add(info);
                                        }
                                        else
                                        {
                                            m_DeviceModelList.Add(info);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Record filled by LoadDeviceModelList from the native configuration. CommandInfoList starts
    /// empty and is set to a fresh empty list when the record is built.
    /// </summary>
    public class DeviceModelInfo
    {
        private int m_ModelId;
        private string m_Name = "";
        private int m_Flag;
        private int m_SetttingInfoByteCount;
        private int m_ComChannelCount;
        private List<DeviceCommandInfo> m_CommandInfoList = new List<DeviceCommandInfo>();



        public int ModelId
        {
            get
            {
                return m_ModelId;
            }
            set
            {
                m_ModelId = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }


        public int Flag
        {
            get
            {
                return m_Flag;
            }
            set
            {
                m_Flag = value;
            }
        }

        public int SetttingInfoByteCount
        {
            get
            {
                return m_SetttingInfoByteCount;
            }
            set
            {
                m_SetttingInfoByteCount = value;
            }
        }
        public int ComChannelCount
        {
            get
            {
                return m_ComChannelCount;
            }
            set
            {
                m_ComChannelCount = value;
            }
        }



        public List<DeviceCommandInfo> CommandInfoList
        {
            get
            {
                return m_CommandInfoList;
            }
            set
            {
                m_CommandInfoList = value;
            }
        }




    }

    /// <summary>
    /// Plain mutable record of three integers, with no validation in its setters.
    /// </summary>
    public class DeviceCommandInfo
    {
        private int m_CmdId;
        private int m_Reg;
        private int m_Count;

        #region 公共属性

        public int CmdId
        {
            get
            {
                return m_CmdId;
            }
            set
            {
                m_CmdId = value;
            }
        }

        public int Reg
        {
            get
            {
                return m_Reg;
            }
            set
            {
                m_Reg = value;
            }
        }


        public int Count
        {
            get
            {
                return m_Count;
            }
            set
            {
                m_Count = value;
            }
        }

        #endregion
    }

}

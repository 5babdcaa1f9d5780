using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WelneTro;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// DTU序列号与虚拟串口监听端口的映射配置（Config/DTUMappingConfig.xml）
    /// </summary>
    public class DTUMappingConfig
    {
        private static DTUMappingConfig s_Single;
        private static readonly object s_SingleLock = new object();
        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static DTUMappingConfig Single
        {
            get
            {
                lock (s_SingleLock)
                {
                    if (s_Single == null)
                    {
                        s_Single = new DTUMappingConfig();
                    }
                    return s_Single;
                }
            }
        }

        /// <summary>
        /// 序列号 -> 端口
        /// </summary>
        private Dictionary<ulong, int> m_MappingList = new Dictionary<ulong, int>();
        private readonly object m_MappingListLock = new object();

        private DTUMappingConfig()
        {
            Load();
        }

        private string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DTUMappingConfig.xml"); }
        }

        /// <summary>
        /// 加载映射配置
        /// </summary>
        private void Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    XElement xe = XElement.Load(FilePath);
                    foreach (XElement item in xe.Elements("Mapping"))
                    {
                        ulong serialNumber;
                        int port;
                        if (ulong.TryParse((string)item.Attribute("SerialNumber"), out serialNumber) &&
                            int.TryParse((string)item.Attribute("Port"), out port))
                        {
                            m_MappingList[serialNumber] = port;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("加载DTU映射配置出错，原因：" + ex.Message, true);
            }
        }

        /// <summary>
        /// 获取序列号映射的端口，没有映射返回0
        /// </summary>
        public int GetMappingPort(ulong deviceSerialNumber)
        {
            int port = 0;
            lock (m_MappingListLock)
            {
                m_MappingList.TryGetValue(deviceSerialNumber, out port);
            }
            return port;
        }

        /// <summary>
        /// 获取端口映射的序列号，没有映射返回0
        /// </summary>
        public ulong GetMappingKey(int port)
        {
            lock (m_MappingListLock)
            {
                foreach (var item in m_MappingList)
                {
                    if (item.Value == port)
                    {
                        return item.Key;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 获取全部映射（副本）
        /// </summary>
        public Dictionary<ulong, int> GetMappingConfig()
        {
            lock (m_MappingListLock)
            {
                return new Dictionary<ulong, int>(m_MappingList);
            }
        }

        /// <summary>
        /// 保存映射：给出的序列号改为新端口，原来占用这些端口的其他序列号的映射去掉
        /// </summary>
        /// <param name="mappingInfo">序列号 -> 端口</param>
        /// <returns>是否保存成功</returns>
        public bool Save(Dictionary<ulong, int> mappingInfo)
        {
            bool saved = false;
            if (mappingInfo != null)
            {
                lock (m_MappingListLock)
                {
                    Dictionary<ulong, int> newList = new Dictionary<ulong, int>(m_MappingList);
                    foreach (var item in mappingInfo)
                    {
                        foreach (var key in newList.Where(kv => kv.Value == item.Value && kv.Key != item.Key).Select(kv => kv.Key).ToList())
                        {
                            newList.Remove(key);
                        }
                        newList[item.Key] = item.Value;
                    }

                    try
                    {
                        XElement xeConfig = new XElement("DTUMappingConfig");
                        foreach (var item in newList)
                        {
                            xeConfig.Add(new XElement("Mapping", new XAttribute("SerialNumber", item.Key), new XAttribute("Port", item.Value)));
                        }
                        xeConfig.Save(FilePath);

                        //文件保存成功后再更新内存
                        m_MappingList = newList;
                        saved = true;
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("保存DTU映射配置出错，原因：" + ex.Message, true);
                    }
                }
            }
            return saved;
        }
    }
}

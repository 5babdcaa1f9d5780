/*
 * Keeps one process-wide set of connection settings (server and upgrade-server address and port),
 * stored as Config/SettingInfo.xml under the application base directory. The first read of Single
 * builds the instance, and its constructor loads the file into a private SettingInfo. Save writes
 * a complete file and only then updates that cached copy. GetSettingInfo hands out a fresh copy,
 * so callers change the cache only through Save. Load and save errors are logged through
 * TestHelper and swallowed.
 */
namespace LanraBex.GPRSDTUTool.Controls
{
    using System;
    using System.Xml.Linq;
    using System.IO;
    using WelneTro;
    public class SettingHelper
    {
        #region 静态变量
        /// <summary>
        /// Created on the first read of Single, which triggers LoadSettingInfo; no file is read
        /// before that.
        /// </summary>
        private static SettingHelper s_Single;
        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static SettingHelper Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new SettingHelper();
                }
                return s_Single;
            }
        }
        #endregion

        #region 私有变量
        /// <summary>
        /// Starts with SettingInfo's defaults, so any element missing from the file or failing to
        /// parse keeps its default value.
        /// </summary>
        private SettingInfo m_SettingInfo = new SettingInfo();
        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        private SettingHelper()
        {
            //加载配置信息
            LoadSettingInfo();
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 加载配置信息
        /// </summary>
        /// <returns></returns>
        private void LoadSettingInfo()
        {
            try
            {
                //设置文件路径
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SettingInfo.xml");
                // A missing file is not an error: the defaults simply stay in place.
                if (File.Exists(filePath))
                {
                    //加载xml
                    XElement xe = XElement.Load(filePath);
                    XElement xeItem = xe.Element("ServerIP");
                    if (xeItem != null)
                    {
                        //读取ip
                        m_SettingInfo.ServerIP = xeItem.Value.Trim();
                    }
                    xeItem = xe.Element("ServerPort");
                    if (xeItem != null)
                    {
                        int port = 0;
                        // A non-numeric port such as "abc" fails TryParse and keeps the default;
                        // there is no range check, so "-1" or "70000" is stored as is.
                        if (int.TryParse(xeItem.Value.Trim(), out port))
                        {
                            m_SettingInfo.ServerPort = port;
                        }
                    }
                    xeItem = xe.Element("UpgradeServerIP");
                    if (xeItem != null)
                    {
                        m_SettingInfo.UpgradeServerIP = xeItem.Value.Trim();
                    }
                    xeItem = xe.Element("UpgradePort");
                    if (xeItem != null)
                    {
                        int port = 0;
                        if (int.TryParse(xeItem.Value.Trim(), out port))
                        {
                            m_SettingInfo.UpgradePort = port;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed XML, is logged and swallowed, and whatever
                // values were already set remain in use.
                TestHelper.OutputMsg("加载设置信息出错，原因：" + ex.Message, true);
            }
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool Save(SettingInfo info)
        {
            // Returns false for null input or any failure; true means the file was written.
            bool saved = false;
            if (info != null)
            {
                try
                {
                    //构造要保存的xml
                    XElement xeConfig = new XElement("Config");
                    // The element names written here must match the ones LoadSettingInfo reads, or
                    // saved values would not load back.
                    XElement xeItem = new XElement("ServerIP");
                    // A null ServerIP makes the XElement Value setter throw, which the catch below
                    // reports as a failed save.
                    xeItem.Value = info.ServerIP;
                    xeConfig.Add(xeItem);
                    xeItem = new XElement("ServerPort");
                    xeItem.Value = info.ServerPort.ToString();
                    xeConfig.Add(xeItem);
                    xeItem = new XElement("UpgradeServerIP");
                    xeItem.Value = info.UpgradeServerIP;
                    xeConfig.Add(xeItem);
                    xeItem = new XElement("UpgradePort");
                    xeItem.Value = info.UpgradePort.ToString();
                    xeConfig.Add(xeItem);
                    //设置文件路径
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SettingInfo.xml");
                    //保存
                    xeConfig.Save(filePath);
                    // The cache changes only after the file write succeeds, so a failed write, for
                    // example when the Config folder is missing, leaves the in-memory settings
                    // untouched.
                    saved = true;
                    //更改设置
                    m_SettingInfo.ServerIP = info.ServerIP;
                    m_SettingInfo.ServerPort = info.ServerPort;
                    m_SettingInfo.UpgradePort = info.UpgradePort;
                    m_SettingInfo.UpgradeServerIP = info.UpgradeServerIP;
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("保存设置信息出错，原因：" + ex.Message, true);
                }
            }
            return saved;
        }
        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <returns></returns>
        public SettingInfo GetSettingInfo()
        {
            // A new object is built on each call, so edits made by the caller do not reach the
            // cache until they are passed to Save.
            SettingInfo info = new SettingInfo();
            if (m_SettingInfo != null)
            {
                info.ServerIP = m_SettingInfo.ServerIP;
                info.ServerPort = m_SettingInfo.ServerPort;
                info.UpgradePort = m_SettingInfo.UpgradePort;
                info.UpgradeServerIP = m_SettingInfo.UpgradeServerIP;
            }
            return info;
        }
        #endregion
    }
}

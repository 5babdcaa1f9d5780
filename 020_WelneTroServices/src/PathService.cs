/*
 * Works out the application's folder layout from the entry assembly's location and exposes it as
 * path properties on one shared instance, created on first SingleInstance access. The constructor
 * sets the application folder, registers it for multi-language files, sets the photo folder,
 * derives ServiceConfigPath from the program name, and loads workstation settings only if
 * WorkStationId is already set. Setting WorkStationId later reloads those settings on the existing
 * instance. Workstation loading reads Config\WorkStationConfig.xml to fill the workstation folder,
 * display name, description and a help folder that prefers a per-language subfolder. Any exception
 * in the constructor is reported and leaves the remaining fields at their defaults.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using WelneTro.Utility.MultiLanguage;
using static WelneTro.Utility.MultiLanguage.Services;


namespace WelneTro.Services
{
    /// <summary>
    /// 路径服务
    /// </summary>
    public class PathService
    {
        /// <summary>
        /// 工作站Id
        /// </summary>
        private static string s_strWorkStationId = string.Empty;

        /// <summary>
        /// 本类的单例实例
        /// </summary>
        private static PathService s_singleInstance = null;

        internal static PathService SingleInstance
        {
            get
            {
                // The instance is built once; later changes to WorkStationId reach it through the
                // WorkStationId setter rather than by rebuilding it.
                if (s_singleInstance == null)
                {
                    s_singleInstance = new PathService();
                }
                return s_singleInstance;
            }
        }        
        /// <summary>
        /// 程序所在路径
        /// </summary>
        private readonly string m_strAppPath = @"pack://siteoforigin:,,,../";        
        /// <summary>
        /// 工作站配置文件所在目录
        /// </summary>
        private string m_strWorkStationConfigPath = "";        
        /// <summary>
        /// 人员头像路径
        /// </summary>
        private string m_strPhotoPath = "";        
        /// <summary>
        /// 帮助目录
        /// </summary>
        private string m_strHelpPath = "";
        /// <summary>
        /// 工作站信息
        /// </summary>
        private WorkStationInfo m_wsInfo = new WorkStationInfo();

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private PathService()
        {
            try
            {
                Assembly appAssembly = Assembly.GetEntryAssembly();
                if (appAssembly == null)
                {
                    appAssembly = Assembly.GetExecutingAssembly();
                }
                if (appAssembly != null)
                {   
                    //调试或在线程序运行都指向公共(程序)目录
                    m_strAppPath = System.IO.Path.GetDirectoryName(appAssembly.Location)+System.IO.Path.DirectorySeparatorChar;
                }

                try
                {
                    //多语言存放路径于程序根目录
                    new WelneTro.Utility.MultiLanguage.PathService(m_strAppPath);
                }
                catch(Exception ex)
                {
                    // A failure here is only reported, so the remaining paths are still set up.
                    TestHelper.OutputMsg(string.Format("注册多语言失败, 原因: {0}", ex.Message), true);
                }

                #region 头像路径

                m_strPhotoPath = Path.Combine(m_strAppPath, "Photos");

                #endregion

                #region 配置文件目录

                // This reads GetEntryAssembly with the executing assembly as the fallback, as
                // above.
                InitServiceConfigPath();                

                #endregion                

                // 如果未设置 WorkStationId 则不初始化工作站配置路径                
                if (s_strWorkStationId == string.Empty)
                {
                    // Workstation paths stay empty here; assigning WorkStationId later fills them
                    // in through the setter.
                    return;
                }

                InitWorkStationConfig(s_strWorkStationId);
                
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their values and the rest keep their initial
                // values.
                TestHelper.OutputErrorMsg(ex.Message, true);
            }
        }

        /// <summary>
        /// 获取当前程序指向公共目录()
        /// </summary>
        public string AppPath
        {
            get
            {
                return m_strAppPath;
            }
        }

        /// <summary>
        /// 工作站配置
        /// </summary>
        public string WorkStationConfigPath
        {
            get
            {
                return m_strWorkStationConfigPath;
            }
        }

        /// <summary>
        /// 获取配置文件所在路径
        /// </summary>
        public string ConfigPath
        {
            get
            {
                return m_strAppPath + @"Config";
            }
        }

        /// <summary>
        /// 获取Cache目录
        /// </summary>
        public string CachePath
        {
            get
            {
                return m_strAppPath + @"Cache";
            }
        }

        /// <summary>
        /// 获取工作站主页导航图片所在路径
        /// </summary>
        public string TreeIconPath
        {
            // Built by concatenation with a literal backslash, unlike ContextMenuIconPath and
            // MainMenuIconPath, which use Path.Combine.
            get { return m_strAppPath + @"Images\TreeIcons"; }
        }

        /// <summary>
        /// 获取界面素材图像所在的路径
        /// </summary>
        public string ImagePath
        {
            get { return m_strAppPath + @"Images"; }
        }

        /// <summary>
        /// 获取右键菜单图标所在的路径
        /// </summary>
        public string ContextMenuIconPath
        {
            get
            {
                return Path.Combine(ImagePath, "ContextMenu");
            }
        }

        /// <summary>
        /// 获取主菜单图标所在的路径
        /// </summary>
        public string MainMenuIconPath
        {
            get
            {
                return Path.Combine(ImagePath, "MainMenu");
            }
        }

        /// <summary>
        /// 获取/设置 人员头像数据库的路径
        /// </summary>
        public string PersonnelPhotoPath
        {
            get
            {
                return m_strPhotoPath;
            }
            set
            {
                m_strPhotoPath = value;
            }
        }

        /// <summary>
        /// 获取工作站名称
        /// </summary>
        public string WorkStationName
        {
            get
            {
                // Strips the ConfigPath prefix; for example "D:\Prog\Config\StationA" gives
                // "StationA", and an unset config path gives "".
                return WorkStationConfigPath.Replace(ConfigPath + Path.DirectorySeparatorChar, "");
            }
        }

        /// <summary>
        /// 获取当前进程的工作站Id
        /// </summary>
        public static string WorkStationId
        {
            get
            {
                return s_strWorkStationId;
            }
            set
            {
                // Only a changed value triggers a reload; an empty or whitespace value reaches
                // InitWorkStationConfig, which then does nothing and leaves the previous
                // workstation paths as they were.
                if (s_strWorkStationId != value)
                {
                    s_strWorkStationId = value;
                    // If the instance does not exist yet, nothing is loaded now; the constructor
                    // reads the stored id when the instance is first created.
                    if (s_singleInstance != null)
                    {
                        s_singleInstance.InitWorkStationConfig(s_strWorkStationId);
                    }
                }
            }
        }

        /// <summary>
        /// 获取/设置 帮助文字的目录
        /// </summary>
        public string HelpPath
        {
            get { return m_strHelpPath; }
            // A value set here is overwritten the next time InitWorkStationConfig finds the
            // workstation's element.
            set
            {
                m_strHelpPath = value;
            }
        }

        /// <summary>
        /// 媒体发布系统路径
        /// </summary>
        public string MediaPublishSystemPath
        {
            get { return m_strAppPath + "MediaPublishSystem"; }
        }

        /// <summary>
        /// Always the same object, whose fields are updated in place, so a reference held by a
        /// caller reflects later reloads.
        /// </summary>
        public WorkStationInfo WorkStationInfo
        {
            get { return m_wsInfo; }
        }
        /// <summary>
        /// 初始化工作站配置
        /// </summary>
        /// <param name="workStaionId"></param>
        private void InitWorkStationConfig(string workStaionId)
        {
            if (!string.IsNullOrWhiteSpace(workStaionId))
            {
                // Exceptions from Load are caught when called from the constructor but pass to the
                // caller when this runs from the WorkStationId setter.
                XDocument xmlDoc = XDocument.Load(Path.Combine(ConfigPath, "WorkStationConfig.xml"));
                // The workstation id is used directly as the child element name under the document
                // root.
                XElement xItem = xmlDoc.Root.Element(s_strWorkStationId);

                if (xItem != null)
                {
                    string strStationConfigPath = "";
                    XElement xFolder = xItem.Element("configFolder");
                    
                    if (xFolder != null)
                    {
                        XAttribute xAttrFolder = xFolder.Attribute("folder");
                        if (xAttrFolder != null)
                        {
                            strStationConfigPath = xAttrFolder.Value;
                        }

                        xAttrFolder = xFolder.Attribute("Title");
                        if (xAttrFolder != null )
                        {
                            // The name is passed through MultiLanguageHelper.GetMultiLanguage,
                            // while the description is stored as written.
                            m_wsInfo.m_strName = MultiLanguageHelper.GetMultiLanguage(xAttrFolder.Value);
                        }
                        xAttrFolder = xFolder.Attribute("Description");
                        if (xAttrFolder != null)
                        {
                            m_wsInfo.m_strDescription = xAttrFolder.Value;
                        }
                    }

                    // With no configFolder element or folder attribute, the folder is "" and the
                    // workstation config path is ConfigPath itself.
                    m_strWorkStationConfigPath = Path.Combine(ConfigPath, strStationConfigPath);

                    m_strHelpPath = m_strAppPath + "Help" + Path.DirectorySeparatorChar;

                    string strLanguageHelpPath;

                    // 设置帮助文件所在的路径
                    // 如果当前选中语言不为空则按当前选中选择语言的文件夹来设置帮助文件的路径
                    if ( LanguageService.SelectLanguageItem != null)
                    {
                        strLanguageHelpPath = m_strHelpPath + LanguageService.SelectLanguageItem.Name;
                    }
                    else
                    {
                        // 否则按指向程序的默认语言来设置帮助文件路径
                        strLanguageHelpPath = m_strHelpPath + Language.CurrentLanguage;
                    }

                    if (Directory.Exists(strLanguageHelpPath))
                    {
                        m_strHelpPath = Path.Combine(strLanguageHelpPath, strStationConfigPath);
                    }
                    else
                    {
                        // 如果找不到对应的语言的文件夹则把路径设回原来的写法
                        // 帮助要求按照文件夹来分区分语言
                        m_strHelpPath = m_strHelpPath + strStationConfigPath;
                    }
                }
            }
        }

        #region 处理应用程序核心配置问题

        /// <summary>
        /// Set only by InitServiceConfigPath, so it stays null if the constructor fails before that
        /// call.
        /// </summary>
        public string ServiceConfigPath
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化应用程序配置目录
        /// </summary>
        private void InitServiceConfigPath()
        {
            // 使用正则获得一个类似 LdfPublish 这样的字符串
            // 截掉最后一个"."之前的东西.     
            string location = (System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).Location;

            string fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(location);

            // Everything up to the last dot is removed; for example, "WelneTro.LdfPublish" gives
            // "LdfPublish", and a name with no dot is kept whole.
            string productName = Regex.Replace(fileNameWithoutExt, "^.*\\.", "");

            if (!string.IsNullOrEmpty(productName))
            {
                //根据程序名称来生成
                ServiceConfigPath = Path.Combine(ConfigPath, productName);
                
                if (!Directory.Exists(ServiceConfigPath))
                {
                    try
                    {
                        Directory.CreateDirectory(ServiceConfigPath);
                    }
                    catch (Exception ex)
                    {
                        // The property keeps the new path even if the folder could not be created,
                        // and only a message is written.
                        TestHelper.OutputMsg(string.Format("创建服务目录\"{0}\"失败, 原因: {1}", ServiceConfigPath, ex.Message), true);
                    }
                }
            }
            else
            {
                //找不到对应的配置目录, 直接使用/config目录

                ServiceConfigPath = ConfigPath;
            }
        }
        #endregion
    }

    /// <summary>
    /// 工作站信息
    /// </summary>
    public class WorkStationInfo
    {
        /// <summary>
        /// 工作站显示名称
        /// </summary>
        public string m_strName = string.Empty;

        /// <summary>
        /// 工作站描述
        /// </summary>
        public string m_strDescription = string.Empty;
    }
}

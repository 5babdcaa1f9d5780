using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言文本提供者
    /// 语言配置：Language\LanguageConfig.xml，根节点的第一个子节点 languages 的第一个属性 currentLangauge 为当前语言，
    /// 其下 language 节点的 Name 属性列出可选语言；
    /// 语言文本：Language\&lt;语言名称&gt;\*.xml，根节点下 Text 节点（Key、Value 属性）为公共文本，
    /// Class 节点（Name 为类型全名）下的 Text 节点为该类型专用文本。
    /// </summary>
    public class MultiLanguageProvider
    {
        /// <summary>
        /// 未配置当前语言时使用的语言
        /// </summary>
        private const string DefaultLanguage = "zh-CN";

        private static readonly MultiLanguageProvider s_instance = new MultiLanguageProvider();

        private readonly object m_lock = new object();
        private readonly List<IEventListener> m_listeners = new List<IEventListener>();
        private Dictionary<string, string> m_texts = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<string, string>> m_classTexts = new Dictionary<string, Dictionary<string, string>>();
        private string m_currentLanguage;
        private LanguageItem m_selectLanguageItem;
        /// <summary>
        /// 已加载文本所在的程序主目录，主目录变化后重新加载
        /// </summary>
        private string m_loadedFolder;

        private MultiLanguageProvider()
        {
        }

        /// <summary>
        /// 单例
        /// </summary>
        public static MultiLanguageProvider Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// 初始化：读取 LanguageConfig.xml 中的当前语言并加载其文本
        /// （界面类型记录在 DummyContextProvider 的静态成员中）
        /// </summary>
        public void Initialize(DummyContextProvider contextProvider)
        {
            lock (m_lock)
            {
                Load(null);
            }
        }

        /// <summary>
        /// 增加语言变更监听者
        /// </summary>
        public void AddListener(IEventListener listener)
        {
            lock (m_lock)
            {
                if (listener != null && !m_listeners.Contains(listener))
                {
                    m_listeners.Add(listener);
                }
            }
        }

        /// <summary>
        /// 移除语言变更监听者
        /// </summary>
        public void RemoveListener(IEventListener listener)
        {
            lock (m_lock)
            {
                m_listeners.Remove(listener);
            }
        }

        /// <summary>
        /// 获取当前语言的文本：先查 classPath 类型的专用文本，再查公共文本，都没有时返回关键字本身
        /// </summary>
        public string GetValue(string key, string classPath)
        {
            if (key == null)
            {
                return null;
            }
            lock (m_lock)
            {
                EnsureLoaded();
                string value;
                Dictionary<string, string> classTexts;
                if (!string.IsNullOrEmpty(classPath) &&
                    m_classTexts.TryGetValue(classPath, out classTexts) &&
                    classTexts.TryGetValue(key, out value))
                {
                    return value;
                }
                if (m_texts.TryGetValue(key, out value))
                {
                    return value;
                }
                return key;
            }
        }

        /// <summary>
        /// 当前语言
        /// </summary>
        internal string CurrentLanguage
        {
            get
            {
                lock (m_lock)
                {
                    EnsureLoaded();
                    return m_currentLanguage;
                }
            }
        }

        /// <summary>
        /// 当前语言对应的语言项
        /// </summary>
        internal LanguageItem SelectLanguageItem
        {
            get
            {
                lock (m_lock)
                {
                    EnsureLoaded();
                    return m_selectLanguageItem;
                }
            }
        }

        /// <summary>
        /// 切换到指定语言，重新加载文本并通知监听者
        /// </summary>
        internal void ChangeLanguage(string language)
        {
            IEventListener[] listeners;
            lock (m_lock)
            {
                Load(language);
                listeners = m_listeners.ToArray();
            }
            foreach (IEventListener listener in listeners)
            {
                listener.InformCultureChanged();
            }
        }

        private void EnsureLoaded()
        {
            if (m_loadedFolder != PathService.Current.ApplicationMainFolder)
            {
                Load(null);
            }
        }

        /// <summary>
        /// 加载语言文本，language 为空时使用 LanguageConfig.xml 中的当前语言
        /// </summary>
        private void Load(string language)
        {
            string folder = PathService.Current.ApplicationMainFolder;
            string languageFolder = Path.Combine(folder, "Language");

            if (string.IsNullOrEmpty(language))
            {
                language = ChangeMultiLanguageHelper.ReadMuliLanXml();
            }
            if (string.IsNullOrEmpty(language))
            {
                language = DefaultLanguage;
            }

            Dictionary<string, string> texts = new Dictionary<string, string>();
            Dictionary<string, Dictionary<string, string>> classTexts = new Dictionary<string, Dictionary<string, string>>();
            string textFolder = Path.Combine(languageFolder, language);
            if (Directory.Exists(textFolder))
            {
                foreach (string file in Directory.GetFiles(textFolder, "*.xml"))
                {
                    try
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        xmldoc.Load(file);
                        foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
                        {
                            if (node.Name == "Text")
                            {
                                AddText(texts, node);
                            }
                            else if (node.Name == "Class" && node.Attributes["Name"] != null)
                            {
                                string className = node.Attributes["Name"].Value;
                                Dictionary<string, string> classText;
                                if (!classTexts.TryGetValue(className, out classText))
                                {
                                    classText = new Dictionary<string, string>();
                                    classTexts.Add(className, classText);
                                }
                                foreach (XmlNode textNode in node.ChildNodes)
                                {
                                    if (textNode.Name == "Text")
                                    {
                                        AddText(classText, textNode);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // 一个文件出错不影响其他文件
                        Console.WriteLine("===> 多语言文件读取出错：" + file + " " + ex.Message);
                    }
                }
            }

            m_texts = texts;
            m_classTexts = classTexts;
            m_currentLanguage = language;
            m_selectLanguageItem = FindLanguageItem(Path.Combine(languageFolder, "LanguageConfig.xml"), language);
            m_loadedFolder = folder;
        }

        private static void AddText(Dictionary<string, string> texts, XmlNode node)
        {
            XmlAttribute key = node.Attributes["Key"];
            XmlAttribute value = node.Attributes["Value"];
            if (key != null && value != null)
            {
                texts[key.Value] = value.Value;
            }
        }

        /// <summary>
        /// 在 LanguageConfig.xml 的 languages 节点下查找 Name 为指定语言的 language 节点
        /// </summary>
        private static LanguageItem FindLanguageItem(string configFile, string language)
        {
            if (!File.Exists(configFile))
            {
                return null;
            }
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(configFile);
                XmlNodeList items = xmldoc.DocumentElement.SelectNodes("languages/language");
                foreach (XmlNode item in items)
                {
                    XmlAttribute name = item.Attributes["Name"];
                    if (name != null && name.Value == language)
                    {
                        return new LanguageItem() { Name = name.Value };
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("===> 语言配置读取出错：" + ex.Message);
            }
            return null;
        }
    }
}

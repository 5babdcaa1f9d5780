using System;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 语言项，对应 LanguageConfig.xml 中的一个 language 节点
    /// </summary>
    public class LanguageItem
    {
        /// <summary>
        /// 语言名称，如 zh-CN，同时是语言文本所在的目录名
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 语言服务：当前语言与语言切换
    /// </summary>
    public class LanguageService
    {
        /// <summary>
        /// 语言切换后触发
        /// </summary>
        public static event EventHandler LanguageChangeEvent;

        /// <summary>
        /// 当前选中的语言项，当前语言未在 LanguageConfig.xml 中列出时为 null
        /// </summary>
        public static LanguageItem SelectLanguageItem
        {
            get { return MultiLanguageProvider.Instance.SelectLanguageItem; }
        }

        /// <summary>
        /// 当前语言
        /// </summary>
        public string CurrentLanguage
        {
            get { return MultiLanguageProvider.Instance.CurrentLanguage; }
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        /// <param name="language">语言名称，如 en-US</param>
        /// <param name="isSave">是否把选择写入 LanguageConfig.xml</param>
        public void ChangeLanguage(string language, bool isSave)
        {
            if (isSave)
            {
                ChangeMultiLanguageHelper.SaveChangeMuliLanXml(language);
            }
            MultiLanguageProvider.Instance.ChangeLanguage(language);

            EventHandler handler = LanguageChangeEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 首次安装时选择界面语言. 可选语言取自安装包的 Language\LanguageConfig.xml
    /// </summary>
    public partial class LanguageSelectDialog : BaseSetupWindow
    {
        public LanguageSelectDialog()
        {
            InitializeComponent();
            LoadLanguages();
        }

        /// <summary>
        /// 选中的语言名称, 如 zh-CN
        /// </summary>
        public string LanguageSelected { get; private set; }

        /// <summary>
        /// 读取语言列表, 预选当前语言
        /// </summary>
        private void LoadLanguages()
        {
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
            string current = null;
            string configFile = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile\Language\LanguageConfig.xml";
            try
            {
                if (File.Exists(configFile))
                {
                    XElement languages = XDocument.Load(configFile).Root.Element("languages");
                    if (languages != null)
                    {
                        XAttribute currentAttr = languages.Attribute("currentLangauge");
                        current = currentAttr != null ? currentAttr.Value : null;
                        foreach (XElement language in languages.Elements("language"))
                        {
                            XAttribute name = language.Attribute("Name");
                            if (name != null && !string.IsNullOrEmpty(name.Value))
                            {
                                items.Add(new KeyValuePair<string, string>(name.Value, GetDisplayName(name.Value)));
                            }
                        }
                    }
                }
            }
            catch
            { }

            cbLanguage.ItemsSource = items;
            cbLanguage.SelectedValue = current;
            if (cbLanguage.SelectedIndex < 0 && items.Count > 0)
            {
                cbLanguage.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 语言的本地名称, 未知的语言显示名称本身
        /// </summary>
        private static string GetDisplayName(string name)
        {
            try
            {
                return new CultureInfo(name).NativeName;
            }
            catch (CultureNotFoundException)
            {
                return name;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cbLanguage.SelectedValue == null)
            {
                return;
            }
            LanguageSelected = cbLanguage.SelectedValue.ToString();
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
